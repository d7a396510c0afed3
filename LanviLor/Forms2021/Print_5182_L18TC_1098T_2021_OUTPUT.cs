/*
 * Fills an embedded 1098-T template that holds three form copies per page, and returns the result
 * as a PDF stream or prints it. Records are filtered to I_1098_T, converted to field lists, and
 * arranged by FillFormsData into page lists. Each field on a page is named for one of the three
 * slots by suffixing "#" names with 1, 2 or 3. The pages are applied in order to a Generate built
 * from the embedded resource, then saved either to a temporary file read back into memory or to
 * files handed to Render.
 */
using FireFormData.Forms2021;
using FireFormInterfaces;
using FireFormInterfaces.Forms2021;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;

#region File Key
//*****************************************************/
// File:5182_L18TC-1098T-2021-OUTPUT
// Tax form: 1098-T
// File Form Type: printing
// Tax Year: 2021
// Form Has 3 Copies On 1 Page.
//*****************************************************/
#endregion File Key

namespace LanviLor.Forms2021
{
	[FormType("1098-T")]
	[FormYear(2021)]
	[Print("5182_L18TC-1098T-2021-OUTPUT.pdf")]
	public class Print_5182_L18TC_1098T_2021_OUTPUT : IPrint
	{
		public const string RESOURCE_NAME = "1a9ca810-ad91-4dea-b406-e739b6bb71b2";
		/// <summary>
		/// Original output puts three copies of one form on each page. Other kinds pack three
		/// different forms per page, so 7 forms give pages of 3, 3 and 1.
		/// </summary>
		public const int FORMS_PER_PAGE = 3;

		/// <summary>
		/// Keeps every object whose runtime type implements I_1098_T, preserving order.
		/// </summary>
		public List<I_1098_T> ExtractOperableItems(List<object> objects)
		{
			var interfaceType = typeof(I_1098_T);
			return objects.Where(q => interfaceType.IsAssignableFrom(q.GetType())).Select(q => (I_1098_T)q).ToList();
		}

		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			var inputData = ExtractOperableItems(forms);
			// Throws when no item implements I_1098_T, before the template is loaded.
			if (inputData.Count == 0)
			{
				throw new Exception("No printable forms found");
			}

			var printData = new List<List<FieldData>>();
			foreach(var form in inputData)
			{
				// ToFieldData is called through the concrete _1098_T type, so each kept item must
				// be that type at runtime.
				var data = form as _1098_T;
				printData.Add(data.ToFieldData());
			}

			var filledPrintData = FillFormsData(printData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Original);

			var assembly = Assembly.GetExecutingAssembly();
			var resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			// Draft marking follows IsDraft, and text labels appear only for the electronically
			// prepared print type.
			var generator = new Generate(
				resourceStream,
				isDraft: parameters.IsDraft,
				addTextLabels: parameters.PrintType == PrintParameters.PrintTypeEnum.ElectronicallyPreparedForm
			);

			foreach (var filledData in filledPrintData)
			{

				generator.ApplyDataToPage(filledData);
			}
			// The temporary file is copied into memory and deleted, leaving the caller a stream
			// positioned at 0.
			var tempFileName = Path.GetTempFileName();
			generator.Save(tempFileName);
			var stream = new MemoryStream(File.ReadAllBytes(tempFileName)) { Position = 0 };
			File.Delete(tempFileName);
			return stream;
		}

		public void Print(List<object> forms, PrintParameters parameters)
		{
			var inputData = ExtractOperableItems(forms);
			if (inputData.Count == 0)
			{
				throw new Exception("No printable forms found");
			}

			var printData = new List<List<FieldData>>();
			foreach(var form in inputData)
			{
				var data = form as _1098_T;
				printData.Add(data.ToFieldData());
			}
			var filledPrintData = FillFormsData(printData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Original);

			var assembly = Assembly.GetExecutingAssembly();
			var resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			var generator = new Generate(
				resourceStream
				,isDraft: parameters.IsDraft
				,addTextLabels: parameters.PrintType == PrintParameters.PrintTypeEnum.ElectronicallyPreparedForm
			);
			foreach (var filledData in filledPrintData)
			{

				generator.ApplyDataToPage(filledData);
			}

			// Files from the generator go to Render along with the pre-printed position and size
			// offsets, and Render prints them.
			var files = generator.SaveToFiles();
			var renderer = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			renderer.PrintPdf();
		}

		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
		{
			var result = new List<List<FieldData>>();
			if (sameRecipientPerPage)
			{
				foreach (var form in data)
				{
					List<FieldData> pageFields = new List<FieldData>();
					// Copies the same form's fields into every slot, with i running 1 to 3 here.
					// The suffix on "#" names puts each copy in its own slot.
					for (int i = 1; i <= numberOfFormsPerPage; i++)
					{
						foreach (var eField in form)
						{
							FieldData f = eField.Clone();
							if (f.Name.Contains("#"))
							{
								f.Name = f.Name + i;
							}
							pageFields.Add(f);
						}
					}
					result.Add(pageFields);
				}
			}
			else
			{
				int  slot = 1;
				List <FieldData> pageFields = new List<FieldData>();
				foreach (var form in data)
				{
					foreach (var eField in form)
					{
						FieldData f = eField.Clone();
						if (f.Name.Contains("#"))
						{
							f.Name = f.Name + slot;
						}
						pageFields.Add(f);
					}
					// With capacity 3, forms take slots 1, 2 and 3. The page closes after the
					// third, and slot is reset to 0 so the increment starts the next page at 1.
					if (slot >= numberOfFormsPerPage)
					{
						result.Add(pageFields);
						slot = 0;
						pageFields = new List<FieldData>();
					}
					slot++;
				}
				// Keeps a final page holding fewer than three forms. For 7 forms this is the page
				// with the seventh form.
				if (pageFields.Count > 0)
				{
					result.Add(pageFields);
				}
			}
			return result;
		}
	}
}
