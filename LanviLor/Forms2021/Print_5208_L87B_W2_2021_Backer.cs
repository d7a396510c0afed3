/*
 * Turns W-2 objects into filled pages of the template stored as RESOURCE_NAME, either returned as
 * an in-memory PDF or printed. PrintToPDF and Print build pages the same way: filter to IW_2, read
 * each W_2's field list, group the lists with FillFormsData, and apply each page to one Generate
 * in order. They differ only after the pages are applied, in how the generator's output is saved
 * and used.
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
	/// Form Definition: 5208-L87B-W2-2021-Backer
	/// </summary>
	[FormType("W-2")]
	[FormYear(2021)]
	[PrintAttribute("5208_L87B-W2-2021_Backer.pdf")]
	public class Print_5208_L87B_W2_2021_Backer : IPrint
	{

		#region Definitions
		/// <summary>
		/// Resource Name Constant
		/// </summary>
		public const string RESOURCE_NAME = "ac0fb727-6d74-4640-8ef4-1510a4804e1b";
		/// <summary>
		/// Zero slots: separate-recipient grouping gives each form its own page with '#' names
		/// ending in 1, and same-recipient grouping yields an empty field list per form.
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
			// Uses runtime type checks, so subclasses and other IW_2 implementations pass; order
			// is kept.
			return objects.Where(q => iType.IsAssignableFrom(q.GetType())).Select(q => (IW_2)q).ToList();
		}

		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			List<IW_2> operableItems = ExtractOperableItems(forms);

			// Throws when forms holds no IW_2 object, so no empty PDF is made.
			if (operableItems.Count == 0)
				throw new System.Exception("No printable forms found");

			List<List<FieldData>> data = new List<List<FieldData>>();

			foreach (IW_2 form in operableItems)
			{
				W_2 item = form as W_2;

				data.Add(item.ToFieldData());
			}

			// FillFormsData receives FORMS_PER_PAGE and whether FormKind is SameRecipientPerPage.
			List<List<FieldData>> pagesData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage);

			Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();

			Stream formStream = asm.GetManifestResourceStream(RESOURCE_NAME);

			// The overlay flag is true only for PrintTypeEnum.Overlay; IsDraft is passed through.
			Generate generator = new Generate(formStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Overlay);

			foreach (List<FieldData> page in pagesData)
			{
				generator.ApplyDataToPage(page);
			}

			string tempFile = Path.GetTempFileName();
			
			generator.Save(tempFile);
			
			// The file's bytes are copied into memory first, so deleting the temporary file below
			// leaves the returned stream intact.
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

			// SaveToFiles output is passed to Render with PrePrintedOffset and
			// PrePrintedSizeOffset, and PrintPdf then prints it.
			List<string> tempPrintFile = generator.SaveToFiles();

			Render pdfPrinter = new Render(tempPrintFile, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

			pdfPrinter.PrintPdf();
		}

		/// <summary>
		/// Returns page field lists built from per-form lists. A '#' in a field name marks it for
		/// slot numbering, e.g. 'A#' in slot 2 becomes 'A#2'.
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

					// Fills every slot on the page with the same form's fields, renamed per slot.
					for ( int i = 1 ; i <= numberOfFormsPerPage ; i++ )
					{
						foreach ( FieldData field in dataInner )
						{
							// Renaming is applied to the object Clone returns, not to the field in
							// dataInner.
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
				
				// Sequential mode: forms fill slots 1, 2, and so on, and a page closes when n
				// reaches numberOfFormsPerPage.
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

						// Zero plus the increment below gives slot 1 on the next page.
						n    = 0;
						pageData = new List<FieldData>();
					}
					n += 1;
				}

				// A page still open after the loop is added as the final page.
				if (pageData.Count > 0)
				{
					retVal.Add(pageData);
				}
			}
			return retVal;
		}
	}
}
