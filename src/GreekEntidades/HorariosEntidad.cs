namespace GreekEntidades.Horarios
{
    /// <summary>
    /// Availability of an hour, a section or a location, as the availability service and the
    /// database return it. ID and Descripcion carry an error instead of data.
    /// </summary>
    public class HorariosEntidad
    {
        public int ID { get; set; }
        public string Descripcion { get; set; }
        public string O_HORA { get; set; }
        public string O_BAND { get; set; }
        public string O_CVESEC { get; set; }
        public string O_CVETIP { get; set; }
        public string O_DESCRI { get; set; }
        public string O_IDMOB { get; set; }
        public int O_NUMMES { get; set; }
        public int O_NUMDIS { get; set; }
        public int O_NUMTOT { get; set; }
        public int O_NUMOCU { get; set; }
        public int O_NUMPER { get; set; }
        public int O_IMPORT { get; set; }
    }

    /// <summary>
    /// Fecha is yyyyMMdd text, Hora HHmm text, Seccion the section key.
    /// </summary>
    public class ParametrosHorariosEntidad
    {
        public string Fecha { get; set; }
        public string Hora { get; set; }
        public string Seccion { get; set; }
    }

    public class ParametrosHorariosEventosEntidad
    {
        public string Fecha { get; set; }
    }

    public class HorariosEventosEntidad
    {
        public string ID_EVENTO { get; set; }
        public string TE_EVENTO { get; set; }
        public string STATUS { get; set; }
    }

    public class HorariosFechaEntidad
    {
        public string O_HORA { get; set; }
    }
}
