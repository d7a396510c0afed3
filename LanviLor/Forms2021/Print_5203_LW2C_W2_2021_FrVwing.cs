/*
 * Fills the embedded template named by RESOURCE_NAME with W-2 field data and either returns it as
 * a PDF stream or prints it. PrintToPDF and Print share the same steps: ExtractOperableItems
 * selects IW_2 objects, ToFieldData turns each W_2 into a field list, and FillFormsData groups the
 * lists into pages. One Generate receives every page in order before it is saved, so all pages end
 * up in a single output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using FireFormData;
using FireFormData.Forms2021;
using FireFormInterfaces;
using FireFormInterfaces.Forms2021;

namespace LanviLor.Forms2021
{
	/// <summary>
	/// Form Definition: 5203-LW2C_W2-2021_FrVwing
	/// </summary>
	[FormType("W-2")]
	[FormYear(2021)]
	[PrintAttribute("5203_LW2C_W2-2021_FrVwing.pdf")]
	public class Print_5203_LW2C_W2_2021_FrVwing : IPrint
	{

		#region Definitions
		/// <summary>
		/// Resource Name Constant
		/// </summary>
		public const string RESOURCE_NAME = "6c6c9cf4-159d-4431-9266-bbd80066908d";
		/// <summary>
		/// With 1 slot, both grouping modes give one page per form, and every '#' field name is
		/// suffixed 1; the same-recipient repeat loop runs exactly once.
		/// </summary>
		public const int FORMS_PER_PAGE = 1;
		#endregion Definitions

/// <summary>
		/// Extract printable forms.
		/// </summary>
		/// <param name="objects">List of forms</param>
		/// <returns>List of Printable Forms</returns>
		public List<IW_2> ExtractOperableItems(List<object> objects)
		{
			Type iType = typeof(IW_2);
			// Objects are kept when their runtime type implements IW_2; the order of forms is
			// preserved into the output pages.
			return objects.Where(q => iType.IsAssignableFrom(q.GetType())).Select(q => (IW_2)q).ToList();
		}

		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			List<IW_2> operableItems = ExtractOperableItems(forms);

			// An empty result, including an empty input list, raises an exception before any
			// template work.
			if (operableItems.Count == 0)
				throw new System.Exception("No printable forms found");

			List<List<FieldData>> data = new List<List<FieldData>>();

			foreach (IW_2 form in operableItems)
			{
				// ToFieldData is read from each form as a W_2, giving one field list per form.
				W_2 item = form as W_2;

				data.Add(item.ToFieldData());
			}

			// The FormKind comparison decides which branch of FillFormsData builds the pages.
			List<List<FieldData>> pagesData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage);

			Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();

			Stream formStream = asm.GetManifestResourceStream(RESOURCE_NAME);

			// IsDraft and Overlay settings are given once here and cover every page.
			Generate generator = new Generate(formStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Overlay);

			foreach (List<FieldData> page in pagesData)
			{
				generator.ApplyDataToPage(page);
			}

			string tempFile = Path.GetTempFileName();
			
			// Save writes to a temporary file first; its bytes are read into memory and the file
			// is removed afterward.
			generator.Save(tempFile);
			
			MemoryStream retVal = new MemoryStream(File.ReadAllBytes(tempFile));

			// Position is set to the start so the caller reads the whole PDF.
			retVal.Position = 0;

			File.Delete(tempFile);

			return retVal;
		}

		public void Print(List<object> forms, PrintParameters parameters)
		{
			List<IW_2> operableItems = ExtractOperableItems(forms);

			if (operableItems.Count == 0)
				throw new System.Exception("No printable forms found");

			List<List<FieldData>> data = new List<List<FieldData>>();

			foreach (IW_2 form in operableItems)
			{
				W_2 item = form as W_2;

				data.Add(item.ToFieldData());
			}

			List<List<FieldData>> pagesData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage);

			Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();

			Stream formStream = asm.GetManifestResourceStream(RESOURCE_NAME);

			Generate generator = new Generate(formStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Overlay);

			foreach (List<FieldData> page in pagesData)
			{
				generator.ApplyDataToPage(page);
			}

			// Files from SaveToFiles are handed to Render with the pre-printed offsets before
			// PrintPdf runs.
			List<string> tempPrintFile = generator.SaveToFiles();

			Render pdfPrinter = new Render(tempPrintFile, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

			pdfPrinter.PrintPdf();
		}

		/// <summary>
		/// Builds one field list per page. A field whose name contains '#' gets its slot number
		/// appended, e.g. with 1 slot 'A#' becomes 'A#1', so several forms can be told apart on one
		/// page.
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data            ,
		                                            int numberOfFormsPerPage              ,
		                                            bool sameRecipientPerPage)
		{
			List<List<FieldData>> retVal = new List<List<FieldData>>();

			if (sameRecipientPerPage)
			{
				foreach ( List<FieldData> dataInner in data )
				{
					List<FieldData> pageData = new List<FieldData>();

					// Repeats the form's fields for each slot; with 1 slot they appear once,
					// suffixed 1.
					for ( int i = 1 ; i <= numberOfFormsPerPage ; i++ )
					{
						foreach ( FieldData field in dataInner )
						{
							FieldData fieldData = field.Clone();

							if ( fieldData.Name.Contains("#") )
								fieldData.Name = fieldData.Name + i;

							pageData.Add(fieldData);
						}
					}

					retVal.Add(pageData);
				}
			}
			else
			{
				// Trace with 1 slot: each form is given n = 1, the page closes at once, and n
				// returns to 1 for the next form.
				int n = 1;
				List<FieldData> pageData = new List<FieldData>();
				
				foreach (List<FieldData> dataInner in data)
				{
					foreach (FieldData field in dataInner)
					{
						FieldData fieldData = field.Clone();

						if (fieldData.Name.Contains("#"))
							fieldData.Name = fieldData.Name + n;

						pageData.Add(fieldData);
					}

					if (n >= numberOfFormsPerPage)
					{
						retVal.Add(pageData);

						// Reset to 0 because the n += 1 that follows makes the next page start at
						// slot 1.
						n    = 0;
						pageData = new List<FieldData>();
					}
					n += 1;
				}

				// Adds any partly filled page left after the loop; with 1 slot none remains.
				if (pageData.Count > 0)
				{
					retVal.Add(pageData);
				}
			}
			return retVal;
		}
	}
}
