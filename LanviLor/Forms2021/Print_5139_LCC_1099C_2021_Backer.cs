/*
 * Turns 1099-C records into pages of an embedded PDF template, either returned as a stream or
 * printed. Both entry points filter the input to I_1099_C items, convert each to FieldData, let
 * FillFormsData split the data into page lists, and apply those lists to a Generate instance
 * loaded from the resource. PrintToPDF copies the saved output into memory, while Print hands the
 * saved files to Render. FORMS_PER_PAGE is 0 here, and that value decides how FillFormsData builds
 * pages in each mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FireFormData.Forms2021;
using FireFormInterfaces;
using FireFormInterfaces.Forms2021;

namespace LanviLor.Forms2021
{
    [FormType("1099-C")]
    [FormYear(2021)]
    [Print("5139_LCC-1099C-2021-Backer.pdf")]

    public class Print_5139_LCC_1099C_2021_Backer : IPrint
    {
        /// <summary>
        /// Name under which the template PDF is embedded; GetManifestResourceStream needs this
        /// exact string.
        /// </summary>
        public const string RESOURCE_NAME = "a994abca-5f1c-47ad-9a6c-8ddaf8fa433c";
        /// <summary>
        /// Passed to FillFormsData as the slot count. At 0, the consolidated loop runs no times,
        /// and the non-consolidated test i &gt;= 0 closes a page after every form.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;

        
        /// <summary>
        /// Returns the objects that implement I_1099_C in their input order; a null element throws
        /// at GetType.
        /// </summary>
        public List<I_1099_C> ExtractOperableItems(List<object> objects)
        {
            Type type = typeof(I_1099_C);

            return objects.Where(q => type.IsAssignableFrom(q.GetType()))
                .Select(q => (I_1099_C)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_C> operableItems = this.ExtractOperableItems(forms);
            // Input with no 1099-C items throws before the template is opened.
            if (operableItems.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            
            List<List<FieldData>> allFieldData = new List<List<FieldData>>();

            foreach (var operableItem in operableItems)
            {
                // ToFieldData is defined on the concrete _1099_C, so each item is cast down first.
                var item1099C = operableItem as _1099_C;
                allFieldData.Add(item1099C.ToFieldData());
            }

            // The Consolidated form kind selects the per-recipient branch of FillFormsData; any
            // other kind selects sequential slot filling.
            var filledFormData = FillFormsData(allFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Consolidated);

            var assembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            Generate generator = new Generate(resourceStream, parameters.IsDraft,
                parameters.PrintType == PrintParameters.PrintTypeEnum.Fillable);

            foreach (var formData in filledFormData)
            {
                // Every page list goes to the generator in order, one page each.
                generator.ApplyDataToPage(formData);
            }

            // The generator saves to a path, so a temp file stands between it and the returned
            // MemoryStream; the bytes are read in full before the file is deleted.
            var fileName = Path.GetTempFileName();
            generator.Save(fileName);
            var rval = new MemoryStream(File.ReadAllBytes(fileName));
            rval.Position = 0;
            File.Delete(fileName);

            return rval;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_C> operableItems = this.ExtractOperableItems(forms);
            if (operableItems.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            
            List<List<FieldData>> allFieldData = new List<List<FieldData>>();

            foreach (var operableItem in operableItems)
            {
                var item1099C = operableItem as _1099_C;
                allFieldData.Add(item1099C.ToFieldData());
            }

            var filledFormData = FillFormsData(allFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Consolidated);

            var assembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            Generate generator = new Generate(resourceStream, parameters.IsDraft,
                parameters.PrintType == PrintParameters.PrintTypeEnum.Fillable);
            
            foreach (var formData in filledFormData)
            {
                generator.ApplyDataToPage(formData);
            }

           
            // Print does not return the document; it saves the generator's files and prints them
            // through Render with the pre-printed offsets.
            var files = generator.SaveToFiles();
            var render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Splits per-form field lists into page lists, appending the slot number to every field
        /// name that contains #; only the Clone results are renamed.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage,
            bool sameRecipientPerPage)
        {
            List<List<FieldData>> result = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                // Consolidated: each form gets one list, filled with numberOfFormsPerPage copies
                // of its fields. With 0 the for loop body never runs, so each form yields an empty
                // list.
                foreach (var datum in data)
                {
                    List<FieldData> recipient = new List<FieldData>();
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var fieldData in datum)
                        {
                            FieldData clone = fieldData.Clone();
                            if (clone.Name.Contains("#"))
                            {
                                clone.Name = clone.Name + i;
                            }

                            recipient.Add(clone);
                        }
                    }

                    result.Add(recipient);
                }
            }
            else
            {
                // Sequential mode. Trace with 0: the first form is suffixed 1, then i >= 0 holds,
                // so the page closes and i goes to 0 and then to 1. Every form therefore gets its
                // own page, suffixed 1.
                int i = 1;
                List<FieldData> temp = new List<FieldData>();
                foreach (var datum in data)
                {
                    foreach (var fieldData in datum)
                    {
                        var clone = fieldData.Clone();
                        if (clone.Name.Contains("#"))
                        {
                            clone.Name = clone.Name + i;
                        }

                        temp.Add(clone);
                    }

                    if (i >= numberOfFormsPerPage)
                    {
                        result.Add(temp);
                        // Reset to 0 so that the i++ below starts the next page at slot 1.
                        i = 0;
                        temp = new List<FieldData>();
                    }

                    i++;
                }

                // Adds a last page only if fields are left over; with a slot count of 0 every page
                // closes inside the loop.
                if (temp.Count > 0)
                {
                    result.Add(temp);
                }
            }

            return result;
        }
    }
}
