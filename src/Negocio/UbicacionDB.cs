/*
 * Lists active provinces, municipalities and localities, optionally narrowed to one parent, and
 * shares ArmarLocalidad with the other readers of Localities_List columns. The public methods pass
 * a private helper a SQL fragment and a nullable parent ID; without a filter the parameter is
 * still added, as DBNull, but the SQL never refers to it.
 */
using System.Collections.Generic;
using Dominio;

namespace Negocio
{
    public class UbicacionDB
    {
        public List<Provincia> ListarProvinciasActivas() => AccesoDatos.Listar(
            "SELECT ID, Descripcion FROM Provinces WHERE Estado = 1 ORDER BY Descripcion",
            d => new Provincia { ID = d.Numero("ID"), Descripcion = d.Texto("Descripcion") });

        public List<Municipio> ListarMunicipiosActivos() => ListarMunicipios("", null);

        public List<Municipio> ListarMunicipiosActivosPorProvincia(Provincia provincia) =>
            ListarMunicipios(" AND M.ID_Provincia = @idProvincia", provincia.ID);

        public List<Localidad> ListarLocalidadesActivas() => ListarLocalidades("", null);

        public List<Localidad> ListarLocalidadesActivasPorMunicipio(Municipio municipio) =>
            ListarLocalidades(" AND ID_Municipio = @idMunicipio", municipio.ID);

        /// <summary>
        /// filtro is appended right after "WHERE M.Estado = 1", so it must be empty or begin with "
        /// AND".
        /// </summary>
        private List<Municipio> ListarMunicipios(string filtro, long? idProvincia) => AccesoDatos.Listar(
            "SELECT M.ID, M.Descripcion, M.ID_Provincia, P.Descripcion AS Provincia FROM Municipalities M " +
            "INNER JOIN Provinces P ON P.ID = M.ID_Provincia WHERE M.Estado = 1" + filtro + " ORDER BY M.Descripcion",
            d => new Municipio
            {
                ID = d.Numero("ID"),
                Descripcion = d.Texto("Descripcion"),
                Provincia = new Provincia { ID = d.Numero("ID_Provincia"), Descripcion = d.Texto("Provincia") }
            },
            "@idProvincia", idProvincia);

        private List<Localidad> ListarLocalidades(string filtro, long? idMunicipio) => AccesoDatos.Listar(
            "SELECT * FROM Localities_List WHERE Estado = 1" + filtro + " ORDER BY Descripcion",
            d => ArmarLocalidad(d, "ID", "Descripcion"),
            "@idMunicipio", idMunicipio);

        /// <summary>Arma la localidad con su municipio y provincia desde una fila con las columnas de Localities_List.</summary>
        internal static Localidad ArmarLocalidad(AccesoDatos d, string columnaId, string columnaDescripcion)
        {
            // Callers pick the ID and description columns: Localities_List itself uses ID and
            // Descripcion, while rows joined from Entities or Pets_List use ID_Localidad and
            // Localidad; the municipality and province columns keep the same names in both.
            var localidad = new Localidad { ID = d.Numero(columnaId), Descripcion = d.Texto(columnaDescripcion) };
            localidad.Municipio.ID = d.Numero("ID_Municipio");
            localidad.Municipio.Descripcion = d.Texto("Municipio");
            localidad.Municipio.Provincia.ID = d.Numero("ID_Provincia");
            localidad.Municipio.Provincia.Descripcion = d.Texto("Provincia");
            return localidad;
        }
    }
}
