/*
 * Read-only catalog queries, one small class per table, each returning only rows with Estado = 1
 * through AccesoDatos.Listar. Each lambda builds one domain object per row from ID and
 * Descripcion; ages add Orden, and vaccines carry their species through a join with Pet_Types.
 * Ordering differs per table: by ID for sections and sizes, by Orden for ages, and by description
 * for the rest.
 */
using System.Collections.Generic;
using Dominio;

namespace Negocio
{
    public class Seccion_MascotaDB
    {
        public List<Seccion_Mascota> ListarActivas() => AccesoDatos.Listar(
            "SELECT ID, Descripcion FROM Pet_Sections WHERE Estado = 1 ORDER BY ID",
            d => new Seccion_Mascota { ID = d.Numero("ID"), Descripcion = d.Texto("Descripcion") });
    }

    public class Especie_MascotaDB
    {
        public List<Especie_Mascota> ListarActivos() => AccesoDatos.Listar(
            "SELECT ID, Descripcion FROM Pet_Types WHERE Estado = 1 ORDER BY Descripcion",
            d => new Especie_Mascota { ID = d.Numero("ID"), Descripcion = d.Texto("Descripcion") });
    }

    public class Sexo_MascotaDB
    {
        public List<Sexo_Mascota> ListarActivos() => AccesoDatos.Listar(
            "SELECT ID, Descripcion FROM Pet_Sexes WHERE Estado = 1 ORDER BY Descripcion",
            d => new Sexo_Mascota { ID = d.Numero("ID"), Descripcion = d.Texto("Descripcion") });
    }

    public class Edad_MascotaDB
    {
        /// <summary>
        /// Orden is read through Numero and cast to int, so a NULL Orden becomes 0.
        /// </summary>
        public List<Edad_Mascota> ListarActivos() => AccesoDatos.Listar(
            "SELECT ID, Descripcion, Orden FROM Pet_Ages WHERE Estado = 1 ORDER BY Orden",
            d => new Edad_Mascota { ID = d.Numero("ID"), Descripcion = d.Texto("Descripcion"), Orden = (int)d.Numero("Orden") });
    }

    public class Tamaño_MascotaDB
    {
        public List<Tamaño_Mascota> ListarActivos() => AccesoDatos.Listar(
            "SELECT ID, Descripcion FROM Pet_Sizes WHERE Estado = 1 ORDER BY ID",
            d => new Tamaño_Mascota { ID = d.Numero("ID"), Descripcion = d.Texto("Descripcion") });
    }

    public class Comportamiento_MascotaDB
    {
        public List<Comportamiento_Mascota> ListarActivos() => AccesoDatos.Listar(
            "SELECT ID, Descripcion FROM Pet_Behaviors WHERE Estado = 1 ORDER BY Descripcion",
            d => new Comportamiento_Mascota { ID = d.Numero("ID"), Descripcion = d.Texto("Descripcion") });
    }

    public class Vacuna_MascotaDB
    {
        /// <summary>
        /// Only V.Estado is filtered, so a vaccine of an inactive species is still listed, while
        /// the INNER JOIN drops one whose species row is missing. Ordering by ID_Especie first
        /// groups each species' vaccines, alphabetized inside the group.
        /// </summary>
        public List<Vacuna_Mascota> ListarPetVaccines() => AccesoDatos.Listar(
            "SELECT V.ID, V.Descripcion, V.ID_Especie, T.Descripcion AS Especie FROM Pet_Vaccines V " +
            "INNER JOIN Pet_Types T ON T.ID = V.ID_Especie WHERE V.Estado = 1 ORDER BY V.ID_Especie, V.Descripcion",
            d => new Vacuna_Mascota
            {
                ID = d.Numero("ID"),
                Descripcion = d.Texto("Descripcion"),
                Especie_Mascota = new Especie_Mascota { ID = d.Numero("ID_Especie"), Descripcion = d.Texto("Especie") }
            });
    }
}
