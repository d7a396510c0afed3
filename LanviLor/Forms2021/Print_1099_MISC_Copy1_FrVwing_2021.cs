/*
 * Turns 1099-MISC records into filled copies of a PDF template embedded in the assembly.
 * PrintToPDF and Print share one path: ExtractOperableItems keeps the I_1099_MISC objects, and
 * each record becomes a FieldData list. FillFormsData then groups those lists into per-page field
 * sets, and a Generate built on the template receives each set through ApplyDataToPage. PrintToPDF
 * returns the result as an in-memory stream, while Print saves files and sends them through Render
 * to a printer.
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
	[Print("1099-MISC-Copy1-FrVwing_2021.pdf")]
    public class Print_1099_MISC_Copy1_FrVwing_2021 : IPrint
    {
        /// <summary>
        /// Manifest resource name of the template PDF that both output methods load from this
        /// assembly.
        /// </summary>
        public const string RESOURCE_NAME = "00155874-19c0-43df-a1f7-2465bdf7c482";
        /// <summary>
        /// Passed to FillFormsData as numberOfFormsPerPage; at 1 every page holds one record and
        /// every renamed field ends in "1".
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Keeps, in input order, only the objects whose runtime type is assignable to I_1099_MISC,
        /// and casts them; anything else is dropped without error.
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

            // A list with no 1099-MISC objects ends here with an exception, before the template is
            // loaded or any file is written.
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

            // IsDraft is passed as is; the third argument is true only for the FormatForPrinting
            // print type.
            var generate = new Generate( templateStream , parameters.IsDraft, (parameters.PrintType == PrintParameters.PrintTypeEnum.FormatForPrinting));
            foreach (var f in formsToFill)
            {
                generate.ApplyDataToPage(f);
            }

            // save to temp file
            var tmp  = Path.GetTempFileName();
            generate.Save(tmp);

            var fileBytes = File.ReadAllBytes(tmp);
            // Copying the bytes into memory lets the temporary file be deleted before returning;
            // the caller gets an open MemoryStream to read and dispose.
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

            // Instead of a stream, Print gets file paths from SaveToFiles and hands them to Render
            // with both pre-printed offsets unchanged.
            List<string> sFiles = generate.SaveToFiles();

            // now send to printer
            var oRender = new Render( sFiles, parameters.PrePrintedOffset , parameters.PrePrintedSizeOffset );

            oRender.PrintPdf();
        }

        /// <summary>
        /// Builds one FieldData list per page. Sample forms (sameRecipientPerPage) repeat each
        /// record's fields numberOfFormsPerPage times on its own page; otherwise records are packed
        /// numberOfFormsPerPage to a page. Names containing "#" get the slot number appended on the
        /// cloned field.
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

					// Trace with one form per page: the first record gets suffix 1, count 1 >= 1
					// closes the page, count drops to 0, and the increment below returns it to 1
					// for the next record.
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
					formsData.Add(thisPage);
				}
				

			}
			return formsData;


		}
       
    }
}
