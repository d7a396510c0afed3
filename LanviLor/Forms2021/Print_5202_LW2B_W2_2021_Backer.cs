/*
 * Fills the embedded PDF template named by RESOURCE_NAME with W-2 data, then either returns the
 * result as an in-memory PDF or sends it to print. PrintToPDF and Print share one path:
 * ExtractOperableItems filters the input, each W_2 becomes a field list, FillFormsData groups
 * those lists into pages, and one Generate built over the template applies each page in order
 * before saving.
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
	/// Form Definition: 5202-LW2B-W2-2021-Backer
	/// </summary>
	[FormType("W-2")]
	[FormYear(2021)]
	[PrintAttribute("5202_LW2B-W2-2021-Backer.pdf")]
	public class Print_5202_LW2B_W2_2021_Backer : IPrint
	{

		#region Definitions
		/// <summary>
		/// Resource Name Constant
		/// </summary>
		public const string RESOURCE_NAME = "01b33524-2aa1-40b7-af97-b8c8cad37161";
		/// <summary>
		/// Slot count per page used by FillFormsData. At 0, separate-recipient mode puts each form
		/// on its own page with '#' fields suffixed 1, and same-recipient mode adds one empty field
		/// list per form because its repeat loop never runs.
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
			// Keeps, in input order, every object whose runtime type is or implements IW_2 and
			// casts it; other objects are dropped without error.
			return objects.Where(q => iType.IsAssignableFrom(q.GetType())).Select(q => (IW_2)q).ToList();
		}

		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			List<IW_2> operableItems = ExtractOperableItems(forms);

			// Input with no IW_2 objects stops here, before the template resource is opened.
			if (operableItems.Count == 0)
				throw new System.Exception("No printable forms found");

			List<List<FieldData>> data = new List<List<FieldData>>();

			foreach (IW_2 form in operableItems)
			{
				// Each extracted form is used as a W_2 so its ToFieldData list can be read, giving
				// one list per form in input order.
				W_2 item = form as W_2;

				data.Add(item.ToFieldData());
			}

			List<List<FieldData>> pagesData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage);

			Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();

			// The template is looked up among this assembly's embedded resources, so it must be
			// compiled into the same assembly as this class.
			Stream formStream = asm.GetManifestResourceStream(RESOURCE_NAME);

			// Draft and overlay choices are fixed at construction and apply to every page added
			// below.
			Generate generator = new Generate(formStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Overlay);

			foreach (List<FieldData> page in pagesData)
			{
				generator.ApplyDataToPage(page);
			}

			string tempFile = Path.GetTempFileName();
			
			// The generator writes to a temporary path, and those bytes are copied into memory so
			// the file can be deleted before returning.
			generator.Save(tempFile);
			
			MemoryStream retVal = new MemoryStream(File.ReadAllBytes(tempFile));

			// Callers receive the stream positioned at its start.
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

			// SaveToFiles yields the paths that Render prints, together with the pre-printed
			// offset and size offset from parameters.
			List<string> tempPrintFile = generator.SaveToFiles();

			Render pdfPrinter = new Render(tempPrintFile, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

			pdfPrinter.PrintPdf();
		}

		/// <summary>
		/// Returns one field list per page. Each field goes through Clone, and when its name
		/// contains '#' the slot number is appended, e.g. 'A#' in slot 2 becomes 'A#2', so several
		/// forms on one page keep distinct field names.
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
				// Slots fill in order. With 2 slots and three forms: form 1 takes slot 1, form 2
				// takes slot 2 so the page closes, and form 3 starts a new page at slot 1.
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

						// Set to 0 because the n += 1 below runs at once, so the next page starts
						// at slot 1.
						n    = 0;
						pageData = new List<FieldData>();
					}
					n += 1;
				}

				// A last, partly filled page is kept; when every page closed exactly, nothing
				// extra is added.
				if (pageData.Count > 0)
				{
					retVal.Add(pageData);
				}
			}
			return retVal;
		}
	}
}
