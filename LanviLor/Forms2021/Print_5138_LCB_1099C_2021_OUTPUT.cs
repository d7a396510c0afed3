/*
 * Prints 1099-C records through an embedded PDF template that holds up to three forms per page.
 * PrintToPDF and Print take the same path: they filter the input to I_1099_C items, turn each into
 * a flat FieldData list, and hand those lists to FillFormsData, which builds one list per page and
 * numbers the slot fields. Each page list is then applied to a Generate instance loaded from the
 * embedded template. PrintToPDF returns the output as an in-memory stream, while Print saves files
 * and sends them to Render. The class keeps no state besides its two constants.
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
    [Print("5138_LCB-1099C-2021-OUTPUT.pdf")]

    public class Print_5138_LCB_1099C_2021_OUTPUT : IPrint
    {
        /// <summary>
        /// Exact manifest resource name that GetManifestResourceStream uses to find the template
        /// PDF in this assembly.
        /// </summary>
        public const string RESOURCE_NAME = "15d844d9-ed69-4944-954c-f23199bf2787";
		/// <summary>
		/// Count of form slots on one template page; FillFormsData uses it both as the page size
		/// and as the highest suffix added to slot field names.
		/// </summary>
		public const int FORMS_PER_PAGE = 3;

        
        /// <summary>
        /// Keeps, in input order, only objects whose runtime type implements I_1099_C; a null
        /// element throws at GetType.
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
            // Input with no 1099-C items is rejected before the template is loaded.
            if (operableItems.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            
            List<List<FieldData>> allFieldData = new List<List<FieldData>>();

            foreach (var operableItem in operableItems)
            {
                // ToFieldData is called on the concrete _1099_C, so each item is cast to it first.
                var item1099C = operableItem as _1099_C;
                allFieldData.Add(item1099C.ToFieldData());
            }

            // Consolidated mode gives each recipient a page of its own; any other mode packs
            // recipients into slots one after another.
            var filledFormData = FillFormsData(allFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Consolidated);

            var assembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            Generate generator = new Generate(resourceStream, parameters.IsDraft,
                parameters.PrintType == PrintParameters.PrintTypeEnum.Fillable);

            foreach (var formData in filledFormData)
            {
                // Each inner list becomes one page, in the order FillFormsData produced them.
                generator.ApplyDataToPage(formData);
            }

            // The generator writes to a path, so its output goes through a temp file that is read
            // fully into memory and then deleted; the returned stream is independent of that file.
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

            // Unlike PrintToPDF, no stream is returned: the generator writes its own files and
            // Render prints them, shifted by the pre-printed offsets.
            var files = generator.SaveToFiles();
            var render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Turns per-form field lists into per-page lists; a field whose name contains # gets its
        /// slot number appended, and renaming is done on the Clone result, not on the input item.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage,
            bool sameRecipientPerPage)
        {
            List<List<FieldData>> result = new List<List<FieldData>>();

            // Consolidated: one page per form, with its fields written once per slot, so with
            // three slots Amount# becomes Amount#1, Amount#2 and Amount#3 on the same page.
            if (sameRecipientPerPage)
            {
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
                // i is the slot for the next form. With forms A to D, A, B and C take slots 1 to
                // 3; the page closes when i reaches 3, and D starts a new page in slot 1.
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
                        // Reset to 0, not 1, because the i++ below runs on every pass.
                        i = 0;
                        temp = new List<FieldData>();
                    }

                    i++;
                }

                // Adds a partly filled last page, such as the one that holds only D in the
                // four-form example.
                if (temp.Count > 0)
                {
                    result.Add(temp);
                }
            }

            return result;
        }
    }
}
