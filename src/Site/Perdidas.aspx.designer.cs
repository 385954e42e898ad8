namespace Site
{
    public partial class Perdidas
    {
        protected global::System.Web.UI.WebControls.TextBox TxtBuscar;

        protected global::System.Web.UI.WebControls.Button BtnBuscar;

        protected global::System.Web.UI.WebControls.Button BtnMostrarTodas;

        protected global::System.Web.UI.WebControls.Label LblTotalMascotas;

        protected global::System.Web.UI.WebControls.Label LblResultadosBusqueda;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divFiltroProvincia;

        protected global::System.Web.UI.WebControls.DropDownList DdlFiltroProvincia;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divFiltroLocalidad;

        protected global::System.Web.UI.WebControls.DropDownList DdlFiltroLocalidad;

        protected global::System.Web.UI.WebControls.Button BtnMostrarDesplegableProvincias;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divFiltroUbicacionSeleccionada;

        protected global::System.Web.UI.WebControls.Label LblUbicacionSeleccionada;

        protected global::System.Web.UI.WebControls.DropDownList DdlEspecies;

        protected global::System.Web.UI.WebControls.DropDownList DdlSexos;

        protected global::System.Web.UI.WebControls.DropDownList DdlEdades;

        protected global::System.Web.UI.WebControls.DropDownList DdlTamaños;

        protected global::System.Web.UI.WebControls.Button BtnLimpiarFiltros;

        protected global::System.Web.UI.WebControls.Button BtnFiltrar;

        protected global::System.Web.UI.WebControls.Repeater RepeaterMascotas;

        protected global::System.Web.UI.WebControls.HiddenField hfSuccess;

        protected global::System.Web.UI.WebControls.HiddenField hfWarning;

        protected global::System.Web.UI.WebControls.HiddenField hfError;
    }
}
