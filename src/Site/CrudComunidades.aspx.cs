using Dominio;
using Negocio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Site
{
    public partial class CrudComunidades : Page
    {
        /// <summary>
        /// A new page instance is built for each request, so these fields start empty on every
        /// postback. Values between requests come from the controls and Session.
        /// </summary>
        Entidad_Donaciones entidad = new Entidad_Donaciones();
        Entidad_DonacionesDB entidadDB = new Entidad_DonacionesDB();
        UbicacionDB ubicacionDB = new UbicacionDB();
        // Extensiones de imagen aceptadas para la entidad
        string[] extensions = { ".jpg", ".jpeg", ".png", ".webp" };
        protected void Page_Load(object sender, EventArgs e)
        {
            // Si no esta logueado, redirije al inicio
            if (Session["Login"] != null && Session["Usuario"] != null)
            {
                Usuario usuario = (Usuario)Session["Usuario"];
                // Only the user with exactly this ID may use the page. Everyone else is sent to
                // Inicio.aspx with the rejection flag set.
                if (usuario.ID != "100000000000000000001")
                {
                    Session["MensajeRechazo"] = true;
                    Response.Redirect("Inicio.aspx");
                }
                else
                { //Si el usuario es administrador sigue y ejecuta el codigo
                    // Runs only on the first load. Rebinding on postbacks would replace the items
                    // and lose what the user selected.
                    if (!IsPostBack)
                    { // Si es la primera carga de la pagina
                        ValidarMensajeExitoAgregarModificarEntidad();
                        CargarDesplegableEntidades();
                        CargarDesplegableProvincias();
                        // The state selector stays hidden until an existing entity is chosen.
                        DivEstadoEntidad.Style.Add("display", "none");
                    }
                }
            }
            else
            {
                Session["MensajeRechazo"] = true;
                Response.Redirect("Inicio.aspx");
            }
        }
        private void ValidarMensajeExitoAgregarModificarEntidad()
        {
            // Set by the add and modify handlers just before their redirect. It is shown once on
            // the next load and then removed, so later loads show nothing.
            if (Session["MensajeExito"] != null)
            {
                hfSuccess.Value = Session["MensajeExito"].ToString();
                // Limpiar campos
                ResetearCampos();
                CargarDesplegableEntidades();

                // Eliminar los valores de sesión después de leerlos
                Session.Remove("MensajeExito");
                Session.Remove("AccionRealizada");
            }
        }
        private void SeleccionarItemPreviamenteSeleccionado(DropDownList dropDownList, string itemSeleccionado)
        {
            for (int i = 0; i < dropDownList.Items.Count; i++)
            {
                // Matches by visible text and never selects the "-" placeholder. It stops at the
                // first match.
                if (dropDownList.Items[i].Text == itemSeleccionado && itemSeleccionado != "-")
                {
                    dropDownList.SelectedValue = itemSeleccionado;
                    return;
                }
            }

        }
        private void CargarDesplegableEntidades()
        {
            try
            {
                LimpiarDropDownList(DdlEntidadesExistentes, "-");
                DdlEntidadesExistentes.DataSource = entidadDB.ListarActivasBack();
                DdlEntidadesExistentes.DataTextField = "Nombre";
                DdlEntidadesExistentes.DataValueField = "ID";
                DdlEntidadesExistentes.DataBind();
            }
            catch
            {
                hfError.Value = "Error al cargar las entidades existentes.";
            }
        }
        private void CargarDesplegableProvincias()
        {
            try
            {
                LimpiarDropDownList(DdlProvincias, "-");
                DdlProvincias.DataSource = ubicacionDB.ListarProvinciasActivas();
                DdlProvincias.DataTextField = "Descripcion";
                DdlProvincias.DataValueField = "ID";
                DdlProvincias.DataBind();

                // Deshabilitar los Dropdowns superiores
                DdlMunicipios.Enabled = false;
                DdlLocalidades.Enabled = false;
            }
            catch
            {
                hfError.Value = "Error al cargar Provincias.";
            }

        }
        private void CargarDesplegableMunicipiosPorProvincia(Localidad localidad)
        {
            try
            {
                LimpiarDropDownList(DdlMunicipios, "-");
                DdlMunicipios.DataSource = ubicacionDB.ListarMunicipiosActivosPorProvincia(localidad.Municipio.Provincia);
                DdlMunicipios.DataTextField = "Descripcion";
                DdlMunicipios.DataValueField = "ID";
                DdlMunicipios.DataBind();
            }
            catch
            {
                hfError.Value = "Error al cargar Municipalidades para la Provincia " + localidad.Municipio.Provincia.Descripcion + ".";

            }

        }
        private void CargarDesplegableLocalidadesPorMunicipio(Localidad localidad)
        {
            try
            {
                LimpiarDropDownList(DdlLocalidades, "-");
                DdlLocalidades.DataSource = ubicacionDB.ListarLocalidadesActivasPorMunicipio(localidad.Municipio);
                DdlLocalidades.DataTextField = "Descripcion";
                DdlLocalidades.DataValueField = "ID";
                DdlLocalidades.DataBind();
            }
            catch
            {
                hfError.Value = "Error al cargar Localidades para la Municipalidad " + localidad.Municipio.Descripcion + " y la Provincia " + localidad.Municipio.Provincia.Descripcion + ".";
            }
        }
        protected void BtnCancelar_Click(object sender, EventArgs e)
        {
            ResetearCampos(); // Limpia todos los campos
            hfWarning.Value = "Operación cancelada. Los cambios no se guardaron.";
        }
        /// <summary>
        /// Every dropdown set here must contain an item with value "0", or assigning SelectedValue
        /// fails.
        /// </summary>
        private void ResetearCampos()
        {
            // Restablecer Dropdown de seleccion de entidad a la situacion inicial
            DdlEntidadesExistentes.SelectedValue = "0";
            DivEstadoEntidad.Style.Add("display", "none");

            // Limpiar los campos relacionados con la entidad
            TxtNombre.Text = "";
            DdlProvincias.SelectedValue = "0";
            DdlMunicipios.SelectedValue = "0";
            DdlLocalidades.SelectedValue = "0";
            TxtDescripcion.Text = "";
            TxtLink.Text = "";
            TxtContacto1.Text = "";
            TxtContacto2.Text = "";
            TxtContacto3.Text = "";
            TxtContacto4.Text = "";

            // Restablecer imagen a estado inicial
            imgPreview.Src = "#";
            imgPreview.Attributes.Add("title", "");
            imgPreview.Style.Add("display", "none");
            LabelImageUpload.Attributes["data-file-names"] = "Seleccionar imágen...";
            DdlEstado.SelectedValue = "1";
        }
        protected void DdlEntidadesExistentes_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Si selecciono una Entidad en el desplegable
            if (DdlEntidadesExistentes.SelectedValue != "0")
            {
                CargarCamposConEntidad();

                BtnModificar.Enabled = true;
                BtnCancelar.Enabled = true;
                DivEstadoEntidad.Style.Add("display", "flex");
            }
            // Sino
            else
            {
                BtnModificar.Enabled = false;
                BtnCancelar.Enabled = false;

                ResetearCampos();
                DivEstadoEntidad.Style.Add("display", "none");
            }

        }
        private void CargarCamposConEntidad()
        {
            // BuscarPorId replaces the whole object, so no field set earlier on entidad survives
            // this call.
            entidad.ID = Convert.ToInt64(DdlEntidadesExistentes.SelectedValue);
            entidad = entidadDB.BuscarPorId(entidad); // Busco la entidad seleccionada en el desplegable

            TxtNombre.Text = entidad.Nombre;
            // Each list is loaded before its SelectedValue is set, parent before child, because a
            // value that is not in the list cannot be selected.
            CargarDesplegableProvincias();
            DdlProvincias.SelectedValue = entidad.Localidad.Municipio.Provincia.ID.ToString();
            DdlProvincias.Enabled = true;
            CargarDesplegableMunicipiosPorProvincia(entidad.Localidad);
            DdlMunicipios.SelectedValue = entidad.Localidad.Municipio.ID.ToString();
            DdlMunicipios.Enabled = true;
            CargarDesplegableLocalidadesPorMunicipio(entidad.Localidad);
            DdlLocalidades.SelectedValue = entidad.Localidad.ID.ToString();
            DdlLocalidades.Enabled = true;
            
            TxtDescripcion.Text = entidad.Descripcion;
            TxtLink.Text = entidad.Link;
            TxtContacto1.Text = entidad.Contacto.Contacto_1;
            TxtContacto2.Text = entidad.Contacto.Contacto_2;
            TxtContacto3.Text = entidad.Contacto.Contacto_3;
            TxtContacto4.Text = entidad.Contacto.Contacto_4;
            imgPreview.Attributes.Add("title", entidad.Imagen.Link);
            imgPreview.Src = entidad.Imagen.Link;
            imgPreview.Style.Add("display", "flex");
            // Obtener el nombre de archivo y setear su valor en el data atributo
            LabelImageUpload.Attributes["data-file-names"] = Path.GetFileName(entidad.Imagen.Link);
            LabelImageUpload.Attributes["class"] += " selected";
            // Defaults to active, then switches to inactive only when Estado is false.
            DdlEstado.SelectedValue = "1";

            if (entidad.Estado == false)
            {
                DdlEstado.SelectedValue = "0";
            }
        }
        private void CargarEntidadConCampos()
        {
            entidad.Nombre = TxtNombre.Text;
            // "0" when no localidad is chosen, which ValidarCamposObligatorios rejects.
            entidad.Localidad.ID = Convert.ToInt64(DdlLocalidades.SelectedValue);
            entidad.Descripcion = TxtDescripcion.Text;
            entidad.Link = TxtLink.Text;
            entidad.Contacto.Contacto_1 = TxtContacto1.Text;
            entidad.Contacto.Contacto_2 = TxtContacto2.Text;
            entidad.Contacto.Contacto_3 = TxtContacto3.Text;
            entidad.Contacto.Contacto_4 = TxtContacto4.Text;
            // Only the value "1" means active. Any other value stores false.
            entidad.Estado = DdlEstado.SelectedValue == "1";
            // Las imágenes se agregan al objeto entidad con 'CargarLinkImagenEnEntidad()'
        }
        private bool CargarLinkImagenEnEntidad()
        {
            if (FileUploadImagen.HasFile)
            {
                // Guardar la imagen en el servidor
                string extension = Path.GetExtension(Path.GetFileName(FileUploadImagen.PostedFile.FileName)).ToLower(); // Obtiene la extensión de archivo (si agrega algo o nada no importa) y la convierte a minúsculas
                string folderPath = Server.MapPath("~/Multimedia/Comunidad/EntitiesData/");
                // The file name depends only on the entity ID. For example, ID 42 with a PNG
                // upload gives "imagen_42.png", stored as
                // "Multimedia/Comunidad/EntitiesData/imagen_42.png".
                string prefijo = "imagen_" + entidad.ID.ToString();

                // Eliminar archivos anteriores con cualquier extensión

                // Rechazar archivos que no sean imágenes
                if (!extensions.Contains(extension))
                {
                    return false;
                }

                // Deletes the same prefix with every accepted extension, so replacing
                // "imagen_42.jpg" with a PNG leaves one file per entity.
                foreach (var ext in extensions)
                {
                    string prevFilePath = Path.Combine(folderPath, prefijo + ext);
                    if (File.Exists(prevFilePath))
                    {
                        File.Delete(prevFilePath);
                    }
                }

                // Calcular la ruta completa
                string ruta_folder = Path.Combine(folderPath, prefijo + extension);

                // Guardar la imagen en la ruta especificada
                FileUploadImagen.SaveAs(ruta_folder);

                // Crear la URL de la imagen guardada para mostrarla en un img
                entidad.Imagen.Link = "Multimedia/Comunidad/EntitiesData/" + prefijo + extension;

                return true;
            }
            else if (imgPreview.Src != "#" && imgPreview.Src != "" && imgPreview.Src != null)
            {
                entidad.Imagen.Link = imgPreview.Src;

                return true;
            }
            else
            {
                return false;
            }

        }
        private bool ValidarCamposObligatorios()
        {
            // The four contacts are joined so that at least one non-empty contact is enough. For
            // example, only TxtContacto3 filled passes.
            string TotalContactos = TxtContacto1.Text + TxtContacto2.Text + TxtContacto3.Text + TxtContacto4.Text;
            bool imagenPresente = false;

            // Verifica si hay un archivo o una imagen previamente cargada
            if (FileUploadImagen.HasFile || (imgPreview.Src != "#" && imgPreview.Src != "" && imgPreview.Src != null))
            {
                imagenPresente = true;
            }
            // Solo verifica si alguno de estos esta vacio para no comprobar todo los 8 simplificando codigo 
            if (entidad.Nombre != "" && entidad.Localidad.ID != 0 && TotalContactos != "" && imagenPresente)  
            {
                return true; // Si todos los campos no están vacíos y hay una imagen, devuelve true
            }

            return false; // Si algún campo está vacío o no hay imagen, devuelve false
        }
        protected void BtnAgregar_Click(object sender, EventArgs e)
        {
            try
            {
                CargarEntidadConCampos();
                // Si los campos obligatorios están completos:
                if (ValidarCamposObligatorios())
                {
                    // Rechazar archivos que no sean imágenes antes de insertar la entidad
                    if (FileUploadImagen.HasFile && !extensions.Contains(Path.GetExtension(FileUploadImagen.PostedFile.FileName).ToLower()))
                    {
                        hfWarning.Value = "No se pudo cargar la imagen. Asegúrese de seleccionar una imagen válida.";
                        return;
                    }
                    // The extension check above runs first, so a rejected file never leaves a
                    // newly inserted entity without its image.
                    entidad = entidadDB.Agregar(entidad); // Modifico el objeto 'entidad'.
                                                          // Necesito su ID para determinar ruta donde guardo la imagen. Por ende lo llamo acá.
                    CargarLinkImagenEnEntidad(); // Completo el campo Link del objeto 'Imagen' dentro del objeto 'entidad'
                    entidadDB.AgregarImagen(entidad); // Modifico en la BD el registro de la imagen que se ha insertado con el campo Link vacío. Se actualiza con el Link correcto.
                    // Devolver mensaje de éxito y actualizar la lista
                    Session["MensajeExito"] = "Entidad agregada correctamente.";
                    Session["AccionRealizada"] = "AgregarEntidad"; // Guardo la acción realizada en sesión
                    // Passing false avoids the abort exception that the catch below would turn
                    // into an error message. Redirecting to the same URL makes a browser refresh
                    // reload the page instead of posting the form again.
                    Response.Redirect(Request.RawUrl, false);  // Redirige a sí mismo
                    Context.ApplicationInstance.CompleteRequest(); // Finaliza la solicitud
                }
                else
                {
                    hfWarning.Value = "Hay campos obligatorios sin completar ó falta seleccionar imagen.";
                }



            }
            catch
            {
                hfError.Value = "Error. No se pudo agregar la Entidad.";
            }
        }
        protected void BtnModificar_Click(object sender, EventArgs e)
        {
            try
            {
                CargarEntidadConCampos();

                // Si los campos cumplen ciertos requisitos:
                if (ValidarCamposObligatorios())
                {
                    // The ID is taken from the dropdown, because the entidad field is fresh on
                    // this request and has no ID of its own.
                    entidad.ID = Convert.ToInt64(DdlEntidadesExistentes.SelectedValue); // Cargamos el objeto 'entidad' con el ID seleccionado en el desplegable

                    // False when there is neither an uploaded file nor an existing preview, or
                    // when the file extension is rejected. Nothing is modified in those cases.
                    if (CargarLinkImagenEnEntidad())
                    {
                        entidadDB.Modificar(entidad); // Modifico el objeto 'entidad' y los subobjetos 'Contacto' e 'Imagen' dentro de 'entidad'

                        // Devolver mensaje de éxito y actualizar la lista
                        Session["MensajeExito"] = "Se ha modificado correctamente la Entidad.";
                        Session["AccionRealizada"] = "ModificarEntidad";  // Guardo la acción realizada en sesión
                        Response.Redirect(Request.RawUrl, false);  // Redirige a sí mismo
                        Context.ApplicationInstance.CompleteRequest();  // Finaliza la solicitud
                    }
                    else
                    {
                        hfWarning.Value = "No se pudo cargar la imagen. Asegúrese de seleccionar una imagen válida.";

                    }
                }
                else
                {
                    hfWarning.Value = "Hay campos obligatorios sin completar ó falta seleccionar imagen.";
                }

            }
            catch
            {
                hfError.Value = "Error. No se pudo modificar la Entidad.";
            }
        }
        private void LimpiarDropDownList(DropDownList dropDownList, string primerValor)
        {
            // Value "0" is the marker for no selection throughout the page, and it is what
            // ResetearCampos and the validations test for.
            dropDownList.Items.Clear();
            dropDownList.Items.Add(new ListItem(primerValor, "0"));
            dropDownList.SelectedValue = "0";

        }
        protected void DdlProvincia_SelectedIndexChanged(object sender, EventArgs e)
        {

            try
            {
                // The placeholder is detected by its text "-", not by its value.
                if (DdlProvincias.SelectedItem.ToString() != "-")
                {
                    Provincia auxProvincia = new Provincia();
                    auxProvincia.ID = Convert.ToInt64(DdlProvincias.SelectedValue);
                    auxProvincia.Descripcion = DdlProvincias.SelectedItem.ToString();

                    // Both child lists are cleared so that a municipio or localidad from the
                    // previous province cannot stay selected.
                    LimpiarDropDownList(DdlMunicipios, "-");
                    LimpiarDropDownList(DdlLocalidades, "-");
                    DdlMunicipios.DataSource = ubicacionDB.ListarMunicipiosActivosPorProvincia(auxProvincia);
                    DdlMunicipios.DataMember = "datos";
                    DdlMunicipios.DataTextField = "Descripcion";
                    DdlMunicipios.DataValueField = "ID";
                    DdlMunicipios.DataBind();
                    DdlProvincias.Enabled = true;
                    DdlMunicipios.Enabled = true;
                    // Localidades stay disabled until a municipio is chosen.
                    DdlLocalidades.Enabled = false;
                }
                else
                {
                    DdlMunicipios.Enabled = false;
                    DdlLocalidades.Enabled = false;
                }

            }
            catch
            {
                hfError.Value = "No se pudo cargar la lista de Municipios. Por favor, intente nuevamente más tarde.";
            }
        }
        protected void DdlMunicipio_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (DdlMunicipios.SelectedItem.ToString() != "-")
                {
                    Municipio auxMunicipio = new Municipio();
                    auxMunicipio.ID = Convert.ToInt64(DdlMunicipios.SelectedValue);
                    auxMunicipio.Descripcion = DdlMunicipios.SelectedItem.ToString();
                    auxMunicipio.Provincia.ID = Convert.ToInt64(DdlProvincias.SelectedValue);
                    auxMunicipio.Provincia.Descripcion = DdlProvincias.SelectedItem.ToString();

                    LimpiarDropDownList(DdlLocalidades, "-");
                    DdlLocalidades.DataSource = ubicacionDB.ListarLocalidadesActivasPorMunicipio(auxMunicipio);
                    DdlLocalidades.DataMember = "datos";
                    DdlLocalidades.DataTextField = "Descripcion";
                    DdlLocalidades.DataValueField = "ID";
                    DdlLocalidades.DataBind();
                    DdlProvincias.Enabled = true;
                    DdlMunicipios.Enabled = true;
                    DdlLocalidades.Enabled = true;
                }
                else
                {
                    DdlLocalidades.Enabled = false;

                }


            }
            catch
            {
                hfWarning.Value = "No se pudo cargar la lista de Localidades. Por favor, intente nuevamente más tarde.";
            }

        }

    }
}
