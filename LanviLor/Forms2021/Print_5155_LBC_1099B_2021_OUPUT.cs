/*
 * Turns 1099-B form objects into filled pages of a two-slot PDF template taken from this
 * assembly's manifest resources. The filled PDF is either returned as a stream or rendered for
 * printing. Both public entry points filter the input to I_1099_B items and convert each item to
 * FieldData with ToFieldData. FillFormsData then lays those lists out per page, appending a slot
 * number to every field name that contains '#'. The page lists feed Generate one at a time.
 * PrintToPDF then reads the saved PDF back from a temporary file, while Print passes the per-page
 * files from SaveToFiles to Render.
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
    /// FormType, FormYear and Print label the class. The template itself is loaded through
    /// RESOURCE_NAME, not through the file name in the Print attribute.
    /// </summary>
    [FormType("1099-B")]
    [FormYear(2021)]
    [Print("5155_LBC-1099B-2021-OUPUT.pdf")]
    public class Print_5155_LBC_1099B_2021_OUPUT : IPrint
    {
        /// <summary>
        /// Manifest resource name looked up in the executing assembly. It must equal the name under
        /// which the template PDF is embedded.
        /// </summary>
        public const string RESOURCE_NAME = "101dac20-d430-42c8-9a1f-654b2d7a85e6";
        /// <summary>
        /// Two form slots per page. This value sets the number of copies of each recipient in
        /// Recipient mode, and the number of different recipients per page otherwise.
        /// </summary>
        public const int FORMS_PER_PAGE = 2;

        /// <summary>
        /// Filters by runtime type: only objects that implement I_1099_B survive, in their original
        /// order. Anything else is skipped quietly instead of failing.
        /// </summary>
        public List<FireFormInterfaces.Forms2021.I_1099_B> ExtractOperableItems(List<object> objects)
        {
            Type typeOperable = typeof(FireFormInterfaces.Forms2021.I_1099_B);

            return objects.Where(q => typeOperable.IsAssignableFrom(q.GetType()))
                    .Select(q => (FireFormInterfaces.Forms2021.I_1099_B)q)
                    .ToList();
        }


        /// <summary>
        /// Raises an exception when nothing in forms is a 1099-B. On success the caller owns the
        /// returned stream and must dispose of it.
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
            // Passes true for the Recipient form kind, which repeats each recipient across both
            // slots. Other kinds fill the slots with successive recipients.
            List<List<FieldData>> filledData = FillFormsData(printData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream stream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // IsDraft goes straight to Generate, and the last argument is true only when the print
            // type is CreateTestPage.
            Generate generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.CreateTestPage);
            // Pages are applied in the order FillFormsData returns them, which follows the order
            // of the input forms.
            foreach(List<FieldData> data in filledData)
                generate.ApplyDataToPage(data);

            // The PDF goes through a temporary file: Generate saves to that path, the bytes are
            // copied into memory, and the file is removed before the stream is returned.
            string tempFileName = Path.GetTempFileName();
            generate.Save(tempFileName);
            MemoryStream ms = new MemoryStream(File.ReadAllBytes(tempFileName));
            ms.Position = 0;
            File.Delete(tempFileName);
            return ms;
        }

        /// <summary>
        /// Instead of returning a stream, the pages are saved as separate files and passed to
        /// Render with the pre-printed offsets from parameters.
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
        /// Returns one FieldData list per template page. Field names containing '#' get the slot
        /// number appended, for example 'Amount#' becomes 'Amount#2' in the second slot. Fields
        /// without '#' are added unchanged, once for each copy.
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
                    // Every recipient fills a page by itself: its fields are added once for each
                    // slot, with j from 1 to 2 as the suffix.
                    for (int j = 1; j <= numberOfFormsPerPage; j++)
                    {
                        foreach (FieldData field in recipientData)
                        {
                            FieldData clone = field.Clone();
                            // Renaming happens on the object returned by Clone, so field itself
                            // keeps its name and can be numbered again for the next slot.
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
                    // Trace with 2 slots and 5 recipients: the pages hold recipients 1 and 2, then
                    // 3 and 4, then 5 on its own in slot 1.
                    if (recipientCount >= numberOfFormsPerPage)
                    {
                        retVal.Add(dataToPrint);
                        // The counter drops to 0 here, and the increment right after makes it 1
                        // for the first slot of the next page.
                        recipientCount = 0;
                        dataToPrint = new List<FieldData>();
                    }
                    recipientCount++;
                }
                // A last page that is only partly filled still gets printed. An empty list here
                // means the final page was already added.
                if (dataToPrint.Count > 0)
                    retVal.Add(dataToPrint);
            }
            return retVal;
        }
    }
}
