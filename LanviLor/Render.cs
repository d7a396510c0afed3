using System.Collections.Generic;
using System.Drawing;
using System.IO;
using iTextSharp.text.pdf;
using Printing;

namespace LanviLor
{
    /// <summary>
    /// Sends filled pages to the printer, placed for pre-printed paper.
    /// </summary>
    public class Render
    {
        private readonly List<string> files;
        private readonly PointF prePrintedOffset;
        private readonly SizeF prePrintedSizeOffset;

        public Render(List<string> files, PointF prePrintedOffset, SizeF prePrintedSizeOffset)
        {
            this.files = files;
            this.prePrintedOffset = prePrintedOffset;
            this.prePrintedSizeOffset = prePrintedSizeOffset;
        }

        /// <summary>
        /// Prints every page of the files, in order, as one job: each page's content is moved by the
        /// offset (X right, Y up, in points) and stretched so that its width and height grow by the
        /// size offset; the page size stays.
        /// </summary>
        public void PrintPdf()
        {
            using (var output = new MemoryStream())
            {
                var document = new iTextSharp.text.Document();
                PdfWriter writer = PdfWriter.GetInstance(document, output);
                foreach (string file in files)
                {
                    var reader = new PdfReader(file);
                    for (int i = 1; i <= reader.NumberOfPages; i++)
                    {
                        iTextSharp.text.Rectangle size = reader.GetPageSizeWithRotation(i);
                        document.SetPageSize(size);
                        if (document.IsOpen()) document.NewPage(); else document.Open();
                        float scaleX = (size.Width + prePrintedSizeOffset.Width) / size.Width;
                        float scaleY = (size.Height + prePrintedSizeOffset.Height) / size.Height;
                        writer.DirectContent.AddTemplate(writer.GetImportedPage(reader, i),
                            scaleX, 0, 0, scaleY, prePrintedOffset.X, prePrintedOffset.Y);
                    }
                    reader.Close();
                }
                document.Close();
                Printer.Print("LanviLor.Forms2021", output.ToArray());
            }
        }
    }
}
