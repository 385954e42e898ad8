/*
 * Wraps one SqlConnection and one SqlCommand built from the CS1 connection string, so each
 * instance runs a single parameterized statement. Callers set the text and parameters, run
 * EjecutarLectura, EjecutarAccion or EjecutarEscalar, then call CerrarConexion in a finally block;
 * the static Listar and Ejecutar do that whole sequence. Texto, Numero and LeerContacto read the
 * current reader row, turning NULL into empty text or zero.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;

namespace Negocio
{
    /// <summary>
    /// Acceso a la base por la cadena de conexión CS1: una consulta parametrizada por instancia.
    /// </summary>
    public class AccesoDatos
    {
        private readonly SqlConnection conexion;
        private readonly SqlCommand comando;
        /// <summary>
        /// Set only by EjecutarLectura; otherwise it stays null and CerrarConexion skips it.
        /// </summary>
        public SqlDataReader Lector { get; private set; }

        public AccesoDatos()
        {
            conexion = new SqlConnection(ConfigurationManager.ConnectionStrings["CS1"].ConnectionString);
            comando = new SqlCommand { Connection = conexion };
        }

        public void SetearConsulta(string consulta) => comando.CommandText = consulta;

        /// <summary>
        /// A null value becomes DBNull.Value so the column receives SQL NULL; MascotaDB relies on
        /// this for an unset age or size.
        /// </summary>
        public void SetearParametro(string nombre, object valor) => comando.Parameters.AddWithValue(nombre, valor ?? DBNull.Value);

        /// <summary>Parámetros dados como pares nombre, valor.</summary>
        private void SetearParametros(object[] nombresYValores)
        {
            // Even slots hold names and odd slots their values: ("@id", 5) adds @id = 5. An empty
            // array adds nothing, and an odd count throws on the missing value.
            for (int i = 0; i < nombresYValores.Length; i += 2)
            {
                SetearParametro((string)nombresYValores[i], nombresYValores[i + 1]);
            }
        }

        /// <summary>Los cuatro contactos, como @contacto1 a @contacto4.</summary>
        public void SetearContacto(Dominio.Contacto contacto)
        {
            SetearParametro("@contacto1", contacto.Contacto_1);
            SetearParametro("@contacto2", contacto.Contacto_2);
            SetearParametro("@contacto3", contacto.Contacto_3);
            SetearParametro("@contacto4", contacto.Contacto_4);
        }

        public void EjecutarLectura()
        {
            // The connection and reader stay open after this returns; the caller reads rows, then
            // must call CerrarConexion.
            conexion.Open();
            Lector = comando.ExecuteReader();
        }

        public int EjecutarAccion()
        {
            conexion.Open();
            return comando.ExecuteNonQuery();
        }

        public object EjecutarEscalar()
        {
            conexion.Open();
            // Returns the first column of the first row; the Agregar methods use it to read the
            // SELECT SCOPE_IDENTITY() that ends their INSERT batch.
            return comando.ExecuteScalar();
        }

        public void CerrarConexion()
        {
            Lector?.Close();
            conexion.Close();
        }

        /// <summary>Texto de una columna; NULL se lee como "".</summary>
        public string Texto(string columna) => Lector[columna] is DBNull ? "" : Convert.ToString(Lector[columna]);

        /// <summary>Los cuatro contactos de las columnas Contacto_1 a Contacto_4.</summary>
        public Dominio.Contacto LeerContacto() => new Dominio.Contacto
        {
            Contacto_1 = Texto("Contacto_1"),
            Contacto_2 = Texto("Contacto_2"),
            Contacto_3 = Texto("Contacto_3"),
            Contacto_4 = Texto("Contacto_4")
        };

        /// <summary>
        /// NULL becomes 0, the same value an unset ID has in the Dominio objects.
        /// </summary>
        public long Numero(string columna) => Lector[columna] is DBNull ? 0 : Convert.ToInt64(Lector[columna]);

        /// <summary>Ejecuta una consulta y arma un objeto por fila.</summary>
        public static List<T> Listar<T>(string consulta, Func<AccesoDatos, T> armar, params object[] nombresYValores)
        {
            var lista = new List<T>();
            var datos = new AccesoDatos();
            try
            {
                datos.SetearConsulta(consulta);
                datos.SetearParametros(nombresYValores);
                datos.EjecutarLectura();
                while (datos.Lector.Read())
                {
                    // armar runs while the reader sits on the current row, so it must read its
                    // columns before returning.
                    lista.Add(armar(datos));
                }
                return lista;
            }
            finally
            {
                // Runs even if the query or armar throws, so the reader and connection are closed
                // on every path.
                datos.CerrarConexion();
            }
        }

        /// <summary>Ejecuta una sentencia y devuelve las filas afectadas.</summary>
        public static int Ejecutar(string consulta, params object[] nombresYValores)
        {
            var datos = new AccesoDatos();
            try
            {
                datos.SetearConsulta(consulta);
                datos.SetearParametros(nombresYValores);
                return datos.EjecutarAccion();
            }
            finally
            {
                datos.CerrarConexion();
            }
        }
    }
}
