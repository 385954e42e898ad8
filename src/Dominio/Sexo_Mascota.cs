/*
 * Sex catalog entry; listed when active, ordered by description.
 */
namespace Dominio
{
    /// <summary>Sexo de la mascota.</summary>
    public class Sexo_Mascota
    {
        public long ID { get; set; }
        public string Descripcion { get; set; } = "";
        public bool Estado { get; set; } = true;
    }
}
