using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using FireFormInterfaces;
using FireFormInterfaces.Forms2021;
using FireFormData;
using FireFormData.Forms2021;


namespace LanviLor.Forms2021
{
    /// <summary>
    /// Fills the embedded template named by RESOURCE_NAME with _1099_B data. PrintToPDF and Print
    /// build the pages the same way and differ only in where the result goes.
    /// </summary>
    [FormType("1099-B")]
    [FormYear(2021)]
    [Print("5154_LBB-1099B-2021-OUTPUT.pdf")]
    public class Print_5154_LBB_1099B_2021_OUTPUT : IPrint 
    {
        public const string RESOURCE_NAME = "a833ddfa-cca8-48c5-acf9-a81cdb365db7";
        /// <summary>
        /// Two slots per page. With 3 recipients grouped, page 1 holds recipients 1 and 2 as "#1"
        /// and "#2", and page 2 holds recipient 3 as "#1".
        /// </summary>
        public const int FORMS_PER_PAGE = 2;

        public List<I_1099_B> ExtractOperableItems(List<object> objects)
        {
            Type operable_class_type = typeof(I_1099_B);
            // Items that don't implement I_1099_B are dropped and the order is kept. A null item
            // throws here, because GetType is called on it.
            return objects.Where(q => operable_class_type.IsAssignableFrom(q.GetType())).Select(q => (I_1099_B)q).ToList();
        }
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters) 
        {
            // Define the form type(s) that can be operated on by this print manager:
            List<I_1099_B> operable_items = ExtractOperableItems(forms);

            // Thrown before the template is opened or any file is written.
            if (operable_items.Count == 0) { throw new Exception("No printable forms found"); }

            // Combine all operable data for this form:
            List<List<FieldData>> allFormData = new List<List< FieldData>>();
            foreach (var f in operable_items)
            {
                // Each item must be a _1099_B. Any other I_1099_B gives null here, and ToFieldData
                // then throws.
                _1099_B form_1099b = f as _1099_B;
                allFormData.Add(form_1099b.ToFieldData());
            }


            // Get all the form data pages
            var pagesData = FillFormsData(allFormData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.OneFormPerRecipient);


            // resource_name is the GUID name for the embedded pdf resource.
            Assembly assembly = Assembly.GetExecutingAssembly();
            // Returns null when no embedded resource has exactly this name, so it must match the
            // manifest name of the template.
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var generator = new Generate(resourceStream, parameters.IsDraft, 
                                             parameters.PrintType == PrintParameters.PrintTypeEnum.IRSEfile);

            // Create all the forms in the output pdf
            foreach (var form_data in pagesData)
            {
                // Place a single form
                generator.ApplyDataToPage(form_data);
            }

            // GetTempFileName creates the empty file. Its bytes are read into memory before it is
            // deleted, so the returned stream never depends on it.
            string fname = Path.GetTempFileName();
            generator.Save(fname);

            var mem = new MemoryStream(File.ReadAllBytes(fname));
            mem.Position = 0;
            File.Delete(fname);

            return mem;
        }

        /// <summary>
        /// Nothing is returned: pages are saved to the files named by SaveToFiles, and those files
        /// go to the printer.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            // Define the form type(s) that can be operated on by this print manager:
            List<I_1099_B> operable_items = ExtractOperableItems(forms);

            if (operable_items.Count == 0) { throw new Exception("No printable forms found"); }

            // Combine all operable data for this form:
            List<List<FieldData>> allFormData = new List<List<FieldData>>();
            foreach (var f in operable_items)
            {
                _1099_B form_1099b = f as _1099_B;
                allFormData.Add(form_1099b.ToFieldData());
            }


            // Get all the form data pages
            var pagesData = FillFormsData(allFormData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.OneFormPerRecipient);


            // resource_name is the GUID name for the embedded pdf resource.
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var generator = new Generate(resourceStream, parameters.IsDraft, 
                                             parameters.PrintType == PrintParameters.PrintTypeEnum.IRSEfile);

            // Create all the forms in the output pdf
            foreach (var form_data in pagesData)
            {
                // Place a single form
                generator.ApplyDataToPage(form_data);
            }

            var files = generator.SaveToFiles();

            var renderer = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            renderer.PrintPdf();
        }

        // This form can have multiple of copy A recipients.  This will accommdate or
        // flatten multiple copy A items into one list for printing.
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data,
                                                    int numberOfFormsPerPage,
                                                    bool sameRecipientPerPage)
        {
            var rc = new List< List<FieldData>>();

            // If sameRecipientPerPage, we put the same data on every page of rc (our output):
            if (sameRecipientPerPage)
            {
                foreach (var form in data)                  // Recipients
                {
                    var page = new List<FieldData>();
                    // One recipient fills every slot. With 2 slots, "Box1#" appears as "Box1#1"
                    // and "Box1#2" on that recipient's page.
                    for (int formCount = 1; formCount <= numberOfFormsPerPage; formCount++)
                    {
                        foreach (var field in form)         // Fields for 1 recipient
                        {
                            FieldData clone = field.Clone();
                            // Only names containing "#" get the slot number. Other names are
                            // repeated unchanged in every slot.
                            if (clone.Name.Contains("#"))
                            {
                                clone.Name = clone.Name + formCount;
                            }
                            page.Add(clone);
                        }
                    }
                    rc.Add(page);
                }
            }
            else    // All the copy A's are on the same page, for a given page
            {
                int count = 1;
                var page = new List<FieldData>();
                foreach (var form in data)                  // Recipients
                {
                    foreach (var field in form)             // Fields for 1 recipient
                    {
                        // Only the Clone result is renamed and field is never assigned to, so each
                        // recipient's source names stay as they were in data.
                        FieldData clone = field.Clone();
                        if (clone.Name.Contains("#"))
                        {
                            clone.Name = clone.Name + count;
                        }
                        page.Add(clone);
                    }

                    // See if the page is full
                    if (count >= numberOfFormsPerPage)
                    {
                        // The page is full, so it is closed before the next recipient starts a new
                        // one.
                        rc.Add(page);
                        // Reset to 0 because the count++ below brings it back to 1, so each new
                        // page starts its suffixes at 1.
                        count = 0;
                        page = new List<FieldData>();
                    }

                    count++;
                }

                // Fill in any partial page
                if (page.Count > 0)
                {
                    // A last page holding fewer than numberOfFormsPerPage recipients is still
                    // emitted. An empty page is not, so an even recipient count adds nothing here.
                    rc.Add(page);
                }
            }

            return rc;
        }
    }
}
