/*
 * User keyed by a string ID rather than a number. UsuarioDB builds stored users through the full
 * constructor, while MascotaDB fills only ID, Email and Nombre on the empty one. Every text field
 * defaults to an empty string.
 */
namespace Dominio
{
    /// <summary>Usuario que inicia sesión con Google; su ID es el identificador de la cuenta.</summary>
    public class Usuario
    {
        public string ID { get; set; } = "";
        public string Email { get; set; } = "";
        public string Nombre { get; set; } = "";
        public string Apellido { get; set; } = "";
        public string Imagen { get; set; } = "";
        public bool Estado { get; set; } = true;

        public Usuario() { }

        public Usuario(string id, string email, string nombre, string apellido, string imagen, bool estado)
        {
            ID = id;
            Email = email;
            Nombre = nombre;
            Apellido = apellido;
            Imagen = imagen;
            Estado = estado;
        }
    }
}
