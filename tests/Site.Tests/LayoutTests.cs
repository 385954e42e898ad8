using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Site.Tests
{
    public class LayoutTests
    {
        [Fact]
        public void Inicio_MuestraLaNavegacionYElAñoActual()
        {
            var sitio = new Sitio();
            string html = sitio.Get("Inicio.aspx");
            foreach (var pagina in new[] { "Transitos.aspx", "Perdidas.aspx", "MisPublicaciones.aspx", "Comunidad.aspx", "Politica_de_Privacidad.aspx" })
                Assert.Contains($"href=\"{pagina}\"", html);
            // Texto finds the element whose id ends in _YearCopyright and strips its inner markup,
            // so only the year text is compared.
            Assert.Equal(DateTime.Now.Year.ToString(), sitio.Texto("YearCopyright"));
            // The border-bottom style right after the Inicio link's href marks it as the current
            // page; ctl00_ is the layout's ID prefix.
            Assert.Contains("id=\"ctl00_EnlaceIndexNavbar\" href=\"Inicio.aspx\" style=\"border-bottom", html);
        }

        [Theory]
        [InlineData("Politica_de_Privacidad.aspx", "Política de Privacidad")]
        [InlineData("Terminos_y_Condiciones.aspx", "Términos y Condiciones")]
        public void PaginasLegales_SeMuestranEnElLayout(string pagina, string titulo)
        {
            string html = new Sitio().Get(pagina);
            Assert.Contains($"<h1>{titulo}</h1>", html);
            Assert.Contains("ctl00_Footer", html);
        }
    }

    public class WebApiTests
    {
        /// <summary>
        /// Each call builds a new session, so the endpoint is reached with no cookies at all.
        /// </summary>
        private static HttpResponseMessage Post(string cuerpo) => new Sitio().Cliente.PostAsync("api/auth/ValidaLoginGoogle",
            new StringContent(cuerpo, Encoding.UTF8, "application/json")).Result;

        [Fact]
        public void ValidaLoginGoogle_ConToken_RespondeSuccess()
        {
            var respuesta = Post("{\"IdToken\":\"" + Sitio.Token("a@b.c", "1", "Ana") + "\"}");
            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            Assert.Equal("{\"success\":true}", respuesta.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ValidaLoginGoogle_TokenVacioOInvalido_Responde400()
        {
            // Both an empty IdToken and text with no token structure answer 400.
            Assert.Equal(HttpStatusCode.BadRequest, Post("{\"IdToken\":\"\"}").StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Post("{\"IdToken\":\"no-es-un-token\"}").StatusCode);
        }

        [Fact]
        public void ValidaLoginGoogle_PorGet_Responde401()
        {
            // A GET with no body answers 401, which is distinct from the 400 a bad token gets
            // through POST.
            Assert.Equal(HttpStatusCode.Unauthorized, new Sitio().Cliente.GetAsync("api/auth/ValidaLoginGoogle").Result.StatusCode);
        }
    }
}
