/*
 * Produces W-2 output on the template embedded as RESOURCE_NAME, either returned as a PDF stream
 * or printed. Both public methods run the same steps: filter the input to IW_2 objects, turn each
 * W_2 into a field list, group the lists into pages with FillFormsData, then apply each page to
 * one Generate in order. PrintToPDF saves to a temporary file and reads it back into memory, while
 * Print saves to files handed to Render.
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
	/// Form Definition: 5203-LW2C_W2-2021-Backer
	/// </summary>
	[FormType("W-2")]
	[FormYear(2021)]
	[PrintAttribute("5203_LW2C-W2-2021-Backer.pdf")]
	public class Print_5203_LW2C_W2_2021_Backer : IPrint
	{

		#region Definitions
		/// <summary>
		/// Resource Name Constant
		/// </summary>
		public const string RESOURCE_NAME = "40ecb66e-1d73-4884-af1f-0c0e954d56fe";
		/// <summary>
		/// With 0 slots, separate-recipient grouping gives each form its own page with '#' names
		/// suffixed 1, and same-recipient grouping gives an empty field list for each form.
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
			// Filters by runtime type, so any object implementing IW_2 passes, and keeps the input
			// order.
			return objects.Where(q => iType.IsAssignableFrom(q.GetType())).Select(q => (IW_2)q).ToList();
		}

		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			List<IW_2> operableItems = ExtractOperableItems(forms);

			// Throws when nothing in forms implements IW_2.
			if (operableItems.Count == 0)
				throw new System.Exception("No printable forms found");

			List<List<FieldData>> data = new List<List<FieldData>>();

			foreach (IW_2 form in operableItems)
			{
				W_2 item = form as W_2;

				data.Add(item.ToFieldData());
			}

			// FORMS_PER_PAGE sets slots per page, and FormKind selects same-recipient or
			// sequential grouping.
			List<List<FieldData>> pagesData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage);

			Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();

			// Resource lookup is by RESOURCE_NAME in the executing assembly, which is the one
			// holding this class.
			Stream formStream = asm.GetManifestResourceStream(RESOURCE_NAME);

			Generate generator = new Generate(formStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Overlay);

			foreach (List<FieldData> page in pagesData)
			{
				// Pages are applied in pagesData order, which follows the order of the input
				// forms.
				generator.ApplyDataToPage(page);
			}

			string tempFile = Path.GetTempFileName();
			
			// Bytes are copied into a MemoryStream before the temporary file is deleted, so the
			// returned stream does not depend on that file.
			generator.Save(tempFile);
			
			MemoryStream retVal = new MemoryStream(File.ReadAllBytes(tempFile));

			retVal.Position = 0;

			File.Delete(tempFile);

			return retVal;
		}

		/// <summary>
		/// Builds the pages exactly as PrintToPDF does, then prints them instead of returning a
		/// stream.
		/// </summary>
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

			List<string> tempPrintFile = generator.SaveToFiles();

			// PrePrintedOffset and PrePrintedSizeOffset go to Render along with the saved file
			// paths.
			Render pdfPrinter = new Render(tempPrintFile, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

			pdfPrinter.PrintPdf();
		}

		/// <summary>
		/// Turns per-form field lists into per-page lists. Fields whose names contain '#' get the
		/// slot number appended, e.g. 'A#' in slot 3 becomes 'A#3'; other names stay as they are.
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data            ,
		                                            int numberOfFormsPerPage              ,
		                                            bool sameRecipientPerPage)
		{
			List<List<FieldData>> retVal = new List<List<FieldData>>();

			if (sameRecipientPerPage)
			{
				// Same-recipient mode: one page per form, its fields repeated for slots 1 through
				// numberOfFormsPerPage.
				foreach ( List<FieldData> dataInner in data )
				{
					List<FieldData> pageData = new List<FieldData>();

					for ( int i = 1 ; i <= numberOfFormsPerPage ; i++ )
					{
						foreach ( FieldData field in dataInner )
						{
							// The rename below is applied to the object Clone returns, not to the
							// field in dataInner.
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

					// The page closes once n reaches the slot count; with 3 slots, forms 1 to 3
					// fill one page and form 4 begins the next.
					if (n >= numberOfFormsPerPage)
					{
						retVal.Add(pageData);

						// Zero here plus the increment below starts the next page at slot 1.
						n    = 0;
						pageData = new List<FieldData>();
					}
					n += 1;
				}

				// Keeps a trailing page that holds fewer forms than the slot count.
				if (pageData.Count > 0)
				{
					retVal.Add(pageData);
				}
			}
			return retVal;
		}
	}
}
