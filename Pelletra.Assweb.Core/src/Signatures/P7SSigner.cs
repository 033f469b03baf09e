/*
 * Produces a detached CMS/PKCS#7 signature over the whole input. Sign buffers FileIn, signs it
 * with the certificate, stores the encoded signature in FileOut rewound to position 0, and closes
 * FileIn. Dispose closes FileOut.
 */
using Pelletra.Assweb.Core.Cryptography;
using System;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Pelletra.Assweb.Core.Signatures
{
    public class P7SSigner : Signer, IDisposable
    {
        public override Stream FileIn { get; set; }
        public override MemoryStream FileOut { get; protected set; }
        public override Certificate Certificate { get; set; }

        public P7SSigner(Certificate certificate) : base(certificate)
        {
        }

        public override void Sign()
        {
            using (MemoryStream fileInMemory = new MemoryStream())
            {
                FileIn.CopyTo(fileInMemory);

                // The true flag makes the signature detached, so FileOut carries no copy of the
                // signed bytes.
                SignedCms signedCms = new SignedCms(new ContentInfo(fileInMemory.ToArray()), true);
                // The signer is identified by issuer and serial number, the whole certificate
                // chain is embedded, and a signing-time attribute is added below.
                CmsSigner cmsSigner = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, Certificate.Data)
                {
                    IncludeOption = X509IncludeOption.WholeChain
                };

                cmsSigner.SignedAttributes.Add(new Pkcs9SigningTime());

                signedCms.ComputeSignature(cmsSigner);

                FileOut = new MemoryStream(signedCms.Encode());
                FileOut.Position = 0;

                FileIn.Close();
                FileIn.Dispose();
            }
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
