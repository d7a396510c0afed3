/*
 * Generates 1099-MISC pages from an embedded PDF template with one form per page, either as a
 * returned PDF stream or as a print job. Input objects are filtered to I_1099_MISC and converted
 * to FieldData lists. FillFormsData then turns them into one field set per page, and Generate
 * applies each set to the template in order. The final step differs: PrintToPDF round-trips
 * through a temporary file into a MemoryStream, while Print saves files and sends them to Render.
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
	[Print("5112_LMC-1099MISC-2021-Backer-FrVwing.pdf")]
    public class Print_5112_LMC_1099MISC_2021_Backer_FrVwing : IPrint
    {
        /// <summary>
        /// Name of the manifest resource holding the template PDF, read by
        /// GetManifestResourceStream in both output methods.
        /// </summary>
        public const string RESOURCE_NAME = "4e80a897-c65e-4b73-8845-055bf1ef50c0";
        /// <summary>
        /// One form per page, so "#" field names only ever receive suffix 1 and every record gets
        /// its own page.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Only objects whose runtime type is assignable to I_1099_MISC survive the filter, in
        /// their original order.
        /// </summary>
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

            // Input with no 1099-MISC objects raises an exception before anything is generated.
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

            // The last argument is true only for the FormatForPrinting print type; IsDraft is
            // passed unchanged.
            var generate = new Generate( templateStream , parameters.IsDraft, (parameters.PrintType == PrintParameters.PrintTypeEnum.FormatForPrinting));
            foreach (var f in formsToFill)
            {
                generate.ApplyDataToPage(f);
            }

            // save to temp file
            var tmp  = Path.GetTempFileName();
            generate.Save(tmp);

            var fileBytes = File.ReadAllBytes(tmp);
            var stream = new MemoryStream(fileBytes);
            // The stream is positioned at its start so the caller reads from the first byte.
            stream.Position = 0;
            // The temporary file is removed only after its bytes are copied, so the returned
            // stream does not depend on it.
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

            // Print writes files rather than a stream; Render prints these paths using both
            // pre-printed offsets.
            List<string> sFiles = generate.SaveToFiles();

            // now send to printer
            var oRender = new Render( sFiles, parameters.PrePrintedOffset , parameters.PrePrintedSizeOffset );

            oRender.PrintPdf();
        }

        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, Boolean sameRecipientPerPage)
		{
			List<List<FieldData>> formsData = new List<List<FieldData>>();
			// True only for SampleForm; each record is then duplicated across the
			// numberOfFormsPerPage slots of its own page.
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

					// With one form per page this closes a page after every record, resetting
					// count to 0 before the increment returns it to 1.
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
					// A last page is added here only if it still holds fields; at one form per
					// page the loop has already closed it.
					formsData.Add(thisPage);
				}
				

			}
			return formsData;


		}
       
    }
}
