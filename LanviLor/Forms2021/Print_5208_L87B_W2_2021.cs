/*
 * Fills the template embedded as RESOURCE_NAME with W-2 data, then returns it as a PDF stream or
 * prints it. Both public methods filter input to IW_2 objects, map each W_2 through ToFieldData,
 * and group the resulting lists into pages with FillFormsData. A single Generate receives each
 * page in turn; PrintToPDF saves through a temporary file into memory, while Print saves to files
 * for Render.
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
	/// Form Definition: 5208-L87B-W2-2021
	/// </summary>
	[FormType("W-2")]
	[FormYear(2021)]
	[PrintAttribute("5208_L87B-W2-2021.pdf")]
	public class Print_5208_L87B_W2_2021 : IPrint
	{

		#region Definitions
		/// <summary>
		/// Resource Name Constant
		/// </summary>
		public const string RESOURCE_NAME = "a55a5b4b-ff74-48eb-af46-25b6ceb55124";
		/// <summary>
		/// At 0 slots, separate-recipient mode still puts one form per page with '#' names suffixed
		/// 1, and same-recipient mode gives each form an empty field list.
		/// </summary>
		public const int FORMS_PER_PAGE = 0;
		#endregion Definitions

/// <summary>
		/// Extract printable forms.
		/// </summary>
		/// <param name="objects">List of forms</param>
		/// <returns>List of Printable Forms</returns>
		public List<IW_2> ExtractOperableItems(List<object> objects)
		{
			Type iType = typeof(IW_2);
			// Objects of any type implementing IW_2 are kept in input order; the rest are ignored.
			return objects.Where(q => iType.IsAssignableFrom(q.GetType())).Select(q => (IW_2)q).ToList();
		}

		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			List<IW_2> operableItems = ExtractOperableItems(forms);

			// No matching forms means no output; the exception is thrown before the template is
			// read.
			if (operableItems.Count == 0)
				throw new System.Exception("No printable forms found");

			List<List<FieldData>> data = new List<List<FieldData>>();

			foreach (IW_2 form in operableItems)
			{
				W_2 item = form as W_2;

				// One field list per form is collected, in the same order as operableItems.
				data.Add(item.ToFieldData());
			}

			List<List<FieldData>> pagesData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage);

			Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();

			// The template comes from this assembly's manifest resources under RESOURCE_NAME.
			Stream formStream = asm.GetManifestResourceStream(RESOURCE_NAME);

			Generate generator = new Generate(formStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Overlay);

			foreach (List<FieldData> page in pagesData)
			{
				// ApplyDataToPage is called once per page, in pagesData order.
				generator.ApplyDataToPage(page);
			}

			string tempFile = Path.GetTempFileName();
			
			generator.Save(tempFile);
			
			// Reading the saved temporary file into memory lets it be deleted before the stream is
			// returned.
			MemoryStream retVal = new MemoryStream(File.ReadAllBytes(tempFile));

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

			// The file list from SaveToFiles feeds Render along with the pre-printed offset
			// settings.
			List<string> tempPrintFile = generator.SaveToFiles();

			Render pdfPrinter = new Render(tempPrintFile, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

			pdfPrinter.PrintPdf();
		}

		/// <summary>
		/// Maps per-form field lists to per-page lists. Names containing '#' receive the slot
		/// number, e.g. 'A#' in slot 2 becomes 'A#2'; other names are left unchanged.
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

					// For each form, its fields are repeated once per slot, so the page holds
					// numberOfFormsPerPage copies.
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
				// n is the slot number of the next form on the current page, counting from 1.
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

					// With 0 slots, this check passes after every form, so each form closes its
					// own page at slot 1.
					if (n >= numberOfFormsPerPage)
					{
						retVal.Add(pageData);

						// Reset to 0 so the n += 1 below starts the next page at slot 1.
						n    = 0;
						pageData = new List<FieldData>();
					}
					n += 1;
				}

				// Keeps a page that was still open when the forms ran out.
				if (pageData.Count > 0)
				{
					retVal.Add(pageData);
				}
			}
			return retVal;
		}
	}
}
