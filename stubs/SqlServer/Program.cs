// Stand-in for SQL Server on this machine (SQL Server cannot run here). It listens on 127.0.0.1,
// speaks the part of the TDS protocol that System.Data.SqlClient uses, and runs every statement on
// SQLite. Usage: SqlServer <port> <database file> <schema script run when the file is new>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

static class Program
{
    static readonly object Candado = new object();
    static SqliteConnection Base;

    static void Main(string[] args)
    {
        int puerto = int.Parse(args[0]);
        bool nueva = !File.Exists(args[1]);
        Base = new SqliteConnection("Data Source=" + args[1]);
        Base.Open();
        if (nueva)
        {
            foreach (string lote in Regex.Split(File.ReadAllText(args[2]), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (lote.Trim() == "") continue;
                using var cmd = Base.CreateCommand();
                cmd.CommandText = Traducir(lote);
                cmd.ExecuteNonQuery();
            }
        }
        var escucha = new TcpListener(IPAddress.Loopback, puerto);
        escucha.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{puerto}");
        while (true)
        {
            var cliente = escucha.AcceptTcpClient();
            new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
        }
    }

    /// <summary>Bridges the T-SQL constructs the project's script and queries use.</summary>
    static string Traducir(string sql)
    {
        // Only these rewrites turn T-SQL into SQLite, for the schema batches and every statement
        // run later, so T-SQL outside them fails here where SQL Server would run it.
        sql = Regex.Replace(sql, @"\bBIGINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\(\s*MAX\s*\)", "", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "(datetime('now','localtime'))", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
        return Regex.Replace(sql, @"(?<![\w'])N'", "'");
    }

    static void Atender(TcpClient cliente)
    {
        using (cliente)
        {
            var red = cliente.GetStream();
            try
            {
                while (true)
                {
                    var (tipo, datos) = LeerMensaje(red);
                    if (tipo == 0) return;
                    // Only pre-login, login, SQL batch, RPC and attention messages are handled;
                    // any other request type gets an error token instead of being carried out as
                    // SQL Server would.
                    byte[] respuesta = tipo switch
                    {
                        0x12 => PreLogin(),
                        0x10 => Login(),
                        0x01 => Ejecutar(Encoding.Unicode.GetString(datos, SaltarEncabezados(datos), datos.Length - SaltarEncabezados(datos)), null, false),
                        0x03 => Rpc(datos),
                        0x06 => Done(0xFD, 0x0020, 0, 0),
                        _ => Error("Solicitud TDS no soportada: " + tipo, 0xFD),
                    };
                    Enviar(red, 0x04, respuesta);
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
        }
    }

    static (byte, byte[]) LeerMensaje(Stream red)
    {
        var mensaje = new MemoryStream();
        byte tipo = 0;
        while (true)
        {
            var cabecera = new byte[8];
            if (!LeerTodo(red, cabecera)) return (0, null);
            tipo = cabecera[0];
            int largo = (cabecera[2] << 8) | cabecera[3];
            var cuerpo = new byte[largo - 8];
            if (!LeerTodo(red, cuerpo)) return (0, null);
            mensaje.Write(cuerpo);
            if ((cabecera[1] & 0x01) != 0) return (tipo, mensaje.ToArray());
        }
    }

    static bool LeerTodo(Stream red, byte[] buffer)
    {
        int leido = 0;
        while (leido < buffer.Length)
        {
            int n = red.Read(buffer, leido, buffer.Length - leido);
            if (n <= 0) return false;
            leido += n;
        }
        return true;
    }

    static void Enviar(Stream red, byte tipo, byte[] datos)
    {
        const int maximo = 4096 - 8;
        byte numero = 1;
        for (int desde = 0; desde < datos.Length || desde == 0; desde += maximo)
        {
            int largo = Math.Min(maximo, datos.Length - desde);
            bool ultimo = desde + largo >= datos.Length;
            var paquete = new byte[largo + 8];
            paquete[0] = tipo;
            paquete[1] = (byte)(ultimo ? 1 : 0);
            paquete[2] = (byte)((largo + 8) >> 8);
            paquete[3] = (byte)(largo + 8);
            paquete[6] = numero++;
            Array.Copy(datos, desde, paquete, 8, largo);
            red.Write(paquete);
            if (ultimo) break;
        }
        red.Flush();
    }

    static byte[] PreLogin()
    {
        // VERSION, ENCRYPTION (0x02: not supported), INSTOPT, THREADID, MARS, terminator.
        byte[][] valores = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        var salida = new MemoryStream();
        int desplazamiento = valores.Length * 5 + 1;
        for (int i = 0; i < valores.Length; i++)
        {
            salida.Write(new byte[] { (byte)i, (byte)(desplazamiento >> 8), (byte)desplazamiento, 0, (byte)valores[i].Length });
            desplazamiento += valores[i].Length;
        }
        salida.WriteByte(0xFF);
        foreach (var v in valores) salida.Write(v);
        return salida.ToArray();
    }

    static byte[] Login()
    {
        // The login packet is never read, so any user name and password are accepted, whereas SQL
        // Server checks them and refuses a bad login.
        var t = new Tokens();
        var ack = new Tokens();
        ack.B(1).Raw(0x74, 0x00, 0x00, 0x04).BVarChar("Microsoft SQL Server").Raw(16, 0, 0, 0);
        t.B(0xAD).U16(ack.Length).Raw(ack.ToArray());
        var colacion = new Tokens();
        colacion.B(7).B(5).Raw(0x09, 0x04, 0xD0, 0x00, 0x34).B(0);
        t.B(0xE3).U16(colacion.Length).Raw(colacion.ToArray());
        t.Raw(Done(0xFD, 0, 0, 0));
        return t.ToArray();
    }

    static int SaltarEncabezados(byte[] datos) => datos.Length >= 4 ? BitConverter.ToInt32(datos, 0) : 0;

    /// <summary>RPC: sp_executesql (proc id 10) with the statement, its declarations, then the values.</summary>
    static byte[] Rpc(byte[] datos)
    {
        var r = new Lector(datos, SaltarEncabezados(datos));
        int largoNombre = r.U16();
        string proc = largoNombre == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Texto(largoNombre);
        r.U16(); // option flags
        // Only sp_executesql is served; a call to any other stored procedure returns an error
        // instead of running it.
        if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            return Error("Procedimiento no soportado: " + proc, 0xFE);
        var valores = new List<(string, object)>();
        while (r.Quedan)
        {
            string nombre = r.Texto(r.B());
            r.B(); // status flags
            valores.Add((nombre, r.Valor()));
        }
        var parametros = valores.Skip(2).ToList();
        return Ejecutar((string)valores[0].Item2, parametros, true);
    }

    static byte[] Ejecutar(string sql, List<(string, object)> parametros, bool esRpc)
    {
        byte fin = esRpc ? (byte)0xFF : (byte)0xFD;
        var t = new Tokens();
        // All connections share one SQLite connection and run one statement at a time under this
        // lock, whereas SQL Server runs sessions concurrently.
        lock (Candado)
        {
            try
            {
                using var cmd = Base.CreateCommand();
                cmd.CommandText = Traducir(sql);
                foreach (var (nombre, valor) in parametros ?? new List<(string, object)>())
                    cmd.Parameters.AddWithValue(nombre, valor ?? DBNull.Value);
                using var lector = cmd.ExecuteReader();
                do
                {
                    if (lector.FieldCount == 0) continue;
                    var filas = new List<object[]>();
                    while (lector.Read())
                    {
                        var fila = new object[lector.FieldCount];
                        lector.GetValues(fila);
                        filas.Add(fila);
                    }
                    EscribirResultado(t, lector, filas);
                    t.Raw(Done(fin, 0x0011, 0xC1, filas.Count));
                } while (lector.NextResult());
                int afectadas = lector.RecordsAffected;
                if (afectadas >= 0) t.Raw(Done(fin, (ushort)(esRpc ? 0x0011 : 0x0010), 0xC3, afectadas));
                else if (!esRpc) t.Raw(Done(fin, 0, 0, 0));
            }
            catch (Exception ex) when (ex is SqliteException || ex is InvalidOperationException || ex is FormatException)
            {
                return Error(ex.Message, esRpc ? (byte)0xFE : (byte)0xFD);
            }
        }
        if (esRpc) t.B(0x79).I32(0).Raw(Done(0xFE, 0, 0xE0, 0));
        return t.ToArray();
    }

    enum Tipo { Entero64, Entero32, Bit, Fecha, Real, Texto }

    static Tipo TipoDe(string declarado, IEnumerable<object> valores)
    {
        string d = (declarado ?? "").ToUpperInvariant();
        if (d == "BIGINT" || d == "INTEGER") return Tipo.Entero64;
        if (d == "INT" || d == "SMALLINT" || d == "TINYINT") return Tipo.Entero32;
        if (d == "BIT") return Tipo.Bit;
        if (d.StartsWith("DATETIME") || d == "DATE") return Tipo.Fecha;
        if (d == "FLOAT" || d == "REAL" || d == "DOUBLE") return Tipo.Real;
        if (d != "") return Tipo.Texto;
        // A column with no declared type is typed from its first non-null value, so a column
        // holding only nulls or strings is sent as nvarchar rather than with the type SQL Server
        // would report.
        object primero = valores.FirstOrDefault(v => v != null && v != DBNull.Value);
        return primero is long ? Tipo.Entero64 : primero is double ? Tipo.Real : Tipo.Texto;
    }

    static void EscribirResultado(Tokens t, SqliteDataReader lector, List<object[]> filas)
    {
        var tipos = new Tipo[lector.FieldCount];
        t.B(0x81).U16(lector.FieldCount);
        for (int i = 0; i < lector.FieldCount; i++)
        {
            tipos[i] = TipoDe(lector.GetDataTypeName(i), filas.Select(f => f[i]));
            t.I32(0).U16(0x0001);
            switch (tipos[i])
            {
                case Tipo.Entero64: t.B(0x26).B(8); break;
                case Tipo.Entero32: t.B(0x26).B(4); break;
                case Tipo.Bit: t.B(0x68).B(1); break;
                case Tipo.Fecha: t.B(0x6F).B(8); break;
                case Tipo.Real: t.B(0x6D).B(8); break;
                default: t.B(0xE7).U16(0xFFFF).Raw(0x09, 0x04, 0xD0, 0x00, 0x34); break;
            }
            t.BVarChar(lector.GetName(i));
        }
        foreach (var fila in filas)
        {
            t.B(0xD1);
            for (int i = 0; i < fila.Length; i++)
            {
                object v = fila[i] == DBNull.Value ? null : fila[i];
                switch (tipos[i])
                {
                    case Tipo.Entero64: if (v == null) t.B(0); else t.B(8).Raw(BitConverter.GetBytes(Convert.ToInt64(v))); break;
                    case Tipo.Entero32: if (v == null) t.B(0); else t.B(4).I32(Convert.ToInt32(v)); break;
                    case Tipo.Bit: if (v == null) t.B(0); else t.B(1).B((byte)(Convert.ToInt64(v) != 0 ? 1 : 0)); break;
                    case Tipo.Real: if (v == null) t.B(0); else t.B(8).Raw(BitConverter.GetBytes(Convert.ToDouble(v))); break;
                    case Tipo.Fecha:
                        if (v == null) { t.B(0); break; }
                        DateTime f = v is DateTime dt ? dt : DateTime.Parse(Convert.ToString(v), System.Globalization.CultureInfo.InvariantCulture);
                        t.B(8).I32((f.Date - new DateTime(1900, 1, 1)).Days).I32((int)Math.Round(f.TimeOfDay.TotalMilliseconds * 0.3));
                        break;
                    default:
                        if (v == null) { t.Raw(Enumerable.Repeat((byte)0xFF, 8).ToArray()); break; }
                        byte[] texto = Encoding.Unicode.GetBytes(v is byte[] b ? Convert.ToBase64String(b) : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                        t.Raw(BitConverter.GetBytes((long)texto.Length));
                        if (texto.Length > 0) t.I32(texto.Length).Raw(texto);
                        t.I32(0);
                        break;
                }
            }
        }
    }

    static byte[] Done(byte token, ushort estado, ushort comando, long filas) =>
        new Tokens().B(token).U16(estado).U16(comando).Raw(BitConverter.GetBytes(filas)).ToArray();

    static byte[] Error(string mensaje, byte fin)
    {
        var e = new Tokens();
        // Every failure comes back with error number 50000, severity 16 and state 1, so
        // SqlException.Number never shows the number SQL Server would give for the same fault.
        e.I32(50000).B(1).B(16);
        e.U16(mensaje.Length).Raw(Encoding.Unicode.GetBytes(mensaje));
        e.BVarChar("HuellasConectadas").BVarChar("").I32(1);
        var t = new Tokens();
        t.B(0xAA).U16(e.Length).Raw(e.ToArray());
        return t.Raw(Done(fin, 0x0002, 0, 0)).ToArray();
    }

    sealed class Tokens
    {
        readonly MemoryStream m = new MemoryStream();
        public int Length => (int)m.Length;
        public Tokens B(byte b) { m.WriteByte(b); return this; }
        public Tokens Raw(params byte[] b) { m.Write(b); return this; }
        public Tokens U16(int v) { m.WriteByte((byte)v); m.WriteByte((byte)(v >> 8)); return this; }
        public Tokens I32(int v) => Raw(BitConverter.GetBytes(v));
        public Tokens BVarChar(string s) { B((byte)s.Length); return Raw(Encoding.Unicode.GetBytes(s)); }
        public byte[] ToArray() => m.ToArray();
    }

    sealed class Lector
    {
        readonly byte[] d;
        int p;
        public Lector(byte[] datos, int desde) { d = datos; p = desde; }
        public bool Quedan => p < d.Length;
        public byte B() => d[p++];
        public int U16() { int v = d[p] | (d[p + 1] << 8); p += 2; return v; }
        public int I32() { int v = BitConverter.ToInt32(d, p); p += 4; return v; }
        public long I64() { long v = BitConverter.ToInt64(d, p); p += 8; return v; }
        public string Texto(int caracteres) { string s = Encoding.Unicode.GetString(d, p, caracteres * 2); p += caracteres * 2; return s; }
        byte[] Bytes(int n) { var b = new byte[n]; Array.Copy(d, p, b, 0, n); p += n; return b; }

        public object Valor()
        {
            byte tipo = B();
            switch (tipo)
            {
                case 0x26: case 0x68: case 0x6F: case 0x6D:
                    {
                        B();
                        int largo = B();
                        if (largo == 0) return null;
                        if (tipo == 0x68) return B() != 0 ? 1L : 0L;
                        if (tipo == 0x6D) { var f = Bytes(largo); return largo == 8 ? BitConverter.ToDouble(f, 0) : BitConverter.ToSingle(f, 0); }
                        if (tipo == 0x6F)
                        {
                            int dias = I32(); uint tics = (uint)I32();
                            // Date parameters reach SQLite as text in this format, so they compare
                            // as strings against stored values.
                            return new DateTime(1900, 1, 1).AddDays(dias).AddMilliseconds(Math.Round(tics / 0.3)).ToString("yyyy-MM-dd HH:mm:ss.fff");
                        }
                        return largo switch { 1 => (long)B(), 2 => (long)(short)U16(), 4 => (long)I32(), _ => I64() };
                    }
                case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
                    {
                        int maximo = U16();
                        if (tipo != 0xA5 && tipo != 0xAD) p += 5; // collation
                        byte[] bytes;
                        if (maximo == 0xFFFF)
                        {
                            if ((ulong)I64() == ulong.MaxValue) return null;
                            var m = new MemoryStream();
                            for (int trozo = I32(); trozo != 0; trozo = I32()) m.Write(Bytes(trozo));
                            bytes = m.ToArray();
                        }
                        else
                        {
                            int largo = U16();
                            if (largo == 0xFFFF) return null;
                            bytes = Bytes(largo);
                        }
                        if (tipo == 0xA5 || tipo == 0xAD) return bytes;
                        return tipo == 0xE7 || tipo == 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
                    }
                default:
                    throw new InvalidOperationException("Tipo de parámetro TDS no soportado: 0x" + tipo.ToString("X2"));
            }
        }
    }
}
