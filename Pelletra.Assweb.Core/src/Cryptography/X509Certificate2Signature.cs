using iText.Signatures;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Pelletra.Assweb.Core.Cryptography
{
    /// <summary>
    /// Assinatura externa feita com a chave privada do certificado (num token A3 é o uso da chave que pede o PIN)
    /// </summary>
    public class X509Certificate2Signature : IExternalSignature
    {
        private readonly X509Certificate2 _certificate;
        private readonly string _hashAlgorithm;

        /// <param name="certificate">Certificado com a chave privada</param>
        /// <param name="hashAlgorithm">Nome do algoritmo de hash (ex.: "SHA-256")</param>
        public X509Certificate2Signature(X509Certificate2 certificate, string hashAlgorithm)
        {
            _certificate = certificate;
            _hashAlgorithm = hashAlgorithm;
        }

        public string GetHashAlgorithm()
        {
            return _hashAlgorithm;
        }

        public string GetEncryptionAlgorithm()
        {
            return (_certificate.PrivateKey is DSA) ? "DSA" : "RSA";
        }

        /// <summary>
        /// Assina a mensagem com a chave privada do certificado
        /// </summary>
        public byte[] Sign(byte[] message)
        {
            HashAlgorithmName hash = new HashAlgorithmName(_hashAlgorithm.Replace("-", ""));

            if (_certificate.PrivateKey is DSA dsa)
            {
                return dsa.SignData(message, hash);
            }
            return ((RSA)_certificate.PrivateKey).SignData(message, hash, RSASignaturePadding.Pkcs1);
        }
    }
}
