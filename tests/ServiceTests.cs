/*
 * End-to-end tests against the running service. Most requests carry a token fetched from the
 * document server stub and the thumbprint of the usuario test certificate. Each test checks the
 * JSON answer and, when signing, the files the service uploaded to the fixture's output folder.
 * All tests share one fixture, so files written into the documents or output folder by one test
 * remain for the others.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.Pkcs;
using iTextSharp.text.pdf;
using Newtonsoft.Json.Linq;
using Pelletra.Assweb.Core.DataContent;
using Xunit;

namespace Pelletra.Assweb.Tests
{
    [Collection("service")]
    public class ServiceTests
    {
        private readonly ServiceFixture _service;
        /// <summary>
        /// Certificates are identified by thumbprint, as the id list and the authenticate answer
        /// show.
        /// </summary>
        private readonly string _user = ServiceFixture.Thumbprint("usuario");

        public ServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        private string Content(string document, string query = "")
        {
            // query is passed to the stub's token route, e.g. "?pkcs7=false" or "?minutes=-1". The
            // JSON is built by string formatting, so the token is inserted as it stands.
            string token = _service.Client.GetStringAsync($"{ServiceFixture.DocumentServer}/token/{document}{query}").Result;
            return $"{{\"token\":\"{token}\",\"certificateId\":\"{_user}\"}}";
        }

        private static void AssertError(int code, JToken answer)
        {
            Assert.Equal(code, (int)answer["error"]["code"]);
            Assert.False(string.IsNullOrEmpty((string)answer["error"]["message"]));
        }

        private void AssertP7s(string name, string original)
        {
            // Detached CMS: the content is the original document in the documents folder, and
            // CheckSignature(true) checks only the signature, not the certificate chain.
            SignedCms cms = new SignedCms(new ContentInfo(File.ReadAllBytes(Path.Combine(_service.Documents, original))), true);
            cms.Decode(File.ReadAllBytes(Path.Combine(_service.Output, name)));
            cms.CheckSignature(true);
        }

        [Fact]
        public void Version_AnswersProgramVersionWithHeaders()
        {
            HttpResponseMessage response = _service.Client.GetAsync(ServiceFixture.Service + "/version").Result;

            Assert.Equal("1.0.0.0", (string)JToken.Parse(response.Content.ReadAsStringAsync().Result)["version"]);
            // The allowed origin is the document server address, with no path.
            Assert.Equal("http://127.0.0.1:55123", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Equal("atass/1.0", response.Headers.GetValues("Server").Single());
            Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
        }

        [Fact]
        public void UnknownCertificate_AnswersErrorCode2()
        {
            AssertError(2, _service.Get(ServiceFixture.Service + "/certificate/NOSUCHID"));
        }

        [Fact]
        public void Certificates_ListOneAndAuthenticate()
        {
            List<string> ids = _service.Get(ServiceFixture.Service + "/certificates")["certificates"].Select(c => (string)c["id"]).ToList();
            Assert.Contains(_user, ids);
            Assert.DoesNotContain(ServiceFixture.Thumbprint("vencido"), ids);
            // /certificates wraps the list in a "certificates" member, while /certificate answers
            // a bare array; both must give the same ids in the same order.
            Assert.Equal(ids, _service.Get(ServiceFixture.Service + "/certificate").Select(c => (string)c["id"]));

            JToken one = _service.Get(ServiceFixture.Service + "/certificate/" + _user);
            Assert.Equal("FULANO DE TAL", (string)one["owner"]);
            // A single certificate is answered without data; only /authenticate fills it.
            Assert.Null(one["data"]);

            JToken authenticated = _service.Post("/authenticate", $"{{\"certificateId\":\"{_user}\"}}");
            Assert.Equal(_user, (string)authenticated["id"]);
            Assert.False(string.IsNullOrEmpty((string)authenticated["data"]));

            // Authenticating with the semchave certificate gives code 16.
            AssertError(16, _service.Post("/authenticate", $"{{\"certificateId\":\"{ServiceFixture.Thumbprint("semchave")}\"}}"));
        }

        [Fact]
        public void Sign_PdfTextAndArray_UploadsSignedFiles()
        {
            File.WriteAllBytes(Path.Combine(_service.Documents, "contrato.pdf"), Files.Pdf("Contrato"));
            File.WriteAllText(Path.Combine(_service.Documents, "nota.txt"), "Nota de teste");
            File.WriteAllText(Path.Combine(_service.Documents, "recibo.txt"), "Recibo de teste");

            // With the default pkcs7 setting a PDF yields both the signed PDF under its own name
            // and a contrato.p7s over the original file.
            Assert.True((bool)_service.Post("/sign", Content("contrato.pdf"))["success"]);
            PdfReader reader = new PdfReader(Path.Combine(_service.Output, "contrato.pdf"));
            Assert.True(reader.AcroFields.VerifySignature(reader.AcroFields.GetSignatureNames().Single()).Verify());
            Assert.Equal("contrato", reader.Info["Title"]);
            Assert.Equal("Documento contrato.pdf", reader.Info["Subject"]);
            AssertP7s("contrato.p7s", "contrato.pdf");

            Assert.True((bool)_service.Post("/sign", Content("nota.txt"))["success"]);
            AssertP7s("nota.p7s", "nota.txt");
            // For a text file only the .p7s is uploaded, not the file itself.
            Assert.False(File.Exists(Path.Combine(_service.Output, "nota.txt")));

            reader.Close();
            // Output is emptied so that the array request can be checked alone, above all that no
            // contrato.p7s appears this time.
            Directory.Delete(_service.Output, true);
            Directory.CreateDirectory(_service.Output);
            // A JSON array of contents signs each item in one request. pkcs7=false on the PDF
            // makes the service upload the signed PDF without a .p7s.
            Assert.True((bool)_service.Post("/sign", $"[{Content("recibo.txt")},{Content("contrato.pdf", "?pkcs7=false")}]")["success"]);
            AssertP7s("recibo.p7s", "recibo.txt");
            Assert.True(File.Exists(Path.Combine(_service.Output, "contrato.pdf")));
            Assert.False(File.Exists(Path.Combine(_service.Output, "contrato.p7s")));
        }

        [Fact]
        public void Sign_TokenAndCertificateErrors()
        {
            // minutes=-1 makes the stub issue a token that is already expired: code 5. A body
            // without a token gives 6, a token with one extra character gives 8, and an unknown
            // certificate id gives 2, as for /certificate/NOSUCHID.
            AssertError(5, _service.Post("/sign", Content("nota.txt", "?minutes=-1")));
            AssertError(6, _service.Post("/sign", $"{{\"certificateId\":\"{_user}\"}}"));
            AssertError(8, _service.Post("/sign", $"{{\"token\":\"{new Details().Encode()}x\",\"certificateId\":\"{_user}\"}}"));
            AssertError(2, _service.Post("/sign", Content("nota.txt").Replace(_user, "NOSUCHID")));
        }
    }
}
