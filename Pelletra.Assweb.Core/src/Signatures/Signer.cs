/*
 * Base signer holding an input stream, an output buffer and a certificate. Its Sign does nothing,
 * so subclasses override it.
 */
using Pelletra.Assweb.Core.Cryptography;
using System.IO;

namespace Pelletra.Assweb.Core.Signatures
{
    public class Signer
    {
        public virtual Stream FileIn { get; set; }
        public virtual MemoryStream FileOut { get; protected set; }
        public virtual Certificate Certificate { get; set; }

        public Signer(Certificate certificate)
        {
            Certificate = certificate;
        }

        public virtual void Sign()
        {
        }
    }
}
