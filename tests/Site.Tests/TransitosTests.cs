/*
 * Checks the public Tránsitos and Perdidas listings: which posts show, the count line, fifteen
 * posts per page, text search, the filter lists and the province and locality choice. Posts are
 * inserted straight into the data under one fixed user, and every name begins with a run-unique
 * prefix from Unico. Assertions filter by that prefix because rows from other tests stay in the
 * listing. Expected totals come from the same data through Activas, so they follow whatever rows
 * exist. PerdidasTests reuses these helpers for the Perdidas page.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Site.Tests
{
    public class TransitosTests
    {
        /// <summary>Inserts a post straight into the data (sections 1 Adopción, 2 Tránsitos, 3 Perdidas).</summary>
        public static void CrearMascota(string nombre, int seccion = 2, int especie = 1, int sexo = 1, int edad = 2, int tamaño = 2,
            int localidad = 6, string estadoPublicacion = "Activa", int estado = 1)
        {
            // Makes sure the owning user exists; OR IGNORE lets every call repeat this insert
            // without a duplicate-key failure.
            Sitio.Sql("INSERT OR IGNORE INTO Users (ID, Email, Nombre, Apellido, Imagen) VALUES ('listados', 'listados@prueba.test', 'Listados', '', '')");
            // Species, sex, age, size and locality are raw ids, inserted as given.
            Sitio.Sql("INSERT INTO Pets (ID_Usuario, ID_Seccion, Nombre, ID_Especie, ID_Sexo, ID_Edad, ID_Tamaño, ID_Localidad, Contacto_1, Estado_Publicacion, Estado) " +
                $"VALUES ('listados', {seccion}, '{nombre}', {especie}, {sexo}, {edad}, {tamaño}, {localidad}, '1155550000', '{estadoPublicacion}', {estado})");
        }

        /// <summary>
        /// Counts what a listing should show: rows not removed, with state Activa, in the given
        /// section, and joined to an existing user.
        /// </summary>
        public static long Activas(int seccion) =>
            Sitio.Sql($"SELECT COUNT(*) FROM Pets P JOIN Users U ON U.ID = P.ID_Usuario WHERE P.Estado = 1 AND Estado_Publicacion = 'Activa' AND ID_Seccion = {seccion}");

        /// <summary>
        /// Zz plus a unique sub; assertions look only at names with this prefix.
        /// </summary>
        private static string Unico() => "Zz" + MisPublicacionesTests.NuevoSub();

        /// <summary>
        /// Pet names from the h3 nombre-mascota tags of the decoded page, in listing order.
        /// </summary>
        private static string[] Nombres(Sitio sitio) =>
            Regex.Matches(sitio.Html, "<h3 class=\"nombre-mascota\">([^<]*)</h3>").Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void Listado_MuestraSoloLasActivasDeLaSeccionYElTotal()
        {
            string n = Unico();
            CrearMascota(n + "Activa");
            CrearMascota(n + "Pausada", estadoPublicacion: "Pausada");
            CrearMascota(n + "Finalizada", estadoPublicacion: "Finalizada");
            CrearMascota(n + "Eliminada", estado: 0);
            CrearMascota(n + "Adopcion", seccion: 1);
            var sitio = new Sitio();
            sitio.Get("Transitos.aspx");
            Assert.Contains(n + "Activa", Nombres(sitio));
            // No other name with this prefix appears, so paused, finished, removed and
            // other-section posts are all hidden.
            Assert.DoesNotContain(Nombres(sitio), x => x.StartsWith(n) && x != n + "Activa");
            // The expected total is read from the data, so rows left by other tests are counted as
            // well.
            Assert.Equal($"Hay {Activas(2)} publicaciones de Mascotas en búsqueda de tránsito.", sitio.Texto("LblTotalMascotas"));
            Assert.Contains("id=\"ctl00_EnlaceTransitosNavbar\" href=\"Transitos.aspx\" style=\"border-bottom", sitio.Html);
        }

        [Fact]
        public void Paginacion_QuincePorPaginaYUnaPaginaDeMasVuelveALaPrimera()
        {
            string n = Unico();
            // Tops the section up to at least 16 active posts, so there are always two or more
            // pages.
            for (long i = Activas(2); i < 16; i++) CrearMascota(n + i);
            // Ceiling of the count over 15: 16 posts give (16 + 14) / 15 = 2 pages, 30 also give
            // 2, and 31 give 3.
            long paginas = (Activas(2) + 14) / 15;
            var sitio = new Sitio();
            sitio.Get("Transitos.aspx");
            Assert.Equal(15, Nombres(sitio).Length);
            Assert.Contains($"(Página 1 de {paginas})", sitio.Html);
            // The spaced form href = '...' matches how the page writes its next-page link.
            Assert.Contains("href = 'Transitos.aspx?IDP=2'", sitio.Html);
            var primera = Nombres(sitio);
            sitio.Get($"Transitos.aspx?IDP={paginas}");
            Assert.Contains($"(Página {paginas} de {paginas})", sitio.Html);
            // The last page shares no name with the first.
            Assert.Empty(Nombres(sitio).Intersect(primera));
            sitio.Get($"Transitos.aspx?IDP={paginas + 1}");
            // A page number past the end is redirected to page 1.
            Assert.EndsWith("Transitos.aspx?IDP=1", sitio.Direccion);
        }

        [Fact]
        public void Buscar_CualquierPalabraSinAcentosNiMayusculas_YAvisoSinCoincidencias()
        {
            string n = Unico();
            CrearMascota(n + "Pérez");
            var sitio = new Sitio();
            sitio.Get("Transitos.aspx");
            // Any one word matching is enough. Here nada matches nothing, while the lower-case
            // prefix joined to PEREZ matches the accented stored name.
            sitio.PostBack("BtnBuscar", new() { ["TxtBuscar"] = "nada " + n.ToLower() + "PEREZ" });
            Assert.Equal(new[] { n + "Pérez" }, Nombres(sitio));
            // The wording for a single match differs from the plural used for several.
            Assert.Equal("Se ha encontrado 1 coincidencia con su búsqueda.", sitio.Texto("LblResultadosBusqueda"));
            sitio.PostBack("BtnBuscar", new() { ["TxtBuscar"] = n + "Inexistente" });
            Assert.Equal("No se encontraron coincidencias con su búsqueda.", sitio.Valor("hfWarning"));
        }

        [Fact]
        public void Filtros_OfrecenValoresPresentesYSeCombinanConLaBusqueda()
        {
            string n = Unico();
            CrearMascota(n + "Gata", especie: 2, sexo: 2, edad: 4, tamaño: 1);
            CrearMascota(n + "Perro", especie: 1, sexo: 1, edad: 1, tamaño: 3);
            var sitio = new Sitio();
            sitio.Get("Transitos.aspx");
            // The filter lists offer only values present in the listing, with - as the no-filter
            // entry.
            Assert.Equal(new[] { "-", "Gato", "Perro" }, sitio.Opciones("DdlEspecies"));
            Assert.Contains("Senior", sitio.Opciones("DdlEdades"));

            // After filtering by size, the species list shrinks to the species still listed.
            sitio.PostBack("BtnFiltrar", new() { ["DdlTamaños"] = "Pequeño" });
            Assert.Contains(n + "Gata", Nombres(sitio));
            Assert.All(Nombres(sitio), x => Assert.DoesNotContain("Perro", x));
            Assert.Equal("Pequeño", sitio.Elegida("DdlTamaños"));
            Assert.Equal(new[] { "-", "Gato" }, sitio.Opciones("DdlEspecies"));

            // A search after the filter keeps the filter, so only the small cat is left.
            sitio.PostBack("BtnBuscar", new() { ["TxtBuscar"] = n });
            Assert.Equal(new[] { n + "Gata" }, Nombres(sitio));

            sitio.PostBack("BtnLimpiarFiltros");
            // Clearing the filters keeps the search, so both prefixed posts come back.
            Assert.Equal(new[] { n + "Perro", n + "Gata" }.OrderBy(x => x), Nombres(sitio).OrderBy(x => x));

            sitio.PostBack("BtnMostrarTodas");
            Assert.Equal("", sitio.Valor("TxtBuscar"));
            // Mostrar todas empties the search box and shows the first page of all active posts,
            // at most 15.
            Assert.Equal((int)System.Math.Min(15, Activas(2)), Nombres(sitio).Length);
        }

        [Theory]
        [InlineData("Transitos.aspx", 2)]
        [InlineData("Perdidas.aspx", 3)]
        public void Buscar_LosEnlacesDePaginaRecorrenLosResultados_YLosEspaciosDeMasNoTraenTodo(string pagina, int seccion)
        {
            string n = Unico();
            // Sixteen posts share one prefix, so the results run onto a second page; the two-digit
            // suffixes keep the names distinct.
            for (int i = 0; i < 16; i++) CrearMascota(n + i.ToString("00"), seccion);
            // A post with a different prefix, which the search must not bring in.
            CrearMascota(Unico(), seccion);
            var sitio = new Sitio();
            sitio.Get(pagina);
            // The trailing spaces must not add an empty word that would match every post.
            sitio.PostBack("BtnBuscar", new() { ["TxtBuscar"] = n + "  " });
            Assert.Equal("Se han encontrado 16 coincidencias con su búsqueda.", sitio.Texto("LblResultadosBusqueda"));
            // Following a page link keeps the search, and page 2 holds only the sixteenth match.
            sitio.Get(pagina + "?IDP=2");
            Assert.Equal("Se han encontrado 16 coincidencias con su búsqueda.", sitio.Texto("LblResultadosBusqueda"));
            Assert.StartsWith(n, Assert.Single(Nombres(sitio)));
        }

        [Theory]
        [InlineData("Transitos.aspx", 2)]
        [InlineData("Perdidas.aspx", 3)]
        public void Ubicacion_ProvinciaLuegoLocalidadYVolver(string pagina, int seccion)
        {
            string n = Unico();
            CrearMascota(n + "Palermo", seccion, localidad: 1);
            CrearMascota(n + "Bernal", seccion, localidad: 8);
            CrearMascota(n + "Tolosa", seccion, localidad: 7);
            var sitio = new Sitio();
            sitio.Get(pagina);
            sitio.PostBack("BtnBuscar", new() { ["TxtBuscar"] = n });
            sitio.Elegir("DdlFiltroProvincia", "Buenos Aires");
            // Choosing a province narrows the searched posts to that province.
            Assert.Equal(new[] { n + "Bernal", n + "Tolosa" }, Nombres(sitio).OrderBy(x => x));
            Assert.Equal("Buenos Aires", sitio.Texto("LblUbicacionSeleccionada"));
            Assert.Contains("Bernal", sitio.Opciones("DdlFiltroLocalidad"));
            sitio.Elegir("DdlFiltroLocalidad", "Bernal");
            Assert.Equal(new[] { n + "Bernal" }, Nombres(sitio));
            Assert.Equal("Bernal, Buenos Aires", sitio.Texto("LblUbicacionSeleccionada"));
            // Showing the province list again drops the location filter but keeps the search.
            sitio.PostBack("BtnMostrarDesplegableProvincias");
            Assert.Equal(new[] { n + "Bernal", n + "Palermo", n + "Tolosa" }, Nombres(sitio).OrderBy(x => x));
            Assert.Equal(new[] { "Seleccionar...", "Buenos Aires", "CABA" }, sitio.Opciones("DdlFiltroProvincia"));

            // A locality that leaves no match with the text stays chosen; going back to "Seleccionar..."
            // filters by the province alone again.
            sitio.Elegir("DdlFiltroProvincia", "Buenos Aires");
            // Sends the search text and a locality together in one list postback.
            sitio.PostBack(null, new() { ["TxtBuscar"] = n + "Bernal", ["DdlFiltroLocalidad"] = sitio.ValorOpcion("DdlFiltroLocalidad", "Tolosa") }, eventTarget: "DdlFiltroLocalidad");
            Assert.Equal("Tolosa, Buenos Aires", sitio.Texto("LblUbicacionSeleccionada"));
            sitio.Elegir("DdlFiltroLocalidad", "Seleccionar...");
            // With the locality cleared, the province and the text Bernal leave one post.
            Assert.Equal(new[] { n + "Bernal" }, Nombres(sitio));
            Assert.Equal("Buenos Aires", sitio.Texto("LblUbicacionSeleccionada"));

            // "Mostrar todas" also drops the province, so a later search covers every province.
            sitio.PostBack("BtnMostrarTodas");
            // The search alone now finds the Palermo post, which the Buenos Aires choice had
            // hidden earlier.
            sitio.PostBack("BtnBuscar", new() { ["TxtBuscar"] = n + "Palermo" });
            Assert.Equal(new[] { n + "Palermo" }, Nombres(sitio));
        }

        [Theory]
        [InlineData("Transitos.aspx", 2)]
        [InlineData("Perdidas.aspx", 3)]
        public void LimpiarFiltros_SinBusquedaNiProvincia_LaProvinciaSiguienteFiltraElListadoCompleto(string pagina, int seccion)
        {
            string n = Unico();
            CrearMascota(n + "Palermo", seccion, especie: 2, tamaño: 1, localidad: 1);
            CrearMascota(n + "Cordoba", seccion, tamaño: 3, localidad: 12);
            var sitio = new Sitio();
            sitio.Get(pagina);
            sitio.PostBack("BtnFiltrar", new() { ["DdlTamaños"] = "Pequeño" });
            // Clearing filters with no search or province leaves the results label empty.
            sitio.PostBack("BtnLimpiarFiltros");
            Assert.Equal("", sitio.Texto("LblResultadosBusqueda"));
            // The next province filters the full listing, so the post from that province shows
            // even though the size filter had hidden it.
            sitio.Elegir("DdlFiltroProvincia", "Córdoba");
            Assert.Contains(n + "Cordoba", Nombres(sitio));
            Assert.Equal("Córdoba", sitio.Texto("LblUbicacionSeleccionada"));
        }
    }

    /// <summary>
    /// Checks the Perdidas listing with the data helpers from TransitosTests.
    /// </summary>
    public class PerdidasTests
    {
        [Fact]
        public void Listado_MuestraLaSeccionPerdidas_YUnaPaginaInexistenteVuelveALaPrimera()
        {
            string n = "Zz" + MisPublicacionesTests.NuevoSub();
            TransitosTests.CrearMascota(n + "Perdida", seccion: 3);
            TransitosTests.CrearMascota(n + "Otra", seccion: 3);
            TransitosTests.CrearMascota(n + "Transito", seccion: 2);
            var sitio = new Sitio();
            // Asks for one page past the last: 31 active posts give (31 + 14) / 15 + 1 = 4 while
            // only 3 pages exist.
            sitio.Get($"Perdidas.aspx?IDP={(TransitosTests.Activas(3) + 14) / 15 + 1}");
            Assert.EndsWith("Perdidas.aspx?IDP=1", sitio.Direccion);
            Assert.Contains(n + "Perdida<", sitio.Html);
            // The trailing < anchors the full name, so a longer name that only starts the same way
            // is not counted.
            Assert.DoesNotContain(n + "Transito<", sitio.Html);
            Assert.Equal($"Hay {TransitosTests.Activas(3)} publicaciones de Mascotas perdidas.", sitio.Texto("LblTotalMascotas"));
        }
    }
}
