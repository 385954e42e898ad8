namespace Site
{
    public partial class CrudComunidades
    {
        protected global::System.Web.UI.WebControls.DropDownList DdlEntidadesExistentes;
        protected global::System.Web.UI.WebControls.TextBox TxtNombre;
        protected global::System.Web.UI.WebControls.DropDownList DdlProvincias;
        protected global::System.Web.UI.WebControls.DropDownList DdlMunicipios;
        protected global::System.Web.UI.WebControls.DropDownList DdlLocalidades;
        protected global::System.Web.UI.WebControls.TextBox TxtDescripcion;
        protected global::System.Web.UI.WebControls.TextBox TxtLink;
        protected global::System.Web.UI.WebControls.TextBox TxtContacto1;
        protected global::System.Web.UI.WebControls.TextBox TxtContacto3;
        protected global::System.Web.UI.WebControls.TextBox TxtContacto4;
        protected global::System.Web.UI.WebControls.TextBox TxtContacto2;
        protected global::System.Web.UI.WebControls.FileUpload FileUploadImagen;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl LabelImageUpload;
        protected global::System.Web.UI.HtmlControls.HtmlImage imgPreview;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl DivEstadoEntidad;
        protected global::System.Web.UI.WebControls.DropDownList DdlEstado;
        protected global::System.Web.UI.WebControls.Button BtnAgregar;
        protected global::System.Web.UI.WebControls.Button BtnModificar;
        protected global::System.Web.UI.WebControls.Button BtnCancelar;
        protected global::System.Web.UI.WebControls.HiddenField hfSuccess;
        protected global::System.Web.UI.WebControls.HiddenField hfWarning;
        protected global::System.Web.UI.WebControls.HiddenField hfError;
    }
}
