// Substituto do iText 7 (nenhuma versão é servida no NuGet): iText.Layout com apenas os membros que o
// PdfSigner do Pelletra.Assweb.Core chama. O texto é desenhado pelo ColumnText do iTextSharp.LGPLv2.Core.
using System;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Layout.Element;
using iText.Layout.Properties;
using Font = iTextSharp.text.Font;
using Phrase = iTextSharp.text.Phrase;
using Sharp = iTextSharp.text.pdf;

namespace iText.Layout.Properties
{
    public enum TextAlignment
    {
        LEFT = iTextSharp.text.Element.ALIGN_LEFT
    }
}

namespace iText.Layout.Element
{
    public class Paragraph
    {
        internal string Text = "";
        internal float Width, Height, FontSize = 12;
        internal double RotationAngle;

        public Paragraph SetWidth(float width)
        {
            Width = width;
            return this;
        }

        public Paragraph SetHeight(float height)
        {
            Height = height;
            return this;
        }

        public Paragraph SetRotationAngle(double radians)
        {
            RotationAngle = radians;
            return this;
        }

        public Paragraph SetFontSize(float fontSize)
        {
            FontSize = fontSize;
            return this;
        }

        public Paragraph Add(string text)
        {
            Text += text;
            return this;
        }
    }
}

namespace iText.Layout
{
    public class Canvas
    {
        private readonly PdfCanvas _canvas;

        public Canvas(PdfCanvas canvas, PdfDocument document, Kernel.Geom.Rectangle rootArea)
        {
            _canvas = canvas;
        }

        /// <summary>
        /// Desenha o parágrafo na sua caixa (largura x altura), quebrando as linhas na largura, girada pelo
        /// ângulo do parágrafo, com o canto inferior esquerdo da caixa girada em (x, y).
        /// </summary>
        public Canvas ShowTextAligned(Paragraph paragraph, float x, float y, TextAlignment textAlign)
        {
            double cos = Math.Cos(paragraph.RotationAngle), sin = Math.Sin(paragraph.RotationAngle);
            double w = paragraph.Width, h = paragraph.Height;
            double minX = Math.Min(Math.Min(0, w * cos), Math.Min(-h * sin, w * cos - h * sin));
            double minY = Math.Min(Math.Min(0, w * sin), Math.Min(h * cos, w * sin + h * cos));

            Sharp.PdfContentByte content = _canvas.Content;
            content.SaveState();
            content.ConcatCtm((float)cos, (float)sin, (float)-sin, (float)cos, (float)(x - minX), (float)(y - minY));

            Sharp.ColumnText column = new Sharp.ColumnText(content);
            column.SetSimpleColumn(new Phrase(paragraph.Text, new Font(Font.HELVETICA, paragraph.FontSize)),
                0, 0, paragraph.Width, paragraph.Height, paragraph.FontSize * 1.2f, (int)textAlign);
            column.Go();

            content.RestoreState();
            return this;
        }
    }
}
