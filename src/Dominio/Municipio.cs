/*
 * Municipality nested in a Provincia that starts empty, so its ID can be set directly.
 */
namespace Dominio
{
    public class Municipio
    {
        public long ID { get; set; }
        public string Descripcion { get; set; } = "";
        public Provincia Provincia { get; set; } = new Provincia();
        public bool Estado { get; set; } = true;
    }
}
