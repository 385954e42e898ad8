/*
 * Donation entity as Entidad_DonacionesDB stores it in Entities. Localidad, Contacto and Imagen
 * start as empty objects, so nested reads and writes never meet null.
 */
namespace Dominio
{
    /// <summary>Entidad que recibe donaciones, listada en Comunidad.</summary>
    public class Entidad_Donaciones
    {
        public long ID { get; set; }
        public string Nombre { get; set; } = "";
        public string Descripcion { get; set; } = "";
        public string Link { get; set; } = "";
        public Localidad Localidad { get; set; } = new Localidad();
        public Contacto Contacto { get; set; } = new Contacto();
        public Imagen Imagen { get; set; } = new Imagen();
        public bool Estado { get; set; } = true;
    }
}
