/*
 * Exception that carries a numeric error code beside its message. Opt-in JSON serialization writes
 * only "code" and "message".
 */
using Newtonsoft.Json;

namespace Pelletra.Assweb.Core
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AsswebException : System.Exception
    {
        private int _code;

        [JsonProperty("code")]
        public int Code
        {
            get { return _code; }
        }

        [JsonProperty("message")]
        public override string Message => base.Message;

        public AsswebException()
        {
        }

        /// <summary>
        /// The code defaults to 999 when it is omitted; the parameterless constructor leaves it at
        /// 0.
        /// </summary>
        public AsswebException(string message, int code = 999) : base(message)
        {
            _code = code;
        }
    }
}
