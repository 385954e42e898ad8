using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Site
{
    /// <summary>
    /// FileUpload that takes several files. Mono's System.Web, which serves the site on Linux, has no
    /// FileUpload.AllowMultiple nor PostedFiles; this control renders "multiple" and lists every file
    /// posted under its name, as PostedFiles does on .NET Framework 4.5 and later.
    /// </summary>
    public class SubidaArchivos : FileUpload
    {
        public new IList<HttpPostedFile> PostedFiles
        {
            get
            {
                HttpFileCollection archivos = Page.Request.Files;
                return Enumerable.Range(0, archivos.Count)
                    .Where(i => archivos.GetKey(i) == UniqueID && archivos[i].FileName != "")
                    .Select(i => archivos[i]).ToList();
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute("multiple", "multiple");
            base.AddAttributesToRender(writer);
        }
    }
}
