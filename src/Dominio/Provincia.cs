/*
 * Province catalog entry read by UbicacionDB; Estado marks it active.
 */
namespace Dominio
{
    /// <summary>Provincia.</summary>
    public class Provincia
    {
        public long ID { get; set; }
        public string Descripcion { get; set; } = "";
        public bool Estado { get; set; } = true;
    }
}
