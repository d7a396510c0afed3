/*
 * Fills a one-form-per-page 1098-T template from record data and produces either a PDF stream or a
 * printed job. PrintToPDF and Print share one pipeline. That pipeline filters the inputs by
 * interface, converts each record to field lists, arranges the lists into pages with
 * FillFormsData, and applies every page to a Generate loaded from the embedded resource named by
 * RESOURCE_NAME. The two methods differ only in how the generated result leaves the class.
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
// File:5182_L18TC-1098T-2021-Backer-FrVwng
// Tax form: 1098-T
// File Form Type: printing
// Tax Year: 2021
//*****************************************************/
#endregion File Key

namespace LanviLor.Forms2021
{
	[FormType("1098-T")]
	[FormYear(2021)]
	[Print("5182_L18TC-1098T-2021-Backer-FrVwng.pdf")]
	public class Print_5182_L18TC_1098T_2021_Backer_FrVwng : IPrint
	{
		public const string RESOURCE_NAME = "a95b92ba-dbb5-4960-a074-a4683fdc8950";
		/// <summary>
		/// With one form per page, both branches of FillFormsData give the same layout: one page
		/// list per record, with each "#" field suffixed 1.
		/// </summary>
		public const int FORMS_PER_PAGE = 1;

		/// <summary>
		/// Filters by runtime type, keeping every object that implements I_1098_T in its original
		/// order.
		/// </summary>
		public List<I_1098_T> ExtractOperableItems(List<object> objects)
		{
			var interfaceType = typeof(I_1098_T);
			return objects.Where(q => interfaceType.IsAssignableFrom(q.GetType())).Select(q => (I_1098_T)q).ToList();
		}

		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			var inputData = ExtractOperableItems(forms);
			// Throws before the template is opened when no item implements I_1098_T, including
			// when the list is empty.
			if (inputData.Count == 0)
			{
				throw new Exception("No printable forms found");
			}

			var printData = new List<List<FieldData>>();
			foreach(var form in inputData)
			{
				// The cast targets the concrete _1098_T type because ToFieldData is called on it,
				// so every kept item must be that type.
				var data = form as _1098_T;
				printData.Add(data.ToFieldData());
			}

			var filledPrintData = FillFormsData(printData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Original);

			var assembly = Assembly.GetExecutingAssembly();
			var resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			// IsDraft sets draft marking, and text labels are added only when PrintType is
			// ElectronicallyPreparedForm.
			var generator = new Generate(
				resourceStream,
				isDraft: parameters.IsDraft,
				addTextLabels: parameters.PrintType == PrintParameters.PrintTypeEnum.ElectronicallyPreparedForm
			);

			foreach (var filledData in filledPrintData)
			{

				generator.ApplyDataToPage(filledData);
			}
			// The temporary file is read into a MemoryStream positioned at 0 and then deleted, so
			// the returned stream stands on its own.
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

			// The generated output stays as files and goes, with the pre-printed position and size
			// offsets from the parameters, to Render for printing.
			var files = generator.SaveToFiles();
			var renderer = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			renderer.PrintPdf();
		}

		/// <summary>
		/// Builds one field list per output page from the per-form field lists, working on clones
		/// of the input fields rather than the originals.
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
		{
			var result = new List<List<FieldData>>();
			if (sameRecipientPerPage)
			{
				foreach (var form in data)
				{
					List<FieldData> pageFields = new List<FieldData>();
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
					// A page closes once it holds numberOfFormsPerPage forms. Slot resets to 0 so
					// the increment below starts the next page at 1.
					if (slot >= numberOfFormsPerPage)
					{
						result.Add(pageFields);
						slot = 0;
						pageFields = new List<FieldData>();
					}
					slot++;
				}
				// Adds a last page that did not fill up, and skips it when it is empty.
				if (pageFields.Count > 0)
				{
					result.Add(pageFields);
				}
			}
			return result;
		}
	}
}
