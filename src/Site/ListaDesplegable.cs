using System.Web.UI.WebControls;

namespace Site
{
    /// <summary>
    /// DropDownList that selects by value as .NET Framework does. Mono's System.Web, which serves the
    /// site on Linux, keeps every SelectedIndex and SelectedValue ever set and re-applies both on the
    /// next DataBind, throwing "SelectedIndex and SelectedValue are mutually exclusive" when a posted
    /// list is cleared and rebound. Web.config maps every asp:DropDownList to this class.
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
    }
}
