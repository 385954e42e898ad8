/*
 * Reads and writes donation entities in the Entities table. Every read uses one SELECT joined to
 * Localities_List and the shared Armar, which rebuilds locality, municipality and province from
 * the joined columns, plus the contacts and the single image link kept in the row. Writes share
 * SetearCampos; Agregar inserts an empty image and returns the new ID, which AgregarImagen then
 * needs to store the image link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dominio;

namespace Negocio
{
    public class Entidad_DonacionesDB
    {
        /// <summary>
        /// The INNER JOIN leaves out an entity whose ID_Localidad has no row in Localities_List;
        /// E.* supplies the Imagen and Contacto columns Armar reads.
        /// </summary>
        private const string Consulta =
            "SELECT E.*, L.Descripcion AS Localidad, L.ID_Municipio, L.Municipio, L.ID_Provincia, L.Provincia " +
            "FROM Entities E INNER JOIN Localities_List L ON L.ID = E.ID_Localidad";

        /// <summary>Entidades activas, para Comunidad.</summary>
        public List<Entidad_Donaciones> ListarActivasFront() =>
            AccesoDatos.Listar(Consulta + " WHERE E.Estado = 1 ORDER BY E.Nombre", Armar);

        /// <summary>Todas las entidades, activas o no, para el editor del administrador.</summary>
        public List<Entidad_Donaciones> ListarActivasBack() =>
            AccesoDatos.Listar(Consulta + " ORDER BY E.Nombre", Armar);

        /// <summary>
        /// With no matching row, FirstOrDefault gives null and the received entity comes back
        /// unchanged; otherwise a freshly built object is returned instead.
        /// </summary>
        public Entidad_Donaciones BuscarPorId(Entidad_Donaciones entidad) =>
            AccesoDatos.Listar(Consulta + " WHERE E.ID = @id", Armar, "@id", entidad.ID).FirstOrDefault() ?? entidad;

        /// <summary>Inserta la entidad con la imagen vacía y la devuelve con su ID.</summary>
        public Entidad_Donaciones Agregar(Entidad_Donaciones entidad)
        {
            var datos = new AccesoDatos();
            try
            {
                datos.SetearConsulta(
                    "INSERT INTO Entities (Nombre, Descripcion, Link, ID_Localidad, Contacto_1, Contacto_2, Contacto_3, Contacto_4, Imagen, Estado) " +
                    "VALUES (@nombre, @descripcion, @link, @idLocalidad, @contacto1, @contacto2, @contacto3, @contacto4, '', @estado); SELECT SCOPE_IDENTITY()");
                SetearCampos(datos, entidad);
                // The INSERT and SELECT SCOPE_IDENTITY() run as one batch, so the scalar is the
                // identity just generated; it arrives as a decimal, hence Convert.ToInt64.
                entidad.ID = Convert.ToInt64(datos.EjecutarEscalar());
                return entidad;
            }
            finally
            {
                datos.CerrarConexion();
            }
        }

        /// <summary>
        /// True only when exactly one row changes; an entity whose ID is still 0 updates nothing
        /// and gives false.
        /// </summary>
        public bool AgregarImagen(Entidad_Donaciones entidad) =>
            AccesoDatos.Ejecutar("UPDATE Entities SET Imagen = @imagen WHERE ID = @id", "@imagen", entidad.Imagen.Link, "@id", entidad.ID) == 1;

        public bool Modificar(Entidad_Donaciones entidad)
        {
            var datos = new AccesoDatos();
            try
            {
                datos.SetearConsulta(
                    "UPDATE Entities SET Nombre = @nombre, Descripcion = @descripcion, Link = @link, ID_Localidad = @idLocalidad, " +
                    "Contacto_1 = @contacto1, Contacto_2 = @contacto2, Contacto_3 = @contacto3, Contacto_4 = @contacto4, " +
                    "Imagen = @imagen, Estado = @estado WHERE ID = @id");
                SetearCampos(datos, entidad);
                // SetearCampos leaves out @imagen and @id because Agregar writes the image as ''
                // and has no ID yet, so Modificar adds both here.
                datos.SetearParametro("@imagen", entidad.Imagen.Link);
                datos.SetearParametro("@id", entidad.ID);
                return datos.EjecutarAccion() == 1;
            }
            finally
            {
                datos.CerrarConexion();
            }
        }

        private static void SetearCampos(AccesoDatos datos, Entidad_Donaciones entidad)
        {
            datos.SetearParametro("@nombre", entidad.Nombre);
            datos.SetearParametro("@descripcion", entidad.Descripcion);
            datos.SetearParametro("@link", entidad.Link);
            datos.SetearParametro("@idLocalidad", entidad.Localidad.ID);
            datos.SetearContacto(entidad.Contacto);
            datos.SetearParametro("@estado", entidad.Estado);
        }

        private static Entidad_Donaciones Armar(AccesoDatos d)
        {
            // Estado is cast directly, so a NULL there throws InvalidCastException instead of
            // defaulting like Texto and Numero.
            var entidad = new Entidad_Donaciones
            {
                ID = d.Numero("ID"),
                Nombre = d.Texto("Nombre"),
                Descripcion = d.Texto("Descripcion"),
                Link = d.Texto("Link"),
                Localidad = UbicacionDB.ArmarLocalidad(d, "ID_Localidad", "Localidad"),
                Estado = (bool)d.Lector["Estado"]
            };
            entidad.Contacto = d.LeerContacto();
            // The image comes from the row's own Imagen column: its parent is this entity and its
            // Order is fixed at 1, one image per entity.
            entidad.Imagen.ID_Padre = entidad.ID;
            entidad.Imagen.Link = d.Texto("Imagen");
            entidad.Imagen.Order = 1;
            return entidad;
        }
    }
}
