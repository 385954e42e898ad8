namespace Dominio
{
    /// <summary>Sección donde se publica la mascota.</summary>
    public class Seccion_Mascota
    {
        public long ID { get; set; }
        public string Descripcion { get; set; } = "";
        public bool Estado { get; set; } = true;
    }
}
