// Writes LanviLor/templates/<RESOURCE_NAME>.pdf for every layout: one blank Letter page holding
// FORMS_PER_PAGE slots, bands from top to bottom, each with one text field "<name>#<slot>" per
// field name of the layout's form type.
// Run from the repository root: dotnet run --project tools/MakeTemplates -- LanviLor/templates
using System.Reflection;
using FireFormInterfaces;
using iTextSharp.text;
using iTextSharp.text.pdf;

// These are the field names of each form type. Each one becomes one text field per slot, named
// with "#" and the slot number. A layout whose form type is missing here throws a
// KeyNotFoundException at the lookup below.
var fieldNames = new Dictionary<string, string>
{
    ["1099-B"] = "PayerName PayerTIN RecipientName RecipientTIN AccountNumber Box1a Box1d Box1e Box4",
    ["1099-C"] = "PayerName PayerTIN RecipientName RecipientTIN AccountNumber Box1 Box2 Box5",
    ["1099-DIV"] = "PayerName PayerTIN RecipientName RecipientTIN AccountNumber Box1a Box1b Box2a Box4",
    ["1099-INT"] = "PayerName PayerTIN RecipientName RecipientTIN AccountNumber Box1 Box3 Box4",
    ["1099-MISC"] = "PayerName PayerTIN RecipientName RecipientTIN AccountNumber Box1 Box2 Box3 Box4",
    ["1099-NEC"] = "PayerName PayerTIN RecipientName RecipientTIN AccountNumber Box1 Box4",
    ["1099-R"] = "PayerName PayerTIN RecipientName RecipientTIN AccountNumber Box1 Box2a Box4 Box7",
    ["1099-S"] = "PayerName PayerTIN RecipientName RecipientTIN AccountNumber Box1 Box2 Box4",
    ["1098"] = "PayerName PayerTIN RecipientName RecipientTIN AccountNumber Box1 Box2 Box3",
    ["1098-T"] = "PayerName PayerTIN RecipientName RecipientTIN AccountNumber Box1 Box5 Box8",
    ["1096"] = "FilerName FilerTIN FormCount TaxWithheld TotalAmount",
    ["W-2"] = "EmployerName EmployerEIN EmployeeName EmployeeSSN Box1 Box2 Box3 Box4 Box5 Box6",
};
// A relative folder is resolved against the current directory, which is why the tool must run from
// the repository root.
string folder = args.Length > 0 ? args[0] : "LanviLor/templates";
Directory.CreateDirectory(folder);

// This uses the same PrintAttribute filter as Pdf.Layouts in the tests, so both see the same set
// of layouts.
foreach (Type layout in typeof(LanviLor.Generate).Assembly.GetTypes().Where(t => t.GetCustomAttribute<PrintAttribute>() != null))
{
    string resourceName = (string)layout.GetField("RESOURCE_NAME").GetValue(null);
    int slots = (int)layout.GetField("FORMS_PER_PAGE").GetValue(null);
    string[] names = fieldNames[layout.GetCustomAttribute<FormTypeAttribute>().FormType].Split(' ');

    // FileMode.Create overwrites any existing template with the same resource name.
    using var file = new FileStream(Path.Combine(folder, resourceName + ".pdf"), FileMode.Create);
    var document = new Document(PageSize.Letter);
    PdfWriter writer = PdfWriter.GetInstance(document, file);
    document.Open();
    // An empty page is not written; this keeps the page even without fields.
    writer.PageEmpty = false;
    // Math.Max guards against a zero slot count: the loop then makes no fields and the page stays
    // blank. With 3 slots each band is 792/3 = 264 points high.
    float bandHeight = PageSize.Letter.Height / Math.Max(slots, 1);
    for (int slot = 1; slot <= slots; slot++)
    {
        float top = PageSize.Letter.Height - (slot - 1) * bandHeight;
        for (int i = 0; i < names.Length; i++)
        {
            // Fields sit in two columns at x = 40 and x = 316, each 256 wide, in rows 30 apart
            // starting 20 below the band top. The ninth name (i = 8) therefore has its top at band
            // top - 140.
            float left = 40 + (i % 2) * 276, boxTop = top - 20 - (i / 2) * 30;
            var field = new TextField(writer, new Rectangle(left, boxTop - 16, left + 256, boxTop), $"{names[i]}#{slot}")
            {
                FontSize = 9,
                BorderWidth = 1,
                BorderColor = BaseColor.Gray,
            };
            writer.AddAnnotation(field.GetTextField());
        }
    }
    document.Close();
}
