/*
 * Covers the administrator reports page: who may open it, how many export buttons it shows, and
 * the workbook a download returns. The download test first publishes a pet with a unique name
 * through MisPublicacionesTests, so the export must contain that name. It then opens the xlsx as a
 * zip archive and reads its XML parts.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using Xunit;

namespace Site.Tests
{
    public class ReportesTests
    {
        /// <summary>
        /// Reads one archive part as text; the ! assumes the part exists, so a missing part throws.
        /// </summary>
        private static string Parte(ZipArchive xlsx, string nombre) => new StreamReader(xlsx.GetEntry(nombre)!.Open()).ReadToEnd();

        [Fact]
        public void Administrador_DescargaLaTablaComoXlsx()
        {
            string nombre = "Rep" + MisPublicacionesTests.NuevoSub();
            MisPublicacionesTests.Publicar(MisPublicacionesTests.NuevoSub(), nombre);
            var admin = new Sitio();
            admin.IniciarSesion(Sitio.Admin, "Admin");
            admin.Get("Reportes.aspx");
            // Counts submit buttons whose name starts with ctl00$MainContent$Btn. Split returns
            // one more piece than there are matches, hence the minus one.
            Assert.Equal(14, admin.Html.Split("type=\"submit\" name=\"ctl00$MainContent$Btn").Length - 1);

            var respuesta = admin.Enviar("BtnPets_List");
            Assert.Matches(@"^Reporte_Mascotas_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.xlsx$", respuesta.Content.Headers.ContentDisposition!.FileNameStar);
            byte[] datos = respuesta.Content.ReadAsByteArrayAsync().Result;
            // The bytes from 22 to 18 before the end are the zip end-of-central-directory
            // signature for an archive with no comment, which shows the file is complete.
            Assert.Equal(new byte[] { 0x50, 0x4B, 5, 6 }, datos[^22..^18]);
            using var xlsx = new ZipArchive(new MemoryStream(datos));
            string textos = Parte(xlsx, "xl/sharedStrings.xml");
            foreach (var columna in new[] { "Nombre", "Seccion", "Especie", "Localidad", "Estado_Publicacion" })
                Assert.Contains($"<x:t>{columna}</x:t>", textos);
            Assert.Contains($"<x:t>{nombre}</x:t>", textos);
            Assert.Contains("Mascotas", Parte(xlsx, "xl/workbook.xml"));
        }

        [Fact]
        public void LosDemas_VuelvenAInicioConElMensajeDelLayout()
        {
            var anonimo = new Sitio();
            anonimo.Get("Reportes.aspx");
            Assert.EndsWith("/Inicio.aspx", anonimo.Direccion);
            // Anyone but the administrator is sent back to Inicio with the layout's error message.
            Assert.Equal("Error al ejecutar Reportes.", anonimo.Valor("hfErrorMaster"));

            var usuario = new Sitio();
            usuario.IniciarSesion(MisPublicacionesTests.NuevoSub());
            usuario.Get("Reportes.aspx");
            Assert.EndsWith("/Inicio.aspx", usuario.Direccion);
            Assert.Equal("Error al ejecutar Reportes.", usuario.Valor("hfErrorMaster"));
        }

        [Fact]
        public void ElAvisoDeUnRechazoAnteriorNoSeMuestraAlAdministrador()
        {
            // Redirects are not followed, so the refusal's 302 is seen and Inicio is never loaded.
            // The message must then not appear on the administrator's later visit.
            var sitio = new Sitio(seguirRedirecciones: false);
            Assert.Equal(HttpStatusCode.Found, sitio.Cliente.GetAsync("Reportes.aspx").Result.StatusCode);
            sitio.IniciarSesion(Sitio.Admin, "Admin");
            sitio.Get("Reportes.aspx");
            Assert.Contains("BtnPets_List", sitio.Html);
            Assert.Equal("", sitio.Valor("hfErrorMaster"));
        }
    }
}
