// Prints the events of the sample date and the availability of its sections at each event's hour.
using GreekBusiness.Horarios;
using GreekEntidades.Horarios;

var horarios = new HorariosBusiness();
foreach (var evento in horarios.ConsultaEventos(new ParametrosHorariosEventosEntidad { Fecha = "20261213" }))
{
    Console.WriteLine(evento.TE_EVENTO);
    foreach (var seccion in horarios.ConsultaHorarios(new ParametrosHorariosEntidad { Fecha = "20261213", Hora = evento.ID_EVENTO }, "2"))
        Console.WriteLine("  " + seccion.O_DESCRI + ": " + seccion.O_NUMDIS + " of " + seccion.O_NUMTOT + " seats available");
}
