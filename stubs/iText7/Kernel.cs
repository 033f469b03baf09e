// Substituto do iText 7 (nenhuma versão é servida no NuGet): iText.Kernel com apenas os membros que o
// PdfSigner do Pelletra.Assweb.Core chama. O trabalho real com o PDF é feito pelo iTextSharp.LGPLv2.Core.
using System;
using System.IO;
using System.util;
using Sharp = iTextSharp.text.pdf;

namespace iText.Kernel.Geom
{
    /// <summary>
    /// The document argument is ignored in this stub; the canvas draws straight into the iTextSharp
    /// template it is given, while iText 7 takes a form XObject tied to that document.
    /// </summary>
    public class Rectangle
    {
        internal readonly float X, Y, Width, Height;

        public Rectangle(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        internal Rectangle(iTextSharp.text.Rectangle rectangle)
            : this(rectangle.Left, rectangle.Bottom, rectangle.Width, rectangle.Height)
        {
        }

        public float GetWidth() => Width;
        public float GetHeight() => Height;

        internal iTextSharp.text.Rectangle ToSharp() => new iTextSharp.text.Rectangle(X, Y, X + Width, Y + Height);
    }
}

namespace iText.Kernel.Pdf
{
    public class PdfReader
    {
        internal readonly Sharp.PdfReader Reader;

        /// <summary>Lê o PDF inteiro; o stream continua aberto para quem o passou.</summary>
        public PdfReader(Stream stream)
        {
            Reader = new Sharp.PdfReader(stream, true);
        }
    }

    public class PdfWriter
    {
        internal readonly Stream Stream;

        public PdfWriter(Stream stream)
        {
            Stream = stream;
        }
    }

    public class StampingProperties
    {
        internal bool AppendMode { get; private set; }

        public StampingProperties UseAppendMode()
        {
            AppendMode = true;
            return this;
        }
    }

    public class PdfDocumentInfo
    {
        /// <summary>
        /// Starts empty instead of holding the file's existing info, as iText 7 does. Only the
        /// values set through SetTitle and SetSubject reach the PDF, handed to the stamper when an
        /// editing document is disposed; a read-only document drops them.
        /// </summary>
        internal readonly INullValueDictionary<string, string> Values = new NullValueDictionary<string, string>();

        public PdfDocumentInfo SetTitle(string title)
        {
            Values["Title"] = title;
            return this;
        }

        public PdfDocumentInfo SetSubject(string subject)
        {
            Values["Subject"] = subject;
            return this;
        }
    }

    public class PdfPage
    {
        private readonly Geom.Rectangle _size;

        internal PdfPage(Geom.Rectangle size)
        {
            _size = size;
        }

        public Geom.Rectangle GetPageSize() => _size;
    }

    /// <summary>
    /// Documento só de leitura (PdfReader) ou de edição (PdfReader e PdfWriter): no Dispose a edição
    /// grava as informações do documento e fecha o stream do PdfWriter.
    /// </summary>
    public class PdfDocument : IDisposable
    {
        internal readonly Sharp.PdfReader Reader;
        private readonly Sharp.PdfStamper _stamper;
        private readonly Stream _output;
        private readonly PdfDocumentInfo _info = new PdfDocumentInfo();

        public PdfDocument(PdfReader reader)
        {
            Reader = reader.Reader;
        }

        public PdfDocument(PdfReader reader, PdfWriter writer) : this(reader)
        {
            _stamper = new Sharp.PdfStamper(Reader, writer.Stream);
            _output = writer.Stream;
        }

        public PdfDocumentInfo GetDocumentInfo() => _info;

        public PdfPage GetFirstPage() => GetPage(1);

        public PdfPage GetPage(int pageNumber) => new PdfPage(new Geom.Rectangle(Reader.GetPageSize(pageNumber)));

        public void Dispose()
        {
            if (_stamper != null)
            {
                _stamper.MoreInfo = _info.Values;
                _stamper.Close();
                _output.Close();
            }
            Reader.Close();
        }
    }
}

namespace iText.Kernel.Pdf.Canvas
{
    public class PdfCanvas
    {
        internal readonly Sharp.PdfContentByte Content;

        public PdfCanvas(Sharp.PdfTemplate layer, PdfDocument document)
        {
            Content = layer;
        }
    }
}
