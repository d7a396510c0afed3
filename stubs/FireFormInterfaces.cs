// Stand-in for the host tax program that loads these layouts: the types it hands them.
using System;
using System.Drawing;

namespace FireFormInterfaces
{
    public interface IPrint
    {
        System.IO.Stream PrintToPDF(System.Collections.Generic.List<object> forms, PrintParameters parameters);
        void Print(System.Collections.Generic.List<object> forms, PrintParameters parameters);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class FormTypeAttribute : Attribute
    {
        public FormTypeAttribute(string formType) { FormType = formType; }
        public string FormType { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class FormYearAttribute : Attribute
    {
        public FormYearAttribute(short year) { Year = year; }
        public short Year { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PrintAttribute : Attribute
    {
        public PrintAttribute(string fileName) { FileName = fileName; }
        public string FileName { get; }
    }

    public class FieldData
    {
        public FieldData(string name, string value) { Name = name; Value = value; }
        public string Name { get; set; }
        public string Value { get; set; }
        public FieldData Clone() => new FieldData(Name, Value);
    }

    public class PrintParameters
    {
        /// <summary>
        /// Each layout tests one name of its own; all of those mean one record in every slot of its page.
        /// </summary>
        public enum FormKindEnum
        {
            Consolidated = 0, Copy = 0, Copy_Recepient = 0, DOUBLE_SIDED = 0, DataEntry_SameRecipientPerPage = 0,
            Filing = 0, FillPerRecipientPerPage = 0, IdenticalRecipients = 0, Informational = 0, MULTIPLE = 0,
            NEW = 0, OneFormPerRecipient = 0, OnePerRecipient = 0, Original = 0, Recipient = 0, Recipient_Copy = 0,
            SameRecipientPerPage = 0, SampleForm = 0, SingleRecipientCopies = 0, USE_ALL_RECIPIENTS_IN_SAME_PAGE = 0,
            Unredacted = 0, W2_SameInformationForAllRecipientsPerPage = 0,
            DifferentRecipientsPerPage = 1,
        }

        /// <summary>
        /// Each layout tests one name of its own; all of those mean the form's text labels are printed.
        /// </summary>
        public enum PrintTypeEnum
        {
            Acrobat = 0, Batch = 0, Checking = 0, CreateTestPage = 0, DIRECT = 0, DISPLAY_HIDE_DATA = 0, Data_Only = 0,
            ElectronicallyPreparedForm = 0, FILL = 0, Fillable = 0, FormatForPrinting = 0, GenerateLocksForFormFields = 0,
            IRSEfile = 0, InkSaver = 0, Normal = 0, Original = 0, Overlay = 0, Physical = 0, Print = 0, PrintFullForm = 0,
            Screen = 0,
            PrePrintedForm = 1,
        }

        public FormKindEnum FormKind { get; set; }
        public PrintTypeEnum PrintType { get; set; }
        public bool IsDraft { get; set; }
        public PointF PrePrintedOffset { get; set; }
        public SizeF PrePrintedSizeOffset { get; set; }
    }
}
