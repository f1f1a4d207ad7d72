using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using GreekBusiness.Horarios;
using GreekEntidades.Horarios;
using StubsGreek;
using Xunit;

namespace GreekBusiness.Tests
{
    /// <summary>
    /// Starts the SQL Server and availability service stand-ins once, on db/ files.
    /// </summary>
    public class Servidores
    {
        public Servidores()
        {
            // ServidorSql listens on 1433, SqlClient's default port, on the loopback address, and
            // reports DB_GREEK as its database. The Sql helper reads this variable, so it must be
            // set before any test runs.
            Environment.SetEnvironmentVariable("GREEK_CONEXION", "SERVER=localhost;User ID=sa;PWD=<password>;Initial Catalog=DB_GREEK");
            string sDb = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db");
            // The files run in the order given, so every statement of DB_GREEK.sql runs before
            // those of DATOS_EJEMPLO.sql.
            new ServidorSql(Path.Combine(sDb, "DB_GREEK.sql"), Path.Combine(sDb, "DATOS_EJEMPLO.sql")).Inicia(1433);
            new ServidorDisponibilidad().Inicia("http://*:5080/");
        }
    }

    /// <summary>
    /// The tests share one database and WebRequest.DefaultWebProxy, so they stay in one class.
    /// </summary>
    public class HorariosBusinessTests : IClassFixture<Servidores>
    {
        readonly HorariosBusiness Horarios = new HorariosBusiness();

        static ParametrosHorariosEntidad Parametros(string sHora, string sSeccion = null)
        {
            // Every test uses the same sample date; a null hour or section is passed on as null.
            return new ParametrosHorariosEntidad { Fecha = "20261213", Hora = sHora, Seccion = sSeccion };
        }

        /// <summary>
        /// Runs sQuery on the stand-in with pValores bound as @p0, @p1, ...
        /// </summary>
        static DataTable Sql(string sQuery, params object[] pValores)
        {
            DataTable dt = new DataTable();
            SqlDataAdapter da = new SqlDataAdapter(sQuery, Environment.GetEnvironmentVariable("GREEK_CONEXION"));
            // Values bind by name in argument order, so the query text must refer to them as @p0,
            // @p1 and so on.
            for (int i = 0; i < pValores.Length; i++)
                da.SelectCommand.Parameters.AddWithValue("@p" + i, pValores[i]);
            da.Fill(dt);
            return dt;
        }

        static DataRow Ocupacion(int iID_Ubicacion, string sFecha, string sHora)
        {
            // Rows[0] throws when the location has no row for that date and hour, which fails the
            // test before any counter is compared.
            return Sql("select * from TBL_OCUPACION where ID_UBICACION = @p0 and O_FECHA = @p1 and O_HORA = @p2", iID_Ubicacion, sFecha, sHora).Rows[0];
        }

        static void Contadores(DataRow dr, string sPosicion, int iOcupados, int iDisponibles, int iBloqueados)
        {
            Assert.Equal(new object[] { sPosicion, iOcupados.ToString(), iDisponibles.ToString(), iBloqueados.ToString() },
                new[] { dr["O_POSICION"], dr["U_OCUPADOS"], dr["U_DISPONIBLES"], dr["U_BLOQUEADOS"] });
        }

        [Fact]
        public void ConsultaHorarios_ServicioInalcanzable_DevuelveElError()
        {
            // Nothing listens on port 1, so every web request through this proxy fails. The test
            // first makes such a request itself to capture the exact HResult and message that this
            // failure gives.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
            WebException we = Assert.Throws<WebException>(() => WebRequest.Create("http://disponibilidad.example/").GetResponse());

            // With the service unreachable, option "2" is expected to return one entity that
            // carries the exception's HResult as ID and its message as Descripcion, instead of
            // throwing.
            HorariosEntidad error = Assert.Single(Horarios.ConsultaHorarios(Parametros("2100"), "2"));

            Assert.Equal(we.HResult, error.ID);
            Assert.Equal(we.Message, error.Descripcion);
            // Option "4" is expected to throw rather than return an error entity.
            Assert.ThrowsAny<Exception>(() => Horarios.ConsultaHorarios(Parametros("2100"), "4"));
        }

        [Fact]
        public void ConsultaHorarios_PorFecha_SumaLasSeccionesDeCadaHora()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:5080");
            HorariosEntidad hora = Horarios.ConsultaHorarios(Parametros(null), "1").Single(h => h.O_HORA == "2100");
            // The sections of 2100 are A (10 seats, 2 occupied, 7 available) and B (16 available,
            // per the tests below). The totals are 10+16 = 26 seats, 2+0 = 2 occupied and 7+16 =
            // 23 available, so B has 16 seats and none occupied.
            Assert.Equal(new[] { 26, 2, 23 }, new[] { hora.O_NUMTOT, hora.O_NUMOCU, hora.O_NUMDIS });
        }

        [Fact]
        public void ConsultaHorarios_PorFechaHora_DevuelveLasSecciones()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:5080");
            // Sections come in key order with their available seats; B's 16 is the 8 and 8 of its
            // two locations in the next test.
            Assert.Equal(new[] { "A 7", "B 16" }, Horarios.ConsultaHorarios(Parametros("2100"), "2").Select(s => s.O_CVESEC + " " + s.O_NUMDIS));
        }

        [Fact]
        public void ConsultaHorarios_PorSeccion_DevuelveLasUbicaciones()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:5080");
            // Each entry joins O_IDMOB (the location's ID_UBICACION as text), O_NUMDIS and
            // O_IMPORT.
            Assert.Equal(new[] { "3 8 200", "4 8 200" }, Horarios.ConsultaHorarios(Parametros("2100", "B"), "3").Select(u => u.O_IDMOB + " " + u.O_NUMDIS + " " + u.O_IMPORT));
        }

        [Fact]
        public void ConsultaEventos_EtiquetaLosEventosActivosYLosRegistra()
        {
            var eventos = Horarios.ConsultaEventos(new ParametrosHorariosEventosEntidad { Fecha = "20261213" });

            // ID_EVENTO is expected to hold the start hour, and TE_EVENTO the name followed by the
            // start and end as HH:mm - HH:mm hrs.
            Assert.Equal(new[] { "1400 Comida 14:00 - 17:00 hrs 1", "2100 Concierto 21:00 - 23:30 hrs 1" }, eventos.Select(e => e.ID_EVENTO + " " + e.TE_EVENTO + " " + e.STATUS));
            // FuncionesArchivosLog names the file sSistema_sArchivo_yyyyMMdd.log under Logs beside
            // the program, so this path expects sSistema "Greek", sArchivo "Eventos" and the
            // current day.
            string sLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "Greek_Eventos_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.Contains("Concierto", File.ReadAllText(sLog));
        }

        [Fact]
        public void ConsultaEventos_HoraCorta_LanzaExceptionConElMensaje()
        {
            // The start hour 930 has three digits, while taking two characters from index 2 needs
            // four.
            Sql("insert into TBL_EVENTOS (TE_EVENTO, TE_FECHA, TE_HORARIO_I, TE_HORARIO_F, STATUS) values (@p0, @p1, @p2, @p3, @p4)", "Corto", "20261220", "930", "1100", "1");
            // The message comes from the same failing Substring call, so the comparison does not
            // depend on the runtime's wording or language.
            string sMensaje = Assert.Throws<ArgumentOutOfRangeException>(() => "930".Substring(2, 2)).Message;

            // Assert.Throws requires exactly Exception, not a subclass, carrying the message of
            // the failed Substring.
            Exception err = Assert.Throws<Exception>(() => Horarios.ConsultaEventos(new ParametrosHorariosEventosEntidad { Fecha = "20261220" }));
            Assert.Equal(sMensaje, err.Message);
        }

        [Fact]
        public void ConsultaHorarios_DevuelveLasHorasDeLaFecha()
        {
            Assert.Equal(new[] { "1400", "2100" }, Horarios.ConsultaHorarios_(Parametros(null), "1").Select(h => h.O_HORA));
        }

        [Fact]
        public void ConsultaSecciones_CuentaLaOcupacionDeLaHora()
        {
            HorariosEntidad seccion = Horarios.ConsultaSecciones(Parametros("2100"), "2")[0];
            // Section A has 2 locations with 10 seats, 2 occupied and 7 available. The remaining
            // 10 - 2 - 7 = 1 seat is the blocked seat of location 1.
            Assert.Equal(new object[] { "A", "VIP", "Zona VIP", "1", 2, 10, 2, 7 },
                new object[] { seccion.O_CVESEC, seccion.O_CVETIP, seccion.O_DESCRI, seccion.O_BAND, seccion.O_NUMMES, seccion.O_NUMTOT, seccion.O_NUMOCU, seccion.O_NUMDIS });
        }

        [Fact]
        public void ConsultaUbicacion_DevuelveLaOcupacionDeCadaUbicacion()
        {
            HorariosEntidad ubicacion = Horarios.ConsultaUbicacion(Parametros("2100", "A"), "3")[0];
            // Location 1 has 4 seats, 2 occupied and 1 available, which leaves 1 blocked.
            Assert.Equal(new object[] { "1", "1", "VIP", "Mesa 1", 1, 4, 2, 1, 500 },
                new object[] { ubicacion.O_IDMOB, ubicacion.O_BAND, ubicacion.O_CVETIP, ubicacion.O_DESCRI, ubicacion.O_NUMMES, ubicacion.O_NUMPER, ubicacion.O_NUMOCU, ubicacion.O_NUMDIS, ubicacion.O_IMPORT });
        }

        [Fact]
        public void RealizaCambioStatusAsiento_CambiaLosAsientosX()
        {
            Horarios.RealizaCambioStatusAsiento(1, "20261213", "2100", 0, "@");
            // Position fields are separated by "|", with "@" for occupied, "#" for blocked and "0"
            // for available, and the three counters equal the count of each: here 2, 1 and 1.
            Contadores(Ocupacion(1, "20261213", "2100"), "@|@|#|0", 2, 1, 1);

            // "0" rewrites every row, whatever location, date and time it is given.
            Horarios.RealizaCambioStatusAsiento(0, null, null, 0, "0");
            Contadores(Ocupacion(3, "20261213", "1400"), "#|0|0|0|0|0|0|0", 0, 7, 1);
            Contadores(Ocupacion(1, "20261213", "2100"), "@|@|#|0", 2, 1, 1);
        }

        [Fact]
        public void Bloquear_Asiento_AlternaLibreYBloqueado()
        {
            // Seat 3 is the third field of location 4's 8-field position. The first call marks it
            // "#", which moves one seat from available to blocked: 0, 7, 1.
            Horarios.Bloquear_Asiento(3, 4, "20261214", "2000", 8);
            Contadores(Ocupacion(4, "20261214", "2000"), "0|0|#|0|0|0|0|0", 0, 7, 1);

            // The same call again turns "#" back to "0", which restores 8 available and 0 blocked.
            Horarios.Bloquear_Asiento(3, 4, "20261214", "2000", 8);
            Contadores(Ocupacion(4, "20261214", "2000"), "0|0|0|0|0|0|0|0", 0, 8, 0);

            // The test expects that blocking seats 1 and 2 of this row changes no column, counters
            // and position alike.
            DataRow antes = Ocupacion(1, "20261213", "2100");
            Horarios.Bloquear_Asiento(1, 1, "20261213", "2100", 4);
            Horarios.Bloquear_Asiento(2, 1, "20261213", "2100", 4);
            Assert.Equal(antes.ItemArray, Ocupacion(1, "20261213", "2100").ItemArray);
        }
    }
}
