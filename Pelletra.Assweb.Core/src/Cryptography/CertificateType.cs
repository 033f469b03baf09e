/*
 * Storage kinds for a certificate: none, file-based A1, or A3 loaded by id.
 */
namespace Pelletra.Assweb.Core.Cryptography
{
    public enum CertificateType
    {
        None = 0,
        A1 = 1,
        A3 = 3
    }
}
