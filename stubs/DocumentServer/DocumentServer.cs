// Substituto do servidor de documentos que, no uso real, emite o token e guarda os documentos a assinar.
// Uso: mono DocumentServer.exe ENDEREÇO PASTA_DOS_DOCUMENTOS PASTA_DE_SAÍDA
//   GET  /token/{nome}[?pkcs7=false&minutes=N]  token (Details.Encode do core) do documento, válido por N minutos (30)
//   POST /download/{nome}                       o documento (o campo "type" do formulário não muda o arquivo)
//   POST /upload/{nome}                         grava os arquivos recebidos na pasta de saída
using Nancy;
using Nancy.Hosting.Self;
using Newtonsoft.Json;
using Pelletra.Assweb.Core.DataContent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace DocumentServer
{
    public class Program
    {
        public static string Address, Documents, Output;

        public static void Main(string[] args)
        {
            Address = args[0].TrimEnd('/');
            Documents = args[1];
            Output = args[2];
            Directory.CreateDirectory(Output);

            using (NancyHost host = new NancyHost(new Uri(Address)))
            {
                host.Start();
                Console.WriteLine("Servidor de documentos em " + Address);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }

    public class DocumentModule : NancyModule
    {
        public DocumentModule()
        {
            Get["/token/{name}"] = param =>
            {
                string name = param.name;
                return new Details
                {
                    Subject = Path.GetFileNameWithoutExtension(name),
                    Description = "Documento " + name,
                    Download = $"{Program.Address}/download/{name}",
                    Upload = $"{Program.Address}/upload/{name}",
                    CreatePkcs7 = Request.Query.pkcs7 != "false",
                    Exp = DateTime.Now.AddMinutes(Request.Query.minutes.HasValue ? (int)Request.Query.minutes : 30).ToBinary(),
                }.Encode();
            };

            Post["/download/{name}"] = param =>
            {
                string name = param.name;
                string file = Path.Combine(Program.Documents, Path.GetFileName(name));
                return Response.FromStream(File.OpenRead(file), Pelletra.Assweb.Core.MimeTypes.GetMimeType(name) ?? "application/octet-stream")
                    .WithHeader("Content-Disposition", $"attachment; filename=\"{name}\"");
            };

            Post["/upload/{name}"] = param =>
            {
                List<string> files = new List<string>();
                foreach (var file in Request.Files)
                {
                    // O Nancy 1 deixa no nome o que vem depois de um filename sem aspas ("; filename*=...")
                    string name = Path.GetFileName(file.Name.Split(';')[0].Trim('"'));
                    using (FileStream output = File.Create(Path.Combine(Program.Output, name)))
                    {
                        file.Value.CopyTo(output);
                    }
                    files.Add(name);
                }

                if (files.Count == 0)
                {
                    return JsonConvert.SerializeObject(new { error = new { code = 400, message = "Nenhum arquivo foi enviado" } });
                }
                return JsonConvert.SerializeObject(new { success = true, files });
            };
        }
    }
}
