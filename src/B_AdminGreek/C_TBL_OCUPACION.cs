/*
 * Writes TBL_OCUPACION through AccesoDatos.Ejecuta. One method rewrites the occupied, available
 * and blocked counters and the seat positions of an existing row found by its ID. The other
 * inserts a full row and reads back its identity in the same batch. Every value is passed as a
 * text parameter, so the database does the conversion.
 */
using System;
using System.Data.SqlClient;

namespace B_AdminGreek
{
    public class C_TBL_OCUPACION
    {
        /// <summary>
        /// Writes the counters and the seat positions of one TBL_OCUPACION row.
        /// </summary>
        public void F_SET_UPDATE_TBL_OCUPACION_SELECCION(string pID_OCUPACION, string pU_OCUPADOS, string pU_DISPONIBLES, string pU_BLOQUEADOS,
            string pO_POSICION, string sConexion)
        {
            string sQuery = "UPDATE TBL_OCUPACION SET U_OCUPADOS = @U_OCUPADOS, U_DISPONIBLES = @U_DISPONIBLES,"
                + " U_BLOQUEADOS = @U_BLOQUEADOS, O_POSICION = @O_POSICION WHERE ID_OCUPACION = @ID_OCUPACION";

            // The scalar result is ignored here, and an ID that matches no row updates nothing and
            // raises no error.
            AccesoDatos.Ejecuta(sQuery, sConexion, new SqlParameter("@U_OCUPADOS", pU_OCUPADOS), new SqlParameter("@U_DISPONIBLES", pU_DISPONIBLES),
                new SqlParameter("@U_BLOQUEADOS", pU_BLOQUEADOS), new SqlParameter("@O_POSICION", pO_POSICION), new SqlParameter("@ID_OCUPACION", pID_OCUPACION));
        }

        /// <summary>
        /// Inserts a TBL_OCUPACION row and returns its new ID_OCUPACION as text.
        /// </summary>
        public string F_SET_INSERT_TBL_OCUPACION(string pO_FECHA, string pO_HORA, string pID_UBICACION, string pU_TOTAL, string pU_OCUPADOS,
            string pU_DISPONIBLES, string pU_BLOQUEADOS, string pO_POSICION, string pO_USUARIO, string sConexion)
        {
            string sQuery = "INSERT INTO TBL_OCUPACION (O_FECHA, O_HORA, ID_UBICACION, U_TOTAL, U_OCUPADOS, U_DISPONIBLES, U_BLOQUEADOS, O_POSICION, O_USUARIO)"
                + " VALUES (@O_FECHA, @O_HORA, @ID_UBICACION, @U_TOTAL, @U_OCUPADOS, @U_DISPONIBLES, @U_BLOQUEADOS, @O_POSICION, @O_USUARIO);"
                + " SELECT SCOPE_IDENTITY()";

            // Convert.ToString turns the numeric identity into text, for example 42 gives "42"; a
            // null result would give an empty string.
            return Convert.ToString(AccesoDatos.Ejecuta(sQuery, sConexion, new SqlParameter("@O_FECHA", pO_FECHA), new SqlParameter("@O_HORA", pO_HORA),
                new SqlParameter("@ID_UBICACION", pID_UBICACION), new SqlParameter("@U_TOTAL", pU_TOTAL), new SqlParameter("@U_OCUPADOS", pU_OCUPADOS),
                new SqlParameter("@U_DISPONIBLES", pU_DISPONIBLES), new SqlParameter("@U_BLOQUEADOS", pU_BLOQUEADOS),
                new SqlParameter("@O_POSICION", pO_POSICION), new SqlParameter("@O_USUARIO", pO_USUARIO)));
        }
    }
}
