/*
 * Tests the core Document signing a PDF in memory with the usuario.pfx test certificate. One
 * signing must give a signature that verifies and covers the whole file, with the token's subject
 * and description as the PDF title and subject. Signing that output again must add a second valid
 * signature placed higher on the page.
 */
using System;
using System.IO;
using iTextSharp.text.pdf;
using Pelletra.Assweb.Core;
using Pelletra.Assweb.Core.DataContent;
using Xunit;

namespace Pelletra.Assweb.Tests
{
    public class PdfSignerTests
    {
        private static Document NewDocument()
        {
            Content content = new Content
            {
                Token = new Details { Subject = "Contrato", Description = "Contrato de teste", Exp = DateTime.Now.AddMinutes(5).ToBinary() }.Encode(),
                CertificateFile = Files.Token("usuario.pfx"),
            };
            content.Certificate.Load(content.CertificateFile, Files.Password);
            return new Document(content);
        }

        private static byte[] Sign(byte[] pdf)
        {
            using (Document document = NewDocument())
            {
                document.SignPdf(new MemoryStream(pdf));
                // O arquivo temporário do ChangeSettings (PDF ainda sem assinatura) não fica para trás
                if (document.PdfSigner.Signatures == 0)
                    Assert.False(File.Exists(((FileStream)document.PdfSigner.FileIn).Name));
                return document.PdfSigner.FileOut.ToArray();
            }
        }

        private static void AssertIntact(PdfReader reader, string name)
        {
            // Verify recomputes the digest over the signed byte ranges, so any change to those
            // bytes after signing makes it fail.
            Assert.True(reader.AcroFields.VerifySignature(name).Verify());
        }

        [Fact]
        public void SignPdf_GivesValidSignatureCoveringTheFileWithTitleAndSubject()
        {
            PdfReader reader = new PdfReader(Sign(Files.Pdf("Documento")));

            var names = reader.AcroFields.GetSignatureNames();
            Assert.Single(names);
            AssertIntact(reader, names[0]);
            Assert.True(reader.AcroFields.SignatureCoversWholeDocument(names[0]));
            Assert.Equal("Contrato", reader.Info["Title"]);
            Assert.Equal("Contrato de teste", reader.Info["Subject"]);
        }

        [Fact]
        public void SignPdf_OnSignedPdf_AppendsSecondSignatureAboveTheFirst()
        {
            PdfReader reader = new PdfReader(Sign(Sign(Files.Pdf("Documento"))));

            var names = reader.AcroFields.GetSignatureNames();
            Assert.Equal(2, names.Count);
            AssertIntact(reader, names[0]);
            AssertIntact(reader, names[1]);
            // Only the later signature covers the whole file; the first covers just the revision
            // it signed, before the appended update.
            Assert.True(reader.AcroFields.SignatureCoversWholeDocument(names[1]));
            // GetFieldPositions gives page, left, bottom, right and top for each widget, so index
            // 2 is the bottom edge of the field.
            float first = reader.AcroFields.GetFieldPositions(names[0])[2], second = reader.AcroFields.GetFieldPositions(names[1])[2];
            Assert.True(second > first);
        }
    }
}
