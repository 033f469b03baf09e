/*
 * Unit tests of the core library. Each one runs without the service process. They check that
 * loading the PFX test certificates gives their owner, or the error code each bad file or password
 * raises, and that a certificate survives the RawData round trip. They also check the code Upload
 * gives for an error status with no error object, that tokens encode and decode, and the MIME
 * lookups. Failures are checked through AssertCode, which expects an AsswebException carrying a
 * given Code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Pelletra.Assweb.Core;
using Pelletra.Assweb.Core.Cryptography;
using Pelletra.Assweb.Core.DataContent;
using Xunit;

namespace Pelletra.Assweb.Tests
{
    public class CoreTests
    {
        private static void AssertCode(int code, Action action)
        {
            // xUnit's Assert.Throws fails on no exception or on any other type, subclasses
            // included, so the action must throw exactly AsswebException.
            Assert.Equal(code, Assert.Throws<AsswebException>(action).Code);
        }

        [Fact]
        public void LoadA1_LoadsValidPfxAndGivesValidateCodes()
        {
            Certificate certificate = new Certificate();
            certificate.Load(Files.Token("usuario.pfx"), Files.Password);
            Assert.Equal(CertificateType.A1, certificate.Type);
            Assert.Equal("FULANO DE TAL", certificate.Owner);
            Assert.Equal("12345678900", certificate.Document);

            // Every load uses Files.Password except the code 11 case, which gives a wrong password
            // to the otherwise valid usuario.pfx; the other codes come from the file used.
            AssertCode(10, () => new Certificate().Load(Files.Token("nenhum.pfx"), Files.Password));
            AssertCode(11, () => new Certificate().Load(Files.Token("usuario.pfx"), "errada"));
            AssertCode(12, () => new Certificate().Load(Files.Token("outro.pfx"), Files.Password));
            AssertCode(13, () => new Certificate().Load(Files.Token("futuro.pfx"), Files.Password));
            AssertCode(14, () => new Certificate().Load(Files.Token("vencido.pfx"), Files.Password));
        }

        [Fact]
        public void RawData_GivesBackTheSameCertificate()
        {
            X509Certificate2 data = new X509Certificate2(Files.Token("usuario.cer"));

            // RawData is read from a certificate built from the .cer file with IsEncodable set,
            // then assigned to a fresh Certificate, whose Data must carry the same DER bytes as
            // the file.
            Certificate certificate = new Certificate { RawData = new Certificate(data) { IsEncodable = true }.RawData };
            Assert.Equal(data.RawData, certificate.Data.RawData);
        }

        [Fact]
        public void Upload_ErrorStatusWithoutErrorObject_GivesCode4()
        {
            using (HttpListener server = new HttpListener())
            {
                // Port 55124 differs from the 55122 and 55123 that ServiceFixture uses, so this
                // listener cannot clash with the service tests.
                server.Prefixes.Add("http://127.0.0.1:55124/");
                server.Start();
                // Answers only the first request: status 500 and an empty JSON object, so the body
                // has no error member. Disposing the writer closes the response stream, which ends
                // the response.
                server.GetContextAsync().ContinueWith(request =>
                {
                    request.Result.Response.StatusCode = 500;
                    using (StreamWriter writer = new StreamWriter(request.Result.Response.OutputStream))
                        writer.Write("{}");
                });

                // Only the Upload URL of the token is used here; setting Token decodes it, as the
                // last assertion of the token test shows.
                Service service = new Service { Content = new Content { Token = new Details { Upload = "http://127.0.0.1:55124/upload" }.Encode() } };
                List<ServiceField> fields = new List<ServiceField> { new ServiceField { Name = "file[0]", FileName = "nota.p7s", Content = new ByteArrayContent(new byte[] { 1 }) } };
                AssertCode(4, () => service.Upload(fields));
            }
        }

        [Fact]
        public void Tokens_RoundTripAndRejectTokenThatDoesNotVerify()
        {
            string token = new Details { Subject = "Contrato", Download = "http://127.0.0.1/d", CreatePkcs7 = false, Exp = 42 }.Encode();

            // Decode also accepts the token behind a "Bearer " prefix, as an authorization header
            // carries it.
            Details details = Details.Decode("Bearer " + token);
            Assert.Equal("Contrato", details.Subject);
            Assert.Equal("http://127.0.0.1/d", details.Download);
            Assert.False(details.CreatePkcs7);
            Assert.Equal(42, details.Exp);

            string[] parts = token.Split('.');
            // The token has three dot-separated parts; dropping the first character of the third
            // makes verification fail with code 8, as does a string that is not a token at all.
            AssertCode(8, () => Details.Decode(parts[0] + "." + parts[1] + "." + parts[2].Substring(1)));
            AssertCode(8, () => new Content { Token = "nao-e-um-token" });
        }

        [Fact]
        public void MimeTypes_LookUpByTypeExtensionAndFileName()
        {
            // Type lookup ignores case, and an unknown type gives null. Name lookup takes a bare
            // extension or a path, using only the last extension, so the dot in "pasta.v2" is
            // ignored; a name with no extension gives null.
            Assert.Equal(".pdf", MimeTypes.GetExtension("APPLICATION/PDF"));
            Assert.Null(MimeTypes.GetExtension("application/nada"));
            Assert.Equal("text/plain", MimeTypes.GetMimeType(".txt"));
            Assert.Equal("application/vnd.openxmlformats-officedocument.wordprocessingml.document", MimeTypes.GetMimeType("pasta.v2/Contrato.DOCX"));
            Assert.Null(MimeTypes.GetMimeType("sem-extensao"));
        }
    }
}
