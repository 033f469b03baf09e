using Pelletra.Assweb.Core.Cryptography;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Properties;
using iText.Signatures;
using Org.BouncyCastle.X509;
using System;
using System.IO;

namespace Pelletra.Assweb.Core.Signatures
{
    public class PdfSigner : Signer, IDisposable
    {
        public override Stream FileIn
        {
            get { return _fileIn; }
            set
            {
                _fileIn = value;
                // Troca a posição para o inicio do arquivo
                _fileIn.Position = 0;

                try
                {
                    // Faz a leitura do arquivo para verificar as assinaturas existentes
                    using (PdfDocument pdfDocument = new PdfDocument(new PdfReader(_fileIn)))
                    {
                        Signatures = new SignatureUtil(pdfDocument).GetSignatureNames().Count;
                    }
                }
                catch { }
                // Troca a posição para o inicio do arquivo
                _fileIn.Position = 0;
            }
        }
        public override MemoryStream FileOut { get; protected set; }
        public override Certificate Certificate { get; set; }
        public int Signatures { get; protected set; }
        private Stream _fileIn;

        public PdfSigner(Certificate certificate) : base(certificate)
        {
        }

        /// <summary>
        /// Faz a assinatura
        /// </summary>
        public override void Sign()
        {
            try
            {
                // Cria o objeto responsável por inserir a assinatura no arquivo
                iText.Signatures.PdfSigner signer = CreateSigner();

                // Cria a assinatura visual
                CreateSignature(signer);

                // Cria a assinatura criptográfica
                CreateSign(signer);
            }
            finally
            {
                FileIn.Close();
                FileIn.Dispose();
            }
        }

        /// <summary>
        /// Troca o titulo e o assunto do arquivo pdf caso ele ainda não esteja assinado
        /// </summary>
        public PdfSigner ChangeSettings(string title, string subject)
        {
            if (Signatures == 0)
            {
                // Obtem um nome temporario
                string tempFile = System.IO.Path.GetTempFileName();

                // Cria o arquivo
                using (Stream fileOut = File.Create(tempFile))
                {
                    // Faz a edição
                    using (PdfDocument pdfDocument = new PdfDocument(new PdfReader(FileIn), new PdfWriter(fileOut)))
                    {
                        PdfDocumentInfo info = pdfDocument.GetDocumentInfo();
                        info.SetTitle(title);
                        info.SetSubject(subject);
                    }
                    FileIn.Close();

                    // Abre o arquivo temporario para ser usado na execução da assinatura (apagado ao ser fechado)
                    _fileIn = new FileStream(tempFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
                }
            }
            return this;
        }


        /// <summary>
        /// Cria o objeto responsável por inserir a assinatura no arquivo
        /// </summary>
        protected iText.Signatures.PdfSigner CreateSigner()
        {
            // Obtem um leitor do arquivo de entrada
            PdfReader reader = new PdfReader(FileIn);
            // Define as propriedades do arquivo
            StampingProperties properties = new StampingProperties();
            // Caso o arquivo já esteja assinado por outra pessoa será adicionada esta assinatura junto a outra
            if (Signatures > 0)
            {
                properties.UseAppendMode();
            }
            // Cria o arquivo de saida
            FileOut = new MemoryStream();
            // Retorna o objeto responsável por inserir a assinatura no arquivo
            return new iText.Signatures.PdfSigner(reader, FileOut, properties);
        }


        /// <summary>
        /// Cria a assinatura visual do arquivo
        /// </summary>
        protected void CreateSignature(iText.Signatures.PdfSigner signer)
        {
            // Configurações defatuais
            int maxSignatures = 0;
            float marginBorder = 10, marginPage = 4;                        // Margem do assinatura e a margen entre assinaturas
            float width = 595, height = 842;                                // Tamanho default da página, caso não consiga encontra-lo no documento
            float signatureHeight = 135, signatureWidth = 30;               // Tamanho da assinatura
            float startX = width - signatureWidth, startY = marginBorder;   // Posição inicial da assinatura

            // Obtem a appareance
            PdfSignatureAppearance signatureAppearance = signer.GetSignatureAppearance();

            // Obtem o tamanho da página
            if (signer != null && signer.GetDocument().GetFirstPage() != null)
            {
                Rectangle rectangle = signer.GetDocument().GetFirstPage().GetPageSize();
                width = rectangle.GetWidth();
                height = rectangle.GetHeight();
            }

            // Calcula o numero maximo de assinaturas visiveis
            maxSignatures = (Convert.ToInt32((height - (marginBorder * 2)) / (signatureHeight + (marginPage / 2)))) * 2;

            #region Gera a assinatura

            // Altera a posição inicial caso a quantidade de assinaturas já contidas no arquivo navegem para o próximo ponto inicial
            for (int i = 0; i < maxSignatures; i++)
            {
                // Caso a quantidade de assinaturas válidas contidas no arquivo ultrapasse a metade da página, começasse a desenhar na lateral esquerda
                if (i == (maxSignatures / 2))
                {
                    startX = marginBorder;
                    startY = marginBorder;
                }
                // Caso a quantidade de assinaturas equivalha a quantidade de assinaturas validas presentes no arquivo renderiza a assinatura corrente
                if (i == Signatures)
                {
                    // Define a coordenada horizontal
                    startX = i >= (maxSignatures / 2) ? marginBorder : width - (signatureWidth + marginBorder);

                    // Define as configurações da assinatura
                    signatureAppearance
                        .SetRenderingMode(PdfSignatureAppearance.RenderingMode.GRAPHIC_AND_DESCRIPTION)
                        .SetPageRect(new Rectangle(startX, startY, signatureWidth, signatureHeight));
                    PdfCanvas canvas = new PdfCanvas(signatureAppearance.GetLayer2(), signer.GetDocument());
                    Paragraph paragraph = new Paragraph()
                        .SetWidth(signatureHeight)
                        .SetHeight(signatureWidth)
                        .SetRotationAngle(Math.PI / 2)
                        .SetFontSize(6)
                        .Add(GetWatermark());

                    // Cria a assinatura visual no documento
                    new Canvas(canvas, signer.GetDocument(), signer.GetDocument().GetPage(1).GetPageSize())
                        .ShowTextAligned(paragraph, 0, 0, TextAlignment.LEFT);

                    // Encerra o laço de repetição
                    break;
                }
                startY += signatureHeight + marginPage;
            }

            #endregion Gera a assinatura
        }

        /// <summary>
        /// Assina o arquivo usando a assinatura criptográfica
        /// </summary>
        protected void CreateSign(iText.Signatures.PdfSigner signer)
        {
            // Cria a variavel externa
            IExternalSignature signature = new Cryptography.X509Certificate2Signature(Certificate.Data, "SHA-256");

            // Cria o certificado
            X509Certificate[] chain = new X509Certificate[]
            {
                (new X509CertificateParser()).ReadCertificate(Certificate.Data.RawData)
            };

            // Faz a assinatura
            signer.SignDetached(signature, chain, null, null, null, 0, iText.Signatures.PdfSigner.CryptoStandard.CADES);

            // Troca o conteúdo e retorna ao inicio o StramOut para evitar erros
            FileOut = new MemoryStream(FileOut.ToArray());
            FileOut.Position = 0;
        }

        /// <summary>
        /// Retorna o texto de objeto de assinatura
        /// </summary>
        protected string GetWatermark()
        {
            return $"Assinado digitalmente por {Certificate.Owner}:{Certificate.Document} Data: {DateTime.Now.ToString()}";
        }

        public void Dispose()
        {
            if (FileOut != null)
            {
                FileOut.Close();
                FileOut.Dispose();
            }
            GC.SuppressFinalize(this);
        }
    }
}
