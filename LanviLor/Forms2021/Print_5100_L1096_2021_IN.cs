/*
 * Renders 1096 forms onto an embedded single-slot PDF template, either as an in-memory PDF or as a
 * print job. Input objects are filtered to I_1096, each form is turned into a field list, and
 * FillFormsData groups the lists into pages. A Generate over the template then gets one
 * ApplyDataToPage call per page and is saved. The two public methods differ only in that final
 * output step.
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
    [Print("5100_L1096_2021_IN.pdf")]
    public class Print_5100_L1096_2021_IN : IPrint
    {
        /// <summary>
        /// Name of the embedded template resource. GetManifestResourceStream looks it up in the
        /// executing assembly, so a rename here must also be made to the embedded resource.
        /// </summary>
        public const String RESOURCE_NAME = "ccc1da3e-e32d-41eb-8b8a-1ff94494676c";
        /// <summary>
        /// One slot per page.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Keeps, in their original order, only the objects whose runtime type can be assigned to
        /// I_1096. Anything else is skipped quietly.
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

            // Throws when no object passed the filter, before any template is opened.
            if (operable.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> fieldData = new List<List<FieldData>>();

            foreach (var f in operable)
            {
                // Casts each form to _1096 to get its ToFieldData list, one list per form.
                var impl = f as _1096;
                fieldData.Add(impl.ToFieldData());
            }

            // With FORMS_PER_PAGE at 1, both branches give one page per form, with each "#" field
            // suffixed 1. FormKind still decides which branch builds the pages.
            var pages = FillFormsData(fieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Unredacted);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);

            foreach (var p in pages)
            {
                generate.ApplyDataToPage(p);
            }

            // The generated PDF is written to a temporary file, copied into memory and then
            // deleted, because Generate saves only by path.
            var path = System.IO.Path.GetTempFileName();

            generate.Save(path);

            var mem = new MemoryStream(System.IO.File.ReadAllBytes(path));
            // Puts the read position back at the start for the caller.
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

            // Here the pages go to files instead of a stream, and Render prints them using the
            // pre-printed position and size offsets from the parameters.
            var paths = generate.SaveToFiles();
            Render r = new Render(paths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            r.PrintPdf();
        }

        /// <summary>
        /// Builds the page list that ApplyDataToPage consumes. Each field is cloned, and names
        /// containing "#" get a slot number appended. In the repeating branch, a form fills every
        /// slot of its own page, numbered from 1. In the packing branch, forms fill slots in order:
        /// with 2 slots, forms A, B and C give pages A1 B2 and C1.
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
                            // Works on a clone so that renaming leaves the field lists from the
                            // forms unchanged.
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
                        // Set to 0 because the increment below makes it 1 again, the first slot of
                        // the new page.
                        index = 0;
                        newList = new List<FieldData>();
                    }

                    index++;
                }

                // Keeps a last page that was still filling when the forms ran out.
                if (newList.Count > 0)
                {
                    newFormList.Add(newList);
                }
            }

            return newFormList;
        }
    }
}
