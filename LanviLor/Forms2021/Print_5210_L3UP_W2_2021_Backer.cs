/*
 * Renders W-2 data onto an embedded PDF template and either returns the document in memory or
 * prints it. Each public method keeps the IW_2 items, converts each one to a FieldData list, and
 * passes those lists to FillFormsData to be laid out as pages. Every page is then applied in order
 * to a Generate opened on the template. When the print is double-sided, each form is repeated on
 * its own page; otherwise forms are packed into successive slots.
 */
using FireFormInterfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FireFormData;
using FireFormInterfaces.Forms2021;

namespace LanviLor.Forms2021
{
    [FormType("W-2")]
    [FormYear(2021)]
    [Print("5210_L3UP-W2-2021-Backer.pdf")]
    public class Print_5210_L3UP_W2_2021_Backer : IPrint
    {
		public const string RESOURCE_NAME = "5415bdd6-71fb-4af0-81bc-9ab3bb713c6a";
		/// <summary>
		/// Number of slots per page used by FillFormsData; at 0, the packing path starts a new page
		/// after each form, since 1 &gt;= 0 is already true, and each "#" name gets suffix 1.
		/// </summary>
		public const int FORMS_PER_PAGE = 0;

        /// <summary>
        /// Returns the elements whose runtime type can be assigned to IW_2; a null element makes
        /// GetType throw.
        /// </summary>
        public List<IW_2> ExtractOperableItems(List<object> objects)
        {
            Type type = typeof(IW_2);
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => q as IW_2).ToList();
        }

        /// <summary>
        /// Writes through a temp file and returns the file's bytes in a new MemoryStream, so the
        /// stream outlives the file deleted below.
        /// </summary>
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var items = this.ExtractOperableItems(forms);

            if (items.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> fieldData = new List<List<FieldData>>();
            foreach (IW_2 item in items)
            {
                // Requires the concrete FireFormData.Forms2021.W_2: other IW_2 types become null
                // here, and ToFieldData then throws.
                var d = item as FireFormData.Forms2021.W_2;
                fieldData.Add(d.ToFieldData());
            }

            // Double-sided printing repeats each recipient on a page; every other form kind packs
            // forms sequentially.
            List<List<FieldData>> dataList = FillFormsData(fieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.DOUBLE_SIDED);

            Assembly a = Assembly.GetExecutingAssembly();
            Stream s = a.GetManifestResourceStream(Print_5210_L3UP_W2_2021_Backer.RESOURCE_NAME);
            Generate generator = new Generate(s, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Batch);

            foreach (var data in dataList)
            {
                generator.ApplyDataToPage(data);
            }
            string path = Path.GetTempFileName();
            generator.Save(path);
            MemoryStream memory = new MemoryStream(File.ReadAllBytes(path));
			memory.Position = 0;
            File.Delete(path);
            return memory;
        }

        /// <summary>
        /// Shares the data preparation of PrintToPDF, but saves through SaveToFiles and hands the
        /// paths to Render with the pre-printed offsets for printing.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var items = this.ExtractOperableItems(forms);

            if (items.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> fieldData = new List<List<FieldData>>();
            foreach (IW_2 item in items)
            {
                var d = item as FireFormData.Forms2021.W_2;
                fieldData.Add(d.ToFieldData());
            }

            List<List<FieldData>> dataList = FillFormsData(fieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.DOUBLE_SIDED);

            Assembly a = Assembly.GetExecutingAssembly();
            Stream s = a.GetManifestResourceStream(Print_5210_L3UP_W2_2021_Backer.RESOURCE_NAME);
            Generate generator = new Generate(s, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Batch);

            foreach (var data in dataList)
            {
                generator.ApplyDataToPage(data);
            }

			List<string> paths = generator.SaveToFiles();

			Render r = new Render(paths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            r.PrintPdf();
        }

        /// <summary>
        /// Lays out form field lists as page field lists; any name containing "#" gets the form's
        /// slot number appended to its end.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> aggregatedData = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var item in data)
                {
                    List<FieldData> page = new List<FieldData>();

                    // Copies one form into every slot: with 3 slots, "Amt#" yields "Amt#1",
                    // "Amt#2" and "Amt#3", and names without "#" repeat unchanged in each copy.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (FieldData fieldData in item)
                        {
                            var newField = fieldData.Clone();
                            // Works on the clone, so names in the source lists stay as they were
                            // as long as Clone returns a distinct object.
                            if (newField.Name.Contains("#"))
                            {
                                newField.Name = newField.Name + i;
                            }
                            page.Add(newField);

                        }
                    }

                    aggregatedData.Add(page);
                }
            }
            else
            {
                // Slot numbers start at 1. With 2 per page and five forms, the pages hold forms
                // 1–2, 3–4 and then 5 alone, with suffixes 1, 2, 1, 2, 1.
                int currentFormOnPage = 1;
                List<FieldData> page = new List<FieldData>();
                foreach (var item in data)
                {
                    foreach (FieldData fieldData in item)
                    {
                        var newField = fieldData.Clone();
                        if (newField.Name.Contains("#"))
                        {
                            newField.Name = newField.Name + currentFormOnPage;
                        }
                        page.Add(newField);
                    }

                    if (currentFormOnPage >= numberOfFormsPerPage)
                    {
                        aggregatedData.Add(page);

                        // Set to 0 because the increment below makes it 1 for the first form of
                        // the new page.
                        currentFormOnPage = 0;
                        page = new List<FieldData>();
                    }

                    currentFormOnPage++;
                }

                // Adds a last page that is only partly filled; empty input leaves the result
                // empty.
                if (page.Count > 0)
                {
                    aggregatedData.Add(page);
                }
            }


            return aggregatedData;
        }
    }
}
