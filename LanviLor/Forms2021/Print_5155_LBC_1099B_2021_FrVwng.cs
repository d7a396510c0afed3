/*
 * Places 1099-B records onto a template read from this assembly's manifest resources, giving one
 * record per page because FORMS_PER_PAGE is 1. The shared sequence is as follows.
 * ExtractOperableItems filters the input and ToFieldData gives one list per record. FillFormsData
 * clones and numbers "#" fields into page lists, and Generate receives each page through
 * ApplyDataToPage. PrintToPDF captures the saved result in memory through a temp file. Print hands
 * the files from SaveToFiles to Render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Reflection;

using iTextSharp.text;
using iTextSharp.text.pdf;

using FireFormInterfaces;
using FireFormInterfaces.Forms2021;

using FireFormData;
using FireFormData.Forms2021;

namespace LanviLor.Forms2021
{
    [FormType("1099-B")]
    [FormYear(2021)]
    [Print("5155_LBC-1099B-2021-FrVwng.pdf")]
    public class Print_5155_LBC_1099B_2021_FrVwng : IPrint
    {
        /// <summary>
        /// Exact manifest resource name of the template. GetManifestResourceStream returns null
        /// when it is not found.
        /// </summary>
        public const string RESOURCE_NAME = "995f074d-aeda-4357-b77c-e31b01f802a0";
        /// <summary>
        /// Slots per page. At 1, each record gets its own page and "#" fields always end in 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;
        /// <summary>
        /// Returns the objects whose type implements I_1099_B, in their original order. Other types
        /// are skipped without error, and null entries throw at GetType.
        /// </summary>
        public List<I_1099_B> ExtractOperableItems(List<object> objects)
        {
            Type printable_interface = typeof(I_1099_B);

            return objects.Where(q => printable_interface.IsAssignableFrom(q.GetType()))
                .Select(q => (I_1099_B)q)
                .ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var printable_forms = ExtractOperableItems(forms);
            // With no 1099-B record in the batch, this throws before the template stream is
            // opened.
            if (printable_forms.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> data_to_print = new List<List<FieldData>>();

            foreach (var form in printable_forms)
            {
                // The concrete _1099_B is needed to call ToFieldData.
                _1099_B form_value = form as _1099_B;

                // Extract all data for this form into one group.
                // Each group of 'FieldData' will be on one page.
                data_to_print.Add(
                    form_value.ToFieldData()
                );
            }

            // FormKind 0 picks the branch that repeats a record across all copies on a page. Any
            // other value fills slots with consecutive records. At one slot the pages come out the
            // same.
            List<List<FieldData>> pages_to_print = FillFormsData(data_to_print,
                FORMS_PER_PAGE, parameters.FormKind == 0);

            // Load resource
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream resource_stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            // The third argument is true only when PrintType is 0.
            Generate generatePDF = new Generate(resource_stream, parameters.IsDraft, parameters.PrintType == 0);

            // For each page of data (one form may have multiple pages)...

            foreach (var page_data in pages_to_print)
            {
                // ...Create one output page.
                generatePDF.ApplyDataToPage(page_data);
            }

            // Save to temporary file
            string out_file = Path.GetTempFileName();
            // Generate takes an output path. GetTempFileName has already created that file empty.
            generatePDF.Save(out_file);

            // Keep contents in memory stream, delete temporary file
            MemoryStream out_stream = new MemoryStream(File.ReadAllBytes(out_file));
            // Starts the returned stream at its beginning for the caller.
            out_stream.Position = 0;

            // Deleting is possible now because every byte has been copied into the stream.
            File.Delete(out_file);

            return out_stream;
        }

        /// <summary>
        /// Repeats the PrintToPDF page preparation. Instead of returning a stream, it prints the
        /// files from SaveToFiles through Render with PrePrintedOffset and PrePrintedSizeOffset.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var printable_forms = ExtractOperableItems(forms);
            if (printable_forms.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> data_to_print = new List<List<FieldData>>();

            foreach (var form in printable_forms)
            {
                _1099_B form_value = form as _1099_B;

                // Extract all data for this form into one group.
                // Each group of 'FieldData' will be on one page.
                data_to_print.Add(
                    form_value.ToFieldData()
                );
            }

            List<List<FieldData>> pages_to_print = FillFormsData(data_to_print,
                FORMS_PER_PAGE, parameters.FormKind == 0);

            // Load resource
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream resource_stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            Generate generatePDF = new Generate(resource_stream, parameters.IsDraft, parameters.PrintType == 0);

            // For each page of data (one form may have multiple pages)...

            foreach (var page_data in pages_to_print)
            {
                // ...Create one output page.
                generatePDF.ApplyDataToPage(page_data);
            }

            List<string> out_files = generatePDF.SaveToFiles();

            Render renderer = new Render(out_files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            renderer.PrintPdf();
        }

        /// <summary>
        /// Groups record field lists into page field lists. Fields are cloned first, so renaming
        /// never changes the input, and a number is appended only to names containing "#".
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> newData = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var item in data)
                {
                    List<FieldData> extendedData = new List<FieldData>();
                    // Adds one full clone of the record per copy number. With the limit of 1 here,
                    // that is a single copy, and a "Proceeds#" field becomes "Proceeds#1".
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var f in item)
                        {
                            FieldData t = f.Clone();
                            if (t.Name.Contains("#"))
                                t.Name = t.Name + i;
                            extendedData.Add(t);
                        }
                    }
                    newData.Add(extendedData);
                }
            }
            else
            {
                // Slot the next record takes on the page, starting at 1.
                int counter = 1;
                List<FieldData> extendedData = new List<FieldData>();
                foreach (var item in data)
                {
                    foreach (var f in item)
                    {
                        FieldData t = f.Clone();
                        if (t.Name.Contains("#"))
                            t.Name = t.Name + counter;
                        extendedData.Add(t);
                    }
                    // True for every record when the limit is 1. Three records therefore make
                    // three pages, each with "#" fields suffixed 1.
                    if (counter >= numberOfFormsPerPage)
                    {
                        newData.Add(extendedData);
                        // Reset to 0, which the following increment turns into 1 for the new page.
                        counter = 0;
                        extendedData = new List<FieldData>();
                    }
                    counter++;
                }
                // Keeps a partly filled final page. This never happens at one slot per page,
                // because each page closes as soon as it is filled.
                if (extendedData.Count > 0)
                {
                    newData.Add(extendedData);
                }
            }
            return newData;
        }
    }
}
