namespace Site
{
    public partial class Comunidad
    {
        protected global::System.Web.UI.WebControls.TextBox TxtBuscar;

        protected global::System.Web.UI.WebControls.Button BtnBuscar;

        protected global::System.Web.UI.WebControls.Button BtnMostrarTodas;

        protected global::System.Web.UI.WebControls.Label LblTotalEntidades;

        protected global::System.Web.UI.WebControls.Label LblResultadosBusqueda;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divFiltroProvincia;

        protected global::System.Web.UI.WebControls.DropDownList DdlFiltroProvincia;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divFiltroLocalidad;

        protected global::System.Web.UI.WebControls.DropDownList DdlFiltroLocalidad;

        protected global::System.Web.UI.WebControls.Button BtnMostrarDesplegableProvincias;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divFiltroUbicacionSeleccionada;

        protected global::System.Web.UI.WebControls.Label LblUbicacionSeleccionada;

        protected global::System.Web.UI.WebControls.Repeater RepeaterEntidades;

        protected global::System.Web.UI.WebControls.HiddenField hfSuccess;

        protected global::System.Web.UI.WebControls.HiddenField hfWarning;

        protected global::System.Web.UI.WebControls.HiddenField hfError;
    }
}
