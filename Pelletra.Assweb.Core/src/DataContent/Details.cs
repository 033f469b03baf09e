/*
 * Token payload for one job: ids, the texts used as the PDF's title and subject, the download and
 * upload URLs, and whether a .p7s is also made for PDFs. Encode and Decode round-trip it through
 * Encodable's JWT.
 */
namespace Pelletra.Assweb.Core.DataContent
{
    public class Details : Encodable
    {
        public int Id { get; set; }
        public string Identifier { get; set; } = "";
        public int UserId { get; set; }
        public string Subject { get; set; } = "";
        public string Description { get; set; } = "";
        public string Download { get; set; } = "";
        public string Upload { get; set; } = "";
        public bool CreatePkcs7 { get; set; } = true;

        public string Encode()
        {
            return Encodable.Encode(this);
        }
        public static Details Decode(string token)
        {
            return Encodable.Decode<Details>(token);
        }
    }
}
