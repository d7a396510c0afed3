/*
 * Passes 1099-S field data, one form to a page, to Generate together with the template stream
 * embedded under RESOURCE_NAME. PrintToPDF and Print share one path. ExtractOperableItems filters
 * the input, ToFieldData turns each item into a field list, and FillFormsData gives each list its
 * own page with '#' field names numbered 1. Generate then gets one ApplyDataToPage call per page,
 * in input order. PrintToPDF saves through a temporary file and returns the bytes in a
 * MemoryStream, while Print calls SaveToFiles and hands the paths and the pre-printed offsets to
 * Render.PrintPdf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;


using System.IO;
using System.Reflection;
using FireFormInterfaces;
using FireFormInterfaces.Forms2021;

namespace LanviLor.Forms2021
{
    [FormType("1099-S")]
    [FormYear(2021)]
    [Print("5162_LSC-1099S-2021-FrVwng.pdf")]
    public class Print_5162_LSC_1099S_2021_FrVwng : IPrint
    {
        public const string RESOURCE_NAME = "329359b3-572c-4bd7-a618-a5a26ad904be";
        /// <summary>
        /// At one form per page both FillFormsData branches give the same pages: one per form, with
        /// every '#' field name ending in 1.
        /// </summary>
        public const int            FORMS_PER_PAGE = 1;
        
        /// <summary>
        /// Keeps, in input order, each object whose runtime type implements I_1099_S and drops the
        /// rest; a null entry throws NullReferenceException at q.GetType(), so the list must hold
        /// no nulls.
        /// </summary>
        public List<I_1099_S> ExtractOperableItems(List<object> objects)
        {
            Type type = typeof(I_1099_S);

            return objects.Where(q => type.IsAssignableFrom(q.GetType()))
                                     .Select(q => (I_1099_S)q).ToList();
        }
        
        public Stream PrintToPDF(List<Object> forms, PrintParameters parameters)
        {
            List<I_1099_S> operableItems = ExtractOperableItems(forms);

            if (operableItems.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> listAllForms = new List<List<FieldData>>();

            foreach (I_1099_S currentForm in operableItems)
            {
                // Each item must be the concrete FireFormData _1099_S class; any other I_1099_S
                // implementation makes the as-cast yield null and the ToFieldData call throw
                // NullReferenceException.
                FireFormData.Forms2021._1099_S current = currentForm as FireFormData.Forms2021._1099_S;
                listAllForms.Add(current.ToFieldData());
            }
         
            // Fill the content of most information as expected
            // If it must be a specific recipient on each page (Draft Form / Informational)
            List<List<FieldData>> outputData = FillFormsData(listAllForms, FORMS_PER_PAGE, (parameters.FormKind == PrintParameters.FormKindEnum.Informational));


            Assembly assembly = Assembly.GetExecutingAssembly();
            // GetManifestResourceStream returns null when the executing assembly embeds no
            // resource with this name.
            Stream formStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate gen = new Generate(formStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Original);
            foreach (List<FieldData> form in outputData)
                gen.ApplyDataToPage(form);

            string filepath = System.IO.Path.GetTempFileName();
            gen.Save(filepath);

            // The whole file is copied into memory before it is deleted, so the returned stream
            // stays readable afterwards; Position 0 lets the caller read from the first byte.
            MemoryStream stream = new MemoryStream(System.IO.File.ReadAllBytes(filepath));
            stream.Position = 0;


            File.Delete(filepath);


            return stream;
        }

        public void Print(List<Object> forms, PrintParameters parameters)
        {
            List<I_1099_S> operableItems = ExtractOperableItems(forms);

            if (operableItems.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> listAllForms = new List<List<FieldData>>();

            foreach (I_1099_S currentForm in operableItems)
            {
                FireFormData.Forms2021._1099_S current = currentForm as FireFormData.Forms2021._1099_S;
                listAllForms.Add(current.ToFieldData());
            }

            // Fill the content of most information as expected
            // If it must be a specific recipient on each page (Draft Form / Informational)
            List<List<FieldData>> outputData = FillFormsData(listAllForms, FORMS_PER_PAGE, (parameters.FormKind == PrintParameters.FormKindEnum.Informational));

            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream formStream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            Generate gen = new Generate(formStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Original);
            foreach (List<FieldData> form in outputData)
                gen.ApplyDataToPage(form);

            // Unlike PrintToPDF, this path writes through SaveToFiles, whose list of paths goes to
            // Render along with PrePrintedOffset and PrePrintedSizeOffset; nothing is returned to
            // the caller.
            List<string> generatedPdfs = gen.SaveToFiles();
            Render render = new Render(generatedPdfs, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Computes IRS data accordingly to number of forms per page and recipients logic
        /// </summary>
        /// <param name="data">A list of a full form data</param>
        /// <param name="numberOfFormsPerPage">number of forms per page</param>
        /// <param name="sameRecipientPerPage">Informational ? Static : Non-Static</param>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> output = new List<List<FieldData>>();

            // Static

            if (sameRecipientPerPage)
            {
                // Each form fills a page by itself, its fields repeated once per slot; with this
                // class's single slot a field 'Amount#' becomes 'Amount#1' and a field without '#'
                // keeps its name.
                foreach (List<FieldData> currentForm in data)
                {
                    List<FieldData> pageInfo = new List<FieldData>();

                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (FieldData currentField in currentForm)
                        {
                            FieldData toAdd = currentField.Clone();
                            if (toAdd.Name.Contains("#"))
                                toAdd.Name += i;

                            pageInfo.Add(toAdd);
                        }
                    }

                    output.Add(pageInfo);
                }
            }
            else
            {
                int j = 1;
                List<FieldData> pageInfo = new List<FieldData>();

                foreach (List<FieldData> currentForm in data)
                {
                    foreach (FieldData currentField in currentForm)
                    {
                        FieldData toAdd = currentField.Clone();
                        if (toAdd.Name.Contains("#"))
                            toAdd.Name += j;

                        pageInfo.Add(toAdd);
                    }

                    // j is the current form's slot on the page; with numberOfFormsPerPage 1 the
                    // test holds after every form, so each form closes its own page, and resetting
                    // j to 0 lets the j++ below bring the next form back to slot 1.
                    if (j >= numberOfFormsPerPage)
                    {
                        output.Add(pageInfo);
                        j = 0;
                        pageInfo = new List<FieldData>();
                    }


                    j++;
                }

                // Keeps a last, partly filled page; at one form per page the loop has already
                // closed every page, so this list is empty here and nothing is added.
                if (pageInfo.Count > 0)
                {
                    output.Add(pageInfo);
                }
            }

            return output;
        }
    }
}
