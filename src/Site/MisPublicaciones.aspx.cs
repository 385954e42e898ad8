/*
 * Serves the page where a signed-in user manages their own pet posts: Google sign-in, listing
 * active posts by section with counts and keyword search, and adding, editing or withdrawing posts
 * with their images. Page_Load handles login first, copies one-shot Session messages into hidden
 * fields, and while a post is being edited rebuilds its image list on each postback. Confirming
 * moves form values through CargarDatosMascota into the shared mascota field, then through
 * ValidarImagenes, ValidarDatos and SubirImagenesServidor, before the Negocio classes store them.
 * A cascading province, municipality and locality picker keeps its result in Session, and a
 * successful save redirects so the next GET shows its message.
 */
using Dominio;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;


namespace Site
{
    public partial class MisPublicaciones : System.Web.UI.Page
    {
        /// <summary>
        /// Working copy of the post for the current request. Handlers fill it from the form or from
        /// the database and pass it on to the validators and the Negocio calls. ASP.NET creates a
        /// new page object for every request, so this field starts as a fresh Mascota on each
        /// postback and never carries data between requests.
        /// </summary>
        private Dominio.Mascota mascota = new Dominio.Mascota();
        /// <summary>
        /// One business-layer object per entity or lookup table. Each one is created together with
        /// the page, so every request works with new instances.
        /// </summary>
        private Negocio.MascotaDB mascotaDB = new Negocio.MascotaDB();
        private Negocio.Seccion_MascotaDB seccionDB = new Negocio.Seccion_MascotaDB();
        private Negocio.Comportamiento_MascotaDB comportamientoDB = new Negocio.Comportamiento_MascotaDB();
        private Negocio.Sexo_MascotaDB sexoDB = new Negocio.Sexo_MascotaDB();
        private Negocio.Tamaño_MascotaDB tamañoDB = new Negocio.Tamaño_MascotaDB();
        private Negocio.Especie_MascotaDB especieDB = new Negocio.Especie_MascotaDB();
        private Negocio.Edad_MascotaDB edadDB = new Negocio.Edad_MascotaDB();
        /// <summary>
        /// Active posts of the session user. CargarMascotasUsuario fills it and the three section
        /// loaders then filter it; until that call it is an empty list.
        /// </summary>
        private List<Dominio.Mascota> listaMascotas = new List<Dominio.Mascota>();
        private Negocio.UsuarioDB usuarioDB = new Negocio.UsuarioDB();
        private Dominio.Usuario usuario = new Dominio.Usuario();
        private Negocio.UbicacionDB ubicacionDB = new Negocio.UbicacionDB();
        private Negocio.Vacuna_MascotaDB vacunaMascotaDB = new Negocio.Vacuna_MascotaDB();
        
        /// <summary>
        /// Login handling runs first so the form is hidden and the user name shown before anything
        /// else. All remaining work runs only when UsuarioEstaLogueado holds, so a visitor without
        /// a session user sees just the login form.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            ValidarLogin();
            if (UsuarioEstaLogueado())
            {
                // Messages written to Session just before a redirect are copied into hidden fields
                // for the client and then removed, so each one shows exactly once.
                if (Session["SuccessMessage"] != null)
                {
                    hfSuccess.Value = Session["SuccessMessage"].ToString();
                    Session.Remove("SuccessMessage");
                }
                // SuccessMessage2 carries the withdrawal message that EliminarPublicacion stores
                // before its redirect.
                if (Session["SuccessMessage2"] != null)
                {
                    hfSuccess2.Value = Session["SuccessMessage2"].ToString();
                    Session.Remove("SuccessMessage2");
                }
                // Lists and dropdowns load only on the first GET. A pending success message from a
                // confirmed add or edit is handled before the posts are loaded.
                if (!IsPostBack)
                {
                    ValidarMensajeExitoAgregarModificarPublicacion();
                    CargarMascotasUsuario();
                    CargarDesplegablesAdopcion();
                }
                else if(Session["MascotaModificar"] != null)
                {
                    // The image items of a post under edit are Literal controls added in code, and
                    // ASP.NET does not recreate such dynamic controls on postback. They are
                    // therefore rebuilt from the Session copy on every postback while an edit is
                    // open.
                    CargarImagenesExistentesModificarPublicacion((Dominio.Mascota)Session["MascotaModificar"]); 
                }               
                // A link carrying both IdMascota and Accion asks for a withdrawal.
                // EliminarPublicacion checks ownership and the session token, and it ends in a
                // redirect either way.
                if (Request.QueryString["IdMascota"] != null && Request.QueryString["Accion"] != null)
                {
                    EliminarPublicacion();
                }
                // CancelarPublicacion in the query string resets the form and Session state. The
                // redirect to the bare page then drops the parameter, so a refresh does not cancel
                // again.
                if(Request.QueryString["CancelarPublicacion"] != null)
                {
                    CancelarAgregarModificarPublicacion();
                    Response.Redirect("MisPublicaciones.aspx");
                }
            }
        }

        //Mensaje Success
        private void ValidarMensajeExitoAgregarModificarPublicacion()
        {
            // Runs on the GET that follows a successful confirm. BtnConfirmar_Click leaves
            // MensajeExito and AccionRealizada in Session. This method puts the page back into its
            // main-menu state, reloads the posts and their counts, and sends the text to hfSuccess
            // for an add or to hfSuccess3 for an edit.
            if(Session["MensajeExito"] != null)
            {
                string accion = Session["AccionRealizada"]?.ToString();
                DisponibilidadBtnMenuPrincipal(true);
                LblTitleSection.Visible = false;
                sectionMenuPrincipal.Visible = true;
                sectionCrud.Visible = false;
                BtnConfirmar.Visible = false;
                BtnCancelar.Visible = false;
                BtnAgregar.Enabled = true;
                CargarMascotasUsuario();
                // This call also removes MascotaModificar and empties the image hidden fields, so
                // the next Nuevo Post starts without the previous images.
                LimpiarImagenesPreexistentes();
                if(accion == "Agregar")
                {
                    hfSuccess.Value = Session["MensajeExito"].ToString();
                }
                if (accion == "Modificar")
                {
                    hfSuccess3.Value = Session["MensajeExito"].ToString();
                    // After an edit the form values and the Session copy of the edited post are
                    // dropped, so Page_Load stops rebuilding its images.
                    BorrarCampos();
                    Session.Remove("MascotaModificar");
                }
                Session.Remove("MensajeExito");
                Session.Remove("AccionRealizada");
                // The saved locality is removed, so DdlSeccionPublicar_SelectedIndexChanged keeps
                // the form closed until a new location is chosen.
                Session.Remove("LocalidadSeleccionadaMisPublicaciones");
            }
        }


        //Configuraciones para login
        private void ValidarLogin()
        {
            // The login form is shown by default and is hidden only once a session user exists. A
            // GToken in the query string goes to ValidarToken, and an empty token falls through to
            // the ordinary logged-in check.
            VisibilidadFormLogin(true);
            string idToken = Request.QueryString["GToken"];
            if (!string.IsNullOrEmpty(idToken))
            {
                if (ValidarToken(idToken))
                {
                    // On success the redirect drops GToken from the address bar. The next request
                    // then finds the session user and hides the form.
                    Response.Redirect("MisPublicaciones.aspx");
                }
                else
                {
                    VisibilidadFormLogin(true);
                }
            }
            else
            {
                if (UsuarioEstaLogueado())
                {
                    VisibilidadFormLogin(false);
                    CargarCamposUsuarioLogueado();
                    DivBanner.Style.Add("display", "flex");
                }
            }
        }
        /// <summary>
        /// Returns a number from 2000 to 3999 as text, because Random.Next excludes its upper
        /// bound.
        /// </summary>
        protected string GetNumRandom()
        {
            Random random = new Random();
            int randomNumber = random.Next(2000, 4000);
            return randomNumber.ToString();
        }

        /// <summary>
        /// Opens the form first by setting display flex and appending the active class, then undoes
        /// both when visibilidad is false. Replace removes every occurrence of active, so the
        /// copies appended by earlier calls are removed as well.
        /// </summary>
        private void VisibilidadFormLogin(bool visibilidad)
        {
            FormLogin.Style.Add("display", "flex");
            FormLogin.Attributes["class"] += " active";
            if (!visibilidad)
            {
                FormLogin.Style.Add("display", "none");
                FormLogin.Attributes["class"] = FormLogin.Attributes["class"].Replace("active", "").Trim();
            }
        }

        //Configuraciones de campos para la sección de publicaciones
        private void ModificarTextoBotonesMenuPrincipal()
        {
            // Resets the section buttons to their plain captions. This drops the counts that
            // CompletarTextoBotonesMenuPrincipal writes while the add or edit form is open.
            BtnAdopcion.Text = "Adopción";
            BtnTransitos.Text = "Tránsitos";
            BtnPerdidas.Text = "Perdidas";
        }
        /// <summary>
        /// Marks at most one section button as active by inserting active after btn-menu-principal
        /// in its CssClass and stripping it from the other two. Any text other than the three
        /// section names, such as the dash passed when the form opens, clears all three.
        /// BtnBuscar_Click later reads these classes to know which section to reload.
        /// </summary>
        private void MostrarBordeSeccionSeleccionada(string seccion)
        {
            // This placeholder text clears all three buttons, the same as the final else branch.
            if (seccion == "Sección a publicar")
            {
                BtnAdopcion.CssClass = BtnAdopcion.CssClass.Replace("active", "").Trim();
                BtnTransitos.CssClass = BtnTransitos.CssClass.Replace("active", "").Trim();
                BtnPerdidas.CssClass = BtnPerdidas.CssClass.Replace("active", "").Trim();
            }
            else
            {
                if(seccion == "Adopción")
                {
                    // Replacing the base class name keeps any other classes on the button and
                    // places active right after it.
                    BtnAdopcion.CssClass = BtnAdopcion.CssClass.Replace("btn-menu-principal", "btn-menu-principal active");
                    BtnTransitos.CssClass = BtnTransitos.CssClass.Replace("active", "").Trim();
                    BtnPerdidas.CssClass = BtnPerdidas.CssClass.Replace("active", "").Trim();
                }
                else
                {
                    if(seccion == "Tránsitos")
                    {
                        BtnTransitos.CssClass = BtnTransitos.CssClass.Replace("btn-menu-principal", "btn-menu-principal active");
                        BtnAdopcion.CssClass = BtnAdopcion.CssClass.Replace("active", "").Trim();
                        BtnPerdidas.CssClass = BtnPerdidas.CssClass.Replace("active", "").Trim();
                    }
                    else
                    {
                        if(seccion == "Perdidas")
                        {
                            BtnPerdidas.CssClass = BtnPerdidas.CssClass.Replace("btn-menu-principal", "btn-menu-principal active");
                            BtnAdopcion.CssClass = BtnAdopcion.CssClass.Replace("active", "").Trim();
                            BtnTransitos.CssClass = BtnTransitos.CssClass.Replace("active", "").Trim();
                        }
                        else
                        {
                            BtnPerdidas.CssClass = BtnPerdidas.CssClass.Replace("active", "").Trim();
                            BtnAdopcion.CssClass = BtnAdopcion.CssClass.Replace("active", "").Trim();
                            BtnTransitos.CssClass = BtnTransitos.CssClass.Replace("active", "").Trim();
                        }
                    }
                }
            }
        }

        //Cargar, Modificar, Confirmar, Cancelar y Eliminar publicaciones
        protected void BtnAdopcion_Click(object sender, EventArgs e)
        {
            CargarMascotasAdopcion();
        }
        /// <summary>
        /// Reloads the user's active posts, which also refreshes the button counts, then binds only
        /// those whose section description is exactly Adopción to RepeaterMascotas. If the user has
        /// no active posts at all, or none in this section, the list area is hidden and hfWarning
        /// gets the text instead. The search box is cleared each time, so an old filter is not
        /// mixed with the new section.
        /// </summary>
        private void CargarMascotasAdopcion()
        {
            if (CargarMascotasUsuario())
            {
                BorrarCamposBusqueda();
                sectionCrud.Visible = true;
                sectionCampos.Visible = false;
                MostrarBordeSeccionSeleccionada("Adopción");
                sectionPublicaciones.Visible = true;
                sectionCrud.Visible = true;
                sectionCampos.Visible = false;
                List<Dominio.Mascota> listaMascotasAdopcion = new List<Dominio.Mascota>();
                foreach (Dominio.Mascota mascota in listaMascotas)
                {
                    // The match is on exact description text. A post made with the combined option
                    // shows here because ConfirmarAgregar stored it as a separate Adopción record.
                    if (mascota.Seccion.Descripcion == "Adopción")
                    {
                        listaMascotasAdopcion.Add(mascota);
                    }
                }
                // A user whose posts are all in other sections ends here, not in the outer else
                // branch.
                if (listaMascotasAdopcion.Count == 0)
                {
                    sectionPublicaciones.Visible = false;
                    sectionCrud.Visible = false;
                    hfWarning.Value = "Su Usuario no poseé Mascotas en búsqueda de Adopción publicadas.";
                }
                else
                {
                    RepeaterMascotas.DataSource = listaMascotasAdopcion;
                    RepeaterMascotas.DataBind();

                    // Example: three matching posts give Tiene 3 publicaciones de Adopción
                    // activas.
                    LblTotalMascotas.Text = $"Tiene {listaMascotasAdopcion.Count.ToString()} publicaciones de Adopción activas";
                }
            }
            else
            {
                sectionPublicaciones.Visible = false;
                sectionCrud.Visible = false;
                hfWarning.Value = "Su Usuario no poseé Mascotas en búsqueda de Adopción publicadas.";
            }
        }
        protected void BtnTransitos_Click(object sender, EventArgs e)
        {
            CargarMascotasTransitos();
        }
        /// <summary>
        /// Same flow as CargarMascotasAdopcion, keeping only posts whose section description is
        /// exactly Tránsitos.
        /// </summary>
        private void CargarMascotasTransitos()
        {
            if (CargarMascotasUsuario())
            {
                BorrarCamposBusqueda();
                sectionCrud.Visible = true;
                sectionCampos.Visible = false;
                MostrarBordeSeccionSeleccionada("Tránsitos");
                sectionPublicaciones.Visible = true;
                sectionCrud.Visible = true;
                sectionCampos.Visible = false;
                List<Dominio.Mascota> listaMascotasTransitos = new List<Dominio.Mascota>();
                foreach (Dominio.Mascota mascota in listaMascotas)
                {
                    if (mascota.Seccion.Descripcion == "Tránsitos")
                    {
                        listaMascotasTransitos.Add(mascota);
                    }
                }
                if (listaMascotasTransitos.Count == 0)
                {
                    sectionPublicaciones.Visible = false;
                    sectionCrud.Visible = false;
                    hfWarning.Value = "Su Usuario no poseé Mascotas en búsqueda de Tránsito publicadas.";
                }
                else
                {
                    RepeaterMascotas.DataSource = listaMascotasTransitos;
                    RepeaterMascotas.DataBind();

                    LblTotalMascotas.Text = $"Tiene {listaMascotasTransitos.Count.ToString()} publicaciones de Tránsitos activas";
                }
            }
            else
            {
                sectionPublicaciones.Visible = false;
                sectionCrud.Visible = false;
                hfWarning.Value = "Su Usuario no poseé Mascotas en búsqueda de Tránsito publicadas.";
            }
        }
        protected void BtnPerdidas_Click(object sender, EventArgs e)
        {
            CargarMascotasPerdidas();
        }
        /// <summary>
        /// Same flow as CargarMascotasAdopcion, keeping only posts whose section description is
        /// exactly Perdidas.
        /// </summary>
        private void CargarMascotasPerdidas()
        {
            if (CargarMascotasUsuario())
            {
                BorrarCamposBusqueda();
                sectionCrud.Visible = true;
                sectionCampos.Visible = false;
                MostrarBordeSeccionSeleccionada("Perdidas");
                sectionPublicaciones.Visible = true;
                sectionCrud.Visible = true;
                sectionCampos.Visible = false;
                List<Dominio.Mascota> listaMascotasPerdidas = new List<Dominio.Mascota>();
                foreach (Dominio.Mascota mascota in listaMascotas)
                {
                    if (mascota.Seccion.Descripcion == "Perdidas")
                    {
                        listaMascotasPerdidas.Add(mascota);
                    }
                }
                if (listaMascotasPerdidas.Count == 0)
                {
                    sectionPublicaciones.Visible = false;
                    sectionCrud.Visible = false;
                    hfWarning.Value = "Su Usuario no poseé Mascotas Perdidas publicadas.";
                }
                else
                {
                    RepeaterMascotas.DataSource = listaMascotasPerdidas;
                    RepeaterMascotas.DataBind();

                    LblTotalMascotas.Text = $"Tiene {listaMascotasPerdidas.Count.ToString()} publicaciones de Perdidas activas";
                }
            }
            else
            {
                sectionPublicaciones.Visible = false;
                sectionCrud.Visible = false;
                hfWarning.Value = "Su Usuario no poseé Mascotas Perdidas publicadas.";
            }
        }
        /// <summary>
        /// Opens an empty Nuevo Post form. It rebinds the sections, drops any images left from an
        /// edit, hides the state and date fields that apply only to edits, disables the section
        /// buttons and resets the location picker to its province step. hfAccion is set to Agregar
        /// so that BtnConfirmar_Click routes to ConfirmarAgregar.
        /// </summary>
        protected void BtnAgregar_Click(object sender, EventArgs e)
        {
            CargarDesplegableSecciones();
            LimpiarImagenesPreexistentes();
            LblTitleSection.Text = "Nuevo Post";
            LblTitleSection.Visible = true;
            VisibilidadEstadoPublicacion(false);
            BorrarCampos();
            DisponibilidadBtnMenuPrincipal(false);
            MostrarBordeSeccionSeleccionada("-");
            ModificarTextoBotonesMenuPrincipal();
            sectionMenuPrincipal.Visible = false;
            sectionCrud.Visible = true;
            sectionCampos.Visible = true;

            DdlProvincias.Visible = true;
            // Value 0 is the placeholder item, as LimpiarDropDownList sets it up, and ValidarDatos
            // treats an ID of 0 as nothing chosen.
            DdlProvincias.SelectedValue = "0";
            DdlMunicipios.Visible = false;
            DdlMunicipios.SelectedValue = "0";
            BtnMostrarDesplegableProvincias.Visible = false;
            LblTitleUbicacionMunicipio.Visible = false;
            LblAsteriscoTitleUbicacionMunicipio.Visible = false;
            DdlLocalidades.Visible = false;
            DdlLocalidades.SelectedValue = "0";
            BtnMostrarDesplegableMunicipios.Visible = false;
            LblTitleUbicacionLocalidad.Visible = false;
            LblAsteriscoTitleUbicacionLocalidad.Visible = false;
            ModificarTextoLblUbicacionAutocompletar("");
            sectionPublicaciones.Visible = false;
            // Value 1 is the Activa item; CargarDatosModificarPublicacion selects the same value
            // for Activa posts.
            DdlEstadoPublicacion.SelectedValue = "1";
            hfAccion.Value = "Agregar";
            BtnConfirmar.Visible = true;
            BtnCancelar.Visible = true;
            // The session user's email fills the second contact field. That field alone is enough
            // to pass ValidarDatosContacto.
            if (Session["Usuario"] != null)
            {
                //Completar email contacto con el email del usuario
                TxtContacto2.Text = ((Dominio.Usuario) Session["Usuario"]).Email;
            }

            // The section choice and form blocks 2 to 5 stay hidden, and Confirmar stays disabled,
            // until a locality is chosen and then a section. DdlLocalidades_SelectedIndexChanged
            // and DdlSeccionPublicar_SelectedIndexChanged open them in that order.
            DivSeccionPublicar.Style.Add("display", "none");
            DdlSeccionPublicar.SelectedValue = "0";
            VisibilidadDiv2_5("none");
            BtnConfirmar.Enabled = false;
        }
        /// <summary>
        /// Sets the same CSS display value on the four form blocks after the first, so they show or
        /// hide together.
        /// </summary>
        private void VisibilidadDiv2_5(string display)
        {
            div_2_form.Style.Add("display", display);
            div_3_form.Style.Add("display", display);
            div_4_form.Style.Add("display", display);
            div_5_form.Style.Add("display", display);
        }
        /// <summary>
        /// Applies only in add mode, recognised by the title not containing Editar; in edit mode
        /// btnModificar_Command has already opened the blocks. Both a real section and a locality
        /// saved in Session are needed before blocks 2 to 5 open and Confirmar is enabled. Picking
        /// Seleccionar... again, or having no saved locality, closes them.
        /// </summary>
        protected void DdlSeccionPublicar_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!LblTitleSection.Text.Contains("Editar"))
            {
                if (DdlSeccionPublicar.SelectedItem.ToString() != "Seleccionar..." && Session["LocalidadSeleccionadaMisPublicaciones"] != null)
                {
                    VisibilidadDiv2_5("flex");
                    BtnConfirmar.Enabled = true;
                }
                else
                {
                    VisibilidadDiv2_5("none");
                    BtnConfirmar.Enabled = false;
                }
            }
        }
        private void DisponibilidadBtnMenuPrincipal(bool enabled)
        {
            BtnAdopcion.Enabled = enabled;
            BtnTransitos.Enabled = enabled;
            BtnPerdidas.Enabled = enabled;
        }

        /// <summary>
        /// Leaves the list with one placeholder item whose value is 0 and selects it. Any later
        /// SelectedValue of 0 means nothing was picked.
        /// </summary>
        private void LimpiarDropDownList(DropDownList dropDownList, string primerValor)
        {
            dropDownList.Items.Clear();
            dropDownList.Items.Add(new ListItem(primerValor, "0"));
            dropDownList.SelectedValue = "0";
        }
        /// <summary>
        /// Fills every lookup control of the form. Page_Load calls it only on the first GET.
        /// </summary>
        private void CargarDesplegablesAdopcion()
        {
            CargarDesplegableProvincias();
            CargarDesplegableSecciones();
            CargarOpcionesCheckboxComportamientos();
            CargarDesplegableSexos();
            CargarDesplegableTamaños();
            CargarDesplegableEspecies();
            CargarDesplegableEdades();
            CargarOpcionesCheckboxVacunacion();
        }
        //SP UBICACIÓN
        private void CargarDesplegableProvincias()
        {
            // Every dropdown on this page binds its text to Descripcion and its value to ID.
            // SelectedValue is therefore the record ID that CargarDatosMascota converts to a
            // number, and SelectedItem text is the description.
            DdlProvincias.DataSource = null;
            DdlProvincias.DataSource = ubicacionDB.ListarProvinciasActivas();
            DdlProvincias.DataMember = "datos";
            DdlProvincias.DataTextField = "Descripcion";
            DdlProvincias.DataValueField = "ID";
            DdlProvincias.DataBind();
        }
        private void CargarDesplegableMunicipios()
        {
            DdlMunicipios.DataSource = null;
            DdlMunicipios.DataSource = ubicacionDB.ListarMunicipiosActivos();
            DdlMunicipios.DataMember = "datos";
            DdlMunicipios.DataTextField = "Descripcion";
            DdlMunicipios.DataValueField = "ID";
            DdlMunicipios.DataBind();
        }
        private void CargarDesplegableLocalidades()
        {
            DdlLocalidades.DataSource = null;
            DdlLocalidades.DataSource = ubicacionDB.ListarLocalidadesActivas();
            DdlLocalidades.DataMember = "datos";
            DdlLocalidades.DataTextField = "Descripcion";
            DdlLocalidades.DataValueField = "ID";
            DdlLocalidades.DataBind();
        }
        //SP COMPORTAMIENTO
        private void CargarOpcionesCheckboxComportamientos()
        {
            // When the list comes back empty the checkbox list is left as it was, and a warning is
            // shown instead.
            List<Dominio.Comportamiento_Mascota> comportamientos = comportamientoDB.ListarActivos();
            if (comportamientos.Count > 0)
            {
                // Crear una nueva lista a partir de la consulta LINQ
                var listaComportamientos = comportamientos.Select(v => new { Descripcion = v.Descripcion, Value = v.ID }).ToList();
                // Items are cleared before binding so a reload does not duplicate entries. Each
                // checkbox value is the plain behaviour ID, which
                // ValidarComportamientosSeleccionadosMascota and
                // SeleccionarValoresCheckboxComportamientos rely on.
                CheckboxComportamiento.Items.Clear();
                CheckboxComportamiento.DataSource = null;
                CheckboxComportamiento.DataSource = listaComportamientos;
                CheckboxComportamiento.DataTextField = "Descripcion";
                CheckboxComportamiento.DataValueField = "Value";
                CheckboxComportamiento.DataBind();
            }
            else
            {
                hfWarning.Value = "No se pudieron cargar los tipos de comportamiento. Reintente en unos minutos.";
            }
        }
        //SP SECCIÓN
        private void CargarDesplegableSecciones()
        {
            // The placeholder with value 0 goes in before binding. BtnAgregar_Click calls this
            // again, so the list is rebuilt from the active sections whenever a new post starts.
            DdlSeccionPublicar.Items.Clear();
            DdlSeccionPublicar.Items.Insert(0, new ListItem("Seleccionar...", "0"));
            DdlSeccionPublicar.DataSource = null;
            DdlSeccionPublicar.DataSource = seccionDB.ListarActivas();
            DdlSeccionPublicar.DataMember = "datos";
            DdlSeccionPublicar.DataTextField = "Descripcion";
            DdlSeccionPublicar.DataValueField = "ID";
            DdlSeccionPublicar.DataBind();
        }
        //SP SEXO
        private void CargarDesplegableSexos()
        {
            DdlSexo.DataSource = null;
            DdlSexo.DataSource = sexoDB.ListarActivos();
            DdlSexo.DataMember = "datos";
            DdlSexo.DataTextField = "Descripcion";
            DdlSexo.DataValueField = "ID";
            DdlSexo.DataBind();
        }
        private void CargarDesplegableTamaños()
        {
            DdlTamaño.DataSource = null;
            DdlTamaño.DataSource = tamañoDB.ListarActivos();
            DdlTamaño.DataMember = "datos";
            DdlTamaño.DataTextField = "Descripcion";
            DdlTamaño.DataValueField = "ID";
            DdlTamaño.DataBind();
        }
        private void CargarDesplegableEspecies()
        {
            DdlEspecie.DataSource = null;
            DdlEspecie.DataSource = especieDB.ListarActivos();
            DdlEspecie.DataMember = "datos";
            DdlEspecie.DataTextField = "Descripcion";
            DdlEspecie.DataValueField = "ID";
            DdlEspecie.DataBind();
        }
        private void CargarDesplegableEdades()
        {
            DdlEdad.DataSource = null;
            DdlEdad.DataSource = edadDB.ListarActivos(); 
            DdlEdad.DataMember = "datos";
            DdlEdad.DataTextField = "Descripcion";
            DdlEdad.DataValueField = "ID";
            DdlEdad.DataBind();
        }
        //SP MASCOTAS
        private bool CargarMascotasUsuario()
        {
            // Loads the session user's active posts into listaMascotas and refreshes the counts on
            // the section buttons. It returns true only when at least one post exists. Any
            // exception sets a generic error and returns false, so callers treat a failure the
            // same as an empty list.
            try
            {
                Usuario usuario = (Dominio.Usuario)Session["Usuario"];
                listaMascotas = mascotaDB.ListarActivasPorUsuario(usuario);
                CompletarTextoBotonesMenuPrincipal(listaMascotas);

                if (listaMascotas.Count() > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                hfError.Value = "Se ha producido un error, reintente en unos minutos";
                return false;
            }            
        }
        //SP VACUNA
        private void CargarOpcionesCheckboxVacunacion()
        {
            // Each checkbox value joins the vaccine ID and the description of its species with a
            // pipe, for example 5|Gato. SeleccionarValoresCheckboxVacunacion must build the same
            // pair to find an item, and ValidarVacunasSeleccionadasMascota keeps only the part
            // before the pipe.
            List<Dominio.Vacuna_Mascota> vacunas = vacunaMascotaDB.ListarPetVaccines();
            if (vacunas.Count > 0)
            {
                var listaVacunas = vacunas.Select(v => new { Descripcion = v.Descripcion, Value = $"{v.ID}|{v.Especie_Mascota.Descripcion}" }).ToList();

                CheckboxVacunacion.Items.Clear();
                CheckboxVacunacion.DataSource = null;
                CheckboxVacunacion.DataSource = listaVacunas;
                CheckboxVacunacion.DataTextField = "Descripcion";
                CheckboxVacunacion.DataValueField = "Value";
                CheckboxVacunacion.DataBind();
            }
            else
            {
                hfWarning.Value = "No se pudieron cargar las vacunas. Reintente en unos minutos.";
            }
        }


        //CRUD: Confirmar Agregar
        private bool ConfirmarAgregar()
        {
            // Copies the form into mascota and validates images, then fields. Only after both pass
            // does it write to the database and disk. Any exception, including one from
            // CargarDatosMascota, returns false, and BtnConfirmar_Click then picks the message
            // from whatever the hidden fields already hold.
            try
            {
                CargarDatosMascota();
                if (ValidarImagenes())
                {
                    if (ValidarDatos())
                    {
                        mascota.Estado_Publicacion = "Activa"; //Al ser nueva publicación, seteo el estado en activa.
                                                               //Si la publicación selecciona las dos opciones del DdlSecciones (adopción y tránsitos) =>
                                                               //genero dos publicaciones distintas en cada sección previniendo inestabilidad en Home
                        if (mascota.Seccion.Descripcion == "Adopción y Tránsitos")
                        {
                            //Reseteo los datos a Adopción y guardo en BD
                            mascota.Seccion.ID = 1;
                            mascota.Seccion.Descripcion = "Adopción";
                            // Agregar returns the stored record, whose ID names the image folder
                            // used by SubirImagenesServidor. mascota must therefore be reassigned
                            // before the upload.
                            mascota = mascotaDB.Agregar(mascota);
                            if (!SubirImagenesServidor())
                            {
                                //Sin sus imágenes la publicación no queda publicada
                                mascotaDB.BajaLogica(mascota);
                                return false;
                            }
                            //Reseteo los datos a Tránsitos y guardo en BD
                            mascota.Seccion.ID = 2;
                            mascota.Seccion.Descripcion = "Tránsitos";
                            // Adding the same object again creates a second record with its own
                            // ID, and the upload then runs for that record's folder. If this
                            // second upload fails, only the Tránsitos record is withdrawn and the
                            // Adopción record stays.
                            mascota = mascotaDB.Agregar(mascota);
                            //Guardo imágenes en servidor
                            if (!SubirImagenesServidor())
                            {
                                //Sin sus imágenes la publicación no queda publicada
                                mascotaDB.BajaLogica(mascota);
                                return false;
                            }
                            hfSuccess.Value = $"La mascota {mascota.Nombre} ha sido publicada en las secciones Adopción y Tránsitos.";
                        }
                        else
                        {
                            //Operación normal en BD y guardar imágenes en servidor
                            mascota = mascotaDB.Agregar(mascota);
                            if (!SubirImagenesServidor())
                            {
                                //Sin sus imágenes la publicación no queda publicada
                                mascotaDB.BajaLogica(mascota);
                                return false;
                            }
                            BorrarCampos();
                            hfSuccess.Value = $"La mascota {mascota.Nombre} ha sido publicada en la sección {mascota.Seccion.Descripcion}.";
                        }
                        return true;
                    }
                    else
                    {
                        // When field validation fails, both image hidden fields are emptied, so
                        // the image list and order posted with this form are discarded.
                        hfImagesOrder.Value = "";
                        hfAllImages.Value = "";
                    }
                }
                // Reached when images or fields fail validation; the specific warning is already
                // in the hidden fields.
                return false;
            }
            catch
            {
                return false;
            }
        }
        //Deserializado JSON hfAllImages
        private List<Dominio.Imagen> ObtenerImagenesDesdeHiddenField()
        {
            // Reads hfAllImages, a JSON array of objects with name, isNew and order, into Imagen
            // objects with ID 0, ID_Padre 0 and empty alternate text. For example
            // [{"name":"gato.png","isNew":true,"order":2}] gives Link gato.png, Order 2 and Estado
            // true. Blank input gives an empty list; JSON that fails to parse also gives an empty
            // list, with the exception text put in hfError.
            var listaImagenes = new List<Dominio.Imagen>();

            try
            {
                var json = hfAllImages.Value;

                if (!string.IsNullOrWhiteSpace(json))
                {
                    var imagenesDTO = JsonConvert.DeserializeObject<List<ImagenDTO>>(json);

                    foreach (var dto in imagenesDTO)
                    {
                        listaImagenes.Add(new Dominio.Imagen
                        {
                            Link = dto.name,
                            Order = dto.order,
                            Estado = dto.isNew,
                            ID = 0,
                            ID_Padre = 0,
                            Alternate_Text = ""
                        });
                    }
                }

                return listaImagenes;
            }
            catch (Exception ex)
            {
                hfError.Value = "Error al deserializar hfAllImages" + ex;
                return listaImagenes;
            }
        }
        /// <summary>
        /// Shape of one entry of hfAllImages; the lower-case property names match the keys in the
        /// JSON.
        /// </summary>
        private class ImagenDTO
        {
            public string name { get; set; }
            public bool isNew { get; set; }
            public int order { get; set; }
        }
        /// <summary>
        /// Rebuilds mascota.Imagenes from hfAllImages. It fails when hfImagesOrder is empty, when a
        /// new file's extension is not jpg, jpeg, png or webp, or when the total is outside 1 to 8.
        /// New images are matched to uploaded files by their original name, renamed to
        /// imagen-N.webp, and keep the original name in Alternate_Text for SubirImagenesServidor.
        /// Images already on the server keep their file name.
        /// </summary>
        private bool ValidarImagenes()
        {
            if (!string.IsNullOrEmpty(hfImagesOrder.Value))
            {
                try
                {
                    var extensionesValidas = new List<string> { ".jpg", ".jpeg", ".png", ".webp" };
                    mascota.Imagenes = new List<Imagen>();
                    var imagenes = ObtenerImagenesDesdeHiddenField();
                    //Nombres de archivo de las imágenes que la publicación conserva, para no sobrescribirlas
                    var nombresUsados = imagenes.Where(i => !i.Estado).Select(i => Path.GetFileName(i.Link)).ToList();

                    foreach (var imagenAux in imagenes)
                    {
                        if (imagenAux.Estado) // Validar sólo si la imagen es nueva
                        {
                            // Finds the posted file whose name equals the name sent in the JSON,
                            // so the client must report each new image under its original upload
                            // name.
                            var archivo = imageUpload.PostedFiles
                                .Cast<HttpPostedFile>()
                                .FirstOrDefault(f => f.FileName == imagenAux.Link);

                            string extension = Path.GetExtension(archivo.FileName).ToLower();
                            if (!extensionesValidas.Contains(extension))
                            {
                                hfWarning.Value = "Sólo se permiten los siguientes formatos de imagen: .jpg / .jpeg / .png / .webp";
                                return false;
                            }

                            // Naming starts at the image's order and counts up past names already
                            // taken, so kept files are never overwritten. Example: with
                            // imagen-1.webp and imagen-2.webp kept, a new image at order 2 becomes
                            // imagen-3.webp, and a new one at order 3 then becomes imagen-4.webp
                            // because imagen-3.webp was just added.
                            int numero = imagenAux.Order;
                            while (nombresUsados.Contains($"imagen-{numero}.webp")) numero++;
                            imagenAux.Link = $"imagen-{numero}.webp";
                            nombresUsados.Add(imagenAux.Link);
                            // The original upload name is stored here because
                            // SubirImagenesServidor finds the posted file through it.
                            imagenAux.Alternate_Text = Path.GetFileName(archivo.FileName);
                            mascota.Imagenes.Add(imagenAux);
                        }
                        else
                        {
                            //Está precargada
                            imagenAux.Estado = true;
                            // Only the bare file name is kept, since existing images can arrive
                            // with a path in front. SubirImagenesServidor compares bare names when
                            // it decides which files to delete.
                            imagenAux.Link = Path.GetFileName(imagenAux.Link);
                            mascota.Imagenes.Add(imagenAux);
                        }
                    }

                    // The count covers kept and new images together, so a post with every image
                    // removed, or with more than eight, fails here.
                    if (mascota.Imagenes.Count < 1 || mascota.Imagenes.Count > 8)
                    {
                        hfWarning.Value = "La cantidad de imágenes seleccionadas no es válida.";
                        return false;
                    }

                    return true;
                }
                catch
                {
                    hfError.Value = "Se ha producido un error al validar las imágenes. Por favor reintente en unos minutos";
                    return false;
                }
            }
            else
            {
                // ArmarMensajeWarning checks for this exact text to list Imágenes among the
                // missing fields.
                hfWarning.Value = "Revisar Imágenes.";
                LabelImageUpload.InnerText = "Seleccionar Imágenes";
                return false;
            }
        }
        /// <summary>
        /// Accepts only the three section names or the combined one. A placeholder such as
        /// Seleccionar..., or any other text, fails.
        /// </summary>
        private bool ValidarSeccionMascota(Dominio.Mascota mascota)
        {
            if (mascota.Seccion.Descripcion == "Adopción" ||
                mascota.Seccion.Descripcion == "Tránsitos" ||
                mascota.Seccion.Descripcion == "Perdidas" ||
                mascota.Seccion.Descripcion == "Adopción y Tránsitos")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when at least one of the four contact fields is not the empty string.
        /// </summary>
        private bool ValidarDatosContacto(Dominio.Mascota mascota)
        {
            if (mascota.Contacto.Contacto_1 != "" ||
                mascota.Contacto.Contacto_2 != "" ||
                mascota.Contacto.Contacto_3 != "" ||
                mascota.Contacto.Contacto_4 != "")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Requires a name, IDs above 0 for sexo, especie and localidad, a known section, and one
        /// contact; edad, tamaño and castración are optional. On failure the text Revisar campos
        /// obligatorios. is added after an existing image warning or set on its own. Exceptions,
        /// such as a missing sub-object, become a generic error.
        /// </summary>
        private bool ValidarDatos()
        {
            try
            {
                if (mascota.Nombre != "" &&
                    mascota.Sexo.ID > 0 &&
                    mascota.Especie.ID > 0 &&
                    mascota.Localidad.ID > 0 &&
                    ValidarSeccionMascota(mascota) &&
                    ValidarDatosContacto(mascota))
                {
                    return true;
                }
                else
                {
                    //Si no había warning previo por error en validación de imágenes
                    if (hfWarning.Value == "Revisar Imágenes.")
                    {
                        // Both problems are joined so the user sees the image and field issues in
                        // one message.
                        hfWarning.Value = hfWarning.Value + " Revisar campos obligatorios.";
                    }
                    else
                    {
                        hfWarning.Value = "Revisar campos obligatorios.";
                    }
                }
                return false;
            }
            catch
            {
                hfError.Value = "Se ha producido un error al intentar validar los datos ingresados, por favor reintente en unos minutos";
                return false;
            }
        }
        /// <summary>
        /// Copies every form control into mascota without validating. IDs come from dropdown values
        /// and descriptions from item texts. Behaviours and vaccines are appended to the existing
        /// lists, and the ID is taken from hfIdMascota only when it is set, so a new post keeps its
        /// default ID. It reads the session user, so a missing Usuario throws and the calling
        /// method's catch handles it.
        /// </summary>
        private void CargarDatosMascota()
        {
            mascota.Descripcion = TxtDescripcion.Text;
            mascota.Edad.ID = Convert.ToInt64(DdlEdad.SelectedValue);
            mascota.Edad.Descripcion = DdlEdad.SelectedItem.ToString();
            mascota.Raza = TxtRaza.Text;
            mascota.Color = TxtColor.Text;
            mascota.Peso = TxtPeso.Text;
            //Defensive programing para posibles alteraciones de la opción válida por el HTML Inspector.
            if (DdlCastracion.SelectedItem.ToString() != "Sí Castrada/o" &&
                DdlCastracion.SelectedItem.ToString() !="No Castrada/o" &&
                DdlCastracion.SelectedItem.ToString() != "Castración desconocida")
            {
                mascota.Castracion = "Castración desconocida";
            }
            else
            {
                mascota.Castracion = DdlCastracion.SelectedItem.ToString();
            }
            mascota.Tamaño.ID = Convert.ToInt64(DdlTamaño.SelectedValue);
            mascota.Tamaño.Descripcion = DdlTamaño.SelectedItem.ToString();
            ValidarComportamientosSeleccionadosMascota(mascota, CheckboxComportamiento.Items);
            mascota.Link = TxtLink.Text;
            ValidarVacunasSeleccionadasMascota(mascota, CheckboxVacunacion.Items);
            if (hfIdMascota.Value != "")
            {
                mascota.ID = Convert.ToInt64(hfIdMascota.Value);
            }
            mascota.Seccion.ID = Convert.ToInt32(DdlSeccionPublicar.SelectedValue);
            mascota.Seccion.Descripcion = DdlSeccionPublicar.SelectedItem.ToString();
            mascota.Nombre = TxtNombre.Text;
            mascota.Sexo.ID = Convert.ToInt64(DdlSexo.SelectedValue);
            mascota.Sexo.Descripcion = DdlSexo.SelectedItem.ToString();
            mascota.Especie.ID = Convert.ToInt64(DdlEspecie.SelectedValue);
            mascota.Especie.Descripcion = DdlEspecie.SelectedItem.ToString();
            mascota.Localidad.ID = Convert.ToInt64(DdlLocalidades.SelectedValue);
            mascota.Localidad.Descripcion = DdlLocalidades.SelectedItem.ToString();
            mascota.Contacto.Contacto_1 = TxtContacto1.Text;
            mascota.Contacto.Contacto_2 = TxtContacto2.Text;
            mascota.Contacto.Contacto_3 = TxtContacto3.Text;
            mascota.Contacto.Contacto_4 = TxtContacto4.Text;
            //Completo los datos del Usuario que publica la Mascota
            mascota.Usuario.ID = ((Usuario)Session["Usuario"]).ID.ToString();
            mascota.Usuario.Email = ((Usuario)Session["Usuario"]).Email.ToString();
            mascota.Usuario.Nombre = ((Usuario)Session["Usuario"]).Nombre.ToString();
            // The state stored is the text of the selected item, not its value. ConfirmarAgregar
            // overwrites it with Activa for new posts.
            mascota.Estado_Publicacion = DdlEstadoPublicacion.SelectedItem.ToString();
            mascota.Estado = true;
        }

        /// <summary>
        /// Adds one Comportamiento_Mascota for each checked item. Split takes the part before the
        /// first pipe, which for these plain-ID values is the whole value.
        /// </summary>
        private void ValidarComportamientosSeleccionadosMascota(Dominio.Mascota mascota, ListItemCollection listItemsCheckboxComportamientos)
        {
            foreach (ListItem item in listItemsCheckboxComportamientos)
            {
                if (item.Selected)
                {
                    Comportamiento_Mascota comportamiento = new Dominio.Comportamiento_Mascota();
                    comportamiento.ID = Convert.ToInt64(item.Value.Split('|')[0]);
                    comportamiento.Descripcion = item.Text;
                    mascota.Comportamientos.Add(comportamiento);
                }
            }
        }
        /// <summary>
        /// Example: a checked item with value 7|Gato becomes a vaccine with ID 7 and the item's
        /// text as its description.
        /// </summary>
        private void ValidarVacunasSeleccionadasMascota(Dominio.Mascota mascota, ListItemCollection listItemsCheckboxVacunacion)
        {
            //Capturar los Items seleccionados en el Checkbox y guardarlos sobre una lista de objetos Vacuna_Mascota
            foreach (ListItem item in listItemsCheckboxVacunacion)
            {
                if (item.Selected)
                {
                    Vacuna_Mascota vacuna = new Dominio.Vacuna_Mascota();
                    //Para el value del Checkbox utilicé concatenación: IDVacuna | Descripción especie de Mascota
                    vacuna.ID = Convert.ToInt64(item.Value.Split('|')[0]);
                    vacuna.Descripcion = item.Text;
                    mascota.Vacunas.Add(vacuna);
                }
            }
        }
        /// <summary>
        /// Syncs the folder ~/Multimedia/PetsData/{ID} with mascota.Imagenes. New uploads are saved
        /// under their assigned imagen-N.webp name, with PNG and JPEG converted to WebP through
        /// ImageMagick; existing images are only listed, and every other file in the folder is
        /// deleted. Any exception, including an unsupported format, returns false, and files
        /// written before the failure stay on disk.
        /// </summary>
        private bool SubirImagenesServidor()
        {
            try
            {
                //genero la carpeta en el servidor si todavía no existe
                string idPetFolderPath = Server.MapPath("~/Multimedia/PetsData/");
                // mascota.ID must already be the database ID. This is why ConfirmarAgregar calls
                // this method only after Agregar.
                string petFolderPath = Path.Combine(idPetFolderPath, mascota.ID.ToString());

                if (!Directory.Exists(petFolderPath))
                {
                    Directory.CreateDirectory(petFolderPath);
                }

                List<string> imagenesValidas = new List<string>();

                foreach (var imgMascota in mascota.Imagenes)
                {
                    string nombreArchivo;

                    // Si la imagen viene con Alternate_Text, buscamos el HttpPostedFile asociado
                    HttpPostedFile archivo = null;
                    // Only new images carry the Alternate_Text set by ValidarImagenes. The
                    // comparison ignores extensions, so Alternate_Text photo.jpg matches a posted
                    // photo.jpg or photo.png alike.
                    if (imgMascota.Alternate_Text != "")
                    {
                        archivo = imageUpload.PostedFiles.Cast<HttpPostedFile>()
                            .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f.FileName) == Path.GetFileNameWithoutExtension(imgMascota.Alternate_Text));
                    }

                    if (archivo != null)
                    {
                        string extension = Path.GetExtension(archivo.FileName).ToLower();
                        string contentType = archivo.ContentType.ToLower();

                        // Guardado por extensión y tipo MIME
                        if (extension == ".webp" && contentType == "image/webp")
                        {
                            string nombreFinal = Path.GetFileName(imgMascota.Link);
                            string fullpath = Path.Combine(petFolderPath, nombreFinal);
                            // WebP uploads are saved byte for byte under the assigned name.
                            archivo.SaveAs(fullpath);
                            nombreArchivo = nombreFinal;
                        }
                        else if ((extension == ".png" && contentType == "image/png") ||
                                 ((extension == ".jpg" || extension == ".jpeg") && contentType == "image/jpeg"))
                        {
                            // Convertir a WebP
                            using (var input = archivo.InputStream)
                            {
                                using (var ms = new MemoryStream())
                                {
                                    // Rewinds the upload stream before copying, so the whole file
                                    // is read even if the stream was read before.
                                    input.Position = 0;
                                    input.CopyTo(ms);
                                    ms.Position = 0;

                                    using (var image = new ImageMagick.MagickImage(ms))
                                    {
                                        image.Format = ImageMagick.MagickFormat.WebP;
                                        image.Quality = 100;
                                        string nombreFinal = Path.GetFileName(imgMascota.Link);
                                        string fullpath = Path.Combine(petFolderPath, nombreFinal);
                                        image.Write(fullpath);
                                        nombreArchivo = nombreFinal;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The throw is caught below, so one unsupported file makes the whole
                            // upload return false.
                            throw new InvalidOperationException($"Formato no soportado: {archivo.FileName} ({contentType})");
                        }
                    }
                    else
                    {
                        // Caso imagen no nueva o reutilizada (sin archivo asociado)
                        nombreArchivo = Path.GetFileName(imgMascota.Link);
                        // (No es necesario guardarla, solo agregar a la lista válida)
                    }

                    // Every kept or newly written name goes into this list. The clean-up below
                    // treats it as the set of files to keep.
                    imagenesValidas.Add(nombreArchivo); //Se utiliza para controlar eliminaciones   
                }                    

                //Elimino las imagenes en el servidor que el Usuario eliminó de la publicación
                string[] archivosExistentes = Directory.GetFiles(petFolderPath);
                // Files in the folder that are not in imagenesValidas are deleted; this is how
                // images removed in the editor disappear from disk. Example: the folder holds
                // imagen-1.webp and imagen-2.webp and the post keeps only imagen-2.webp, so
                // imagen-1.webp is deleted.
                foreach (string archivo in archivosExistentes)
                {
                    string nombre = Path.GetFileName(archivo);
                    if (!imagenesValidas.Contains(nombre))
                    {
                        File.Delete(archivo);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Converts the image file at rutaEntrada to WebP at the highest ImageMagick quality and
        /// writes it to rutaSalida.
        /// </summary>
        private void ConvertirAWebP(string rutaEntrada, string rutaSalida)
        {
            using (var image = new ImageMagick.MagickImage(rutaEntrada))
            {
                image.Format = ImageMagick.MagickFormat.WebP;
                image.Quality = 100; //Calidad 0-100
                image.Write(rutaSalida);
            }
        }

        //Configuraciones luego de CRUD
        private void BorrarCampos()
        {
            // Returns every form control to its placeholder or empty value and the location picker
            // to its province step. Dropdowns go to value 0, the placeholder, and the state goes
            // to value 1, Activa, the same values BtnAgregar_Click uses.
            hfIdMascota.Value = "";
            DdlSeccionPublicar.SelectedValue = "0";
            TxtNombre.Text = "";
            DdlEdad.SelectedValue = "0";
            TxtRaza.Text = "";
            TxtColor.Text = "";
            TxtPeso.Text = "";
            DdlSexo.SelectedValue = "0";
            DdlEspecie.SelectedValue = "0";
            DdlTamaño.SelectedValue = "0";
            // Checkbox selections are cleared one by one because the items themselves are kept.
            foreach (ListItem item in CheckboxComportamiento.Items)
            {
                item.Selected = false;
            }
            foreach (ListItem item in CheckboxVacunacion.Items)
            {
                item.Selected = false;
            }
            DdlProvincias.SelectedValue = "0";
            DdlProvincias.Visible = true;
            BtnMostrarDesplegableProvincias.Visible = true;
            DdlMunicipios.SelectedValue = "0";
            DdlMunicipios.Visible = false;
            BtnMostrarDesplegableProvincias.Visible = false;
            LblTitleUbicacionMunicipio.Visible = false;
            LblAsteriscoTitleUbicacionMunicipio.Visible = false;
            DdlLocalidades.SelectedValue = "0";
            DdlLocalidades.Visible = false;
            BtnMostrarDesplegableMunicipios.Visible = false;
            LblTitleUbicacionLocalidad.Visible = false;
            LblAsteriscoTitleUbicacionLocalidad.Visible = false;
            ModificarTextoLblUbicacionAutocompletar("");
            TxtContacto1.Text = "";
            TxtContacto2.Text = "";
            TxtContacto3.Text = "";
            TxtContacto4.Text = "";
            TxtLink.Text = "";
            TxtDescripcion.Text = "";
            DdlEstadoPublicacion.SelectedValue = "1";
        }
        /// <summary>
        /// Counts posts by exact section description and writes the counts into the button
        /// captions; for example, two Adopción posts give Adopción (2). Descriptions other than the
        /// three names are not counted.
        /// </summary>
        private void CompletarTextoBotonesMenuPrincipal(List<Dominio.Mascota> listaMascotas)
        {
            int contAdopcion = 0, contTransitos = 0, contPerdidas = 0;
            foreach (var mascota in listaMascotas)
            {
                if (mascota.Seccion.Descripcion == "Adopción")
                {
                   contAdopcion++;
                }
                if (mascota.Seccion.Descripcion == "Tránsitos")
                {
                    contTransitos++;
                }
                if (mascota.Seccion.Descripcion == "Perdidas")
                {
                    contPerdidas++;
                }
            }
            BtnAdopcion.Text = $"Adopción ({contAdopcion.ToString()})";
            BtnTransitos.Text = $"Tránsitos ({contTransitos.ToString()})";
            BtnPerdidas.Text = $"Perdidas ({contPerdidas.ToString()})";
        }

        //CRUD Modificar
        protected void btnModificar_Command(object sender, CommandEventArgs e)
        {
            // The command argument carries the post ID. Ownership is checked before anything
            // loads, so an ID that belongs to another user or to an inactive post leaves the page
            // as it was, with no message.
            mascota.ID = Convert.ToInt64(e.CommandArgument);
            if (!MascotaPerteneceAUsuario(mascota.ID))
            {
                return;
            }
            DivSeccionPublicar.Style.Add("display", "flex");
            // BuscarPorId returns the full record, including images, location and lists, that the
            // form loaders below read.
            mascota = mascotaDB.BuscarPorId(mascota);
            hfIdMascota.Value = mascota.ID.ToString();
            CargarDatosModificarPublicacion(mascota);
            VisibilidadElementosModificarPublicacion(mascota);
            LblTitleSection.Text = "Editar Post";
            LblTitleSection.Visible = true;
            DisponibilidadBtnMenuPrincipal(false);
            sectionMenuPrincipal.Visible = false;
            BtnAgregar.Enabled = false;
            VisibilidadEstadoPublicacion(true);
            // In edit mode the form blocks open at once and Confirmar is enabled, because a stored
            // post already has a section and a location.
            VisibilidadDiv2_5("flex");
            BtnConfirmar.Enabled = true;
            //Oculto la opción combinada, no disponible al editar
            DdlSeccionPublicar.Items.FindByText("Adopción y Tránsitos").Attributes.Add("style", "display:none;");
        }
        /// <summary>
        /// Fills the form from a stored post. A post whose Estado is false, or whose images cannot
        /// be rendered, sends the user to Inicio.aspx with a Session warning instead. The copy
        /// stored under MascotaModificar is what Page_Load uses to rebuild the image list on later
        /// postbacks.
        /// </summary>
        private void CargarDatosModificarPublicacion(Dominio.Mascota mascota)
        {
            if (mascota.Estado)
            {
                if (CargarImagenesExistentesModificarPublicacion(mascota))
                {
                    Session["MascotaModificar"] = mascota;
                    //Completo todos los campos de la publicación
                    hfIdMascota.Value = mascota.ID.ToString();
                    // Values 1 and 2 are the same section IDs that ConfirmarAgregar assigns to
                    // Adopción and Tránsitos, and 3 is used for Perdidas.
                    if (mascota.Seccion.Descripcion == "Adopción")
                    {
                        DdlSeccionPublicar.SelectedValue = "1";
                    }
                    if (mascota.Seccion.Descripcion == "Tránsitos")
                    {
                        DdlSeccionPublicar.SelectedValue = "2";
                    }
                    if (mascota.Seccion.Descripcion == "Perdidas")
                    {
                        DdlSeccionPublicar.SelectedValue = "3";
                    }
                    TxtNombre.Text = mascota.Nombre;
                    DdlEdad.SelectedValue = mascota.Edad.ID.ToString();
                    TxtRaza.Text = mascota.Raza;
                    TxtColor.Text = mascota.Color;
                    TxtPeso.Text = mascota.Peso;
                    CompletarCampoCastracionModificar(mascota);
                    DdlSexo.SelectedValue = mascota.Sexo.ID.ToString();
                    DdlEspecie.SelectedValue = mascota.Especie.ID.ToString();
                    DdlTamaño.SelectedValue = mascota.Tamaño.ID.ToString();
                    if (mascota.Comportamientos.Count > 0)
                    {
                        SeleccionarValoresCheckboxComportamientos(mascota);
                    }
                    // The location dropdowns are filled in cascade, province, then its
                    // municipalities, then their localities, so each SelectedValue exists in its
                    // list before it is set. Only the locality list stays visible.
                    DdlProvincias.SelectedValue = mascota.Localidad.Municipio.Provincia.ID.ToString();
                    DdlProvincias.Visible = false;
                    CargarDesplegableMunicipiosPorProvincia(mascota.Localidad.Municipio.Provincia);
                    DdlMunicipios.SelectedValue = mascota.Localidad.Municipio.ID.ToString();
                    DdlMunicipios.Visible = false;
                    CargarDesplegableLocalidadesPorMunicipio(mascota.Localidad.Municipio);
                    DdlLocalidades.SelectedValue = mascota.Localidad.ID.ToString();
                    DdlLocalidades.Visible = true;
                    BtnMostrarDesplegableMunicipios.Visible = true;
                    LblTitleUbicacionMunicipio.Visible = false;
                    LblAsteriscoTitleUbicacionMunicipio.Visible = false;
                    BtnMostrarDesplegableProvincias.Visible = false;
                    LblTitleUbicacionProvincia.Visible = false;
                    LblAsteriscoTitleUbicacionProvincia.Visible = false;
                    ModificarTextoLblUbicacionAutocompletar(mascota.Localidad.Descripcion + ", " + mascota.Localidad.Municipio.Descripcion + ", " + mascota.Localidad.Municipio.Provincia.Descripcion);
                    // Saving the locality in Session marks the location as chosen, the same state
                    // that DdlLocalidades_SelectedIndexChanged leaves.
                    Session["LocalidadSeleccionadaMisPublicaciones"] = mascota.Localidad;
                    if (mascota.Vacunas.Count > 0)
                    {
                        SeleccionarValoresCheckboxVacunacion(mascota);
                    }
                    //Operatoria para cargar las vacunas sólo de las específicas en relación con la Especie de la Mascota
                    ScriptManager.RegisterStartupScript(this, GetType(), "FiltrarVacunas", "filtrarVacunasPorEspecie();", true);
                    // A Google Maps search link built from locality, municipality and province,
                    // escaped as a single query value.
                    linkUbicacion.HRef = "https://www.google.com/maps/search/" + Uri.EscapeDataString(mascota.Localidad.Descripcion + ", " + mascota.Localidad.Municipio.Descripcion + ", " + mascota.Localidad.Municipio.Provincia.Descripcion);
                    TxtContacto1.Text = mascota.Contacto.Contacto_1;
                    TxtContacto2.Text = mascota.Contacto.Contacto_2;
                    TxtContacto3.Text = mascota.Contacto.Contacto_3;
                    TxtContacto4.Text = mascota.Contacto.Contacto_4;
                    TxtLink.Text = mascota.Link;
                    // A link pointing to a DetalleMascota page is shown as empty, so the field
                    // shows only a link the user typed.
                    if (mascota.Link.Contains("DetalleMascota"))
                    {
                        TxtLink.Text = "";
                    }
                    TxtDescripcion.Text = mascota.Descripcion;
                    // ToLongDateString follows the server culture. Slashes become dashes and the
                    // first character is upper-cased, so a lower-case weekday name starts with a
                    // capital letter.
                    string fechaFormateada = mascota.Fecha_Alta.ToLongDateString().Replace('/','-');
                    LblFechaPublicacion.Text = char.ToUpper(fechaFormateada[0]) + fechaFormateada.Substring(1);
                    // State text maps to dropdown values 1 Activa, 2 Pausada and 3 Finalizada. Any
                    // other text leaves the current selection as it is.
                    if (mascota.Estado_Publicacion == "Activa")
                    {
                        DdlEstadoPublicacion.SelectedValue = "1";
                    }
                    if (mascota.Estado_Publicacion == "Pausada")
                    {
                        DdlEstadoPublicacion.SelectedValue = "2";
                    }
                    if (mascota.Estado_Publicacion == "Finalizada")
                    {
                        DdlEstadoPublicacion.SelectedValue = "3";
                    }
                }
                else
                {
                    Session["MensajeWarning"] = "Las imágenes de la publicación no pudieron obtenerse. Consúltenos desde la sección ayuda.";
                    Response.Redirect("Inicio.aspx");
                }                
            }
            else
            {
                Session["MensajeWarning"] = "La Mascota seleccionada no se puede modificar. Consúltenos desde la sección de Ayuda.";
                Response.Redirect("Inicio.aspx");
            }
        }
        /// <summary>
        /// Maps the stored castration text to value 1 or 2, and anything else to 3, the unknown
        /// option.
        /// </summary>
        private void CompletarCampoCastracionModificar(Dominio.Mascota mascota)
        {
            if (mascota.Castracion == "Sí Castrada/o")
            {
                DdlCastracion.SelectedValue = "1";
            }
            else
            {
                if (mascota.Castracion == "No Castrada/o")
                {
                    DdlCastracion.SelectedValue = "2";
                }
                else
                {
                    DdlCastracion.SelectedValue = "3";
                }
            }
        }
        /// <summary>
        /// Checks each stored behaviour by finding its ID among the plain-ID checkbox values. IDs
        /// no longer in the list are skipped.
        /// </summary>
        private void SeleccionarValoresCheckboxComportamientos(Dominio.Mascota mascota)
        {
            foreach (var comportamiento in mascota.Comportamientos)
            {
                ListItem item = CheckboxComportamiento.Items.FindByValue(comportamiento.ID.ToString());
                if (item != null)
                {
                    item.Selected = true;
                }
            }

        }
        /// <summary>
        /// Rebuilds the ID|species value from the post's own species. A vaccine stored for a
        /// different species finds no item and stays unchecked.
        /// </summary>
        private void SeleccionarValoresCheckboxVacunacion(Dominio.Mascota mascota)
        {
            foreach (var vacuna in mascota.Vacunas)
            {
                //En SP Vacunas fue necesario concatenar el Value del Checkbox para que contenga IDVacuna + Descripción Especie de Mascota a la cual está dirigida.
                ListItem item = CheckboxVacunacion.Items.FindByValue(vacuna.ID.ToString() + "|" + mascota.Especie.Descripcion);
                if (item != null)
                {
                    item.Selected = true;
                }
            }

        }
        /// <summary>
        /// Renders each stored image as a sortable list item and a script entry pushed onto
        /// selectedFiles, both marked as existing through data-existing and isExisting. It also
        /// counts the images in LabelImageUpload. The image with Order 1 gets the main-image class.
        /// Any exception returns false, which CargarDatosModificarPublicacion turns into a
        /// redirect.
        /// </summary>
        private bool CargarImagenesExistentesModificarPublicacion(Dominio.Mascota mascota)
        {
            try
            {
                int cont = 0;
                //El orden se arma sólo si no llegó ya armado; se completa con todas las imágenes
                bool armarOrden = hfImagesOrder.Value == "";
                // Clearing first stops items from doubling, since this runs again on every
                // postback while editing.
                sortable.Controls.Clear();

                foreach (var imagen in mascota.Imagenes)
                {
                    string fileName = Path.GetFileName(imagen.Link);
                    string mainImageClass = (imagen.Order == 1) ? " main-image" : "";

                    // Escapar para inyección en JavaScript de forma segura
                    string safeFilename = HttpUtility.JavaScriptStringEncode(imagen.Link);

                    var li = new System.Web.UI.WebControls.Literal(); // Usamos Literal para insertar como HTML crudo
                    // The bare file name becomes the li id and the script's name, while the full
                    // link, passed through JavaScriptStringEncode, is used for src and
                    // data-filename.
                    li.Text = $@"
                                <li id='{fileName}' class='sortable-item{mainImageClass}' data-filename='{safeFilename}' data-existing='true'>
                                    <span class='image-order-label'>{imagen.Order}</span>
                                    <img src='{safeFilename}' alt='Imagen_{imagen.Order}' class='preview-image' title='Arrastrar imagen para modificar orden' />
                                    <button type='button' class='remove-btn' title='Eliminar imágen'>✖</button>
                                </li>
                                <script type='text/javascript'>
                                    if (typeof selectedFiles === 'undefined') selectedFiles = [];
                            
                                    selectedFiles.push({{
                                        name: '{fileName}',
                                        type: 'image/jpeg',
                                        isExisting: true,
                                        src: '{safeFilename}'
                                    }});
                                </script>
                            ";
                    sortable.Controls.Add(li);

                    // Builds name:order pairs joined by commas, but only when the client sent no
                    // order. Example: a.webp at order 1 and b.webp at order 2 give
                    // a.webp:1,b.webp:2. The Order 1 image starts the string afresh, so pairs
                    // appended before it are dropped.
                    if (armarOrden)
                    {
                        if (imagen.Order == 1)
                        {
                            hfImagesOrder.Value = Path.GetFileName(imagen.Link) + ":" + imagen.Order;
                        }
                        else
                        {
                            hfImagesOrder.Value += "," + Path.GetFileName(imagen.Link) + ":" + imagen.Order;
                        }
                    }
                    cont++;
                }
                // Example: three images give 3 imágen/es cargada/s.
                LabelImageUpload.InnerText = cont + " imágen/es cargada/s";
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Switches the page to its edit layout. hfAccion Modificar makes BtnConfirmar_Click route
        /// to ConfirmarModificar.
        /// </summary>
        private void VisibilidadElementosModificarPublicacion(Dominio.Mascota mascota)
        {
            DisponibilidadBtnMenuPrincipal(false);
            MostrarBordeSeccionSeleccionada(mascota.Seccion.Descripcion);
            ModificarTextoBotonesMenuPrincipal();
            sectionCampos.Visible = true;
            sectionCrud.Visible = true;
            hfAccion.Value = "Modificar";
            sectionPublicaciones.Visible = false;
            BtnConfirmar.Visible = true;
            BtnCancelar.Visible = true;
        }

        //CRUD Modificar
        private bool ConfirmarModificar()
        {
            // Re-reads the form and checks ownership again against the ID from hfIdMascota, a
            // value posted back by the browser. The steps run in order and stop at the first
            // false: images, fields, disk sync, then database update. Files are therefore already
            // synced when Modificar fails.
            try
            {
                CargarDatosMascota();
                if (!MascotaPerteneceAUsuario(mascota.ID))
                {
                    return false;
                }
                if (ValidarImagenes() && ValidarDatos() && SubirImagenesServidor() && mascotaDB.Modificar(mascota))
                {
                    hfSuccess3.Value = $"Se han guardado los cambios para la Mascota {mascota.Nombre}, de la sección {mascota.Seccion.Descripcion}.";
                    Session.Remove("MascotaModificar");
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        //CRUD Eliminar
        private void EliminarPublicacion()
        {
            // Withdraws a post only when it belongs to the session user and the query Token equals
            // TokenEliminar. Otherwise, and after success, the page redirects to itself and drops
            // the query string. The success text goes into SuccessMessage2, which Page_Load shows
            // on the next request.
            mascota.ID = Convert.ToInt64(Request.QueryString["IdMascota"]);
            if (!MascotaPerteneceAUsuario(mascota.ID) || Request.QueryString["Token"] != TokenEliminar)
            {
                Response.Redirect("MisPublicaciones.aspx");
                return;
            }
            // BajaLogica receives the record loaded by ID rather than the mascota field, which
            // holds only the ID at this point.
            mascotaDB.BajaLogica(mascotaDB.BuscarPorId(mascota));   
            Session["SuccessMessage2"] = $"La Publicación de la Mascota {mascota.Nombre}, de la sección {mascota.Seccion.Descripcion}, ha sido dada de baja.";
            Response.Redirect("MisPublicaciones.aspx");
        }

        //Token de la sesión que llevan los enlaces de eliminar de esta página; un enlace armado en otro sitio no lo tiene
        protected string TokenEliminar => (string)(Session["TokenEliminar"] ?? (Session["TokenEliminar"] = Guid.NewGuid().ToString("N")));

        /// <summary>
        /// Reloads the session user's active posts and looks for the ID. No session user, an
        /// inactive post, or another user's post all give false.
        /// </summary>
        private bool MascotaPerteneceAUsuario(long idMascota)
        {
            Dominio.Usuario usuarioActual = Session["Usuario"] as Dominio.Usuario;
            if (usuarioActual == null)
            {
                return false;
            }
            return mascotaDB.ListarActivasPorUsuario(usuarioActual).Any(m => m.ID == idMascota);
        }

        //Metodos para cancelar agregar o editar publicación
        private void VisibilidadEstadoPublicacion(bool visible)
        {
            // Shows the state dropdown and the publication date only while editing. The wrapping
            // div gets display none or flex, the dropdown gets the matching Visible flag, and the
            // date block follows the same flag.
            DivEstadoPublicacion.Style.Remove("style");
            if (!visible)
            {
                DivEstadoPublicacion.Style.Add("display", "none");
            }
            else
            {
                DivEstadoPublicacion.Style.Add("display", "flex");
            }
            DdlEstadoPublicacion.Visible = visible;
            VisibilidadFechaPublicacion(visible);
        }
        /// <summary>
        /// Same pattern for the date block, which also sets Visible on the div itself. A server
        /// control with Visible false is not rendered at all.
        /// </summary>
        private void VisibilidadFechaPublicacion(bool visible)
        {
            DivFechaPublicacion.Style.Remove("style");
            if (!visible)
            {
                DivFechaPublicacion.Style.Add("display", "none");
            }
            else
            {
                DivFechaPublicacion.Style.Add("display", "flex");
            }
            DivFechaPublicacion.Visible = visible;
        }
        /// <summary>
        /// Forgets the images of any post under edit. Without MascotaModificar, Page_Load stops
        /// rebuilding them, and with the hidden fields empty, ValidarImagenes sees no images until
        /// the user adds some.
        /// </summary>
        private void LimpiarImagenesPreexistentes()
        {
            Session.Remove("MascotaModificar");
            hfAllImages.Value = null;
            hfImagesOrder.Value = null;
            LabelImageUpload.InnerText = "Seleccionar Imágenes...";
        }
        protected void BtnCancelar_Click(object sender, EventArgs e)
        {            
            CancelarAgregarModificarPublicacion();
        }
        /// <summary>
        /// Returns the page to its main menu from either add or edit mode. It drops the Session
        /// copy of the edited post and the chosen locality, then reloads the posts and counts.
        /// </summary>
        private void CancelarAgregarModificarPublicacion()
        {
            BorrarCampos();
            LimpiarImagenesPreexistentes();
            LblTitleSection.Visible = false;
            sectionMenuPrincipal.Visible = true;
            sectionCampos.Visible = false;
            sectionPublicaciones.Visible = false;
            sectionCrud.Visible = false;
            BtnConfirmar.Visible = false;
            BtnCancelar.Visible = false;
            DisponibilidadBtnMenuPrincipal(true);
            BtnAgregar.Enabled = true;
            CargarMascotasUsuario();
            MostrarBordeSeccionSeleccionada("-");
            Session.Remove("MascotaModificar");
            Session.Remove("LocalidadSeleccionadaMisPublicaciones");
        }

        //Métodos para tandas de mensajes Success, Warning y Error
        protected void BtnConfirmar_Click(object sender, EventArgs e)
        {
            // Dispatches on hfAccion. On success the message goes into Session and the page
            // redirects to its own URL with endResponse false, and CompleteRequest makes ASP.NET
            // skip the remaining pipeline events instead of aborting the thread.
            // ValidarMensajeExitoAgregarModificarPublicacion shows the message on the next GET.
            // Without a session user, only ValidarLogin runs.
            if (Session["Usuario"] != null)
            {
                if (hfAccion.Value == "Agregar")
                {
                    if (ConfirmarAgregar())
                    {
                        Session["MensajeExito"] = hfSuccess.Value;
                        Session["AccionRealizada"] = "Agregar";
                        Response.Redirect(Request.RawUrl, false);
                        Context.ApplicationInstance.CompleteRequest();
                    }
                    else
                    {
                        // The validators leave their own messages. Only a failure that set none,
                        // such as an upload, database or unexpected error after validation, gets
                        // this generic error.
                        if(hfWarning.Value == "" && hfError.Value == "")
                        {
                            hfError.Value = "Debido a un error, la Mascota no pudo ser publicada.";
                        }
                        else
                        {
                            // ArmarMensajeWarning reads the mascota filled during the failed
                            // attempt.
                            ArmarMensajeWarning(mascota);
                        }
                    }
                }
                else
                {
                    if (hfAccion.Value == "Modificar")
                    {
                        if (ConfirmarModificar())
                        {
                            Session["MensajeExito"] = "Los datos de la publicación se modificaron exitosamente.";
                            Session["AccionRealizada"] = "Modificar";
                            Response.Redirect(Request.RawUrl, false);
                            Context.ApplicationInstance.CompleteRequest();
                        }
                        else
                        {
                            if(hfWarning.Value == "" && hfError.Value == "")
                            {
                                hfError.Value = "Debido a un error, no pudieron guardarse las modificaciones.";
                            }
                            else
                            {
                                ArmarMensajeWarning(mascota);
                            }
                        }
                    }
                    else
                    {
                        // An empty or unknown hfAccion leaves the page for Inicio.aspx.
                        if (hfAccion.Value != "Modificar" && hfAccion.Value != "Agregar")
                        {
                            Response.Redirect("Inicio.aspx");
                        }
                    }   
                }
            }
            else
            {
                ValidarLogin();
            }
        }       
        /// <summary>
        /// Turns the failed checks into an HTML list of missing fields by inspecting mascota and
        /// the existing warning. Descriptions equal to placeholder texts such as Edad, Sexo,
        /// Especie or Seleccionar... count as empty. Example: a post with no name and no contacts
        /// gives a list with Nombre and Datos de Contacto. When every check passes, for instance
        /// when only an image format or count was wrong, the earlier warning is kept.
        /// </summary>
        private void ArmarMensajeWarning(Dominio.Mascota mascota)
        {
            bool validParamImage = true;
            bool validParamSeccion = true;
            bool validParamNombre = true;
            bool validParamSexo = true;
            bool validParamEdad = true;
            bool validParamEspecie = true;
            bool validParamLocalidad = true;
            bool validParamContacto = true;
            bool validParamEstado = true;

            // Only the exact Revisar Imágenes. text from ValidarImagenes marks images as missing;
            // other image warnings do not.
            if(hfWarning.Value.Contains("Revisar Imágenes."))
            {
                validParamImage = false;
            }
            if (string.IsNullOrWhiteSpace(mascota.Seccion?.Descripcion))
            {
                validParamSeccion = false;
            }
            if (string.IsNullOrWhiteSpace(mascota.Nombre))
            {
                validParamNombre = false;
            }
            if (string.IsNullOrWhiteSpace(mascota.Edad?.Descripcion) || mascota.Edad?.Descripcion == "Edad")
            {
                validParamEdad = false;
            }
            if (string.IsNullOrWhiteSpace(mascota.Sexo?.Descripcion) || mascota.Sexo?.Descripcion == "Sexo")
            {
                validParamSexo = false;
            }
            if (string.IsNullOrWhiteSpace(mascota.Especie?.Descripcion) || mascota.Especie?.Descripcion == "Especie")
            {
                validParamEspecie = false;
            }
            if (string.IsNullOrWhiteSpace(mascota.Localidad?.Descripcion) || mascota.Localidad?.Descripcion == "Seleccionar...")
            {
                validParamLocalidad = false;
            }
            // Validar que al menos un contacto esté completo
            if (string.IsNullOrWhiteSpace(mascota.Contacto?.Contacto_1) &&
                string.IsNullOrWhiteSpace(mascota.Contacto?.Contacto_2) &&
                string.IsNullOrWhiteSpace(mascota.Contacto?.Contacto_3) &&
                string.IsNullOrWhiteSpace(mascota.Contacto?.Contacto_4))
            {
                validParamContacto = false;
            }
            // Estado is reported only for edits, where it takes the value of mascota.Estado.
            if(hfAccion.Value == "Agregar")
            {
                validParamEstado = true;
            }
            else
            {
                validParamEstado = mascota.Estado;
            }

            var mensaje = new StringBuilder();
            if (!validParamImage || !validParamSeccion || !validParamNombre || !validParamEdad || !validParamSexo || !validParamEspecie || !validParamLocalidad || !validParamContacto || !validParamEstado)
            {
                mensaje.AppendLine("<div><label>Los siguientes campos se encuentran vacíos o sin seleccionar:</label></div>");
                mensaje.Append("<ul>");
                if (!validParamLocalidad)
                {
                    mensaje.AppendLine($"<li>Ubicación</li>");
                }
                if (!validParamSeccion)
                {
                    mensaje.AppendLine($"<li>Sección en donde publicar</li>");
                }
                if (!validParamNombre)
                {
                    mensaje.AppendLine($"<li>Nombre</li>");
                }                
                if (!validParamEspecie)
                {
                    mensaje.AppendLine($"<li>Especie</li>");
                }
                if (!validParamSexo)
                {
                    mensaje.AppendLine($"<li>Sexo</li>");
                }
                if (!validParamEdad)
                {
                    mensaje.AppendLine($"<li>Edad</li>");
                }
                if (!validParamContacto)
                {
                    mensaje.AppendLine($"<li>Datos de Contacto</li>");
                }
                if (!validParamImage)
                {
                    mensaje.AppendLine($"<li>Imágenes</li>");
                }
                if (!validParamEstado && hfAccion.Value == "Modificar")
                {
                    mensaje.AppendLine($"<li>Estado</li>");
                }
                mensaje.Append("</ul>");
            }

            // Line breaks from AppendLine become br tags so the client can show the text as HTML.
            hfWarning.Value = mensaje.Length > 0 ? mensaje.ToString().Replace(Environment.NewLine, "<br />") : hfWarning.Value;
        }
        
        //Métodos para iniciar sesión con Google
        protected void BtnLoginGoogle_Click(object sender, EventArgs e)
        {
            //Asigno valor temporal al Session Login. Token Google se setea en función aparte.
            Session["Login"] = true;
            // The reload keeps Login set. UsuarioEstaLogueado also needs a session Usuario, which
            // only ValidarToken provides.
            Response.Redirect("MisPublicaciones.aspx");
        }
        protected void BtnLoginCancelar_Click(object sender, EventArgs e)
        {
            //Se permitirá al Usuario Ocultar el Form de Login y no tendrá acceso a la sección MisPublicaciones
            Session.Remove("Login");
            FormLogin.Attributes["class"] = FormLogin.Attributes["class"].Replace("active", "").Trim();
            Response.Redirect("Inicio.aspx");
        }
        private bool UsuarioEstaLogueado()
        {
            //El Login temporal de BtnLoginGoogle_Click no alcanza: hace falta el Usuario que guarda ValidarToken
            return (Session["Login"] != null && (bool)Session["Login"] && Session["Usuario"] != null);
        }
        /// <summary>
        /// Called only after UsuarioEstaLogueado returned true, so the session user is present.
        /// </summary>
        private void CargarCamposUsuarioLogueado()
        {
            Dominio.Usuario usuario = (Dominio.Usuario)Session["Usuario"];
            LblNombreUsuario.Text = usuario.Nombre;
        }



        //Guardar el usuario registrado a través de Google en DB y agregar valores Session cuando inicia sesión, ya sea nuevo o existente.
        private bool ValidarToken(string idToken)
        {
            // Validates the Google ID token with GoogleJsonWebSignature, then signs the user in
            // through AgregarSessionUsuario. It returns true only when that left a session user
            // behind; an invalid or expired token throws and gives false.
            try
            {
                // Result blocks the request thread until validation finishes. Validation errors
                // arrive as an exception that the catch below handles.
                var payload = Google.Apis.Auth.GoogleJsonWebSignature.ValidateAsync(idToken).Result;
                AgregarSessionUsuario(payload);
                return UsuarioEstaLogueado();
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Builds a Usuario from the token's subject, email and names, with the profile picture
        /// saved locally first. A known, enabled user has their data updated and is signed in; a
        /// blocked user gets an error and no session. An unknown user is added, signed in and sent
        /// a welcome email, and if the email fails only an error message is set.
        /// </summary>
        private void AgregarSessionUsuario(Google.Apis.Auth.GoogleJsonWebSignature.Payload payload)
        {
            //Agrego usuario a la Session y a la BD
            Usuario usuario = new Usuario(payload.Subject, payload.Email, payload.GivenName, payload.FamilyName, DescargarImagenUsuario(payload.Picture, payload.Email), true);
            //Verifico si existe el usuario
            if (usuarioDB.VerificarExistencia(usuario))
            {
                //si existe, obtengo su objeto
                if (usuarioDB.BuscarPorId(usuario).Estado)
                {
                    //si el usuario está habilitado, actualizo los datos y lo dejo que inicie sesión
                    if (usuarioDB.ActualizarDatos(usuario))
                    {
                        Session["Usuario"] = usuario;
                        Session["Login"] = true;
                    }
                    else
                    {
                        hfWarning.Value = "No se pudo iniciar sesión en este momento. Contáctenos desde la sección Ayuda.";
                    }
                }
                else
                {
                    hfError.Value = $"El Usuario {usuario.Email} se encuentra Bloqueado. Consultar en la sección Ayuda";
                }
            }
            else
            {
                if (usuarioDB.Agregar(usuario))
                {
                    Session["Usuario"] = usuario;
                    Session["Login"] = true;

                    //Envío mail de bienvenida al Usuario
                    try
                    {
                        Negocio.MailSent mail = new Negocio.MailSent();
                        mail.MailBodyIsHtml(true);
                        string mailTo = usuario.Email;
                        string subject = "Te damos la bienvenida a Huellas Conectadas 🐾🧡";
                        string mailBody = ArmarCuerpoMailBienvenidaUsuarioNuevo("", usuario);
                        // The email goes out only when address, subject and body are all
                        // non-empty.
                        if (mailTo != "" && subject != "" && mailBody != "")
                        {
                            mail.armarCorreo(mailTo, subject, mailBody);
                            mail.enviarEmail();
                        }
                    }
                    catch
                    {
                        hfError.Value = "No se pudo enviar el mail de Bienvenida.";
                    }
                }
                else
                {
                    hfWarning.Value = "No se pudo iniciar sesión en este momento. Contáctenos desde la sección Ayuda.";
                }
            }
        }
        /// <summary>
        /// Returns the welcome email HTML with the user's first name and email interpolated. The
        /// incoming cuerpoMail value is overwritten, not used.
        /// </summary>
        private string ArmarCuerpoMailBienvenidaUsuarioNuevo(string cuerpoMail, Usuario usuario)
        {
            //Logo HUELLAS CONECTADAS POR DEFECTO                    
            cuerpoMail = $@" 
            <!DOCTYPE html>
            <html lang="" es"">
                <head>
                    <meta charset="" UTF-8"">
                    <title>Huellas Conectadas</title>
                </head>
                <body style=""margin:0; padding:0; background-color:#ffffff; color:#000000;"">
                    <table width=""100%"" border=""0"" cellspacing=""0"" cellpadding=""0"" style=""max-width:600px; margin:0 auto;"">
                        <tr>
                            <td align=""center"" style=""padding:20px 10px;""> 
                                <!-- Logo --> 
                                <img src=""https://i.imgur.com/cWcz4HE.png"" alt=""Logo Huellas Conectadas"" style=""max-width:150px; height:auto;"" oncontextmenu=""return false;""> 
                            </td>
                        </tr>
                        <tr>
                            <td align=""center"" style=""padding:10px;"">
                                <h1 style=""margin:0; font-size:30px; font-family:Barlow,sans-serif !important; font-weight:bold;"">
                                    Conectemos huellas,<br> salvemos vidas
                                </h1>
                            </td>
                        </tr>
                        <tr>
                            <td style=""padding:20px; font-size:16px; font-family:Montserrat,serif; line-height:1.6; text-align:justify; color:#333333;"">
                                <p style=""margin:0 0 15px 0;""> ¡Hola, 
                                    <strong>{usuario.Nombre}</strong>!
                                    Te damos la bienvenida a 
                                    <span style=""color:#e59523; font-weight:bold;"">Huellas Conectadas</span>,
                                    un sitio donde vas a poder buscar y publicar mascotas extraviadas, en adopción o en búsqueda de un hogar temporal. 
                                </p>
                                <p style=""margin:0 0 15px 0;""> Creemos que cada publicación tiene el potencial de salvar una vida,
                                    por eso te pedimos que utilices el sitio de manera responsable. Conocé nuestras políticas de uso, haciendo 
                                    <a href=""https://localhost:44322/Terminos-y-Condiciones"" style=""color:#e59523; text-decoration:none; font-weight:bold;"">
                                        click acá</a>.
                                </p>
                                <p style=""margin:0 0 15px 0; text-align:center; font-size:30px; font-family:Barlow,sans-serif !important; font-weight:bold;""> ¡Gracias! 🐾🧡
                                </p>
                                <p style=""margin:0 0 15px 0;""> Podés dejarnos cualquier consulta o comentario en nuestra sección
                                    ayuda, visitando 
                                    <a href=""https://localhost:44322/Ayuda"" style=""color:#e59523; text-decoration:none; font-weight:bold;"">
                                        este link</a>.
                                </p>
                            </td>
                        </tr>
                        <tr>
                            <td align=""center"" style=""padding:20px;"">
                                <p style=""margin:0; text-align:center; font-size:16px; font-family:Montserrat,serif;"">
                                    ¡Seguinos en las redes sociales!
                                </p>
                                <br>
                                <!-- Íconos sociales --> 
                                <a href=""https://www.youtube.com/@redmascotasdemo"" style=""margin:0 5px; text-decoration:none;""> 
                                    <img src=""https://i.imgur.com/g7MrDgU.png"" alt=""YouTube"" width=""32"" style=""border:0;"" oncontextmenu=""return false;""> 
                                </a> 
                                <a href=""https://www.facebook.com/redmascotasdemo"" style=""margin:0 5px;text-decoration:none;""> 
                                    <img src=""https://i.imgur.com/h6sMkCL.png"" alt=""Facebook"" width=""32"" style=""border:0;"" oncontextmenu=""return false;""> 
                                </a> 
                                <a href=""https://instagram.com/redmascotasdemo"" style=""margin:0 5px; text-decoration:none;""> 
                                    <img src=""https://i.imgur.com/ZNKwf6l.png"" alt=""Instagram"" width=""32"" style=""border:0;"" oncontextmenu=""return false;""> 
                                </a> 
                                <a href=""https://x.com/redmascotasdemo"" style=""margin:0 5px;text-decoration:none;""> 
                                    <img src=""https://i.imgur.com/S2t7E1D.png"" alt=""X"" width=""32"" style=""border:0;"" oncontextmenu=""return false;""> 
                                </a> 
                                <a href=""https://www.tiktok.com/@redmascotasdemo"" style=""margin:0 5px; text-decoration:none;""> 
                                    <img src=""https://i.imgur.com/T9jkKUy.png"" alt=""TikTok"" width=""32"" style=""border:0;"" oncontextmenu=""return false;""> 
                                </a> 
                            </td>
                        </tr>
                        <tr>
                            <td align=""center"" style=""padding:15px; font-family:Montserrat,serif !important; font-size:12px; color:#999999;"">
                                Este mensaje fue enviado a
                                <a href="" mailto:{usuario.Email}"" style=""color:#999999; text-decoration:none;"">
                                    {usuario.Email}
                                </a>
                                por Huellas Conectadas.<br>
                            </td>
                        </tr>
                    </table>
                </body>
            </html>";
            return cuerpoMail;
        }
        /// <summary>
        /// Downloads the Google profile picture, converts it to WebP and stores it as profile.webp
        /// in a per-user folder named after the email with @ replaced by a dash, so name@host
        /// becomes name-host. It returns that relative path for the database, or the original URL
        /// if any step fails, so Usuario may hold either.
        /// </summary>
        private string DescargarImagenUsuario(string imageUrl, string userEmail)
        {
            try
            {
                // WebClient writes the download to a temporary file so ImageMagick can read it
                // from disk. The temporary file is deleted after the conversion.
                using (var client = new WebClient())
                {
                    // Reemplazar '@' por '-' en el email
                    string encodedEmail = userEmail.Replace("@", "-");

                    // Generar ruta relativa para DB
                    string relativePathUserData = "Multimedia/UserData/" + encodedEmail + "/profile.webp";

                    // Carpeta objetivo
                    string folderPath = Path.Combine(Server.MapPath("~/Multimedia/UserData"), encodedEmail);

                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }

                    // Nombre temporal
                    string tempPath = Path.Combine(folderPath, "temp_download");

                    // Descargar imagen original
                    client.DownloadFile(imageUrl, tempPath);

                    // Convertir a WebP
                    using (var image = new ImageMagick.MagickImage(tempPath))
                    {
                        image.Format = ImageMagick.MagickFormat.WebP;
                        image.Quality = 100;

                        string finalName = "profile.webp";
                        string finalPath = Path.Combine(folderPath, finalName);

                        image.Write(finalPath);
                    }

                    // Eliminar archivo temporal
                    File.Delete(tempPath);
                    //Retorno el path relativo de la imágen del usuario
                    return relativePathUserData;
                }
            }
            catch
            {
                return imageUrl;
            }
        }

        //Métodos para operatoria ubicaciones
        private void ModificarTextoLblUbicacionAutocompletar(string texto)
        {
            // Empty text, or text containing the placeholder, shows a dash instead of a location.
            if (!texto.Contains("Seleccionar...") && texto != "")
            {
                LblUbicacionAutocompletar.Text = $"Ubicación: {texto}";
            }
            else
            {
                LblUbicacionAutocompletar.Text = $"Ubicación: -";
            }
        }
        /// <summary>
        /// Replaces the list with a placeholder followed by the active municipalities of the given
        /// province.
        /// </summary>
        private void CargarDesplegableMunicipiosPorProvincia(Dominio.Provincia provincia)
        {
            LimpiarDropDownList(DdlMunicipios, "Seleccionar...");
            DdlMunicipios.DataSource = ubicacionDB.ListarMunicipiosActivosPorProvincia(provincia);
            DdlMunicipios.DataMember = "datos";
            DdlMunicipios.DataTextField = "Descripcion";
            DdlMunicipios.DataValueField = "ID";
            DdlMunicipios.DataBind();
        }
        private void CargarDesplegableLocalidadesPorMunicipio(Dominio.Municipio municipio)
        {
            LimpiarDropDownList(DdlLocalidades, "Seleccionar...");
            DdlLocalidades.DataSource = ubicacionDB.ListarLocalidadesActivasPorMunicipio(municipio);
            DdlLocalidades.DataMember = "datos";
            DdlLocalidades.DataTextField = "Descripcion";
            DdlLocalidades.DataValueField = "ID";
            DdlLocalidades.DataBind();
        }
        /// <summary>
        /// Moves the location picker on from the province step. An ordinary province loads its
        /// municipalities and shows that step. CABA has a single municipality of the same name, so
        /// that municipality is selected automatically and the picker goes straight to the locality
        /// step. Choosing the placeholder again clears the map link and warns, and load failures
        /// end in a warning.
        /// </summary>
        protected void DdlProvincias_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (DdlProvincias.SelectedItem.ToString() != "Seleccionar...")
                {
                    if (DdlProvincias.SelectedItem.ToString() != "CABA")
                    {
                        //Ubicación por Provincia y Municipio cargados manualmente por parte del Usuario
                        Dominio.Provincia provincia = new Dominio.Provincia();
                        provincia.ID = Convert.ToInt64(DdlProvincias.SelectedValue);
                        provincia.Descripcion = DdlProvincias.SelectedItem.ToString();
                        CargarDesplegableMunicipiosPorProvincia(provincia);
                        LblTitleUbicacionProvincia.Visible = false;
                        LblTitleUbicacionMunicipio.Visible = true;
                        LblTitleUbicacionLocalidad.Visible = false;
                        LblAsteriscoTitleUbicacionProvincia.Visible = false;
                        LblAsteriscoTitleUbicacionMunicipio.Visible = true;
                        LblAsteriscoTitleUbicacionLocalidad.Visible = false;
                        DdlProvincias.Visible = false;
                        DdlMunicipios.Visible = true;
                        BtnMostrarDesplegableProvincias.Visible = true;
                        ModificarTextoLblUbicacionAutocompletar(provincia.Descripcion);
                        linkUbicacion.HRef = "https://www.google.com/maps/search/" + Uri.EscapeDataString(provincia.Descripcion);
                    }
                    else
                    {
                        //Configuración automática para CABA
                        Dominio.Municipio municipio = new Dominio.Municipio();
                        municipio.Provincia.ID = Convert.ToInt64(DdlProvincias.SelectedValue);
                        municipio.Provincia.Descripcion = DdlProvincias.SelectedItem.ToString();
                        CargarDesplegableMunicipiosPorProvincia(municipio.Provincia);
                        //Reviso el value de CABA para la sección desplegable Municipio, lo busco por el texto. Solo tiene 1.
                        foreach (ListItem item in DdlMunicipios.Items)
                        {
                            // If no item is named CABA, the selection stays on the placeholder,
                            // and its value 0 is then used to load the localities.
                            if (item.Text == "CABA")
                            {
                                DdlMunicipios.SelectedValue = item.Value;
                                break;
                            }
                        }
                        //Luego de recuperar el value para seleccionar automáticamente la Sección Localidad sólo pondrá el value de CABA.
                        municipio.ID = Convert.ToInt64(DdlMunicipios.SelectedValue);
                        municipio.Descripcion = DdlMunicipios.SelectedItem.ToString();
                        CargarDesplegableLocalidadesPorMunicipio(municipio);
                        DdlProvincias.Visible = false;
                        DdlMunicipios.Visible = false;
                        DdlLocalidades.Visible = true;
                        BtnMostrarDesplegableMunicipios.Visible = true;
                        LblTitleUbicacionProvincia.Visible = false;
                        LblTitleUbicacionMunicipio.Visible = false;
                        LblTitleUbicacionLocalidad.Visible = true;
                        LblAsteriscoTitleUbicacionProvincia.Visible = false;
                        LblAsteriscoTitleUbicacionMunicipio.Visible = false;
                        LblAsteriscoTitleUbicacionLocalidad.Visible = true;
                        ModificarTextoLblUbicacionAutocompletar(municipio.Provincia.Descripcion);
                        linkUbicacion.HRef = "https://www.google.com/maps/search/" + Uri.EscapeDataString("Ciudad Autónoma de Buenos Aires");
                    }
                }
                else
                {
                    linkUbicacion.HRef = "";
                    hfWarning.Value = "Debe seleccionar una Provincia válida.";
                }
            }
            catch
            {
                hfWarning.Value = "No se pudo cargar la lista de Municipios. Por favor, intente nuevamente más tarde.";
            }

        }
        /// <summary>
        /// Moves from the municipality step to the locality step, loading the localities of the
        /// chosen municipality with the province taken from DdlProvincias.
        /// </summary>
        protected void DdlMunicipios_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (DdlMunicipios.SelectedItem.ToString() != "Seleccionar...")
                {
                    Dominio.Municipio municipio = new Dominio.Municipio();
                    municipio.ID = Convert.ToInt64(DdlMunicipios.SelectedValue);
                    municipio.Descripcion = DdlMunicipios.SelectedItem.ToString();
                    municipio.Provincia.ID = Convert.ToInt64(DdlProvincias.SelectedValue);
                    municipio.Provincia.Descripcion = DdlProvincias.SelectedItem.ToString();
                    CargarDesplegableLocalidadesPorMunicipio(municipio);
                    DdlMunicipios.Visible = false;
                    DdlLocalidades.Visible = true;
                    BtnMostrarDesplegableProvincias.Visible = false;
                    BtnMostrarDesplegableMunicipios.Visible = true;
                    LblTitleUbicacionProvincia.Visible = false;
                    LblTitleUbicacionMunicipio.Visible = false;
                    LblTitleUbicacionLocalidad.Visible = true;
                    LblAsteriscoTitleUbicacionProvincia.Visible = false;
                    LblAsteriscoTitleUbicacionMunicipio.Visible = false;
                    LblAsteriscoTitleUbicacionLocalidad.Visible = true;
                    ModificarTextoLblUbicacionAutocompletar(municipio.Descripcion + ", " + municipio.Provincia.Descripcion);
                    linkUbicacion.HRef = "https://www.google.com/maps/search/" + Uri.EscapeDataString(municipio.Descripcion + ", " + municipio.Provincia.Descripcion);
                }
                else
                {
                    linkUbicacion.HRef = "";
                    hfWarning.Value = "Debe seleccionar una Municipalidad válida.";
                }
            }
            catch
            {
                hfWarning.Value = "No se pudo cargar la lista de Localidades. Por favor, intente nuevamente más tarde.";
            }
        }
        /// <summary>
        /// Stores the chosen locality in Session, with its municipality and province taken from the
        /// other two dropdowns. DdlSeccionPublicar_SelectedIndexChanged requires it, and the cancel
        /// and success paths remove it. For CABA the label drops the repeated municipality, and the
        /// map search names the city in full. The section choice opens only after this point.
        /// </summary>
        protected void DdlLocalidades_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (DdlLocalidades.SelectedItem.ToString() != "Seleccionar...")
            {
                Dominio.Localidad localidad = new Dominio.Localidad();
                localidad.ID = Convert.ToInt64(DdlLocalidades.SelectedValue);
                localidad.Descripcion = DdlLocalidades.SelectedItem.ToString();
                localidad.Municipio.ID = Convert.ToInt64(DdlMunicipios.SelectedValue);
                localidad.Municipio.Descripcion = DdlMunicipios.SelectedItem.ToString();
                localidad.Municipio.Provincia.ID = Convert.ToInt64(DdlProvincias.SelectedValue);
                localidad.Municipio.Provincia.Descripcion = DdlProvincias.SelectedItem.ToString();
                Session["LocalidadSeleccionadaMisPublicaciones"] = localidad;
                
                LblTitleUbicacionProvincia.Visible = false;
                LblTitleUbicacionMunicipio.Visible = false;
                LblTitleUbicacionLocalidad.Visible = true;
                LblAsteriscoTitleUbicacionProvincia.Visible = false;
                LblAsteriscoTitleUbicacionMunicipio.Visible = false;
                LblAsteriscoTitleUbicacionLocalidad.Visible = true;

                
                ModificarTextoLblUbicacionAutocompletar(localidad.Descripcion + ", " + localidad.Municipio.Descripcion + ", " + localidad.Municipio.Provincia.Descripcion);
                linkUbicacion.HRef = "https://www.google.com/maps/search/" + Uri.EscapeDataString(localidad.Descripcion + ", " + localidad.Municipio.Descripcion + ", " + localidad.Municipio.Provincia.Descripcion);
                //Defensive Programing - Algoritmo de autocompletado para que en el mapa se encuentre puntualmente la ubicación para CABA
                if(localidad.Municipio.Provincia.Descripcion == "CABA")
                {
                    ModificarTextoLblUbicacionAutocompletar(localidad.Descripcion + ", " + localidad.Municipio.Provincia.Descripcion);
                    linkUbicacion.HRef = "https://www.google.com/maps/search/" + Uri.EscapeDataString(localidad.Descripcion + ", " + "Ciudad Autónoma de Buenos Aires");
                }
                //Habilito Seccion a publicar a lo sumo si está habilitada la sección localidad                
                DivSeccionPublicar.Style.Add("display", "flex");
            }
            else
            {
                linkUbicacion.HRef = "";
                hfWarning.Value = "Debe seleccionar una Localidad.";
            }
        }
        /// <summary>
        /// Goes back to the province step, empties the two lower lists, and clears the map link and
        /// the location label.
        /// </summary>
        protected void BtnMostrarDesplegableProvincias_Click(object sender, EventArgs e)
        {
            LimpiarDropDownList(DdlMunicipios, "Seleccionar...");
            LimpiarDropDownList(DdlLocalidades, "Seleccionar...");
            DdlLocalidades.Visible = false;
            DdlMunicipios.Visible = false;
            DdlProvincias.Visible = true;
            DdlProvincias.SelectedValue = "0";
            LblTitleUbicacionProvincia.Visible = true;
            LblTitleUbicacionMunicipio.Visible = false;
            LblTitleUbicacionLocalidad.Visible = false;
            LblAsteriscoTitleUbicacionProvincia.Visible = true;
            LblAsteriscoTitleUbicacionMunicipio.Visible = false;
            LblAsteriscoTitleUbicacionLocalidad.Visible = false;
            BtnMostrarDesplegableMunicipios.Visible = false;
            BtnMostrarDesplegableProvincias.Visible = false;
            ModificarTextoLblUbicacionAutocompletar("");
            linkUbicacion.HRef = "";
        }
        /// <summary>
        /// Goes back one step from the locality list and always forgets the saved locality, so the
        /// section handler no longer opens the form. CABA skips the municipality step on the way
        /// in, so on the way back it returns to the province step.
        /// </summary>
        protected void BtnMostrarDesplegableMunicipios_Click(object sender, EventArgs e)
        {
            Session.Remove("LocalidadSeleccionadaMisPublicaciones");
            if (DdlMunicipios.SelectedItem.ToString() != "CABA")
            {
                LimpiarDropDownList(DdlLocalidades, "Seleccionar...");
                DdlLocalidades.Visible = false;
                DdlMunicipios.Visible = true;
                DdlProvincias.Visible = false;
                Dominio.Provincia provincia = new Dominio.Provincia();
                provincia.ID = Convert.ToInt64(DdlProvincias.SelectedValue);
                provincia.Descripcion = DdlProvincias.SelectedItem.ToString();
                DdlMunicipios.SelectedValue = "0";
                LblTitleUbicacionProvincia.Visible = false;
                LblTitleUbicacionMunicipio.Visible = true;
                LblTitleUbicacionLocalidad.Visible = false;
                LblAsteriscoTitleUbicacionProvincia.Visible = false;
                LblAsteriscoTitleUbicacionMunicipio.Visible = true;
                LblAsteriscoTitleUbicacionLocalidad.Visible = false;
                BtnMostrarDesplegableMunicipios.Visible = false;
                BtnMostrarDesplegableProvincias.Visible = true;
                ModificarTextoLblUbicacionAutocompletar(provincia.Descripcion);
                linkUbicacion.HRef = "https://www.google.com/maps/search/" + Uri.EscapeDataString(provincia.Descripcion);
            }
            else
            {
                LimpiarDropDownList(DdlMunicipios, "Seleccionar...");
                LimpiarDropDownList(DdlLocalidades, "Seleccionar...");
                DdlLocalidades.Visible = false;
                DdlMunicipios.Visible = false;
                DdlProvincias.Visible = true;
                DdlProvincias.SelectedValue = "0";
                LblTitleUbicacionProvincia.Visible = true;
                LblTitleUbicacionMunicipio.Visible = false;
                LblTitleUbicacionLocalidad.Visible = false;
                LblAsteriscoTitleUbicacionProvincia.Visible = true;
                LblAsteriscoTitleUbicacionMunicipio.Visible = false;
                LblAsteriscoTitleUbicacionLocalidad.Visible = false;
                BtnMostrarDesplegableMunicipios.Visible = false;
                BtnMostrarDesplegableProvincias.Visible = false;
                ModificarTextoLblUbicacionAutocompletar("");
                linkUbicacion.HRef = "";
            }
        }
        /// <summary>
        /// Normalizes text for search: &amp; becomes y, accented vowels and ç lose their marks, and
        /// the result is upper-cased. Example: Ñandú &amp; Gato becomes ÑANDU Y GATO, since ñ is
        /// not mapped. A null argument throws on the first Replace.
        /// </summary>
        private string ReplaceSpecialCharacters(string text)
        {
            text = text.Replace('&', 'y');
            text = text.Replace('ç', 'c');
            text = text.Replace('Ç', 'c');
            text = text.Replace('á', 'a');
            text = text.Replace('é', 'e');
            text = text.Replace('í', 'i');
            text = text.Replace('ó', 'o');
            text = text.Replace('ú', 'u');
            text = text.Replace('Á', 'A');
            text = text.Replace('É', 'E');
            text = text.Replace('Í', 'I');
            text = text.Replace('Ó', 'O');
            text = text.Replace('Ú', 'U');
            text = text.ToUpper();
            return text;
        }
        /// <summary>
        /// Reloads the section whose button has the active class, then filters the bound list by
        /// the search text. The text is split on spaces, and a post matches when any word is
        /// contained in its name, location parts, breed, species or sex. Example: searching gato
        /// norte keeps posts whose species contains GATO or whose location contains NORTE.
        /// </summary>
        protected void BtnBuscar_Click(object sender, EventArgs e)
        {
            try
            {
                string buscar = TxtBuscar.Text;
                // The active class set by MostrarBordeSeccionSeleccionada is the only record of
                // which section is on screen.
                if (BtnAdopcion.CssClass.Contains("active"))
                {
                    CargarMascotasAdopcion();
                }
                else
                {
                    if (BtnTransitos.CssClass.Contains("active"))
                    {
                        CargarMascotasTransitos();
                    }
                    else
                    {
                        if (BtnPerdidas.CssClass.Contains("active"))
                        {
                            CargarMascotasPerdidas();
                        }
                    }
                }
                // An empty search still reloads the section above, but it shows a warning and
                // skips filtering.
                if (buscar != "")
                {
                    // The cast assumes a section loader bound a list in this request. With no
                    // active section, or a section without posts, DataSource is null, and the
                    // exception reaches the catch, which shows a generic error.
                    if (((List<Dominio.Mascota>)RepeaterMascotas.DataSource).Count > 0)
                    {
                        List<Dominio.Mascota> lista = (List<Dominio.Mascota>)RepeaterMascotas.DataSource;
                        List<Dominio.Mascota> listaFiltrada = new List<Dominio.Mascota>();
                        // Dividimos el string en palabras clave
                        var palabrasClave = ReplaceSpecialCharacters(buscar).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                        // Filtramos si al menos una palabra clave está contenida en alguno de estos campos
                        foreach (var mascota in lista)
                        {
                            // Keywords and field texts both pass through ReplaceSpecialCharacters,
                            // so matching ignores case and the mapped accents.
                            foreach (var palabra in palabrasClave)
                            {
                                if (ReplaceSpecialCharacters(mascota.Nombre).Contains(palabra) ||
                                    ReplaceSpecialCharacters(mascota.Localidad.Descripcion).Contains(palabra) ||
                                    ReplaceSpecialCharacters(mascota.Localidad.Municipio.Descripcion).Contains(palabra) ||
                                    ReplaceSpecialCharacters(mascota.Localidad.Municipio.Provincia.Descripcion).Contains(palabra) ||
                                    ReplaceSpecialCharacters(mascota.Raza).Contains(palabra) ||
                                    ReplaceSpecialCharacters(mascota.Especie.Descripcion).Contains(palabra) ||
                                    ReplaceSpecialCharacters(mascota.Sexo.Descripcion).Contains(palabra))
                                {
                                    listaFiltrada.Add(mascota);
                                    break; // salimos del foreach de palabras clave, ya que con una que coincida alcanza
                                }
                            }
                        }
                        // When nothing matches, the unfiltered list bound by the section loader
                        // stays and only a warning is shown.
                        if (listaFiltrada.Count > 0)
                        {
                            LblResultadosBusqueda.Text = $"Se encontraron {listaFiltrada.Count} coincidencias con su búsqueda";
                            RepeaterMascotas.DataSource = listaFiltrada;
                            RepeaterMascotas.DataBind();
                        }
                        else
                        {
                            hfWarning.Value = "No se han encontrado coincidencias con su búsqueda.";
                        }
                    }
                    else
                    {
                        hfError.Value = "No ha sido posible cargar las Mascotas para su Usuario. Por favor reintente en unos minutos.";
                    }
                }
                else
                {
                    hfWarning.Value = "No ha ingresado texto en el buscador.";
                }
            }
            catch
            {
                hfError.Value = "No se pudo realizar la búsqueda. Por favor reintente en unos minutos.";
            }
        }
        /// <summary>
        /// Clears the search box and the result count. Every section loader calls this, so a newly
        /// opened section starts unfiltered.
        /// </summary>
        private void BorrarCamposBusqueda()
        {
            TxtBuscar.Text = "";
            LblResultadosBusqueda.Text = "";
        }
    }
}
