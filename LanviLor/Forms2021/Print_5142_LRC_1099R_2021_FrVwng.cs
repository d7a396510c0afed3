/*
 * Produces one page layout of 1099-R forms from an embedded PDF template, either as a returned
 * stream or as printed output. The input is filtered to I_1099_R objects, and each is converted to
 * a FieldData list. FillFormsData groups the lists into page rows, and Generate applies each row
 * to the template. PrintToPDF then reads a saved temporary file back into memory, while Print
 * passes the saved files to Render. The class keeps no fields, so calls do not affect each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using FireFormInterfaces;
using FireFormInterfaces.Forms2021;

namespace LanviLor.Forms2021
{
    [FormType("1099-R")]
    [FormYear(2021)]
    [Print("5142_LRC-1099R-2021-FrVwng.pdf")]
    public class Print_5142_LRC_1099R_2021_FrVwng : IPrint
    {        
        public const string RESOURCE_NAME = "30b50242-9085-4ec4-a586-213eb4e698df";        
        /// <summary>
        /// At 1 form per page, both branches of FillFormsData put each form on its own row, and
        /// every "#" field name gets the suffix 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

       

        public List<I_1099_R> ExtractOperableItems(List<object> objects)
        {
            var goodType = typeof(I_1099_R);

            // IsAssignableFrom matches the interface itself and any class implementing it, so
            // unrelated objects in the list are dropped without error.
            return objects.Where(q => goodType.IsAssignableFrom(q.GetType())).Select(q => (I_1099_R)q).ToList();
        }        


        /// <summary>
        /// Throws when no object implements I_1099_R. Otherwise it returns the generated PDF as a
        /// MemoryStream read back from disk.
        /// </summary>
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {

            var operableForms = ExtractOperableItems(forms);
            if (operableForms.Count == 0)
                throw new Exception("No printable forms found");

            // Convert each '_1099_R' form to a FieldData list:            
            List<List<FieldData>> formsFieldsData = new List<List<FieldData>>();
            foreach (var extractedForm in operableForms)
            {                
                var _1099R = extractedForm as FireFormData.Forms2021._1099_R;
                formsFieldsData.Add(_1099R.ToFieldData());
            }

            // Fill with multiple(recipients) data
            var filledUpData = this.FillFormsData(formsFieldsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.USE_ALL_RECIPIENTS_IN_SAME_PAGE);


            // Start generating

            Assembly myAssembly = Assembly.GetExecutingAssembly();
            // GetManifestResourceStream returns null when the assembly holds no resource named
            // RESOURCE_NAME.
            Stream resource = myAssembly.GetManifestResourceStream(RESOURCE_NAME);

            var generate = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.DISPLAY_HIDE_DATA);
           
            foreach (var row in filledUpData)
                generate.ApplyDataToPage(row);


            // The PDF goes through a temporary file because Generate is given a file name to save
            // to. The bytes are loaded before the file is deleted.
            string tempFilename = Path.GetTempFileName();
            generate.Save(tempFilename);

            MemoryStream ms = new MemoryStream(File.ReadAllBytes(tempFilename));
            ms.Position = 0;
            File.Delete(tempFilename);


            return ms;
        }
        

        public void Print(List<object> forms, PrintParameters parameters)
        {
            var operableForms = ExtractOperableItems(forms);
            if (operableForms.Count == 0)
                throw new Exception("No printable forms found");

            // Convert to _1099_R:            
            List<List<FieldData>> formsFieldsData = new List<List<FieldData>>();
            foreach (var extractedForm in operableForms)
            {                
                var _1099R = extractedForm as FireFormData.Forms2021._1099_R;
                formsFieldsData.Add(_1099R.ToFieldData());
            }

            // Fill with multiple(recipients) data
            var filledUpData = this.FillFormsData(formsFieldsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.USE_ALL_RECIPIENTS_IN_SAME_PAGE);


            // Start generating

            Assembly myAssembly = Assembly.GetExecutingAssembly();
            Stream resource = myAssembly.GetManifestResourceStream(RESOURCE_NAME);
            
            var generate = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.DISPLAY_HIDE_DATA);


            foreach (var row in filledUpData)
                generate.ApplyDataToPage(row);


            // SaveToFiles replaces the single-file Save used in PrintToPDF, and its result is what
            // Render prints.
            var pdfs = generate.SaveToFiles();

            var renderer = new Render(pdfs, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            renderer.PrintPdf();

        }

        /// <summary>
        /// Returns a list of rows, one per page passed to ApplyDataToPage. Each row holds clones of
        /// the fields of every form placed on that page.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> rows = new List<List<FieldData>>();
            
            // Repeats each form in all numberOfFormsPerPage slots of its own row, numbering "#"
            // fields 1 to n.
            if (sameRecipientPerPage)
            {   
                foreach (var block in data)
                {
                    List<FieldData> rowData = new List<FieldData>();
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (FieldData cell in block)
                        {
                            FieldData c = cell.Clone();
                            if (c.Name.Contains("#"))
                                c.Name += i;

                            rowData.Add(c);
                        }
                    }
                    rows.Add(rowData);
                }
            }
            else 
            {
                // With numberOfFormsPerPage at 1, counter reaches the limit after every form. The
                // row closes at once, and counter goes back to 1 for the next form.
                int counter = 1;
                List<FieldData> rowData = new List<FieldData>();
                foreach (var block in data)
                {                    
                    foreach (FieldData cell in block)
                    {
                        FieldData c = cell.Clone();
                        if (c.Name.Contains("#"))
                            c.Name += counter;

                        rowData.Add(c);
                    }

                    if (counter >= numberOfFormsPerPage) {
                        rows.Add(rowData);
                        
                        counter = 0;
                        rowData = new List<FieldData>();
                         
                    }

                    counter++;
                }

                // A partly filled last row is still added, but an empty one is skipped. At 1 per
                // page, rowData is always empty here.
                if (rowData.Count > 0)
                    rows.Add(rowData);
            }



            return rows;
        }
    }
}
