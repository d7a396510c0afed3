/*
 * Fills an embedded PDF template with 1099-MISC data, one record per page. PrintToPDF and Print
 * take the same steps: filter the input to I_1099_MISC, convert each record to FieldData, arrange
 * the fields per page with FillFormsData, and apply each page through Generate. They part only at
 * output: PrintToPDF hands back a MemoryStream built from a temporary file, and Print saves files
 * that Render prints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using FireFormInterfaces;
using FireFormInterfaces.Forms2021;


namespace LanviLor.Forms2021
{
    /// <summary>
    /// Tags the class with form type 1099-MISC, year 2021 and a PDF file name.
    /// </summary>
    [FormType("1099-MISC"), FormYear(2021)]
	[Print("5111-LMB-1099MISC-2021-Backer-FrVwing.pdf")]
    public class Print_5111_LMB_1099MISC_2021_Backer_FrVwing : IPrint
    {
        public const string RESOURCE_NAME = "ad9a6ce2-c69d-434a-b7e5-df222bae0280";
        /// <summary>
        /// With a value of 1, both branches of FillFormsData give each record its own page, and the
        /// "#" fields get suffix 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        public  List<I_1099_MISC> ExtractOperableItems ( List<object> objects )
        {
            var itemType = typeof( I_1099_MISC );
            return objects.Where( q => itemType.IsAssignableFrom( q.GetType() ) ).
                                Select( q => (I_1099_MISC)q ).
                                ToList();
        }

        public Stream PrintToPDF ( List<object> forms, PrintParameters parameters )
        {
            var items = ExtractOperableItems( forms );

            // Nothing assignable to I_1099_MISC in the input raises an exception here instead of
            // producing an empty document.
            if ( items.Count == 0 )
            {
                 throw new Exception("No printable forms found");
            }
	
	        // fill the data
            List<List<FieldData>> data = new List<List<FieldData>>();

            // for each pdf to fill
            foreach ( var item in items )
            {
                // cast to a data entity
                var fd = item as FireFormData.Forms2021._1099_MISC;

                // convert the data
                data.Add(fd.ToFieldData());
            }
	
	
	        // Fill the forms data for the number of forms we need.
            var formsToFill = FillFormsData( data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SampleForm );

            // Load the pdf
            Assembly assembly = Assembly.GetExecutingAssembly();
            var templateStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // The draft flag comes straight from parameters; the last argument is true only when
            // PrintType is FormatForPrinting.
            var generate = new Generate( templateStream , parameters.IsDraft, (parameters.PrintType == PrintParameters.PrintTypeEnum.FormatForPrinting));
            foreach (var f in formsToFill)
            {
                // Each page list from FillFormsData goes to ApplyDataToPage in order, one call per
                // list.
                generate.ApplyDataToPage(f);
            }

            // save to temp file
            var tmp  = Path.GetTempFileName();
            // GetTempFileName has already created the empty file that Save writes into.
            generate.Save(tmp);

            var fileBytes = File.ReadAllBytes(tmp);
            var stream = new MemoryStream(fileBytes);
            stream.Position = 0;
            // The temporary file is deleted only after its bytes are in the MemoryStream, so the
            // returned stream does not depend on it.
            File.Delete(tmp);

            return stream;
        }

        public void Print ( List<object> forms, PrintParameters parameters )
        {
            var items = ExtractOperableItems( forms );
             
            if ( items.Count == 0 )
            {
                 throw new Exception("No printable forms found");
            }
	
	        // fill the data
            List<List<FieldData>> data = new List<List<FieldData>>();

            // for each pdf to fill
            foreach ( var item in items )
            {
                // cast to a data entity
                var fd = item as FireFormData.Forms2021._1099_MISC;

                // convert the data
                data.Add(fd.ToFieldData());
            }
	
	
	        // Fill the forms data for the number of forms we need.
            var formsToFill = FillFormsData( data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SampleForm );

            // Load the pdf
            Assembly assembly = Assembly.GetExecutingAssembly();
            var templateStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var generate = new Generate( templateStream , parameters.IsDraft, (parameters.PrintType == PrintParameters.PrintTypeEnum.FormatForPrinting));
            foreach (var f in formsToFill)
            {
                generate.ApplyDataToPage(f);
            }

            List<string> sFiles = generate.SaveToFiles();

            // now send to printer
            var oRender = new Render( sFiles, parameters.PrePrintedOffset , parameters.PrePrintedSizeOffset );

            // The paths from SaveToFiles are printed by Render using PrePrintedOffset and
            // PrePrintedSizeOffset as given.
            oRender.PrintPdf();
        }

        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, Boolean sameRecipientPerPage)
		{
			List<List<FieldData>> formsData = new List<List<FieldData>>();
			// True only for SampleForm; each record is then written numberOfFormsPerPage times on
			// one page, with slot numbers 1 upward.
			if (sameRecipientPerPage)
			{
				// just duplicate the fields on the pdf
				foreach (var formData in data)
				{
					// Make a copy
					List<FieldData> thisFormData = new List<FieldData>();

					// Add on fields for the form per page
					for (int i=1; i <= numberOfFormsPerPage; i++)
					{
						foreach (var item in formData)
						{
							var field = item.Clone();
							if ( field.Name.Contains("#"))
							{
								// i runs from 1 to numberOfFormsPerPage, so at one form per page
								// the only suffix added is "1".
								field.Name += $"{i}";
							}
							thisFormData.Add(field);
						}
					}

					formsData.Add(thisFormData);
				}

			}
			else
			{
				// count is the slot the next record fills, starting at 1.
				int count = 1;
				List<FieldData> thisPage= new List<FieldData>();
				foreach (var formData in data)
				{

					// fill thisPage with the data
					foreach (var item in formData)
					{
						var field = item.Clone();
						if ( field.Name.Contains("#"))
						{
							field.Name += $"{count}";
						}
						thisPage.Add(field);

					}

					if (count >= numberOfFormsPerPage)
					{
						formsData.Add(thisPage);
						count = 0;
						thisPage = new List<FieldData>();
					}
					count++;
				}

				// catch anything that didnt land on the page.
				if (thisPage.Count > 0)
				{
					// At one form per page the loop closes every page itself, so thisPage is empty
					// by now and nothing more is added.
					formsData.Add(thisPage);
				}
				

			}
			return formsData;


		}
       
    }
}
