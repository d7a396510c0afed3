using System.Reflection;
using System.Text.Json;
using FireFormData;
using FireFormData.Forms2021;
using FireFormInterfaces;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace LanviLor.Forms2021.Tests
{
    /// <summary>
    /// What a host does to reach a layout, and what the tests read back from the PDFs.
    /// </summary>
    public static class Pdf
    {
        public static readonly List<Type> Layouts = typeof(Generate).Assembly.GetTypes()
            .Where(t => t.GetCustomAttribute<PrintAttribute>() != null).OrderBy(t => t.Name).ToList();

        private static readonly Dictionary<string, Type> RecordTypes = new()
        {
            ["1096"] = typeof(_1096), ["1098"] = typeof(_1098), ["1098-T"] = typeof(_1098_T),
            ["1099-B"] = typeof(_1099_B), ["1099-C"] = typeof(_1099_C), ["1099-DIV"] = typeof(_1099_DIV),
            ["1099-INT"] = typeof(_1099_INT), ["1099-MISC"] = typeof(_1099_MISC), ["1099-NEC"] = typeof(_1099_NEC),
            ["1099-R"] = typeof(_1099_R), ["1099-S"] = typeof(_1099_S), ["W-2"] = typeof(W_2),
        };

        public static string FormType(Type layout) => layout.GetCustomAttribute<FormTypeAttribute>().FormType;

        public static int Slots(Type layout) => (int)layout.GetField("FORMS_PER_PAGE").GetValue(null);

        /// <summary>
        /// The three sample records of the form type, from example/records.
        /// </summary>
        public static List<FormRecord> Records(string formType)
        {
            string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "records", formType + ".json"));
            var records = new List<FormRecord>();
            foreach (var values in JsonSerializer.Deserialize<List<Dictionary<string, string>>>(json))
            {
                var record = (FormRecord)Activator.CreateInstance(RecordTypes[formType]);
                foreach (var value in values) record.Fields[value.Key] = value.Value;
                records.Add(record);
            }
            return records;
        }

        public static List<Page> Pages(byte[] pdf)
        {
            using var document = PdfDocument.Open(pdf);
            return document.GetPages().ToList();
        }

        public static byte[] ToPdf(IPrint layout, IEnumerable<object> records, PrintParameters parameters)
        {
            using var stream = layout.PrintToPDF(records.ToList(), parameters);
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            return copy.ToArray();
        }

        /// <summary>
        /// The words of the page that make up value, in reading order, each with its position.
        /// </summary>
        public static List<Word> Find(Page page, string value)
        {
            string[] parts = value.Split(' ');
            var words = page.GetWords().ToList();
            return words.Where((w, i) => i + parts.Length <= words.Count
                && parts.Select((p, k) => words[i + k].Text == p).All(b => b)).ToList();
        }

        /// <summary>
        /// The slot (1 = top band) that a word stands in, on a page of the given number of slots.
        /// </summary>
        public static int SlotOf(Page page, Word word, int slots) =>
            (int)((page.Height - word.BoundingBox.Top) / (page.Height / slots)) + 1;
    }
}
