/*
 * Stores pet listings in Pets with their images, behaviors and vaccines in Pets_Images,
 * Pets_Behaviors and Pets_Vaccines, and reads them back through Pets_List. Every read goes through
 * the private Listar, which loads matching rows with Armar and then fills the three collections
 * with one extra query each for all found IDs. Agregar and Modificar write the main row with the
 * shared SetearCampos before GuardarRelaciones inserts the link rows; Modificar first deletes the
 * old link rows, so the object's lists replace what was stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dominio;

namespace Negocio
{
    public class MascotaDB
    {
        /// <summary>Publicaciones activas (no eliminadas y en estado "Activa") de una sección.</summary>
        public List<Mascota> ListarActivasPorSeccion(string seccion) =>
            Listar("WHERE Estado = 1 AND Estado_Publicacion = 'Activa' AND Seccion = @valor ORDER BY Fecha_Alta DESC, ID DESC", seccion);

        /// <summary>Publicaciones no eliminadas de un usuario, en cualquier estado.</summary>
        public List<Mascota> ListarActivasPorUsuario(Usuario usuario) =>
            Listar("WHERE Estado = 1 AND ID_Usuario = @valor ORDER BY Fecha_Alta DESC, ID DESC", usuario.ID);

        /// <summary>Completa la mascota recibida con los datos guardados y la devuelve.</summary>
        public Mascota BuscarPorId(Mascota mascota)
        {
            // The filter has no Estado condition, so a logically deleted listing is still found by
            // ID.
            Mascota guardada = Listar("WHERE ID = @valor", mascota.ID).FirstOrDefault();
            if (guardada != null)
            {
                // Copies every public property, nested objects and lists included, so the caller's
                // object ends up holding the same instances as the loaded one; with no match it is
                // returned untouched.
                foreach (var propiedad in typeof(Mascota).GetProperties())
                {
                    propiedad.SetValue(mascota, propiedad.GetValue(guardada));
                }
            }
            return mascota;
        }

        /// <summary>Inserta una publicación nueva con sus imágenes, comportamientos y vacunas, y la devuelve con su ID.</summary>
        public Mascota Agregar(Mascota mascota)
        {
            var datos = new AccesoDatos();
            try
            {
                datos.SetearConsulta(
                    "INSERT INTO Pets (ID_Usuario, ID_Seccion, Nombre, ID_Especie, ID_Sexo, ID_Edad, ID_Tamaño, Raza, Color, Peso, Castracion, " +
                    "Descripcion, Link, ID_Localidad, Contacto_1, Contacto_2, Contacto_3, Contacto_4, Estado_Publicacion, Estado) VALUES " +
                    "(@idUsuario, @idSeccion, @nombre, @idEspecie, @idSexo, @idEdad, @idTamaño, @raza, @color, @peso, @castracion, " +
                    "@descripcion, @link, @idLocalidad, @contacto1, @contacto2, @contacto3, @contacto4, @estadoPublicacion, @estado); SELECT SCOPE_IDENTITY()");
                // @idUsuario is set only here; the UPDATE in Modificar leaves the owner as stored.
                datos.SetearParametro("@idUsuario", mascota.Usuario.ID);
                SetearCampos(datos, mascota);
                // The new ID must be assigned before GuardarRelaciones, which writes it as
                // ID_Mascota in every link row.
                mascota.ID = Convert.ToInt64(datos.EjecutarEscalar());
            }
            finally
            {
                datos.CerrarConexion();
            }
            // Runs after the finally has closed the insert connection; each link row opens its own
            // connection through AccesoDatos.Ejecutar.
            GuardarRelaciones(mascota);
            return mascota;
        }

        /// <summary>Guarda los cambios de la publicación y reemplaza sus imágenes, comportamientos y vacunas.</summary>
        public bool Modificar(Mascota mascota)
        {
            var datos = new AccesoDatos();
            try
            {
                datos.SetearConsulta(
                    "UPDATE Pets SET ID_Seccion = @idSeccion, Nombre = @nombre, ID_Especie = @idEspecie, ID_Sexo = @idSexo, ID_Edad = @idEdad, " +
                    "ID_Tamaño = @idTamaño, Raza = @raza, Color = @color, Peso = @peso, Castracion = @castracion, Descripcion = @descripcion, " +
                    "Link = @link, ID_Localidad = @idLocalidad, Contacto_1 = @contacto1, Contacto_2 = @contacto2, Contacto_3 = @contacto3, " +
                    "Contacto_4 = @contacto4, Estado_Publicacion = @estadoPublicacion, Estado = @estado WHERE ID = @id");
                SetearCampos(datos, mascota);
                datos.SetearParametro("@id", mascota.ID);
                // Zero rows means no listing has that ID; returning inside try still runs the
                // finally, and the link tables are left as they were.
                if (datos.EjecutarAccion() != 1)
                {
                    return false;
                }
            }
            finally
            {
                datos.CerrarConexion();
            }
            // The deletes must come before GuardarRelaciones: afterward they would remove the
            // fresh rows, and without them every save would duplicate the images, behaviors and
            // vaccines.
            AccesoDatos.Ejecutar("DELETE FROM Pets_Images WHERE ID_Mascota = @id", "@id", mascota.ID);
            AccesoDatos.Ejecutar("DELETE FROM Pets_Behaviors WHERE ID_Mascota = @id", "@id", mascota.ID);
            AccesoDatos.Ejecutar("DELETE FROM Pets_Vaccines WHERE ID_Mascota = @id", "@id", mascota.ID);
            GuardarRelaciones(mascota);
            return true;
        }

        /// <summary>Baja lógica: la publicación deja de listarse.</summary>
        public bool BajaLogica(Mascota mascota) =>
            AccesoDatos.Ejecutar("UPDATE Pets SET Estado = 0 WHERE ID = @id", "@id", mascota.ID) == 1;

        /// <summary>
        /// Parameters shared by the INSERT and the UPDATE, so both statements must use exactly
        /// these names.
        /// </summary>
        private static void SetearCampos(AccesoDatos datos, Mascota mascota)
        {
            datos.SetearParametro("@idSeccion", mascota.Seccion.ID);
            datos.SetearParametro("@nombre", mascota.Nombre);
            datos.SetearParametro("@idEspecie", mascota.Especie.ID);
            datos.SetearParametro("@idSexo", mascota.Sexo.ID);
            // An age or size with ID 0 or less is passed as null and saved as SQL NULL; an ID of 3
            // is sent as 3.
            datos.SetearParametro("@idEdad", mascota.Edad.ID > 0 ? (object)mascota.Edad.ID : null);
            datos.SetearParametro("@idTamaño", mascota.Tamaño.ID > 0 ? (object)mascota.Tamaño.ID : null);
            datos.SetearParametro("@raza", mascota.Raza);
            datos.SetearParametro("@color", mascota.Color);
            datos.SetearParametro("@peso", mascota.Peso);
            datos.SetearParametro("@castracion", mascota.Castracion);
            datos.SetearParametro("@descripcion", mascota.Descripcion);
            datos.SetearParametro("@link", mascota.Link);
            datos.SetearParametro("@idLocalidad", mascota.Localidad.ID);
            datos.SetearContacto(mascota.Contacto);
            datos.SetearParametro("@estadoPublicacion", mascota.Estado_Publicacion);
            datos.SetearParametro("@estado", mascota.Estado);
        }

        private static void GuardarRelaciones(Mascota mascota)
        {
            foreach (var imagen in mascota.Imagenes)
            {
                // Only the file name is stored and Listar rebuilds the path:
                // "Multimedia/PetsData/12/foto.jpg" is saved as "foto.jpg" and read back under the
                // folder of the listing's ID.
                AccesoDatos.Ejecutar(
                    "INSERT INTO Pets_Images (ID_Mascota, Link, Orden, Alternate_Text, Estado) VALUES (@id, @link, @orden, @alternativo, 1)",
                    "@id", mascota.ID, "@link", System.IO.Path.GetFileName(imagen.Link), "@orden", imagen.Order, "@alternativo", imagen.Alternate_Text ?? "");
            }
            // Behaviors and vaccines are linked by ID only; their descriptions are not written
            // here.
            foreach (var comportamiento in mascota.Comportamientos)
            {
                AccesoDatos.Ejecutar("INSERT INTO Pets_Behaviors (ID_Mascota, ID_Comportamiento) VALUES (@id, @idComportamiento)",
                    "@id", mascota.ID, "@idComportamiento", comportamiento.ID);
            }
            foreach (var vacuna in mascota.Vacunas)
            {
                AccesoDatos.Ejecutar("INSERT INTO Pets_Vaccines (ID_Mascota, ID_Vacuna) VALUES (@id, @idVacuna)",
                    "@id", mascota.ID, "@idVacuna", vacuna.ID);
            }
        }

        /// <summary>Lee las publicaciones de Pets_List que cumplen el filtro, con sus imágenes, comportamientos y vacunas.</summary>
        private static List<Mascota> Listar(string filtro, object valor)
        {
            // The filter text is appended to the SQL and its one value always travels as the
            // @valor parameter.
            List<Mascota> lista = AccesoDatos.Listar("SELECT * FROM Pets_List " + filtro, Armar, "@valor", valor);
            // Returning early avoids the empty IN () lists the queries below would otherwise
            // build.
            if (lista.Count == 0)
            {
                return lista;
            }
            // Indexing by ID lets each child row go straight to its listing; ToDictionary throws
            // if Pets_List returns the same ID twice.
            var porId = lista.ToDictionary(m => m.ID);
            // The IDs are longs from the first query, so IDs 7 and 12 give the text "7,12" for IN
            // (7,12).
            string ids = string.Join(",", porId.Keys);
            // Listar serves only as a row loop here: the lambda adds to the owning listing and its
            // return value is discarded. Ordering by Orden keeps each listing's images in order,
            // since rows are appended as they arrive.
            AccesoDatos.Listar($"SELECT * FROM Pets_Images WHERE Estado = 1 AND ID_Mascota IN ({ids}) ORDER BY Orden", d =>
            {
                long id = d.Numero("ID_Mascota");
                porId[id].Imagenes.Add(new Imagen
                {
                    ID = d.Numero("ID"),
                    ID_Padre = id,
                    Link = $"Multimedia/PetsData/{id}/{d.Texto("Link")}",
                    Order = (int)d.Numero("Orden"),
                    Alternate_Text = d.Texto("Alternate_Text")
                });
                return id;
            });
            // Behaviors are read from Pets_Behaviors_List through ID_Mascota, ID_Comportamiento
            // and Comportamiento, with no Estado filter.
            AccesoDatos.Listar($"SELECT * FROM Pets_Behaviors_List WHERE ID_Mascota IN ({ids})", d =>
            {
                porId[d.Numero("ID_Mascota")].Comportamientos.Add(new Comportamiento_Mascota { ID = d.Numero("ID_Comportamiento"), Descripcion = d.Texto("Comportamiento") });
                return 0;
            });
            // The join supplies each vaccine's description and species ID only; the species
            // description stays empty.
            AccesoDatos.Listar($"SELECT PV.ID_Mascota, V.ID, V.Descripcion, V.ID_Especie FROM Pets_Vaccines PV INNER JOIN Pet_Vaccines V ON V.ID = PV.ID_Vacuna WHERE PV.ID_Mascota IN ({ids})", d =>
            {
                var mascota = porId[d.Numero("ID_Mascota")];
                var vacuna = new Vacuna_Mascota { ID = d.Numero("ID"), Descripcion = d.Texto("Descripcion") };
                vacuna.Especie_Mascota.ID = d.Numero("ID_Especie");
                mascota.Vacunas.Add(vacuna);
                return 0;
            });
            return lista;
        }

        private static Mascota Armar(AccesoDatos d)
        {
            // Every field is read by column name from Pets_List; Estado and Fecha_Alta are cast
            // directly, so a NULL in either throws InvalidCastException.
            var mascota = new Mascota
            {
                ID = d.Numero("ID"),
                Nombre = d.Texto("Nombre"),
                Descripcion = d.Texto("Descripcion"),
                Raza = d.Texto("Raza"),
                Color = d.Texto("Color"),
                Peso = d.Texto("Peso"),
                Castracion = d.Texto("Castracion"),
                Link = d.Texto("Link"),
                Estado_Publicacion = d.Texto("Estado_Publicacion"),
                Estado = (bool)d.Lector["Estado"],
                Fecha_Alta = (DateTime)d.Lector["Fecha_Alta"],
                Edad = new Edad_Mascota { ID = d.Numero("ID_Edad"), Descripcion = d.Texto("Edad"), Orden = (int)d.Numero("Orden_Edad") },
                Tamaño = new Tamaño_Mascota { ID = d.Numero("ID_Tamaño"), Descripcion = d.Texto("Tamaño") },
                Sexo = new Sexo_Mascota { ID = d.Numero("ID_Sexo"), Descripcion = d.Texto("Sexo") },
                Especie = new Especie_Mascota { ID = d.Numero("ID_Especie"), Descripcion = d.Texto("Especie") },
                Seccion = new Seccion_Mascota { ID = d.Numero("ID_Seccion"), Descripcion = d.Texto("Seccion") },
                Localidad = UbicacionDB.ArmarLocalidad(d, "ID_Localidad", "Localidad")
            };
            mascota.Contacto = d.LeerContacto();
            // Usuario is filled in place on its default instance with only ID, email and name,
            // leaving Apellido and Imagen empty.
            mascota.Usuario.ID = d.Texto("ID_Usuario");
            mascota.Usuario.Email = d.Texto("Email_Usuario");
            mascota.Usuario.Nombre = d.Texto("Nombre_Usuario");
            return mascota;
        }
    }
}
