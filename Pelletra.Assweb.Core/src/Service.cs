using Pelletra.Assweb.Core.DataContent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace Pelletra.Assweb.Core
{
    public class Service : IDisposable
    {
        private readonly HttpClient _client = new HttpClient();

        public Content Content { get; set; }
        public string FileName { get; protected set; }
        public string MediaType { get; set; }

        /// <summary>
        /// Faz o download do arquivo de acordo com o tipo na url de download
        /// </summary>
        public Stream Download(string type = "")
        {
            try
            {
                // Envia o tipo de arquivo a ser baixado para o serviço
                var content = new MultipartFormDataContent
                {
                    { new StringContent(type), "type" },
                };

                _client.DefaultRequestHeaders.Clear();
                _client.DefaultRequestHeaders.Add("Authorization", "Bearer " + Content.Token);
                var response = _client.PostAsync(Content.Details.Download, content).Result;
                if (!response.IsSuccessStatusCode)
                {
                    throw new AsswebException("Não foi possível baixar o arquivo a ser assinado", 3);
                }

                // Pega o nome do arquivo do cabeçalho da resposta do servidor
                if (response.Content.Headers.ContentDisposition != null && !string.IsNullOrEmpty(response.Content.Headers.ContentDisposition.FileName))
                {
                    FileName = response.Content.Headers.ContentDisposition.FileName.Trim('"');
                }
                else
                {
                    FileName = Guid.NewGuid().ToString();
                }

                // Pega o tipo mime do cabeçalho da resposta do servidor
                if (response.Content.Headers.ContentType != null)
                {
                    MediaType = response.Content.Headers.ContentType.MediaType;
                }

                return response.Content.ReadAsStreamAsync().Result;
            }
            catch (AsswebException e)
            {
                throw e;
            }
            catch
            {
                throw new AsswebException("Não foi possível baixar o arquivo a ser assinado", 3);
            }
        }


        /// <summary>
        /// Faz o upload de uma lista de arquivos de acordo com as propriedades definidas na classe ServiceField e na url de upload
        /// </summary>
        public bool Upload(List<ServiceField> fields)
        {
            JObject data;
            bool success;
            try
            {
                var content = new MultipartFormDataContent();
                foreach (ServiceField field in fields)
                {
                    content.Add(field.Content, field.Name, field.FileName);
                }

                _client.DefaultRequestHeaders.Clear();
                _client.DefaultRequestHeaders.Add("Authorization", "Bearer " + Content.Token);
                var response = _client.PostAsync(Content.Details.Upload, content).Result;
                success = response.IsSuccessStatusCode;

                data = (JObject)JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
            }
            catch
            {
                throw new AsswebException("Não foi possível enviar o arquivo assinado", 4);
            }

            // Verifica se ocorreu algum erro ao enviar o arquivo
            if (data != null && data["error"] != null && data["error"].HasValues)
            {
                throw new AsswebException(data["error"]["message"].ToString(), Convert.ToInt32(data["error"]["code"]));
            }
            if (!success)
            {
                throw new AsswebException("Não foi possível enviar o arquivo assinado", 4);
            }

            return true;
        }


        /// <summary>
        /// Cria um nome de arquivo com a extensão informada
        /// </summary>
        public string CreateName(string extension)
        {
            // Obtem o nome do arquivo sem a extensão
            string name = FileName;
            if (name.LastIndexOf(".") >= 0)
                name = name.Substring(0, name.LastIndexOf("."));
            // Junta o nome na nova extensão informada
            return $"{name}.{extension}";
        }

        public void Dispose()
        {
            if (_client != null)
            {
                _client.CancelPendingRequests();
                _client.Dispose();
            }

            GC.SuppressFinalize(this);
        }
    }
}
