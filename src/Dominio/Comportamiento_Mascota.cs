/*
 * Behavior catalog entry: an ID, a description and an active flag that starts true.
 */
namespace Dominio
{
    /// <summary>Comportamiento de la mascota.</summary>
    public class Comportamiento_Mascota
    {
        public long ID { get; set; }
        public string Descripcion { get; set; } = "";
        public bool Estado { get; set; } = true;
    }
}
