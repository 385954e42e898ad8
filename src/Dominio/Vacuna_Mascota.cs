/*
 * Vaccine tied to one species; the nested Especie_Mascota starts empty so readers can set its ID
 * directly.
 */
namespace Dominio
{
    /// <summary>Vacuna, propia de una especie.</summary>
    public class Vacuna_Mascota
    {
        public long ID { get; set; }
        public string Descripcion { get; set; } = "";
        public Especie_Mascota Especie_Mascota { get; set; } = new Especie_Mascota();
        public bool Estado { get; set; } = true;
    }
}
