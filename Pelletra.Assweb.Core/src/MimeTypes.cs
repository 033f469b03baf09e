/*
 * Static table mapping extensions to MIME types, with case-insensitive lookups in both directions.
 * Both lookups scan the list in order and return the first row that matches. Where a type or
 * extension appears more than once, row order decides the answer. A miss returns null instead of
 * an empty string.
 */
using System;
using System.Collections.Generic;

namespace Pelletra.Assweb.Core
{
    /// <summary>
    /// ContentTypes is a single mutable list shared by every caller, so rows added at runtime take
    /// part in all later lookups.
    /// </summary>
    public static class MimeTypes
    {
        /// <summary>
        /// Lista completa dos tipos MIME
        /// </summary>
        public static List<MimeType> ContentTypes { get; } = new List<MimeType>()
        {
            new MimeType { Extension = ".aac", Type = "audio/aac", Description = "Arquivo de audio AAC" },
            new MimeType { Extension = ".abw", Type = "application/x-abiword", Description = "Documento AbiWord" },
            new MimeType { Extension = ".arc", Type = "application/octet-stream", Description = "Archive document (multiple files embedded)" },
            new MimeType { Extension = ".avi", Type = "video/x-msvideo", Description = "Arquivo de audio e vídeo  Intercalar AVI" },
            new MimeType { Extension = ".azw", Type = "application/vnd.amazon.ebook", Description = "Formato eBook do Amazon Kindle" },
            new MimeType { Extension = ".bin", Type = "application/octet-stream", Description = "Qualquer tipo de dados binários" },
            new MimeType { Extension = ".bmp", Type = "image/bmp", Description = "Windows OS/2 Bitmap Graphics" },
            new MimeType { Extension = ".bz", Type = "application/x-bzip", Description = "Arquivo compactado  BZip" },
            new MimeType { Extension = ".bz2", Type = "application/x-bzip2", Description = "Arquivo compactado  BZip2" },
            new MimeType { Extension = ".csh", Type = "application/x-csh", Description = "C-Shell script" },
            new MimeType { Extension = ".css", Type = "text/css", Description = "Cascading Style Sheets (CSS)" },
            new MimeType { Extension = ".csv", Type = "text/csv", Description = "Comma-separated values (CSV)" },
            new MimeType { Extension = ".doc", Type = "application/msword", Description = "Microsoft Word" },
            new MimeType { Extension = ".docx", Type = "application/vnd.openxmlformats-officedocument.wordprocessingml.document", Description = "Microsoft Word (OpenXML)" },
            new MimeType { Extension = ".eot", Type = "application/vnd.ms-fontobject", Description = "MS Embedded OpenType fonts" },
            new MimeType { Extension = ".epub", Type = "application/epub+zip", Description = "Electronic publication (EPUB)" },
            new MimeType { Extension = ".gz", Type = "application/gzip", Description = "GZip Compressed Archive" },
            new MimeType { Extension = ".gif", Type = "image/gif", Description = "Graphics Interchange Format (GIF)" },
            new MimeType { Extension = ".htm", Type = "text/html", Description = "HyperText Markup Language (HTML)" },
            new MimeType { Extension = ".html", Type = "text/html", Description = "HyperText Markup Language (HTML)" },
            new MimeType { Extension = ".ico", Type = "image/x-icon", Description = "Icon format" },
            new MimeType { Extension = ".ics", Type = "text/calendar", Description = "iCalendar format" },
            new MimeType { Extension = ".jar", Type = "application/java-archive", Description = "Java Archive (JAR)" },
            new MimeType { Extension = ".jpeg", Type = "image/jpeg", Description = "JPEG images" },
            new MimeType { Extension = ".jpg", Type = "image/jpeg", Description = "JPEG images" },
            new MimeType { Extension = ".js", Type = "application/javascript", Description = "JavaScript (ECMAScript)" },
            new MimeType { Extension = ".json", Type = "application/json", Description = "JSON format" },
            new MimeType { Extension = ".jsonld", Type = "application/ld+json", Description = "JSON-LD format" },
            new MimeType { Extension = ".mid", Type = "audio/midi", Description = "Musical Instrument Digital Interface (MIDI)" },
            new MimeType { Extension = ".midi", Type = "audio/midi", Description = "Musical Instrument Digital Interface (MIDI)" },
            new MimeType { Extension = ".mjs", Type = "application/javascript", Description = "JavaScript module" },
            new MimeType { Extension = ".mp3", Type = "audio/mpeg", Description = "MP3 audio" },
            new MimeType { Extension = ".mpeg", Type = "video/mpeg", Description = "MPEG Video" },
            new MimeType { Extension = ".mpkg", Type = "application/vnd.apple.installer+xml", Description = "Apple Installer Package" },
            new MimeType { Extension = ".odp", Type = "application/vnd.oasis.opendocument.presentation", Description = "OpenDocument presentation document" },
            new MimeType { Extension = ".ods", Type = "application/vnd.oasis.opendocument.spreadsheet", Description = "OpenDocument spreadsheet document" },
            new MimeType { Extension = ".odt", Type = "application/vnd.oasis.opendocument.text", Description = "OpenDocument text document" },
            new MimeType { Extension = ".oga", Type = "audio/ogg", Description = "OGG audio" },
            new MimeType { Extension = ".ogv", Type = "video/ogg", Description = "OGG video" },
            new MimeType { Extension = ".ogx", Type = "application/ogg", Description = "OGG" },
            new MimeType { Extension = ".opus", Type = "audio/opus", Description = "OGG" },
            new MimeType { Extension = ".otf", Type = "font/otf", Description = "OpenType font" },
            new MimeType { Extension = ".png", Type = "image/png", Description = "Portable Network Graphics" },
            new MimeType { Extension = ".pdf", Type = "application/pdf", Description = "Adobe Portable Document Format (PDF)" },
            new MimeType { Extension = ".php", Type = "application/x-httpd-php", Description = "Hypertext Preprocessor (Personal Home Page)" },
            new MimeType { Extension = ".ppt", Type = "application/vnd.ms-powerpoint", Description = "Microsoft PowerPoint" },
            new MimeType { Extension = ".pptx", Type = "application/vnd.openxmlformats-officedocument.presentationml.presentation", Description = "Microsoft PowerPoint (OpenXML)" },
            new MimeType { Extension = ".rar", Type = "application/x-rar-compressed", Description = "RAR archive" },
            new MimeType { Extension = ".rtf", Type = "application/rtf", Description = "Rich Text Format (RTF)" },
            new MimeType { Extension = ".sh", Type = "application/x-sh", Description = "Bourne shell script" },
            new MimeType { Extension = ".svg", Type = "image/svg+xml", Description = "Scalable Vector Graphics (SVG)" },
            new MimeType { Extension = ".swf", Type = "application/x-shockwave-flash", Description = "Small web format (SWF) or Adobe Flash document" },
            new MimeType { Extension = ".tar", Type = "application/x-tar", Description = "Tape Archive (TAR)" },
            new MimeType { Extension = ".tif", Type = "image/tiff", Description = "Tagged Image File Format (TIFF)" },
            new MimeType { Extension = ".tiff", Type = "image/tiff", Description = "Tagged Image File Format (TIFF)" },
            new MimeType { Extension = ".ts", Type = "application/typescript", Description = "Typescript file" },
            new MimeType { Extension = ".ttf", Type = "font/ttf", Description = "TrueType Font" },
            new MimeType { Extension = ".txt", Type = "text/plain", Description = "Text, (generally ASCII or ISO 8859-n)" },
            new MimeType { Extension = ".vsd", Type = "application/vnd.visio", Description = "Microsoft Visio" },
            new MimeType { Extension = ".wav", Type = "audio/x-wav", Description = "Waveform Audio Format" },
            new MimeType { Extension = ".weba", Type = "audio/webm", Description = "WEBM audio" },
            new MimeType { Extension = ".webm", Type = "video/webm", Description = "WEBM video" },
            new MimeType { Extension = ".webp", Type = "image/webp", Description = "WEBP image" },
            new MimeType { Extension = ".woff", Type = "font/woff", Description = "Web Open Font Format (WOFF)" },
            new MimeType { Extension = ".woff2", Type = "font/woff2", Description = "Web Open Font Format (WOFF)" },
            new MimeType { Extension = ".xhtml", Type = "application/xhtml+xml", Description = "XHTML" },
            new MimeType { Extension = ".xls", Type = "application/vnd.ms-excel", Description = "Microsoft Excel" },
            new MimeType { Extension = ".xlsx", Type = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", Description = "Microsoft Excel" },
            new MimeType { Extension = ".xml", Type = "application/xml", Description = "XML" },
            new MimeType { Extension = ".xul", Type = "application/vnd.mozilla.xul+xml", Description = "XUL" },
            new MimeType { Extension = ".zip", Type = "application/zip", Description = "ZIP archive" },
            new MimeType { Extension = ".3gp", Type = "video/3gpp", Description = "3GPP audio/video container" },
            new MimeType { Extension = ".3g2", Type = "video/3gpp2", Description = "3GPP2 audio/video container" },
            new MimeType { Extension = ".7z", Type = "application/x-7z-compressed", Description = "7-zip archive" },
            new MimeType { Extension = ".dot", Type = "application/msword", Description = "Microsoft Word" },
            new MimeType { Extension = ".dotx", Type = "application/vnd.openxmlformats-officedocument.wordprocessingml.template", Description = "Microsoft Word (OpenXML)" },
            new MimeType { Extension = ".docm", Type = "application/vnd.ms-word.document.macroEnabled.12", Description = "Microsoft Word" },
            new MimeType { Extension = ".dotm", Type = "application/vnd.ms-word.template.macroEnabled.12", Description = "Microsoft Word" },
            new MimeType { Extension = ".xlt", Type = "application/vnd.ms-excel", Description = "Microsoft Excel" },
            new MimeType { Extension = ".xla", Type = "application/vnd.ms-excel", Description = "Microsoft Excel" },
            new MimeType { Extension = ".xltx", Type = "application/vnd.openxmlformats-officedocument.spreadsheetml.template", Description = "Microsoft Excel (OpenXML)" },
            new MimeType { Extension = ".xlsm", Type = "application/vnd.ms-excel.sheet.macroEnabled.12", Description = "Microsoft Excel" },
            new MimeType { Extension = ".xltm", Type = "application/vnd.ms-excel.template.macroEnabled.12", Description = "Microsoft Excel" },
            new MimeType { Extension = ".xlam", Type = "application/vnd.ms-excel.addin.macroEnabled.12", Description = "Microsoft Excel" },
            new MimeType { Extension = ".xlsb", Type = "application/vnd.ms-excel.sheet.binary.macroEnabled.12", Description = "Microsoft Excel" },
            new MimeType { Extension = ".pot", Type = "application/vnd.ms-powerpoint", Description = "Microsoft PowerPoint" },
            new MimeType { Extension = ".pps", Type = "application/vnd.ms-powerpoint", Description = "Microsoft PowerPoint" },
            new MimeType { Extension = ".ppa", Type = "application/vnd.ms-powerpoint", Description = "Microsoft PowerPoint" },
            new MimeType { Extension = ".potx", Type = "application/vnd.openxmlformats-officedocument.presentationml.template", Description = "Microsoft PowerPoint (OpenXML)" },
            new MimeType { Extension = ".ppsx", Type = "application/vnd.openxmlformats-officedocument.presentationml.slideshow", Description = "Microsoft PowerPoint (OpenXML)" },
            new MimeType { Extension = ".ppam", Type = "application/vnd.ms-powerpoint.addin.macroEnabled.12", Description = "Microsoft PowerPoint" },
            new MimeType { Extension = ".pptm", Type = "application/vnd.ms-powerpoint.presentation.macroEnabled.12", Description = "Microsoft PowerPoint" },
            new MimeType { Extension = ".potm", Type = "application/vnd.ms-powerpoint.template.macroEnabled.12", Description = "Microsoft PowerPoint" },
            new MimeType { Extension = ".ppsm", Type = "application/vnd.ms-powerpoint.slideshow.macroEnabled.12", Description = "Microsoft PowerPoint" },
        };


        /// <summary>
        /// Retorna a extensão de acordo com o tipo mime
        /// </summary>
        /// <param name="mimeType"></param>
        public static string GetExtension(string mimeType)
        {
            // Both sides are lowercased, so "Application/PDF" finds the .pdf row; a null argument
            // throws from ToLower. Several extensions share a type, and Find returns the earliest.
            // For example, application/octet-stream gives .arc (listed before .bin), image/jpeg
            // gives .jpeg, text/html gives .htm, application/vnd.ms-excel gives .xls and
            // application/vnd.ms-powerpoint gives .ppt.
            MimeType data = ContentTypes.Find(f => f.Type.ToLower() == mimeType.ToLower());
            if (data != null)
            {
                // The extension comes back with its leading dot, e.g. ".pdf", so a caller
                // appending it to a base name needs no separator.
                return data.Extension;
            }
            return null;
        }


        /// <summary>
        /// Retorna o tipo mime de acordo com a extenção ou nome do arquivo informado
        /// </summary>
        /// <param name="name"></param>
        public static string GetMimeType(string name)
        {
            // The first pass treats the whole name as a bare extension, so ".pdf" matches
            // directly, but "arquivo.pdf" does not.
            MimeType data = ContentTypes.Find(f => f.Extension.ToLower() == name.ToLower());
            // Only when the first pass fails and the name contains a dot is the text from the last
            // dot onward tried.
            if (data == null && name.LastIndexOf(".") >= 0)
            {
                // Only the last dot counts. "relatorio.final.PDF" becomes ".PDF", which matches
                // .pdf case-insensitively. "backup.tar.gz" becomes ".gz", giving application/gzip
                // rather than application/x-tar.
                name = name.Substring(name.LastIndexOf("."));
                data = ContentTypes.Find(f => f.Extension.ToLower() == name.ToLower());
            }
            if (data != null)
            {
                // The first matching row's Type is returned; .mjs and .js both give
                // application/javascript, so GetExtension cannot map back to .mjs.
                return data.Type;
            }
            // Reached for unknown extensions, for dotless names such as "pdf", and for names
            // ending in a dot, whose suffix "." matches no row.
            return null;
        }
    }
}
