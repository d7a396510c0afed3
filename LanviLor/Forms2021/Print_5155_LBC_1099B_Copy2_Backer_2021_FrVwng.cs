/*
 * Produces filled pages of a single-slot 1099-B PDF template stored as a manifest resource of this
 * assembly. The result is returned as a PDF stream or rendered for printing. Both public paths
 * select the I_1099_B items, map each through ToFieldData, and pass the resulting lists to
 * FillFormsData, which returns one page list per form. Names containing '#' get slot number 1.
 * Generate receives the page lists one by one. PrintToPDF round-trips the saved PDF through a
 * temporary file into a MemoryStream, while Print gives the files from SaveToFiles to Render with
 * the pre-printed offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.IO;
using FireFormInterfaces;
using FireFormInterfaces.Forms2021;

namespace LanviLor.Forms2021
{
    /// <summary>
    /// These attributes identify the form type, the year and a PDF name. The template itself is
    /// found through RESOURCE_NAME.
    /// </summary>
    [FormType("1099-B")]
    [FormYear(2021)]
    [Print("5155_LBC-1099B-Copy2-Backer-2021-FrVwng.pdf")]
    public class Print_5155_LBC_1099B_Copy2_Backer_2021_FrVwng : IPrint
    {
        /// <summary>
        /// Resource name looked up with GetManifestResourceStream. It must match how the template
        /// is embedded in this assembly.
        /// </summary>
        public const string RESOURCE_NAME = "78cadf7d-0c73-4bd6-b35b-819840d4a85e";
        /// <summary>
        /// A single slot per page. Every form gets its own page whichever FillFormsData branch
        /// runs, and '#' fields always end in 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Only objects whose runtime type implements I_1099_B pass the filter, and they keep their
        /// order. The rest are dropped without an exception.
        /// </summary>
        public List<FireFormInterfaces.Forms2021.I_1099_B> ExtractOperableItems(List<object> objects)
        {
            Type typeOperable = typeof(FireFormInterfaces.Forms2021.I_1099_B);

            return objects.Where(q => typeOperable.IsAssignableFrom(q.GetType()))
                    .Select(q => (FireFormInterfaces.Forms2021.I_1099_B)q)
                    .ToList();
        }


        /// <summary>
        /// An input without any 1099-B item raises an exception. Otherwise the filled PDF is
        /// returned as a stream that the caller must dispose of.
        /// </summary>
        public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<FireFormInterfaces.Forms2021.I_1099_B> operableItems = ExtractOperableItems(forms);
            if (operableItems.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> printData = new List<List<FieldData>>();

            foreach (FireFormInterfaces.Forms2021.I_1099_B form in operableItems)
            {
                FireFormData.Forms2021._1099_B formObject = form as FireFormData.Forms2021._1099_B;
                printData.Add(formObject.ToFieldData());
            }
            // The form kind decides the FillFormsData branch, but with one slot per page the two
            // branches produce identical output.
            List<List<FieldData>> filledData = FillFormsData(printData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream stream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // IsDraft is passed as is, and the third argument is true only when the print type is
            // CreateTestPage.
            Generate generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.CreateTestPage);
            foreach(List<FieldData> data in filledData)
                generate.ApplyDataToPage(data);

            // Saving goes through a temporary path: the bytes are read into memory, and the file
            // is deleted before the stream is returned.
            string tempFileName = Path.GetTempFileName();
            generate.Save(tempFileName);
            MemoryStream ms = new MemoryStream(File.ReadAllBytes(tempFileName));
            ms.Position = 0;
            File.Delete(tempFileName);
            return ms;
        }

        /// <summary>
        /// Fills the pages like PrintToPDF, then hands the files from SaveToFiles to Render,
        /// together with the pre-printed position and size offsets from parameters.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<FireFormInterfaces.Forms2021.I_1099_B> operableItems = ExtractOperableItems(forms);
            if (operableItems.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> printData = new List<List<FieldData>>();

            foreach (FireFormInterfaces.Forms2021.I_1099_B form in operableItems)
            {
                FireFormData.Forms2021._1099_B formObject = form as FireFormData.Forms2021._1099_B;
                printData.Add(formObject.ToFieldData());
            }
            List<List<FieldData>> filledData = FillFormsData(printData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream stream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.CreateTestPage);
            foreach (List<FieldData> data in filledData)
                generate.ApplyDataToPage(data);

            List<string> pages = generate.SaveToFiles();
            Render render = new Render(pages, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Turns per-form field lists into per-page lists, numbering every field whose name
        /// contains '#' with its slot.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> retVal = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                //printData is a list of recipients
                foreach (List<FieldData> recipientData in data)
                {
                    List<FieldData> dataToPrint = new List<FieldData>();
                    // Runs once per recipient here, because there is one slot, so 'Box#' is
                    // renamed 'Box#1'.
                    for (int j = 1; j <= numberOfFormsPerPage; j++)
                    {
                        foreach (FieldData field in recipientData)
                        {
                            FieldData clone = field.Clone();
                            // The suffix goes on the object returned by Clone, not on field, so
                            // the lists produced by ToFieldData keep their original names.
                            if (clone.Name.Contains("#"))
                                clone.Name = clone.Name + j;
                            dataToPrint.Add(clone);
                        }
                    }
                    retVal.Add(dataToPrint);
                }
            }
            else
            {
                //post all recipient data one after the other
                int recipientCount = 1;
                List<FieldData> dataToPrint = new List<FieldData>();
                foreach (List<FieldData> recipientData in data)
                {
                    foreach (FieldData field in recipientData)
                    {
                        FieldData clone = field.Clone();
                        if (clone.Name.Contains("#"))
                            clone.Name = clone.Name + recipientCount;
                        dataToPrint.Add(clone);
                    }
                    // Always true when there is one slot: each recipient's list is added as a
                    // page, the counter resets to 0, and the increment below brings it back to 1.
                    if (recipientCount >= numberOfFormsPerPage)
                    {
                        retVal.Add(dataToPrint);
                        recipientCount = 0;
                        dataToPrint = new List<FieldData>();
                    }
                    recipientCount++;
                }
                // Handles a partly filled final page. With one slot the list is empty here, so
                // nothing more is added.
                if (dataToPrint.Count > 0)
                    retVal.Add(dataToPrint);
            }
            return retVal;
        }
    }
}
