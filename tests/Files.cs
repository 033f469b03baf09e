/*
 * Locates the repository and the test inputs for the other test classes. The root is found once,
 * by walking up from the test binary folder until the solution file appears. Certificate files and
 * built programs are then resolved under it, and Pdf builds a one-page A4 PDF in memory.
 */
using System;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Pelletra.Assweb.Tests
{
    /// <summary>
    /// Caminhos do repositório e arquivos de teste (os certificados vêm de stubs/token/make-certificates.sh)
    /// </summary>
    public static class Files
    {
        public const string Password = "1234";

        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        public static string Token(string name) => Path.Combine(Root, "stubs", "token", "out", name);

        /// <summary>O executável de um projeto, na mesma configuração (Debug/Release) dos testes</summary>
        public static string Program(string project, string exe)
        {
            // The parent of the test binary folder names the configuration:
            // tests/bin/Release/net48 gives Release.
            string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
            return Path.Combine(Root, project, "bin", configuration, "net48", exe);
        }

        public static byte[] Pdf(string text)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Document document = new Document(PageSize.A4);
                PdfWriter.GetInstance(document, stream);
                document.Open();
                document.Add(new Paragraph(text));
                document.Close();
                return stream.ToArray();
            }
        }

        private static string FindRoot(string directory)
        {
            // TrimEnd is needed because GetDirectoryName of a path ending in a separator returns
            // that same folder, so the search would never move up.
            return File.Exists(Path.Combine(directory, "Pelletra.Assweb.slnx")) ? directory : FindRoot(Path.GetDirectoryName(directory.TrimEnd(Path.DirectorySeparatorChar)));
        }
    }
}
