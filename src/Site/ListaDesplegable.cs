using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web.UI.WebControls;

namespace Site
{
    /// <summary>
    /// DropDownList that selects by value and loads its posted value as .NET Framework does. Mono's
    /// System.Web, which serves the site on Linux, keeps every SelectedIndex and SelectedValue ever set
    /// and re-applies both on the next DataBind, throwing "SelectedIndex and SelectedValue are mutually
    /// exclusive" when a posted list is cleared and rebound. It also reads the field names of a
    /// multipart/form-data post as Latin-1, so a list whose ID is not ASCII (DdlTamaño) finds no value
    /// under its own name; such a list asks for its post data and reads it under the name as Mono
    /// decodes it. Web.config maps every asp:DropDownList to this class.
    /// </summary>
    public class ListaDesplegable : DropDownList
    {
        public override string SelectedValue
        {
            get { return base.SelectedValue; }
            set
            {
                ListItem item = Items.FindByValue(value ?? "");
                base.SelectedValue = item == null ? value : null;
                base.SelectedIndex = item == null ? -1 : Items.IndexOf(item);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (UniqueID.Any(c => c > 127)) Page.RegisterRequiresPostBack(this);
        }

        protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string valor = postCollection[postDataKey] ?? postCollection[Encoding.GetEncoding("iso-8859-1").GetString(Encoding.UTF8.GetBytes(postDataKey))];
            return valor != null && base.LoadPostData(postDataKey, new NameValueCollection { { postDataKey, valor } });
        }
    }
}
