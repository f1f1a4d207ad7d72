using System.Data;
using System.Data.SqlClient;

namespace B_AdminGreek
{
    /// <summary>
    /// Runs parameterized SQL text on its own SqlConnection for the C_TBL_ classes.
    /// </summary>
    internal static class AccesoDatos
    {
        internal static DataSet TraeDataSet(string sQuery, string sConexion, params SqlParameter[] pParametros)
        {
            DataSet ds = new DataSet();
            using (SqlConnection cn = new SqlConnection(sConexion))
            using (SqlCommand cmd = new SqlCommand(sQuery, cn))
            {
                cmd.Parameters.AddRange(pParametros);
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(ds);
                }
            }
            return ds;
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the SQL returns no rows.
        /// </summary>
        internal static object Ejecuta(string sQuery, string sConexion, params SqlParameter[] pParametros)
        {
            using (SqlConnection cn = new SqlConnection(sConexion))
            using (SqlCommand cmd = new SqlCommand(sQuery, cn))
            {
                cmd.Parameters.AddRange(pParametros);
                cn.Open();
                return cmd.ExecuteScalar();
            }
        }
    }
}
