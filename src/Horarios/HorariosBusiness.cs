/*
 * Handles seat availability queries and seat status changes for events. ConsultaHorarios reads
 * availability as JSON over HTTP, while ConsultaEventos, ConsultaHorarios_, ConsultaSecciones and
 * ConsultaUbicacion call data helpers with the connection string in sConexion and map DataSet rows
 * to entity lists. Seat state for one location, date and hour is kept in a TBL_OCUPACION row:
 * O_POSICION holds one pipe-separated token per seat, and other columns hold the occupied and
 * blocked counts. RealizaCambioStatusAsiento and Bloquear_Asiento load rows through TraeOcupacion,
 * rebuild that string token by token, recompute the counts and write them back through
 * M_Ocupacion. Bloquear_Asiento inserts a new row when none exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Newtonsoft.Json;
using GreekEntidades.Horarios;

namespace GreekBusiness.Horarios
{
    public class HorariosBusiness
    {
        /// <summary>
        /// pOpcion "1", "2" or "3" picks the endpoint, and each step adds a query parameter: date,
        /// then hour, then section. No other value sets a URL, so sURL stays empty.
        /// </summary>
        public List<HorariosEntidad> ConsultaHorarios(ParametrosHorariosEntidad pBusqueda, string pOpcion)
        {
            string sURL = "";
            switch (pOpcion)
            {
                case "1":
                    sURL = "http://disponibilidad.example/ApiAdminGreek/api/Disponibilidad/DisponibilidadFechaHora?pFecha=" + pBusqueda.Fecha;
                    break;
                case "2":
                    sURL = "http://disponibilidad.example/ApiAdminGreek/api/Disponibilidad/DisponibilidadFechaHoraSeccion?pFecha=" + pBusqueda.Fecha + "&pHora=" + pBusqueda.Hora;
                    break;
                case "3":
                    sURL = "http://disponibilidad.example/ApiAdminGreek/api/Disponibilidad/DetalleFechaHoraSeccion?pFecha=" + pBusqueda.Fecha + "&pHora=" + pBusqueda.Hora + "&pSeccion=" + pBusqueda.Seccion;
                    break;
            }

            // The request is built and configured outside the try block, so only exceptions thrown
            // from GetResponse onward reach the WebException handler.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(sURL);
            httpWebRequest.Method = "GET";
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Accept = "application/json";

            string sResultado = "";

            FuncionesGenerales10.Formateo formateo = new FuncionesGenerales10.Formateo();
            List<HorariosEntidad> list = new List<HorariosEntidad>();

            try
            {
                // For HTTP requests, GetResponse throws WebException on connection failures and on
                // non-success status codes, so an error reply never reaches the deserialization
                // below.
                using (WebResponse response = httpWebRequest.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        if(stream== null)
                        {
                            list.Add(new HorariosEntidad
                            {
                                ID=0,
                                Descripcion="No hay Información que mostrar"
                            });
                        }
                        using (var reader = new StreamReader(stream))
                        {
                            string dataObjects = reader.ReadToEnd();
                            // On success the deserialized list is returned directly and the local
                            // list goes unused. The body must be a JSON array of HorariosEntidad
                            // objects, and a body of "null" yields null.
                            return JsonConvert.DeserializeObject<List<HorariosEntidad>>(dataObjects);
                        }
                    }
                }
            }
            catch (WebException we)
            {
                // A failure comes back as a one-row list holding the exception HResult in ID and
                // the message in Descripcion. Callers must check the rows, because no exception
                // escapes.
                list.Add(new HorariosEntidad
                {
                    ID = we.HResult,
                    Descripcion = we.Message
                });
            }

            return list;
        }

        /// <summary>
        /// The helpers are instance fields, so each HorariosBusiness holds its own set and every
        /// method of that instance uses them.
        /// </summary>
        FuncionesGenerales10.FuncionesArchivosLog FG_Logs = new FuncionesGenerales10.FuncionesArchivosLog();

        /// <summary>
        /// Secciones serves both the section query and the location query below.
        /// </summary>
        B_AdminGreek.C_TBL_UBICACION Secciones = new B_AdminGreek.C_TBL_UBICACION();
        B_AdminGreek.C_TBL_EVENTOS TblEventos = new B_AdminGreek.C_TBL_EVENTOS();
        B_AdminGreek.C_TBL_HORAS F_Horarios = new B_AdminGreek.C_TBL_HORAS();

        FuncionesGenerales10.Operaciones_SQL FG_Operaciones_SQL = new FuncionesGenerales10.Operaciones_SQL();
        FuncionesGenerales10.Validaciones FgValidaciones = new FuncionesGenerales10.Validaciones();
        /// <summary>
        /// M_Ocupacion writes TBL_OCUPACION rows for both seat-changing methods.
        /// </summary>
        B_AdminGreek.C_TBL_OCUPACION M_Ocupacion = new B_AdminGreek.C_TBL_OCUPACION();


        // The connection string, credentials included, comes from the GREEK_CONEXION setting.
        string sConexion = Environment.GetEnvironmentVariable("GREEK_CONEXION");

        /// <summary>
        /// Logs a separator, the requested date and the XML of the returned DataSet through
        /// FG_Logs, then turns each event row into a label with its time range.
        /// </summary>
        public List<HorariosEventosEntidad> ConsultaEventos(ParametrosHorariosEventosEntidad pBusqueda)
        {
            List<HorariosEventosEntidad> list = new List<HorariosEventosEntidad>();
            DataSet DS_Eventos;
            string sTraerTexto = "";

            try
            {
                FG_Logs.EnviaTextoLog("------------------------------------", "Greek","Eventos");
                FG_Logs.EnviaTextoLog(pBusqueda.Fecha.ToString(), "Greek","Eventos");

                DS_Eventos = TblEventos.F_GET_TBL_EVENTOS("T", pBusqueda.Fecha, "T", "T", "1", sConexion);
                FG_Logs.EnviaTextoLog(DS_Eventos.GetXml(), "Greek","Eventos");
                // When the table has no rows, the empty list is returned.
                if (DS_Eventos.Tables[0].Rows.Count >= 1)
                {
                    // The Mensaje column exists only in the in-memory table and carries the built
                    // label into the projection below.
                    DS_Eventos.Tables[0].Columns.Add("Mensaje");

                    foreach (DataRow dr in DS_Eventos.Tables[0].Rows)
                    {
                        sTraerTexto = "";

                        // Both times are read as HHMM strings of at least four characters. For
                        // example, "0930" and "1100" give "09:30 - 11:00 hrs". A shorter value
                        // throws ArgumentOutOfRangeException, which the catch below rewraps.
                        sTraerTexto = dr["TE_HORARIO_I"].ToString().Substring(0, 2) + ":" + dr["TE_HORARIO_I"].ToString().Substring(2, 2) + " - "
                            + dr["TE_HORARIO_F"].ToString().Substring(0, 2) + ":" + dr["TE_HORARIO_F"].ToString().Substring(2, 2) + " hrs";
                        // For example, TE_EVENTO "Show" with the times above gives "Show 09:30 -
                        // 11:00 hrs".
                        dr["Mensaje"] = dr["TE_EVENTO"].ToString() +" "+ sTraerTexto;
                    }

                    list = (from dr in DS_Eventos.Tables[0].Rows.Cast<DataRow>()
                            select new HorariosEventosEntidad
                            {
                                // ID_EVENTO carries the raw start time string, for example "0930".
                                ID_EVENTO = dr["TE_HORARIO_I"].ToString(),
                                TE_EVENTO = dr["Mensaje"].ToString(),
                                STATUS = dr["STATUS"].ToString()
                            }).ToList();
                }
                return list;
            }
            catch (Exception err)
            {
                // Only the message is carried over. The original exception type and stack trace do
                // not reach the caller.
                throw new Exception(err.Message);
            }
        }


        /// <summary>
        /// Lists the hours for a date, taking each H_HORA as O_HORA. pOpcion is not read.
        /// </summary>
        public List<HorariosFechaEntidad> ConsultaHorarios_(ParametrosHorariosEntidad pBusqueda, string pOpcion)
        {
            List<HorariosFechaEntidad> list = new List<HorariosFechaEntidad>();
            DataSet DS_Horarios;

            try
            {
                DS_Horarios = F_Horarios.F_GET_TBL_HORARIOS_FECHA(pBusqueda.Fecha.ToString(), sConexion);

                if (DS_Horarios.Tables[0].Rows.Count >= 1)
                {
                    list = (from dr in DS_Horarios.Tables[0].Rows.Cast<DataRow>()
                            select new HorariosFechaEntidad
                            {
                                O_HORA = dr["H_HORA"].ToString()
                            }).ToList();
                }
                return list;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message);
            }
        }

        /// <summary>
        /// Lists the sections for a date and hour, with O_HORA fixed at "0". Convert.ToInt32 throws
        /// on a DBNull or non-numeric count, and the catch rewraps that error.
        /// </summary>
        public List<HorariosEntidad> ConsultaSecciones(ParametrosHorariosEntidad pBusqueda, string pOpcion)
        {
            List<HorariosEntidad> list = new List<HorariosEntidad>();
            DataSet DS_Secciones;

            try
            {
                DS_Secciones = Secciones.F_SP_GET_SECCION_ALL(pBusqueda.Fecha.ToString(), pBusqueda.Hora.ToString(), sConexion);

                if (DS_Secciones.Tables[0].Rows.Count >= 1)
                {
                    list = (from dr in DS_Secciones.Tables[0].Rows.Cast<DataRow>()
                            select new HorariosEntidad
                            {
                                O_HORA = "0",
                                O_BAND = dr["O_BAND"].ToString(),
                                O_CVESEC = dr["O_CVESEC"].ToString(),
                                O_CVETIP = dr["O_CVETIP"].ToString(),
                                O_DESCRI = dr["O_DESCRI"].ToString(),
                                O_NUMMES = Convert.ToInt32(dr["O_NUMMES"]),
                                O_NUMDIS = Convert.ToInt32(dr["O_NUMDIS"]),
                                O_NUMTOT = Convert.ToInt32(dr["O_NUMTOT"]),
                                O_NUMOCU = Convert.ToInt32(dr["O_NUMOCU"])
                            }).ToList();
                }
                return list;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message);
            }
        }

        /// <summary>
        /// Lists the locations of a section for a date and hour. Compared with ConsultaSecciones it
        /// drops O_CVESEC and O_NUMTOT and adds O_IDMOB, O_NUMPER and O_IMPORT. pOpcion is not
        /// read.
        /// </summary>
        public List<HorariosEntidad> ConsultaUbicacion(ParametrosHorariosEntidad pBusqueda, string pOpcion)
        {
            List<HorariosEntidad> list = new List<HorariosEntidad>();
            DataSet DS_Ubicaciones;

            try
            {
                DS_Ubicaciones = Secciones.F_SP_GET_UBICACION_ALL(pBusqueda.Fecha.ToString(), pBusqueda.Hora.ToString(), pBusqueda.Seccion.ToString(), sConexion);

                if (DS_Ubicaciones.Tables[0].Rows.Count >= 1)
                {
                    list = (from dr in DS_Ubicaciones.Tables[0].Rows.Cast<DataRow>()
                            select new HorariosEntidad
                            {
                                O_BAND = dr["O_BAND"].ToString(),
                                O_CVETIP = dr["O_CVETIP"].ToString(),
                                O_DESCRI = dr["O_DESCRI"].ToString(),
                                O_NUMMES = Convert.ToInt32(dr["O_NUMMES"]),
                                O_NUMDIS = Convert.ToInt32(dr["O_NUMDIS"]),
                                O_NUMOCU = Convert.ToInt32(dr["O_NUMOCU"]),
                                O_IDMOB = dr["O_IDMOB"].ToString(),
                                O_NUMPER = Convert.ToInt32(dr["O_NUMPER"]),
                                O_IMPORT = Convert.ToInt32(dr["O_IMPORT"])
                            }).ToList();
                }
                return list;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message);
            }
        }

        /// <summary>
        /// Runs sQuery with all three parameters bound every time, so a query text that lacks the
        /// placeholders still works. A null date or hour is sent as an empty string.
        /// SqlDataAdapter.Fill opens and closes the connection itself.
        /// </summary>
        private DataSet TraeOcupacion(string sQuery, int iID_Ubicacion, string sFecha, string sHora)
        {
            DataSet ds = new DataSet();
            using (SqlConnection cn = new SqlConnection(sConexion))
            using (SqlCommand cmd = new SqlCommand(sQuery, cn))
            {
                cmd.Parameters.AddWithValue("@ID_UBICACION", iID_Ubicacion);
                cmd.Parameters.AddWithValue("@O_FECHA", sFecha ?? "");
                cmd.Parameters.AddWithValue("@O_HORA", sHora ?? "");
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(ds);
                }
            }
            return ds;
        }

        public string RealizaCambioStatusAsiento(int iID_Ubicacion, string sFecha, string sHora, int iTotalAsientos, string sStatusNuevo)
        {
            string sQuery = "";
            DataSet ds_Ocupacion = new DataSet();
            string sOCUPACION = "";

            // When sStatusNuevo is "0", the query has no WHERE clause, so every TBL_OCUPACION row
            // is loaded and rewritten in the loop below. Otherwise only the row for this location,
            // date and hour is loaded.
            if (sStatusNuevo == "0")
                sQuery = "select * from TBL_OCUPACION ";
            else
            {
                sQuery = "select * from TBL_OCUPACION " +
                 " where ID_UBICACION= @ID_UBICACION" +
                 " AND O_FECHA = @O_FECHA " +
                 " And O_HORA = @O_HORA ";
            }


            ds_Ocupacion = TraeOcupacion(sQuery, iID_Ubicacion, sFecha, sHora);

            // If the check on table 0 fails, nothing is written and "1" is still returned.
            if (FgValidaciones.ExisteInfoEnDATASET(ds_Ocupacion, 0))
            {
                foreach (DataRow dr in ds_Ocupacion.Tables[0].Rows)
                {
                    sOCUPACION = dr["O_POSICION"].ToString();
                    string sID_OCUPACION = dr["ID_OCUPACION"].ToString();
                    // Each row's U_TOTAL replaces the iTotalAsientos argument, so the caller's
                    // value only counts when no rows are processed.
                    iTotalAsientos = Convert.ToInt32(dr["U_TOTAL"]);
                    int iOcupados = Convert.ToInt32(dr["U_OCUPADOS"]);
                    int iBloqueados = Convert.ToInt32(dr["U_BLOQUEADOS"]);

                    // datos must hold at least U_TOTAL tokens or indexing throws. Any tokens past
                    // U_TOTAL are left out of the rebuilt string.
                    string[] datos = sOCUPACION.Split('|');
                    string sStatusSeleccion = "";
                    // The string is rebuilt with a pipe before every token except the first.
                    for (int s = 1; s <= iTotalAsientos; s++)
                    {
                        // Only seats marked "X" take sStatusNuevo, and every other token is copied
                        // as is. For example, "0|X|#" with U_TOTAL 3 and new status "0" becomes
                        // "0|0|#", and iOcupados drops by one.
                        if (datos[s - 1] == "X")
                        {
                            if (s == 1)
                                sStatusSeleccion = sStatusSeleccion + sStatusNuevo;
                            else
                                sStatusSeleccion = sStatusSeleccion + "|" + sStatusNuevo;

                            // Turning an "X" into "@" leaves the seat counted as occupied. Any
                            // other new status frees one from the count.
                            if (datos[s - 1] == "X" && sStatusNuevo != "@")
                                iOcupados = iOcupados - 1;

                            if (datos[s - 1] == "#")
                                iOcupados = iOcupados + 1;
                        }
                        else
                        {
                            if (s == 1)
                                sStatusSeleccion = sStatusSeleccion + datos[s - 1];
                            else
                                sStatusSeleccion = sStatusSeleccion + "|" + datos[s - 1];
                        }

                    }

                    // Available is written as total minus occupied and blocked, as in
                    // Bloquear_Asiento.
                    M_Ocupacion.F_SET_UPDATE_TBL_OCUPACION_SELECCION(sID_OCUPACION, iOcupados.ToString(), (iTotalAsientos - (iOcupados + iBloqueados)).ToString(),
                        iBloqueados.ToString(), sStatusSeleccion, sConexion);

                }
            }

            // Returns "1" whatever the number of rows updated, including none.
            return "1";
        }

        /// <summary>
        /// Toggles seat iAsiento, counted from 1, between free "0" and blocked "#" for one
        /// location, date and hour. A seat marked "X" or "@" is left unchanged. Unlike
        /// RealizaCambioStatusAsiento, this method uses the caller's iTotalAsientos.
        /// </summary>
        public void Bloquear_Asiento(int iAsiento, int iID_Ubicacion, string sFecha, string sHora, int iTotalAsientos)
        {
            string sQuery = "";
            DataSet ds_Ocupacion = new DataSet();
            string sOCUPACION = "";

            sQuery = "select * from TBL_OCUPACION " +
               " where ID_UBICACION= @ID_UBICACION" +
               " AND O_FECHA = @O_FECHA " +
               " And O_HORA = @O_HORA ";


            ds_Ocupacion = TraeOcupacion(sQuery, iID_Ubicacion, sFecha, sHora);
            string sStatusSeleccion = "";
            string sID_OCUPACION = "";
            int iOcupados = 0;
            int iBloqueados = 0;


            if (FgValidaciones.ExisteInfoEnDATASET(ds_Ocupacion, 0))
            {
                // Only the first matching row is read and updated.
                sOCUPACION = ds_Ocupacion.Tables[0].Rows[0]["O_POSICION"].ToString();
                sID_OCUPACION = ds_Ocupacion.Tables[0].Rows[0]["ID_OCUPACION"].ToString();
                iOcupados = Convert.ToInt32(ds_Ocupacion.Tables[0].Rows[0]["U_OCUPADOS"]);
                iBloqueados = Convert.ToInt32(ds_Ocupacion.Tables[0].Rows[0]["U_BLOQUEADOS"]);

                string[] datos = sOCUPACION.Split('|');


                sStatusSeleccion = "";

                // Every token is copied except the one at iAsiento, and the first token gets no
                // leading pipe.
                for (int s = 1; s <= iTotalAsientos; s++)
                {
                    if (s == iAsiento)
                    {
                        // "0" becomes "#" and adds one blocked seat. Any other token becomes "0",
                        // and only "#" lowers the blocked count. For example, "0|0|X" with
                        // iAsiento 2 becomes "0|#|X".
                        if (datos[s - 1] != "X" && datos[s - 1] != "@")
                        {
                            if (s == 1)
                            {
                                if (datos[s - 1] == "0")
                                    sStatusSeleccion = sStatusSeleccion + "#";
                                else
                                    sStatusSeleccion = sStatusSeleccion + "0";
                            }
                            else
                            {
                                if (datos[s - 1] == "0")
                                    sStatusSeleccion = sStatusSeleccion + "|#";
                                else
                                    sStatusSeleccion = sStatusSeleccion + "|0";
                            }

                            if (datos[s - 1] == "0")
                                iBloqueados = iBloqueados + 1;

                            if (datos[s - 1] == "#")
                                iBloqueados = iBloqueados - 1;
                        }
                        else
                        {
                            if (s == 1)
                                sStatusSeleccion = sStatusSeleccion + datos[s - 1];
                            else
                                sStatusSeleccion = sStatusSeleccion + "|" + datos[s - 1];
                        }

                    }
                    else
                    {
                        if (s == 1)
                            sStatusSeleccion = sStatusSeleccion + datos[s - 1];
                        else
                            sStatusSeleccion = sStatusSeleccion + "|" + datos[s - 1];
                    }
                }


                // iOcupados is written back unchanged. Only the blocked count and the available
                // count derived from it move.
                M_Ocupacion.F_SET_UPDATE_TBL_OCUPACION_SELECCION(sID_OCUPACION, iOcupados.ToString(), (iTotalAsientos - (iOcupados + iBloqueados)).ToString(),
                iBloqueados.ToString(), sStatusSeleccion, sConexion);
            }
            else
            {
                // With no row yet, a fresh string is built with "0" everywhere and "#" at
                // iAsiento. For example, a total of 4 and iAsiento 3 give "0|0|#|0".
                sStatusSeleccion = "";
                for (int s = 1; s <= iTotalAsientos; s++)
                {
                    if (s == iAsiento)
                    {
                        if (s == 1)
                            sStatusSeleccion = sStatusSeleccion + "#";
                        else
                            sStatusSeleccion = sStatusSeleccion + "|#";
                    }
                    else
                    {
                        if (s == 1)
                            sStatusSeleccion = sStatusSeleccion + "0";
                        else
                            sStatusSeleccion = sStatusSeleccion + "|0";
                    }
                }
                // The new row is written with none occupied, one blocked and total minus one
                // available, matching the single seat marked "#".
                sID_OCUPACION = M_Ocupacion.F_SET_INSERT_TBL_OCUPACION(sFecha, sHora, iID_Ubicacion.ToString(), iTotalAsientos.ToString(), "0", (iTotalAsientos - 1).ToString(),
                    "1", sStatusSeleccion, "SYSADM", sConexion);
            }
        }
    }
}
