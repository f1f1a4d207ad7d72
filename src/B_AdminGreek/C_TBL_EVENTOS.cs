/*
 * Builds a SELECT on TBL_EVENTOS whose WHERE clause gains one parameterized equality for each
 * argument that is not "T", then runs it through AccesoDatos. The query starts from 1 = 1 so that
 * every added condition can begin with AND.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace B_AdminGreek
{
    public class C_TBL_EVENTOS
    {
        /// <summary>
        /// The TBL_EVENTOS rows that match, ordered by TE_HORARIO_I. An argument "T" (todos)
        /// leaves its condition out.
        /// </summary>
        public DataSet F_GET_TBL_EVENTOS(string pID_EVENTO, string pTE_FECHA, string pTE_HORARIO_I, string pTE_HORARIO_F, string pSTATUS, string sConexion)
        {
            List<SqlParameter> lParametros = new List<SqlParameter>();
            string sQuery = "SELECT ID_EVENTO, TE_EVENTO, TE_FECHA, TE_HORARIO_I, TE_HORARIO_F, STATUS FROM TBL_EVENTOS WHERE 1 = 1"
                + Condicion(lParametros, "ID_EVENTO", pID_EVENTO)
                + Condicion(lParametros, "TE_FECHA", pTE_FECHA)
                + Condicion(lParametros, "TE_HORARIO_I", pTE_HORARIO_I)
                + Condicion(lParametros, "TE_HORARIO_F", pTE_HORARIO_F)
                + Condicion(lParametros, "STATUS", pSTATUS)
                + " ORDER BY TE_HORARIO_I";

            return AccesoDatos.TraeDataSet(sQuery, sConexion, lParametros.ToArray());
        }

        private string Condicion(List<SqlParameter> lParametros, string sColumna, string sValor)
        {
            // Only the exact text "T" leaves a column out of the WHERE clause; any other value,
            // including an empty string, adds a condition.
            if (sValor == "T")
                return "";
            lParametros.Add(new SqlParameter("@" + sColumna, sValor));
            // For arguments ("5", "T", "T", "T", "1") the query ends with WHERE 1 = 1 AND
            // ID_EVENTO = @ID_EVENTO AND STATUS = @STATUS ORDER BY TE_HORARIO_I, with two
            // parameters.
            return " AND " + sColumna + " = @" + sColumna;
        }
    }
}
