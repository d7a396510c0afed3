/*
 * Fills an embedded PDF template with 1099-INT form data and returns the result as a stream or
 * sends it to printers. PrintToPDF and Print prepare the data the same way: ExtractOperableItems
 * filters the input, each form becomes a FieldData list, and FillFormsData groups those lists into
 * per-page lists. A Generate instance then applies the pages in order. PrintToPDF reads a saved
 * temporary file back into memory, while Print hands the saved files to Render.
 */
using FireFormData.Forms2021;
using FireFormInterfaces;
using FireFormInterfaces.Forms2021;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace LanviLor.Forms2021
{
    [FormTypeAttribute("1099-INT")]
    [FormYearAttribute(2021)]
    [PrintAttribute("5121_LIB-1099INT-2021_FrVwng.pdf")]
    public class Print_5121_LIB_1099INT_2021_FrVwng : IPrint
    {
        /// <summary>
        /// Name of the manifest resource in this assembly that holds the template PDF; it must
        /// match an embedded resource name exactly for the template stream to load.
        /// </summary>
        public const string RESOURCE_NAME = "4f8fec41-b2c4-409e-a19d-7e24acd38d2e";
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Keeps, in input order, only items whose runtime type implements I_1099_INT; other
        /// objects are dropped without error.
        /// </summary>
        public List<I_1099_INT> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_1099_INT);
            return (from q in objects
                    where type.IsAssignableFrom(q.GetType())
                    select (I_1099_INT)q)
                   .ToList();

        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {

            var printableForms = ExtractOperableItems(forms);
            // An input with no I_1099_INT items throws instead of producing an empty PDF, so
            // FillFormsData never gets an empty list.
            if (printableForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }


            var data = new List<List<FieldData>>();
            foreach (var f in printableForms)
            {
                var formData = f as _1099_INT;
                data.Add(formData.ToFieldData());
            }

            // Filing output sets sameRecipientPerPage, so each page repeats one form in every
            // slot; otherwise forms fill the slots in sequence.
            var pagesData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Filing);

            //Fill in the info
            var assembly = Assembly.GetExecutingAssembly();
            var resStream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(resStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.InkSaver);
            foreach (var d in pagesData)
            {
                generate.ApplyDataToPage(d);

            }
            // Generate saves to a path, so the output goes through a temporary file that is read
            // fully into memory and deleted before the stream is returned at position 0.
            string filename = Path.GetTempFileName();
            generate.Save(filename);
            var bytes = File.ReadAllBytes(filename);
            MemoryStream ms = new MemoryStream(bytes);
            ms.Position = 0;
            File.Delete(filename);
            return ms;
        }
        public void Print(List<object> forms, PrintParameters parameters)
        {

            var printableForms = ExtractOperableItems(forms);
            if (printableForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }


            var data = new List<List<FieldData>>();
            foreach (var f in printableForms)
            {
                var formData = f as _1099_INT;
                data.Add(formData.ToFieldData());
            }

            var pagesData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Filing);

            //Fill in the info
            var assembly = Assembly.GetExecutingAssembly();
            var resStream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(resStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.InkSaver);
            foreach (var d in pagesData)
            {
                generate.ApplyDataToPage(d);

            }
            // The pre-printed offsets in parameters are used only here, on the physical printing
            // path.
            var files = generate.SaveToFiles();
            //Send to physical printers 
            Render render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Builds one FieldData list per page. Any field whose name contains "#" gets its slot
        /// number appended, so "A#" in slot 1 becomes "A#1"; other names are kept. With
        /// sameRecipientPerPage, each form becomes one page, copied once for each slot from 1 to
        /// numberOfFormsPerPage.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var retVal = new List<List<FieldData>>();
            if (sameRecipientPerPage)
            {
                foreach (var d in data)
                {
                    var fList = new List<FieldData>();
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var f in d)
                        {
                            var nF = f.Clone();
                            if (nF.Name.Contains("#"))
                            {
                                nF.Name += i;
                            }
                            fList.Add(nF);
                        }
                    }
                    retVal.Add(fList);
                }
            }
            else
            {
                int count = 1;
                var fList = new List<FieldData>();
                foreach (var d in data)
                {


                    foreach (var f in d)
                    {
                        var nF = f.Clone();
                        if (nF.Name.Contains("#"))
                        {
                            nF.Name += count;
                        }
                        fList.Add(nF);
                    }
                    // When the page is full it is closed, and count is set to 0 so the increment
                    // below starts the next form at slot 1. With FORMS_PER_PAGE 1, every form
                    // closes its own page, so two forms give two pages, each using suffix 1.
                    if (count >= numberOfFormsPerPage)
                    {
                        retVal.Add(fList);
                        count = 0;
                        fList = new List<FieldData>();
                    }
                    count++;
                }
                // With one form per page, fList is always empty here, so no extra page is added.
                if (fList.Count > 0)
                {
                    retVal.Add(fList);
                }
            }

            return retVal;
        }
    }
}
