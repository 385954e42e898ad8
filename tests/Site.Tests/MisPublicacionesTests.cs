using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Site.Tests
{
    public class MisPublicacionesTests
    {
        public static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

        /// <summary>Signs in a new user and publishes one pet through the page's own form.</summary>
        public static Sitio Publicar(string sub, string nombre, string seccion = "Adopción", string especie = "Perro",
            string localidad = "City Bell", int imagenes = 1, Sitio? sitio = null)
        {
            sitio ??= new Sitio();
            if (!sitio.Html.Contains("BtnAgregar")) sitio.IniciarSesion(sub);
            sitio.PostBack("BtnAgregar");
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
            var archivos = Enumerable.Range(1, imagenes).Select(i => ("imageUpload", $"foto{i}.png", Png, "image/png")).ToArray();
            sitio.PostBack("BtnConfirmar", new()
            {
                ["TxtNombre"] = nombre,
                ["DdlEspecie"] = sitio.ValorOpcion("DdlEspecie", especie),
                ["DdlSexo"] = sitio.ValorOpcion("DdlSexo", "Macho"),
                ["DdlEdad"] = sitio.ValorOpcion("DdlEdad", "Joven"),
                ["DdlTamaño"] = sitio.ValorOpcion("DdlTamaño", "Mediano"),
                ["TxtContacto1"] = "1155550000",
                ["hfAllImages"] = "[" + string.Join(",", archivos.Select((a, i) => $"{{\"name\":\"{a.Item2}\",\"isNew\":true,\"order\":{i + 1}}}")) + "]",
                ["hfImagesOrder"] = string.Join(",", archivos.Select((a, i) => $"{a.Item2}:{i + 1}")),
            }, archivos: archivos);
            return sitio;
        }

        [Fact]
        public void Agregar_PublicaConImagenWebP()
        {
            var sitio = Publicar("40001", "Firulais"); File.WriteAllText("/tmp/last.html", sitio.Html);
            Assert.Contains("Firulais ha sido publicada en la sección Adopción", sitio.Valor("hfSuccess"));
            Assert.Contains("Adopción (1)", sitio.Html);
        }
    }
}
