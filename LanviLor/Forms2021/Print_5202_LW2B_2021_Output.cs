using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FireFormData;
using FireFormData.Forms2021;
using FireFormInterfaces;
using FireFormInterfaces.Forms2021;

namespace LanviLor.Forms2021
{
	/// <summary>
	/// Fills the W-2 template embedded under RESOURCE_NAME with two copies per sheet, either to a
	/// PDF stream or to a printer.
	/// </summary>
	[FormType("W-2")]
    [FormYear(2021)]
    [Print("5202_LW2B-2021_Output.pdf")]
    public class Print_5202_LW2B_2021_Output : IPrint
    {
		public const string RESOURCE_NAME = "31677a4a-a64b-4a79-9f3b-8cc7e572dc49";
		/// <summary>
		/// FillFormsData numbers the copies on a sheet 1 and 2 and appends that number to each
		/// field name containing "#".
		/// </summary>
		public const int FORMS_PER_PAGE = 2;

		public List<IW_2> ExtractOperableItems(List<object> objects)
		{
			var interfaceType = typeof(IW_2);
			var extractedItems = objects.Where(q => interfaceType.IsAssignableFrom(q.GetType())).ToList();
			return extractedItems.Select(q => (IW_2)q).ToList();
		}


		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			List<IW_2> extractedForms = ExtractOperableItems(forms);
			// Input with no IW_2 items fails here instead of producing an empty document.
			if (extractedForms.Count == 0)
			{
				// no forms
				throw new System.Exception("No printable forms found");
			}
			//Fill data from interface into FieldData classes
			List<List<FieldData>> formFields = new List<List<FieldData>>();
			foreach (IW_2 formData in extractedForms)
			{
				var data = formData as W_2;

				formFields.Add(data.ToFieldData());
			}
			
			//setup pages and instances
			var allPages = FillFormsData(formFields, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.W2_SameInformationForAllRecipientsPerPage);

			Assembly a = Assembly.GetExecutingAssembly();

			var resourceStream = a.GetManifestResourceStream(RESOURCE_NAME);

			var generate = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.PrintFullForm);

			//Apply fields
			foreach (List<FieldData> pageFields in allPages)
			{
				generate.ApplyDataToPage(pageFields);
			}

			// Create local file and fill it in with a memory stream.
			var filepath = Path.GetTempFileName();
			generate.Save(filepath);
			// The bytes are read into memory before the temp file is deleted, so the returned
			// stream outlives the file. Rewinding lets callers read from the start.
			var stream = new MemoryStream(File.ReadAllBytes(filepath));
			stream.Position = 0;
			File.Delete(filepath);

			
			return stream;
		}
		public void Print(List<object> forms, PrintParameters parameters)
		{
			List<IW_2> extractedForms = ExtractOperableItems(forms);
			if (extractedForms.Count == 0)
			{
				// no forms
				throw new System.Exception("No printable forms found");
			}
			//Fill data from interface into FieldData classes
			List<List<FieldData>> formFields = new List<List<FieldData>>();
			foreach (IW_2 formData in extractedForms)
			{
				var data = formData as W_2;

				formFields.Add(data.ToFieldData());
			}
			

			//setup pages and instances
			var allPages = FillFormsData(formFields, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.W2_SameInformationForAllRecipientsPerPage);

			Assembly a = Assembly.GetExecutingAssembly();

			var resourceStream = a.GetManifestResourceStream(RESOURCE_NAME);

			var generate = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.PrintFullForm);

			//Apply fields
			foreach (List<FieldData> pageFields in allPages)
			{
				generate.ApplyDataToPage(pageFields);
			}

			var filepaths = generate.SaveToFiles();
			var render = new Render( filepaths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset );
			render.PrintPdf();
		}

		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
		{
			List<List<FieldData>> output = new List<List<FieldData>>();
			if (sameRecipientPerPage)
			{
				// each page has form printed multiple times
				// for this, # must be replaced with instance number
				foreach (List<FieldData> form in data)
				{
					List<FieldData> pg = new List<FieldData>();
					// Every form gets its own sheet holding two copies of it, so three employees
					// give three sheets.
					for (int i = 1; i <= numberOfFormsPerPage; i++)
					{
                        foreach (FieldData field in form)
                        {
							//need to deep clone each one, because you are doing modifications and you have to protect original
							FieldData clonedField = field.Clone();

                            // Only names containing "#" get the copy number, so "X#" becomes "X#1"
                            // and "X#2". Other fields repeat under the same name.
                            if (clonedField.Name.Contains("#"))
							{
								clonedField.Name = $"{clonedField.Name}{i}";
							}
							pg.Add(clonedField);
                        }
					}
					output.Add(pg);
				}
				
			}
			else
			{
				// fill pages with different recipients
				int instanceCount = 1;
				List<FieldData> pg = new List<FieldData>();
				foreach (var form in data)
				{ 
					foreach (FieldData field in form)
					{
						//need to deep clone each one, because you are doing modifications and you have to protect original
						FieldData clonedField = field.Clone();

						if (clonedField.Name.Contains("#"))
						{
							clonedField.Name = $"{clonedField.Name}{instanceCount}";
						}
						pg.Add(clonedField);
					}
					// With two per sheet and five forms, sheets close after the second and fourth
					// forms. The fifth is added after the loop, giving three sheets.
					if (instanceCount == numberOfFormsPerPage)
					{
						//end of page was reached, need a new one
						output.Add(pg);
						// Set to 0, not 1, because the increment below runs straight after, so the
						// next sheet starts at instance 1.
						instanceCount = 0;
						pg = new List<FieldData>();
					}
					instanceCount++;
				}

				//if the last page has any forms on it, they need to be added too.
				if (pg.Count > 0)
				{
					output.Add(pg);
				}
			}
			
			return output;
		}
	
	}
}
