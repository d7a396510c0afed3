//2021 Print for: 5111 1099-NEC Copy B Backer
using System;
using System.Collections.Generic;
using FireFormInterfaces;
using FireFormInterfaces.Forms2021;
using FireFormData.Forms2021;
using System.Linq;
using System.Reflection;
using System.IO;

namespace LanviLor.Forms2021
{
    /// <summary>
    /// Ties this class to the 2021 1099-NEC form and to the PDF layout it fills.
    /// </summary>
    [FormType("1099-NEC")]
    [FormYear(2021)]
    [Print("5111-1099NEC-2021_CopyB_Backer.pdf")]
    public class Print_5111_1099NEC_2021_CopyB_Backer : IPrint
    {
        /// <summary>
        /// Must match the embedded PDF's manifest resource name exactly; GetManifestResourceStream
        /// returns null when no resource has that name.
        /// </summary>
        public const string RESOURCE_NAME = "4bb0b535-782a-40ff-bdd2-77a0cfab3235";
        /// <summary>
        /// Zero forms per page. Recipient copies therefore come out as one empty page per
        /// recipient, while other kinds still give each recipient a page with every "#" field
        /// suffixed 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;

        public List<I_1099_NEC> ExtractOperableItems(List<object> objects)
        {
            Type printable_type = typeof(I_1099_NEC);
            // Items that do not implement I_1099_NEC are dropped and the input order is kept; a
            // null entry throws here because GetType is called on it.
            return objects.Where(q => printable_type.IsAssignableFrom(q.GetType()))
                                                            .Select(q => (I_1099_NEC)q)  //Select just those to print
                                                            .ToList();
        }

        /// <summary>
        /// Generates a PDF containing one or more f1099NEC_2021 forms.
        /// </summary>
        /// <param name="forms">The list of IScannable items to serialize</param>
        /// <returns></returns>
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            // Builds the whole document in memory and returns a stream the caller owns.
            List<I_1099_NEC> f1099NECs = ExtractOperableItems(forms);
            if (f1099NECs.Count == 0)
            {
                // Input holding no 1099-NEC items is an error, not an empty PDF.
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> datasets = new List<List<FieldData>>();
            foreach (I_1099_NEC f1099NEC in f1099NECs)
            {
                // Only _1099_NEC instances can be turned into field data; any other implementer of
                // I_1099_NEC gives null here, and ToFieldData then throws.
                _1099_NEC f1099NEC_obj = f1099NEC as _1099_NEC;
                datasets.Add(f1099NEC_obj.ToFieldData());
            }

            // Recipient copies repeat one recipient's data across a page's slots; every other kind
            // packs successive recipients into the slots.
            List<List<FieldData>> pages = FillFormsData(datasets, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient_Copy);

            Assembly assem = Assembly.GetExecutingAssembly();
            Stream pdfResource = assem.GetManifestResourceStream(RESOURCE_NAME);

            Generate generate = new Generate(pdfResource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Data_Only);

            //Fill each page one at a time with its dataset
            foreach(List<FieldData> page in pages)
            {
                generate.ApplyDataToPage(page);
            }

            // GetTempFileName creates an empty file. Save writes the PDF there, and the bytes are
            // copied into memory so the file can be deleted before returning.
            string path = Path.GetTempFileName();
            generate.Save(path);
            MemoryStream ms = new MemoryStream(File.ReadAllBytes(path));
            ms.Position = 0;

            File.Delete(path);
            return ms;
        }

        #region printing
        /// <summary>
        /// Should print the completed form in FF
        /// </summary>
        /// <param name="forms"></param>
        /// <param name="parameters"></param>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            // Same steps as PrintToPDF up to filling the pages; the pages then go to the printer
            // instead of a stream.
            List<I_1099_NEC> f1099NECs = ExtractOperableItems(forms);
            if (f1099NECs.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> datasets = new List<List<FieldData>>();
            foreach (I_1099_NEC f1099NEC in f1099NECs)
            {
                _1099_NEC f1099NEC_obj = f1099NEC as _1099_NEC;
                datasets.Add(f1099NEC_obj.ToFieldData());
            }

            List<List<FieldData>> pages = FillFormsData(datasets, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient_Copy);

            Assembly assem = Assembly.GetExecutingAssembly();
            Stream pdfResource = assem.GetManifestResourceStream(RESOURCE_NAME);

            Generate generate = new Generate(pdfResource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Data_Only);

            //Fill each page one at a time with its dataset
            foreach (List<FieldData> page in pages)
            {
                generate.ApplyDataToPage(page);
            }

            List<string> paths = generate.SaveToFiles();
            Render render = new Render(paths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }
        #endregion printing

        #region helpermethods
        ///<summary>
        /// Use this method to take a loose collection of data and organize them in a way
        /// that can be iterated over by the PDF operator to fill in the forms. This rearranges
        /// the dataset to list the fields of each page in a list, which it then returns.
        ///
        /// This method is utilized to make a single PDF with many forms on it, either spread
        /// out to save paper (multiple forms on one PDF page) or to print multiple recipients
        ///</summary>
        ///<param name="data">
        /// This is the dataset you're arranging.
        /// This can be one set of fields (like, if you only have 1 recipient), or more
        /// </param>
        ///<param name="numberOfFormsPerPage">
        /// For the spread-out PDFs for saving paper.  If a PDF asset is meant to
        /// have more than one form on it, this procedure will rearrange the dataset so
        /// the PDF filler will print the correct data.
        ///
        /// This is ALSO needed when printing multiple recipients, in which case you'd init 
        /// the list with as many layers as you have recipients.
        ///</param>
        ///<param name="sameRecipientPerPage">
        /// Set this to true if you're filling a certain number of pages with the same user's
        /// data.  This assumes you're using a multi-form spread AND are using the IRS "Copy A"
        /// instead of regular paper.
        ///
        /// For example, if you have a form that prints 2 forms per page, you'd pass this as True in order
        /// to have a single recipient's data filled into both forms.
        ///
        /// Set to false when each form n is the data for a new recipient, which would be the case
        /// if you're printing the non-continuous IRS forms on regular paper.
        ///</param>
        ///<returns>
        /// A collection of pages of datasets. Iterate over the collection and send each nested list
        /// to the PDF filler to fill out another form in order.
        ///</returns>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, 
            int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            // Each returned list is one page. Fields whose name contains "#" get their form slot
            // number appended. Other fields are copied unchanged, so they repeat when a page holds
            // more than one form. Empty data gives an empty list.
            List<List<FieldData>> returnVal = new List<List<FieldData>>();

            //If we're doing just as many forms per page as they are recipients
            if (sameRecipientPerPage)
            {
                foreach(List<FieldData> data_entry in data)
                {
                    //Gen a single page w/ the same data, repeated n times:
                    List<FieldData> onePage = new List<FieldData>();
                    // With numberOfFormsPerPage at 0, as FORMS_PER_PAGE is here, this loop never
                    // runs and each recipient gets an empty page.
                    for(int i = 1; i <= numberOfFormsPerPage; ++i)
                    {
                        foreach(FieldData field in data_entry)
                        {
                            // Cloned so renaming leaves the caller's field untouched, since the
                            // same field is reused for every slot.
                            FieldData fieldCopy = field.Clone();
                            //Fill in your multi-form pages here!
                            if (fieldCopy.Name.Contains("#"))
                            {
                                // With 2 forms per page, "Amount#" becomes "Amount#1" and
                                // "Amount#2" on the same page.
                                fieldCopy.Name += i;
                            }

                            onePage.Add(fieldCopy);
                        }
                    }
                    returnVal.Add(onePage);
                }
            }
            else
            {
                //Else, we're doing the multi-recipient one-form-per-page thing:
                //We're filling numberOfFormsPerPage per page, until we run out of data
                int formCounter = 1;
                List<FieldData> onePage = new List<FieldData>();
                foreach (List<FieldData> data_entry in data)
                {
                    foreach (FieldData field in data_entry)
                    {
                        FieldData fieldCopy = field.Clone();
                        //Fill in your multi-form pages here!
                        if (fieldCopy.Name.Contains("#"))
                        { //note we use the formCounter here, increasing with every FF
                            // Slot of this recipient on the current page; with 0 forms per page
                            // every page closes at once, so this is always 1.
                            fieldCopy.Name += formCounter;
                        }

                        onePage.Add(fieldCopy);
                    }
                    //if we've finished a page's worth of forms, save off and start a new one:
                    if (formCounter >= numberOfFormsPerPage)
                    {
                        returnVal.Add(onePage);
                        // Reset to 0 because the increment below makes it 1 for the next
                        // recipient. At 2 per page, 3 recipients give pages with slots {1,2} and
                        // {1}.
                        formCounter = 0;
                        onePage = new List<FieldData>();
                    }

                    formCounter++;
                }
                //If we have a partial page left over, stick it at the end
                if (onePage.Count > 0)
                {
                    // Last page holds fewer recipients than slots; its unused slots get no data.
                    returnVal.Add(onePage);
                }
            }
            return returnVal;
        }
        #endregion helpermethods
    }
}
