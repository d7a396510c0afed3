using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FireFormInterfaces.Forms2021;
using FireFormData.Forms2021;
using FireFormInterfaces;

namespace LanviLor.Forms2021
{
/// <summary>
/// 1099-MISC
/// </summary>
[FormType("1099-MISC"), FormYear(2021), Print("5112_LMC-1099-MISC-FrVwing_2021.pdf")]
public class Print_5112_LMC_1099_MISC_FrVwing_2021 : IPrint 
{

public const string RESOURCE_NAME = "e71980e5-89ee-4aa4-8087-375594f14a1a"; //resource name
/// <summary>
/// One copy slot per page. Both modes yield one page per recipient, and every "#" field gets the
/// suffix "1".
/// </summary>
public const int FORMS_PER_PAGE = 1;

/// <summary>
/// Extract printable items from objects
/// </summary>
/// <param name="objects"></param>
/// <returns></returns>
public List<I_1099_MISC> ExtractOperableItems(List<object> objects)
{
	var type = typeof(I_1099_MISC);
	// Objects that do not implement I_1099_MISC are skipped silently, so a mixed list prints only
	// the matching forms.
	return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_1099_MISC)q).ToList(); // Possible to return empty list
}

/// <summary>
/// PrintToPDF
/// </summary>
/// <param name="forms">List of forms</param>
/// <param name="parameters">Print parameters</param>
/// <returns></returns>
public Stream PrintToPDF(List<object> forms, PrintParameters parameters) 
{
	var list = ExtractOperableItems(forms);
	if (list.Count == 0) {
		throw new Exception("No printable forms found");
    }

    // create a list of form strings for printing
    List<List<FieldData>> fieldDataList = new List<List<FieldData>>();

    foreach (var toPrint in list)
    {
        // ToFieldData is reached through the concrete _1099_MISC type, so each item must be that
        // class and not only implement the interface.
        var bp = toPrint as _1099_MISC;
        fieldDataList.Add(bp.ToFieldData());
    }

    // fill page global forms data
    var pagesData = FillFormsData(fieldDataList, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.OnePerRecipient);

    // load resource and program and create PDF stream
    var assembly = Assembly.GetExecutingAssembly();
    var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);

    var gen = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.GenerateLocksForFormFields);

    // apply form strings to pdf stream
    foreach (var data in pagesData)
        gen.ApplyDataToPage(data);


    // Generate saves to a path. The bytes are read into memory so the temp file is removed before
    // the stream is returned.
    string tmpFile = Path.GetTempFileName();
    gen.Save(tmpFile);

    var ms = new System.IO.MemoryStream(File.ReadAllBytes(tmpFile));
    ms.Position = 0;
    File.Delete(tmpFile);

    // ret PDF Stream
    return ms;
}

/// <summary>
/// Print
/// </summary>
/// <param name="forms">List of forms</param>
/// <param name="parameters">Print parameters</param>
public void Print(List<object> forms, PrintParameters parameters)
{
	var list = ExtractOperableItems(forms);
	if (list.Count == 0) {
		throw new Exception("No printable forms found");
    }

	// create a list of form strings for printing
	List<List<FieldData>> fieldDataList = new List<List<FieldData>>();

	foreach (var toPrint in list)
    {
        var bp = toPrint as _1099_MISC;
        fieldDataList.Add(bp.ToFieldData());
    }

    // fill page global forms data
    var pagesData = FillFormsData(fieldDataList, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.OnePerRecipient);

	// load resource and program and create PDF stream
	var assembly = Assembly.GetExecutingAssembly();
	var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);

	var gen = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.GenerateLocksForFormFields);

	// apply form strings to pdf stream
	foreach (var data in pagesData)
		gen.ApplyDataToPage(data);

    // save each page to a temp pdf file
    var files = gen.SaveToFiles();

	Render render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
	render.PrintPdf();

}
/// <summary>
/// Fill form data for printing by form job settings
/// </summary>
/// <param name="data"></param>
/// <param name="numberOfFormsPerPage"></param>
/// <param name="sameRecipientPerPage"></param>
/// <returns></returns>
private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
{
    List<List<FieldData>> toRet = new List<List<FieldData>>();

    if (sameRecipientPerPage)
    {
        foreach (List<FieldData> set in data)
        {
            List<FieldData> page = new List<FieldData>();
            for (int i = 1; i <= numberOfFormsPerPage; i++)
            {
                foreach (var item in set)
                {
                    // A clone per slot keeps the source field's name unchanged for any later slot
                    // or page.
                    var newItem = item.Clone();
                    // For example "A#" becomes "A#1". Names without "#" are used as they are.
                    if( newItem.Name.Contains("#"))
                        newItem.Name = newItem.Name + i.ToString();
                    page.Add(newItem);
                }
            }
            toRet.Add(page);
        }
    }
    else {
        int counter = 1;
        List<FieldData> page = new List<FieldData>();
        foreach (List<FieldData> set in data)
        {
            foreach (var item in set)
            {
                var newItem = item.Clone();
                if (newItem.Name.Contains("#"))
                    newItem.Name = newItem.Name + counter.ToString();
                page.Add(newItem);
            }
            // With 1 per page this is true after every recipient, so each recipient closes its own
            // page.
            if (counter == numberOfFormsPerPage)
            {
                toRet.Add(page);
                // Reset to 0 because the increment below makes it 1 for the next page.
                counter = 0;
                page = new List<FieldData>();
            }
            counter++;
        }
        // With 1 per page the last page has already been added, so this list is empty at this
        // point.
        if (page.Count > 0)
            toRet.Add(page);
    }

    return toRet;
}
}

}
