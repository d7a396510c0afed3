/*
 * Fills 2021 1099-C layouts with form data, returning the pages as an in-memory PDF stream or
 * sending them to a printer. Each class first keeps only the input objects that implement
 * I_1099_C. It turns each one into a flat FieldData list and groups those lists into per-page
 * lists with FillFormsData, which appends a copy or slot number to every field name containing
 * "#". The page lists are applied in order to a Generate object built from an embedded template.
 * PrintToPDF then saves through a temporary file and reads it back, while Print hands the saved
 * files to Render with the pre-printed offsets. The classes differ only in RESOURCE_NAME and
 * FORMS_PER_PAGE (3, 1, 1, 0), and every call builds its own Generate, so no state is shared
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using System.Reflection;
using FireFormInterfaces;
using FireFormInterfaces.Forms2021;
using FireFormData.Forms2021;


using System.Drawing.Printing;
using LanviLor;
namespace LanviLor.Forms2021
{
    // *********************************************** Form Copies **************************************************************
    
    [FormType("1099-C")]
    [FormYear(2021)]
    [Print("5139_LCC-1099C-2021-OUTPUT.pdf")]
    public class Print_5139_LCC_1099C_2021_OUTPUT : IPrint
    {
        //Resource file
        public const string RESOURCE_NAME = "125b7e98-e8be-4967-8c5e-90aabc5822a3";
        //Number of forms drawn on one page
        public const int FORMS_PER_PAGE = 3;

        /// <summary>
        /// Keeps the objects whose runtime type implements I_1099_C, in input order, and silently
        /// drops all others; a null element throws, because GetType is called on it.
        /// </summary>
        public List<I_1099_C> ExtractOperableItems(List<object> objects)
        {
            Type type = typeof(I_1099_C);
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q=>(I_1099_C)q).ToList();
        }
        /// <summary>
        /// Returns the whole filled document as a MemoryStream positioned at 0, which the caller
        /// then owns.
        /// </summary>
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var trueForms = ExtractOperableItems(forms);
            // An empty input list, or one with no 1099-C objects, throws here before any template
            // is opened.
            if (trueForms.Count == 0)
                throw new Exception("No printable forms found");

            // Ends up with one field list per filtered form, in input order; FillFormsData relies
            // on that order to decide which forms share a page.
            List<List<FieldData>> groupsOfFieldData = new List<List<FieldData>>();
            //collect List<List<FieldData>>
            foreach (var f in trueForms)
            {
                _1099_C r = f as _1099_C;
                groupsOfFieldData.Add(r.ToFieldData());
            }

            //fill forms data appropriatly
            List<List<FieldData>> formsData = FillFormsData(groupsOfFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Copy_Recepient);

            //create Generate Object
            Assembly assembly = Assembly.GetExecutingAssembly();
            // GetManifestResourceStream returns null when no resource in this assembly carries
            // RESOURCE_NAME.
            Stream res = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // The draft flag comes straight from parameters, and the second flag is true only when
            // PrintType is PrintTypeEnum.Print.
            Generate generate = new Generate(res,parameters.IsDraft,parameters.PrintType== PrintParameters.PrintTypeEnum.Print);
            //apply data
            foreach(var singleData in formsData)
            {
                // Page groups are applied in exactly the order FillFormsData built them.
                generate.ApplyDataToPage(singleData);
            }
            //save document
            string path = System.IO.Path.GetTempFileName();
            // Save writes to a path, so the document goes through a unique empty file made by
            // GetTempFileName.
            generate.Save(path);

            // The whole file is read into memory first so the temporary file can be removed before
            // returning.
            MemoryStream ms = new MemoryStream(File.ReadAllBytes(path));
            // The stream is rewound so a caller reads the PDF from its first byte.
            ms.Position = 0;
            File.Delete(path);
            return ms;
        }

        /// <summary>
        /// Runs the same pipeline as PrintToPDF up to applying the pages, but writes the result
        /// with SaveToFiles and prints it instead of returning a stream.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var trueForms = ExtractOperableItems(forms);
            if (trueForms.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> groupsOfFieldData = new List<List<FieldData>>();
            //collect List<List<FieldData>>
            foreach (var f in trueForms)
            {
                _1099_C r = f as _1099_C;
                groupsOfFieldData.Add(r.ToFieldData());
            }

            //fill forms data appropriatly
            List<List<FieldData>> formsData = FillFormsData(groupsOfFieldData, FORMS_PER_PAGE,parameters.FormKind==PrintParameters.FormKindEnum.Copy_Recepient);
            
            //create Generate Object
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream res = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generate = new Generate(res,parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Print);
            //apply data
            foreach (var singleData in formsData)
            {
                generate.ApplyDataToPage(singleData);
            }
            //save document
            var files = generate.SaveToFiles();
            // The pre-printed offset and size offset pass from parameters to Render unchanged.
            Render render = new Render(files,parameters.PrePrintedOffset,parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Builds one FieldData list per output page and numbers each form's slot by suffixing the
        /// "#" field names. In recipient mode every form gets its own page, repeated
        /// numberOfFormsPerPage times. Otherwise consecutive forms share a page, up to
        /// numberOfFormsPerPage of them.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> groupsOfFieldData = new List<List<FieldData>>();
            // True only for FormKindEnum.Copy_Recepient, where all copies on one page show the
            // same recipient.
            if (sameRecipientPerPage)
            {
                //Each form copy drawn on the page belongs to the same recipient
                foreach (var form in data)
                {
                    List<FieldData> multipleInList = new List<FieldData>();
                    // With FORMS_PER_PAGE 3, a field named "Box2#" is emitted as "Box2#1",
                    // "Box2#2" and "Box2#3", while a field without "#" is added three times under
                    // its unchanged name.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach(var field in form)
                        {
                            // The suffix goes on the clone rather than on field, because each pass
                            // of i must start again from the unsuffixed name.
                            FieldData clone = field.Clone();
                            if (clone.Name.Contains("#"))
                            {
                                // The number is appended at the end of the name, whatever the
                                // position of the "#".
                                clone.Name = clone.Name + i;
                            }
                            multipleInList.Add(clone);
                        }
                    }
                    // Yields exactly one page list per input form, so the page count equals
                    // data.Count.
                    groupsOfFieldData.Add(multipleInList);
                }
            }
            else
            {
                //Each form copy drawn on the page belongs to different recipient
                //Therefore first N forms needs to be on one page, second N on another, and so on...
                int num = 1;
                // num is the slot on the current page, counting 1 up to numberOfFormsPerPage.
                List<FieldData> oneList = new List<FieldData>();
                foreach (var form in data)
                {
                    foreach (var field in form)
                    {
                        FieldData clone = field.Clone();
                        if (clone.Name.Contains("#"))
                        {
                            clone.Name = clone.Name + num;
                        }
                        oneList.Add(clone);
                    }
                    //break point ?
                    if (num >= numberOfFormsPerPage)
                    {
                        // Closes the page once it reaches the limit: 7 forms with 3 per page take
                        // slots 1,2,3 | 1,2,3 | 1, which gives three pages.
                        groupsOfFieldData.Add(oneList);
                        // Set to 0 rather than 1 because the num++ below moves it to 1 for the
                        // next form.
                        num = 0;
                        oneList = new List<FieldData>();
                    }
                    num++;
                }
                // Adds the last, partly filled page; when the form count divides evenly, oneList
                // is empty here and no blank page is added.
                if (oneList.Count > 0)
                    groupsOfFieldData.Add(oneList);
            }
            return groupsOfFieldData;
        }
    }
    /// <summary>
    /// The same pipeline as the class above with another template and one form per page.
    /// </summary>
    [FormType("1099-C")]
    [FormYear(2021)]
    [Print("5139_LCC-1099C-Backer-2021-FrVwng.pdf")]
    public class Print_5139_LCC_1099C_Backer_2021_FrVwng : IPrint
    {
        /// <summary>
        /// Selects this layout's embedded template; only this value and FORMS_PER_PAGE distinguish
        /// the class.
        /// </summary>
        public const string RESOURCE_NAME = "d9589a84-feb4-436c-8016-fcb54bf12817";
        /// <summary>
        /// With one per page, recipient mode emits a single copy whose "#" fields end in 1. The
        /// other mode also closes a page after every form, because num starts at 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;
        public List<I_1099_C> ExtractOperableItems(List<object> objects)
        {
            // Same filter as the other classes: only I_1099_C implementers pass.
            Type type = typeof(I_1099_C);
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q=>(I_1099_C)q).ToList();
        }
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var trueForms = ExtractOperableItems(forms);
            // Throws before any file or resource work when nothing printable remains.
            if (trueForms.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> groupsOfFieldData = new List<List<FieldData>>();
            //collect List<List<FieldData>>
            foreach (var f in trueForms)
            {
                _1099_C r = f as _1099_C;
                // Each form's ToFieldData result becomes one entry that FillFormsData later splits
                // into pages.
                groupsOfFieldData.Add(r.ToFieldData());
            }

            //fill forms data appropriatly
            List<List<FieldData>> formsData = FillFormsData(groupsOfFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Copy_Recepient);

            //create Generate Object
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The resource lookup is by exact name within the executing assembly.
            Stream res = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generate = new Generate(res,parameters.IsDraft,parameters.PrintType== PrintParameters.PrintTypeEnum.Print);
            //apply data
            foreach(var singleData in formsData)
            {
                // With FORMS_PER_PAGE 1, both modes give one group per form here.
                generate.ApplyDataToPage(singleData);
            }
            //save document
            string path = System.IO.Path.GetTempFileName();
            // A temporary path is needed because Save takes a file name rather than a stream.
            generate.Save(path);

            MemoryStream ms = new MemoryStream(File.ReadAllBytes(path));
            ms.Position = 0;
            // The temporary file is removed only after its bytes are held in ms.
            File.Delete(path);
            return ms;
        }
        /// <summary>
        /// Prints directly instead of returning a document, using the same page grouping as
        /// PrintToPDF.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var trueForms = ExtractOperableItems(forms);
            // The same empty-input check as PrintToPDF, so nothing reaches the printer for a list
            // with no 1099-C forms.
            if (trueForms.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> groupsOfFieldData = new List<List<FieldData>>();
            //collect List<List<FieldData>>
            foreach (var f in trueForms)
            {
                _1099_C r = f as _1099_C;
                // Builds the same per-form field lists as PrintToPDF, so printed and exported
                // output match.
                groupsOfFieldData.Add(r.ToFieldData());
            }

            //fill forms data appropriatly
            List<List<FieldData>> formsData = FillFormsData(groupsOfFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Copy_Recepient);

            //create Generate Object
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream res = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generate = new Generate(res,parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Print);
            //apply data
            foreach (var singleData in formsData)
            {
                generate.ApplyDataToPage(singleData);
            }
            //save document
            var files = generate.SaveToFiles();
            // The offsets let the rendered fields be shifted to line up with pre-printed paper.
            Render render = new Render(files,parameters.PrePrintedOffset,parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Same grouping as the first class; here numberOfFormsPerPage is always 1 from
        /// FORMS_PER_PAGE.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> groupsOfFieldData = new List<List<FieldData>>();
            if (sameRecipientPerPage)
            {
                //Each form copy drawn on the page belongs to the same recipient
                foreach (var form in data)
                {
                    List<FieldData> multipleInList = new List<FieldData>();
                    // Runs once for this class, so each recipient page holds a single suffixed
                    // copy.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach(var field in form)
                        {
                            FieldData clone = field.Clone();
                            if (clone.Name.Contains("#"))
                            {
                                clone.Name = clone.Name + i;
                            }
                            multipleInList.Add(clone);
                        }
                    }
                    groupsOfFieldData.Add(multipleInList);
                }
            }
            else
            {
                //Each form copy drawn on the page belongs to different recipient
                //Therefore first N forms needs to be on one page, second N on another, and so on...
                int num = 1;
                List<FieldData> oneList = new List<FieldData>();
                foreach (var form in data)
                {
                    foreach (var field in form)
                    {
                        FieldData clone = field.Clone();
                        if (clone.Name.Contains("#"))
                        {
                            // num is 1 at this point for every form, since the page closes right
                            // after each form.
                            clone.Name = clone.Name + num;
                        }
                        oneList.Add(clone);
                    }
                    //break point ?
                    if (num >= numberOfFormsPerPage)
                    {
                        // Reached after every form, because 1 >= 1 holds on the first check.
                        groupsOfFieldData.Add(oneList);
                        num = 0;
                        oneList = new List<FieldData>();
                    }
                    num++;
                }
                // Here oneList is already empty after the last form, so no extra page is added.
                if (oneList.Count > 0)
                    groupsOfFieldData.Add(oneList);
            }
            return groupsOfFieldData;
        }
    }
    /// <summary>
    /// A third layout with one form per page, built from its own embedded template.
    /// </summary>
    [FormType("1099-C")]
    [FormYear(2021)]
    [Print("5138_LCB-1099C-2021-FrVwng.pdf")]
    public class Print_5138_LCB_1099C_2021_FrVwng : IPrint
    {
        /// <summary>
        /// Embedded template for this layout; a wrong name leaves the resource lookup with nothing
        /// to open.
        /// </summary>
        public const string RESOURCE_NAME = "26f59cd9-163d-4aec-99ab-a8b41321af9e";
        /// <summary>
        /// Gives the same single-form pages as the backer class above, in both modes.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;
        public List<I_1099_C> ExtractOperableItems(List<object> objects)
        {
            Type type = typeof(I_1099_C);
            // Filtering is by assignability, so subclasses and other implementers of I_1099_C also
            // pass.
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q=>(I_1099_C)q).ToList();
        }
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var trueForms = ExtractOperableItems(forms);
            // An empty filter result stops the export with a plain Exception.
            if (trueForms.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> groupsOfFieldData = new List<List<FieldData>>();
            //collect List<List<FieldData>>
            foreach (var f in trueForms)
            {
                _1099_C r = f as _1099_C;
                // ToFieldData is called once per form; the lists are cloned later, not changed in
                // place.
                groupsOfFieldData.Add(r.ToFieldData());
            }

            //fill forms data appropriatly
            List<List<FieldData>> formsData = FillFormsData(groupsOfFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Copy_Recepient);

            //create Generate Object
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream res = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generate = new Generate(res,parameters.IsDraft,parameters.PrintType== PrintParameters.PrintTypeEnum.Print);
            //apply data
            foreach(var singleData in formsData)
            {
                // Each group from FillFormsData is passed on as one page of data.
                generate.ApplyDataToPage(singleData);
            }
            //save document
            string path = System.IO.Path.GetTempFileName();
            generate.Save(path);

            // The file bytes are copied into a new MemoryStream so the returned stream does not
            // depend on the file.
            MemoryStream ms = new MemoryStream(File.ReadAllBytes(path));
            ms.Position = 0;
            File.Delete(path);
            return ms;
        }
        /// <summary>
        /// Same grouping and template as PrintToPDF, but the output is handed to Render for
        /// printing.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var trueForms = ExtractOperableItems(forms);
            if (trueForms.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> groupsOfFieldData = new List<List<FieldData>>();
            //collect List<List<FieldData>>
            foreach (var f in trueForms)
            {
                _1099_C r = f as _1099_C;
                groupsOfFieldData.Add(r.ToFieldData());
            }

            //fill forms data appropriatly
            List<List<FieldData>> formsData = FillFormsData(groupsOfFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Copy_Recepient);

            //create Generate Object
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream res = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // The same Generate setup as the export path, so drafts print the way they export.
            Generate generate = new Generate(res,parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Print);
            //apply data
            foreach (var singleData in formsData)
            {
                generate.ApplyDataToPage(singleData);
            }
            //save document
            var files = generate.SaveToFiles();
            // Render is given every file that SaveToFiles produced, together with the offsets.
            Render render = new Render(files,parameters.PrePrintedOffset,parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// With one form per page, both modes produce one page per form and differ only in which
        /// branch builds it.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> groupsOfFieldData = new List<List<FieldData>>();
            if (sameRecipientPerPage)
            {
                //Each form copy drawn on the page belongs to the same recipient
                foreach (var form in data)
                {
                    List<FieldData> multipleInList = new List<FieldData>();
                    // A single pass gives each "#" field the suffix 1.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach(var field in form)
                        {
                            FieldData clone = field.Clone();
                            if (clone.Name.Contains("#"))
                            {
                                clone.Name = clone.Name + i;
                            }
                            multipleInList.Add(clone);
                        }
                    }
                    groupsOfFieldData.Add(multipleInList);
                }
            }
            else
            {
                //Each form copy drawn on the page belongs to different recipient
                //Therefore first N forms needs to be on one page, second N on another, and so on...
                int num = 1;
                List<FieldData> oneList = new List<FieldData>();
                foreach (var form in data)
                {
                    foreach (var field in form)
                    {
                        FieldData clone = field.Clone();
                        if (clone.Name.Contains("#"))
                        {
                            clone.Name = clone.Name + num;
                        }
                        oneList.Add(clone);
                    }
                    //break point ?
                    if (num >= numberOfFormsPerPage)
                    {
                        // Each form is emitted as its own page here.
                        groupsOfFieldData.Add(oneList);
                        num = 0;
                        oneList = new List<FieldData>();
                    }
                    // After the reset to 0, this restores num to 1 for the next form.
                    num++;
                }
                if (oneList.Count > 0)
                    groupsOfFieldData.Add(oneList);
            }
            return groupsOfFieldData;
        }
    }
    /// <summary>
    /// The last layout; its FORMS_PER_PAGE of 0 changes how both grouping modes behave.
    /// </summary>
    [FormType("1099-C")]
    [FormYear(2021)]
    [Print("5138_LCB-1099C-2021-Backer.pdf")]
    public class Print_5138_LCB_1099C_2021_Backer : IPrint
    {
        /// <summary>
        /// Name of this layout's embedded template.
        /// </summary>
        public const string RESOURCE_NAME = "8dd5e64f-073f-4c51-bacf-e37c4d9ad16a";
        /// <summary>
        /// With 0, the recipient loop in FillFormsData never runs, so each recipient page list is
        /// empty. The other mode still gives one page per form with suffix 1, because 1 &gt;= 0
        /// closes every page.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;
        public List<I_1099_C> ExtractOperableItems(List<object> objects)
        {
            Type type = typeof(I_1099_C);
            // The same filter as the other classes, written with different spacing.
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_1099_C)q).ToList();
        }
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var trueForms = ExtractOperableItems(forms);
            // Even with FORMS_PER_PAGE 0, the input must contain at least one 1099-C object.
            if (trueForms.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> groupsOfFieldData = new List<List<FieldData>>();
            //collect List<List<FieldData>>
            foreach (var f in trueForms)
            {
                _1099_C r = f as _1099_C;
                // Field lists are still built here, though recipient mode discards them when
                // FillFormsData runs with zero copies.
                groupsOfFieldData.Add(r.ToFieldData());
            }

            //fill forms data appropriatly
            List<List<FieldData>> formsData = FillFormsData(groupsOfFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Copy_Recepient);

            //create Generate Object
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream res = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generate = new Generate(res,parameters.IsDraft,parameters.PrintType== PrintParameters.PrintTypeEnum.Print);
            //apply data
            foreach(var singleData in formsData)
            {
                // In recipient mode each call receives an empty list, one per form.
                generate.ApplyDataToPage(singleData);
            }
            //save document
            string path = System.IO.Path.GetTempFileName();
            // Save writes the filled document to the temporary path for reading back.
            generate.Save(path);

            MemoryStream ms = new MemoryStream(File.ReadAllBytes(path));
            ms.Position = 0;
            // The temporary file is deleted once its bytes are held in memory.
            File.Delete(path);
            return ms;
        }
        /// <summary>
        /// Prints using the same zero-per-page grouping as PrintToPDF.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var trueForms = ExtractOperableItems(forms);
            if (trueForms.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> groupsOfFieldData = new List<List<FieldData>>();
            //collect List<List<FieldData>>
            foreach (var f in trueForms)
            {
                _1099_C r = f as _1099_C;
                // One field list per form, in input order.
                groupsOfFieldData.Add(r.ToFieldData());
            }

            //fill forms data appropriatly
            List<List<FieldData>> formsData = FillFormsData(groupsOfFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Copy_Recepient);

            //create Generate Object
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream res = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generate = new Generate(res,parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Print);
            //apply data
            foreach (var singleData in formsData)
            {
                // The page count here equals the number of groups FillFormsData returned, one per
                // form in either mode.
                generate.ApplyDataToPage(singleData);
            }
            //save document
            var files = generate.SaveToFiles();
            // Printing uses the pre-printed offsets from parameters, as in the other classes.
            Render render = new Render(files,parameters.PrePrintedOffset,parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Same algorithm as the other classes, called here with numberOfFormsPerPage 0.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> groupsOfFieldData = new List<List<FieldData>>();
            if (sameRecipientPerPage)
            {
                //Each form copy drawn on the page belongs to the same recipient
                foreach (var form in data)
                {
                    List<FieldData> multipleInList = new List<FieldData>();
                    // The condition 1 <= 0 is false, so no fields are copied and multipleInList
                    // stays empty.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach(var field in form)
                        {
                            FieldData clone = field.Clone();
                            if (clone.Name.Contains("#"))
                            {
                                clone.Name = clone.Name + i;
                            }
                            multipleInList.Add(clone);
                        }
                    }
                    // An empty list is still added, one per recipient.
                    groupsOfFieldData.Add(multipleInList);
                }
            }
            else
            {
                //Each form copy drawn on the page belongs to different recipient
                //Therefore first N forms needs to be on one page, second N on another, and so on...
                int num = 1;
                List<FieldData> oneList = new List<FieldData>();
                foreach (var form in data)
                {
                    foreach (var field in form)
                    {
                        FieldData clone = field.Clone();
                        if (clone.Name.Contains("#"))
                        {
                            // num is 1 here for every form, since 1 >= 0 closes each page
                            // immediately.
                            clone.Name = clone.Name + num;
                        }
                        oneList.Add(clone);
                    }
                    //break point ?
                    if (num >= numberOfFormsPerPage)
                    {
                        // The page closes after every form, because num >= 0 always holds.
                        groupsOfFieldData.Add(oneList);
                        num = 0;
                        oneList = new List<FieldData>();
                    }
                    num++;
                }
                // This holds no fields after the last form, so nothing is added here.
                if (oneList.Count > 0)
                    groupsOfFieldData.Add(oneList);
            }
            return groupsOfFieldData;
        }
    }

    // *********************************************** Form Copies **************************************************************
}
