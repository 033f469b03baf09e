/*
 * Base for JWT payloads that carry Iat and Exp. Its static helpers sign and verify tokens with
 * HS512 and a fixed key. Any library failure becomes an AsswebException: code 9 on encode, code 8
 * on decode.
 */
using Jose;
using System.Text;

namespace Pelletra.Assweb.Core
{
    public class Encodable
    {
        private static readonly string _key = "YOUR_JWT_SIGNING_KEY";
        private static readonly JwsAlgorithm _algorithm = JwsAlgorithm.HS512;

        public long Iat { get; set; }
        public long Exp { get; set; }


        public static string Encode(object payload)
        {
            try
            {
                return JWT.Encode(payload, Encoding.UTF8.GetBytes(_key), _algorithm);
            }
            catch
            {
                throw new AsswebException("Erro na geração do token", 9);
            }
        }

        public static T Decode<T>(string token)
        {
            try
            {
                // A leading "Bearer " is stripped, so a raw Authorization header value decodes as
                // well as a bare token.
                if (token.StartsWith("Bearer "))
                {
                    token = token.Substring("Bearer ".Length);
                }

                return JWT.Decode<T>(token, Encoding.UTF8.GetBytes(_key), _algorithm);
            }
            catch
            {
                throw new AsswebException("O token de autenticação informado é invalido", 8);
            }
        }
    }
}
