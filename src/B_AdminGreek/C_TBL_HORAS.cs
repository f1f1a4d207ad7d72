using System.Data;
using System.Data.SqlClient;

namespace B_AdminGreek
{
    public class C_TBL_HORAS
    {
        /// <summary>
        /// The H_HORA rows of TBL_HORAS for the date, in order.
        /// </summary>
        public DataSet F_GET_TBL_HORARIOS_FECHA(string pH_FECHA, string sConexion)
        {
            string sQuery = "SELECT H_HORA FROM TBL_HORAS WHERE H_FECHA = @H_FECHA ORDER BY H_HORA";
            return AccesoDatos.TraeDataSet(sQuery, sConexion, new SqlParameter("@H_FECHA", pH_FECHA));
        }
    }
}
