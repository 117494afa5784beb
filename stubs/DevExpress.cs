// Stand-in for the DevExpress ASPx controls (a paid library that no registry serves):
// plain System.Web controls with only the members that HQ_LineNotify and its markup use.
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxEditors
{
    public class ASPxComboBox : DropDownList
    {
        public string TextField { get { return DataTextField; } set { DataTextField = value; } }
        public string ValueField { get { return DataValueField; } set { DataValueField = value; } }
    }

    public class ASPxMemo : TextBox
    {
        public ASPxMemo() { TextMode = TextBoxMode.MultiLine; }
    }

    public class ASPxTextBox : TextBox { }

    public class ASPxButton : Button { }
}

namespace DevExpress.Web.ASPxTabControl
{
    public class ASPxPageControl : Panel { }
}
