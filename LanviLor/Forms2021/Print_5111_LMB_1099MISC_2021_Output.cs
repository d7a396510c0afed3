/*
 * Produces 1099-MISC output from an embedded PDF template that holds two forms per page. Both
 * entry points filter the input to I_1099_MISC records and convert each to a FieldData list.
 * FillFormsData then lays the records out two to a page by suffixing "#" field names with a slot
 * number, and Generate applies each page from the template. PrintToPDF returns the result as a
 * MemoryStream, while Print passes saved files to Render for printing.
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
    [FormType("1099-MISC"), FormYear(2021)]
	[Print("5111_LMB-1099MISC-2021_Output.pdf")]
    public class Print_5111_LMB_1099MISC_2021_Output : IPrint
    {
        public const string RESOURCE_NAME = "834e731d-f64c-4b89-a998-1a1c983a9afb";
        /// <summary>
        /// Two slots per page; FillFormsData suffixes "#" field names with 1 or 2 to put a record
        /// in the first or second slot.
        /// </summary>
        public const int FORMS_PER_PAGE = 2;

        /// <summary>
        /// Casts and returns, in input order, the objects whose runtime type is assignable to
        /// I_1099_MISC; others are ignored.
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

            // Stops with an exception when no 1099-MISC objects are present, before any template
            // or file work.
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

            // IsDraft is passed through; the third argument is true only when PrintType is
            // FormatForPrinting.
            var generate = new Generate( templateStream , parameters.IsDraft, (parameters.PrintType == PrintParameters.PrintTypeEnum.FormatForPrinting));
            foreach (var f in formsToFill)
            {
                generate.ApplyDataToPage(f);
            }

            // save to temp file
            var tmp  = Path.GetTempFileName();
            generate.Save(tmp);

            var fileBytes = File.ReadAllBytes(tmp);
            // The temporary file's bytes are copied into memory so the file can be deleted before
            // the stream is returned.
            var stream = new MemoryStream(fileBytes);
            stream.Position = 0;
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

            // SaveToFiles supplies the paths that Render prints, with the pre-printed offsets
            // passed as given.
            List<string> sFiles = generate.SaveToFiles();

            // now send to printer
            var oRender = new Render( sFiles, parameters.PrePrintedOffset , parameters.PrePrintedSizeOffset );

            oRender.PrintPdf();
        }

        /// <summary>
        /// Returns one FieldData list per page. For sample forms (sameRecipientPerPage) each record
        /// fills both slots of its own page, with fields suffixed 1 and then 2. Otherwise
        /// consecutive records share pages two at a time.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, Boolean sameRecipientPerPage)
		{
			List<List<FieldData>> formsData = new List<List<FieldData>>();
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
							// Only names containing "#" are slot-specific; other fields are copied
							// into every slot unchanged.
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

					// Trace with records A, B and C: A takes slot 1 and count becomes 2; B takes
					// slot 2, the page closes and count resets to 1; C takes slot 1 and count
					// becomes 2.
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
					// With an odd record count, such as C above, the half-filled last page is
					// added here, and its second slot has no fields.
					formsData.Add(thisPage);
				}
				

			}
			return formsData;


		}
       
    }
}
