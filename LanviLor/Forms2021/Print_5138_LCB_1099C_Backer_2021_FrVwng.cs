/*
 * Fills an embedded 1099-C template that has one form per page, either as a PDF stream or as a
 * direct print. Both public methods filter the input to I_1099_C items, convert each to a
 * FieldData list, group the lists into pages with FillFormsData, and apply each page to a Generate
 * instance built from the embedded resource. PrintToPDF then copies the saved output into memory,
 * while Print passes the saved files to Render. With FORMS_PER_PAGE set to 1, consolidated and
 * non-consolidated modes produce the same pages.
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
    [Print("5138_LCB-1099C-Backer-2021-FrVwng.pdf")]

    public class Print_5138_LCB_1099C_Backer_2021_FrVwng : IPrint
    {
        /// <summary>
        /// Manifest resource name used to load this layout's template from the executing assembly.
        /// </summary>
        public const string RESOURCE_NAME = "817690d6-0633-4b73-a453-93ff742a6e56";
		/// <summary>
		/// A single slot per page, so every form ends up on its own page with its # fields suffixed
		/// 1.
		/// </summary>
		public const int FORMS_PER_PAGE = 1;

        
        /// <summary>
        /// Returns the input objects whose runtime type implements I_1099_C, in their original
        /// order; a null entry throws at GetType.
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
            // Nothing is generated when the input holds no 1099-C items.
            if (operableItems.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            
            List<List<FieldData>> allFieldData = new List<List<FieldData>>();

            foreach (var operableItem in operableItems)
            {
                // ToFieldData belongs to the concrete _1099_C, so the interface item is cast down
                // before the call.
                var item1099C = operableItem as _1099_C;
                allFieldData.Add(item1099C.ToFieldData());
            }

            // The Consolidated flag chooses between repeating a recipient in every slot of its
            // page and filling slots in turn; with one slot the two give the same result.
            var filledFormData = FillFormsData(allFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Consolidated);

            var assembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            Generate generator = new Generate(resourceStream, parameters.IsDraft,
                parameters.PrintType == PrintParameters.PrintTypeEnum.Fillable);

            foreach (var formData in filledFormData)
            {
                // Pages are added one by one, in the order of the page lists.
                generator.ApplyDataToPage(formData);
            }

            // Generate saves to a file path, so the output is written to a temp file, read back as
            // a byte array, and the file is removed before the stream is returned.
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

           
            // Print writes the generator's files and lets Render send them out, adjusted by the
            // pre-printed position and size offsets.
            var files = generator.SaveToFiles();
            var render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Builds page lists from per-form field lists, appending the slot number to every field
        /// name that contains #; other fields keep their names, and only Clone results are renamed.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage,
            bool sameRecipientPerPage)
        {
            List<List<FieldData>> result = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                // Consolidated: one page per form, holding numberOfFormsPerPage copies of its
                // fields; here that is one copy named with suffix 1.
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
                // i tracks the slot for the next form; a page is closed once i reaches
                // numberOfFormsPerPage. With the value 1, every form closes its own page right
                // away.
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
                        // Set to 0 because the i++ below brings it back to 1 for the next form.
                        i = 0;
                        temp = new List<FieldData>();
                    }

                    i++;
                }

                // Adds any last page that was not closed in the loop; with one slot per page, temp
                // is always empty here.
                if (temp.Count > 0)
                {
                    result.Add(temp);
                }
            }

            return result;
        }
    }
}
