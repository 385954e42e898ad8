using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Negocio;

namespace Site
{
    public class SiteMaster : MasterPage
    {
        protected HtmlForm form1;
        protected HtmlGenericControl DivLogo;
        protected HtmlAnchor EnlaceIndexNavbar;
        protected HtmlAnchor EnlaceAdopcionNavbar;
        protected HtmlAnchor EnlaceTransitosNavbar;
        protected HtmlAnchor EnlacePerdidasNavbar;
        protected HtmlAnchor EnlaceMisMascotasNavbar;
        protected HtmlAnchor EnlaceDonacionesNavbar;
        protected HtmlGenericControl DivLogin;
        protected HtmlImage userImg;
        /// <summary>
        /// Admin-only entries that VisibilidadBtnLogin shows only for the same user ID that
        /// Reportes admits.
        /// </summary>
        protected HtmlGenericControl BtnReportes;
        protected HtmlGenericControl BtnCrudEntidadesDonaciones;
        protected Button BtnLogout;
        protected HtmlAnchor EnlaceIndexMenu;
        protected HtmlAnchor EnlaceAdopcionMenu;
        protected HtmlAnchor EnlaceTransitosMenu;
        protected HtmlAnchor EnlacePerdidasMenu;
        protected HtmlAnchor EnlaceMisMascotasMenu;
        protected HtmlAnchor EnlaceDonacionesMenu;
        protected ContentPlaceHolder MainContent;
        protected HtmlGenericControl Footer;
        protected Label YearCopyright;
        protected HtmlGenericControl DivHelp;
        /// <summary>
        /// Each holds at most one message text for the rendered page, and a later step of Page_Load
        /// overwrites an earlier one in the same field.
        /// </summary>
        protected HiddenField hfSuccessMaster;
        protected HiddenField hfWarningMaster;
        protected HiddenField hfErrorMaster;

        /// <summary>
        /// Stays empty until VisibilidadElementosSegunPaginaActual stores the URL.
        /// EliminarVariablesSessionSegunPaginaActual reads it, so it must run after that method.
        /// With the empty value no Contains test matches, and every section's keys are removed.
        /// </summary>
        private string UrlActual = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            // RateLimitingIp returns true on every call, so Page_Load always takes the else
            // branch.
            if(RateLimitingIp() == false)
            {
                Response.Redirect("Inicio.aspx");
            }
            else 
            { 
                CargarYearCopyright();
                VisibilidadElementosSegunPaginaActual();
                // Depends on UrlActual set by the line above. Content pages load before their
                // master page, so a content page's own Page_Load has already run when these keys
                // are removed.
                EliminarVariablesSessionSegunPaginaActual();
                VisibilidadBtnLogin();
                // ValidarReportes writes hfWarningMaster before the two Verificar methods run. A
                // warning either of them sets replaces the rejection text in the same response.
                ValidarReportes();
                VerificarMensajeAyuda();
                VerificarMensajeAlerta();
            }
        }

        private bool RateLimitingIp()
        {
            return true;
        }

        /// <summary>
        /// Handles the help-form outcome: the success text is copied from the session as given, and
        /// a cancellation gets a fixed warning. With both flags set, only the success shows and the
        /// cancel flag stays for the next load.
        /// </summary>
        private void VerificarMensajeAyuda()
        {
            if (Session["MailAyudaOk"] != null)
            {
                hfSuccessMaster.Value = Session["MailAyudaOk"].ToString();
                Session.Remove("MailAyudaOk");
            }else if (Session["MensajeAyudaCancelado"] != null)
            {
                hfWarningMaster.Value = "Su mensaje NO ha sido enviado.";
                Session.Remove("MensajeAyudaCancelado");
            }
        }

        /// <summary>
        /// Runs after VerificarMensajeAyuda, so this warning replaces a help cancellation warning
        /// set in the same load.
        /// </summary>
        private void VerificarMensajeAlerta() 
        {
            if (Session["MensajeWarning"] != null)
            {
                hfWarningMaster.Value = Session["MensajeWarning"].ToString();
                Session.Remove("MensajeWarning");
            }
        }

        /// <summary>
        /// Reads the flags that Reportes.aspx sets. A true EjecucionReportes is removed with no
        /// message, and a false one sets the error text. MensajeRechazo is checked only when
        /// EjecucionReportes is absent, so with both present this load shows the error and the
        /// rejection warning waits for the next load.
        /// </summary>
        private void ValidarReportes()
        {
            if (Session["EjecucionReportes"] != null)
            {
                if ((bool)Session["EjecucionReportes"] == false)
                {
                    hfErrorMaster.Value = "Error al ejecutar Reportes.";
                }
                Session.Remove("EjecucionReportes");
            }
            else if (Session["MensajeRechazo"] != null)
            {
                hfWarningMaster.Value = "No tiene permisos para acceder este sitio.";
                Session.Remove("MensajeRechazo");
            }
        }

        /// <summary>
        /// Logs out when the query string has a Logout key, whatever its value.
        /// </summary>
        private void ValidarLogout()
        {
            if (Request.QueryString["Logout"] != null)
                Logout();
        }

        /// <summary>
        /// Takes the year from the server clock.
        /// </summary>
        private void CargarYearCopyright() => YearCopyright.Text = DateTime.Now.Year.ToString();

        private void VisibilidadElementosSegunPaginaActual()
        {
            // Border drawn under the current section's link, applied to both the navbar copy and
            // the menu copy.
            string estiloProceso = "1px solid #3335";
            DivHelp.Style.Add("display", "flex");
            Footer.Style.Add("display", "flex");

            // The MisMascotas links are hidden first and shown only when Session["Login"] is null.
            // Style.Add on an existing key replaces its value.
            EnlaceMisMascotasNavbar.Style.Add("display", "none");
            EnlaceMisMascotasMenu.Style.Add("display", "none");
            if (Session["Login"] == null)
            {
                EnlaceMisMascotasNavbar.Style.Add("display", "flex");
                EnlaceMisMascotasMenu.Style.Add("display", "flex");
            }

            // AbsoluteUri holds the scheme, host, path and query, and the else-if chain takes the
            // first match. For a path of /Transitos.aspx, only the Transitos links get the border.
            UrlActual = ObtenerUrlPaginaActual();

            if (UrlActual.Contains("/Inicio"))
            {
                EnlaceIndexNavbar.Style.Add("border-bottom", estiloProceso);
                EnlaceIndexMenu.Style.Add("border-bottom", estiloProceso);
            }
            else if (UrlActual.Contains("/Adopcion"))
            {
                EnlaceAdopcionNavbar.Style.Add("border-bottom", estiloProceso);
                EnlaceAdopcionMenu.Style.Add("border-bottom", estiloProceso);
            }
            else if (UrlActual.Contains("/Transitos"))
            {
                EnlaceTransitosNavbar.Style.Add("border-bottom", estiloProceso);
                EnlaceTransitosMenu.Style.Add("border-bottom", estiloProceso);
            }
            else if (UrlActual.Contains("/Perdidas"))
            {
                EnlacePerdidasNavbar.Style.Add("border-bottom", estiloProceso);
                EnlacePerdidasMenu.Style.Add("border-bottom", estiloProceso);
            }
            else if (UrlActual.Contains("/DetalleMascota"))
            {
                // Request.QueryString returns the decoded value, so an encoded ó still compares
                // equal to the accented literals. A missing origen, or any other value, leaves no
                // link marked.
                if (Request.QueryString["origen"] != null)
                {
                    string origen = Request.QueryString["origen"];
                    if (origen == "Adopción")
                    {
                        EnlaceAdopcionNavbar.Style.Add("border-bottom", estiloProceso);
                        EnlaceAdopcionMenu.Style.Add("border-bottom", estiloProceso);
                    }
                    if (origen == "Tránsitos")
                    {
                        EnlaceTransitosNavbar.Style.Add("border-bottom", estiloProceso);
                        EnlaceTransitosMenu.Style.Add("border-bottom", estiloProceso);
                    }
                    if (origen == "Perdidas")
                    {
                        EnlacePerdidasNavbar.Style.Add("border-bottom", estiloProceso);
                        EnlacePerdidasMenu.Style.Add("border-bottom", estiloProceso);
                    }
                }
            }
            else if (UrlActual.Contains("/Comunidad"))
            {
                EnlaceDonacionesNavbar.Style.Add("border-bottom", estiloProceso);
                EnlaceDonacionesMenu.Style.Add("border-bottom", estiloProceso);
            }
            else if (UrlActual.Contains("/Ayuda"))
            {
                // Hides the help pane on the help page itself.
                DivHelp.Style.Add("display", "none");
            }
            else if (UrlActual.Contains("/MisPublicaciones"))
            {
                EnlaceMisMascotasNavbar.Style.Add("border-bottom", estiloProceso);
                EnlaceMisMascotasMenu.Style.Add("border-bottom", estiloProceso);

                // Without a login, MisPublicaciones also hides the footer and the help pane, which
                // were set to flex at the start of this method.
                if (Session["Login"] == null)
                {
                    Footer.Style.Add("display", "none");
                    DivHelp.Style.Add("display", "none");
                }
            }
        }

        /// <summary>
        /// Each branch keeps the session keys of the section the URL names and removes the other
        /// sections' lists and province and locality filters. The MisPublicaciones branch keeps its
        /// own two keys. Any URL that no branch matches, such as Inicio or DetalleMascota, removes
        /// every key in the set.
        /// </summary>
        private void EliminarVariablesSessionSegunPaginaActual()
        {
            if (UrlActual.Contains("/Adopcion"))
            {
                Session.Remove("ListaMascotasFiltradaTransitos");
                Session.Remove("ListadoMascotasTransitos");
                Session.Remove("FiltroProvinciaTransitosSeleccionada");
                Session.Remove("FiltroLocalidadTransitosSeleccionada");

                Session.Remove("ListaMascotasFiltradaPerdidas");
                Session.Remove("ListadoMascotasPerdidas");
                Session.Remove("FiltroProvinciaPerdidasSeleccionada");
                Session.Remove("FiltroLocalidadPerdidasSeleccionada");

                Session.Remove("ListaEntidadesFiltrada");
                Session.Remove("ListadoEntidadesCompleto");
                Session.Remove("FiltroProvinciaEntidadesSeleccionada");
                Session.Remove("FiltroLocalidadEntidadesSeleccionada");

                Session.Remove("LocalidadSeleccionadaMisPublicaciones");
                Session.Remove("MascotaModificar");
            }
            else if (UrlActual.Contains("/Transitos"))
            {
                Session.Remove("ListaMascotasFiltradaAdopcion");
                Session.Remove("ListadoMascotasAdopcion");
                Session.Remove("FiltroProvinciaAdopcionSeleccionada");
                Session.Remove("FiltroLocalidadAdopcionSeleccionada");

                Session.Remove("ListaMascotasFiltradaPerdidas");
                Session.Remove("ListadoMascotasPerdidas");
                Session.Remove("FiltroProvinciaPerdidasSeleccionada");
                Session.Remove("FiltroLocalidadPerdidasSeleccionada");

                Session.Remove("ListaEntidadesFiltrada");
                Session.Remove("ListadoEntidadesCompleto");
                Session.Remove("FiltroProvinciaEntidadesSeleccionada");
                Session.Remove("FiltroLocalidadEntidadesSeleccionada");

                Session.Remove("LocalidadSeleccionadaMisPublicaciones");
                Session.Remove("MascotaModificar");
            }
            else if (UrlActual.Contains("/Perdidas"))
            {
                Session.Remove("ListaMascotasFiltradaAdopcion");
                Session.Remove("ListadoMascotasAdopcion");
                Session.Remove("FiltroProvinciaAdopcionSeleccionada");
                Session.Remove("FiltroLocalidadAdopcionSeleccionada");

                Session.Remove("ListaMascotasFiltradaTransitos");
                Session.Remove("ListadoMascotasTransitos");
                Session.Remove("FiltroProvinciaTransitosSeleccionada");
                Session.Remove("FiltroLocalidadTransitosSeleccionada");

                Session.Remove("ListaEntidadesFiltrada");
                Session.Remove("ListadoEntidadesCompleto");
                Session.Remove("FiltroProvinciaEntidadesSeleccionada");
                Session.Remove("FiltroLocalidadEntidadesSeleccionada");

                Session.Remove("LocalidadSeleccionadaMisPublicaciones");
                Session.Remove("MascotaModificar");
            }
            else if (UrlActual.Contains("/Comunidad"))
            {
                Session.Remove("ListaMascotasFiltradaAdopcion");
                Session.Remove("ListadoMascotasAdopcion");
                Session.Remove("FiltroProvinciaAdopcionSeleccionada");
                Session.Remove("FiltroLocalidadAdopcionSeleccionada");

                Session.Remove("ListaMascotasFiltradaTransitos");
                Session.Remove("ListadoMascotasTransitos");
                Session.Remove("FiltroProvinciaTransitosSeleccionada");
                Session.Remove("FiltroLocalidadTransitosSeleccionada");

                Session.Remove("ListaMascotasFiltradaPerdidas");
                Session.Remove("ListadoMascotasPerdidas");
                Session.Remove("FiltroProvinciaPerdidasSeleccionada");
                Session.Remove("FiltroLocalidadPerdidasSeleccionada");

                Session.Remove("LocalidadSeleccionadaMisPublicaciones");
                Session.Remove("MascotaModificar");
            }
            else if (UrlActual.Contains("/MisPublicaciones"))
            {
                Session.Remove("ListaMascotasFiltradaAdopcion");
                Session.Remove("ListadoMascotasAdopcion");
                Session.Remove("FiltroProvinciaAdopcionSeleccionada");
                Session.Remove("FiltroLocalidadAdopcionSeleccionada");

                Session.Remove("ListaMascotasFiltradaTransitos");
                Session.Remove("ListadoMascotasTransitos");
                Session.Remove("FiltroProvinciaTransitosSeleccionada");
                Session.Remove("FiltroLocalidadTransitosSeleccionada");

                Session.Remove("ListaMascotasFiltradaPerdidas");
                Session.Remove("ListadoMascotasPerdidas");
                Session.Remove("FiltroProvinciaPerdidasSeleccionada");
                Session.Remove("FiltroLocalidadPerdidasSeleccionada");

                Session.Remove("ListaEntidadesFiltrada");
                Session.Remove("ListadoEntidadesCompleto");
                Session.Remove("FiltroProvinciaEntidadesSeleccionada");
                Session.Remove("FiltroLocalidadEntidadesSeleccionada");
            }
            else
            {
                Session.Remove("ListaMascotasFiltradaAdopcion");
                Session.Remove("ListadoMascotasAdopcion");
                Session.Remove("FiltroProvinciaAdopcionSeleccionada");
                Session.Remove("FiltroLocalidadAdopcionSeleccionada");

                Session.Remove("ListaMascotasFiltradaTransitos");
                Session.Remove("ListadoMascotasTransitos");
                Session.Remove("FiltroProvinciaTransitosSeleccionada");
                Session.Remove("FiltroLocalidadTransitosSeleccionada");

                Session.Remove("ListaMascotasFiltradaPerdidas");
                Session.Remove("ListadoMascotasPerdidas");
                Session.Remove("FiltroProvinciaPerdidasSeleccionada");
                Session.Remove("FiltroLocalidadPerdidasSeleccionada");

                Session.Remove("ListaEntidadesFiltrada");
                Session.Remove("ListadoEntidadesCompleto");
                Session.Remove("FiltroProvinciaEntidadesSeleccionada");
                Session.Remove("FiltroLocalidadEntidadesSeleccionada");

                Session.Remove("LocalidadSeleccionadaMisPublicaciones");
                Session.Remove("MascotaModificar");
            }
        }

        /// <summary>
        /// Returns the full request URL, including the query string.
        /// </summary>
        public string ObtenerUrlPaginaActual() => HttpContext.Current.Request.Url.AbsoluteUri;

        /// <summary>
        /// The login area and both admin buttons start hidden and are reopened by the checks below.
        /// The admin buttons also get Visible = false, so they are not rendered at all for other
        /// users.
        /// </summary>
        private void VisibilidadBtnLogin()
        {
            DivLogin.Style.Add("display", "none");
            if (Session["Login"] != null)
            {
                DivLogin.Style.Add("display", "flex");
                if (Session["Usuario"] != null)
                {
                    // Path.Combine with a single argument returns it unchanged, so the image
                    // source is the user's Imagen value as stored.
                    userImg.Src = Path.Combine(((Dominio.Usuario)Session["Usuario"]).Imagen);
                }

                BtnCrudEntidadesDonaciones.Style.Add("display", "none");
                BtnCrudEntidadesDonaciones.Visible = false;

                BtnReportes.Style.Add("display", "none");
                BtnReportes.Visible = false;

                // Uses the same ID literal that Reportes.Page_Load checks, so only that user sees
                // the report and entity buttons.
                if (Session["Usuario"] != null && ((Dominio.Usuario)Session["Usuario"]).ID == "100000000000000000001")
                {
                    BtnCrudEntidadesDonaciones.Style.Add("display", "flex");
                    BtnCrudEntidadesDonaciones.Visible = true;

                    BtnReportes.Style.Add("display", "flex");
                    BtnReportes.Visible = true;
                }
            }
        }

        /// <summary>
        /// Removes only the login-related keys; section lists and filters stay in the session.
        /// </summary>
        private void RemoverSessions()
        {
            Session.Remove("Login");
            Session.Remove("Email");
            Session.Remove("Name");
            Session.Remove("Picture");
            Session.Remove("IdCliente");
            Session.Remove("Usuario");
        }

        /// <summary>
        /// Performs the same steps as BtnLogout_Click.
        /// </summary>
        private void Logout()
        {
            RemoverSessions();
            VisibilidadBtnLogin();
            hfWarningMaster.Value = "Se ha cerrado su sesión";
            EnlaceMisMascotasNavbar.Style.Add("display", "flex");
        }

        protected void BtnLoginCancelar_Click(object sender, EventArgs e)
        {
            RemoverSessions();
            // Redirect ends the response here, so nothing after it in this request runs.
            Response.Redirect("Inicio.aspx");
        }

        protected void BtnLogout_Click(object sender, EventArgs e)
        {
            // Postback events fire after Page_Load, which already showed the login area for the
            // signed-in user. Calling VisibilidadBtnLogin again after removing the keys hides it
            // in this response.
            RemoverSessions();
            VisibilidadBtnLogin();
            hfWarningMaster.Value = "Se ha cerrado su sesión";
            // Page_Load hid both MisMascotas links while the user was logged in, and this line
            // turns the navbar one back on for the response.
            EnlaceMisMascotasNavbar.Style.Add("display", "flex");
        }
    }
}
