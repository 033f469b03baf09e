// Substituto do iText 7 (nenhuma versão é servida no NuGet): iText.Signatures com apenas os membros que o
// PdfSigner e o X509Certificate2Signature do Pelletra.Assweb.Core chamam. A assinatura no PDF (campo,
// aparência, intervalos de bytes e CMS) é feita pelo iTextSharp.LGPLv2.Core.
using System.Collections.Generic;
using System.IO;
using System.util;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Sharp = iTextSharp.text.pdf;

namespace iText.Signatures
{
    public interface IExternalSignature
    {
        string GetHashAlgorithm();
        string GetEncryptionAlgorithm();
        byte[] Sign(byte[] message);
    }

    public class SignatureUtil
    {
        private readonly PdfDocument _document;

        public SignatureUtil(PdfDocument document)
        {
            _document = document;
        }

        public IList<string> GetSignatureNames() => _document.Reader.AcroFields.GetSignatureNames();
    }

    public class PdfSignatureAppearance
    {
        public enum RenderingMode
        {
            GRAPHIC_AND_DESCRIPTION = Sharp.PdfSignatureAppearance.SignatureRender.GraphicAndDescription
        }

        private readonly Sharp.PdfSignatureAppearance _appearance;

        internal PdfSignatureAppearance(Sharp.PdfSignatureAppearance appearance)
        {
            _appearance = appearance;
        }

        public PdfSignatureAppearance SetRenderingMode(RenderingMode renderingMode)
        {
            _appearance.Render = (Sharp.PdfSignatureAppearance.SignatureRender)renderingMode;
            return this;
        }

        /// <summary>A caixa da assinatura visível, na página 1 (a página padrão do iText 7).</summary>
        public PdfSignatureAppearance SetPageRect(Rectangle pageRect)
        {
            _appearance.SetVisibleSignature(pageRect.ToSharp(), 1, null);
            return this;
        }

        public Sharp.PdfTemplate GetLayer2() => _appearance.GetLayer(2);
    }

    public class PdfSigner
    {
        public enum CryptoStandard
        {
            CMS = Sharp.security.CryptoStandard.Cms,
            CADES = Sharp.security.CryptoStandard.Cades
        }

        private readonly Sharp.PdfStamper _stamper;
        private readonly PdfDocument _document;
        private readonly PdfSignatureAppearance _appearance;

        public PdfSigner(PdfReader reader, Stream outputStream, StampingProperties properties)
        {
            _stamper = Sharp.PdfStamper.CreateSignature(reader.Reader, outputStream, '\0', null, properties.AppendMode);
            _stamper.SignatureAppearance.Acro6Layers = true;
            _document = new PdfDocument(reader);
            _appearance = new PdfSignatureAppearance(_stamper.SignatureAppearance);
        }

        public PdfDocument GetDocument() => _document;

        public PdfSignatureAppearance GetSignatureAppearance() => _appearance;

        /// <summary>
        /// Reserva o espaço da assinatura (estimatedSize 0: 8192 bytes), calcula o hash dos intervalos assinados,
        /// faz assinar os atributos autenticados pela assinatura externa e grava o CMS no campo. Fecha o stream de saída.
        /// CRL, OCSP e carimbo de tempo não são suportados.
        /// </summary>
        public void SignDetached(IExternalSignature externalSignature, X509Certificate[] chain, object crlList,
            object ocspClient, object tsaClient, int estimatedSize, CryptoStandard sigtype)
        {
            if (estimatedSize == 0)
            {
                estimatedSize = 8192;
            }
            Sharp.security.CryptoStandard standard = (Sharp.security.CryptoStandard)sigtype;
            Sharp.PdfSignatureAppearance appearance = _stamper.SignatureAppearance;

            appearance.CryptoDictionary = new Sharp.PdfSignature(Sharp.PdfName.AdobePpklite,
                sigtype == CryptoStandard.CADES ? Sharp.PdfName.EtsiCadesDetached : Sharp.PdfName.AdbePkcs7Detached)
            {
                Date = new Sharp.PdfDate(appearance.SignDate),
                Name = Sharp.PdfPkcs7.GetSubjectFields(chain[0]).GetField("CN")
            };
            appearance.PreClose(new NullValueDictionary<Sharp.PdfName, int> { [Sharp.PdfName.Contents] = estimatedSize * 2 + 2 });

            IDigest digest = DigestUtilities.GetDigest(externalSignature.GetHashAlgorithm());
            // Em blocos de 8192 bytes: o RangeStream do iTextSharp.LGPLv2.Core falha com o buffer maior do Stream.CopyTo
            byte[] buffer = new byte[8192];
            int read;
            using (Stream range = appearance.RangeStream)
            {
                while ((read = range.Read(buffer, 0, buffer.Length)) > 0)
                {
                    digest.BlockUpdate(buffer, 0, read);
                }
            }
            byte[] hash = DigestUtilities.DoFinal(digest);

            Sharp.PdfPkcs7 pkcs7 = new Sharp.PdfPkcs7(chain, externalSignature.GetHashAlgorithm(), false);
            byte[] attributes = pkcs7.GetAuthenticatedAttributeBytes(hash, null, null, standard);
            pkcs7.SetExternalDigest(externalSignature.Sign(attributes), null, externalSignature.GetEncryptionAlgorithm());
            byte[] encoded = pkcs7.GetEncodedPkcs7(hash, null, null, null, standard);

            if (encoded.Length > estimatedSize)
            {
                throw new IOException("Espaço insuficiente para a assinatura");
            }
            byte[] contents = new byte[estimatedSize];
            encoded.CopyTo(contents, 0);

            Sharp.PdfDictionary update = new Sharp.PdfDictionary();
            update.Put(Sharp.PdfName.Contents, new Sharp.PdfString(contents).SetHexWriting(true));
            appearance.Close(update);
        }
    }
}
