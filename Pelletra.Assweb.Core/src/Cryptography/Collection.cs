/*
 * Lists the current user's personal certificates whose issuer matches ICP-Brasil, wraps each in
 * Certificate and drops those failing Validate. Get(id) searches that same filtered list by
 * thumbprint.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Pelletra.Assweb.Core.Cryptography
{
    public static class Collection
    {
        public static List<Certificate> Get()
        {
            Certificate certificate;
            X509Certificate2Collection data = GetCollection();
            var certificates = new List<Certificate>();

            for (var i = 0; i < data.Count; i++)
            {
                certificate = new Certificate(data[i]);

                // Validate() with no argument returns false instead of throwing, so expired or
                // not-yet-valid certificates are skipped silently.
                if (certificate.Validate())
                {
                    certificates.Add(certificate);                                   
                }
            }

            return certificates;                                            
        }

        /// <summary>
        /// The id is trimmed and compared with Id, the thumbprint set by Fill. If several
        /// certificates match, the last one wins.
        /// </summary>
        public static Certificate Get(string id)
        {
            Certificate certificate = null;

            if (string.IsNullOrWhiteSpace(id))
            {
                throw new AsswebException("Identificador do certificado digital invalido", 1);
            }

            /// Encontra o certificado desejado
            Get().ForEach(c => { certificate = (c.Id == id.Trim()) ? c : certificate; });

            /// Verifica se foi encontrado
            if (certificate == null)
            {
                throw new AsswebException("O certificado digital selecionado não foi encontrado", 2);
            }

            /// Retora...
            return certificate;
        }

        private static X509Certificate2Collection GetCollection()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);

            store.Open(OpenFlags.ReadOnly);

            // The false argument means results are not limited to certificates whose chain
            // validates.
            return store.Certificates.Find(X509FindType.FindByIssuerName, "ICP-Brasil", false);
        }
    }
}
