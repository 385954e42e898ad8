/*
 * Acts as one browser against the running site: an HttpClient with its own cookie jar holds the
 * session, and the last response is kept so later calls can read and resubmit it. Get and PostBack
 * both go through Guardar, which stores the raw markup for parsing and a decoded copy for
 * assertions. Enviar rebuilds the form from the raw markup, applies changes by control ID,
 * resolves IDs to full Web Forms names and posts the result as multipart. The list, value and text
 * readers parse only the last page, using regular expressions. The static helpers build sign-in
 * tokens and open the data file and mail log under Estado.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Site.Tests
{
    /// <summary>A browser session against the running site: GET, Web Forms postbacks and sign-in by token.</summary>
    public class Sitio
    {
        /// <summary>
        /// Base address of the site, taken from HC_URL when that variable is set.
        /// </summary>
        public static readonly string Url = Environment.GetEnvironmentVariable("HC_URL") ?? "http://127.0.0.1:8080";
        /// <summary>
        /// Directory under which Sql and CorreosEnviados find the run folder, taken from HC_STATE.
        /// </summary>
        public static readonly string Estado = Environment.GetEnvironmentVariable("HC_STATE") ?? "";
        /// <summary>
        /// The sub used to sign in as the administrator.
        /// </summary>
        public const string Admin = "100000000000000000001";

        public readonly HttpClient Cliente;
        /// <summary>The last page, entities decoded, for assertions; parsing reads the raw markup.</summary>
        public string Html { get; private set; } = "";
        /// <summary>
        /// Undecoded markup of the last response; all parsing and the next postback's fields come
        /// from it.
        /// </summary>
        private string crudo = "";
        /// <summary>
        /// Path and query of the last response's final request.
        /// </summary>
        public string Direccion { get; private set; } = "";

        public Sitio(bool seguirRedirecciones = true)
        {
            // Each session has its own cookie container, so sign-ins are never shared. Turning
            // redirects off lets a test see a 302 itself.
            var manejador = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = seguirRedirecciones };
            Cliente = new HttpClient(manejador) { BaseAddress = new Uri(Url) };
        }

        /// <summary>
        /// Blocks on the result, as every network call here does.
        /// </summary>
        public string Get(string ruta) => Guardar(Cliente.GetAsync(ruta).Result);

        private string Guardar(HttpResponseMessage respuesta)
        {
            crudo = respuesta.Content.ReadAsStringAsync().Result;
            Html = WebUtility.HtmlDecode(crudo);
            // Read from the response's request, which after automatic redirects is the last
            // request sent, so Direccion shows where the client ended up.
            Direccion = respuesta.RequestMessage!.RequestUri!.PathAndQuery;
            return Html;
        }

        /// <summary>Posts the current page's form back, with the given fields (by control ID) changed.</summary>
        public string PostBack(string? boton, Dictionary<string, string>? cambios = null, string? eventTarget = null,
            (string control, string archivo, byte[] datos, string tipo)[]? archivos = null) =>
            Guardar(Enviar(boton, cambios, eventTarget, archivos));

        /// <summary>The postback's raw response, for downloads.</summary>
        public HttpResponseMessage Enviar(string? boton, Dictionary<string, string>? cambios = null, string? eventTarget = null,
            (string control, string archivo, byte[] datos, string tipo)[]? archivos = null)
        {
            // Starts from every field the current page would submit.
            var campos = Campos();
            foreach (var (id, valor) in cambios ?? new())
            {
                var nombre = Nombre(id);
                // Drops the page's value first, then adds one entry per line of the new value, so
                // a multi-valued field can be sent as lines joined by \n.
                campos.RemoveAll(c => c.Key == nombre);
                foreach (var v in valor.Split('\n')) campos.Add(new(nombre, v));
            }
            // An image button posts click coordinates as name.x and name.y instead of a name=value
            // pair. The raw markup decides which kind the button is; any other button posts its
            // name with the value x.
            if (boton != null && Regex.IsMatch(crudo, $"type=\"image\"[^>]*name=\"[^\"]*\\${boton}\""))
            {
                campos.Add(new(Nombre(boton) + ".x", "1"));
                campos.Add(new(Nombre(boton) + ".y", "1"));
            }
            else if (boton != null) campos.Add(new(Nombre(boton), "x"));
            campos.RemoveAll(c => c.Key == "__EVENTTARGET");
            // Names the control that raised the postback, which an AutoPostBack list needs; it is
            // empty for button posts.
            campos.Add(new("__EVENTTARGET", eventTarget == null ? "" : Nombre(eventTarget)));
            // multipart/form-data as a browser writes it: every name in raw UTF-8.
            string limite = "----Limite" + Guid.NewGuid().ToString("N");
            var cuerpo = new MemoryStream();
            void Escribir(string texto) => cuerpo.Write(Encoding.UTF8.GetBytes(texto));
            // Field values are written as they are, with no escaping.
            foreach (var c in campos) Escribir($"--{limite}\r\nContent-Disposition: form-data; name=\"{c.Key}\"\r\n\r\n{c.Value}\r\n");
            foreach (var a in archivos ?? Array.Empty<(string, string, byte[], string)>())
            {
                Escribir($"--{limite}\r\nContent-Disposition: form-data; name=\"{Nombre(a.control)}\"; filename=\"{a.archivo}\"\r\nContent-Type: {a.tipo}\r\n\r\n");
                // File bytes go in unchanged between the part header and the closing CRLF.
                cuerpo.Write(a.datos);
                Escribir("\r\n");
            }
            Escribir($"--{limite}--\r\n");
            var formulario = new ByteArrayContent(cuerpo.ToArray());
            formulario.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("multipart/form-data; boundary=" + limite);
            // Posts to the form's action, resolved against the current page address. The action is
            // decoded because the raw markup may contain entities such as &amp;.
            string accion = Regex.Match(crudo, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value;
            var destino = new Uri(new Uri(Url + Direccion), WebUtility.HtmlDecode(accion));
            return Cliente.PostAsync(destino, formulario).Result;
        }

        /// <summary>Selects an option of an AutoPostBack list by its text and posts the change.</summary>
        public string Elegir(string lista, string texto) =>
            PostBack(null, new() { [lista] = ValorOpcion(lista, texto) }, eventTarget: lista);

        /// <summary>
        /// Finds an option by its decoded visible text and returns its decoded value. First throws
        /// when no option has that text, which fails the test at once.
        /// </summary>
        public string ValorOpcion(string lista, string texto) =>
            WebUtility.HtmlDecode(Regex.Matches(Lista(lista), "<option[^>]*value=\"([^\"]*)\"[^>]*>([^<]*)</option>").First(m => WebUtility.HtmlDecode(m.Groups[2].Value) == texto).Groups[1].Value);

        /// <summary>
        /// Decoded visible texts of all options, in page order.
        /// </summary>
        public List<string> Opciones(string lista) =>
            Regex.Matches(Lista(lista), "<option[^>]*>([^<]*)</option>").Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToList();

        /// <summary>Text of the selected option of a list.</summary>
        public string Elegida(string lista) =>
            WebUtility.HtmlDecode(Regex.Match(Lista(lista), "<option[^>]*selected[^>]*>([^<]*)</option>").Groups[1].Value);

        /// <summary>
        /// Inner markup of the select whose name ends in $lista. It is empty when the page has no
        /// such list, so Opciones and Elegida return nothing and ValorOpcion throws.
        /// </summary>
        private string Lista(string lista) =>
            Regex.Match(crudo, $"<select[^>]*name=\"[^\"]*\\${lista}\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;

        /// <summary>Value of a hidden field or text box, by control ID.</summary>
        public string Valor(string id) => WebUtility.HtmlDecode(Regex.Match(
            Regex.Match(crudo, $"<input[^>]*name=\"(?:[^\"]*\\$)?{id}\"(?:[^>\"]|\"[^\"]*\")*>").Value, "value=\"([^\"]*)\"").Groups[1].Value);

        /// <summary>Text of an element with a server ID, markup removed.</summary>
        public string Texto(string id) => WebUtility.HtmlDecode(
            Regex.Replace(Regex.Match(crudo, $"<(\\w+)[^>]*id=\"[^\"]*_{id}\"[^>]*>(.*?)</\\1>", RegexOptions.Singleline).Groups[2].Value, "<[^>]+>", "").Trim());

        /// <summary>
        /// Turns a control ID into its posted name by finding a name attribute that ends in $id,
        /// e.g. TxtNombre gives ctl00$MainContent$TxtNombre. The first match in the page wins, and
        /// the ID itself is returned when nothing matches.
        /// </summary>
        private string Nombre(string id)
        {
            var m = Regex.Match(crudo, $"name=\"([^\"]*\\${Regex.Escape(id)})\"");
            return m.Success ? m.Groups[1].Value : id;
        }

        /// <summary>
        /// Rebuilds the form as a browser would submit it, as an ordered list because names may
        /// repeat.
        /// </summary>
        private List<KeyValuePair<string, string>> Campos()
        {
            var campos = new List<KeyValuePair<string, string>>();
            // The pattern skips > inside quoted attribute values, so each match is a whole input
            // tag.
            foreach (Match input in Regex.Matches(crudo, "<input(?:[^>\"]|\"[^\"]*\")*>"))
            {
                string tag = input.Value;
                string Atributo(string a) => WebUtility.HtmlDecode(Regex.Match(tag, $"\\b{a}=\"([^\"]*)\"").Groups[1].Value);
                string tipo = Atributo("type").ToLowerInvariant();
                // Nameless inputs, buttons and file inputs are left out; Enviar adds the pressed
                // button and the files.
                if (Atributo("name") == "" || tipo is "submit" or "button" or "image" or "file") continue;
                // Unchecked boxes and radios send nothing, and a checked box with no value sends
                // on, as browsers do.
                if (tipo is "checkbox" or "radio" && !tag.Contains("checked")) continue;
                // The layout's script empties the message fields once it has shown them.
                if (Regex.IsMatch(Atributo("name"), @"\$hf(Success|Warning|Error)\w*$")) campos.Add(new(Atributo("name"), ""));
                else campos.Add(new(Atributo("name"), tipo is "checkbox" && Atributo("value") == "" ? "on" : Atributo("value")));
            }
            foreach (Match select in Regex.Matches(crudo, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                var opciones = Regex.Matches(select.Groups[2].Value, "<option([^>]*)value=\"([^\"]*)\"");
                // A list with no selected option sends its first option, as a browser does, and a
                // list with no options sends nothing.
                var elegida = opciones.FirstOrDefault(o => o.Value.Contains("selected")) ?? opciones.FirstOrDefault();
                if (elegida != null) campos.Add(new(select.Groups[1].Value, WebUtility.HtmlDecode(elegida.Groups[2].Value)));
            }
            // Leading newlines are removed from the text, because HTML parsing drops the one right
            // after the opening tag.
            foreach (Match area in Regex.Matches(crudo, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
                campos.Add(new(area.Groups[1].Value, WebUtility.HtmlDecode(area.Groups[2].Value.TrimStart('\n'))));
            return campos;
        }

        /// <summary>A token for the Google sign-in stand-in, as stubs/Google.Apis.Auth/make-token.py makes.</summary>
        public static string Token(string email, string sub, string nombre, string apellido = "Prueba")
        {
            // Base64url with no padding, the encoding used for token parts.
            string Parte(object o) => Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(o)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            // The header says alg none and the third part is fixed text, not a signature. The
            // payload carries sub, email, given and family name, and an empty picture.
            return Parte(new { alg = "none" }) + "." + Parte(new { sub, email, given_name = nombre, family_name = apellido, picture = "" }) + ".sin-firma";
        }

        /// <summary>Signs in through MisPublicaciones.aspx?GToken=, as the login markup does.</summary>
        public string IniciarSesion(string sub, string nombre = "Ana", string? email = null) =>
            Get("MisPublicaciones.aspx?GToken=" + Token(email ?? $"{sub}@prueba.test", sub, nombre));

        /// <summary>Runs a statement on the SQL Server stand-in's data file, for setup the site offers no page for.</summary>
        public static long Sql(string sentencia)
        {
            // Each call opens its own connection to the data file under Estado.
            using var conexion = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(Estado, "run", "HuellasConectadas.db"));
            conexion.Open();
            using var comando = conexion.CreateCommand();
            comando.CommandText = sentencia;
            // Returns the first column of the first row as a number, or 0 when there is no result.
            return Convert.ToInt64(comando.ExecuteScalar() ?? 0L);
        }

        /// <summary>
        /// The whole mail log, read fresh on every call.
        /// </summary>
        public static string CorreosEnviados() => File.ReadAllText(Path.Combine(Estado, "run", "smtp.log"));
    }
}
