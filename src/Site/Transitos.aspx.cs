/*
 * Shows the active listings of the "Tránsitos" section in a repeater, fifteen per page, and
 * narrows them by free text, four attribute dropdowns and a province-then-locality choice. Every
 * request first reloads the full list in Page_Load. The event handlers, which run afterwards, then
 * filter that list through FiltrarListadoMascotasPrincipal. The filtered result and the chosen
 * province and locality are kept in Session, so they survive the plain GET requests that the pager
 * links make, which carry only the IDP page number. After each filtering pass the repeater is
 * rebound, the pager HTML is rebuilt, and the attribute dropdowns are refilled from the listings
 * now shown while keeping the user's earlier choice.
 */
using Dominio;
using Negocio;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Site
{
    public partial class Transitos : System.Web.UI.Page
    {
        private MascotaDB mascotaDB = new MascotaDB();
        /// <summary>
        /// Used only to read the active size catalog in CargarDdlTamaños.
        /// </summary>
        private Tamaño_MascotaDB tamaño_MascotaDB = new Tamaño_MascotaDB();
        /// <summary>
        /// Full list of active listings for the section, filled on each request by
        /// Cargar_Listado_Mascotas. The location handlers replace it with the stored filtered list
        /// before filtering further.
        /// </summary>
        private List<Mascota> listaMascotas = new List<Mascota>();
        /// <summary>
        /// Pager HTML built by CargarPaginacion and returned by GetPaginacion. It stays empty when
        /// the list fits on one page.
        /// </summary>
        private string strPaginacion = string.Empty;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on postbacks too, so listaMascotas holds the full list before any button or
            // dropdown handler runs, because those handlers fire after Page_Load.
            Cargar_Listado_Mascotas();

            if (!IsPostBack)
            {
                try
                {
                    // On a first GET there are three cases: no stored search, which shows
                    // everything; a stored search with no text, no dropdown filter and no page
                    // number (IDP), where the search and its location filter are dropped and
                    // everything is shown; otherwise the stored filtered list is shown again, for
                    // example when the pager links navigate between pages.
                    if (Session["ListaMascotasFiltradaTransitos"] == null)
                    {
                        Asignar_Listado_Paginacion(listaMascotas);
                        CargarValoresFiltros(listaMascotas);
                    }
                    else
                    if (TxtBuscar.Text == "" && !ValidarFiltrosAplicados() && Request.QueryString["IDP"] == null)
                    {
                        Asignar_Listado_Paginacion(this.listaMascotas);
                        CargarValoresFiltros(listaMascotas);
                        Session.Remove("ListaMascotasFiltradaTransitos");
                        Session.Remove("FiltroProvinciaTransitosSeleccionada");
                        Session.Remove("FiltroLocalidadTransitosSeleccionada");
                    }
                    else
                    {
                        // The stored list is the last non-empty result of
                        // FiltrarListadoMascotasPrincipal. Rebinding it with the IDP from the URL
                        // shows the requested page of that result.
                        List<Mascota> listadoMascotas_Mostrar = (List<Mascota>)Session["ListaMascotasFiltradaTransitos"];
                        Asignar_Listado_Paginacion(listadoMascotas_Mostrar);
                        CargarValoresFiltros(listadoMascotas_Mostrar);
                    }

                }
                catch
                {
                    // Any exception from binding or from rebuilding the dropdowns ends up here.
                    // The message goes to a hidden field and the page still renders.
                    hfError.Value = "Ocurrió un error al cargar uno o más filtros";
                }
            }

            // Runs on every request so the total count matches the current data. Filtering
            // handlers call it again because they run after this point and may change the stored
            // result.
            VisibilidadLabelBusqueda();
            // Registered on every response, postbacks included. The fixed key keeps it from being
            // added twice on one page.
            ClientScript.RegisterStartupScript(this.GetType(), "SetCursorPositionScript", "setCursorPosition();", true);

        }

        private void VisibilidadLabelBusqueda()
        {
            // The section list is fetched anew for each of the three counts. The final text
            // depends on the count: 0 gives the "no listings" sentence, 1 the singular sentence,
            // and any other number the plural one, so 7 gives "Hay 7 publicaciones...".
            LblTotalMascotas.Text = $"Hay {mascotaDB.ListarActivasPorSeccion("Tránsitos").Count.ToString()} publicaciones de Mascotas en búsqueda de tránsito.";
            if (mascotaDB.ListarActivasPorSeccion("Tránsitos").Count == 0)
                LblTotalMascotas.Text = $"No hay publicaciones de Mascotas en búsqueda de tránsito.";

            if (mascotaDB.ListarActivasPorSeccion("Tránsitos").Count == 1)
                LblTotalMascotas.Text = $"Hay 1 publicación de Mascota en búsqueda de tránsito.";


            // The result line reads only the stored filtered list, so it is blank whenever no
            // search result is stored, even though listings are shown.
            if (Session["ListaMascotasFiltradaTransitos"] == null)
                LblResultadosBusqueda.Text = $"";
            else
            {
                int cantidadMascotasEncontradas = ((List<Mascota>)Session["ListaMascotasFiltradaTransitos"]).Count;
                LblResultadosBusqueda.Text = $"Se han encontrado {cantidadMascotasEncontradas} coincidencias con su búsqueda.";
                if (cantidadMascotasEncontradas == 1)
                    LblResultadosBusqueda.Text = $"Se ha encontrado 1 coincidencia con su búsqueda.";
            }
        }

        /// <summary>
        /// Fetches the active listings of the section into listaMascotas and keeps a copy in
        /// Session.
        /// </summary>
        private void Cargar_Listado_Mascotas()
        {
            try
            {
                // On failure listaMascotas keeps its prior value, which on a fresh request is the
                // empty list from the field initializer.
                listaMascotas = mascotaDB.ListarActivasPorSeccion("Tránsitos");

                if (listaMascotas.Count > 0)
                {
                    // The Session copy is written only when there is at least one listing, so an
                    // empty result leaves any earlier copy in place.
                    Session.Add("ListadoMascotasTransitos", listaMascotas);
                }
            }
            catch
            {
                hfError.Value = "No se encontraron publicaciones de Mascotas en búsqueda de Tránsito. Reintente en unos minutos";
            }
        }

        /// <summary>
        /// Binds one page of the given list to the repeater and refreshes the province options to
        /// match that list.
        /// </summary>
        private void Asignar_Listado_Paginacion(List<Mascota> listaMascotasRecibida)
        {
            // Runs outside the try, so a failure while building the province dropdown reaches the
            // caller's handler instead of this one.
            CargarDdlFiltroUbicacionProvincias(listaMascotasRecibida);
            try
            {
                // Builds the pager HTML as a side effect, and may redirect to page 1 when the
                // requested page is out of range.
                PagedDataSource pagedDataSource = CargarPaginacion(listaMascotasRecibida);

                RepeaterMascotas.DataSource = pagedDataSource;
                RepeaterMascotas.DataBind();
            }
            catch
            {
                hfError.Value = "No se pudo realizar la búsqueda, reintente en unos minutos.";
            }

        }

        /// <summary>
        /// Wraps the list in a 15-per-page source positioned at the page given by IDP, and fills
        /// strPaginacion with the matching pager links.
        /// </summary>
        private PagedDataSource CargarPaginacion(List<Mascota> listadoMascotas)
        {
            PagedDataSource pagedDataSource = new PagedDataSource();
            pagedDataSource.DataSource = listadoMascotas;
            pagedDataSource.AllowPaging = true;
            pagedDataSource.PageSize = 15;

            int currentPage;
            if (Request.QueryString["IDP"] != null)
            {
                // IDP is the 1-based page number from the pager links. PagedDataSource uses a
                // 0-based index, hence the minus one below.
                currentPage = Convert.ToInt32(Request.QueryString["IDP"]);
            }
            else
            {
                currentPage = 1;
            }
            pagedDataSource.CurrentPageIndex = currentPage - 1;
            // Reset on each call, so only the last binding in a request decides the pager.
            strPaginacion = "";

            // A page past the end, such as IDP=5 with 3 pages, sends the browser back to the first
            // page.
            if (currentPage > pagedDataSource.PageCount)
                Response.Redirect("Transitos.aspx?IDP=1");
            else
            {
                // A list of up to 15 listings fits on one page. No pager HTML is built, and any
                // page other than 1 redirects to page 1.
                if (listadoMascotas.Count <= pagedDataSource.PageSize)
                {
                    if (currentPage != 1)
                        Response.Redirect("Transitos.aspx?IDP=1");
                }
                else
                {
                    // From here the pager shows at most three numbers. With 40 listings there are
                    // 3 pages: IDP=1 shows 1 as current and a link to 2; IDP=2 shows a link to 1,
                    // 2 as current and a link to 3; IDP=3 shows a link to 2 and 3 as current. The
                    // flex div opened here is closed by whichever branch below runs.
                    if (pagedDataSource.PageCount > 0)
                    {
                        strPaginacion += $"<li class='page-item texto'> (Página {currentPage.ToString()} de {pagedDataSource.PageCount.ToString()})</li><div style='display: flex;'>";
                    }

                    if (!pagedDataSource.IsFirstPage && currentPage < 2)
                    {
                        if (strPaginacion != "")
                            strPaginacion += $"<a href='Transitos.aspx?IDP={System.Convert.ToString(currentPage - 1)}' class='page-link'>{currentPage - 1}</a>";
                        else
                            strPaginacion += $"<a href='Transitos.aspx?IDP={Convert.ToString(currentPage - 1)}' class='page-link'>{currentPage - 1}</a>";
                    }

                    // Middle pages only: this needs at least three pages and a current page that
                    // is neither the first nor the last.
                    if (pagedDataSource.PageCount > 2 && currentPage >= 2 && currentPage != pagedDataSource.PageCount)
                    {
                        strPaginacion += $"<a href='Transitos.aspx?IDP={Convert.ToString(currentPage - 1)}' class='page-link'>{currentPage - 1}</a>";
                        strPaginacion += $"<span class='page-link actual-page'>{currentPage}</span>";
                        strPaginacion += $"<li class='page-item'><a href = 'Transitos.aspx?IDP={Convert.ToString(currentPage + 1)}' class='page-link'>{currentPage + 1}</a></li></div>";
                    }

                    // First page of a multi-page list: the current number plus a link to the next
                    // page.
                    if (currentPage == 1)
                    {
                        strPaginacion += $"<span class='page-link actual-page'>{currentPage.ToString()}</span>";
                        strPaginacion += $"<li class='page-item'><a href = 'Transitos.aspx?IDP={Convert.ToString(currentPage + 1)}' class='page-link'>{currentPage + 1}</a></li></div>";
                    }

                    // The last page shows a link to the previous page plus the current page, and
                    // closes the flex div. With exactly two pages, page 2 takes only this branch.
                    if (currentPage == pagedDataSource.PageCount)
                    {
                        strPaginacion += $"<div><a href='Transitos.aspx?IDP={Convert.ToString(currentPage - 1)}' class='page-link'>{currentPage - 1}</a>";
                        strPaginacion += $"<span class='page-link actual-page'>{currentPage.ToString()}</span></div></div>";
                    }

                }
            }
            return pagedDataSource;
        }
        /// <summary>
        /// Returns the HTML built in this request, or the empty string if no binding ran.
        /// </summary>
        protected string GetPaginacion()
        {
            return this.strPaginacion;
        }


        /// <summary>
        /// A new Random on each call returns a value from 2000 to 3999, because Next excludes its
        /// upper bound.
        /// </summary>
        protected string GetNumRandom()
        {
            return new Random().Next(2000, 4000).ToString();
        }

        #region Funciones Auxiliares
        /// <summary>
        /// Leaves a single "-" item with value "0" selected. Other code relies on this: "-" is read
        /// as "no filter", and ResetearFiltros selects value "0".
        /// </summary>
        private void LimpiarDropDownList(DropDownList dropDownList)
        {
            dropDownList.Items.Clear();
            dropDownList.Items.Add(new ListItem("-", "0"));
            dropDownList.SelectedValue = "0";
        }

        /// <summary>
        /// Matches by text but selects by value. This works because the data-bound items in these
        /// dropdowns use the same string for both. When the earlier choice is no longer offered, or
        /// was "-", the "-" item set by LimpiarDropDownList stays selected.
        /// </summary>
        private void SeleccionarItemPreviamenteSeleccionado(DropDownList dropDownList, string itemSeleccionado)
        {
            for (int i = 0; i < dropDownList.Items.Count; i++)
            {
                if (dropDownList.Items[i].Text == itemSeleccionado && itemSeleccionado != "-")
                {
                    dropDownList.SelectedValue = itemSeleccionado;
                    break;
                }
            }
        }
        #endregion

        #region Carga Filtros
        /// <summary>
        /// Each dropdown offers only the values present in the given list, so the options narrow as
        /// the results narrow.
        /// </summary>
        private void CargarValoresFiltros(List<Mascota> listaMascotasRecibida)
        {
            CargarDdlEspecies(listaMascotasRecibida);
            CargarDdlSexos(listaMascotasRecibida);
            CargarDdlEdades(listaMascotasRecibida);
            CargarDdlTamaños(listaMascotasRecibida);
        }
        private void CargarDdlEspecies(List<Mascota> listaMascotasRecibida)
        {
            // The current choice must be read before the clear below, which drops every item.
            string itemSeleccionado = DdlEspecies.SelectedItem.ToString();
            LimpiarDropDownList(DdlEspecies);

            // Duplicates are removed, then values are sorted alphabetically: listings of species
            // B, A, B give the options "-", A, B.
            List<string> listadoEspecies = listaMascotasRecibida
                .Select(mascota => mascota.Especie.Descripcion)
                .Distinct()
                .OrderBy(especie => especie)
                .ToList();

            DdlEspecies.DataSource = listadoEspecies;
            DdlEspecies.DataBind();

            SeleccionarItemPreviamenteSeleccionado(DdlEspecies, itemSeleccionado);

        }
        private void CargarDdlSexos(List<Mascota> listaMascotasRecibida)
        {
            string itemSeleccionado = DdlSexos.SelectedItem.ToString();
            LimpiarDropDownList(DdlSexos);

            List<string> listadoSexos = listaMascotasRecibida
                .Select(mascota => mascota.Sexo.Descripcion)
                .Distinct()
                .OrderBy(sexo => sexo)
                .ToList();

            DdlSexos.DataSource = listadoSexos;
            DdlSexos.DataBind();

            SeleccionarItemPreviamenteSeleccionado(DdlSexos, itemSeleccionado);

        }
        private void CargarDdlEdades(List<Mascota> listaMascotasRecibida)
        {
            string itemSeleccionado = DdlEdades.SelectedItem.ToString();
            LimpiarDropDownList(DdlEdades);

            // Ages are sorted by their Orden field, not alphabetically. The second Distinct
            // removes repeated descriptions while keeping that order.
            List<string> listadoEdades = listaMascotasRecibida
                .Select(mascota => mascota.Edad)
                .Distinct()
                .OrderBy(edad => edad.Orden)
                .Select(edad => edad.Descripcion)
                .Distinct()
                .ToList();


            DdlEdades.DataSource = listadoEdades;
            DdlEdades.DataBind();

            SeleccionarItemPreviamenteSeleccionado(DdlEdades, itemSeleccionado);

        }
        private void CargarDdlTamaños(List<Mascota> listaMascotasRecibida)
        {
            string itemSeleccionado = DdlTamaños.SelectedItem.ToString();
            LimpiarDropDownList(DdlTamaños);

            // Sizes come from the active catalog, so they keep the catalog's order. A size missing
            // from the active catalog never appears, even if a listing has it.
            List<Tamaño_Mascota> todosTamaños = tamaño_MascotaDB.ListarActivos();

            List<Tamaño_Mascota> listaDistinctTamaños = new List<Tamaño_Mascota>();

            foreach (Tamaño_Mascota tamaño in todosTamaños)
            {
                // The first listing with a matching size adds it, and break moves on to the next
                // catalog size.
                foreach (Mascota mascota in listaMascotasRecibida)
                {
                    if (tamaño.ID == mascota.Tamaño.ID)
                    {
                        if (listaDistinctTamaños.Count == 0)
                        {
                            listaDistinctTamaños.Add(tamaño);
                            break;
                        }
                        // This check keeps a size from being added a second time when the catalog
                        // holds the same ID twice.
                        bool tamañoYaAgregado = false;
                        foreach (Tamaño_Mascota t in listaDistinctTamaños)
                        {
                            if (tamaño.ID == t.ID)
                            {
                                tamañoYaAgregado = true;
                                break;
                            }
                        }
                        if (!tamañoYaAgregado)
                        {
                            listaDistinctTamaños.Add(tamaño);
                            break;
                        }
                    }
                }
            }

            DdlTamaños.DataSource = listaDistinctTamaños;
            DdlTamaños.DataTextField = "Descripcion";
            // The value is the description too, so SeleccionarItemPreviamenteSeleccionado and the
            // description-based filter both match it.
            DdlTamaños.DataValueField = "Descripcion";
            DdlTamaños.DataBind();

            SeleccionarItemPreviamenteSeleccionado(DdlTamaños, itemSeleccionado);

        }
        private void CargarDdlFiltroUbicacionProvincias(List<Mascota> listaMascotas)
        {
            // Keeps one entry per province ID, the first one met, sorted by description. The value
            // is the ID, which the province handler reads with Convert.ToInt64.
            List<Provincia> listaProvincias = listaMascotas
            .Select(m => m.Localidad.Municipio.Provincia)
            .GroupBy(p => p.ID)
            .Select(g => g.First())
            .OrderBy(p => p.Descripcion)
            .ToList();

            DdlFiltroProvincia.DataSource = listaProvincias;
            DdlFiltroProvincia.DataTextField = "Descripcion";
            DdlFiltroProvincia.DataValueField = "ID";
            DdlFiltroProvincia.DataBind();

            // Agregar el elemento por defecto
            DdlFiltroProvincia.Items.Insert(0, new ListItem("Seleccionar...", "0"));
        }
        /// <summary>
        /// Fills the locality dropdown with the localities of the visible listings that belong to
        /// the chosen province, matched by description. Each locality is listed once.
        /// </summary>
        private void CargarDdlFiltroUbicacionLocalidades(Provincia provinciaSeleccionada, List<Mascota> listadoMascotasVisible)
        {
            List<Localidad> listadoLocalidadesActualizado = new List<Localidad>();

            foreach (Mascota mascota in listadoMascotasVisible)
            {
                // The province is matched by description, while repeats of a locality are detected
                // by ID.
                if (mascota.Localidad.Municipio.Provincia.Descripcion == provinciaSeleccionada.Descripcion && !listadoLocalidadesActualizado.Any(l => l.ID == mascota.Localidad.ID))
                    listadoLocalidadesActualizado.Add(mascota.Localidad);
            }



            // With no match, the locality dropdown keeps its previous items and only a warning is
            // set.
            if (listadoLocalidadesActualizado.Count > 0)
            {

                DdlFiltroLocalidad.DataSource = null;
                DdlFiltroLocalidad.DataSource = listadoLocalidadesActualizado;
                DdlFiltroLocalidad.DataMember = "datos";
                DdlFiltroLocalidad.DataTextField = "Descripcion";
                DdlFiltroLocalidad.DataValueField = "ID";
                DdlFiltroLocalidad.DataBind();


                // Agregar el elemento por defecto
                DdlFiltroLocalidad.Items.Insert(0, new ListItem("Seleccionar...", "0"));
            }
            else
                hfWarning.Value = $"Se produjo un error al cargar las localidades de la Provincia {provinciaSeleccionada}";
        }
        #endregion

        #region Filtrado
        /// <summary>
        /// The search button and the filter button run the same full pass, so each reads the text
        /// box and all four dropdowns.
        /// </summary>
        protected void BtnBuscar_Click(object sender, EventArgs e)
        {
            FiltrarListadoMascotasPrincipal();
        }

        protected void BtnFiltrar_Click(object sender, EventArgs e)
        {
            FiltrarListadoMascotasPrincipal();

        }

        /// <summary>
        /// Filters in a fixed order: the stored location filter, then text, then the four
        /// dropdowns, all combined with AND. Non-empty results are stored, bound and used to
        /// rebuild the dropdowns. An empty result only raises a warning, and the repeater is not
        /// rebound here.
        /// </summary>
        private void FiltrarListadoMascotasPrincipal()
        {
            List<Mascota> listaMascotasFiltradas = new List<Mascota>();
            try
            {
                if (Session["FiltroProvinciaTransitosSeleccionada"] != null)
                {
                    // A blank locality carrying the stored province. When a locality is stored
                    // too, it replaces this one and already carries its own province.
                    Localidad localidadSinDatos = new Localidad();
                    localidadSinDatos.Municipio.Provincia = (Provincia)Session["FiltroProvinciaTransitosSeleccionada"];

                    if (Session["FiltroLocalidadTransitosSeleccionada"] != null)
                    {
                        localidadSinDatos = (Localidad)Session["FiltroLocalidadTransitosSeleccionada"];
                        // Filtrar el listado de mascotas por localidad seleccionada
                        listaMascotasFiltradas = FiltrarListadoMascotaPorLocalidadSeleccionada(listaMascotas, localidadSinDatos);
                    }
                    else
                        // Filtrar el listado de mascotas por provincia seleccionada
                        listaMascotasFiltradas = FiltrarListadoMascotaPorProvinciaSeleccionada(listaMascotas, localidadSinDatos.Municipio.Provincia);

                }

                // When the location filter matches nothing, the text and dropdown filtering below
                // run on the unfiltered list. When only a location is set, listaMascotasFiltradas
                // keeps this location result, which is then stored and shown.
                if (listaMascotasFiltradas.Count > 0)
                    listaMascotas = listaMascotasFiltradas;

                //Si se aplican ambos filtros
                if (TxtBuscar.Text != "" && ValidarFiltrosAplicados())
                {
                    // Both sides are normalised the same way: the query here, and each field
                    // inside the search.
                    listaMascotasFiltradas = FiltrarListadoMascotasPorBuscador(listaMascotas, ReplaceSpecialCharacters(TxtBuscar.Text));

                    //Creo una mascota con los datos de los filtros para tenerlos disponible al realizar la busqueda 
                    Mascota mascotaConFiltrosAplicados = CargarMascotaConFiltrosAplicados();
                    listaMascotasFiltradas = FiltrarListadoMascotasPorFiltros(listaMascotasFiltradas, mascotaConFiltrosAplicados);
                }
                else
                {
                    //Si solo tiene texto en el buscador, entonces realizo la busqueda por texto
                    if (TxtBuscar.Text != "" && !ValidarFiltrosAplicados())
                    {
                        listaMascotasFiltradas = FiltrarListadoMascotasPorBuscador(listaMascotas, ReplaceSpecialCharacters(TxtBuscar.Text));
                    }
                    //Si solo tiene datos seleccionados en los filtros, entonces realizo la busqueda por filtro
                    if (TxtBuscar.Text == "" && ValidarFiltrosAplicados())
                        listaMascotasFiltradas = FiltrarListadoMascotasPorFiltros(listaMascotas, CargarMascotaConFiltrosAplicados());

                    // Nothing at all is filtering, so the stored state is cleared and the full
                    // list is shown. listaMascotasFiltradas stays empty, so the block below does
                    // nothing.
                    if (TxtBuscar.Text == "" && !ValidarFiltrosAplicados() && Session["FiltroProvinciaTransitosSeleccionada"] == null) //Si no hay nada en ninguno de los filtros (ni provincia), muestro todas las mascotas
                    {
                        Session.Remove("ListaMascotasFiltradaTransitos");
                        if (Session["FiltroLocalidadTransitosSeleccionada"] != null)
                        {
                            Session.Remove("FiltroLocalidadTransitosSeleccionada");
                        }
                        MostrarTodasMascotas();

                        CargarValoresFiltros(listaMascotas);
                    }
                }

                if (listaMascotasFiltradas.Count > 0)
                {
                    // Saved for the pager's GET requests and for the next handler, which continues
                    // from this list.
                    Session["ListaMascotasFiltradaTransitos"] = listaMascotasFiltradas;
                    if (Session["FiltroProvinciaTransitosSeleccionada"] != null)
                    {
                        //Actualizo el DDL de localidades
                        CargarDdlFiltroUbicacionLocalidades((Provincia)Session["FiltroProvinciaTransitosSeleccionada"], listaMascotasFiltradas);
                    }
                    // Binding also rebuilds the province dropdown from the filtered list.
                    Asignar_Listado_Paginacion(listaMascotasFiltradas);
                    CargarValoresFiltros(listaMascotasFiltradas);
                }
                else
                {
                    // The warning appears only when some filter is in effect. It does not
                    // overwrite a warning set earlier in this request, such as the one from the
                    // locality dropdown.
                    if (TxtBuscar.Text != "" || ValidarFiltrosAplicados() || Session["FiltroProvinciaTransitosSeleccionada"] != null || Session["FiltroLocalidadTransitosSeleccionada"] != null)
                    {
                        if (hfWarning.Value == "")
                            hfWarning.Value = "No se encontraron coincidencias con su búsqueda.";
                    }
                }
            }
            catch
            {
                // Any failure in the pass ends here, and the label update below still runs.
                hfError.Value = "No se pudo realizar la búsqueda, reintente en unos minutos.";
            }
            VisibilidadLabelBusqueda();
        }

        /// <summary>
        /// Normalises text for matching that ignores case and accents. "&amp;" becomes "y",
        /// cedillas become "c", acute vowels lose their accent, and then everything is uppercased.
        /// For example, "Gatá &amp; perro" becomes "GATA Y PERRO". Characters not listed, such as
        /// "ñ", are only uppercased.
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
        /// True when at least one of the four dropdowns shows something other than "-". With
        /// species "-" and a sex value X, the concatenation is "" + "X" + "" + "", which is not
        /// empty.
        /// </summary>
        private bool ValidarFiltrosAplicados()
        {
            string FiltroEspecie = DdlEspecies.SelectedItem.ToString();
            string FiltroSexo = DdlSexos.SelectedItem.ToString();
            string FiltroEdad = DdlEdades.SelectedItem.ToString();
            string FiltroTamaño = DdlTamaños.SelectedItem.ToString();

            if (FiltroEspecie == "-")
                FiltroEspecie = "";
            if (FiltroSexo == "-")
                FiltroSexo = "";
            if (FiltroEdad == "-")
                FiltroEdad = "";
            if (FiltroTamaño == "-")
                FiltroTamaño = "";

            if (FiltroEspecie + FiltroSexo + FiltroEdad + FiltroTamaño != "")
                return true;
            else
                return false;


        }
        /// <summary>
        /// Splits on spaces, dropping the empty words that extra spaces leave. A listing matches if
        /// any word appears inside any of the seven fields; this is an OR across words. Each listing
        /// is added at most once, because of the break.
        /// </summary>
        private List<Mascota> FiltrarListadoMascotasPorBuscador(List<Mascota> listaMascotasSinFiltrar, string textoBusqueda)
        {
            List<Mascota> listaMascotasFiltradas = new List<Mascota>();
            // Contains on normalised strings matches parts of words, so the query "ga" becomes
            // "GA" and matches both "GATO" and "GALGO".
            string[] palabrasBusqueda = textoBusqueda.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (Mascota mascota in listaMascotasSinFiltrar)
            {
                for (int i = 0; i < palabrasBusqueda.Length; i++)
                {
                    if (ReplaceSpecialCharacters(mascota.Nombre).Contains(palabrasBusqueda[i])
                        || ReplaceSpecialCharacters(mascota.Localidad.Descripcion).Contains(palabrasBusqueda[i])
                        || ReplaceSpecialCharacters(mascota.Localidad.Municipio.Descripcion).Contains(palabrasBusqueda[i])
                        || ReplaceSpecialCharacters(mascota.Localidad.Municipio.Provincia.Descripcion).Contains(palabrasBusqueda[i])
                        || ReplaceSpecialCharacters(mascota.Raza).Contains(palabrasBusqueda[i])
                        || ReplaceSpecialCharacters(mascota.Especie.Descripcion).Contains(palabrasBusqueda[i])
                        || ReplaceSpecialCharacters(mascota.Sexo.Descripcion).Contains(palabrasBusqueda[i]))
                    {
                        listaMascotasFiltradas.Add(mascota);
                        break;
                    }

                }
            }
            return listaMascotasFiltradas;
        }
        private List<Mascota> FiltrarListadoMascotasPorFiltros(List<Mascota> listaMascotasSinFiltrar, Mascota mascotaConFiltrosAplicados)
        {
            List<Mascota> listaMascotasFiltradas = new List<Mascota>();

            foreach (Mascota mascota in listaMascotasSinFiltrar)
            {
                // The probe's descriptions are the dropdown texts, with "" standing for "no
                // filter".
                if (RevisarCoincidenciasFiltrosMascota(mascota, mascotaConFiltrosAplicados.Especie.Descripcion, mascotaConFiltrosAplicados.Sexo.Descripcion, mascotaConFiltrosAplicados.Edad.Descripcion, mascotaConFiltrosAplicados.Tamaño.Descripcion))
                {
                    listaMascotasFiltradas.Add(mascota);
                }
            }

            return listaMascotasFiltradas;
        }
        /// <summary>
        /// An empty string means no constraint for that attribute; otherwise the description must
        /// match exactly, case included. The first mismatch returns false. Any exception also
        /// returns false, which drops that listing from the result.
        /// </summary>
        private bool RevisarCoincidenciasFiltrosMascota(Mascota mascota, string especie, string sexo, string edad, string tamaño)
        {
            try
            {
                bool cumpleEspecie = false;
                bool cumpleSexo = false;
                bool cumpleEdad = false;
                bool cumpleTamaño = false;

                if (especie != "")
                {
                    if (especie == mascota.Especie.Descripcion)
                        cumpleEspecie = true;
                    else
                        return false;
                }
                else
                    cumpleEspecie = true;


                if (sexo != "")
                {
                    if (sexo == mascota.Sexo.Descripcion)
                        cumpleSexo = true;
                    else
                        return false;
                }
                else
                    cumpleSexo = true;

                if (edad != "")
                {
                    if (edad == mascota.Edad.Descripcion)
                        cumpleEdad = true;
                    else
                        return false;
                }
                else
                    cumpleEdad = true;

                if (tamaño != "")
                {
                    if (tamaño == mascota.Tamaño.Descripcion)
                        cumpleTamaño = true;
                    else
                        return false;
                }
                else
                    cumpleTamaño = true;

                if (cumpleEspecie && cumpleSexo && cumpleEdad && cumpleTamaño) return true;

                else return false;


            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// Builds a probe that carries only the four selected descriptions, with "-" turned into ""
        /// to mean "no filter". The other fields keep their defaults.
        /// </summary>
        private Mascota CargarMascotaConFiltrosAplicados()
        {
            Mascota mascota = new Mascota();

            mascota.Especie.Descripcion = DdlEspecies.SelectedItem.ToString();
            mascota.Sexo.Descripcion = DdlSexos.SelectedItem.ToString();
            mascota.Edad.Descripcion = DdlEdades.SelectedItem.ToString();
            mascota.Tamaño.Descripcion = DdlTamaños.SelectedItem.ToString();

            if (mascota.Especie.Descripcion == "-")
                mascota.Especie.Descripcion = "";
            if (mascota.Sexo.Descripcion == "-")
                mascota.Sexo.Descripcion = "";
            if (mascota.Edad.Descripcion == "-")
                mascota.Edad.Descripcion = "";
            if (mascota.Tamaño.Descripcion == "-")
                mascota.Tamaño.Descripcion = "";

            return mascota;
        }

        /// <summary>
        /// MostrarTodasMascotas has already selected "-" in every dropdown, so the rebuilt options
        /// keep "-" selected.
        /// </summary>
        protected void BtnMostrarTodas_Click(object sender, EventArgs e)
        {
            MostrarTodasMascotas();
            CargarValoresFiltros(this.listaMascotas);
        }

        /// <summary>
        /// Order matters. The stored search and location filter are cleared first, the list is
        /// reloaded, and then the province dropdown is rebuilt from that reloaded full list.
        /// </summary>
        private void MostrarTodasMascotas()
        {
            Session.Remove("ListaMascotasFiltradaTransitos");
            Session.Remove("FiltroProvinciaTransitosSeleccionada");
            Session.Remove("FiltroLocalidadTransitosSeleccionada");
            ResetearFiltros();
            TxtBuscar.Text = "";
            // Reloads so that listaMascotas is the full list, whatever the caller left in it.
            Cargar_Listado_Mascotas();
            // Needs the reloaded list, since it builds the province options from listaMascotas.
            ResetearFiltroProvincia_Y_Localidad();

            Asignar_Listado_Paginacion(listaMascotas);
            VisibilidadLabelBusqueda();
            TxtBuscar.Focus();
        }


        //Filtro provincia y localidad
        protected void DdlFiltroProvincia_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Hides the province picker and shows the locality picker for the response to this
            // postback.
            divFiltroProvincia.Style.Add("display", "none");
            divFiltroLocalidad.Style.Add("display", "flex");

            // Continues from the stored result, so a province narrows the current search rather
            // than the full list.
            if (Session["ListaMascotasFiltradaTransitos"] != null)
            {
                listaMascotas = (List<Mascota>)Session["ListaMascotasFiltradaTransitos"];
            }

            // Si se ha seleccionado un valor, realizar el filtrado
            Provincia provinciaSeleccionada = new Provincia();
            // The value is the province ID as bound by CargarDdlFiltroUbicacionProvincias; the
            // "Seleccionar..." item gives ID 0.
            provinciaSeleccionada.ID = Convert.ToInt64(DdlFiltroProvincia.SelectedValue);
            provinciaSeleccionada.Descripcion = DdlFiltroProvincia.SelectedItem.ToString();
            Session["FiltroProvinciaTransitosSeleccionada"] = provinciaSeleccionada;

            // A new province discards any locality chosen under the previous one.
            if (Session["FiltroLocalidadTransitosSeleccionada"] != null)
                Session.Remove("FiltroLocalidadTransitosSeleccionada");


            // Filtrar el listado de mascotas por provincia seleccionada
            FiltrarListadoMascotasPrincipal();

            ActualizarLabelFiltroUbicacionSeleccionada(provinciaSeleccionada.Descripcion);
        }

        private List<Mascota> FiltrarListadoMascotaPorProvinciaSeleccionada(List<Mascota> listaMascotasActual, Provincia provinciaSeleccionada)
        {
            List<Mascota> listadoMascotasFiltrado = new List<Mascota>();

            foreach (Mascota mascota in listaMascotasActual)
            {
                // Matches by province ID, whereas the locality dropdown matches provinces by
                // description.
                if (mascota.Localidad.Municipio.Provincia.ID == provinciaSeleccionada.ID)
                {
                    listadoMascotasFiltrado.Add(mascota);
                }
            }

            return listadoMascotasFiltrado;
        }

        protected void DdlFiltroLocalidad_SelectedIndexChanged(object sender, EventArgs e)
        {
            // "0" is the "Seleccionar..." item inserted at the top of the locality dropdown.
            if (DdlFiltroLocalidad.SelectedValue != "0")
            {
                if (Session["ListaMascotasFiltradaTransitos"] != null)
                {
                    listaMascotas = (List<Mascota>)Session["ListaMascotasFiltradaTransitos"];
                }

                Localidad localidadSeleccionada = new Localidad();
                localidadSeleccionada.ID = Convert.ToInt64(DdlFiltroLocalidad.SelectedValue);
                localidadSeleccionada.Descripcion = DdlFiltroLocalidad.SelectedItem.ToString();
                // The province is read from Session, where it was stored when a province was
                // chosen. The label below reads its description.
                localidadSeleccionada.Municipio.Provincia = (Provincia)Session["FiltroProvinciaTransitosSeleccionada"];
                Session["FiltroLocalidadTransitosSeleccionada"] = localidadSeleccionada;

                // Filtrar el listado de mascotas por localidad seleccionada
                FiltrarListadoMascotasPrincipal();
                ActualizarLabelFiltroUbicacionSeleccionada($"{localidadSeleccionada.Descripcion}, {localidadSeleccionada.Municipio.Provincia.Descripcion}");
            }
            else
            {
                if (Session["FiltroProvinciaTransitosSeleccionada"] != null)
                {
                    Provincia provinciaSeleccionada = (Provincia)Session["FiltroProvinciaTransitosSeleccionada"];
                    // Without a locality the province alone filters the list again.
                    Session.Remove("FiltroLocalidadTransitosSeleccionada");
                    FiltrarListadoMascotasPrincipal();
                    ActualizarLabelFiltroUbicacionSeleccionada(provinciaSeleccionada.Descripcion);
                }

            }
        }

        private List<Mascota> FiltrarListadoMascotaPorLocalidadSeleccionada(List<Mascota> listaMascotasActual, Localidad localidadSeleccionada)
        {
            List<Mascota> listadoMascotasFiltrado = new List<Mascota>();

            foreach (Mascota mascota in listaMascotasActual)
            {
                // Matches by locality ID only.
                if (mascota.Localidad.ID == localidadSeleccionada.ID)
                {
                    listadoMascotasFiltrado.Add(mascota);
                }
            }

            return listadoMascotasFiltrado;
        }

        protected void BtnMostrarDesplegableProvincias_Click(object sender, EventArgs e)
        {
            // Shows the province picker again and drops both location filters. The pass below then
            // reapplies only the text and the dropdowns.
            divFiltroProvincia.Style.Add("display", "flex");
            divFiltroLocalidad.Style.Add("display", "none");
            Session.Remove("FiltroProvinciaTransitosSeleccionada");
            Session.Remove("FiltroLocalidadTransitosSeleccionada");

            FiltrarListadoMascotasPrincipal();

            // The province options come from the new result when one is stored, otherwise from a
            // freshly loaded full list.
            if (Session["ListaMascotasFiltradaTransitos"] != null)
            {
                CargarDdlFiltroUbicacionProvincias((List<Mascota>)Session["ListaMascotasFiltradaTransitos"]);
            }
            else
            {
                Cargar_Listado_Mascotas();
                CargarDdlFiltroUbicacionProvincias(listaMascotas);
            }

            ActualizarLabelFiltroUbicacionSeleccionada("");
        }
        /// <summary>
        /// An empty text hides the container of the location label; any other text shows it, and
        /// the tooltip repeats it.
        /// </summary>
        private void ActualizarLabelFiltroUbicacionSeleccionada(string texto)
        {
            LblUbicacionSeleccionada.Text = texto;
            LblUbicacionSeleccionada.ToolTip = texto;
            if (texto != "")
                divFiltroUbicacionSeleccionada.Style.Add("display", "flex");
            else
                divFiltroUbicacionSeleccionada.Style.Add("display", "none");
        }

        protected void BtnLimpiarFiltros_Click(object sender, EventArgs e)
        {
            // Clears only the four dropdowns. Any text or location still set is applied again by
            // the full pass.
            ResetearFiltros();
            if (TxtBuscar.Text != "" || Session["FiltroProvinciaTransitosSeleccionada"] != null)
                FiltrarListadoMascotasPrincipal();
            else
            {
                // Nothing remains to filter, so the stored result is dropped and the full list is
                // rebound with fresh options.
                Session.Remove("ListaMascotasFiltradaTransitos");
                Cargar_Listado_Mascotas();
                Asignar_Listado_Paginacion(listaMascotas);
                CargarValoresFiltros(listaMascotas);
                LblResultadosBusqueda.Text = "";
            }
        }

        private void ResetearFiltros()
        {
            // Each SelectedValue of "0" relies on the "-" item that LimpiarDropDownList adds.
            DdlEspecies.SelectedValue = "0";
            DdlSexos.SelectedValue = "0";
            DdlEdades.SelectedValue = "0";
            DdlTamaños.SelectedValue = "0";
        }

        private void ResetearFiltroProvincia_Y_Localidad()
        {
            divFiltroProvincia.Style.Add("display", "flex");
            divFiltroLocalidad.Style.Add("display", "none");
            ActualizarLabelFiltroUbicacionSeleccionada("");
            // Uses listaMascotas, so the full list must be loaded first, as MostrarTodasMascotas
            // does.
            CargarDdlFiltroUbicacionProvincias(listaMascotas);
        }
        #endregion
    }
}
