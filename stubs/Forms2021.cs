// Stand-in for the host tax program that loads these layouts: its 2021 form records.
using System.Collections.Generic;
using System.Linq;
using FireFormInterfaces;

namespace FireFormInterfaces.Forms2021
{
    public interface I_1096 { }
    public interface I_1098 { }
    public interface I_1098_T { }
    public interface I_1099_B { }
    public interface I_1099_C { }
    public interface I_1099_DIV { }
    public interface I_1099_INT { }
    public interface I_1099_MISC { }
    public interface I_1099_NEC { }
    public interface I_1099_R { }
    public interface I_1099_S { }
    public interface IW_2 { }
}

namespace FireFormData
{
    /// <summary>
    /// One form record: its values by field name ("RecipientName#").
    /// </summary>
    public abstract class FormRecord
    {
        public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>();

        public List<FieldData> ToFieldData() => Fields.Select(f => new FieldData(f.Key, f.Value)).ToList();
    }
}

namespace FireFormData.Forms2021
{
    using FireFormInterfaces.Forms2021;

    public class _1096 : FormRecord, I_1096 { }
    public class _1098 : FormRecord, I_1098 { }
    public class _1098_T : FormRecord, I_1098_T { }
    public class _1099_B : FormRecord, I_1099_B { }
    public class _1099_C : FormRecord, I_1099_C { }
    public class _1099_DIV : FormRecord, I_1099_DIV { }
    public class _1099_INT : FormRecord, I_1099_INT { }
    public class _1099_MISC : FormRecord, I_1099_MISC { }
    public class _1099_NEC : FormRecord, I_1099_NEC { }
    public class _1099_R : FormRecord, I_1099_R { }
    public class _1099_S : FormRecord, I_1099_S { }
    public class W_2 : FormRecord, IW_2 { }
}
