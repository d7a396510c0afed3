/*
 * Turns 1098-T records into filled pages of an embedded PDF template, then either returns the PDF
 * as an in-memory stream or sends it to the printer. Both public methods run the same steps in the
 * same order. They filter the input with ExtractOperableItems, convert each record to field data,
 * group the fields into page lists with FillFormsData, and apply each list to a Generate built
 * from the embedded resource. Only the last step differs: PrintToPDF saves to a temporary file and
 * copies it into a stream, while Print saves to files and hands them to Render.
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
// File:5181_L18TB-1098T-2021-Backer
// Tax form: 1098-T
// File Form Type: printing
// Tax Year: 2021
//*****************************************************/
#endregion File Key

namespace LanviLor.Forms2021
{
	[FormType("1098-T")]
	[FormYear(2021)]
	[Print("5181_L18TB-1098T-2021-Backer.pdf")]
	public class Print_5181_L18TB_1098T_2021_Backer : IPrint
	{
		public const string RESOURCE_NAME = "526463d7-13e3-4d7a-84f6-df89a893d69c";
		/// <summary>
		/// Passed to FillFormsData as the page capacity. With 0, the packing branch closes a page
		/// after every form, so each form lands on its own page with its "#" fields suffixed 1.
		/// </summary>
		public const int FORMS_PER_PAGE = 0;

		/// <summary>
		/// Keeps, in input order, every object whose runtime type implements I_1098_T and drops the
		/// rest.
		/// </summary>
		public List<I_1098_T> ExtractOperableItems(List<object> objects)
		{
			var interfaceType = typeof(I_1098_T);
			return objects.Where(q => interfaceType.IsAssignableFrom(q.GetType())).Select(q => (I_1098_T)q).ToList();
		}

		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			var inputData = ExtractOperableItems(forms);
			// Throws before any template is loaded when nothing in the input implements I_1098_T,
			// which includes an empty list.
			if (inputData.Count == 0)
			{
				throw new Exception("No printable forms found");
			}

			var printData = new List<List<FieldData>>();
			foreach(var form in inputData)
			{
				// ToFieldData is reached through the concrete _1098_T type, so each kept item must
				// be that type at runtime.
				var data = form as _1098_T;
				printData.Add(data.ToFieldData());
			}

			// Only Original output takes the branch that builds one page per form; every other
			// kind packs forms onto shared pages.
			var filledPrintData = FillFormsData(printData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Original);

			var assembly = Assembly.GetExecutingAssembly();
			var resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			// Draft marking follows IsDraft, and text labels are added only for the electronically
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
			// The saved file is read fully into memory and deleted before returning, so the caller
			// gets a stream at position 0 that no longer depends on the temporary file.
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
					for (int i = 1; i <= numberOfFormsPerPage; i++)
					{
						foreach (var eField in form)
						{
							FieldData f = eField.Clone();
							// Only names containing "#" get the copy number appended, so copies
							// placed on one page get different names; all other fields keep one
							// name on every copy.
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
					if (slot >= numberOfFormsPerPage)
					{
						result.Add(pageFields);
						slot = 0;
						pageFields = new List<FieldData>();
					}
					slot++;
				}
				// Adds a final page that did not reach capacity, and skips it when it holds no
				// fields.
				if (pageFields.Count > 0)
				{
					result.Add(pageFields);
				}
			}
			return result;
		}
	}
}
