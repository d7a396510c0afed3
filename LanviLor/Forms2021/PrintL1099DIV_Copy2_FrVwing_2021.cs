/*
 * Fills an embedded PDF template with 1099-DIV data and either returns the result as an in-memory
 * PDF or prints it. Both entry points filter the input to I_1099_DIV items, turn each into a
 * FieldData list, group those lists into pages with FillFormsData, and apply each page to a
 * Generate built from the template resource. PrintToPDF then saves to a temporary file and reads
 * it back, while Print saves to files that are handed to Render.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using FireFormInterfaces;
using System.Linq;
using FireFormData.Forms2021;
using FireFormInterfaces.Forms2021;

namespace LanviLor.Forms2021
{
    [FormType("1099-DIV")]
    [FormYear(2021)]
    [Print("L1099DIV-Copy2-FrVwing-2021.pdf")]
    public class PrintL1099DIV_Copy2_FrVwing_2021 : IPrint
    {
        /// <summary>
        /// Manifest resource name of the PDF template; GetManifestResourceStream finds the resource
        /// by this exact name.
        /// </summary>
        public const string RESOURCE_NAME = "a7d6e436-fa22-4ba2-9ac5-21bb892c9e07";

        /// <summary>
        /// With one slot per page, both FillFormsData modes give the same result: every form gets
        /// its own page, and each "#" field ends in 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Keeps, in input order, the items whose runtime type is assignable to I_1099_DIV. A null
        /// element makes GetType throw NullReferenceException.
        /// </summary>
        public List<I_1099_DIV> ExtractOperableItems(List<object> objects)
        {
            Type typeOfItem = typeof(I_1099_DIV);
            return objects
                .Where(q => typeOfItem.IsAssignableFrom(q.GetType()))
                .Select(q => (I_1099_DIV)q)
                .ToList();
        }
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var formsData = ExtractOperableItems(forms);
            if (formsData.Count == 0) throw new Exception("No printable forms found");

            List<List<FieldData>> dataList = new List<List<FieldData>>();

            foreach (I_1099_DIV form in formsData)
            {
                // The as-cast yields null for an I_1099_DIV that is not a _1099_DIV. The
                // ToFieldData call then throws NullReferenceException.
                _1099_DIV form_1099_DIV = form as _1099_DIV;
                dataList.Add(form_1099_DIV.ToFieldData());
            }

            List<List<FieldData>> resultData = FillFormsData(dataList, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.IdenticalRecipients);

            Assembly assembly = Assembly.GetExecutingAssembly();
            // GetManifestResourceStream returns null when no resource has this name.
            Stream input = assembly.GetManifestResourceStream(RESOURCE_NAME);
            Generate generate = new Generate(input, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Acrobat);

            foreach (List<FieldData> data in resultData)
                generate.ApplyDataToPage(data);

            string fileName = Path.GetTempFileName();

            generate.Save(fileName);

            // The bytes are copied into memory before the temp file is deleted, so the returned
            // stream does not depend on the file. Position 0 lets the caller read from the start.
            MemoryStream memory = new MemoryStream(File.ReadAllBytes(fileName));
            memory.Position = 0;

            File.Delete(fileName);

            return memory;
        }
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var formsData = ExtractOperableItems(forms);
            if (formsData.Count == 0) throw new Exception("No printable forms found");

            List<List<FieldData>> dataList = new List<List<FieldData>>();

            foreach (I_1099_DIV form in formsData)
            {
                _1099_DIV form_1099_DIV = form as _1099_DIV;
                dataList.Add(form_1099_DIV.ToFieldData());
            }

            List<List<FieldData>> resultData = FillFormsData(dataList, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.IdenticalRecipients);

            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream input = assembly.GetManifestResourceStream(RESOURCE_NAME);
            Generate generate = new Generate(input, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Acrobat);

            foreach (List<FieldData> data in resultData)
                generate.ApplyDataToPage(data);

            // Pages are saved to files whose paths go to Render, along with the pre-printed
            // offsets taken from the parameters.
            List<string> filenames = generate.SaveToFiles();

            Render render = new Render(filenames, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }
        /// <summary>
        /// Builds one FieldData list per page from one list per form. Each field is cloned, so the
        /// input lists stay untouched, and the slot number is appended to any name containing "#".
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> formsDataList = new List<List<FieldData>> { };

            if (sameRecipientPerPage)
            {
                foreach (List<FieldData> form in data)
                {
                    List<FieldData> formData = new List<FieldData>();

                    // With numberOfFormsPerPage 1 only slot 1 runs, so a field "X#" becomes "X#1".
                    for (int slot = 1; slot <= numberOfFormsPerPage; slot++)
                    {
                        foreach (FieldData field in form)
                        {
                            FieldData copy = field.Clone();

                            if (copy.Name.Contains("#"))
                                copy.Name += slot;

                            formData.Add(copy);
                        }
                    }
                    formsDataList.Add(formData);
                }
            }
            else
            {
                // count is the slot the next form fills. Reaching numberOfFormsPerPage closes the
                // page, and the reset to 0 plus the increment below starts the next page at slot
                // 1.
                int count = 1;
                List<FieldData> formData = new List<FieldData>();

                foreach (List<FieldData> form in data)
                {
                    foreach (FieldData field in form)
                    {
                        FieldData copy = field.Clone();

                        if (copy.Name.Contains("#"))
                            copy.Name += count;

                        formData.Add(copy);
                    }
                    if (count >= numberOfFormsPerPage)
                    {
                        formsDataList.Add(formData);
                        count = 0;
                        formData = new List<FieldData>();
                    }
                    count++;
                }
                // Adds the last, partly filled page. A pending page whose forms had no fields is
                // dropped.
                if (formData.Count > 0) formsDataList.Add(formData);
            }
            return formsDataList;
        }
    }
}
