/*
 * Fills an embedded 1098 PDF template with data from form records, then either returns the result
 * as an in-memory PDF or sends it to a printer. PrintToPDF and Print follow the same path.
 * ExtractOperableItems keeps the I_1098 items, each item becomes one FieldData list, FillFormsData
 * groups those lists into pages, and Generate applies each page to the template in order.
 * FORMS_PER_PAGE is 1, so each record ends up on its own page.
 */
namespace LanviLor.Forms2021
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using FireFormInterfaces;
    using FireFormInterfaces.Forms2021;
    using LanviLor;

    [FormType("1098")]
    [FormYear(2021)]
    [Print("5151_L18B-1098-2021-Backer-FrVwng.pdf")]
    public class Print_5151_L18B_1098_2021_Backer_FrVwng : IPrint
    {
        /// <summary>
        /// Manifest resource name that both PrintToPDF and Print pass to GetManifestResourceStream
        /// to open the template; the Print attribute's file name is not used for loading.
        /// </summary>
        public const string RESOURCE_NAME = "e3cb8673-f437-4794-a3c7-42a97c904dac";
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Keeps, in input order, only the objects whose runtime type is assignable to I_1098 and
        /// drops any other object without error. A list with none of them makes both callers throw
        /// "No printable forms found".
        /// </summary>
        public List<I_1098> ExtractOperableItems(List<object> objects)
        {
            var modelType = typeof(I_1098);
            return objects.Where(q => modelType.IsAssignableFrom(q.GetType())).Select(q => (I_1098)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_1098> printable = ExtractOperableItems(forms);
            if (printable.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> data = new List<List<FieldData>>();
            foreach (FireFormInterfaces.Forms2021.I_1098 form in printable)
            {
                // Each item is cast to the concrete _1098 data class so that ToFieldData can be
                // called on it, which gives one FieldData list per record.
                FireFormData.Forms2021._1098 i1098 = form as FireFormData.Forms2021._1098;
                data.Add(i1098.ToFieldData());
            }

            // FormKind Copy chooses the branch that repeats each record in every slot of its own
            // page; every other kind packs separate records into slots.
            var output = FillFormsData(
                data,
                FORMS_PER_PAGE,
                parameters.FormKind == PrintParameters.FormKindEnum.Copy);

            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Screen);

            foreach (var record in output)
            {
                generate.ApplyDataToPage(record);
            }

            // The document is saved to a temp file, read back whole into a MemoryStream, and the
            // file is then deleted, so the returned stream does not depend on the disk file.
            string tempFile = Path.GetTempFileName();
            generate.Save(tempFile);

            MemoryStream ms = new MemoryStream(File.ReadAllBytes(tempFile));
            ms.Position = 0;

            File.Delete(tempFile);

            return ms;
        }


        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<I_1098> printable = ExtractOperableItems(forms);
            if (printable.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> data = new List<List<FieldData>>();
            foreach (FireFormInterfaces.Forms2021.I_1098 form in printable)
            {
                FireFormData.Forms2021._1098 i1098 = form as FireFormData.Forms2021._1098;
                data.Add(i1098.ToFieldData());
            }

            var output = FillFormsData(
                data,
                FORMS_PER_PAGE,
                parameters.FormKind == PrintParameters.FormKindEnum.Copy);

            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream resource = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var generate = new Generate(resource,
                parameters.IsDraft,
                parameters.PrintType == PrintParameters.PrintTypeEnum.Screen);

            foreach (var record in output)
            {
                generate.ApplyDataToPage(record);
            }

            // Unlike PrintToPDF, the pages are saved through SaveToFiles and passed to Render,
            // together with the pre-printed position and size offsets from the parameters, before
            // PrintPdf is called.
            var files = generate.SaveToFiles();

            var printer = new Render(
                files,
                parameters.PrePrintedOffset,
                parameters.PrePrintedSizeOffset);

            printer.PrintPdf();
        }

        /// <summary>
        /// Turns per-record field lists into per-page field lists. A field name that contains '#'
        /// gets its slot number appended, so "Box#" in slot 2 becomes "Box#2"; all other names are
        /// kept as they are. Renaming is applied to the result of Clone, and empty data gives an
        /// empty result.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> output = new List<List<FieldData>>();
            // Copy branch: each record gets its own page holding numberOfFormsPerPage sets of its
            // fields. At 3 per page, "Box#" appears as "Box#1", "Box#2" and "Box#3"; at the value
            // of 1 used here, only "Box#1".
            if (sameRecipientPerPage)
            {
                foreach (List<FieldData> fieldDatums in data)
                {
                    List<FieldData> record = new List<FieldData>();
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (FieldData datum in fieldDatums)
                        {
                            FieldData newFieldData = datum.Clone();
                            if (newFieldData.Name.Contains("#"))
                            {
                                newFieldData.Name = newFieldData.Name + i;
                            }

                            record.Add(newFieldData);
                        }
                    }

                    output.Add(record);
                }

                return output;
            }

            int slot = 1;
            List<FieldData> page = new List<FieldData>();
            foreach (List<FieldData> fieldDatums in data)
            {
                foreach (FieldData datum in fieldDatums)
                {
                    FieldData newFieldData = datum.Clone();
                    if (newFieldData.Name.Contains("#"))
                    {
                        newFieldData.Name = newFieldData.Name + slot;
                    }

                    page.Add(newFieldData);
                }

                // A full page is emitted, and slot returns to 1 after the increment below. For
                // example, 7 records at 3 per page give pages of 3, 3 and 1.
                if (slot >= numberOfFormsPerPage)
                {
                    output.Add(page);
                    slot = 0;
                    page = new List<FieldData>();
                }

                slot++;
            }

            // Emits the last, partly filled page; without this check, records left over after the
            // final full page would be lost.
            if (page.Count > 0)
            {
                output.Add(page);
            }

            return output;
        }
    }
}
