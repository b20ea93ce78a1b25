// Hace la parte del cliente Delphi MIDAS: crea KNmTurtr y lo llama por IKNmTurtr e IAppServer.
// Uso: dotnet run --project example -- SERVIDOR PUERTO USUARIO
using System;
using Midas;
using KNmTurtrBD;

namespace Ejemplo
{
    /// <summary>
    /// Runs as a console client of the application server: it logs in, creates and fills a table,
    /// and prints its rows and the server time.
    /// </summary>
    class Program
    {
        static void Main(string[] pArgs)
        {
            KNmTurtr a_Servidor = new KNmTurtr();
            IKNmTurtr a_Kactus = a_Servidor;
            IAppServer a_AppServer = a_Servidor;
            object a_DataOut;
            string a_Error;

            // The server and port come from the first two arguments, and the user from the third;
            // with fewer than three arguments, indexing pArgs throws IndexOutOfRangeException.
            a_Kactus.Set_Appserver(pArgs[0], pArgs[1]);
            // A result of 1 means the login was refused, and a_Error holds the reason.
            if (a_Kactus.ProgramLogin(new object[] { pArgs[2] }, out a_DataOut, out a_Error) == 1)
            {
                Console.WriteLine(a_Error);
                return;
            }

            a_Kactus.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS EMPLEADOS (CODIGO, NOMBRE)" }, out a_DataOut, out a_Error);
            // Element 0 is the SQL text and the later elements bind the ? marks in order, so this
            // inserts the rows (1, Ana) and (2, Luis).
            a_Kactus.EjecutarSQL(new object[] { "INSERT INTO EMPLEADOS VALUES (?, ?), (?, ?)", 1, "Ana", 2, "Luis" }, out a_DataOut, out a_Error);

            int a_Registros;
            // The tests expect Count -1, a null CommandText and DBNull params to return every row
            // of the named table.
            object a_Params = DBNull.Value;
            object a_OwnerData = null;
            // Each returned row is an object[] of column values, which string.Join prints
            // separated by spaces.
            foreach (object[] a_Fila in (object[])a_AppServer.AS_GetRecords("EMPLEADOS", -1, out a_Registros, 0, null, ref a_Params, ref a_OwnerData))
            {
                Console.WriteLine(string.Join(" ", a_Fila));
            }
            Console.WriteLine(a_Kactus.BuscarFechaServidor());
            a_Servidor.Dispose();
        }
    }
}
