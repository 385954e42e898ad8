/*
 * Size catalog entry; MascotaDB saves an ID of 0 as NULL.
 */
namespace Dominio
{
    /// <summary>Tamaño de la mascota.</summary>
    public class Tamaño_Mascota
    {
        public long ID { get; set; }
        public string Descripcion { get; set; } = "";
        public bool Estado { get; set; } = true;
    }
}
