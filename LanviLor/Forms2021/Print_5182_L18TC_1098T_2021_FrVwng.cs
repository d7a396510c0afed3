/*
 * Produces filled 1098-T pages from an embedded one-form-per-page template, either as a PDF stream
 * or as printed output. Input objects are filtered to I_1098_T and turned into field lists.
 * FillFormsData groups those lists into pages, and each page is applied in order to a Generate
 * built from the resource stream. The shared work then ends in PrintToPDF, through a temporary
 * file copied into memory, or in Print, through files passed to Render.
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
// File:5182_L18TC-1098T-2021-FrVwng
// Tax form: 1098-T
// File Form Type: printing
// Tax Year: 2021
//*****************************************************/
#endregion File Key

namespace LanviLor.Forms2021
{
	[FormType("1098-T")]
	[FormYear(2021)]
	[Print("5182_L18TC-1098T-2021-FrVwng.pdf")]
	public class Print_5182_L18TC_1098T_2021_FrVwng : IPrint
	{
		public const string RESOURCE_NAME = "b8cdd942-fd13-4caf-b8fc-bd39266ac3b2";
		/// <summary>
		/// Because capacity is 1, Original and non-Original output match: each record becomes its
		/// own page with "#" fields suffixed 1.
		/// </summary>
		public const int FORMS_PER_PAGE = 1;

		/// <summary>
		/// Returns the subset of objects whose runtime type implements I_1098_T, in input order.
		/// </summary>
		public List<I_1098_T> ExtractOperableItems(List<object> objects)
		{
			var interfaceType = typeof(I_1098_T);
			return objects.Where(q => interfaceType.IsAssignableFrom(q.GetType())).Select(q => (I_1098_T)q).ToList();
		}

		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			var inputData = ExtractOperableItems(forms);
			// Stops with an exception when no usable record was found, before any template or
			// generator is created.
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

			// The Original form kind selects one page per form; other kinds use the packing branch
			// of FillFormsData.
			var filledPrintData = FillFormsData(printData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Original);

			var assembly = Assembly.GetExecutingAssembly();
			var resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			var generator = new Generate(
				resourceStream,
				isDraft: parameters.IsDraft,
				addTextLabels: parameters.PrintType == PrintParameters.PrintTypeEnum.ElectronicallyPreparedForm
			);

			// Each page list is applied in turn, so page order follows record order.
			foreach (var filledData in filledPrintData)
			{

				generator.ApplyDataToPage(filledData);
			}
			// The PDF is saved to a temporary path, copied into a MemoryStream rewound to 0, and
			// the file is deleted before the stream is returned.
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

			// SaveToFiles output and the pre-printed offsets from the parameters are passed to
			// Render, which prints the PDF.
			var files = generator.SaveToFiles();
			var renderer = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			renderer.PrintPdf();
		}

		/// <summary>
		/// Produces one field list per page. Fields whose names contain "#" are renamed with their
		/// slot number, so several forms can share one page.
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
		{
			var result = new List<List<FieldData>>();
			if (sameRecipientPerPage)
			{
				foreach (var form in data)
				{
					List<FieldData> pageFields = new List<FieldData>();
					// In the Original branch the same form is repeated once for each slot, so here
					// each page holds one copy.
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
					// Once the page holds numberOfFormsPerPage forms it is stored. Slot drops to 0
					// and the increment below brings it back to 1 for the next page.
					if (slot >= numberOfFormsPerPage)
					{
						result.Add(pageFields);
						slot = 0;
						pageFields = new List<FieldData>();
					}
					slot++;
				}
				// Stores a partly filled last page. An empty one, which occurs when the form count
				// is a multiple of the capacity, is skipped.
				if (pageFields.Count > 0)
				{
					result.Add(pageFields);
				}
			}
			return result;
		}
	}
}
