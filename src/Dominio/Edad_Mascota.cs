namespace Dominio
{
    /// <summary>Edad de la mascota; Orden las ordena de menor a mayor.</summary>
    public class Edad_Mascota
    {
        public long ID { get; set; }
        public string Descripcion { get; set; } = "";
        public int Orden { get; set; }
        public bool Estado { get; set; } = true;
    }
}
