namespace Dominio
{
    /// <summary>Hasta cuatro datos de contacto (teléfono, email, redes).</summary>
    public class Contacto
    {
        public string Contacto_1 { get; set; } = "";
        public string Contacto_2 { get; set; } = "";
        public string Contacto_3 { get; set; } = "";
        public string Contacto_4 { get; set; } = "";
    }
}
