using System.Collections.Generic;
using System.IO;
using FireFormInterfaces;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace LanviLor
{
    /// <summary>
    /// Fills a one-page PDF template with field values, one output page per ApplyDataToPage call.
    /// </summary>
    public class Generate
    {
        private readonly byte[] template;
        private readonly bool isDraft;
        private readonly bool addTextLabels;
        private readonly List<byte[]> pages = new List<byte[]>();

        public Generate(Stream template, bool isDraft, bool addTextLabels)
        {
            using (var copy = new MemoryStream())
            {
                template.CopyTo(copy);
                this.template = copy.ToArray();
            }
            this.isDraft = isDraft;
            this.addTextLabels = addTextLabels;
        }

        /// <summary>
        /// Adds the template's page with each field the template has set to its value and flattened;
        /// other names are skipped.
        /// </summary>
        public void ApplyDataToPage(List<FieldData> fields)
        {
            var reader = new PdfReader(template);
            using (var output = new MemoryStream())
            {
                var stamper = new PdfStamper(reader, output);
                AcroFields form = stamper.AcroFields;
                PdfContentByte over = stamper.GetOverContent(1);
                BaseFont font = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, false);
                foreach (FieldData field in fields)
                {
                    if (!form.Fields.ContainsKey(field.Name))
                        continue;
                    form.SetField(field.Name, field.Value);
                    if (addTextLabels)
                    {
                        // Positions come as page, left, bottom, right, top per widget.
                        float[] box = form.GetFieldPositions(field.Name);
                        string label = field.Name.Split('#')[0];
                        over.BeginText();
                        over.SetFontAndSize(font, 6);
                        over.ShowTextAligned(Element.ALIGN_LEFT, label, box[1], box[4] + 2, 0);
                        over.EndText();
                    }
                }
                if (isDraft)
                {
                    Rectangle size = reader.GetPageSize(1);
                    over.BeginText();
                    over.SetFontAndSize(font, 96);
                    over.SetGrayFill(0.75f);
                    over.ShowTextAligned(Element.ALIGN_CENTER, "DRAFT", size.Width / 2, size.Height / 2, 45);
                    over.EndText();
                }
                stamper.FormFlattening = true;
                stamper.Close();
                pages.Add(output.ToArray());
            }
            reader.Close();
        }

        /// <summary>
        /// Writes all pages, in the order applied, as one PDF at path.
        /// </summary>
        public void Save(string path)
        {
            using (var file = new FileStream(path, FileMode.Create))
            {
                var document = new Document();
                var copy = new PdfCopy(document, file);
                document.Open();
                foreach (byte[] page in pages)
                {
                    var reader = new PdfReader(page);
                    // The flattened page keeps an emptied form; copied along, it would leave a
                    // reference to an object the copy does not write.
                    reader.Catalog.Remove(PdfName.Acroform);
                    copy.AddPage(copy.GetImportedPage(reader, 1));
                    reader.Close();
                }
                document.Close();
            }
        }

        /// <summary>
        /// Writes each page as its own temporary PDF and returns the paths in page order.
        /// </summary>
        public List<string> SaveToFiles()
        {
            var paths = new List<string>();
            foreach (byte[] page in pages)
            {
                string path = Path.GetTempFileName();
                File.WriteAllBytes(path, page);
                paths.Add(path);
            }
            return paths;
        }
    }
}
