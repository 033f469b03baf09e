#region

using Newtonsoft.Json;
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

#endregion

namespace Pelletra.Assweb.Core.Cryptography
{
    [JsonObject(MemberSerialization.OptIn, ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Certificate
    {
        #region Propriedades

        /// <summary>
        /// Caminho do arquivo (Utilizado apenas para certificados A1)
        /// </summary>
        public string File { get; protected set; }

        /// <summary>
        /// Identificador do certificado
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; protected set; }

        /// <summary>
        /// Titular do certificado
        /// </summary>
        [JsonProperty("owner")]
        public string Owner { get; protected set; }

        /// <summary>
        /// Documento registrado no certificado
        /// </summary>
        public string Document { get; protected set; }

        /// <summary>
        /// Senha do certificado
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Determina se os dados do certificado digital poderão ser serializados  
        /// </summary>
        public bool IsEncodable { get; set; }

        /// <summary>
        /// Tipo de armazenamento do certificado
        /// </summary>
        public CertificateType Type { get; protected set; }

        /// <summary>
        /// Dados do certificado
        /// </summary>
        public X509Certificate2 Data
        {
            get
            {
                return _data;
            }
            protected set
            {
                _data = value;
                Fill();
            }
        }
        private X509Certificate2 _data;


        /// <summary>
        /// Dados do certificado raw
        /// </summary>
        [JsonProperty("data")]
        public string RawData
        {
            get
            {
                return (IsEncodable) ? Encodable.Encode(Convert.ToBase64String(Data.RawData)) : null;
            }
            set
            {
                if (string.IsNullOrEmpty(value) == false)
                {
                    Data = new X509Certificate2(Convert.FromBase64String(Encodable.Decode<string>(value)));
                }
            }
        }

        #endregion

        #region Construtores

        /// <summary>
        /// Inicializa a classe Certificado
        /// </summary>
        public Certificate() { }

        /// <summary>
        /// Inicializa e preenche a classe Certificado
        /// </summary>
        /// <param name="data">Dados do certificado digital</param>
        public Certificate(X509Certificate2 data) : this()
        {
            Data = data;
        }

        /// <summary>
        /// Inicializa e preenche a classe Certificado
        /// </summary>
        /// <param name="id">Identificador do certificado</param>
        /// <param name="owner">Titular do certificado</param>
        /// <param name="document">Documento registrado no certificado</param>
        public Certificate(string id, string owner, string document) : this()
        {
            Id = id;
            Owner = owner;
            Document = document;
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Carrega um certificado A3 a partir do seu id 
        /// </summary>
        /// <param name="id">Identificador do certificado digital</param>
        public void Load(string id)
        {
            Data = Collection.Get(id).Data;
            Type = CertificateType.A3;
        }

        /// <summary>
        /// Carrega um certificado A1 a partir do seu arquivo e senha de acesso
        /// </summary>
        /// <param name="file">Arquivo fisico do certificado digital</param>
        /// <param name="password">Senha de acesso do certificado</param>
        public void Load(string file, string password)
        {
            X509Certificate2 certificate;

            if (!System.IO.File.Exists(file))
            {
                throw new AsswebException("O arquivo do certificado digital não existe", 10);
            }
            try
            {
                certificate = new X509Certificate2(System.IO.File.ReadAllBytes(file), password, X509KeyStorageFlags.Exportable);
            }
            catch
            {
                throw new AsswebException("Certificado digital incompatível ou corrompido", 11);
            }

            Data = certificate;
            File = file;
            Type = CertificateType.A1;

            Validate(true);
        }

        /// <summary>
        /// Valida o certificado
        /// </summary>
        /// <param name="showThrow">Gera exceção caso o certificado seja invalido (FORCE)</param>
        public bool Validate(bool showThrow = false)
        {
            var valid = true;

            try
            {
                if (Data == null)
                {
                    throw new AsswebException("Não existe certificado digital a ser validado", 13);
                }

                if (Data.NotBefore > DateTime.Now)
                {
                    throw new AsswebException("O certificado digital ainda não está em vigor", 13);
                }

                if (Data.NotAfter < DateTime.Now)
                {
                    throw new AsswebException("O certificado digital não é mais valido", 14);
                }

                if (Data.Issuer.Contains("ICP-Brasil") == false)
                {
                    throw new AsswebException("O certificado digital não pertence a raiz ICP-Brasil", 12);
                }
            }
            catch (Exception e)
            {
                valid = false;

                if (showThrow)
                {
                    throw e;
                }
            }

            return valid;
        }

        /// <summary>
        /// Efetua autenticação no certificado informando o PIN de acesso
        /// </summary>
        public void Authenticate()
        {
            try
            {
                if(Type == CertificateType.A3)
                {
                    new X509Certificate2Signature(Data, "SHA-1").Sign(new byte[0]);
                }
                
            }
            catch
            {
                throw new AsswebException("O PIN do certificado está incorreto", 16);
            }
        }

        /// <summary>
        /// Efetua autenticação no certificado informando o PIN de acesso
        /// </summary>
        /// <param name="password">PIN de acesso - Apenas A3</param>
        public void Authenticate(string password)
        {
            try
            {
                if (Type == CertificateType.A3)
                {
                    var securePassword = new SecureString();
                    foreach (char c in password)
                        securePassword.AppendChar(c);

                    if (Data.PrivateKey is RSACryptoServiceProvider)
                    {
                        RSACryptoServiceProvider currentProvider = (RSACryptoServiceProvider)Data.PrivateKey;
                        RSACryptoServiceProvider provider = new RSACryptoServiceProvider(
                            new CspParameters
                            {
                                ProviderType = currentProvider.CspKeyContainerInfo.ProviderType,
                                ProviderName = currentProvider.CspKeyContainerInfo.ProviderName,
                                KeyNumber = (int)currentProvider.CspKeyContainerInfo.KeyNumber,
                                KeyContainerName = currentProvider.CspKeyContainerInfo.KeyContainerName,
                                KeyPassword = securePassword,
                                Flags = CspProviderFlags.NoPrompt | CspProviderFlags.UseDefaultKeyContainer
                            });
                    }
                    else
                    {
                        DSACryptoServiceProvider currentProvider = (DSACryptoServiceProvider)Data.PrivateKey;
                        DSACryptoServiceProvider provider = new DSACryptoServiceProvider(
                            new CspParameters
                            {
                                ProviderType = currentProvider.CspKeyContainerInfo.ProviderType,
                                ProviderName = currentProvider.CspKeyContainerInfo.ProviderName,
                                KeyNumber = (int)currentProvider.CspKeyContainerInfo.KeyNumber,
                                KeyContainerName = currentProvider.CspKeyContainerInfo.KeyContainerName,
                                KeyPassword = securePassword,
                                Flags = CspProviderFlags.NoPrompt | CspProviderFlags.UseDefaultKeyContainer
                            });
                    }
                }
            }
            catch
            {
                throw new AsswebException("O PIN do certificado está incorreto", 16);
            }
        }
        #region Internals

        /// <summary>
        /// Preenche a classe de certificado com os dados coletados do certificado
        /// </summary>
        protected void Fill()
        {
            string[] simpleName = Data.GetNameInfo(X509NameType.SimpleName, false).Split(':');
            Id = Data.Thumbprint;
            Owner = simpleName[0];
            Document = (simpleName.Length > 1) ? simpleName[1] : "";
        }

        #endregion

        #endregion

    }
}
