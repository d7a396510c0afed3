/*
 * Turns W-2 form objects into filled pages of a PDF template that is embedded in the assembly. The
 * result is either returned as an in-memory PDF stream or sent to printing through Render. Five
 * IPrint classes below share the same bodies and differ only in the template resource name and
 * FORMS_PER_PAGE (1, 3, 1, 4 and 2). In each class, ExtractOperableItems filters the input, and
 * each W_2 becomes a field list through ToFieldData. FillFormsData then groups those lists into
 * pages, numbering "#" fields by slot, and Generate applies the pages in order before saving or
 * rendering.
 */
using System;
using FireFormInterfaces;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;
using FireFormInterfaces.Forms2021;
using FireFormData.Forms2021;
namespace LanviLor.Forms2021
{
	/// <summary>
	/// The attributes tie this printer to 2021 W-2 forms and to a template file name. Only
	/// RESOURCE_NAME and FORMS_PER_PAGE set it apart from the other four classes.
	/// </summary>
	[FormType("W-2")]
	[FormYear(2021)]
	[Print("5204_LW2D1-2021_Backer_FrVwing.pdf")]
	public class Print_5204_LW2D1_2021_Backer_FrVwing : IPrint
	{
		/// <summary>
		/// Manifest resource name of the embedded template. It must match an embedded resource
		/// exactly, because GetManifestResourceStream returns null for an unknown name.
		/// </summary>
		public const string RESOURCE_NAME = "9746c589-007e-465e-90dd-0c70448f731e";
		/// <summary>
		/// With one slot per page, both branches of FillFormsData give one page per form. Every "#"
		/// field gets the suffix 1.
		/// </summary>
		public const int FORMS_PER_PAGE = 1;
		/// <summary>
		/// Keeps, in input order, each object whose runtime type implements IW_2 and silently drops
		/// the rest. A null element throws, because GetType is called on it.
		/// </summary>
		public List<IW_2> ExtractOperableItems(List<Object> objects)
		{
			Type iType = typeof(IW_2);
			return objects.Where(q => iType.IsAssignableFrom(q.GetType())).Select(q => (IW_2)q).ToList();
		}
		/// <summary>
		/// Builds the whole PDF in memory and hands it back. It throws when no input object
		/// implements IW_2, so callers always get at least one page or an exception.
		/// </summary>
		public Stream PrintToPDF(List<Object> forms, PrintParameters parameters)
		{
			List<FireFormInterfaces.Forms2021.IW_2> items = ExtractOperableItems(forms);
			if (items.Count == 0)
				throw new Exception("No printable forms found");
			// Each interface item is cast to the concrete W_2 because ToFieldData is called on
			// that class. The list keeps one field list per form, in input order.
			List<List<FieldData>> loadedFormData = new List<List<FieldData>>();
			foreach (IW_2 obj in items)
			{
				FireFormData.Forms2021.W_2 fObj = obj as FireFormData.Forms2021.W_2;
				loadedFormData.Add(fObj.ToFieldData());
			}
			// FormKind NEW selects the layout where each form fills every slot of its own page.
			// Any other kind packs consecutive forms into the slots.
			List<List<FieldData>> pagesDataMapping = FillFormsData(loadedFormData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.NEW);
			var assembly = Assembly.GetExecutingAssembly();
			// A fresh template stream is opened on every call and handed to Generate.
			Stream stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate generatePDF = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.DIRECT);
			// Pages are applied in the order FillFormsData produced them, so output page order
			// follows input form order.
			foreach (List<FieldData> pageData in pagesDataMapping)
			{
				generatePDF.ApplyDataToPage(pageData);
			}
			// The document is saved to a temp path and its bytes are loaded into memory, so the
			// file can be deleted before returning. The caller owns the MemoryStream and can read
			// it from the start.
			var filePath = Path.GetTempFileName();
			generatePDF.Save(filePath);
			var memory = new MemoryStream(File.ReadAllBytes(filePath));
			memory.Position = 0;
			File.Delete(filePath);
			return memory;
		}
		/// <summary>
		/// Prepares pages exactly as PrintToPDF does, but writes them with SaveToFiles and passes
		/// those paths to Render. The pre-printed offsets from the parameters go along with them,
		/// and nothing is returned.
		/// </summary>
		public void Print(List<Object> forms, PrintParameters parameters)
		{
			List<FireFormInterfaces.Forms2021.IW_2> items = ExtractOperableItems(forms);
			if (items.Count == 0)
				throw new Exception("No printable forms found");
			List<List<FieldData>> loadedFormData = new List<List<FieldData>>();
			foreach (IW_2 obj in items)
			{
				FireFormData.Forms2021.W_2 fObj = obj as FireFormData.Forms2021.W_2;
				loadedFormData.Add(fObj.ToFieldData());
			}
			List<List<FieldData>> pagesDataMapping = FillFormsData(loadedFormData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.NEW);
			var assembly = Assembly.GetExecutingAssembly();
			Stream stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate generatePDF = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.DIRECT);
			foreach (List<FieldData> pageData in pagesDataMapping)
			{
				generatePDF.ApplyDataToPage(pageData);
			}
			List<string> filesPath = generatePDF.SaveToFiles();
			Render renderer = new Render(filesPath, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			renderer.PrintPdf();
		}
		/// <summary>
		/// Maps per-form field lists to per-page field lists. Each field is cloned, so renaming
		/// never changes the caller's lists, and every field whose name contains "#" gets its
		/// 1-based slot number appended. An empty data list yields no pages.
		/// </summary>
		List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
		{
			List<List<FieldData>> pages = new List<List<FieldData>>();
			// Per-recipient layout: one page per form, with that form's fields repeated once for
			// every slot.
			if (sameRecipientPerPage)
			{
				foreach (List<FieldData> formData in data)
				{
					List<FieldData> pageData = new List<FieldData>();
					// For example, with two slots a field named "A#" is added as "A#1" and "A#2".
					// Fields without "#" are added once per slot under their unchanged name.
					for (int j = 1; j <= numberOfFormsPerPage; j++)
					{
						foreach (var field in formData)
						{
							FieldData cField = field.Clone();
							if (cField.Name.Contains("#"))
							{
								cField.Name = cField.Name + j;
							}
							pageData.Add(cField);
						}
					}
					pages.Add(pageData);
				}
			}
			else
			{
				// counter is the slot the current form occupies on the page being built, from 1 to
				// numberOfFormsPerPage.
				int counter = 1;
				List<FieldData> page = new List<FieldData>();
				foreach (List<FieldData> formData in data)
				{
					foreach (var field in formData)
					{
						FieldData cField = field.Clone();
						if (cField.Name.Contains("#"))
						{
							cField.Name = cField.Name + counter;
						}
						page.Add(cField);
					}
					// A full page is emitted and a new one started. counter is set to 0 so that
					// the increment below makes the next form slot 1.
					if (counter >= numberOfFormsPerPage)
					{
						pages.Add(page);
						counter = 0;
						page = new List<FieldData>();
					}
					counter++;
				}
				// if there are some extra forms
				if (page.Count > 0)
				{
					// A partial last page is kept with its empty slots unfilled. A page that holds
					// only forms with no fields has a Count of 0 and is dropped.
					pages.Add(page);
				}
			}
			// The page count equals the form count in the per-recipient layout, and is the form
			// count divided by slots, rounded up, otherwise.
			return pages;
		}

	}
	/// <summary>
	/// Three-slot variant; only the resource name and slot count differ from the class above.
	/// </summary>
	[FormType("W-2")]
	[FormYear(2021)]
	[Print("5210_L3UP-W2-2021_Output.pdf")]
	public class Print_5210_L3UP_W2_2021_Output : IPrint
	{
		/// <summary>
		/// Embedded template for this layout; a name that matches no resource yields a null stream.
		/// </summary>
		public const string RESOURCE_NAME = "72ebe522-a16f-44f4-95b4-0d73d4f0da9a";
		/// <summary>
		/// Three forms share a page unless FormKind is NEW. Then one form is copied into all three
		/// slots.
		/// </summary>
		public const int FORMS_PER_PAGE = 3;
		/// <summary>
		/// Selects IW_2 implementers, in order, from the mixed input list.
		/// </summary>
		public List<IW_2> ExtractOperableItems(List<Object> objects)
		{
			Type iType = typeof(IW_2);
			return objects.Where(q => iType.IsAssignableFrom(q.GetType())).Select(q => (IW_2)q).ToList();
		}
		/// <summary>
		/// With four forms and a FormKind other than NEW, this returns a two-page PDF, with forms
		/// 1–3 on page one and form 4 alone in slot 1.
		/// </summary>
		public Stream PrintToPDF(List<Object> forms, PrintParameters parameters)
		{
			List<FireFormInterfaces.Forms2021.IW_2> items = ExtractOperableItems(forms);
			if (items.Count == 0)
				throw new Exception("No printable forms found");
			List<List<FieldData>> loadedFormData = new List<List<FieldData>>();
			foreach (IW_2 obj in items)
			{
				FireFormData.Forms2021.W_2 fObj = obj as FireFormData.Forms2021.W_2;
				loadedFormData.Add(fObj.ToFieldData());
			}
			// The NEW flag decides between the repeated-form and packed layouts described in
			// FillFormsData.
			List<List<FieldData>> pagesDataMapping = FillFormsData(loadedFormData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.NEW);
			var assembly = Assembly.GetExecutingAssembly();
			Stream stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate generatePDF = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.DIRECT);
			foreach (List<FieldData> pageData in pagesDataMapping)
			{
				generatePDF.ApplyDataToPage(pageData);
			}
			// The temp file exists only until its bytes are copied into the returned stream.
			var filePath = Path.GetTempFileName();
			generatePDF.Save(filePath);
			var memory = new MemoryStream(File.ReadAllBytes(filePath));
			memory.Position = 0;
			File.Delete(filePath);
			return memory;
		}
		/// <summary>
		/// Same page preparation as PrintToPDF, ending in Render instead of a returned stream.
		/// </summary>
		public void Print(List<Object> forms, PrintParameters parameters)
		{
			List<FireFormInterfaces.Forms2021.IW_2> items = ExtractOperableItems(forms);
			if (items.Count == 0)
				throw new Exception("No printable forms found");
			List<List<FieldData>> loadedFormData = new List<List<FieldData>>();
			foreach (IW_2 obj in items)
			{
				FireFormData.Forms2021.W_2 fObj = obj as FireFormData.Forms2021.W_2;
				loadedFormData.Add(fObj.ToFieldData());
			}
			List<List<FieldData>> pagesDataMapping = FillFormsData(loadedFormData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.NEW);
			var assembly = Assembly.GetExecutingAssembly();
			Stream stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate generatePDF = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.DIRECT);
			foreach (List<FieldData> pageData in pagesDataMapping)
			{
				generatePDF.ApplyDataToPage(pageData);
			}
			// The saved file paths and the two pre-printed offsets are what Render receives.
			List<string> filesPath = generatePDF.SaveToFiles();
			Render renderer = new Render(filesPath, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			renderer.PrintPdf();
		}
		/// <summary>
		/// For example, with three slots a field "B#" becomes "B#1", "B#2" and "B#3" on a repeated
		/// page. In the packed layout it takes the suffix of the slot its form lands in.
		/// </summary>
		List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
		{
			List<List<FieldData>> pages = new List<List<FieldData>>();
			if (sameRecipientPerPage)
			{
				foreach (List<FieldData> formData in data)
				{
					List<FieldData> pageData = new List<FieldData>();
					// The inner loop adds all of one form's fields before moving to the next slot
					// number.
					for (int j = 1; j <= numberOfFormsPerPage; j++)
					{
						foreach (var field in formData)
						{
							FieldData cField = field.Clone();
							if (cField.Name.Contains("#"))
							{
								cField.Name = cField.Name + j;
							}
							pageData.Add(cField);
						}
					}
					pages.Add(pageData);
				}
			}
			else
			{
				int counter = 1;
				List<FieldData> page = new List<FieldData>();
				foreach (List<FieldData> formData in data)
				{
					foreach (var field in formData)
					{
						FieldData cField = field.Clone();
						if (cField.Name.Contains("#"))
						{
							cField.Name = cField.Name + counter;
						}
						page.Add(cField);
					}
					// After the third form the page is closed, so forms 4, 5 and 6 start over at
					// slots 1, 2 and 3.
					if (counter >= numberOfFormsPerPage)
					{
						pages.Add(page);
						counter = 0;
						page = new List<FieldData>();
					}
					counter++;
				}
				// if there are some extra forms
				if (page.Count > 0)
				{
					pages.Add(page);
				}
			}
			return pages;
		}

	}
	/// <summary>
	/// Single-slot variant with its own template; the logic matches the first class.
	/// </summary>
	[FormType("W-2")]
	[FormYear(2021)]
	[Print("5203_LW2C_W2-2021_Backer_FrVwing.pdf")]
	public class Print_5203_LW2C_W2_2021_Backer_FrVwing : IPrint
	{
		/// <summary>
		/// Manifest resource holding this variant's template.
		/// </summary>
		public const string RESOURCE_NAME = "17fd8253-6856-4d86-8f10-0ea47b44d2a7";
		/// <summary>
		/// One form per page, so the NEW setting does not change the page count here.
		/// </summary>
		public const int FORMS_PER_PAGE = 1;
		/// <summary>
		/// Non-IW_2 objects are skipped without error.
		/// </summary>
		public List<IW_2> ExtractOperableItems(List<Object> objects)
		{
			Type iType = typeof(IW_2);
			return objects.Where(q => iType.IsAssignableFrom(q.GetType())).Select(q => (IW_2)q).ToList();
		}
		/// <summary>
		/// An empty result from the filter raises an exception before any template is opened.
		/// </summary>
		public Stream PrintToPDF(List<Object> forms, PrintParameters parameters)
		{
			List<FireFormInterfaces.Forms2021.IW_2> items = ExtractOperableItems(forms);
			if (items.Count == 0)
				throw new Exception("No printable forms found");
			List<List<FieldData>> loadedFormData = new List<List<FieldData>>();
			foreach (IW_2 obj in items)
			{
				FireFormData.Forms2021.W_2 fObj = obj as FireFormData.Forms2021.W_2;
				loadedFormData.Add(fObj.ToFieldData());
			}
			List<List<FieldData>> pagesDataMapping = FillFormsData(loadedFormData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.NEW);
			var assembly = Assembly.GetExecutingAssembly();
			Stream stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate generatePDF = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.DIRECT);
			foreach (List<FieldData> pageData in pagesDataMapping)
			{
				generatePDF.ApplyDataToPage(pageData);
			}
			// The document is copied from a temp file into memory and the temp file is deleted
			// before the stream is returned.
			var filePath = Path.GetTempFileName();
			generatePDF.Save(filePath);
			var memory = new MemoryStream(File.ReadAllBytes(filePath));
			memory.Position = 0;
			File.Delete(filePath);
			return memory;
		}
		/// <summary>
		/// Prints through Render and returns nothing to the caller.
		/// </summary>
		public void Print(List<Object> forms, PrintParameters parameters)
		{
			List<FireFormInterfaces.Forms2021.IW_2> items = ExtractOperableItems(forms);
			if (items.Count == 0)
				throw new Exception("No printable forms found");
			List<List<FieldData>> loadedFormData = new List<List<FieldData>>();
			foreach (IW_2 obj in items)
			{
				FireFormData.Forms2021.W_2 fObj = obj as FireFormData.Forms2021.W_2;
				loadedFormData.Add(fObj.ToFieldData());
			}
			List<List<FieldData>> pagesDataMapping = FillFormsData(loadedFormData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.NEW);
			var assembly = Assembly.GetExecutingAssembly();
			Stream stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate generatePDF = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.DIRECT);
			foreach (List<FieldData> pageData in pagesDataMapping)
			{
				generatePDF.ApplyDataToPage(pageData);
			}
			// Render receives these paths together with the offset values from the parameters.
			List<string> filesPath = generatePDF.SaveToFiles();
			Render renderer = new Render(filesPath, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			renderer.PrintPdf();
		}
		/// <summary>
		/// With numberOfFormsPerPage equal to 1, both branches give one page per form and every "#"
		/// field ends in 1.
		/// </summary>
		List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
		{
			List<List<FieldData>> pages = new List<List<FieldData>>();
			if (sameRecipientPerPage)
			{
				foreach (List<FieldData> formData in data)
				{
					List<FieldData> pageData = new List<FieldData>();
					for (int j = 1; j <= numberOfFormsPerPage; j++)
					{
						foreach (var field in formData)
						{
							FieldData cField = field.Clone();
							if (cField.Name.Contains("#"))
							{
								cField.Name = cField.Name + j;
							}
							pageData.Add(cField);
						}
					}
					pages.Add(pageData);
				}
			}
			else
			{
				int counter = 1;
				List<FieldData> page = new List<FieldData>();
				foreach (List<FieldData> formData in data)
				{
					foreach (var field in formData)
					{
						FieldData cField = field.Clone();
						if (cField.Name.Contains("#"))
						{
							cField.Name = cField.Name + counter;
						}
						page.Add(cField);
					}
					// With one slot, this test is true after every form, so each page is closed at
					// once and the final leftover check never adds a page.
					if (counter >= numberOfFormsPerPage)
					{
						pages.Add(page);
						counter = 0;
						page = new List<FieldData>();
					}
					counter++;
				}
				// if there are some extra forms
				if (page.Count > 0)
				{
					pages.Add(page);
				}
			}
			return pages;
		}

	}
	/// <summary>
	/// Four-slot variant; the logic matches the other classes.
	/// </summary>
	[FormType("W-2")]
	[FormYear(2021)]
	[Print("5205_L4UP-W2-2021_OUTPUT.pdf")]
	public class Print_5205_L4UP_W2_2021_OUTPUT : IPrint
	{
		/// <summary>
		/// Embedded template name for the four-slot layout.
		/// </summary>
		public const string RESOURCE_NAME = "84ad36da-7e2b-4491-9e43-45911e8e8e39";
		/// <summary>
		/// Four slots per page: in the NEW layout one form appears four times, otherwise four
		/// consecutive forms share a page.
		/// </summary>
		public const int FORMS_PER_PAGE = 4;
		/// <summary>
		/// Returns IW_2 implementers in their original order.
		/// </summary>
		public List<IW_2> ExtractOperableItems(List<Object> objects)
		{
			Type iType = typeof(IW_2);
			return objects.Where(q => iType.IsAssignableFrom(q.GetType())).Select(q => (IW_2)q).ToList();
		}
		/// <summary>
		/// For nine forms in the packed layout, this produces three pages holding forms 1–4, 5–8
		/// and form 9 alone.
		/// </summary>
		public Stream PrintToPDF(List<Object> forms, PrintParameters parameters)
		{
			List<FireFormInterfaces.Forms2021.IW_2> items = ExtractOperableItems(forms);
			if (items.Count == 0)
				throw new Exception("No printable forms found");
			List<List<FieldData>> loadedFormData = new List<List<FieldData>>();
			foreach (IW_2 obj in items)
			{
				FireFormData.Forms2021.W_2 fObj = obj as FireFormData.Forms2021.W_2;
				loadedFormData.Add(fObj.ToFieldData());
			}
			// Slot numbering 1 to 4 for "#" fields comes from this call.
			List<List<FieldData>> pagesDataMapping = FillFormsData(loadedFormData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.NEW);
			var assembly = Assembly.GetExecutingAssembly();
			Stream stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate generatePDF = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.DIRECT);
			foreach (List<FieldData> pageData in pagesDataMapping)
			{
				generatePDF.ApplyDataToPage(pageData);
			}
			// The temp path is used once and deleted after reading.
			var filePath = Path.GetTempFileName();
			generatePDF.Save(filePath);
			var memory = new MemoryStream(File.ReadAllBytes(filePath));
			memory.Position = 0;
			File.Delete(filePath);
			return memory;
		}
		/// <summary>
		/// Sends pages to Render rather than returning a stream.
		/// </summary>
		public void Print(List<Object> forms, PrintParameters parameters)
		{
			List<FireFormInterfaces.Forms2021.IW_2> items = ExtractOperableItems(forms);
			if (items.Count == 0)
				throw new Exception("No printable forms found");
			List<List<FieldData>> loadedFormData = new List<List<FieldData>>();
			foreach (IW_2 obj in items)
			{
				FireFormData.Forms2021.W_2 fObj = obj as FireFormData.Forms2021.W_2;
				loadedFormData.Add(fObj.ToFieldData());
			}
			List<List<FieldData>> pagesDataMapping = FillFormsData(loadedFormData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.NEW);
			var assembly = Assembly.GetExecutingAssembly();
			Stream stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate generatePDF = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.DIRECT);
			foreach (List<FieldData> pageData in pagesDataMapping)
			{
				generatePDF.ApplyDataToPage(pageData);
			}
			List<string> filesPath = generatePDF.SaveToFiles();
			Render renderer = new Render(filesPath, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			renderer.PrintPdf();
		}
		/// <summary>
		/// Example of the packed layout with four slots: for five forms the counter runs 1, 2, 3,
		/// 4, resets, then 1, so field "C#" of form 5 becomes "C#1" on page two.
		/// </summary>
		List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
		{
			List<List<FieldData>> pages = new List<List<FieldData>>();
			if (sameRecipientPerPage)
			{
				foreach (List<FieldData> formData in data)
				{
					List<FieldData> pageData = new List<FieldData>();
					// The NEW layout repeats the form's fields four times, numbered 1 to 4.
					for (int j = 1; j <= numberOfFormsPerPage; j++)
					{
						foreach (var field in formData)
						{
							FieldData cField = field.Clone();
							if (cField.Name.Contains("#"))
							{
								cField.Name = cField.Name + j;
							}
							pageData.Add(cField);
						}
					}
					pages.Add(pageData);
				}
			}
			else
			{
				int counter = 1;
				List<FieldData> page = new List<FieldData>();
				foreach (List<FieldData> formData in data)
				{
					foreach (var field in formData)
					{
						FieldData cField = field.Clone();
						if (cField.Name.Contains("#"))
						{
							cField.Name = cField.Name + counter;
						}
						page.Add(cField);
					}
					// The page closes only when counter reaches four; fewer forms stay on the open
					// page.
					if (counter >= numberOfFormsPerPage)
					{
						pages.Add(page);
						counter = 0;
						page = new List<FieldData>();
					}
					counter++;
				}
				// if there are some extra forms
				if (page.Count > 0)
				{
					// The leftover partial page is added so trailing forms are not lost.
					pages.Add(page);
				}
			}
			return pages;
		}

	}
	/// <summary>
	/// Two-slot variant; only its constants differ from the other classes.
	/// </summary>
	[FormType("W-2")]
	[FormYear(2021)]
	[Print("5201_LW2A-2021-Ouput.pdf")]
	public class Print_5201_LW2A_2021_Ouput : IPrint
	{
		/// <summary>
		/// Manifest resource holding this variant's template.
		/// </summary>
		public const string RESOURCE_NAME = "c3ccd729-425d-4630-84e5-a1bcd57fb502";
		/// <summary>
		/// Two slots: a NEW page shows one form twice, otherwise two consecutive forms share a
		/// page.
		/// </summary>
		public const int FORMS_PER_PAGE = 2;
		/// <summary>
		/// Drops any object that does not implement IW_2.
		/// </summary>
		public List<IW_2> ExtractOperableItems(List<Object> objects)
		{
			Type iType = typeof(IW_2);
			return objects.Where(q => iType.IsAssignableFrom(q.GetType())).Select(q => (IW_2)q).ToList();
		}
		/// <summary>
		/// Three forms in the packed layout give two pages: forms 1 and 2, then form 3 in slot 1
		/// only.
		/// </summary>
		public Stream PrintToPDF(List<Object> forms, PrintParameters parameters)
		{
			List<FireFormInterfaces.Forms2021.IW_2> items = ExtractOperableItems(forms);
			if (items.Count == 0)
				throw new Exception("No printable forms found");
			List<List<FieldData>> loadedFormData = new List<List<FieldData>>();
			foreach (IW_2 obj in items)
			{
				FireFormData.Forms2021.W_2 fObj = obj as FireFormData.Forms2021.W_2;
				loadedFormData.Add(fObj.ToFieldData());
			}
			// The FormKind check picks the repeated or packed layout.
			List<List<FieldData>> pagesDataMapping = FillFormsData(loadedFormData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.NEW);
			var assembly = Assembly.GetExecutingAssembly();
			Stream stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate generatePDF = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.DIRECT);
			foreach (List<FieldData> pageData in pagesDataMapping)
			{
				generatePDF.ApplyDataToPage(pageData);
			}
			// The bytes are read back from the temp file so the file can be removed before
			// returning.
			var filePath = Path.GetTempFileName();
			generatePDF.Save(filePath);
			var memory = new MemoryStream(File.ReadAllBytes(filePath));
			memory.Position = 0;
			File.Delete(filePath);
			return memory;
		}
		/// <summary>
		/// Prepares and renders pages for printing and returns nothing.
		/// </summary>
		public void Print(List<Object> forms, PrintParameters parameters)
		{
			List<FireFormInterfaces.Forms2021.IW_2> items = ExtractOperableItems(forms);
			if (items.Count == 0)
				throw new Exception("No printable forms found");
			List<List<FieldData>> loadedFormData = new List<List<FieldData>>();
			foreach (IW_2 obj in items)
			{
				FireFormData.Forms2021.W_2 fObj = obj as FireFormData.Forms2021.W_2;
				loadedFormData.Add(fObj.ToFieldData());
			}
			List<List<FieldData>> pagesDataMapping = FillFormsData(loadedFormData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.NEW);
			var assembly = Assembly.GetExecutingAssembly();
			Stream stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate generatePDF = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.DIRECT);
			foreach (List<FieldData> pageData in pagesDataMapping)
			{
				generatePDF.ApplyDataToPage(pageData);
			}
			// Render receives these saved paths.
			List<string> filesPath = generatePDF.SaveToFiles();
			Render renderer = new Render(filesPath, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			renderer.PrintPdf();
		}
		/// <summary>
		/// With two slots, "D#" becomes "D#1" and "D#2". In the packed layout forms alternate
		/// between slot 1 and slot 2.
		/// </summary>
		List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
		{
			List<List<FieldData>> pages = new List<List<FieldData>>();
			if (sameRecipientPerPage)
			{
				foreach (List<FieldData> formData in data)
				{
					List<FieldData> pageData = new List<FieldData>();
					for (int j = 1; j <= numberOfFormsPerPage; j++)
					{
						foreach (var field in formData)
						{
							FieldData cField = field.Clone();
							if (cField.Name.Contains("#"))
							{
								cField.Name = cField.Name + j;
							}
							pageData.Add(cField);
						}
					}
					pages.Add(pageData);
				}
			}
			else
			{
				// counter alternates 1, 2, 1, 2 across forms because it resets after every second
				// one.
				int counter = 1;
				List<FieldData> page = new List<FieldData>();
				foreach (List<FieldData> formData in data)
				{
					foreach (var field in formData)
					{
						FieldData cField = field.Clone();
						if (cField.Name.Contains("#"))
						{
							cField.Name = cField.Name + counter;
						}
						page.Add(cField);
					}
					if (counter >= numberOfFormsPerPage)
					{
						pages.Add(page);
						counter = 0;
						page = new List<FieldData>();
					}
					counter++;
				}
				// if there are some extra forms
				if (page.Count > 0)
				{
					// An odd form count leaves a final page that has slot 1 filled and slot 2
					// empty.
					pages.Add(page);
				}
			}
			return pages;
		}

	}
}
