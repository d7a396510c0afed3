/*
 * Fills a 1099-B PDF template, embedded in this assembly, with data from the forms passed in, and
 * either returns the result as a PDF stream or renders it for printing. PrintToPDF and Print work
 * the same way up to the output step. Each keeps only the I_1099_B items and turns every item into
 * a FieldData list through ToFieldData. FillFormsData then groups those lists into one list per
 * template page, numbering fields marked with '#' by slot. Each page list goes to
 * Generate.ApplyDataToPage in order. PrintToPDF then saves the PDF through a temporary file, while
 * Print hands the files from SaveToFiles to Render.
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
    /// The attributes tag the class with a form type, a year and a PDF file name, but the printing
    /// methods load the template through RESOURCE_NAME, not through that file name.
    /// </summary>
    [FormType("1099-B")]
    [FormYear(2021)]
    [Print("5153_LBA-1099B-2021-OUTPUT.pdf")]
    public class Print_5153_LBA_1099B_2021_OUTPUT : IPrint
    {
        /// <summary>
        /// Manifest resource name passed to GetManifestResourceStream by both PrintToPDF and Print.
        /// It has to match the name under which the template is embedded in this assembly.
        /// </summary>
        public const string RESOURCE_NAME = "f665eddc-4465-423c-ac49-97d3b3e68ffa";
        /// <summary>
        /// Slots per template page. FillFormsData uses this value as the number of copies per
        /// recipient and as the number of recipients packed onto a page, so '#' suffixes run from 1
        /// to 2.
        /// </summary>
        public const int FORMS_PER_PAGE = 2;

        /// <summary>
        /// Keeps, in input order, only the objects whose runtime type implements I_1099_B, and
        /// casts them. Other objects are dropped without an error, so a mixed list yields just its
        /// 1099-B items.
        /// </summary>
        public List<FireFormInterfaces.Forms2021.I_1099_B> ExtractOperableItems(List<object> objects)
        {
            Type typeOperable = typeof(FireFormInterfaces.Forms2021.I_1099_B);

            return objects.Where(q => typeOperable.IsAssignableFrom(q.GetType()))
                    .Select(q => (FireFormInterfaces.Forms2021.I_1099_B)q)
                    .ToList();
        }


        /// <summary>
        /// Throws when the input has no 1099-B item. Otherwise the caller owns the returned
        /// in-memory stream.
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
            // The Recipient form kind gives one page per recipient, with the recipient repeated in
            // every slot. Any other kind packs different recipients into consecutive slots.
            List<List<FieldData>> filledData = FillFormsData(printData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream stream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // The third argument is true only for the CreateTestPage print type.
            Generate generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.CreateTestPage);
            foreach(List<FieldData> data in filledData)
                generate.ApplyDataToPage(data);

            // Generate saves to a path, so the PDF is written to a temporary file, read fully into
            // memory, and deleted before the stream is returned.
            string tempFileName = Path.GetTempFileName();
            generate.Save(tempFileName);
            MemoryStream ms = new MemoryStream(File.ReadAllBytes(tempFileName));
            ms.Position = 0;
            File.Delete(tempFileName);
            return ms;
        }

        /// <summary>
        /// Instead of returning a stream, this writes the pages with SaveToFiles and hands them to
        /// Render, together with the pre-printed position and size offsets from parameters.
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
        /// Groups per-form field lists into per-page lists. A field whose name contains '#' gets
        /// the slot number appended, so 'X#' becomes 'X#1' or 'X#2'. Other fields keep their name
        /// and are added once for each copy on the page.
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
                    // With two slots, a recipient's fields are added twice, first with suffix 1
                    // and then with suffix 2, which fills one page for that recipient.
                    for (int j = 1; j <= numberOfFormsPerPage; j++)
                    {
                        foreach (FieldData field in recipientData)
                        {
                            FieldData clone = field.Clone();
                            // The suffix is set on the object returned by Clone, not on field, so
                            // each copy can carry its own number.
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
                    // Trace with 2 slots and 3 recipients: the first recipient takes slot 1. The
                    // second takes slot 2 and closes page one. The third takes slot 1 of a page
                    // that is left half filled.
                    if (recipientCount >= numberOfFormsPerPage)
                    {
                        retVal.Add(dataToPrint);
                        // The counter is set to 0 because the increment below raises it to 1 for
                        // the next recipient.
                        recipientCount = 0;
                        dataToPrint = new List<FieldData>();
                    }
                    recipientCount++;
                }
                // Adds a partly filled last page. No extra page is added when the recipient count
                // divides evenly by the slot count.
                if (dataToPrint.Count > 0)
                    retVal.Add(dataToPrint);
            }
            return retVal;
        }
    }
}
