/*
 * One multipart part for Service.Upload: the form field name, the file name and the body content.
 */
using System.Net.Http;

namespace Pelletra.Assweb.Core
{
    public class ServiceField
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public HttpContent Content { get; set; }
    }
}
