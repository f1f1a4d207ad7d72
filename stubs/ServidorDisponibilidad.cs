// Stand-in for the availability service (ApiAdminGreek/api/Disponibilidad), which cannot be had on
// these machines: an HttpListener that answers the three GET routes ConsultaHorarios calls with
// JSON computed from the database through HorariosBusiness. Requests reach it as an HTTP proxy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using GreekBusiness.Horarios;
using GreekEntidades.Horarios;
using Newtonsoft.Json;

namespace StubsGreek
{
    public class ServidorDisponibilidad
    {
        readonly HorariosBusiness Horarios = new HorariosBusiness();

        public void Inicia(string sPrefijo)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(sPrefijo);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext contexto = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Atiende(contexto));
                }
            }) { IsBackground = true }.Start();
        }

        void Atiende(HttpListenerContext contexto)
        {
            ParametrosHorariosEntidad pBusqueda = new ParametrosHorariosEntidad
            {
                Fecha = contexto.Request.QueryString["pFecha"],
                Hora = contexto.Request.QueryString["pHora"],
                Seccion = contexto.Request.QueryString["pSeccion"]
            };
            List<HorariosEntidad> list = null;
            try
            {
                switch (contexto.Request.Url.AbsolutePath)
                {
                    case "/ApiAdminGreek/api/Disponibilidad/DisponibilidadFechaHora":
                        // One entry per hour of the date, its seats summed over the sections.
                        list = (from h in Horarios.ConsultaHorarios_(pBusqueda, "1")
                                let secciones = Horarios.ConsultaSecciones(new ParametrosHorariosEntidad { Fecha = pBusqueda.Fecha, Hora = h.O_HORA }, "2")
                                select new HorariosEntidad
                                {
                                    O_HORA = h.O_HORA,
                                    O_NUMTOT = secciones.Sum(s => s.O_NUMTOT),
                                    O_NUMOCU = secciones.Sum(s => s.O_NUMOCU),
                                    O_NUMDIS = secciones.Sum(s => s.O_NUMDIS)
                                }).ToList();
                        break;
                    case "/ApiAdminGreek/api/Disponibilidad/DisponibilidadFechaHoraSeccion":
                        list = Horarios.ConsultaSecciones(pBusqueda, "2");
                        break;
                    case "/ApiAdminGreek/api/Disponibilidad/DetalleFechaHoraSeccion":
                        list = Horarios.ConsultaUbicacion(pBusqueda, "3");
                        break;
                }
                contexto.Response.StatusCode = list == null ? 404 : 200;
            }
            catch (Exception err)
            {
                contexto.Response.StatusCode = 500;
                Console.Error.WriteLine("ServidorDisponibilidad: " + err.Message);
            }
            byte[] respuesta = Encoding.UTF8.GetBytes(list == null ? "" : JsonConvert.SerializeObject(list));
            contexto.Response.ContentType = "application/json";
            contexto.Response.OutputStream.Write(respuesta, 0, respuesta.Length);
            contexto.Response.Close();
        }
    }
}
