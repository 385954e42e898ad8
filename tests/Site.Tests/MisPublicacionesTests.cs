/*
 * Drives the signed-in "my posts" page end to end: sign-in by token, the add form with its chained
 * location lists and photo uploads, search, editing and removal. Each result is checked through
 * the markup and the hidden message fields the site writes back. The static helpers build a post
 * the way the browser form does. AbrirFormulario walks the AutoPostBack lists in order, Campos
 * fills the other fields from option values now on the page, and Publicar sends the confirm
 * postback with the files. ReportesTests and TransitosTests reuse these helpers, and each test
 * makes its own user with NuevoSub so that per-user counts start at zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Site.Tests
{
    public class MisPublicacionesTests
    {
        /// <summary>
        /// Image bytes that Imagenes uses as the content of every file it builds.
        /// </summary>
        public static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");
        /// <summary>Another picture (one blue pixel), to tell a new photo from a kept one.</summary>
        public static readonly byte[] PngAzul = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGNgYPgPAAEDAQAIicLsAAAAAElFTkSuQmCC");
        /// <summary>
        /// Counter shared by every NuevoSub call; Interlocked keeps values distinct even when two
        /// calls fall in the same millisecond.
        /// </summary>
        private static int contador;
        /// <summary>
        /// Time of day to the millisecond followed by the counter. For example, 14:03:07.512 with
        /// counter 3 gives "1403075123".
        /// </summary>
        public static string NuevoSub() => $"{DateTime.Now:HHmmssfff}{System.Threading.Interlocked.Increment(ref contador)}";

        /// <summary>Opens the add form of a signed-in session and chooses the location and section.</summary>
        public static void AbrirFormulario(Sitio sitio, string seccion, string localidad)
        {
            // Opens the form. Each later Elegir posts back, so every list's options are read from
            // the page the previous choice produced.
            sitio.PostBack("BtnAgregar");
            // Palermo is chosen under the CABA province, while every other locality used here goes
            // through Buenos Aires and La Plata. The order province, municipality, locality
            // matters because ValorOpcion only looks on the current page.
            if (localidad == "Palermo")
            {
                sitio.Elegir("DdlProvincias", "CABA");
            }
            else
            {
                sitio.Elegir("DdlProvincias", "Buenos Aires");
                sitio.Elegir("DdlMunicipios", "La Plata");
            }
            sitio.Elegir("DdlLocalidades", localidad);
            sitio.Elegir("DdlSeccionPublicar", seccion);
        }

        /// <summary>
        /// Maps control IDs to the values to post. List fields take the option value found by its
        /// visible text, so the form must already be open. The hidden image fields describe the
        /// uploads in order: for foto1.png and foto2.png, hfAllImages holds two entries with isNew
        /// true and order 1 and 2, and hfImagesOrder is foto1.png:1,foto2.png:2.
        /// </summary>
        public static Dictionary<string, string> Campos(Sitio sitio, string nombre, string especie, (string, string, byte[], string)[] archivos) => new()
        {
            ["TxtNombre"] = nombre,
            ["DdlEspecie"] = sitio.ValorOpcion("DdlEspecie", especie),
            ["DdlSexo"] = sitio.ValorOpcion("DdlSexo", "Macho"),
            ["DdlEdad"] = sitio.ValorOpcion("DdlEdad", "Joven"),
            ["DdlTamaño"] = sitio.ValorOpcion("DdlTamaño", "Mediano"),
            ["TxtRaza"] = "Mestizo",
            ["TxtContacto1"] = "1155550000",
            ["hfAllImages"] = "[" + string.Join(",", archivos.Select((a, i) => $"{{\"name\":\"{a.Item2}\",\"isNew\":true,\"order\":{i + 1}}}")) + "]",
            ["hfImagesOrder"] = string.Join(",", archivos.Select((a, i) => $"{a.Item2}:{i + 1}")),
        };

        /// <summary>
        /// Builds cantidad uploads for the imageUpload control, named foto1.ext to fotoN.ext, all
        /// with the same Png bytes. The extension and type change only the name and the declared
        /// Content-Type, which is how the gif case sends these bytes under a gif name.
        /// </summary>
        public static (string, string, byte[], string)[] Imagenes(int cantidad, string extension = "png", string tipo = "image/png") =>
            Enumerable.Range(1, cantidad).Select(i => ("imageUpload", $"foto{i}.{extension}", Png, tipo)).ToArray();

        /// <summary>Signs in (once per session) and publishes one pet through the page's own form.</summary>
        public static Sitio Publicar(string sub, string nombre, string seccion = "Adopción", string especie = "Perro",
            string localidad = "City Bell", Sitio? sitio = null, int fotos = 1)
        {
            // A new session is made only when none is passed, so several posts can share one
            // signed-in user.
            sitio ??= new Sitio();
            // The add button serves as the signed-in marker. A session that already shows it keeps
            // its user and ignores sub, which is why an empty sub works in
            // Agregar_EnCabaConImagenPng_GuardaWebP.
            if (!sitio.Html.Contains("BtnAgregar")) sitio.IniciarSesion(sub);
            AbrirFormulario(sitio, seccion, localidad);
            var archivos = Imagenes(fotos);
            // The same file list feeds both the hidden order fields and the multipart parts, so
            // every name in hfAllImages matches an uploaded filename.
            sitio.PostBack("BtnConfirmar", Campos(sitio, nombre, especie, archivos), archivos: archivos);
            return sitio;
        }

        /// <summary>
        /// Relative path of the first pet image in the current page's markup, or an empty string
        /// when the page has none.
        /// </summary>
        private static string Imagen(Sitio sitio) => Regex.Match(sitio.Html, "<img src=\"(Multimedia/PetsData/[^\"]+)\"").Groups[1].Value;

        [Fact]
        public void IniciarSesion_UsuarioNuevo_SeGuardaRecibeBienvenidaYVeSuNombre()
        {
            var sitio = new Sitio();
            string sub = NuevoSub();
            sitio.IniciarSesion(sub, "Ana");
            Assert.Equal("Ana", sitio.Texto("LblNombreUsuario"));
            // The welcome mail is found by searching the shared smtp.log for the generated
            // address.
            Assert.Contains($"{sub}@prueba.test", Sitio.CorreosEnviados());
            // After a successful sign-in the login form is rendered hidden.
            Assert.Matches("id=\"ctl00_MainContent_FormLogin\"[^>]*display:none", sitio.Html);
        }

        [Fact]
        public void IniciarSesion_UsuarioExistente_ActualizaSusDatos()
        {
            string sub = NuevoSub();
            new Sitio().IniciarSesion(sub, "Ana");
            var sitio = new Sitio();
            sitio.IniciarSesion(sub, "Beatriz");
            Assert.Equal("Beatriz", sitio.Texto("LblNombreUsuario"));
        }

        [Fact]
        public void IniciarSesion_UsuarioBloqueado_EsRechazado()
        {
            string sub = NuevoSub();
            new Sitio().IniciarSesion(sub);
            // Sets the stored user's Estado to 0 between two sign-ins; the second sign-in is then
            // refused.
            Sitio.Sql($"UPDATE Users SET Estado = 0 WHERE ID = '{sub}'");
            var sitio = new Sitio();
            sitio.IniciarSesion(sub);
            Assert.Contains("se encuentra Bloqueado", sitio.Valor("hfError"));
            // A refused sign-in leaves the login form visible, with the reason in hfError.
            Assert.Matches("id=\"ctl00_MainContent_FormLogin\"[^>]*display:flex", sitio.Html);
        }

        [Fact]
        public void CancelarLogin_VuelveAInicio()
        {
            var sitio = new Sitio();
            sitio.Get("MisPublicaciones.aspx");
            sitio.PostBack("BtnLoginCancelar");
            // Direccion is the path after any redirects, because sessions follow redirects by
            // default.
            Assert.EndsWith("/Inicio.aspx", sitio.Direccion);
        }

        [Fact]
        public void Layout_MuestraFotoYLinksDeAdministradorSoloAlAdministrador_YCierraSesion()
        {
            var usuario = new Sitio();
            usuario.IniciarSesion(NuevoSub());
            // The layout's user block is shown for a signed-in user and hidden after logout.
            Assert.Contains("ctl00_DivLogin\" class=\"login\" style=\"display:flex;", usuario.Html);
            Assert.DoesNotContain("Reportes.aspx", usuario.Html);
            usuario.PostBack("BtnLogout");
            Assert.Equal("Se ha cerrado su sesión", usuario.Valor("hfWarningMaster"));
            Assert.Contains("ctl00_DivLogin\" class=\"login\" style=\"display:none;", usuario.Html);
            // After logout the page asks for sign-in again, so the session itself ended and not
            // just the layout's display.
            Assert.Matches("id=\"ctl00_MainContent_FormLogin\"[^>]*display:flex", usuario.Get("MisPublicaciones.aspx"));

            var admin = new Sitio();
            // Signing in with the Admin sub is what brings the administrator-only links.
            admin.IniciarSesion(Sitio.Admin);
            Assert.Contains("href=\"Reportes.aspx\"", admin.Html);
            Assert.Contains("href=\"CrudComunidades.aspx\"", admin.Html);
        }

        [Fact]
        public void Secciones_MuestranCantidadesYAvisanCuandoNoHayPublicaciones()
        {
            string sub = NuevoSub();
            var sitio = Publicar(sub, "Rocky");
            // Reuses the session, so Publicar skips sign-in and both posts belong to one new user;
            // that is why each section's count is exactly 1.
            Publicar(sub, "Luna", "Perdidas", "Gato", sitio: sitio);
            Assert.Contains("value=\"Adopción (1)\"", sitio.Html);
            Assert.Contains("value=\"Perdidas (1)\"", sitio.Html);
            // A section with no posts is announced in hfWarning instead of with a count line.
            sitio.PostBack("BtnTransitos");
            Assert.Equal("Su Usuario no poseé Mascotas en búsqueda de Tránsito publicadas.", sitio.Valor("hfWarning"));
            sitio.PostBack("BtnPerdidas");
            Assert.Contains("Tiene 1 publicaciones de Perdidas activas", sitio.Html);
            Assert.Contains(">Luna<", sitio.Html);
            // Each section lists only its own posts.
            Assert.DoesNotContain(">Rocky<", sitio.Html);
        }

        [Fact]
        public void Buscar_FiltraLaSeccionElegidaIgnorandoAcentosYMayusculas()
        {
            string sub = NuevoSub();
            var sitio = Publicar(sub, "Rocky");
            Publicar(sub, "Lunática", especie: "Gato", sitio: sitio);
            sitio.PostBack("BtnAdopcion");
            // The term is upper-case and unaccented, yet it must match the accented stored name.
            sitio.PostBack("BtnBuscar", new() { ["TxtBuscar"] = "LUNATICA" });
            Assert.Equal("Se encontraron 1 coincidencias con su búsqueda", sitio.Texto("LblResultadosBusqueda"));
            Assert.Contains(">Lunática<", sitio.Html);
            Assert.DoesNotContain(">Rocky<", sitio.Html);
            sitio.PostBack("BtnBuscar", new() { ["TxtBuscar"] = "zzz" });
            Assert.Equal("No se han encontrado coincidencias con su búsqueda.", sitio.Valor("hfWarning"));
        }

        [Fact]
        public void Agregar_EnCabaConImagenPng_GuardaWebP()
        {
            var sitio = new Sitio();
            sitio.IniciarSesion(NuevoSub());
            sitio.PostBack("BtnAgregar");
            sitio.Elegir("DdlProvincias", "CABA");
            // After the province postback, the locality list already holds Palermo and the
            // location label shows the province.
            Assert.Contains("Palermo", sitio.Opciones("DdlLocalidades"));
            Assert.Equal("Ubicación: CABA", sitio.Texto("LblUbicacionAutocompletar"));
            // Publishes through the open session. AbrirFormulario reopens the form, so the choices
            // made above only serve the two assertions.
            Publicar("", "Firulais", localidad: "Palermo", sitio: sitio);
            Assert.Equal("La mascota Firulais ha sido publicada en la sección Adopción.", sitio.Valor("hfSuccess"));
            sitio.PostBack("BtnAdopcion");
            // The uploaded image is stored as imagen-1.webp under a numeric folder.
            Assert.Matches(@"Multimedia/PetsData/\d+/imagen-1\.webp", Imagen(sitio));
            var imagen = sitio.Cliente.GetAsync(Imagen(sitio)).Result;
            Assert.Equal(HttpStatusCode.OK, imagen.StatusCode);
            // A WebP file starts with the four ASCII bytes RIFF, so this checks the stored format
            // and not just the name.
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(imagen.Content.ReadAsByteArrayAsync().Result, 0, 4));
        }

        [Fact]
        public void Agregar_AdopcionYTransitos_CreaDosPublicacionesConSusImagenes()
        {
            // One confirm creates a post in each of the two sections.
            var sitio = Publicar(NuevoSub(), "Toby", "Adopción y Tránsitos");
            Assert.Equal("La mascota Toby ha sido publicada en las secciones Adopción y Tránsitos.", sitio.Valor("hfSuccess"));
            foreach (var seccion in new[] { "BtnAdopcion", "BtnTransitos" })
            {
                sitio.PostBack(seccion);
                Assert.Contains(">Toby<", sitio.Html);
                // The image listed in each section answers 200.
                Assert.Equal(HttpStatusCode.OK, sitio.Cliente.GetAsync(Imagen(sitio)).Result.StatusCode);
            }
        }

        [Fact]
        public void Agregar_RechazaCamposFaltantesTipoYCantidadDeImagenes()
        {
            var sitio = new Sitio();
            sitio.IniciarSesion(NuevoSub());
            AbrirFormulario(sitio, "Perdidas", "Tolosa");
            var campos = Campos(sitio, "", "Perro", Imagenes(1));
            // Overrides the sex list with 0. The warning must name Sexo and the empty Nombre but
            // not Especie, which has a value.
            campos["DdlSexo"] = "0";
            sitio.PostBack("BtnConfirmar", campos, archivos: Imagenes(1));
            Assert.Contains("<li>Nombre</li>", sitio.Valor("hfWarning"));
            Assert.Contains("<li>Sexo</li>", sitio.Valor("hfWarning"));
            Assert.DoesNotContain("<li>Especie</li>", sitio.Valor("hfWarning"));

            // Cancel and reopen before each case, so every check starts from a newly opened form.
            sitio.PostBack("BtnCancelar");
            AbrirFormulario(sitio, "Perdidas", "Tolosa");
            // The bytes are unchanged but the name and type are gif. This is refused, no success
            // is shown and the form stays open.
            sitio.PostBack("BtnConfirmar", Campos(sitio, "Max", "Perro", Imagenes(1, "gif", "image/gif")), archivos: Imagenes(1, "gif", "image/gif"));
            Assert.Equal("", sitio.Valor("hfSuccess"));
            Assert.Equal("Sólo se permiten los siguientes formatos de imagen: .jpg / .jpeg / .png / .webp", sitio.Valor("hfWarning"));
            Assert.Contains("BtnConfirmar", sitio.Html);

            sitio.PostBack("BtnCancelar");
            AbrirFormulario(sitio, "Perdidas", "Tolosa");
            // Nine images are refused with the count warning.
            sitio.PostBack("BtnConfirmar", Campos(sitio, "Max", "Perro", Imagenes(9)), archivos: Imagenes(9));
            Assert.Equal("", sitio.Valor("hfSuccess"));
            Assert.Equal("La cantidad de imágenes seleccionadas no es válida.", sitio.Valor("hfWarning"));

            // A .png that is no picture passes the checks but cannot be converted: the post is not published.
            sitio.PostBack("BtnCancelar");
            AbrirFormulario(sitio, "Perdidas", "Tolosa");
            var dañada = new[] { ("imageUpload", "foto1.png", System.Text.Encoding.ASCII.GetBytes("no es una imagen"), "image/png") };
            sitio.PostBack("BtnConfirmar", Campos(sitio, "Max", "Perro", dañada), archivos: dañada);
            Assert.Equal("", sitio.Valor("hfSuccess"));
            Assert.Equal("Debido a un error, la Mascota no pudo ser publicada.", sitio.Valor("hfError"));
            // A count of 0 shows that nothing was saved, even though this file passed the name and
            // type checks.
            Assert.Contains("value=\"Perdidas (0)\"", sitio.Get("MisPublicaciones.aspx"));
        }

        [Fact]
        public void Modificar_CambiaDatosEstadoTamañoEImagenes()
        {
            // Two photos, so that one can be dropped and one kept.
            var sitio = Publicar(NuevoSub(), "Rocky", fotos: 2);
            sitio.PostBack("BtnAdopcion");
            sitio.PostBack("btnModificar");
            Assert.Equal("Rocky", sitio.Valor("TxtNombre"));
            Assert.Equal("Mediano", sitio.Elegida("DdlTamaño"));
            // Filenames the edit form lists, read from data-filename attributes in page order.
            string[] Existentes() => Regex.Matches(sitio.Html, "data-filename='([^']+)'").Select(m => m.Groups[1].Value).ToArray();
            // The second file is the one kept; its bytes are saved to show later that it was not
            // rewritten.
            string conservada = Existentes()[1];
            Assert.EndsWith("imagen-2.webp", conservada);
            byte[] datosConservada = sitio.Cliente.GetByteArrayAsync(conservada).Result;
            // The first photo is removed, the second becomes photo 1 and a new photo is photo 2.
            var nueva = new[] { ("imageUpload", "foto3.jpg", PngAzul, "image/jpeg") };
            var campos = Campos(sitio, "Rocky II", "Perro", nueva);
            campos["DdlTamaño"] = sitio.ValorOpcion("DdlTamaño", "Grande");
            // Written by hand because the kept file must be marked isNew false. Order 1 moves it
            // to the front, and leaving imagen-1 out removes that photo.
            campos["hfAllImages"] = "[{\"name\":\"imagen-2.webp\",\"isNew\":false,\"order\":1},{\"name\":\"foto3.jpg\",\"isNew\":true,\"order\":2}]";
            campos["hfImagesOrder"] = "imagen-2.webp:1,foto3.jpg:2";
            // Raw option value 2 for the publication state, which the listing then shows as
            // Pausada.
            campos["DdlEstadoPublicacion"] = "2";
            sitio.PostBack("BtnConfirmar", campos, archivos: nueva);
            // Edits report success in hfSuccess3, not hfSuccess.
            Assert.Equal("Los datos de la publicación se modificaron exitosamente.", sitio.Valor("hfSuccess3"));
            sitio.PostBack("BtnAdopcion");
            Assert.Contains(">Rocky II<", sitio.Html);
            Assert.Contains("Pausada", sitio.Html);
            sitio.PostBack("btnModificar");
            Assert.Equal("Grande", sitio.Elegida("DdlTamaño"));
            var despues = Existentes();
            // The kept file keeps its name and moves to first place.
            Assert.Equal(conservada, despues[0]);
            Assert.Equal(2, despues.Distinct().Count());
            // The kept image has the same bytes before and after the edit, while the new image's
            // bytes differ from it.
            Assert.Equal(datosConservada, sitio.Cliente.GetByteArrayAsync(conservada).Result);
            Assert.NotEqual(datosConservada, sitio.Cliente.GetByteArrayAsync(despues[1]).Result);
            sitio.PostBack("BtnCancelar");
            // Cancel closes the edit form and returns to the view with the add button.
            Assert.DoesNotContain("BtnConfirmar", sitio.Html);
            Assert.Contains("BtnAgregar", sitio.Html);
        }

        [Fact]
        public void Eliminar_BajaLogicaSoloDelDueño()
        {
            var dueño = Publicar(NuevoSub(), "Rocky");
            dueño.PostBack("BtnAdopcion");
            // The delete link as the listing writes it, including its Token parameter.
            string eliminar = Regex.Match(dueño.Html, "href='(MisPublicaciones.aspx\\?IdMascota=\\d+&Accion=Eliminar[^']*)'").Groups[1].Value;

            // The same link without the page's token, as another site could write it, removes nothing.
            dueño.Get(eliminar.Split("&Token=")[0]);
            // Without the token nothing is removed, so no success message appears.
            Assert.Equal("", dueño.Valor("hfSuccess2"));

            var otro = new Sitio();
            otro.IniciarSesion(NuevoSub());
            // Another signed-in user following the owner's full link also removes nothing.
            otro.Get(eliminar);
            Assert.Equal("", otro.Valor("hfSuccess2"));
            Assert.Contains("value=\"Adopción (1)\"", dueño.Get("MisPublicaciones.aspx"));

            dueño.Get(eliminar);
            // Only the owner with the full link removes the post, and the section count drops to
            // 0.
            Assert.Equal("La Publicación de la Mascota Rocky, de la sección Adopción, ha sido dada de baja.", dueño.Valor("hfSuccess2"));
            Assert.Contains("value=\"Adopción (0)\"", dueño.Html);
        }
    }
}
