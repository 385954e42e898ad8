/*
 * Lists the active donation entities with a free-text search and a province/locality filter, shown
 * through a paged Repeater. Every request reloads the full active list into listaEntidades in
 * Page_Load, before any event handler runs; handlers narrow that list and pass the result to
 * Asignar_Listado_Paginacion, which rebuilds the province dropdown and binds one page. Search
 * state lives in session: the filtered list under ListaEntidadesFiltrada and the chosen province
 * and locality under their own keys, so page links carrying IDP keep paging the filtered results.
 * Pager HTML is built in CargarPaginacion and read by the markup through GetPaginacion, and
 * failures are reported through hidden fields instead of exceptions.
 */
using Dominio;
using Negocio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Site
{
    public partial class Comunidad : System.Web.UI.Page
    {
        /// <summary>
        /// Data access used for every load of active entities, including the three counts taken in
        /// VisibilidadLabelBusqueda.
        /// </summary>
        private Entidad_DonacionesDB entidad_DonacionesDB = new Entidad_DonacionesDB();
        /// <summary>
        /// Working list for the current request. It is refilled in Page_Load and then may be
        /// replaced by a narrower list in the filter handlers before binding.
        /// </summary>
        private List<Entidad_Donaciones> listaEntidades = new List<Entidad_Donaciones>(); 
        /// <summary>
        /// Pager HTML built by CargarPaginacion during this request. It stays empty when the list
        /// fits on one page.
        /// </summary>
        string strPaginacion = string.Empty;
        protected void Page_Load(object sender, EventArgs e)
        {
            // This runs on postbacks too, so event handlers, which run after Page_Load, always
            // start from the freshly loaded full list.
            Cargar_Listado_Entidades();

            // On postbacks nothing is bound here; the event handler that fired does its own
            // binding.
            if (!IsPostBack)
            {
                try
                {
                    if (Session["ListaEntidadesFiltrada"] == null)
                    {
                        //Asigno todas las entidades
                        Asignar_Listado_Paginacion(listaEntidades);
                    }
                    else
                    {
                        // A first load without a page number (IDP) drops a leftover filtered list
                        // and location filter from a previous visit and shows the full list; the
                        // page links keep paging through the filtered list.
                        if (TxtBuscar.Text == "" && Request.QueryString["IDP"] == null)
                        {
                            Asignar_Listado_Paginacion(listaEntidades);
                            Session.Remove("ListaEntidadesFiltrada");
                            Session.Remove("FiltroProvinciaEntidadesSeleccionada");
                            Session.Remove("FiltroLocalidadEntidadesSeleccionada");
                        }
                        else
                        {
                            // Reached for page links (IDP present) or a non-empty search box, so
                            // paging continues over the stored search result.
                            Asignar_Listado_Paginacion((List<Entidad_Donaciones>)Session["ListaEntidadesFiltrada"]);
                        }
                    }
                }
                catch
                {
                    // Any failure in the branch above, including a bad cast of the session value,
                    // ends up as this message.
                    hfError.Value = "Ocurrió un error al cargar uno o más filtros";
                }
            }

            // Runs on every request so both labels always reflect the current session state.
            VisibilidadLabelBusqueda();

            // Registered on every request, postbacks included.
            ClientScript.RegisterStartupScript(this.GetType(), "SetCursorPositionScript", "setCursorPosition();", true);
        }

        private void VisibilidadLabelBusqueda()
        {
            // Picks the total-count wording: 0 gives the "no entities" text, 1 gives the singular,
            // and any other count keeps the plural, e.g. 7 gives "Hay 7 Entidades activas."
            LblTotalEntidades.Text = "Hay " + entidad_DonacionesDB.ListarActivasFront().Count.ToString() + " Entidades activas.";
            if (entidad_DonacionesDB.ListarActivasFront().Count == 0)
            {
                LblTotalEntidades.Text = "No hay Entidades cargadas.";
            }
            if (entidad_DonacionesDB.ListarActivasFront().Count == 1)
            {
                LblTotalEntidades.Text = "Hay 1 Entidad activa.";
            }
            // The search-results label depends only on whether a filtered list is stored, not on
            // the search box.
            if (Session["ListaEntidadesFiltrada"] == null)
            {
                //Si se carga la pág y el listado es null, no debería aparecer ningún label. Si se hizo clic en "Mostrar todas entidades", tampoco debería aparecer.
                LblResultadosBusqueda.Text = "";
            }
            else
            {
                // Example: a stored list of 3 gives "Se han encontrado 3 coincidencias…", while 1
                // switches to the singular text below.
                var cantidad_de_resultados = ((List<Entidad_Donaciones>)Session["ListaEntidadesFiltrada"]).Count;
                LblResultadosBusqueda.Text = "Se han encontrado " + cantidad_de_resultados.ToString() + " coincidencias con su búsqueda.";
                if (cantidad_de_resultados == 1)
                {
                    LblResultadosBusqueda.Text = "Se ha encontrado 1 coincidencia con su búsqueda.";
                }
            }
        }
        /// <summary>
        /// Replaces listaEntidades with the current active list. Any exception leaves the previous
        /// value in place and sets only the error message.
        /// </summary>
        private void Cargar_Listado_Entidades()
        {
            try
            {
                listaEntidades = entidad_DonacionesDB.ListarActivasFront();

                if (listaEntidades.Count > 0)
                {
                    // The complete list is kept in session only when it has at least one entity.
                    Session["ListadoEntidadesCompleto"] = listaEntidades;

                }
            }

            catch
            {
                hfError.Value = "No se encontraron Entidades cargadas en el sistema. Reintente en unos minutos";

            }

        }
        /// <summary>
        /// Rebuilds the province dropdown from the list that is about to be shown, so it offers
        /// only provinces present in those results, then binds the current page.
        /// </summary>
        private void Asignar_Listado_Paginacion(List<Entidad_Donaciones> listaEntidadesRecibida)
        {
            CargarDdlFiltroUbicacionProvincias(listaEntidadesRecibida);

            try
            {
                // A non-numeric IDP or PageSize makes Convert throw inside CargarPaginacion, which
                // ends here with the error message.
                PagedDataSource objetoPDS = CargarPaginacion(listaEntidadesRecibida);

                RepeaterEntidades.DataSource = objetoPDS;
                RepeaterEntidades.DataBind();

            }
            catch
            {
                hfError.Value = "Las entidades no pueden ser mostradas en este momento, reintente en unos minutos.";

            }
        }
        /// <summary>
        /// Page size defaults to 15 unless the query string carries PageSize, which must parse as
        /// an int.
        /// </summary>
        int CalcularItemsPorPagina()
        {
            int cantidad_items_por_pagina = 15;
            if (Request.QueryString["PageSize"] != null)
            {
                cantidad_items_por_pagina = Convert.ToInt32(Request.QueryString["PageSize"]);
            }
            return cantidad_items_por_pagina;
        }
        /// <summary>
        /// Sets up paging for the list and builds the pager HTML into strPaginacion. IDP in the
        /// query string is one-based and defaults to 1.
        /// </summary>
        private PagedDataSource CargarPaginacion(List<Entidad_Donaciones> listaEntidades)
        {
            //Cargar paginacion
            PagedDataSource objetoPDS = new PagedDataSource();
            objetoPDS.DataSource = listaEntidades;
            objetoPDS.AllowPaging = true;

            // A second registration with the same key in one request is ignored by
            // ClientScriptManager, so repeated binds add the call once.
            ClientScript.RegisterStartupScript(this.GetType(), "calcPageSizeScript", "calcPageSize();", true);

            objetoPDS.PageSize = CalcularItemsPorPagina();

            int currentPage;
            if (Request.QueryString["IDP"] != null)
            {
                currentPage = Convert.ToInt32(Request.QueryString["IDP"]);
            }
            else
            {
                currentPage = 1;
            }
            // PagedDataSource uses a zero-based index, so IDP=1 maps to index 0.
            objetoPDS.CurrentPageIndex = currentPage - 1;

            strPaginacion = "";

            // A page number past the end sends the browser back to page 1.
            if (currentPage > objetoPDS.PageCount)
            {
                Response.Redirect("Comunidad.aspx?IDP=1");
            }
            else if (listaEntidades.Count <= objetoPDS.PageSize)
            {
                if (currentPage != 1)
                {
                    // The whole list fits on one page, so no pager is built, and any IDP other
                    // than 1 is sent back to page 1.
                    Response.Redirect("Comunidad.aspx?IDP=1");
                }
            }
            else
            { 

                // Worked case: 40 entities at 15 per page give PageCount 3, so IDP=2 renders
                // "(Página 2 de 3)", a link to 1, page 2 as the current span, and a link to 3.
                if (objetoPDS.PageCount > 0)
                {

                    strPaginacion += "<li class='page-item texto'> (Página " + currentPage + " de " + objetoPDS.PageCount + ")</li><div style='display: flex;'>";
                }

                if (!objetoPDS.IsFirstPage && currentPage < 2)
                {
                    if (strPaginacion != "")
                    {
                        strPaginacion += "<a href='Comunidad.aspx?IDP=" + Convert.ToString(currentPage - 1) + "' class='page-link'>" + (currentPage - 1) + "</a>";


                    }
                    else
                    {
                        strPaginacion += "<a href='Comunidad.aspx?IDP=" + Convert.ToString(currentPage - 1) + "' class='page-link'>" + (currentPage - 1) + "</a>";
                    }
                }

                // Middle pages only: needs at least three pages and a current page that is neither
                // first nor last. It emits previous, current and next, and closes the flex div.
                if (objetoPDS.PageCount > 2 && currentPage >= 2 && currentPage != objetoPDS.PageCount)
                {
                    strPaginacion += "<a href='Comunidad.aspx?IDP=" + Convert.ToString(currentPage - 1) + "' class='page-link'>" + (currentPage - 1) + "</a>";
                    strPaginacion += "<span class='page-link actual-page'>" + currentPage + "</span>";
                    strPaginacion += "<li class='page-item'><a href = 'Comunidad.aspx?IDP=" + Convert.ToString(currentPage + 1) + "' class='page-link'>" + (currentPage + 1) + "</a></li></div>";
                }

                // The first page shows itself plus a link to page 2; reaching this branch means
                // there are at least two pages.
                if (currentPage == 1)
                {
                    strPaginacion += "<span class='page-link actual-page'>" + currentPage + "</span>";
                    strPaginacion += "<li class='page-item'><a href = 'Comunidad.aspx?IDP=" + Convert.ToString(currentPage + 1) + "' class='page-link'>" + (currentPage + 1) + "</a></li></div>";
                }

                // On the last page only the previous page and the current one are shown, wrapped
                // in their own div, and the flex div is closed.
                if (currentPage == objetoPDS.PageCount)
                {
                    strPaginacion += "<div>" + "<a href='Comunidad.aspx?IDP=" + Convert.ToString(currentPage - 1) + "' class='page-link'>" + (currentPage - 1) + "</a>";
                    strPaginacion += "<span class='page-link actual-page'>" + currentPage + "</span></div></div>";
                }
            }

            return objetoPDS;
        }
        protected string GetPaginacion()
        {
            return strPaginacion;
        }
        /// <summary>
        /// Returns a number from 2000 to 3999 as text. Upper bound 4000 is exclusive in
        /// Random.Next.
        /// </summary>
        protected string GetNumRandom()
        {
            Random rnd = new Random();
            return rnd.Next(2000, 4000).ToString();
        }

        private void CargarDdlFiltroUbicacionProvincias(List<Entidad_Donaciones> listaEntidades)
        {
            // Takes each entity's province, keeps the first one per ID and sorts by name. Example:
            // entities in provinces 3, 1, 3 yield two items, ordered alphabetically by
            // Descripcion.
            List<Provincia> listaProvinciasFiltrada = listaEntidades.Select(e => e.Localidad.Municipio.Provincia).GroupBy(p => p.ID).Select(g => g.First()).OrderBy(p => p.Descripcion).ToList();

            DdlFiltroProvincia.DataSource = listaProvinciasFiltrada;
            DdlFiltroProvincia.DataTextField = "Descripcion";
            DdlFiltroProvincia.DataValueField = "ID";
            DdlFiltroProvincia.DataBind();

            // The placeholder goes at index 0 with value "0" after binding, because DataBind would
            // otherwise clear it.
            DdlFiltroProvincia.Items.Insert(0, new System.Web.UI.WebControls.ListItem("Seleccionar...", "0"));
        }
        /// <summary>
        /// Fills the locality dropdown with the localities of the visible entities that belong to
        /// the chosen province.
        /// </summary>
        private void CargarDdlFiltroUbicacionLocalidades(Provincia provinciaSeleccionada, List<Entidad_Donaciones> listadoEntidadesVisible)
        {
            List<Localidad> listaLocalidadesFiltrada = new List<Localidad>();

            //Cargar la lista con las Localidades que correspondan a la Provincia seleccionada
            foreach (var entidad in listadoEntidadesVisible)
            {
                // Matches by province name, not ID. Each locality is listed once.
                if (entidad.Localidad.Municipio.Provincia.Descripcion == provinciaSeleccionada.Descripcion && !listaLocalidadesFiltrada.Any(l => l.ID == entidad.Localidad.ID))
                {
                    listaLocalidadesFiltrada.Add(entidad.Localidad);
                }
            }

            // The dropdown is rebound only when at least one locality was found; otherwise it
            // keeps its old items and a warning is set.
            if (listaLocalidadesFiltrada.Count > 0)
            {
                DdlFiltroLocalidad.DataSource = null;

                DdlFiltroLocalidad.DataSource = listaLocalidadesFiltrada;
                DdlFiltroLocalidad.DataMember = "datos";
                DdlFiltroLocalidad.DataTextField = "Descripcion";
                DdlFiltroLocalidad.DataValueField = "ID";
                DdlFiltroLocalidad.DataBind();

                DdlFiltroLocalidad.Items.Insert(0, new System.Web.UI.WebControls.ListItem("Seleccionar...", "0"));                
            }
            else
            {
                hfWarning.Value = "Se produjo un error al cargar las localidades de la Provincia " + provinciaSeleccionada;
            }

        }
        protected void BtnBuscar_Click(object sender, EventArgs e)
        {
            FiltrarListadoEntidadesPrincipal();
        }

        /// <summary>
        /// Central filter. It applies the session location filter first, then the search words,
        /// stores and binds the result, and otherwise shows everything or warns. The province and
        /// locality handlers and the show-provinces button call it after updating session state.
        /// </summary>
        private void FiltrarListadoEntidadesPrincipal() 
        {
            List<Entidad_Donaciones> listaEntidadesFiltradaPorProvinciaLocalidadBuscador = new List<Entidad_Donaciones>();
            try
            {
                // A locality filter is only honoured when a province filter is also stored.
                if (Session["FiltroProvinciaEntidadesSeleccionada"] != null)
                {
                    Localidad localidadSeleccionada = new Localidad();
                    localidadSeleccionada.Municipio.Provincia = (Provincia)Session["FiltroProvinciaEntidadesSeleccionada"];

                    if (Session["FiltroLocalidadEntidadesSeleccionada"] != null)
                    {
                        localidadSeleccionada = (Localidad)Session["FiltroLocalidadEntidadesSeleccionada"];

                        listaEntidadesFiltradaPorProvinciaLocalidadBuscador = FiltrarListadoEntidadesPorLocalidadSeleccionada(listaEntidades, localidadSeleccionada);
                    }
                    else
                    {
                        listaEntidadesFiltradaPorProvinciaLocalidadBuscador = FiltrarListadoEntidadesPorProvinciaSeleccionada(listaEntidades, localidadSeleccionada.Municipio.Provincia);
                    }
                }

                if (listaEntidadesFiltradaPorProvinciaLocalidadBuscador.Count > 0)
                {
                    // Narrowing listaEntidades here makes the text search below look only inside
                    // the location result. If the location filter matched nothing, the search runs
                    // over the full list.
                    listaEntidades = listaEntidadesFiltradaPorProvinciaLocalidadBuscador;
                }

                if (TxtBuscar.Text != "")
                {
                    // Both the query and each entity field go through ReplaceSpecialCharacters, so
                    // matching ignores case and the listed accents.
                    listaEntidadesFiltradaPorProvinciaLocalidadBuscador = FiltrarListadoEntidadesPorBuscador(listaEntidades, ReplaceSpecialCharacters(TxtBuscar.Text));
                }

                else if (Session["FiltroProvinciaEntidadesSeleccionada"] == null)
                {
                    // With no text and no province filter there is nothing to filter, so all
                    // stored search state is dropped and the full list is shown.
                    Session.Remove("ListaEntidadesFiltrada");
                    if (Session["FiltroLocalidadEntidadesSeleccionada"] != null)
                    {
                        Session.Remove("FiltroLocalidadEntidadesSeleccionada");
                    }
                    MostrarTodasEntidades();
                }

                // When there is no text but a location filter matched, the location result itself
                // is what gets stored and shown.
                if (listaEntidadesFiltradaPorProvinciaLocalidadBuscador.Count > 0)
                {
                    Session["ListaEntidadesFiltrada"] = listaEntidadesFiltradaPorProvinciaLocalidadBuscador;


                    //Carga las localidades disponibles del filtro actual
                    if (Session["FiltroProvinciaEntidadesSeleccionada"] != null)
                    {
                        // Reloading the localities from the current result keeps the locality
                        // dropdown limited to what is on screen.
                        CargarDdlFiltroUbicacionLocalidades((Provincia)Session["FiltroProvinciaEntidadesSeleccionada"], listaEntidadesFiltradaPorProvinciaLocalidadBuscador);

                    }

                    Asignar_Listado_Paginacion(listaEntidadesFiltradaPorProvinciaLocalidadBuscador);

                }
                else
                {
                    if (TxtBuscar.Text != "" || Session["FiltroProvinciaEntidadesSeleccionada"] != null || Session["FiltroLocalidadEntidadesSeleccionada"] != null)
                    {
                        // An earlier warning, such as a failed locality load, is not overwritten.
                        if (hfWarning.Value == "")
                        {
                            hfWarning.Value = "No se encontraron coincidencias con su búsqueda.";
                        }
                    }
                }
            }
            catch
            {
                hfError.Value = "No se pudo realizar la búsqueda, reintente en unos minutos.";
            }
            // Refreshes the labels once more, after the session list may have changed.
            VisibilidadLabelBusqueda();
        }
        /// <summary>
        /// Normalizes text for comparison. '&amp;' becomes 'y', the cedilla and acute-accented
        /// vowels lose their marks, and the result is upper-cased. Example: "Café &amp; Té" becomes
        /// "CAFE Y TE". Other marked letters are left as they are.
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
        /// Keeps an entity when any search word appears in its name, description, locality,
        /// municipality or province. Example: "NORTE ROJA" keeps entities containing either word.
        /// </summary>
        private List<Entidad_Donaciones> FiltrarListadoEntidadesPorBuscador(List<Entidad_Donaciones> listaEntidadesSinFiltrar, string textoBusqueda)
        {
            List<Entidad_Donaciones> listaEntidadesFiltrada = new List<Entidad_Donaciones>();
            // Splitting on spaces with RemoveEmptyEntries means a query of only spaces has no
            // words and matches nothing.
            string[] busquedaArray = textoBusqueda.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var entidad in listaEntidadesSinFiltrar)
            {
                foreach (var palabraBuscada in busquedaArray)
                {
                    if (ReplaceSpecialCharacters(entidad.Nombre).Contains(palabraBuscada)
                        || ReplaceSpecialCharacters(entidad.Localidad.Descripcion).Contains(palabraBuscada)
                        || ReplaceSpecialCharacters(entidad.Localidad.Municipio.Descripcion).Contains(palabraBuscada)
                        || ReplaceSpecialCharacters(entidad.Localidad.Municipio.Provincia.Descripcion).Contains(palabraBuscada)
                        || ReplaceSpecialCharacters(entidad.Descripcion).Contains(palabraBuscada))
                    {
                        listaEntidadesFiltrada.Add(entidad);
                        // Stops at the first matching word so an entity is added once.
                        break;
                    }
                }
            }

            return listaEntidadesFiltrada;
        }
        protected void BtnMostrarTodas_Click(object sender, EventArgs e)
        {
            MostrarTodasEntidades();
        }

        /// <summary>
        /// Clears the search text, the filtered list and the location filter, reloads the data and
        /// rebuilds the province filter from the full list.
        /// </summary>
        private void MostrarTodasEntidades()
        {
            Session.Remove("ListaEntidadesFiltrada");
            Session.Remove("FiltroProvinciaEntidadesSeleccionada");
            Session.Remove("FiltroLocalidadEntidadesSeleccionada");
            TxtBuscar.Text = "";

            // Reloading is needed because a handler may have narrowed listaEntidades earlier in
            // this request. ResetearFiltroProvincia_Y_Localidad reads that field next.
            Cargar_Listado_Entidades();
            ResetearFiltroProvincia_Y_Localidad();
            Asignar_Listado_Paginacion(listaEntidades);

            VisibilidadLabelBusqueda();
            TxtBuscar.Focus();
        }

        //Filtros por ubicación
        protected void DdlFiltroProvincia_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Swaps the province dropdown for the locality one.
            divFiltroProvincia.Style.Add("display", "none");
            divFiltroLocalidad.Style.Add("display", "flex");

            if (Session["ListaEntidadesFiltrada"] != null)
            {
                // Starting from the stored search result makes the province narrow the current
                // results instead of the whole list.
                listaEntidades = (List<Entidad_Donaciones>)Session["ListaEntidadesFiltrada"];
            }

            Provincia provinciaSeleccionada = new Provincia();
            // Selecting the "Seleccionar..." item stores a province with ID 0.
            provinciaSeleccionada.ID = Convert.ToInt64(DdlFiltroProvincia.SelectedValue);
            provinciaSeleccionada.Descripcion = DdlFiltroProvincia.SelectedItem.ToString();

            Session["FiltroProvinciaEntidadesSeleccionada"] = provinciaSeleccionada;

            //Desmarcar el filtro de Localidad
            if (Session["FiltroLocalidadEntidadesSeleccionada"] != null)
            {
                // A previously chosen locality is dropped so only the new province applies.
                Session.Remove("FiltroLocalidadEntidadesSeleccionada");
            }

            //Ejecutar filtrado de las entidades
            FiltrarListadoEntidadesPrincipal();

            //Actualizar la etiqueta del labelUbicacionFiltroSeleccionada
            ActualizarLabelFiltroUbicacionSeleccionada(provinciaSeleccionada.Descripcion);
        }
        /// <summary>
        /// Keeps entities whose province ID equals the selected one; an empty input gives an empty
        /// result.
        /// </summary>
        private List<Entidad_Donaciones> FiltrarListadoEntidadesPorProvinciaSeleccionada(List<Entidad_Donaciones> listaEntidadesActual, Provincia provinciaSeleccionada)
        {
            List<Entidad_Donaciones> listaFiltradaPorProvincia = new List<Entidad_Donaciones>();

            foreach (var entidad in listaEntidadesActual)
            {
                if (entidad.Localidad.Municipio.Provincia.ID == provinciaSeleccionada.ID)
                {
                    listaFiltradaPorProvincia.Add(entidad);
                }
            }
            return listaFiltradaPorProvincia;
        }

        protected void DdlFiltroLocalidad_SelectedIndexChanged(object sender, EventArgs e)
        {
            // "0" is the placeholder value inserted at index 0 of the dropdown.
            if (DdlFiltroLocalidad.SelectedValue != "0")
            {
                if (Session["ListaEntidadesFiltrada"] != null)
                {
                    listaEntidades = (List<Entidad_Donaciones>)Session["ListaEntidadesFiltrada"];
                }

                Localidad localidadSeleccionada = new Localidad();
                localidadSeleccionada.ID = Convert.ToInt64(DdlFiltroLocalidad.SelectedValue);
                localidadSeleccionada.Descripcion = DdlFiltroLocalidad.SelectedItem.ToString();
                // The province comes from session so the label below can show "Locality,
                // Province".
                localidadSeleccionada.Municipio.Provincia = (Provincia)Session["FiltroProvinciaEntidadesSeleccionada"];

                Session["FiltroLocalidadEntidadesSeleccionada"] = localidadSeleccionada;

                //Ejecutar filtrado de las entidades
                FiltrarListadoEntidadesPrincipal();

                //Actualizar la etiqueta del labelUbicacionFiltroSeleccionada
                ActualizarLabelFiltroUbicacionSeleccionada(localidadSeleccionada.Descripcion + ", " + localidadSeleccionada.Municipio.Provincia.Descripcion);

            }
            else //Si se selecciona la opcion "Seleccionar..." del combo ddlLocalidad
            {
                if (Session["FiltroProvinciaEntidadesSeleccionada"] != null)
                {
                    Provincia provincia = (Provincia)Session["FiltroProvinciaEntidadesSeleccionada"];

                    // Without a locality the province alone filters the list again.
                    Session.Remove("FiltroLocalidadEntidadesSeleccionada");
                    FiltrarListadoEntidadesPrincipal();
                    ActualizarLabelFiltroUbicacionSeleccionada(provincia.Descripcion);
                }
            }
        }

        /// <summary>
        /// Matches on locality ID only.
        /// </summary>
        private List<Entidad_Donaciones> FiltrarListadoEntidadesPorLocalidadSeleccionada(List<Entidad_Donaciones> listaEntidadesActual, Localidad localidadSeleccionada)
        {
            List<Entidad_Donaciones> listadoFiltrado = new List<Entidad_Donaciones>();

            foreach (var entidad in listaEntidadesActual)
            {
                if (entidad.Localidad.ID == localidadSeleccionada.ID)
                {
                    listadoFiltrado.Add(entidad);
                }
            }
            return listadoFiltrado;
        }

        /// <summary>
        /// Returns to the province dropdown, clears both location filters and re-runs the filter so
        /// only any text search still applies.
        /// </summary>
        protected void BtnMostrarDesplegableProvincias_Click(object sender, EventArgs e)
        {
            //Permitir al usuario volver al desplegable de provincias luego de haber seleccionado el filtro de localidad
            divFiltroProvincia.Style.Add("display", "flex");
            divFiltroLocalidad.Style.Add("display", "none");
            //Desmarcar los filtros seleccionados
            Session.Remove("FiltroProvinciaEntidadesSeleccionada");
            Session.Remove("FiltroLocalidadEntidadesSeleccionada");

            FiltrarListadoEntidadesPrincipal();

            if (Session["ListaEntidadesFiltrada"] != null)
            {
                // The province list is rebuilt from whatever is now shown: the stored search
                // result if one exists, otherwise the freshly reloaded full list.
                CargarDdlFiltroUbicacionProvincias((List<Entidad_Donaciones>)Session["ListaEntidadesFiltrada"]);
            }
            else
            {
                Cargar_Listado_Entidades();
                CargarDdlFiltroUbicacionProvincias(listaEntidades);
            }
            // Passing an empty text hides the selected-location box.
            ActualizarLabelFiltroUbicacionSeleccionada("");
        }

        /// <summary>
        /// Shows the chosen location as both text and tooltip. An empty text hides the container
        /// and any other text shows it.
        /// </summary>
        private void ActualizarLabelFiltroUbicacionSeleccionada(string texto)
        {
            LblUbicacionSeleccionada.Text = texto;
            LblUbicacionSeleccionada.ToolTip = texto;

            //Ocultar o mostrar label de localidad/provincia seleccionada
            if (texto != "")
            {
                divFiltroUbicacionSeleccionada.Style.Add("display", "flex");
            }
            else
            {
                divFiltroUbicacionSeleccionada.Style.Add("display", "none");
            }
        }

        /// <summary>
        /// Restores the province dropdown view, hides the location label and rebinds provinces from
        /// listaEntidades, so the caller must have loaded that field first.
        /// </summary>
        private void ResetearFiltroProvincia_Y_Localidad()
        {
            divFiltroProvincia.Style.Add("display", "flex");
            divFiltroLocalidad.Style.Add("display", "none");
            ActualizarLabelFiltroUbicacionSeleccionada("");
            // Uses the current listaEntidades, so after MostrarTodasEntidades it lists the
            // provinces of all entities.
            CargarDdlFiltroUbicacionProvincias(listaEntidades);
        }
    }
}
