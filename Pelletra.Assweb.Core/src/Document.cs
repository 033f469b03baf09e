/*
 * Runs one signing job. Sign validates the content, downloads the file through Service, signs it
 * as a PDF or as a detached PKCS#7 depending on the returned media type, and uploads the results
 * as multipart fields. SignPdf and SignP7S can also be called on their own. Each one revalidates
 * the content and replaces the matching signer, whose FileOut holds the signed bytes until Dispose
 * closes it.
 */
using Pelletra.Assweb.Core.DataContent;
using Pelletra.Assweb.Core.Signatures;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace Pelletra.Assweb.Core
{
    public class Document : IDisposable
    {
        public Content Content { get; set; }
        public PdfSigner PdfSigner { get; set; }
        public P7SSigner P7SSigner { get; set; }

        public Document()
        {
        }

        public Document(Content content)
        {
            Content = content;
        }


        /// <summary>
        /// Faz a assinatura dos arquivos de acordo com o tipo e envia a assinatura para o servidor ass'web
        /// </summary>
        public void Sign()
        {
            // Code 13 means there is no Content; Validate then raises 5, 6 or 7 for token or
            // certificate problems.
            if (Content == null)
            {
                throw new AsswebException("Não existe conteudo a ser analizado a assinado", 13);
            }

            Content.Validate();

            List<ServiceField> fields = new List<ServiceField>();


            Service service = new Service()
            {
                Content = Content,
            };

            // Download do arquivo
            Stream file = service.Download("");

            // Verifica o tipo do arquivo
            if (service.MediaType == "application/pdf")
            {
                // Faz as assinaturas
                SignPdf(file);
                // The signed PDF goes out as file[0], under the downloaded name with a .pdf
                // extension.
                fields.Add(new ServiceField()
                {
                    Name = "file[0]",
                    FileName = service.CreateName("pdf"),
                    Content = new ByteArrayContent(PdfSigner.FileOut.ToArray()),
                });

                if (Content.Details.CreatePkcs7)
                {
                    // A second download asks the service for the pkcs7 variant, and the .p7s
                    // (file[1]) signs that stream rather than the stamped PDF.
                    SignP7S(service.Download("pkcs7"));
                    fields.Add(new ServiceField
                    {
                        Name = "file[1]",
                        FileName = service.CreateName("p7s"),
                        Content = new ByteArrayContent(P7SSigner.FileOut.ToArray())
                    });
                }
            }
            else
            {
                // Faz as assinaturas
                SignP7S(file);
                // Non-PDF files get only a detached .p7s, named after the download; for example,
                // contrato.docx becomes contrato.p7s.
                fields.Add(new ServiceField()
                {
                    Name = "file[0]",
                    FileName = service.CreateName("p7s"),
                    Content = new ByteArrayContent(P7SSigner.FileOut.ToArray()),
                });
            }

            // Faz o upload dos arquivos assinados
            service.Upload(fields);
        }


        /// <summary>
        /// Faz a assinatura em arquivos PDF
        /// </summary>
        /// <param name="file">Arquivo a ser assinado</param>
        public void SignPdf(Stream file)
        {
            if (Content == null)
            {
                throw new AsswebException("Não existe conteudo a ser analizado a assinado", 13);
            }

            Content.Validate();

            // Faz a assinatura
            PdfSigner = new PdfSigner(Content.Certificate)
            {
                FileIn = file
            };
            // ChangeSettings must run before Sign. It rewrites the title and subject only while
            // the file has no signatures, and Sign then closes FileIn.
            PdfSigner.ChangeSettings(Content.Details.Subject, Content.Details.Description);
            PdfSigner.Sign();
        }


        /// <summary>
        /// Faz a assinatura em arquivos P7S
        /// </summary>
        /// <param name="file">Arquivo a ser assinado</param>
        public void SignP7S(Stream file)
        {
            if (Content == null)
            {
                throw new AsswebException("Não existe conteudo a ser analizado a assinado", 13);
            }

            Content.Validate();

            // Faz a assinatura
            P7SSigner = new P7SSigner(Content.Certificate)
            {
                FileIn = file
            };
            P7SSigner.Sign();
        }


        /// <summary>
        /// Each Sign already closes its input stream, so only the signers' output streams are
        /// released here.
        /// </summary>
        public void Dispose()
        {
            if (PdfSigner != null)
            {
                PdfSigner.Dispose();
            }

            if (P7SSigner != null)
            {
                P7SSigner.Dispose();
            }

            GC.SuppressFinalize(this);
        }
    }
}
