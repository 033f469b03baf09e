/*
 * Holds a request's authentication token and its certificate choice. Assigning a non-empty token
 * decodes it into Details. Validate then checks, in order, that a token is present, that it has
 * not expired, and that the chosen certificate type has its file or id.
 */
using Pelletra.Assweb.Core.Cryptography;
using Newtonsoft.Json;
using System;

namespace Pelletra.Assweb.Core.DataContent
{
    [JsonObject(MemberSerialization.OptOut)]
    public class Content
    {
        private string _token = "";

        public string Token
        {
            get { return _token; }
            // Details is refreshed only for non-empty tokens, so an empty token leaves Details
            // null. A token that fails to decode throws code 8 from this setter.
            set
            {
                _token = value;
                // O binder do Nancy 1 copia também o token vazio de um conteúdo sem token: fica para o Validate (código 6)
                if (!string.IsNullOrEmpty(_token))
                    Details = DataContent.Details.Decode(_token);
            }
        }

        public string CertificateId
        {
            get { return Certificate.Id; }
            set { Certificate.Load(value); }
        }

        public CertificateType CertificateType
        {
            get { return Certificate.Type; }
        }

        public Certificate Certificate { get; set; } = new Certificate();
        public string CertificateFile { get; set; }

        public Details Details { get; private set; }

        public void Validate()
        {
            // This check comes first so the expiry test below never dereferences a null Details.
            if (string.IsNullOrEmpty(Token))
            {
                throw new AsswebException("O token de autenticação não foi informado", 6);
            }
            // Exp is compared against the current local time in its ToBinary form, so the token's
            // Exp must be encoded the same way; an earlier value throws code 5.
            if (Details.Exp < DateTime.Now.ToBinary())
            {
                throw new AsswebException("O token informado expirou", 5);
            }

            // A1 requires CertificateFile and A3 requires CertificateId; any type other than A1 or
            // A3 passes this check without either.
            if (
                ((CertificateType == CertificateType.A1) && (String.IsNullOrEmpty(CertificateFile))) ||
                ((CertificateType == CertificateType.A3) && (String.IsNullOrEmpty(CertificateId)))
               )
                throw new AsswebException("O certificado não foi informado", 7);

        }
    }
}
