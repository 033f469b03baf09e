/*
 * One lookup row: an extension with its leading dot, a MIME type and a description.
 */
namespace Pelletra.Assweb.Core
{
    public class MimeType
    {
        public string Extension { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
    }
}
