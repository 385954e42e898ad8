/*
 * Code-behind for a page that lists active pets of the "Perdidas" section 15 per page in a
 * repeater. The list can be narrowed by free-text search, by four attribute dropdowns (species,
 * sex, age, size) and by a province-then-town location filter. Every request first reloads the
 * active pets. Event handlers then derive a filtered list through FiltrarListadoMascotasPrincipal,
 * which applies location, then search text, then the dropdowns. Session holds the last filtered
 * list and the chosen province and town, so paging links (query string IDP) and later postbacks
 * keep working on that result. After each bind the dropdowns are rebuilt from the listed pets, and
 * most failures are caught and reported through the hfError and hfWarning hidden fields.
 */
using Dominio;
using Negocio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Site
{
    public partial class Perdidas : Page
    {
        /// <summary>
        /// Data access used for the pet lists and, through VisibilidadLabelBusqueda, for the
        /// totals; a new instance exists for each request, as the page object does.
        /// </summary>
        MascotaDB mascotaDB = new MascotaDB();
        /// <summary>
        /// Supplies the active sizes, and CargarDdlTamaños follows the order they come in.
        /// </summary>
        Tamaño_MascotaDB tamaño_MascotaDB = new Tamaño_MascotaDB();
        /// <summary>
        /// Working list for the current request: Page_Load fills it with every active pet of the
        /// section, and location handlers or FiltrarListadoMascotasPrincipal may replace it with a
        /// narrower list before filtering.
        /// </summary>
        List<Mascota> listaMascotas = new List<Mascota>();

        /// <summary>
        /// Pager HTML built by CargarPaginacion during this request; it stays empty when nothing
        /// was paged or when all pets fit on one page.
        /// </summary>
        string strPaginacion = string.Empty;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request and before any control event handler, so handlers always start
            // with the full active list in listaMascotas.
            Cargar_Listado_Mascotas();

            if (!IsPostBack)
            {
                try
                {
                    // The filtered list stored in session survives navigation between page links,
                    // so the IDP links keep paging through the last search instead of the full
                    // list. A first load without IDP drops it with its location filter.
                    if (Session["ListaMascotasFiltradaPerdidas"] == null)
                    {
                        // No stored search: show every active pet and offer only the filter values
                        // those pets have.
                        Asignar_Listado_Paginacion(listaMascotas);
                        CargarValoresFiltros(listaMascotas);
                    }
                    else if (TxtBuscar.Text == "" && ValidarFiltrosAplicados() == false && Request.QueryString["IDP"] == null)
                    {
                        Asignar_Listado_Paginacion(listaMascotas);
                        CargarValoresFiltros(listaMascotas);
                        Session.Remove("ListaMascotasFiltradaPerdidas");
                        Session.Remove("FiltroProvinciaPerdidasSeleccionada");
                        Session.Remove("FiltroLocalidadPerdidasSeleccionada");
                    }
                    else
                    {
                        // A paging link (IDP) or a still-active search pages through the stored
                        // result, and the filters are rebuilt from it so their options match what
                        // is listed.
                        Asignar_Listado_Paginacion((List<Mascota>)Session["ListaMascotasFiltradaPerdidas"]);
                        CargarValoresFiltros((List<Mascota>)Session["ListaMascotasFiltradaPerdidas"]);
                    }
                }
                catch { hfError.Value = "Ocurrió un error al cargar uno o más filtros"; }
            }

            // Labels are refreshed on every request; handlers that change the stored result call
            // this again, since they run after Page_Load.
            VisibilidadLabelBusqueda();

            // Asks the browser to run setCursorPosition() once the page loads; the last argument
            // makes ASP.NET wrap the call in script tags.
            ClientScript.RegisterStartupScript(this.GetType(), "SetCursorPositionScript", "setCursorPosition();", true);
        }
        /// <summary>
        /// Sets the total label from the unfiltered active count, with separate wording for 0 and
        /// 1, and sets the results label from the stored filtered list; each count check queries
        /// mascotaDB again, so one call makes three queries.
        /// </summary>
        private void VisibilidadLabelBusqueda()
        {
            LblTotalMascotas.Text = "Hay " + mascotaDB.ListarActivasPorSeccion("Perdidas").Count.ToString() + " publicaciones de Mascotas perdidas.";

            if (mascotaDB.ListarActivasPorSeccion("Perdidas").Count == 0)
            {
                LblTotalMascotas.Text = "No hay publicaciones de Mascotas perdidas.";
            }

            if (mascotaDB.ListarActivasPorSeccion("Perdidas").Count == 1)
            {
                LblTotalMascotas.Text = "Hay 1 publicación de Mascota perdida.";
            }

            if (Session["ListaMascotasFiltradaPerdidas"] != null)
            {
                // Counts the whole stored list, not the current page: 20 matches spread over two
                // pages still reads 20.
                int cantidadMascotasFiltradas = ((List<Mascota>)Session["ListaMascotasFiltradaPerdidas"]).Count;
                LblResultadosBusqueda.Text = "Se han encontrado " + cantidadMascotasFiltradas + " coincidencias con su búsqueda.";

                if (cantidadMascotasFiltradas == 1)
                {
                    LblResultadosBusqueda.Text = "Se ha encontrado 1 coincidencia con su búsqueda.";

                }
            }
            else
            {
                LblResultadosBusqueda.Text = "";
            }
        }
        /// <summary>
        /// Loads the active pets of the "Perdidas" section into listaMascotas. An empty result is
        /// not written to session, so "ListadoMascotasPerdidas" keeps whatever it held before, and
        /// a failed query leaves listaMascotas as it was and sets hfError.
        /// </summary>
        private void Cargar_Listado_Mascotas()
        {
            try
            {
                listaMascotas = mascotaDB.ListarActivasPorSeccion("Perdidas");

                if (listaMascotas.Count > 0)
                {
                    Session["ListadoMascotasPerdidas"] = listaMascotas;
                }
            }
            catch { hfError.Value = "No se encontraron publicaciones de Mascotas Perdidas. Reintente en unos minutos"; }
        }
        /// <summary>
        /// Binds a list into the repeater one page at a time. The province dropdown is rebuilt
        /// first and outside the try, so it offers the provinces of the list being shown, and a
        /// failure there is not caught by this method.
        /// </summary>
        private void Asignar_Listado_Paginacion(List<Mascota> listaMascotasRecibida)
        {
            CargarDdlFiltroUbicacionProvincias(listaMascotasRecibida);

            try
            {
                PagedDataSource objPageDS = CargarPaginacion(listaMascotasRecibida);

                RepeaterMascotas.DataSource = objPageDS;
                RepeaterMascotas.DataBind();
            }
            catch { hfError.Value = "No se pudo realizar la búsqueda, reintente en unos minutos."; }
        }
        /// <summary>
        /// Wraps the list in a PagedDataSource of 15 items per page, takes the page from IDP (1
        /// when absent) and builds strPaginacion. A non-numeric IDP makes Convert.ToInt32 throw,
        /// which Asignar_Listado_Paginacion turns into hfError.
        /// </summary>
        private PagedDataSource CargarPaginacion(List<Mascota> listadoMascotas)
        {
            PagedDataSource objPageDS = new PagedDataSource();
            objPageDS.DataSource = listadoMascotas;
            objPageDS.AllowPaging = true;
            objPageDS.PageSize = 15;

            int page;

            if (Request.QueryString["IDP"] != null)
            {
                page = Convert.ToInt32(Request.QueryString["IDP"]);
            }
            else
            {
                page = 1;
            }

            // IDP counts from 1 while CurrentPageIndex counts from 0: IDP=2 shows items 16 to 30.
            objPageDS.CurrentPageIndex = (page - 1);

            strPaginacion = "";

            // A page past the end, for example IDP=5 when 20 pets make 2 pages, sends the browser
            // back to the first page.
            if (page > objPageDS.PageCount)
            {
                Response.Redirect("Perdidas.aspx?IDP=1");
            }
            else if (listadoMascotas.Count <= objPageDS.PageSize)
            {
                // With 15 pets or fewer there is a single page, no pager HTML is built, and any
                // other page number is redirected to 1.
                if (page != 1)
                {
                    Response.Redirect("Perdidas.aspx?IDP=1");
                }
            }
            else
            {
                // More than one page: strPaginacion opens with "(Página p de N)" and a flex div,
                // which the matching block below closes. With 40 pets, N is 3.
                if (objPageDS.PageCount > 0)
                {
                    strPaginacion += "<li class='page-item texto'> (Página " + page + " de " + objPageDS.PageCount + ")</li>" +
                                     "<div style='display: flex;'>";
                }

                if (objPageDS.IsFirstPage == false && page < 2)
                {
                    if (strPaginacion != "")
                    {
                        strPaginacion += "<a href='Perdidas.aspx?IDP=" + Convert.ToString(page - 1) + "' class='page-link'>" + (page - 1) + "</a>";
                    }
                    else
                    {
                        strPaginacion += "<a href='Perdidas.aspx?IDP=" + Convert.ToString(page - 1) + "' class='page-link'>" + (page - 1) + "</a>";
                    }
                }

                // Middle pages of a run of three or more show the previous link, the current page
                // and the next link: with N = 3, page 2 shows 1, [2], 3.
                if (objPageDS.PageCount > 2 && page >= 2 && page != objPageDS.PageCount)
                {
                    strPaginacion += "<a href='Perdidas.aspx?IDP=" + Convert.ToString(page - 1) + "' class='page-link'>" + (page - 1) + "</a>";
                    strPaginacion += "<span class='page-link actual-page'>" + page + "</span>";
                    strPaginacion += "<li class='page-item'><a href = 'Perdidas.aspx?IDP=" + Convert.ToString(page + 1) + "' class='page-link'>" + (page + 1) + "</a></li></div>";
                }

                // Page 1 shows itself and a link to page 2. A page 2 always exists here, because
                // this branch needs more than 15 pets.
                if (page == 1)
                {
                    strPaginacion += "<span class='page-link actual-page'>" + page + "</span>";
                    strPaginacion += "<li class='page-item'><a href = 'Perdidas.aspx?IDP=" + Convert.ToString(page + 1) + "' class='page-link'>" + (page + 1) + "</a></li></div>";
                }

                // The last page shows a link to the page before it plus itself as current, and
                // closes the flex div.
                if (page == objPageDS.PageCount)
                {
                    // With N = 2, page 2 skips the middle block because it is the last page, and
                    // it ends up as 1, [2].
                    strPaginacion += "<div><a href='Perdidas.aspx?IDP="+ Convert.ToString(page - 1) +"' class='page-link'>" + (page - 1) + "</a>";
                    strPaginacion += "<span class='page-link actual-page'>" + page + "</span></div></div>";
                }
            }

            return objPageDS;
        }
        /// <summary>
        /// Returns the pager HTML built during this request, or an empty string when no pager was
        /// built.
        /// </summary>
        protected string GetPaginacion()
        {
            return strPaginacion;
        }
        /// <summary>
        /// Returns a number from 2000 to 3999, since Random.Next excludes its upper bound; each
        /// call creates a new Random.
        /// </summary>
        protected string GetNumRandom()
        {
            Random random = new Random();
            int randomNumber = random.Next(2000, 4000); // Números entre 2000 y 4000

            return randomNumber.ToString();
        }
        /// <summary>
        /// Leaves only the "-" entry with value "0". ResetearFiltros selects this entry, and
        /// ValidarFiltrosAplicados and CargarMascotaConFiltrosAplicados read it as no filter.
        /// </summary>
        private void LimpiarDropDownList(DropDownList dropDownList)
        {
            dropDownList.Items.Clear();
            dropDownList.Items.Add(new ListItem("-", "0"));
            dropDownList.SelectedValue = "0";
        }
        /// <summary>
        /// Restores a choice made before the list was rebuilt, matching by item text. Setting
        /// SelectedValue to that text works because the attribute dropdowns are bound with text and
        /// value equal. "-" is skipped, and when no item has the text (for example a species no
        /// listed pet has any more), the selection is left as it is.
        /// </summary>
        private void SeleccionarItemPreviamenteSeleccionado(DropDownList dropDownList, string itemSeleccionado)
        {
            for (int i = 0; i < dropDownList.Items.Count; i++)
            {
                if (dropDownList.Items[i].Text == itemSeleccionado && itemSeleccionado != "-")
                {
                    dropDownList.SelectedValue = itemSeleccionado;
                    return;
                }
            }
        }

        /// <summary>
        /// Rebuilds the four attribute dropdowns from the given pets, so each offers only values
        /// present among them and keeps its earlier choice if that value is still offered.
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
            // The current choice is read before the list is cleared, or it would be lost.
            string itemSeleccionado = DdlEspecies.SelectedItem.ToString();
            LimpiarDropDownList(DdlEspecies);

            // Distinct species names sorted alphabetically: "Perro", "Gato", "Perro" becomes
            // "Gato", "Perro".
            var especiesUnicas = listaMascotasRecibida.Select(mascota => mascota.Especie.Descripcion).Distinct().OrderBy(especie => especie).ToList();

            DdlEspecies.DataSource = especiesUnicas;
            DdlEspecies.DataBind();
            SeleccionarItemPreviamenteSeleccionado(DdlEspecies, itemSeleccionado);
        }
        private void CargarDdlSexos(List<Mascota> listaMascotasRecibida)
        {
            string itemSeleccionado = DdlSexos.SelectedItem.ToString();
            LimpiarDropDownList(DdlSexos);

            var sexosUnicos = listaMascotasRecibida.Select(mascota => mascota.Sexo.Descripcion).Distinct().OrderBy(sexo => sexo).ToList();

            DdlSexos.DataSource = sexosUnicos;
            DdlSexos.DataBind();
            SeleccionarItemPreviamenteSeleccionado(DdlSexos, itemSeleccionado);
        }
        private void CargarDdlEdades(List<Mascota> listaMascotasRecibida)
        {
            string itemSeleccionado = DdlEdades.SelectedItem.ToString();
            LimpiarDropDownList(DdlEdades);

            // Ages are ordered by their Orden field, not by name. The second Distinct removes
            // repeated names left when separate Edad objects share a description, and since LINQ's
            // Distinct yields items in first-seen order, the Orden sort survives.
            var edadesUnicas = listaMascotasRecibida.Select(mascota => mascota.Edad).Distinct().OrderBy(edad => edad.Orden).Select(edad => edad.Descripcion).Distinct().ToList();

            DdlEdades.DataSource = edadesUnicas;
            DdlEdades.DataBind();
            SeleccionarItemPreviamenteSeleccionado(DdlEdades, itemSeleccionado);
        }
        /// <summary>
        /// Offers only the sizes from tamaño_MascotaDB.ListarActivos that at least one given pet
        /// has, in the order that call returns them; a pet whose size is not in that active list
        /// adds nothing.
        /// </summary>
        private void CargarDdlTamaños(List<Mascota> listaMascotasRecibida)
        {
            string itemSeleccionado = DdlTamaños.SelectedItem.ToString();
            LimpiarDropDownList(DdlTamaños);

            List<Tamaño_Mascota> tamañosUnicos = new List<Tamaño_Mascota>();
            List<Tamaño_Mascota> listaTamaños = tamaño_MascotaDB.ListarActivos();

            foreach (var tamaño in listaTamaños)
            {
                // Scans the pets until one has this size, adds the size and breaks, so each size
                // costs at most one full pass over the pets.
                foreach (var mascota in listaMascotasRecibida)
                {
                    if (tamaño.ID == mascota.Tamaño.ID)
                    {
                        if (tamañosUnicos.Count == 0)
                        {
                            tamañosUnicos.Add(tamaño);
                            break;
                        }
                        else
                        {
                            bool repetidoEncontrado = false;
                            // Skips a size already added; this only matters if the active list
                            // repeats an ID.
                            foreach (var tamañoRepetido in tamañosUnicos)
                            {
                                if (tamaño.ID == tamañoRepetido.ID)
                                {
                                    repetidoEncontrado = true;
                                    break;
                                }
                            }
                            if (!repetidoEncontrado)
                            {
                                tamañosUnicos.Add(tamaño);
                                break;

                            }
                        }
                    }
                }
            }

            DdlTamaños.DataSource = tamañosUnicos;
            // Text and value are both the description, which
            // SeleccionarItemPreviamenteSeleccionado and the description comparison in
            // RevisarCoincidenciasFiltrosMascota depend on.
            DdlTamaños.DataTextField = "Descripcion";
            DdlTamaños.DataValueField = "Descripcion";
            DdlTamaños.DataBind();
            SeleccionarItemPreviamenteSeleccionado(DdlTamaños, itemSeleccionado);
        }

        /// <summary>
        /// Lists each province once, keeping the first Provincia object seen for each ID, sorted by
        /// description. The ID becomes the item value so DdlFiltroProvincia_SelectedIndexChanged
        /// can read it back.
        /// </summary>
        private void CargarDdlFiltroUbicacionProvincias(List<Mascota> listaMascotas)
        {
            var provinciasUnicas = listaMascotas.Select(m => m.Localidad.Municipio.Provincia).GroupBy(p => p.ID).Select(g => g.First()).OrderBy(p => p.Descripcion).ToList();

            DdlFiltroProvincia.DataSource = provinciasUnicas;
            DdlFiltroProvincia.DataTextField = "Descripcion";
            DdlFiltroProvincia.DataValueField = "ID";
            DdlFiltroProvincia.DataBind();

            // Inserted after DataBind so that "Seleccionar..." with value "0" sits at the top of
            // the newly bound items.
            DdlFiltroProvincia.Items.Insert(0, new ListItem("Seleccionar...", "0"));
        }
        /// <summary>
        /// Towns are taken from the pets whose province description matches the chosen one, one
        /// entry per town.
        /// </summary>
        private void CargarDdlFiltroUbicacionLocalidades(Provincia provinciaSeleccionada, List<Mascota> listadoMascotasVisible)
        {
            List<Localidad> localidadesUnicas = new List<Localidad>();

            foreach (var mascota in listadoMascotasVisible)
            {
                // The province is matched by description here, while
                // FiltrarListadoMascotaPorProvinciaSeleccionada matches by ID.
                if (mascota.Localidad.Municipio.Provincia.Descripcion == provinciaSeleccionada.Descripcion && !localidadesUnicas.Any(l => l.ID == mascota.Localidad.ID))
                {
                    localidadesUnicas.Add(mascota.Localidad);
                }
            }

            // An empty town list leaves DdlFiltroLocalidad unchanged and only sets a warning.
            if (localidadesUnicas.Count > 0)
            {
                DdlFiltroLocalidad.DataSource = null;
                DdlFiltroLocalidad.DataSource = localidadesUnicas;
                DdlFiltroLocalidad.DataMember = "datos";
                DdlFiltroLocalidad.DataTextField = "Descripcion";
                DdlFiltroLocalidad.DataValueField = "ID";
                DdlFiltroLocalidad.DataBind();

                DdlFiltroLocalidad.Items.Insert(0, new ListItem("Seleccionar...", "0"));
            }
            else
            {
                hfWarning.Value = "Se produjo un error al cargar las localidades de la Provincia " + provinciaSeleccionada;
            }
        }

        /// <summary>
        /// The search and filter buttons run the same pipeline, which always reads both the text
        /// box and the dropdowns.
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
        /// Builds the filtered list in three stages: location from session, then search text, then
        /// the attribute dropdowns. The result is stored in session and bound, and when every
        /// criterion is empty the page falls back to showing all pets. Example: province ID 5
        /// holding 3 of 20 pets with text "perro" searches only those 3, and 2 hits are stored,
        /// paged and used to rebuild the filters.
        /// </summary>
        private void FiltrarListadoMascotasPrincipal()
        {
            List<Mascota> listaFiltrada = new List<Mascota>();

            try
            {
                // Location comes from session, not from the dropdowns, so it persists across
                // postbacks until a handler removes it.
                if (Session["FiltroProvinciaPerdidasSeleccionada"] != null)
                {
                    Localidad localidadAuxiliar = new Localidad();
                    localidadAuxiliar.Municipio.Provincia = (Provincia)Session["FiltroProvinciaPerdidasSeleccionada"];

                    if (Session["FiltroLocalidadPerdidasSeleccionada"] != null)
                    {
                        // A chosen town replaces the auxiliary built above, and the town filter
                        // matches by town ID alone.
                        localidadAuxiliar = (Localidad)Session["FiltroLocalidadPerdidasSeleccionada"];
                        listaFiltrada = FiltrarListadoMascotaPorLocalidadSeleccionada(listaMascotas, localidadAuxiliar);
                    }
                    else
                    {
                        listaFiltrada = FiltrarListadoMascotaPorProvinciaSeleccionada(listaMascotas, localidadAuxiliar.Municipio.Provincia);
                    }
                }
                // An empty location result does not replace listaMascotas, so the text and
                // dropdown stages below then run over the list as it came in.
                if (listaFiltrada.Count > 0)
                {
                    listaMascotas = listaFiltrada;
                }

                // The text stage runs first and the dropdowns narrow its hits further. The text is
                // normalized the same way FiltrarListadoMascotasPorBuscador normalizes the pet
                // fields.
                if (TxtBuscar.Text != "" && ValidarFiltrosAplicados() == true)
                {
                    listaFiltrada = FiltrarListadoMascotasPorBuscador(listaMascotas, ReplaceSpecialCharacters(TxtBuscar.Text));
                    listaFiltrada = FiltrarListadoMascotasPorFiltros(listaFiltrada, CargarMascotaConFiltrosAplicados());
                }
                else if (TxtBuscar.Text != "" && ValidarFiltrosAplicados() == false)
                {
                    listaFiltrada = FiltrarListadoMascotasPorBuscador(listaMascotas, ReplaceSpecialCharacters(TxtBuscar.Text));
                }
                else if (TxtBuscar.Text == "" && ValidarFiltrosAplicados() == true)
                {
                    listaFiltrada = FiltrarListadoMascotasPorFiltros(listaMascotas, CargarMascotaConFiltrosAplicados());
                }
                else if(Session["FiltroProvinciaPerdidasSeleccionada"] == null )
                {
                    // No text, no dropdown filter and no province: everything is cleared and all
                    // pets are shown.
                    Session.Remove("ListaMascotasFiltradaPerdidas");

                    if (Session["FiltroLocalidadPerdidasSeleccionada"] != null)
                    {
                        Session.Remove("FiltroLocalidadPerdidasSeleccionada");
                    }

                    MostrarTodasMascotas();
                    // Runs after MostrarTodasMascotas has reset the dropdowns, so no earlier
                    // choice is carried over.
                    CargarValoresFiltros(listaMascotas);
                }

                // Only a non-empty result is stored and bound; an empty one leaves the previous
                // session result and listing in place.
                if (listaFiltrada.Count > 0)
                {
                    Session["ListaMascotasFiltradaPerdidas"] = listaFiltrada;

                    if (Session["FiltroProvinciaPerdidasSeleccionada"] != null)
                    {
                        // Towns are offered from the filtered pets, so after a text search only
                        // towns with matching pets appear.
                        CargarDdlFiltroUbicacionLocalidades((Provincia)Session["FiltroProvinciaPerdidasSeleccionada"], listaFiltrada);
                    }

                    Asignar_Listado_Paginacion(listaFiltrada);
                    CargarValoresFiltros(listaFiltrada);
                }
                else if (TxtBuscar.Text != "" || ValidarFiltrosAplicados() || Session["FiltroProvinciaPerdidasSeleccionada"] != null || Session["FiltroLocalidadPerdidasSeleccionada"] != null)
                {
                    // A warning already set earlier in this request is kept instead of the generic
                    // one.
                    if (hfWarning.Value == "")
                    {
                        hfWarning.Value = "No se encontraron coincidencias con su búsqueda.";
                    }
                }

            }
            catch { hfError.Value = "No se pudo realizar la búsqueda, reintente en unos minutos."; }

            // Runs even after a caught error, so the labels follow the session state.
            VisibilidadLabelBusqueda();
        }
        /// <summary>
        /// Normalizes text for comparison: "&amp;" becomes "y", "ç" and "Ç" become "c", accented
        /// vowels become plain ones, and the result is upper-cased. "Ñandú &amp; Gato" becomes
        /// "ÑANDU Y GATO"; ñ and ü are only upper-cased.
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
        /// True when at least one of the four attribute dropdowns shows something other than "-".
        /// Joining the four texts and testing the result for empty is the same as checking each
        /// one.
        /// </summary>
        private bool ValidarFiltrosAplicados()
        {
            string especieSeleccionada = DdlEspecies.SelectedItem.ToString();
            string sexoSeleccionado = DdlSexos.SelectedItem.ToString();
            string edadSeleccionada = DdlEdades.SelectedItem.ToString();
            string tamañoSeleccionado = DdlTamaños.SelectedItem.ToString();

            if (especieSeleccionada == "-")
            {
                especieSeleccionada = "";
            }
            if (sexoSeleccionado == "-")
            {
                sexoSeleccionado = "";
            }
            if (edadSeleccionada == "-")
            {
                edadSeleccionada = "";
            }
            if (tamañoSeleccionado == "-")
            {
                tamañoSeleccionado = "";
            }

            if ((especieSeleccionada + sexoSeleccionado + edadSeleccionada + tamañoSeleccionado) != "")
            {
                //Existe al menos 1 filtro aplicado
                return true;
            }
            return false;
        }

        /// <summary>
        /// A pet matches when any single word appears inside any of its name, town, municipality,
        /// province, breed, species or sex, so words widen the result rather than narrow it.
        /// Empty words, from extra spaces, are dropped, so a text of only spaces finds nothing.
        /// </summary>
        private List<Mascota> FiltrarListadoMascotasPorBuscador (List<Mascota> listaMascotasSinFiltrar, string textoBusqueda)
        {
            List<Mascota> listaMascotasFiltradas = new List<Mascota>();

            // Words are split only on spaces, so punctuation stays part of a word. Once
            // normalized, "gato cordoba" matches a pet named Tom whose province is Córdoba,
            // because CORDOBA appears in its normalized province.
            string[] palabrasBusquedaIngresada = textoBusqueda.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var mascota in listaMascotasSinFiltrar)
            {
                foreach (var palabra in palabrasBusquedaIngresada)
                {
                    // Every field is normalized like the search text, so the ordinal,
                    // case-sensitive Contains compares like with like. A null field throws inside
                    // ReplaceSpecialCharacters, and the caller's catch reports that as a failed
                    // search.
                    if (ReplaceSpecialCharacters(mascota.Nombre).Contains(palabra) ||
                        ReplaceSpecialCharacters(mascota.Localidad.Descripcion).Contains(palabra) ||
                        ReplaceSpecialCharacters(mascota.Localidad.Municipio.Descripcion).Contains(palabra) ||
                        ReplaceSpecialCharacters(mascota.Localidad.Municipio.Provincia.Descripcion).Contains(palabra) ||
                        ReplaceSpecialCharacters(mascota.Raza).Contains(palabra) ||
                        ReplaceSpecialCharacters(mascota.Especie.Descripcion).Contains(palabra) ||
                        ReplaceSpecialCharacters(mascota.Sexo.Descripcion).Contains(palabra))
                    {
                        listaMascotasFiltradas.Add(mascota);
                        // Stops at the first matching word so a pet is added only once.
                        break;
                    }
                }
            }

            return listaMascotasFiltradas;
        }
        /// <summary>
        /// Keeps the pets that satisfy every non-empty criterion carried by filtrosAplicados; a
        /// carrier with all criteria empty keeps every pet.
        /// </summary>
        private List<Mascota> FiltrarListadoMascotasPorFiltros(List<Mascota> listaMascotasSinFiltrar, Mascota filtrosAplicados)
        {
            List<Mascota> listaFiltrada = new List<Mascota>();

            foreach (var mascota in listaMascotasSinFiltrar)
            {
                if (RevisarCoincidenciasFiltrosMascota(mascota, filtrosAplicados.Especie.Descripcion, filtrosAplicados.Sexo.Descripcion, filtrosAplicados.Edad.Descripcion, filtrosAplicados.Tamaño.Descripcion) == true)
                {
                    listaFiltrada.Add(mascota);
                }
            }

            return listaFiltrada;
        }
        /// <summary>
        /// Each non-empty value must equal the pet's description exactly, case and accents
        /// included, while an empty value accepts anything. The first mismatch returns false, so
        /// reaching the final check means all four passed. Any exception, such as a pet with no
        /// Sexo, drops that pet instead of aborting the filter.
        /// </summary>
        private bool RevisarCoincidenciasFiltrosMascota(Mascota mascota, string especie, string sexo, string edad, string tamaño)
        {
            try
            {
                bool resultadoEspecie = false, resultadoSexo = false, resultadoEdad = false, resultadoTamaño = false;

                if (especie != "")
                {
                    if (especie == mascota.Especie.Descripcion)
                    {
                        resultadoEspecie = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    resultadoEspecie = true;
                }

                if (sexo != "")
                {
                    if (sexo == mascota.Sexo.Descripcion)
                    {
                        resultadoSexo = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    resultadoSexo = true;
                }

                if (edad != "")
                {
                    if (edad == mascota.Edad.Descripcion)
                    {
                        resultadoEdad = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    resultadoEdad = true;
                }

                if (tamaño != "")
                {
                    if (tamaño == mascota.Tamaño.Descripcion)
                    {
                        resultadoTamaño = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    resultadoTamaño = true;
                }

                if (resultadoEspecie && resultadoSexo && resultadoEdad && resultadoTamaño)
                {
                    return true;
                }
                return false;
            }
            catch { return false; }
        }
        /// <summary>
        /// Uses a Mascota only as a carrier for the four selected descriptions, turning "-" into ""
        /// so that RevisarCoincidenciasFiltrosMascota treats it as no filter.
        /// </summary>
        private Mascota CargarMascotaConFiltrosAplicados()
        {
            Mascota mascotaConFiltros = new Mascota();
            mascotaConFiltros.Especie.Descripcion = DdlEspecies.SelectedItem.ToString();
            mascotaConFiltros.Sexo.Descripcion = DdlSexos.SelectedItem.ToString();
            mascotaConFiltros.Edad.Descripcion = DdlEdades.SelectedItem.ToString();
            mascotaConFiltros.Tamaño.Descripcion = DdlTamaños.SelectedItem.ToString();

            if (mascotaConFiltros.Especie.Descripcion == "-")
            {
                mascotaConFiltros.Especie.Descripcion = "";
            }
            if (mascotaConFiltros.Sexo.Descripcion == "-")
            {
                mascotaConFiltros.Sexo.Descripcion = "";
            }
            if (mascotaConFiltros.Edad.Descripcion == "-")
            {
                mascotaConFiltros.Edad.Descripcion = "";
            }
            if (mascotaConFiltros.Tamaño.Descripcion == "-")
            {
                mascotaConFiltros.Tamaño.Descripcion = "";
            }

            return mascotaConFiltros;
        }
        /// <summary>
        /// Filter values are rebuilt after MostrarTodasMascotas has reset the dropdowns and
        /// reloaded listaMascotas, so they cover every active pet.
        /// </summary>
        protected void BtnMostrarTodas_Click(object sender, EventArgs e)
        {
            MostrarTodasMascotas();
            CargarValoresFiltros(listaMascotas);
        }
        /// <summary>
        /// Drops the stored result and both location filters, resets the attribute dropdowns and
        /// the search box, then reloads the active pets and binds them.
        /// </summary>
        private void MostrarTodasMascotas()
        {
            Session.Remove("ListaMascotasFiltradaPerdidas");
            Session.Remove("FiltroProvinciaPerdidasSeleccionada");
            Session.Remove("FiltroLocalidadPerdidasSeleccionada");
            ResetearFiltros();
            TxtBuscar.Text = "";
            // The list is reloaded before ResetearFiltroProvincia_Y_Localidad and the bind below,
            // since both read listaMascotas.
            Cargar_Listado_Mascotas();
            ResetearFiltroProvincia_Y_Localidad();
            Asignar_Listado_Paginacion(listaMascotas);
            VisibilidadLabelBusqueda();

            TxtBuscar.Focus();
        }

        /// <summary>
        /// Choosing a province swaps the province dropdown for the town dropdown and narrows the
        /// current result (or all pets, when none is stored) to that province. A town chosen before
        /// is removed, so only the province applies.
        /// </summary>
        protected void DdlFiltroProvincia_SelectedIndexChanged(object sender, EventArgs e)
        {
            divFiltroProvincia.Style.Add("display", "none");
            divFiltroLocalidad.Style.Add("display", "flex");

            if (Session["ListaMascotasFiltradaPerdidas"] != null)
            {
                // Starting from the stored result makes the province narrow an active search
                // instead of replacing it.
                listaMascotas = (List<Mascota>)Session["ListaMascotasFiltradaPerdidas"];
            }

            Provincia provinciaSeleccionada = new Provincia();
            // The value is the province ID and the text its description, as
            // CargarDdlFiltroUbicacionProvincias binds them.
            provinciaSeleccionada.ID = Convert.ToInt64(DdlFiltroProvincia.SelectedValue);
            provinciaSeleccionada.Descripcion = DdlFiltroProvincia.SelectedItem.ToString();

            Session["FiltroProvinciaPerdidasSeleccionada"] = provinciaSeleccionada;

            if (Session["FiltroLocalidadPerdidasSeleccionada"] != null)
            {
                Session.Remove("FiltroLocalidadPerdidasSeleccionada");
            }

            FiltrarListadoMascotasPrincipal();

            ActualizarLabelFiltroUbicacionSeleccionada(provinciaSeleccionada.Descripcion);
        }
        /// <summary>
        /// Matches by province ID: with ID 5 chosen, a pet from any town in province 5 is kept.
        /// </summary>
        private List<Mascota> FiltrarListadoMascotaPorProvinciaSeleccionada(List<Mascota> listaMascotasActual, Provincia provinciaSeleccionada)
        {
            List<Mascota> listadoMascotasFiltrado = new List<Mascota>();

            foreach (var mascota in listaMascotasActual)
            {
                if (mascota.Localidad.Municipio.Provincia.ID == provinciaSeleccionada.ID)
                {
                    listadoMascotasFiltrado.Add(mascota);
                }
            }

            return listadoMascotasFiltrado;
        }
        /// <summary>
        /// The "Seleccionar..." entry has value "0", so choosing it drops the town and filters by the
        /// province alone.
        /// </summary>
        protected void DdlFiltroLocalidad_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (DdlFiltroLocalidad.SelectedValue != "0")
            {
                // As with provinces, the town narrows the stored result when there is one.
                if (Session["ListaMascotasFiltradaPerdidas"] != null)
                {
                    listaMascotas = (List<Mascota>)Session["ListaMascotasFiltradaPerdidas"];
                }

                Localidad localidadSeleccionada = new Localidad();
                localidadSeleccionada.ID = Convert.ToInt64(DdlFiltroLocalidad.SelectedValue);
                localidadSeleccionada.Descripcion = DdlFiltroLocalidad.SelectedItem.ToString();
                // The province comes from session, where it was stored when it was chosen, which
                // lets the label read "Town, Province".
                localidadSeleccionada.Municipio.Provincia = (Provincia)Session["FiltroProvinciaPerdidasSeleccionada"];
                Session["FiltroLocalidadPerdidasSeleccionada"] = localidadSeleccionada;

                FiltrarListadoMascotasPrincipal();

                ActualizarLabelFiltroUbicacionSeleccionada(localidadSeleccionada.Descripcion + ", " + localidadSeleccionada.Municipio.Provincia.Descripcion);
            }
            else
            {
                // With no province stored, choosing "Seleccionar..." does nothing.
                if (Session["FiltroProvinciaPerdidasSeleccionada"] != null)
                {
                    Provincia provinciaSeleccionada = (Provincia)Session["FiltroProvinciaPerdidasSeleccionada"];

                    // Without a locality the province alone filters the list again.
                    Session.Remove("FiltroLocalidadPerdidasSeleccionada");
                    // listaMascotas is still the full list from Page_Load here, so the province
                    // filter starts again from all active pets, and then the text and dropdown
                    // filters apply.
                    FiltrarListadoMascotasPrincipal();
                    ActualizarLabelFiltroUbicacionSeleccionada(provinciaSeleccionada.Descripcion);
                }
            }

        }
        /// <summary>
        /// Matches by town ID only.
        /// </summary>
        private List<Mascota> FiltrarListadoMascotaPorLocalidadSeleccionada(List<Mascota> listaMascotasActual, Localidad localidadSeleccionada)
        {
            List<Mascota> listadoMascotasFiltrado = new List<Mascota>();

            foreach (var mascota in listaMascotasActual)
            {
                if (mascota.Localidad.ID == localidadSeleccionada.ID)
                {
                    listadoMascotasFiltrado.Add(mascota);
                }
            }

            return listadoMascotasFiltrado;
        }

        /// <summary>
        /// Returns to choosing a province: both location filters are dropped, and the list is
        /// filtered again by text and dropdowns alone, or shown in full when those are empty.
        /// </summary>
        protected void BtnMostrarDesplegableProvincias_Click(object sender, EventArgs e)
        {
            divFiltroProvincia.Style.Add("display", "flex");
            divFiltroLocalidad.Style.Add("display", "none");
            Session.Remove("FiltroProvinciaPerdidasSeleccionada");
            Session.Remove("FiltroLocalidadPerdidasSeleccionada");
            FiltrarListadoMascotasPrincipal();
            // The province list is rebuilt here even when the filtering above bound nothing, from
            // the stored result if there is one, otherwise from a fresh load of all active pets.
            if (Session["ListaMascotasFiltradaPerdidas"] != null)
            {
                CargarDdlFiltroUbicacionProvincias((List<Mascota>)Session["ListaMascotasFiltradaPerdidas"]);
            }
            else
            {
                Cargar_Listado_Mascotas();
                CargarDdlFiltroUbicacionProvincias(listaMascotas);
            }
            ActualizarLabelFiltroUbicacionSeleccionada("");
        }
        /// <summary>
        /// Shows the chosen location in the label and its tooltip; an empty text hides the whole
        /// container.
        /// </summary>
        private void ActualizarLabelFiltroUbicacionSeleccionada(string texto)
        {
            LblUbicacionSeleccionada.Text = texto;
            LblUbicacionSeleccionada.ToolTip = texto;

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
        /// Clears only the attribute dropdowns. If search text or a province remains, the list is
        /// filtered again with them; otherwise the full list is restored and the results label is
        /// blanked.
        /// </summary>
        protected void BtnLimpiarFiltros_Click(object sender, EventArgs e)
        {
            ResetearFiltros();
            if (TxtBuscar.Text != "" || Session["FiltroProvinciaPerdidasSeleccionada"] != null)
            {
                FiltrarListadoMascotasPrincipal();
            }
            else
            {
                Session.Remove("ListaMascotasFiltradaPerdidas");
                Cargar_Listado_Mascotas();
                Asignar_Listado_Paginacion(listaMascotas);
                CargarValoresFiltros(listaMascotas);
                LblResultadosBusqueda.Text = "";
            }
        }
        /// <summary>
        /// Selects the "-" entry that LimpiarDropDownList adds to each attribute dropdown.
        /// </summary>
        private void ResetearFiltros()
        {
            DdlEspecies.SelectedValue = "0";
            DdlSexos.SelectedValue = "0";
            DdlEdades.SelectedValue = "0";
            DdlTamaños.SelectedValue = "0";
        }
        /// <summary>
        /// Restores the province chooser, hides the location label and rebuilds the provinces from
        /// listaMascotas, so callers load that list first.
        /// </summary>
        private void ResetearFiltroProvincia_Y_Localidad()
        {
            divFiltroProvincia.Style.Add("display", "flex");
            divFiltroLocalidad.Style.Add("display", "none");

            ActualizarLabelFiltroUbicacionSeleccionada("");

            CargarDdlFiltroUbicacionProvincias(listaMascotas);
        }
    }
}
