/*
 * Fills the embedded PDF template with 1096 form data and either returns the result as a stream or
 * sends it to a printer. Both public methods follow the same path: ExtractOperableItems filters
 * the input, each form gives one field list, FillFormsData groups those lists into pages, and a
 * Generate built over the template gets one ApplyDataToPage call per page before it saves.
 * FormKind picks the grouping mode, and FORMS_PER_PAGE sets how many slots a page has.
 */
using FireFormData.Forms2021;
using FireFormInterfaces;
using FireFormInterfaces.Forms2021;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LanviLor.Forms2021
{
    [FormType("1096")]
    [FormYear(2021)]
    [Print("5100_L1096-1096-2021-Backer.pdf")]
    public class Print_5100_L1096_1096_2021_Backer : IPrint
    {
        /// <summary>
        /// Manifest resource name of the embedded PDF template that both PrintToPDF and Print open
        /// through GetManifestResourceStream, so it must match the resource name given at build
        /// time.
        /// </summary>
        public const String RESOURCE_NAME = "14e761cd-8fbe-428b-bccf-4f257459627b";
        /// <summary>
        /// Zero slots per page, so in the grouping branch every form lands on its own page.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;

        /// <summary>
        /// Keeps only the items whose runtime type implements I_1096, in input order. Other items
        /// are dropped without error, so an input with no such items gives an empty list.
        /// </summary>
        public List<I_1096> ExtractOperableItems(List<Object> objects)
        {
            var type = typeof(I_1096);
            return objects.Where(q => type.IsAssignableFrom(q.GetType()))
                               .Select(q => (I_1096)q)
                               .ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var operable = this.ExtractOperableItems(forms);

            // An empty list means there is nothing to print, so the method stops here instead of
            // building a blank document.
            if (operable.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> fieldData = new List<List<FieldData>>();

            foreach (var f in operable)
            {
                // Each form is cast to _1096 so that its ToFieldData list can be collected, giving
                // one list per form in input order.
                var impl = f as _1096;
                fieldData.Add(impl.ToFieldData());
            }

            // Unredacted output takes the branch that repeats one form within its page. Any other
            // FormKind packs successive forms into slots.
            var pages = FillFormsData(fieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Unredacted);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);

            foreach (var p in pages)
            {
                generate.ApplyDataToPage(p);
            }

            // Generate saves only to a path, so the PDF goes through a temporary file that is read
            // back into memory and then deleted.
            var path = System.IO.Path.GetTempFileName();

            generate.Save(path);

            var mem = new MemoryStream(System.IO.File.ReadAllBytes(path));
            // Moves the read position to the start so the caller reads the PDF from its first
            // byte.
            mem.Position = 0;

            System.IO.File.Delete(path);

            return mem;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            var operable = this.ExtractOperableItems(forms);

            if (operable.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> fieldData = new List<List<FieldData>>();

            foreach (var f in operable)
            {
                var impl = f as _1096;
                fieldData.Add(impl.ToFieldData());
            }

            var pages = FillFormsData(fieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Unredacted);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);

            foreach (var p in pages)
            {
                generate.ApplyDataToPage(p);
            }

            // Unlike PrintToPDF, the pages are saved to files, and those paths go to Render
            // together with the pre-printed position and size offsets.
            var paths = generate.SaveToFiles();
            Render r = new Render(paths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            r.PrintPdf();
        }

        /// <summary>
        /// Returns one field list per page. Each cloned field whose name contains "#" gets its slot
        /// number appended, so each copy targets its own template field. With sameRecipientPerPage,
        /// each form is repeated numberOfFormsPerPage times on its own page. Otherwise forms fill
        /// slots in order: with 3 slots and forms A, B, C and D, page one holds A, B and C in slots
        /// 1 to 3, and D goes alone into slot 1 of page two.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var newFormList = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var d in data)
                {
                    var newForms = new List<FieldData>();

                    // i is the slot number, so copy i of the form has its "#" fields suffixed with
                    // i.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var fd in d)
                        {
                            // Cloning keeps the renaming from changing the field lists that the
                            // forms returned.
                            var newFd = fd.Clone();
                            if (newFd.Name.Contains("#"))
                            {
                                newFd.Name = $"{newFd.Name}{i}";
                            }

                            newForms.Add(newFd);
                        }
                    }
                    newFormList.Add(newForms);
                }
            }
            else
            {
                var index = 1;
                List<FieldData> newList = new List<FieldData>();
                foreach (var d in data)
                {
                    foreach (var fd in d)
                    {
                        var newFd = fd.Clone();
                        if (newFd.Name.Contains("#"))
                        {
                            newFd.Name = $"{newFd.Name}{index}";
                        }

                        newList.Add(newFd);
                    }

                    if (index >= numberOfFormsPerPage)
                    {
                        newFormList.Add(newList);
                        // Set to 0 because the increment below brings it back to 1 for the next
                        // form. With FORMS_PER_PAGE at 0 the test passes after every form, so here
                        // each "#" field gets suffix 1.
                        index = 0;
                        newList = new List<FieldData>();
                    }

                    index++;
                }

                // Adds a final, partly filled page. When the last form already closed a page, the
                // list is empty and nothing more is added.
                if (newList.Count > 0)
                {
                    newFormList.Add(newList);
                }
            }

            return newFormList;
        }
    }
}
