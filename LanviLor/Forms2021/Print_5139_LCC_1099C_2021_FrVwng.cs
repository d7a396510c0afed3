/*
 * Produces 1099-C output from an embedded one-form-per-page PDF template, either as an in-memory
 * PDF or as a print job. Both public methods filter the input to I_1099_C items, convert each to a
 * FieldData list, group the lists into pages with FillFormsData, and apply every page to a
 * Generate instance loaded from the embedded resource. PrintToPDF copies the saved output into a
 * MemoryStream, and Print passes the saved files to Render. Because each page holds one slot,
 * every form gets its own page in either form kind.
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
    [Print("5139_LCC-1099C-2021-FrVwng.pdf")]

    public class Print_5139_LCC_1099C_2021_FrVwng : IPrint
    {
        /// <summary>
        /// Embedded resource name passed to GetManifestResourceStream to load the template.
        /// </summary>
        public const string RESOURCE_NAME = "66b563b4-bfeb-4e09-b27e-21829fafb7a9";
		/// <summary>
		/// One slot per page: FillFormsData puts each form on its own page and appends 1 to its #
		/// field names.
		/// </summary>
		public const int FORMS_PER_PAGE = 1;

        
        /// <summary>
        /// Filters the objects down to those whose runtime type implements I_1099_C, keeping their
        /// order; a null element throws at GetType.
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
            // Throws when no 1099-C item is present, so no empty document is generated.
            if (operableItems.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            
            List<List<FieldData>> allFieldData = new List<List<FieldData>>();

            foreach (var operableItem in operableItems)
            {
                // The cast to _1099_C is needed because ToFieldData is a member of the concrete
                // type.
                var item1099C = operableItem as _1099_C;
                allFieldData.Add(item1099C.ToFieldData());
            }

            // Consolidated repeats a recipient in every slot of its page, and other kinds fill
            // slots in sequence; with one slot both give one page per form.
            var filledFormData = FillFormsData(allFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Consolidated);

            var assembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            Generate generator = new Generate(resourceStream, parameters.IsDraft,
                parameters.PrintType == PrintParameters.PrintTypeEnum.Fillable);

            foreach (var formData in filledFormData)
            {
                // Each page list is applied as one page, in order.
                generator.ApplyDataToPage(formData);
            }
            
            // The generator's output goes to a temp file, is read into memory in full, and the
            // file is deleted, so the caller receives only the stream.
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

           
            // Print saves the generator's own files and prints them with Render, using the
            // pre-printed offset and size offset from the parameters.
            var files = generator.SaveToFiles();
            var render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Builds page lists from per-form field lists; a field whose name contains # gets the slot
        /// number appended, and only Clone results are renamed.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage,
            bool sameRecipientPerPage)
        {
            List<List<FieldData>> result = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                // Consolidated: per form, numberOfFormsPerPage copies of its fields on one page;
                // with 1, a field Name# becomes Name#1.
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
                // i is the slot for the next form. With a limit of 1, the first form fills slot 1,
                // i >= 1 closes the page, and i is reset before the next form.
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
                        // Set to 0 because the i++ after this block always runs, bringing i back
                        // to 1.
                        i = 0;
                        temp = new List<FieldData>();
                    }

                    i++;
                }

                // Adds a page left open after the loop; with one slot per page every page is
                // already closed, so nothing is added here.
                if (temp.Count > 0)
                {
                    result.Add(temp);
                }
            }

            return result;
        }
    }
}
