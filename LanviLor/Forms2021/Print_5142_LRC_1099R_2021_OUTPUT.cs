/*
 * Fills the embedded 2021 1099-R template named by RESOURCE_NAME with two forms to a page,
 * producing either an in-memory PDF or rendered output. The 1099-R items are filtered from the
 * mixed input, and each becomes a field list via ToFieldData. FillFormsData groups those lists
 * into pages by slot. Every page is applied to a Generate built on the template stream. PrintToPDF
 * then copies a saved temp file into a MemoryStream, while Print saves to files and passes them to
 * Render with the pre-printed offsets.
 */
namespace LanviLor.Forms2021
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.IO;
	
	using System.Reflection;
	using FireFormInterfaces;

	[FormType("1099-R")]
	[FormYear(2021)]
	[Print("5142_LRC-1099R-2021-OUTPUT.pdf")]
	public class Print_5142_LRC_1099R_2021_OUTPUT : IPrint
	{
		public const string RESOURCE_NAME = "bd551b05-a3ee-4909-8019-4365a61923ac";
		/// <summary>
		/// This sets the slots per page for sequential packing and the copies per page for the
		/// per-recipient layout.
		/// </summary>
		public const int FORMS_PER_PAGE = 2;

		/// <summary>
		/// Keeps the objects whose runtime type implements I_1099_R, in their original order, and
		/// discards all others; a null element throws at GetType.
		/// </summary>
		public List<FireFormInterfaces.Forms2021.I_1099_R> ExtractOperableItems(List<object> objects)
	    {
	        Type t = typeof(FireFormInterfaces.Forms2021.I_1099_R);
	        return objects.Where(q => t.IsAssignableFrom(q.GetType())).Select(q => (FireFormInterfaces.Forms2021.I_1099_R)q).ToList();
	    }

	    public Stream PrintToPDF(List<object> forms,PrintParameters parameters)
		{
			var items = ExtractOperableItems(forms);
	        // When the filtered list is empty, an exception is thrown and no template or temp file
	        // is touched.
	        if (items.Count == 0)
	        {
	            throw new Exception("No printable forms found"); 
	        }
	        
	        var formsData = new List<List<FieldData>>();
	        foreach(var item in items)
	        {
	            // Casting to the concrete _1099_R class gives access to ToFieldData, which yields
	            // one recipient's fields.
	            var form = item as FireFormData.Forms2021._1099_R;
	            formsData.Add(form.ToFieldData());
	        }
	        
	        // FillPerRecipientPerPage gives each recipient a page holding two copies of its form;
	        // other kinds pack two recipients per page in input order.
	        var pagesData = FillFormsData(formsData,FORMS_PER_PAGE,parameters.FormKind == PrintParameters.FormKindEnum.FillPerRecipientPerPage);
			var assembly = Assembly.GetExecutingAssembly();
			Stream res = assembly.GetManifestResourceStream(RESOURCE_NAME);
	        
	        Generate generate = new Generate(res,parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Physical);
	        foreach(var pageData in pagesData)
	        {
	            generate.ApplyDataToPage(pageData);
	        }
	        // The PDF is saved to a temp file, loaded into memory and the file deleted, so the
	        // returned stream stands alone.
	        string outPath = System.IO.Path.GetTempFileName();	        
	        generate.Save(outPath);
	        
	        MemoryStream stream = new MemoryStream(System.IO.File.ReadAllBytes(outPath));
	        stream.Position = 0;
	        
	        File.Delete(outPath);
	        return stream;
		}

	    public void Print(List<object> forms,PrintParameters parameters)
		{
			var items = ExtractOperableItems(forms);
	        if (items.Count == 0)
	        {
	            throw new Exception("No printable forms found"); 
	        }
	        
	        var formsData = new List<List<FieldData>>();
	        foreach(var item in items)
	        {
	            var form = item as FireFormData.Forms2021._1099_R;
	            formsData.Add(form.ToFieldData());
	        }

	        var pagesData = FillFormsData(formsData,FORMS_PER_PAGE,parameters.FormKind == PrintParameters.FormKindEnum.FillPerRecipientPerPage);
			var assembly = Assembly.GetExecutingAssembly();
			Stream res = assembly.GetManifestResourceStream(RESOURCE_NAME);
	        
	        Generate generate = new Generate(res,parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Physical);
	        foreach(var pageData in pagesData)
	        {
	            generate.ApplyDataToPage(pageData);
	        }
	        
	        // SaveToFiles output goes to Render together with the position and size offsets for
	        // pre-printed stock, and PrintPdf does the output.
	        var tempFiles = generate.SaveToFiles();
	        Render pdfRenderer = new Render(tempFiles,parameters.PrePrintedOffset,parameters.PrePrintedSizeOffset);
	        pdfRenderer.PrintPdf();
		}
		
		/// <summary>
		/// Maps recipient field lists to page field lists. Cloning before renaming protects the
		/// lists from ToFieldData. A "#" in a name makes it slot-specific: "Payer#" becomes
		/// "Payer#1" in the first slot and "Payer#2" in the second.
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
		{
			List<List<FieldData>> retForms = new List<List<FieldData>>();
			if (sameRecipientPerPage)
			{
				foreach (var recipientForm in data)
				{
					//PER RECIPIENT
					List<FieldData> thisPageFields = new List<FieldData>();
					// Adds the same recipient twice on its page, with "#" fields numbered 1 and 2;
					// fields without "#" appear twice under one name.
					for (int i = 1; i <= numberOfFormsPerPage; i++)
					{
						foreach (var recipientField in recipientForm)
						{
							FieldData newData = recipientField.Clone();
							if (newData.Name.Contains("#"))
							{
								newData.Name = newData.Name + i.ToString();
							}
							thisPageFields.Add( newData);
						}
					}
					//when finished with the recipient form, add it
					retForms.Add(thisPageFields);
				}
			}
			else
			{
				// slot numbers the forms on the current page from 1. With 3 forms at 2 per page, the
				// pages hold 2 and 1 forms.
				int slot = 1;
				List<FieldData> thisPageFields = new List<FieldData>();
				foreach(var recipientForm in data)
				{
					foreach (var recipientField in recipientForm)
					{
						FieldData newData = recipientField.Clone();
						if (newData.Name.Contains("#"))
						{
							newData.Name = newData.Name + slot.ToString();
						}
						thisPageFields.Add( newData);
					}
					
					// Closes the page when slot reaches two, so four forms make pages at the
					// second and fourth forms.
					if (slot >= numberOfFormsPerPage)
	                {
	                    retForms.Add(thisPageFields);
	                    // Set to 0 because the slot++ below brings it back to 1.
	                    slot = 0;
	                    thisPageFields = new List<FieldData>();
	                }
					slot++;
				}
				// With four forms the last page was already closed and this list is empty, so no
				// blank page is appended; an odd count leaves one form to add here.
				if (thisPageFields.Count > 0)
				{
					retForms.Add(thisPageFields);
				}
			
			}
			
			return retForms;
		}
	}
}
