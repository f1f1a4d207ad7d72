using System;
using System.Threading;

namespace StubsGreek
{
    /// <summary>
    /// Starts the SQL Server stand-in on 127.0.0.1:1433 with the SQL files named on the command line,
    /// then the availability service stand-in on port 5080.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            new ServidorSql(args).Inicia(1433);
            new ServidorDisponibilidad().Inicia("http://*:5080/");
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:1433, availability service stand-in on port 5080");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
