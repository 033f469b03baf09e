/*
 * Shared setup for the service tests. It starts the document server stub and the service as
 * separate mono processes and polls each until it answers. It offers JSON GET and POST helpers
 * over one HttpClient. The document server reads documents from a fresh temp folder and writes
 * uploads to its saida subfolder. Dispose kills both processes and deletes that folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Pelletra.Assweb.Tests
{
    /// <summary>
    /// Inicia o serviço (Pelletra.Assweb.exe, como o usuário) e o servidor de documentos de stubs/, cada um no seu processo
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const string Service = "http://127.0.0.1:55122/assweb";
        public const string DocumentServer = "http://127.0.0.1:55123";

        public readonly HttpClient Client = new HttpClient();
        /// <summary>
        /// A new GUID-named folder for each fixture, so no files from other runs are seen; the
        /// document server creates Output itself when it starts.
        /// </summary>
        public readonly string Documents = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        public string Output => Path.Combine(Documents, "saida");
        private readonly Process _service, _documentServer;

        public ServiceFixture()
        {
            _documentServer = Start(Files.Program("stubs/DocumentServer", "DocumentServer.exe"), $"{DocumentServer} \"{Documents}\" \"{Output}\"");
            _service = Start(Files.Program("Pelletra.Assweb", "Pelletra.Assweb.exe"), "");
            // Any HTTP answer ends the wait, even an error status. The /token/nenhum route answers
            // without a document file, since the token route never opens one.
            WaitFor(Service + "/version");
            WaitFor(DocumentServer + "/token/nenhum");
        }

        public static string Thumbprint(string name) => new X509Certificate2(Files.Token(name + ".cer")).Thumbprint;

        public JToken Get(string url) => JToken.Parse(Client.GetStringAsync(url).Result);

        public JToken Post(string path, string json)
        {
            HttpResponseMessage response = Client.PostAsync(Service + path, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            return JToken.Parse(response.Content.ReadAsStringAsync().Result);
        }

        private static Process Start(string exe, string arguments)
        {
            return Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {arguments}") { UseShellExecute = false });
        }

        private void WaitFor(string url)
        {
            // 100 tries 200 ms apart, so about 20 seconds before a TimeoutException names the URL.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    Client.GetAsync(url).Result.Dispose();
                    return;
                }
                catch (AggregateException)
                {
                    Thread.Sleep(200);
                }
            }
            throw new TimeoutException(url);
        }

        public void Dispose()
        {
            _service.Kill();
            _documentServer.Kill();
            Directory.Delete(Documents, true);
        }
    }

    /// <summary>
    /// The name must match the [Collection("service")] attribute on the test classes, so that xUnit
    /// creates one ServiceFixture and shares it among them.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
