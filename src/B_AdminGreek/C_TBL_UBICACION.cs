using System.Data;
using System.Data.SqlClient;

namespace B_AdminGreek
{
    public class C_TBL_UBICACION
    {
        /// <summary>
        /// Joins each location to its TBL_OCUPACION row of the date and hour. A location with no
        /// row has no seat occupied and all of them available.
        /// </summary>
        private const string sUbicacionOcupacion = " FROM TBL_UBICACION U LEFT JOIN TBL_OCUPACION O ON O.ID_UBICACION = U.ID_UBICACION"
            + " AND O.O_FECHA = @O_FECHA AND O.O_HORA = @O_HORA ";

        /// <summary>
        /// One row per section: its locations (O_NUMMES), their seats (O_NUMTOT), occupied and
        /// available seats, and O_BAND "1" while a seat is available.
        /// </summary>
        public DataSet F_SP_GET_SECCION_ALL(string pO_FECHA, string pO_HORA, string sConexion)
        {
            string sQuery = "SELECT U.U_CVESEC AS O_CVESEC, MIN(U.U_CVETIP) AS O_CVETIP, U.U_SECCION AS O_DESCRI,"
                + " COUNT(*) AS O_NUMMES, SUM(U.U_PERSONAS) AS O_NUMTOT, SUM(COALESCE(O.U_OCUPADOS, 0)) AS O_NUMOCU,"
                + " SUM(COALESCE(O.U_DISPONIBLES, U.U_PERSONAS)) AS O_NUMDIS,"
                + " CASE WHEN SUM(COALESCE(O.U_DISPONIBLES, U.U_PERSONAS)) > 0 THEN '1' ELSE '0' END AS O_BAND"
                + sUbicacionOcupacion + "GROUP BY U.U_CVESEC, U.U_SECCION ORDER BY U.U_CVESEC";

            return AccesoDatos.TraeDataSet(sQuery, sConexion, new SqlParameter("@O_FECHA", pO_FECHA), new SqlParameter("@O_HORA", pO_HORA));
        }

        /// <summary>
        /// One row per location of the section; O_IDMOB is its ID_UBICACION.
        /// </summary>
        public DataSet F_SP_GET_UBICACION_ALL(string pO_FECHA, string pO_HORA, string pU_CVESEC, string sConexion)
        {
            string sQuery = "SELECT U.ID_UBICACION AS O_IDMOB,"
                + " CASE WHEN COALESCE(O.U_DISPONIBLES, U.U_PERSONAS) > 0 THEN '1' ELSE '0' END AS O_BAND,"
                + " U.U_CVETIP AS O_CVETIP, U.U_DESCRI AS O_DESCRI, U.U_MESA AS O_NUMMES, U.U_PERSONAS AS O_NUMPER,"
                + " COALESCE(O.U_OCUPADOS, 0) AS O_NUMOCU, COALESCE(O.U_DISPONIBLES, U.U_PERSONAS) AS O_NUMDIS, U.U_IMPORTE AS O_IMPORT"
                + sUbicacionOcupacion + "WHERE U.U_CVESEC = @U_CVESEC ORDER BY U.U_MESA";

            return AccesoDatos.TraeDataSet(sQuery, sConexion, new SqlParameter("@O_FECHA", pO_FECHA), new SqlParameter("@O_HORA", pO_HORA),
                new SqlParameter("@U_CVESEC", pU_CVESEC));
        }
    }
}
