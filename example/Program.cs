// The host's part: finds a layout by its [Print] name, makes one record of its form type per
// object of a JSON array, and prints the records with it to a PDF file or to the printer.
// dotnet run --project example -- <layout.pdf> <records.json> [out.pdf] [--print] [--different-recipients]
//     [--pre-printed] [--draft] [--offset X,Y] [--size W,H]
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using FireFormData;
using FireFormInterfaces;

// Flags may sit anywhere among the arguments, and every other argument counts as positional, kept
// in order as layout name, records file and optional output path.
var positional = new List<string>();
var parameters = new PrintParameters();
bool print = false;
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--print": print = true; break;
        // Without this flag FormKind keeps its default of zero, the value the layouts test as
        // their same-recipient mode.
        case "--different-recipients": parameters.FormKind = PrintParameters.FormKindEnum.DifferentRecipientsPerPage; break;
        case "--pre-printed": parameters.PrintType = PrintParameters.PrintTypeEnum.PrePrintedForm; break;
        case "--draft": parameters.IsDraft = true; break;
        // Both options also take the next argument, so "--offset 10,5" sets X to 10 and Y to 5,
        // and that value is never counted as positional.
        case "--offset": var (x, y) = Pair(args[++i]); parameters.PrePrintedOffset = new PointF(x, y); break;
        case "--size": var (w, h) = Pair(args[++i]); parameters.PrePrintedSizeOffset = new SizeF(w, h); break;
        default: positional.Add(args[i]); break;
    }
}
if (positional.Count < 2)
{
    Console.Error.WriteLine("usage: <layout.pdf> <records.json> [out.pdf] [--print] [--different-recipients] [--pre-printed] [--draft] [--offset X,Y] [--size W,H]");
    return 1;
}

// The candidates are the types with a Print attribute in the assembly that holds Generate, and the
// file name must match exactly, case included.
var layouts = typeof(LanviLor.Generate).Assembly.GetTypes().Where(t => t.GetCustomAttribute<PrintAttribute>() != null).ToList();
Type layout = layouts.FirstOrDefault(t => t.GetCustomAttribute<PrintAttribute>().FileName == positional[0]);
if (layout == null)
{
    Console.Error.WriteLine($"Unknown layout {positional[0]}. Known layouts:");
    foreach (string name in layouts.Select(t => t.GetCustomAttribute<PrintAttribute>().FileName).Order())
        Console.Error.WriteLine("  " + name);
    return 1;
}

// "1099-DIV" is FireFormData.Forms2021._1099_DIV, "W-2" is W_2.
string formType = layout.GetCustomAttribute<FormTypeAttribute>().FormType.Replace('-', '_');
// The underscore is added because a C# type name cannot begin with a digit.
Type recordType = typeof(FormRecord).Assembly.GetType("FireFormData.Forms2021." + (char.IsDigit(formType[0]) ? "_" : "") + formType);
var records = new List<object>();
// The records file must be a JSON array of flat objects with string values, and each key is copied
// as a field name into one new record.
foreach (var values in JsonSerializer.Deserialize<List<Dictionary<string, string>>>(File.ReadAllText(positional[1])))
{
    var record = (FormRecord)Activator.CreateInstance(recordType);
    foreach (var value in values) record.Fields[value.Key] = value.Value;
    records.Add(record);
}

var printer = (IPrint)Activator.CreateInstance(layout);
// Only printing is guarded, so an exception from a layout becomes its message on standard error
// and exit code 1.
try
{
    if (print)
    {
        printer.Print(records, parameters);
        // The newest PDF in the spool folder, by write time, is taken as the job just printed.
        string job = Directory.GetFiles(Printing.Printer.SpoolFolder, "*.pdf").OrderBy(File.GetLastWriteTimeUtc).Last();
        Console.WriteLine($"Printed: the printer stand-in spooled the job to {job}");
    }
    else
    {
        string output = positional.Count > 2 ? positional[2] : "out.pdf";
        // PrintToPDF returns its stream at position zero, so CopyTo writes the whole document.
        using (var pdf = printer.PrintToPDF(records, parameters))
        using (var file = File.Create(output))
            pdf.CopyTo(file);
        Console.WriteLine($"Wrote {output}");
    }
}
catch (Exception e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}
return 0;

// The invariant culture makes '.' the decimal point on every machine, and the comma only splits
// the pair, so "1.5,2" gives (1.5, 2).
static (float, float) Pair(string text)
{
    string[] parts = text.Split(',');
    return (float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
}
