/*
 * Locality that nests its Municipio, which nests its Provincia, each created empty by default.
 */
namespace Dominio
{
    public class Localidad
    {
        public long ID { get; set; }
        public string Descripcion { get; set; } = "";
        public Municipio Municipio { get; set; } = new Municipio();
        public bool Estado { get; set; } = true;
    }
}
