using System;
using System.Data;
using System.IO;

namespace FuncionesGenerales10
{
    public class Formateo
    {
    }

    public class Operaciones_SQL
    {
    }

    public class FuncionesArchivosLog
    {
        /// <summary>
        /// Appends sTexto as one line to Logs/sSistema_sArchivo_yyyyMMdd.log beside the program.
        /// </summary>
        public void EnviaTextoLog(string sTexto, string sSistema, string sArchivo)
        {
            string sCarpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            Directory.CreateDirectory(sCarpeta);
            File.AppendAllText(Path.Combine(sCarpeta, sSistema + "_" + sArchivo + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                sTexto + Environment.NewLine);
        }
    }

    public class Validaciones
    {
        /// <summary>
        /// True when the DataSet holds table iTabla and that table has rows.
        /// </summary>
        public bool ExisteInfoEnDATASET(DataSet ds, int iTabla)
        {
            return ds != null && ds.Tables.Count > iTabla && ds.Tables[iTabla].Rows.Count > 0;
        }
    }
}
