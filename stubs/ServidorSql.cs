// Stand-in for SQL Server, which cannot run on these machines: a TDS listener on 127.0.0.1 that
// accepts any login and runs each statement it receives on one in-memory SQLite database. It speaks
// only what SqlClient sends for this project's calls: PRELOGIN without TLS, LOGIN7, SQLBatch and
// sp_executesql RPCs with NVARCHAR and INTN parameters. Every column is answered as NVARCHAR.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace StubsGreek
{
    public class ServidorSql
    {
        static readonly byte[] Colacion = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        readonly SqliteConnection cnSqlite = new SqliteConnection("Data Source=:memory:");

        /// <summary>
        /// Opens the database and runs the SQL files in order.
        /// </summary>
        public ServidorSql(params string[] pArchivos)
        {
            cnSqlite.Open();
            foreach (string sArchivo in pArchivos)
                foreach (string sSentencia in Sentencias(File.ReadAllText(sArchivo)))
                    using (SqliteCommand cmd = Comando(sSentencia))
                        cmd.ExecuteNonQuery();
        }

        public void Inicia(int iPuerto)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, iPuerto);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient cliente = listener.AcceptTcpClient();
                    new Thread(() => Atiende(cliente)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Splits SQL text on the semicolons that stand outside quotes.
        /// </summary>
        static List<string> Sentencias(string sSQL)
        {
            List<string> lista = new List<string>();
            bool bComilla = false;
            int iInicio = 0;
            for (int i = 0; i <= sSQL.Length; i++)
            {
                if (i < sSQL.Length && sSQL[i] == '\'')
                    bComilla = !bComilla;
                else if (i == sSQL.Length || (sSQL[i] == ';' && !bComilla))
                {
                    if (sSQL.Substring(iInicio, i - iInicio).Trim() != "")
                        lista.Add(sSQL.Substring(iInicio, i - iInicio));
                    iInicio = i + 1;
                }
            }
            return lista;
        }

        /// <summary>
        /// SQLite lacks IDENTITY keys and SCOPE_IDENTITY(); an INTEGER PRIMARY KEY and
        /// last_insert_rowid() do the same.
        /// </summary>
        SqliteCommand Comando(string sSentencia)
        {
            return new SqliteCommand(sSentencia.Replace("INT IDENTITY(1,1)", "INTEGER").Replace("SCOPE_IDENTITY()", "last_insert_rowid()"), cnSqlite);
        }

        void Atiende(TcpClient cliente)
        {
            using (cliente)
            using (NetworkStream ns = cliente.GetStream())
            {
                try
                {
                    byte bTipo;
                    byte[] mensaje;
                    while ((mensaje = LeeMensaje(ns, out bTipo)) != null)
                    {
                        MemoryStream ms = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(ms);
                        // Any other message type, such as an attention sent to cancel a command,
                        // throws and ends the connection, whereas SQL Server answers it.
                        if (bTipo == 0x12)
                            // PRELOGIN: VERSION and ENCRYPTION = not supported, so no TLS follows.
                            w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 11, 0, 0, 0, 0, 0, 2 });
                        else if (bTipo == 0x10)
                        {
                            Token(w, 0xAD, Bytes(x => { x.Write((byte)1); x.Write(new byte[] { 0x74, 0, 0, 4 }); BVarchar(x, "StubsGreek"); x.Write(new byte[] { 11, 0, 0, 0 }); }));
                            // DB_GREEK is reported as the database whatever Initial Catalog the
                            // login names, whereas SQL Server would switch to the requested
                            // database or refuse the login.
                            Token(w, 0xE3, Bytes(x => { x.Write((byte)1); BVarchar(x, "DB_GREEK"); BVarchar(x, ""); }));
                            Token(w, 0xE3, Bytes(x => { x.Write((byte)7); x.Write((byte)5); x.Write(Colacion); x.Write((byte)0); }));
                            Token(w, 0xE3, Bytes(x => { x.Write((byte)4); BVarchar(x, "4096"); BVarchar(x, "4096"); }));
                            Done(w, 0xFD, 0, 0);
                        }
                        else if (bTipo == 0x01)
                        {
                            int iCabeceras = BitConverter.ToInt32(mensaje, 0);
                            Ejecuta(w, Encoding.Unicode.GetString(mensaje, iCabeceras, mensaje.Length - iCabeceras), new List<SqliteParameter>(), false);
                        }
                        else if (bTipo == 0x03)
                            EjecutaRpc(w, mensaje);
                        else
                            throw new NotSupportedException("TDS 0x" + bTipo.ToString("X2"));
                        Envia(ns, ms.ToArray());
                    }
                }
                catch (Exception err)
                {
                    // A statement that SQLite rejects ends here. The partly built reply is dropped
                    // and the connection closed, whereas SQL Server would send an ERROR token with
                    // its message and keep the session open.
                    Console.Error.WriteLine("ServidorSql: " + err.Message);
                }
            }
        }

        /// <summary>
        /// Reads the packets of one message; null when the client has closed.
        /// </summary>
        static byte[] LeeMensaje(Stream ns, out byte bTipo)
        {
            MemoryStream ms = new MemoryStream();
            byte[] cabecera = new byte[8];
            bTipo = 0;
            do
            {
                if (!Lee(ns, cabecera, 8))
                    return null;
                bTipo = cabecera[0];
                byte[] datos = new byte[(cabecera[2] << 8 | cabecera[3]) - 8];
                if (!Lee(ns, datos, datos.Length))
                    return null;
                ms.Write(datos, 0, datos.Length);
            } while ((cabecera[1] & 1) == 0);
            return ms.ToArray();
        }

        static bool Lee(Stream ns, byte[] buffer, int iTotal)
        {
            for (int i = 0, n; i < iTotal; i += n)
                if ((n = ns.Read(buffer, i, iTotal - i)) == 0)
                    return false;
            return true;
        }

        /// <summary>
        /// Sends a reply in packets of type 4 of at most 4096 bytes.
        /// </summary>
        static void Envia(Stream ns, byte[] datos)
        {
            byte bPaquete = 1;
            for (int i = 0; i < datos.Length || i == 0; i += 4088)
            {
                int n = Math.Min(4088, datos.Length - i);
                ns.Write(new byte[] { 4, (byte)(i + n >= datos.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, bPaquete++, 0 }, 0, 8);
                ns.Write(datos, i, n);
            }
        }

        /// <summary>
        /// An sp_executesql RPC: the statement, the parameter list, then the named parameters.
        /// </summary>
        void EjecutaRpc(BinaryWriter w, byte[] m)
        {
            int p = BitConverter.ToInt32(m, 0);
            int iNombre = BitConverter.ToUInt16(m, p);
            // The procedure name or ID is skipped unread, so every RPC runs as if it were
            // sp_executesql, unlike SQL Server, which runs the procedure it names.
            p += 2 + (iNombre == 0xFFFF ? 2 : iNombre * 2) + 2;
            string sSQL = null;
            List<SqliteParameter> parametros = new List<SqliteParameter>();
            for (int iParametro = 0; p < m.Length; iParametro++)
            {
                string sNombre = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
                p += 1 + m[p] * 2 + 1;
                byte bTipo = m[p++];
                object valor;
                int n;
                if (bTipo == 0xE7)
                {
                    n = BitConverter.ToUInt16(m, p + 7);
                    p += 9;
                    valor = n == 0xFFFF ? null : Encoding.Unicode.GetString(m, p, n);
                }
                else if (bTipo == 0x26)
                {
                    n = m[p + 1];
                    p += 2;
                    valor = n == 0 ? null : (object)(n == 8 ? BitConverter.ToInt64(m, p) : n == 4 ? BitConverter.ToInt32(m, p) : n == 2 ? BitConverter.ToInt16(m, p) : m[p]);
                }
                else
                    throw new NotSupportedException("TYPE_INFO 0x" + bTipo.ToString("X2"));
                p += n == 0xFFFF ? 0 : n;
                // The second parameter, the declaration list, is skipped. Values keep the type
                // they arrived with, whereas sp_executesql converts them to the declared types.
                if (iParametro == 0)
                    sSQL = (string)valor;
                else if (iParametro > 1)
                    parametros.Add(new SqliteParameter(sNombre, valor ?? DBNull.Value));
            }
            Ejecuta(w, sSQL, parametros, true);
            w.Write((byte)0x79);
            w.Write(0);
            Done(w, 0xFE, 0, 0);
        }

        /// <summary>
        /// Runs the statements one at a time, each answered with its rows as NVARCHAR columns and
        /// a DONE (DONEINPROC inside an RPC) carrying its row count.
        /// </summary>
        void Ejecuta(BinaryWriter w, string sSQL, List<SqliteParameter> parametros, bool bRpc)
        {
            List<string> sentencias = Sentencias(sSQL);
            lock (cnSqlite)
                for (int i = 0; i < sentencias.Count; i++)
                    using (SqliteCommand cmd = Comando(sentencias[i]))
                    {
                        cmd.Parameters.AddRange(parametros.ToArray());
                        long iFilas = 0;
                        using (SqliteDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.FieldCount > 0)
                            {
                                w.Write((byte)0x81);
                                w.Write((ushort)dr.FieldCount);
                                for (int c = 0; c < dr.FieldCount; c++)
                                {
                                    w.Write(0);
                                    w.Write((ushort)1);
                                    w.Write((byte)0xE7);
                                    w.Write((ushort)8000);
                                    w.Write(Colacion);
                                    BVarchar(w, dr.GetName(c));
                                }
                                for (; dr.Read(); iFilas++)
                                {
                                    w.Write((byte)0xD1);
                                    for (int c = 0; c < dr.FieldCount; c++)
                                    {
                                        string sValor = Convert.ToString(dr.GetValue(c), CultureInfo.InvariantCulture);
                                        w.Write((ushort)(dr.IsDBNull(c) ? 0xFFFF : sValor.Length * 2));
                                        w.Write(Encoding.Unicode.GetBytes(sValor));
                                    }
                                }
                            }
                            else
                            {
                                dr.Close();
                                iFilas = dr.RecordsAffected;
                            }
                        }
                        Done(w, (byte)(bRpc ? 0xFF : 0xFD), (ushort)(bRpc || i < sentencias.Count - 1 ? 0x11 : 0x10), iFilas);
                    }
        }

        static void Done(BinaryWriter w, byte bToken, ushort iEstado, long iFilas)
        {
            w.Write(bToken);
            w.Write(iEstado);
            w.Write((ushort)0);
            w.Write(iFilas);
        }

        static void Token(BinaryWriter w, byte bToken, byte[] datos)
        {
            w.Write(bToken);
            w.Write((ushort)datos.Length);
            w.Write(datos);
        }

        static byte[] Bytes(Action<BinaryWriter> escribe)
        {
            MemoryStream ms = new MemoryStream();
            escribe(new BinaryWriter(ms));
            return ms.ToArray();
        }

        static void BVarchar(BinaryWriter w, string sTexto)
        {
            w.Write((byte)sTexto.Length);
            w.Write(Encoding.Unicode.GetBytes(sTexto));
        }
    }
}
