using System.Linq;
using Dominio;

namespace Negocio
{
    public class UsuarioDB
    {
        public bool VerificarExistencia(Usuario usuario) =>
            AccesoDatos.Listar("SELECT ID FROM Users WHERE ID = @id", d => d.Texto("ID"), "@id", usuario.ID).Count > 0;

        /// <summary>El usuario guardado con el ID del recibido; el recibido conserva los datos nuevos de Google.</summary>
        public Usuario BuscarPorId(Usuario usuario) => AccesoDatos.Listar("SELECT * FROM Users WHERE ID = @id",
            d => new Usuario(d.Texto("ID"), d.Texto("Email"), d.Texto("Nombre"), d.Texto("Apellido"), d.Texto("Imagen"), (bool)d.Lector["Estado"]),
            "@id", usuario.ID).FirstOrDefault();

        public bool Agregar(Usuario usuario) => AccesoDatos.Ejecutar(
            "INSERT INTO Users (ID, Email, Nombre, Apellido, Imagen, Estado) VALUES (@id, @email, @nombre, @apellido, @imagen, @estado)",
            "@id", usuario.ID, "@email", usuario.Email, "@nombre", usuario.Nombre ?? "", "@apellido", usuario.Apellido ?? "",
            "@imagen", usuario.Imagen ?? "", "@estado", usuario.Estado) == 1;

        /// <summary>Actualiza los datos que trae la cuenta de Google; el estado no cambia.</summary>
        public bool ActualizarDatos(Usuario usuario) => AccesoDatos.Ejecutar(
            "UPDATE Users SET Email = @email, Nombre = @nombre, Apellido = @apellido, Imagen = @imagen WHERE ID = @id",
            "@id", usuario.ID, "@email", usuario.Email, "@nombre", usuario.Nombre ?? "", "@apellido", usuario.Apellido ?? "",
            "@imagen", usuario.Imagen ?? "") == 1;
    }
}
