/*
 * Each layout found by reflection is run through PrintToPDF and Print with the sample records, and
 * the PDFs are read back with PdfPig through the Pdf helpers. Values are located by splitting each
 * page into equal horizontal bands, one per slot, and asking which band a word's top falls in.
 * Print is observed by pointing the static Printer.SpoolFolder at a fresh temporary folder and
 * reading the single file left there. That shared static is why the assembly turns off test
 * parallelization.
 */
using System.Drawing;
using FireFormData;
using FireFormData.Forms2021;
using FireFormInterfaces;
using Printing;
using UglyToad.PdfPig.Content;
using Xunit;
using static FireFormInterfaces.PrintParameters;

namespace LanviLor.Forms2021.Tests
{
    public class LayoutTests
    {
        /// <summary>
        /// Each theory row holds only the layout's name, and the theory looks the type up again in
        /// Pdf.Layouts.
        /// </summary>
        public static IEnumerable<object[]> AllLayouts => Pdf.Layouts.Select(t => new object[] { t.Name });

        [Fact]
        public void TheLibraryHoldsAll93Layouts()
        {
            Assert.Equal(93, Pdf.Layouts.Count);
            // Distinct RESOURCE_NAME values keep two layouts from sharing one template file, since
            // MakeTemplates writes <RESOURCE_NAME>.pdf with FileMode.Create.
            Assert.Equal(93, Pdf.Layouts.Select(t => t.GetField("RESOURCE_NAME").GetValue(null)).Distinct().Count());
        }

        /// <summary>
        /// As a host calls it: FormKind 0 gives each record a page of its own in every slot,
        /// DifferentRecipientsPerPage puts consecutive records in consecutive slots, Print sends the same
        /// pages as one job, PrintType 0 labels every slot and PrePrintedForm none, and a batch without
        /// a record of the layout's type is refused.
        /// </summary>
        [Theory, MemberData(nameof(AllLayouts))]
        public void EveryLayoutFillsItsTemplateAndPrints(string name)
        {
            Type type = Pdf.Layouts.Single(t => t.Name == name);
            var layout = (IPrint)Activator.CreateInstance(type);
            // A slot count of 0 is allowed, and the checks below handle it.
            int slots = Pdf.Slots(type);
            List<FormRecord> records = Pdf.Records(Pdf.FormType(type));

            byte[] pdf = Pdf.ToPdf(layout, records, new PrintParameters());
            List<Page> pages = Pdf.Pages(pdf);
            Assert.Equal(3, pages.Count);
            for (int r = 0; r < 3; r++)
                AssertInSlots(pages[r], records[r], Enumerable.Range(1, slots), slots);
            // A key such as "PayerName#" gives the label "PayerName". The label text is printed
            // once in each slot.
            string label = records[0].Fields.Keys.First().TrimEnd('#');
            Assert.Equal(slots, Pdf.Find(pages[0], label).Count);

            pages = Pdf.Pages(Pdf.ToPdf(layout, records, new PrintParameters { FormKind = FormKindEnum.DifferentRecipientsPerPage }));
            // This is the page count rounded up: 3 records in 2 slots gives (3+1)/2 = 2 pages, and
            // in 3 slots it gives 5/3 = 1 page.
            Assert.Equal(slots == 0 ? 3 : (3 + slots - 1) / slots, pages.Count);
            for (int r = 0; r < 3; r++)
                AssertInSlots(pages[slots == 0 ? r : r / slots], records[r], slots == 0 ? [] : [r % slots + 1], slots);

            string job = PrintJob(() => layout.Print(records.Cast<object>().ToList(), new PrintParameters()));
            // The spooled job must carry the same page texts as PrintToPDF with the same
            // parameters.
            Assert.Equal(Pdf.Pages(pdf).Select(p => p.Text), Pdf.Pages(File.ReadAllBytes(job)).Select(p => p.Text));

            var prePrinted = new PrintParameters { PrintType = PrintTypeEnum.PrePrintedForm };
            pages = Pdf.Pages(Pdf.ToPdf(layout, records, prePrinted));
            Assert.Empty(Pdf.Find(pages[0], label));
            job = PrintJob(() => layout.Print(records.Cast<object>().ToList(), prePrinted));
            Assert.Equal(pages.Select(p => p.Text), Pdf.Pages(File.ReadAllBytes(job)).Select(p => p.Text));

            // The list holds a _1096 for W-2 layouts and a W_2 for every other layout, so it never
            // matches the layout's form type.
            var other = new List<object> { Pdf.FormType(type) == "W-2" ? new _1096() : new W_2() };
            Assert.Equal("No printable forms found", Assert.Throws<Exception>(() => layout.PrintToPDF(other, new PrintParameters())).Message);
            Assert.Equal("No printable forms found", Assert.Throws<Exception>(() => layout.Print(other, new PrintParameters())).Message);
        }

        [Fact]
        public void PrintMovesAndStretchesEveryPageByThePrePrintedOffsets()
        {
            var layout = new Print_5130_LDA_1099DIV_2021_OUTPUT();
            var records = Pdf.Records("1099-DIV").Cast<object>().ToList();
            var parameters = new PrintParameters
            {
                FormKind = FormKindEnum.DifferentRecipientsPerPage,
                PrePrintedOffset = new PointF(30, -20),
                PrePrintedSizeOffset = new SizeF(61.2f, 79.2f),
            };
            List<Page> filled = Pdf.Pages(Pdf.ToPdf(layout, records, parameters));
            // Only Print applies the pre-printed offsets, so filled is the unshifted reference.
            List<Page> printed = Pdf.Pages(File.ReadAllBytes(PrintJob(() => layout.Print(records, parameters))));

            // Three records on two pages means this layout's slot count rounds (3+slots-1)/slots
            // to 2.
            Assert.Equal(2, printed.Count);
            // Stretching moves the content, but the page size stays the same.
            Assert.Equal(filled[0].Width, printed[0].Width);
            for (int p = 0; p < 2; p++)
            {
                var before = Pdf.Find(filled[p], "Box4").Concat(Pdf.Find(filled[p], "Moore")).ToList();
                var after = Pdf.Find(printed[p], "Box4").Concat(Pdf.Find(printed[p], "Moore")).ToList();
                Assert.Equal(before.Count, after.Count);
                for (int i = 0; i < before.Count; i++)
                {
                    // On a Letter page of 612x792, adding 61.2x79.2 gives 673.2x871.2, a factor of
                    // 1.1 on both axes. The shift of (30, -20) then follows, checked to one
                    // decimal place.
                    Assert.Equal(before[i].BoundingBox.Left * 1.1 + 30, after[i].BoundingBox.Left, 1);
                    Assert.Equal(before[i].BoundingBox.Bottom * 1.1 - 20, after[i].BoundingBox.Bottom, 1);
                }
            }
        }

        [Fact]
        public void PrintTypeAndDraftDecideWhatIsWrittenBesideTheValues()
        {
            var layout = new Print_5141_LRB_1099R_2021_OUTPUT();
            var records = Pdf.Records("1099-R").Take(1).Cast<object>().ToList();

            Page labelled = Pdf.Pages(Pdf.ToPdf(layout, records, new PrintParameters()))[0];
            Assert.Equal(2, Pdf.Find(labelled, "RecipientName").Count);
            Assert.DoesNotContain("DRAFT", labelled.Text);

            Page prePrinted = Pdf.Pages(Pdf.ToPdf(layout, records, new PrintParameters { PrintType = PrintTypeEnum.PrePrintedForm, IsDraft = true }))[0];
            Assert.Empty(Pdf.Find(prePrinted, "RecipientName"));
            // Only the labels drop out: the value still stands twice, and IsDraft adds the DRAFT
            // mark.
            Assert.Equal(2, Pdf.Find(prePrinted, "Avery Moore").Count);
            Assert.Contains("DRAFT", prePrinted.Text);
        }

        [Fact]
        public void FieldsTheTemplateLacksAreSkipped()
        {
            var record = Pdf.Records("1099-NEC")[0];
            // The 1099-NEC template has no Box7 field, and "Unnumbered" lacks the '#' form, so
            // neither value has a field to land in.
            record.Fields["Box7#"] = "Zyzzyva";
            record.Fields["Unnumbered"] = "Quixotic";

            Page page = Pdf.Pages(Pdf.ToPdf(new Print_5112_1099NEC_2021_CopyC_Output(), [record], new PrintParameters()))[0];

            Assert.DoesNotContain("Zyzzyva", page.Text);
            Assert.DoesNotContain("Quixotic", page.Text);
            // The record is read again from disk, so the two extra keys are absent here, and the
            // usual values must still fill slots 1-3.
            AssertInSlots(page, Pdf.Records("1099-NEC")[0], [1, 2, 3], 3);
        }

        /// <summary>
        /// Every value of the record stands on the page in exactly the given slots, once in each.
        /// </summary>
        private static void AssertInSlots(Page page, FormRecord record, IEnumerable<int> expected, int slots)
        {
            foreach (string value in record.Fields.Values)
                Assert.Equal(expected, Pdf.Find(page, value).Select(w => Pdf.SlotOf(page, w, slots)).Order());
        }

        /// <summary>
        /// Runs print against an empty spool folder and returns the one job it left there.
        /// </summary>
        public static string PrintJob(Action print)
        {
            // Because the folder is new on every call, the only file in it can come from this
            // print.
            Printer.SpoolFolder = Directory.CreateTempSubdirectory("spool").FullName;
            print();
            // The assertion fails if print spooled no file or more than one file.
            return Assert.Single(Directory.GetFiles(Printer.SpoolFolder));
        }
    }
}
