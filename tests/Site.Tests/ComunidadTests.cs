/*
 * Drives the public Comunidad.aspx list and the admin CrudComunidades.aspx page through Sitio
 * sessions, checking entity names parsed from the page, label texts and messages left in hidden
 * fields. Rows are inserted straight into Entities with Sitio.Sql under names made unique by
 * MisPublicacionesTests.NuevoSub, and expected totals come from a live count of active rows, so
 * the checks hold whatever other rows the database already has. Within one Sitio the steps build
 * on each other: a search or location filter set in one postback still applies to the next
 * request, and the tests rely on that order.
 */
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Site.Tests
{
    public class ComunidadTests
    {
        /// <summary>
        /// Values go into the statement text unescaped, so names passed here must hold no single
        /// quote; Estado 1 makes the row count for Activas and the public list, while 0 hides it.
        /// </summary>
        public static void CrearEntidad(string nombre, int localidad = 8, int estado = 1, string descripcion = "Refugio") =>
            Sitio.Sql("INSERT INTO Entities (Nombre, Descripcion, ID_Localidad, Contacto_1, Imagen, Estado) " +
                $"VALUES ('{nombre}', '{descripcion}', {localidad}, '1144440000', '', {estado})");

        /// <summary>
        /// Counts every active row, not only this test's, so with 40 active rows and PageSize 1 the
        /// expected page count is 40.
        /// </summary>
        public static long Activas() => Sitio.Sql("SELECT COUNT(*) FROM Entities WHERE Estado = 1");

        public static string[] Nombres(Sitio sitio) =>
            Regex.Matches(sitio.Html, "<h3 class=\"nombre-entidad\">([^<]*)</h3>").Select(m => m.Groups[1].Value).ToArray();

        /// <summary>
        /// The prefix is shared by no other test or earlier run, so exact-list checks after a
        /// search by it see only this test's rows.
        /// </summary>
        private static string Unico() => "Ent" + MisPublicacionesTests.NuevoSub();

        [Fact]
        public void Listado_SoloActivasConElTotal_YPaginasSegunPageSize()
        {
            string n = Unico();
            CrearEntidad(n + "Activa");
            CrearEntidad(n + "Otra");
            CrearEntidad(n + "Inactiva", estado: 0);
            var sitio = new Sitio();
            // A page size of 1000 keeps the new entities on the first page however many others
            // exist.
            sitio.Get("Comunidad.aspx?PageSize=1000");
            Assert.Contains(n + "Activa", Nombres(sitio));
            Assert.DoesNotContain(n + "Inactiva", Nombres(sitio));
            Assert.Equal($"Hay {Activas()} Entidades activas.", sitio.Texto("LblTotalEntidades"));
            Assert.Contains("id=\"ctl00_EnlaceDonacionesNavbar\" href=\"Comunidad.aspx\" style=\"border-bottom", sitio.Html);

            sitio.Get("Comunidad.aspx?PageSize=1&IDP=2");
            Assert.Single(Nombres(sitio));
            Assert.Contains($"(Página 2 de {Activas()})", sitio.Html);
            // One page past the last redirects to page 1 without PageSize, which then lists at
            // most 15 names, the default page size.
            sitio.Get($"Comunidad.aspx?PageSize=1&IDP={Activas() + 1}");
            Assert.EndsWith("Comunidad.aspx?IDP=1", sitio.Direccion);
            Assert.True(Nombres(sitio).Length <= 15);
        }

        [Fact]
        public void Buscar_SinAcentosNiMayusculas_MostrarTodas_YAvisoSinCoincidencias()
        {
            string n = Unico();
            CrearEntidad(n, descripcion: "Protectora de animales de Bernal");
            var sitio = new Sitio();
            sitio.Get("Comunidad.aspx");
            // The name in lower case and PROTECTORÁ in capitals with an accent must still match
            // the stored name and the description Protectora, so the search ignores case and
            // accents.
            sitio.PostBack("BtnBuscar", new() { ["TxtBuscar"] = n.ToLower() + " PROTECTORÁ" });
            Assert.Contains(n, Nombres(sitio));
            Assert.Matches("Se (ha|han) encontrado", sitio.Texto("LblResultadosBusqueda"));
            sitio.PostBack("BtnBuscar", new() { ["TxtBuscar"] = n + "Inexistente" });
            Assert.Equal("No se encontraron coincidencias con su búsqueda.", sitio.Valor("hfWarning"));
            sitio.PostBack("BtnMostrarTodas");
            Assert.Equal("", sitio.Texto("LblResultadosBusqueda"));
            // Mostrar todas clears the search label and shows the first page of all active rows:
            // 15 names, or fewer when fewer than 15 are active.
            Assert.Equal((int)System.Math.Min(15, Activas()), Nombres(sitio).Length);
        }

        [Fact]
        public void Buscar_LosEnlacesDePaginaRecorrenLosResultados()
        {
            string n = Unico();
            // Sixteen matches fill one page of 15 and one more; the two-digit suffixes keep name
            // order equal to insertion order, so the name ending in 15 is expected alone on page
            // 2.
            for (int i = 0; i < 16; i++) CrearEntidad(n + i.ToString("00"));
            var sitio = new Sitio();
            sitio.Get("Comunidad.aspx");
            sitio.PostBack("BtnBuscar", new() { ["TxtBuscar"] = n });
            // A plain GET of the page-2 link keeps the search made by the previous postback, as
            // the count of 16 shows.
            sitio.Get("Comunidad.aspx?IDP=2&PageSize=15");
            Assert.Equal("Se han encontrado 16 coincidencias con su búsqueda.", sitio.Texto("LblResultadosBusqueda"));
            Assert.Equal(new[] { n + "15" }, Nombres(sitio));
        }

        [Fact]
        public void Ubicacion_ProvinciaLuegoLocalidadYVolver()
        {
            string n = Unico();
            CrearEntidad(n + "Bernal", localidad: 8);
            CrearEntidad(n + "Palermo", localidad: 1);
            var sitio = new Sitio();
            sitio.Get("Comunidad.aspx");
            sitio.PostBack("BtnBuscar", new() { ["TxtBuscar"] = n });
            sitio.Elegir("DdlFiltroProvincia", "CABA");
            Assert.Equal(new[] { n + "Palermo" }, Nombres(sitio));
            sitio.Elegir("DdlFiltroLocalidad", "Palermo");
            Assert.Equal("Palermo, CABA", sitio.Texto("LblUbicacionSeleccionada"));
            Assert.Equal(new[] { n + "Palermo" }, Nombres(sitio));
            // Showing the province list again drops the province and locality filter but keeps the
            // text search, so both entities return; the names are sorted because their order on
            // the page is not checked.
            sitio.PostBack("BtnMostrarDesplegableProvincias");
            Assert.Equal(new[] { n + "Bernal", n + "Palermo" }, Nombres(sitio).OrderBy(x => x));

            // A locality that leaves no match with the text stays chosen; going back to "Seleccionar..."
            // filters by the province alone again.
            sitio.Elegir("DdlFiltroProvincia", "CABA");
            // The search text and the locality change in one postback fired for DdlFiltroLocalidad
            // through its event target; ValorOpcion supplies the option value behind the text
            // Palermo.
            sitio.PostBack(null, new() { ["TxtBuscar"] = n + "Nada", ["DdlFiltroLocalidad"] = sitio.ValorOpcion("DdlFiltroLocalidad", "Palermo") }, eventTarget: "DdlFiltroLocalidad");
            Assert.Equal("Palermo, CABA", sitio.Texto("LblUbicacionSeleccionada"));
            // 0 is posted as the value of that first option; with the name as search text again,
            // only the CABA entity stays listed.
            sitio.PostBack(null, new() { ["TxtBuscar"] = n, ["DdlFiltroLocalidad"] = "0" }, eventTarget: "DdlFiltroLocalidad");
            Assert.Equal("CABA", sitio.Texto("LblUbicacionSeleccionada"));
            Assert.Equal(new[] { n + "Palermo" }, Nombres(sitio));

            // "Mostrar todas" also drops the province, so a later search covers every province.
            sitio.PostBack("BtnMostrarTodas");
            // The Bernal entity is found although it lies outside the CABA province chosen
            // earlier.
            sitio.PostBack("BtnBuscar", new() { ["TxtBuscar"] = n + "Bernal" });
            Assert.Equal(new[] { n + "Bernal" }, Nombres(sitio));
        }
    }

    public class CrudComunidadesTests
    {
        private static Sitio Admin()
        {
            var sitio = new Sitio();
            sitio.IniciarSesion(Sitio.Admin, "Admin");
            sitio.Get("CrudComunidades.aspx");
            return sitio;
        }

        /// <summary>
        /// Province then municipality are chosen in that order, each by its own postback, before
        /// DdlLocalidades offers Bernal.
        /// </summary>
        private static void ElegirUbicacion(Sitio sitio)
        {
            sitio.Elegir("DdlProvincias", "Buenos Aires");
            sitio.Elegir("DdlMunicipios", "Quilmes");
        }

        private static Sitio Agregar(string nombre)
        {
            var sitio = Admin();
            ElegirUbicacion(sitio);
            sitio.PostBack("BtnAgregar", new()
            {
                ["TxtNombre"] = nombre,
                ["DdlLocalidades"] = sitio.ValorOpcion("DdlLocalidades", "Bernal"),
                ["TxtDescripcion"] = "Refugio de perros",
                ["TxtContacto1"] = "1144440000",
            }, archivos: new[] { ("FileUploadImagen", "logo.png", MisPublicacionesTests.Png, "image/png") });
            return sitio;
        }

        [Fact]
        public void Agregar_ConImagen_SeMuestraEnComunidad()
        {
            string n = "Crud" + MisPublicacionesTests.NuevoSub();
            var sitio = Agregar(n);
            Assert.Equal("Entidad agregada correctamente.", sitio.Valor("hfSuccess"));
            Assert.Contains(n, sitio.Opciones("DdlEntidadesExistentes"));
            sitio.Get("Comunidad.aspx");
            sitio.PostBack("BtnBuscar", new() { ["TxtBuscar"] = n });
            // Takes the saved image's path from the public list and requests it, so the test fails
            // unless the file was written where the page points.
            string imagen = Regex.Match(sitio.Html, "<img src=\"(Multimedia/Comunidad/EntitiesData/imagen_\\d+\\.png)\"").Groups[1].Value;
            Assert.Equal(HttpStatusCode.OK, sitio.Cliente.GetAsync(imagen).Result.StatusCode);
        }

        [Fact]
        public void Modificar_ConservaLaImagen_DesactivaYReactiva()
        {
            string n = "Crud" + MisPublicacionesTests.NuevoSub();
            var sitio = Agregar(n);
            sitio.Elegir("DdlEntidadesExistentes", n);
            // Choosing the entity loads its fields back: the name, the localities of its
            // municipality and its stored image.
            Assert.Equal(n, sitio.Valor("TxtNombre"));
            Assert.Equal(new[] { "-", "Bernal", "Quilmes Oeste" }, sitio.Opciones("DdlLocalidades"));
            Assert.Matches("src=\"Multimedia/Comunidad/EntitiesData/imagen_\\d+\\.png\"", sitio.Html);

            // No file is posted, so the stored image must survive; Estado 0 removes the entity
            // from the public list.
            sitio.PostBack("BtnModificar", new() { ["TxtNombre"] = n + "B", ["DdlEstado"] = "0" });
            Assert.Equal("Se ha modificado correctamente la Entidad.", sitio.Valor("hfSuccess"));
            var publico = new Sitio();
            publico.Get("Comunidad.aspx?PageSize=1000");
            Assert.DoesNotContain(n + "B", ComunidadTests.Nombres(publico));

            sitio.Elegir("DdlEntidadesExistentes", n + "B");
            Assert.Contains("<option selected=\"selected\" value=\"0\">Inactiva</option>", sitio.Html);
            sitio.PostBack("BtnModificar", new() { ["DdlEstado"] = "1" });
            publico.Get("Comunidad.aspx?PageSize=1000");
            Assert.Contains(n + "B", ComunidadTests.Nombres(publico));
            // After two changes without an upload the public list still shows an image, whose alt
            // is the new name.
            Assert.Matches($"src=\"Multimedia/Comunidad/EntitiesData/imagen_\\d+\\.png\" alt=\"{n}B\"", publico.Html);
        }

        [Fact]
        public void Validaciones_CamposObligatoriosTipoDeImagenYCancelar()
        {
            var sitio = Admin();
            ElegirUbicacion(sitio);
            sitio.PostBack("BtnAgregar", new() { ["TxtNombre"] = "Sin imagen", ["DdlLocalidades"] = sitio.ValorOpcion("DdlLocalidades", "Bernal"), ["TxtContacto1"] = "1" });
            Assert.Equal("Hay campos obligatorios sin completar ó falta seleccionar imagen.", sitio.Valor("hfWarning"));

            string n = "Crud" + MisPublicacionesTests.NuevoSub();
            // PNG bytes sent as logo.gif with type image/gif are refused, and the count of 0
            // proves no row was written.
            sitio.PostBack("BtnAgregar", new() { ["TxtNombre"] = n, ["DdlLocalidades"] = sitio.ValorOpcion("DdlLocalidades", "Bernal"), ["TxtContacto1"] = "1" },
                archivos: new[] { ("FileUploadImagen", "logo.gif", MisPublicacionesTests.Png, "image/gif") });
            Assert.Equal("No se pudo cargar la imagen. Asegúrese de seleccionar una imagen válida.", sitio.Valor("hfWarning"));
            Assert.Equal(0, Sitio.Sql($"SELECT COUNT(*) FROM Entities WHERE Nombre = '{n}'"));

            sitio = Agregar(n);
            sitio.Elegir("DdlEntidadesExistentes", n);
            sitio.PostBack("BtnModificar", archivos: new[] { ("FileUploadImagen", "logo.gif", MisPublicacionesTests.Png, "image/gif") });
            Assert.Equal("No se pudo cargar la imagen. Asegúrese de seleccionar una imagen válida.", sitio.Valor("hfWarning"));

            // Cancelar warns that nothing was saved and empties the form fields.
            sitio.PostBack("BtnCancelar");
            Assert.Equal("Operación cancelada. Los cambios no se guardaron.", sitio.Valor("hfWarning"));
            Assert.Equal("", sitio.Valor("TxtNombre"));
        }

        [Fact]
        public void SoloElAdministrador_LosDemasVuelvenAInicio()
        {
            // An anonymous visitor is sent to Inicio.aspx with the permission warning in the
            // master page's hidden field.
            var anonimo = new Sitio();
            anonimo.Get("CrudComunidades.aspx");
            Assert.EndsWith("/Inicio.aspx", anonimo.Direccion);
            Assert.Equal("No tiene permisos para acceder este sitio.", anonimo.Valor("hfWarningMaster"));

            var usuario = new Sitio();
            // A logged-in user who is not the administrator gets the same redirect and warning.
            usuario.IniciarSesion(MisPublicacionesTests.NuevoSub());
            usuario.Get("CrudComunidades.aspx");
            Assert.EndsWith("/Inicio.aspx", usuario.Direccion);
            Assert.Equal("No tiene permisos para acceder este sitio.", usuario.Valor("hfWarningMaster"));
        }
    }
}
