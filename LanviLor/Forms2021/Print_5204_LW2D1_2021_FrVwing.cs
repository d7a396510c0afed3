/*
 * Renders W-2 data onto a PDF template embedded in the assembly, returning a stream or printing
 * directly. Both public methods filter the input to W-2 items, turn each into a list of fields,
 * pass those lists through FillFormsData to form pages, and apply each page to a single Generate.
 * PrintToPDF reads the saved document back through a temporary file, whereas Print saves to files
 * and prints them with Render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using FireFormInterfaces;
using FireFormInterfaces.Forms2021;

namespace LanviLor.Forms2021 {
	[FormType("W-2")]
	[FormYear(2021)]
	[Print("5204_LW2D1-2021_FrVwing.pdf")]
	public class Print_5204_LW2D1_2021_FrVwing: IPrint {
		public const string RESOURCE_NAME = "1e3a4bc0-7dc9-4a7c-920b-ac9a1a0b4fc7";
		/// <summary>
		/// One form per page: each W-2 gets a page of its own and its "#" fields get suffix 1.
		/// </summary>
		public const int FORMS_PER_PAGE = 1;
	
		/// <summary>
		/// Returns the IW_2 objects in their original order; other types are dropped, and a null
		/// element throws.
		/// </summary>
		public List<IW_2> ExtractOperableItems(List<object> objects) {
			var itemType = typeof(IW_2);
			return objects.Where(q => itemType.IsAssignableFrom(q.GetType())).Select(q => (IW_2)q).ToList();
		}
	
		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			var items = this.ExtractOperableItems(forms);
			if (items.Count == 0) {
				throw new Exception("No printable forms found");
			}
			List<List<FieldData>> allData = new List<List<FieldData>>();
			foreach (IW_2 f in items) {
				// The pipeline assumes the concrete W_2 class; another IW_2 type makes this null
				// and the next call throws.
				var d = f as FireFormData.Forms2021.W_2;
				allData.Add(d.ToFieldData());
			}
	
			var filledAndAdjustedData = FillFormsData(allData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.DataEntry_SameRecipientPerPage);
	
			var currentAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			var stream = currentAssembly.GetManifestResourceStream(RESOURCE_NAME);
			// The draft flag and a check of PrintType against Normal go straight to Generate.
			var generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);
			foreach (List<FieldData> data in filledAndAdjustedData)
			{
				generate.ApplyDataToPage(data);
			}
			string tempFile = System.IO.Path.GetTempFileName();
			generate.Save(tempFile);
			// Loading the bytes lets the temporary file be deleted before the caller reads the
			// returned stream, which starts at position 0.
			MemoryStream ms = new MemoryStream(File.ReadAllBytes(tempFile));
			ms.Position = 0;
			File.Delete(tempFile);
	
			return ms;
		}
		public void Print(List<object> forms, PrintParameters parameters) {
			var items = this.ExtractOperableItems(forms);
			if (items.Count == 0) {
				throw new Exception("No printable forms found");
			}
			List<List<FieldData>> allData = new List<List<FieldData>>();
			foreach (IW_2 f in items) {
				var d = f as FireFormData.Forms2021.W_2;
				allData.Add(d.ToFieldData());
			}
	
			var filledAndAdjustedData = FillFormsData(allData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.DataEntry_SameRecipientPerPage);
	
			var currentAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			var stream = currentAssembly.GetManifestResourceStream(RESOURCE_NAME);
			var generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);
			foreach (List<FieldData> data in filledAndAdjustedData)
			{
				generate.ApplyDataToPage(data);
			}
			// The files saved here are printed by Render using the pre-printed offsets and are not
			// deleted by this method.
			var fileNames = generate.SaveToFiles();
	
			var render = new Render(fileNames, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			render.PrintPdf();
		}
	
	
		// Groups the field data of the forms into pages. Field names containing "#" get the
		// position of the form on its page appended.
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data,  int numberOfFormsPerPage, bool sameRecipientPerPage) {
			List<List<FieldData>> answer = new List<List<FieldData>>();

			if (sameRecipientPerPage) {
				foreach (var q in data) {
					var thisList = new List<FieldData>();
					// Repeats the same form numberOfFormsPerPage times on one page, copy i
					// numbered i, so "Box#" becomes "Box#1" here.
					for (int i = 1; i <= numberOfFormsPerPage; i++) {
						foreach (var d in q) {
							FieldData dc = d.Clone();
							if (dc.Name.Contains("#")) {
								dc.Name = dc.Name + i;
							}
							thisList.Add(dc);
						}
					}
					answer.Add(thisList);
				}
			} else {
				var index = 1;
				var thisList = new List<FieldData>();
				foreach (var q in data) {
					foreach (var d in q) {
						FieldData dc = d.Clone();
						if (dc.Name.Contains("#")) {
							dc.Name = dc.Name + index;
						}
						thisList.Add(dc);
					}
					// Completes a page once index reaches the limit and restarts numbering at 1;
					// with 3 per page, forms A to D give [A#1, B#2, C#3] and [D#1].
					if (index >= numberOfFormsPerPage) {
						answer.Add(thisList);
						index = 0;
						thisList = new List<FieldData>();
					}
					index++;
				}
				// A final page with fewer forms is still added; an empty one is not.
				if (thisList.Count > 0) {
					answer.Add(thisList);
				}
			}

			return answer;
		}

	}
}
