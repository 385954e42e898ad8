/*
 * Species catalog entry; MascotaDB and Vacuna_MascotaDB read it by ID and description.
 */
namespace Dominio
{
    /// <summary>Especie de la mascota.</summary>
    public class Especie_Mascota
    {
        public long ID { get; set; }
        public string Descripcion { get; set; } = "";
        public bool Estado { get; set; } = true;
    }
}
