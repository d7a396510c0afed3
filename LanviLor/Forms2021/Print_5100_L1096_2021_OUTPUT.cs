/*
 * Produces output for 1096 forms from an embedded one-slot PDF template, either returning a PDF
 * stream or printing directly. The input is filtered down to I_1096 items, and each item's field
 * list is grouped into pages by FillFormsData. Those pages are then applied one by one to a
 * Generate opened on the template. PrintToPDF saves through a temporary file into memory, while
 * Print saves page files and passes them to Render.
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
    [Print("5100_L1096_2021_OUTPUT.pdf")]
    public class Print_5100_L1096_2021_OUTPUT : IPrint
    {
        /// <summary>
        /// Resource name of the embedded template. It is looked up in the executing assembly, so it
        /// must match the name the template is embedded under.
        /// </summary>
        public const String RESOURCE_NAME = "72556472-da4f-4e2c-88f1-c81e6368acf0";
        /// <summary>
        /// One slot per page.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Filters by runtime type against I_1096 and keeps the input order. Objects that do not
        /// qualify are left out without any error.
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

            // No qualifying forms means there is nothing to render, so the method fails here.
            if (operable.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> fieldData = new List<List<FieldData>>();

            foreach (var f in operable)
            {
                // Each form is cast to _1096, and its ToFieldData list is added, keeping one list
                // per form.
                var impl = f as _1096;
                fieldData.Add(impl.ToFieldData());
            }

            // When FormKind is Unredacted, a form is repeated across its page's slots. Otherwise
            // forms are packed in sequence. With one slot, both branches give one page per form,
            // with "#" fields suffixed 1.
            var pages = FillFormsData(fieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Unredacted);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);

            foreach (var p in pages)
            {
                generate.ApplyDataToPage(p);
            }

            // Generate writes only to a file path, so the PDF passes through a temporary file that
            // is read into memory and then removed.
            var path = System.IO.Path.GetTempFileName();

            generate.Save(path);

            var mem = new MemoryStream(System.IO.File.ReadAllBytes(path));
            // Rewinds so the caller starts reading at the beginning of the PDF.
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

            // Page files from SaveToFiles go to Render, which also gets the pre-printed position
            // and size offsets before printing.
            var paths = generate.SaveToFiles();
            Render r = new Render(paths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            r.PrintPdf();
        }

        /// <summary>
        /// Groups per-form field lists into per-page lists, appending the slot number to each
        /// cloned field name that contains "#". In the repeating branch, every form gets its own
        /// page, filled with numberOfFormsPerPage copies. In the packing branch, a page closes once
        /// its slot count is reached: with 3 slots and five forms, the pages hold forms 1 to 3 and
        /// then forms 4 and 5.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var newFormList = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var d in data)
                {
                    var newForms = new List<FieldData>();

                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var fd in d)
                        {
                            // The clone takes the new name, so the original field lists stay
                            // unchanged.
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
                        // Reset to 0 since the increment that follows restores it to 1, the first
                        // slot of the next page.
                        index = 0;
                        newList = new List<FieldData>();
                    }

                    index++;
                }

                // Adds the unfinished last page, if anything is still in it.
                if (newList.Count > 0)
                {
                    newFormList.Add(newList);
                }
            }

            return newFormList;
        }
    }
}
