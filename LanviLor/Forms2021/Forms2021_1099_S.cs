/*
 * Four IPrint classes turn 1099-S data objects into filled PDF pages, and they differ only in the
 * embedded template they load and in their forms-per-page value (3, 0, 1 and 0). Both entry points
 * in every class first filter the incoming objects to I_1099_S, convert every form to a list of
 * FieldData, and group those lists into pages with FillFormsData. The pages are then applied, in
 * order, to a Generate object built from the template stream, the draft flag and the checking
 * flag. PrintToPDF returns the output as an in-memory stream by way of a temporary file, while
 * Print saves it to files and hands them to Render with the pre-printed offsets. An empty filtered
 * list raises an exception before any template is opened.
 */
using FireFormInterfaces.Forms2021;
using FireFormData.Forms2021;
using FireFormInterfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LanviLor.Forms2021
{
    /// <summary>
    /// The attributes tag the class with form type "1099-S", year 2021 and a template file name;
    /// this variant places three forms on a page.
    /// </summary>
    [FormType("1099-S"), FormYear(2021), Print("5162_LSC-1099S-2021-OUTPUT.pdf")]
    public class Print_5162_LSC_1099S_2021_OUTPUT : IPrint
    {
        /// <summary>
        /// Manifest resource name passed to GetManifestResourceStream; if the assembly has no
        /// resource by this name, that call returns null and Generate receives null.
        /// </summary>
        public const string RESOURCE_NAME = "bbe159f1-4b13-4088-b05c-4495bb5500e9";
        /// <summary>
        /// In packed mode this is the number of forms per page; in single-recipient mode it is the
        /// number of copies of one form per page, with slot suffixes 1 to 3.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;
        /// <summary>
        /// Keeps only the objects whose runtime type implements I_1099_S, in input order, and drops
        /// the rest without error; a null element throws at GetType.
        /// </summary>
        public List<I_1099_S> ExtractOperableItems(List<object> objects)
        {
            var objectType = typeof(I_1099_S);
            return objects.Where(q => objectType.IsAssignableFrom(q.GetType())).Select(q => (I_1099_S)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            // Because filtering comes first, a list that mixes in other form types is accepted,
            // but a list with no 1099-S item fails just below.
            var resultForms = ExtractOperableItems(forms);

            if (resultForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            var formsData = new List<List<FieldData>>();
            foreach (var item in resultForms)
            {
                // Items must be concrete _1099_S: for any other I_1099_S implementation the
                // as-cast yields null, and ToFieldData then throws a NullReferenceException.
                var form = item as _1099_S;
                formsData.Add(form.ToFieldData());
            }
            // SingleRecipientCopies selects one page per form, filled with repeated copies of it;
            // any other kind packs consecutive forms into shared pages.
            var pagesData = FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SingleRecipientCopies);

            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            // The third argument is true only for PrintTypeEnum.Checking, and every page must be
            // applied to this object before it is saved.
            var generate = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Checking);
            foreach (var item in pagesData)
            {
                generate.ApplyDataToPage(item);
            }
            // GetTempFileName creates an empty file on disk; Generate writes into it, the bytes
            // are loaded into memory and the file is deleted, so only the stream is left.
            var tempfile = System.IO.Path.GetTempFileName();
            generate.Save(tempfile);
            var result = new MemoryStream(System.IO.File.ReadAllBytes(tempfile));
            // Rewinds so that the caller reads from the first byte.
            result.Position = 0;
            System.IO.File.Delete(tempfile);
            return result;
        }

        /// <summary>
        /// Prepares the pages exactly as PrintToPDF does, but returns nothing: the generated files
        /// go to Render instead of being returned as a stream.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var resultForms = ExtractOperableItems(forms);
            if (resultForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            Render render;
            var formsData = new List<List<FieldData>>();
            foreach (var item in resultForms)
            {
                var form = item as _1099_S;
                formsData.Add(form.ToFieldData());
            }
            var pagesData = FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SingleRecipientCopies);

            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Checking);
            foreach (var item in pagesData)
            {
                generate.ApplyDataToPage(item);
            }
            var filesToPrint = generate.SaveToFiles();

            // The two offsets from the parameters reach Render unchanged, together with the files
            // from SaveToFiles.
            render = new Render(filesToPrint, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Groups the per-form field lists into per-page lists. A field whose name contains "#"
        /// gets the slot number appended, so the same field can appear once per form position on a
        /// page under distinct names. Fields without "#" keep their names. Empty data gives an
        /// empty page list.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var output = new List<List<FieldData>>();

            // Single-recipient mode: with 3 per page and two forms, the result is two pages, each
            // holding three copies of one form; a field "X#" becomes "X#1", "X#2" and "X#3", and a
            // field without "#" is added three times under the same name.
            if (sameRecipientPerPage)
            {
                foreach (var item in data)
                {
                    var pageData = new List<FieldData>();
                    for (int slot = 1; slot <= numberOfFormsPerPage; slot++)
                    {
                        foreach (var field in item)
                        {
                            var copyData = field.Clone();
                            // The check runs on the copy, so the suffix is added to the copy's
                            // name for this slot only.
                            if (copyData.Name.Contains("#"))
                            {
                                copyData.Name += slot;
                            }
                            pageData.Add(copyData);
                        }
                    }
                    output.Add(pageData);
                }
            }
            else
            {
                // Packed mode: slot is the position of the next form on the current page, starting
                // at 1.
                int slot = 1;
                List<FieldData> pageData = new List<FieldData>();

                foreach (var item in data)
                {
                    foreach (var field in item)
                    {
                        var copyData = field.Clone();
                        if (copyData.Name.Contains("#"))
                        {
                            copyData.Name += slot;
                        }
                        pageData.Add(copyData);
                    }
                    // Trace with 3 per page and five forms: forms 1 to 3 get slots 1, 2 and 3, and
                    // page one closes at slot 3; slot then goes to 0 and back to 1, so forms 4 and
                    // 5 get slots 1 and 2 on page two.
                    if (slot >= numberOfFormsPerPage)
                    {
                        output.Add(pageData);
                        // Set to 0 rather than 1 because the slot++ below runs on every pass and
                        // raises it to 1 for the next form.
                        slot = 0;
                        pageData = new List<FieldData>();
                    }
                    slot++;
                }
                // Adds the last, partly filled page; a trailing page whose forms contributed no
                // fields is not added.
                if (pageData.Count > 0)
                {
                    output.Add(pageData);
                }
            }
            return output;
        }
    }
    /// <summary>
    /// Backer template variant; its forms-per-page value of zero changes what FillFormsData
    /// produces in both modes.
    /// </summary>
    [FormType("1099-S"), FormYear(2021), Print("5162_LSC-1099S-2021-Backer.pdf")]
    public class Print_5162_LSC_1099S_2021_Backer : IPrint
    {
        public const string RESOURCE_NAME = "8ff8ca19-70d4-49d0-b8f1-77eb617d65a6";
        /// <summary>
        /// With zero, single-recipient mode runs its slot loop no times and gives one empty field
        /// list per form, while packed mode closes a page after every form because 1 &gt;= 0, so
        /// each form gets its own page with suffix 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;
        public List<I_1099_S> ExtractOperableItems(List<object> objects)
        {
            var objectType = typeof(I_1099_S);
            return objects.Where(q => objectType.IsAssignableFrom(q.GetType())).Select(q => (I_1099_S)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            // Fails with the same exception as the other classes when no I_1099_S item remains
            // after filtering.
            var resultForms = ExtractOperableItems(forms);

            if (resultForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            var formsData = new List<List<FieldData>>();
            foreach (var item in resultForms)
            {
                var form = item as _1099_S;
                formsData.Add(form.ToFieldData());
            }
            // The page count still follows the form count here, even though the zero value leaves
            // single-recipient pages without fields.
            var pagesData = FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SingleRecipientCopies);

            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Checking);
            foreach (var item in pagesData)
            {
                generate.ApplyDataToPage(item);
            }
            // The temporary file only carries the saved output into memory and is removed before
            // the stream is returned.
            var tempfile = System.IO.Path.GetTempFileName();
            generate.Save(tempfile);
            var result = new MemoryStream(System.IO.File.ReadAllBytes(tempfile));
            result.Position = 0;
            System.IO.File.Delete(tempfile);
            return result;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            var resultForms = ExtractOperableItems(forms);
            if (resultForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            Render render;
            var formsData = new List<List<FieldData>>();
            foreach (var item in resultForms)
            {
                var form = item as _1099_S;
                formsData.Add(form.ToFieldData());
            }
            var pagesData = FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SingleRecipientCopies);

            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Checking);
            foreach (var item in pagesData)
            {
                generate.ApplyDataToPage(item);
            }
            var filesToPrint = generate.SaveToFiles();

            // Render receives the files in the order that SaveToFiles returns them.
            render = new Render(filesToPrint, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var output = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var item in data)
                {
                    var pageData = new List<FieldData>();
                    // With numberOfFormsPerPage at 0 the loop body never runs, so pageData stays
                    // empty but is still added, one per form.
                    for (int slot = 1; slot <= numberOfFormsPerPage; slot++)
                    {
                        foreach (var field in item)
                        {
                            var copyData = field.Clone();
                            if (copyData.Name.Contains("#"))
                            {
                                copyData.Name += slot;
                            }
                            pageData.Add(copyData);
                        }
                    }
                    output.Add(pageData);
                }
            }
            else
            {
                int slot = 1;
                List<FieldData> pageData = new List<FieldData>();

                foreach (var item in data)
                {
                    foreach (var field in item)
                    {
                        var copyData = field.Clone();
                        if (copyData.Name.Contains("#"))
                        {
                            copyData.Name += slot;
                        }
                        pageData.Add(copyData);
                    }
                    // Here 1 >= 0 holds for every form, so a page closes after each form and slot
                    // never goes past 1.
                    if (slot >= numberOfFormsPerPage)
                    {
                        output.Add(pageData);
                        slot = 0;
                        pageData = new List<FieldData>();
                    }
                    slot++;
                }
                // With zero per page, pageData was just reset after the last form, so this branch
                // adds nothing.
                if (pageData.Count > 0)
                {
                    output.Add(pageData);
                }
            }
            return output;
        }
    }
    /// <summary>
    /// Template variant that holds one form per page.
    /// </summary>
    [FormType("1099-S"), FormYear(2021), Print("5161_LSB-1099S-2021-FrVwng.pdf")]
    public class Print_5161_LSB_1099S_2021_FrVwng : IPrint
    {
        public const string RESOURCE_NAME = "dcf914f0-2e33-4bad-b16e-05e9c67ab446";
        /// <summary>
        /// With 1, both modes give one page per form and every "#" field ends in 1, so the FormKind
        /// setting does not change the page layout of this template.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;
        public List<I_1099_S> ExtractOperableItems(List<object> objects)
        {
            var objectType = typeof(I_1099_S);
            return objects.Where(q => objectType.IsAssignableFrom(q.GetType())).Select(q => (I_1099_S)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var resultForms = ExtractOperableItems(forms);

            if (resultForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            var formsData = new List<List<FieldData>>();
            foreach (var item in resultForms)
            {
                var form = item as _1099_S;
                formsData.Add(form.ToFieldData());
            }
            // With one form per page, the number of pages equals the number of 1099-S items that
            // pass the filter.
            var pagesData = FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SingleRecipientCopies);

            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            // Draft and checking flags are read from the parameters on every call, so the same
            // instance can produce both kinds of output.
            var generate = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Checking);
            foreach (var item in pagesData)
            {
                generate.ApplyDataToPage(item);
            }
            var tempfile = System.IO.Path.GetTempFileName();
            generate.Save(tempfile);
            var result = new MemoryStream(System.IO.File.ReadAllBytes(tempfile));
            result.Position = 0;
            System.IO.File.Delete(tempfile);
            return result;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            var resultForms = ExtractOperableItems(forms);
            if (resultForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            Render render;
            var formsData = new List<List<FieldData>>();
            foreach (var item in resultForms)
            {
                var form = item as _1099_S;
                formsData.Add(form.ToFieldData());
            }
            var pagesData = FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SingleRecipientCopies);

            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Checking);
            foreach (var item in pagesData)
            {
                generate.ApplyDataToPage(item);
            }
            var filesToPrint = generate.SaveToFiles();

            render = new Render(filesToPrint, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var output = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var item in data)
                {
                    var pageData = new List<FieldData>();
                    // Runs exactly once for this template, so each page holds a single copy of its
                    // form.
                    for (int slot = 1; slot <= numberOfFormsPerPage; slot++)
                    {
                        foreach (var field in item)
                        {
                            var copyData = field.Clone();
                            if (copyData.Name.Contains("#"))
                            {
                                copyData.Name += slot;
                            }
                            pageData.Add(copyData);
                        }
                    }
                    output.Add(pageData);
                }
            }
            else
            {
                int slot = 1;
                List<FieldData> pageData = new List<FieldData>();

                foreach (var item in data)
                {
                    foreach (var field in item)
                    {
                        var copyData = field.Clone();
                        if (copyData.Name.Contains("#"))
                        {
                            copyData.Name += slot;
                        }
                        pageData.Add(copyData);
                    }
                    // Trace with 1 per page and two forms: slot 1 >= 1 closes page one, the reset
                    // and increment bring slot back to 1, and form two fills page two with the
                    // same suffix.
                    if (slot >= numberOfFormsPerPage)
                    {
                        output.Add(pageData);
                        slot = 0;
                        pageData = new List<FieldData>();
                    }
                    slot++;
                }
                if (pageData.Count > 0)
                {
                    output.Add(pageData);
                }
            }
            return output;
        }
    }
    [FormType("1099-S"), FormYear(2021), Print("5161_LSB-1099S-2021-Backer.pdf")]
    public class Print_5161_LSB_1099S_2021_Backer : IPrint
    {
        /// <summary>
        /// Embedded template for this backer variant; like the other backer, it is paired with zero
        /// forms per page.
        /// </summary>
        public const string RESOURCE_NAME = "8a06e31f-433b-46e6-b26f-9f5c82e56457";
        /// <summary>
        /// Zero here gives the same page shapes as in the other backer class: empty lists in
        /// single-recipient mode and one page per form in packed mode.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;
        public List<I_1099_S> ExtractOperableItems(List<object> objects)
        {
            var objectType = typeof(I_1099_S);
            return objects.Where(q => objectType.IsAssignableFrom(q.GetType())).Select(q => (I_1099_S)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var resultForms = ExtractOperableItems(forms);

            if (resultForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            var formsData = new List<List<FieldData>>();
            foreach (var item in resultForms)
            {
                var form = item as _1099_S;
                formsData.Add(form.ToFieldData());
            }
            // The FormKind comparison alone decides which branch of FillFormsData runs.
            var pagesData = FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SingleRecipientCopies);

            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Checking);
            foreach (var item in pagesData)
            {
                generate.ApplyDataToPage(item);
            }
            var tempfile = System.IO.Path.GetTempFileName();
            generate.Save(tempfile);
            // The whole saved output is held in memory, so its size is limited by available memory
            // rather than by the temporary file.
            var result = new MemoryStream(System.IO.File.ReadAllBytes(tempfile));
            result.Position = 0;
            System.IO.File.Delete(tempfile);
            return result;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            var resultForms = ExtractOperableItems(forms);
            if (resultForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            Render render;
            var formsData = new List<List<FieldData>>();
            foreach (var item in resultForms)
            {
                var form = item as _1099_S;
                formsData.Add(form.ToFieldData());
            }
            var pagesData = FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SingleRecipientCopies);

            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Checking);
            foreach (var item in pagesData)
            {
                generate.ApplyDataToPage(item);
            }
            // Print skips the temporary-file step; SaveToFiles decides where the output is
            // written.
            var filesToPrint = generate.SaveToFiles();

            render = new Render(filesToPrint, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Same grouping rules as the other classes; only the numberOfFormsPerPage passed in, zero
        /// from this class, changes the result.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var output = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var item in data)
                {
                    var pageData = new List<FieldData>();
                    for (int slot = 1; slot <= numberOfFormsPerPage; slot++)
                    {
                        foreach (var field in item)
                        {
                            var copyData = field.Clone();
                            if (copyData.Name.Contains("#"))
                            {
                                copyData.Name += slot;
                            }
                            pageData.Add(copyData);
                        }
                    }
                    output.Add(pageData);
                }
            }
            else
            {
                int slot = 1;
                List<FieldData> pageData = new List<FieldData>();

                foreach (var item in data)
                {
                    foreach (var field in item)
                    {
                        var copyData = field.Clone();
                        if (copyData.Name.Contains("#"))
                        {
                            copyData.Name += slot;
                        }
                        pageData.Add(copyData);
                    }
                    // For a count of zero, every form closes its own page, and the later check on
                    // pageData.Count finds nothing left to add.
                    if (slot >= numberOfFormsPerPage)
                    {
                        output.Add(pageData);
                        slot = 0;
                        pageData = new List<FieldData>();
                    }
                    slot++;
                }
                if (pageData.Count > 0)
                {
                    output.Add(pageData);
                }
            }
            return output;
        }
    }
}
