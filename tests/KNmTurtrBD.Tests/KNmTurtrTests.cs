/*
 * Integration tests that drive KNmTurtr over net.tcp against the substitute server started by
 * ServidorFixture, with one server process shared by every test in this class. Most tests connect
 * through Conectar, then check one IKNmTurtr or IAppServer call by its rows, out values or
 * COMException. The server keeps a single in-memory database for the life of its process, so
 * tables created by one test stay visible to later tests, and each test uses its own table names.
 * The session-loss test restarts the server through the shared fixture and starts it again at its
 * end.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmTurtrBD.Tests
{
    public class KNmTurtrTests : IClassFixture<ServidorFixture>
    {
        private ServidorFixture g_Servidor;
        /// <summary>
        /// xUnit builds a new instance for each test, so this starts as null each time; it is
        /// passed by ref to the IAppServer calls but never checked.
        /// </summary>
        private object g_OwnerData;

        /// <summary>
        /// xUnit injects the single ServidorFixture that all tests of this class share.
        /// </summary>
        public KNmTurtrTests(ServidorFixture pServidor)
        {
            g_Servidor = pServidor;
        }

        // Se une como el cliente Delphi: Set_Appserver y luego ProgramLogin
        private KNmTurtr Conectar()
        {
            KNmTurtr a_Kactus = new KNmTurtr();
            a_Kactus.Set_Appserver("localhost", g_Servidor.Puerto);
            object a_DataOut;
            string a_Error;
            Assert.Equal(0, a_Kactus.ProgramLogin(new object[] { "ana" }, out a_DataOut, out a_Error));
            // A successful login is expected to echo the user name back as the only element of
            // DataOut.
            Assert.Equal(new object[] { "ana" }, a_DataOut);
            return a_Kactus;
        }

        /// <summary>
        /// Checks that the call returned 0 and hands back the rows; values after the SQL text bind
        /// the ? marks in order.
        /// </summary>
        private static object[] Sql(KNmTurtr pKactus, params object[] pDataIN)
        {
            object a_DataOut;
            string a_Error;
            Assert.Equal(0, pKactus.EjecutarSQL(pDataIN, out a_DataOut, out a_Error));
            return (object[])a_DataOut;
        }

        [Fact]
        public void SetAppserver_AbreElCanal_YBuscarFechaServidorDaLaFechaDelServidor()
        {
            using KNmTurtr a_Kactus = new KNmTurtr();
            a_Kactus.Set_Appserver("localhost", g_Servidor.Puerto);
            // Both test and server read the same machine clock, so a one-minute window on each
            // side absorbs the round trip.
            Assert.InRange(a_Kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramLogin_UsuarioVacioYServidorInalcanzable()
        {
            using KNmTurtr a_Kactus = new KNmTurtr();
            object a_DataOut;
            string a_Error;
            a_Kactus.Set_Appserver("localhost", g_Servidor.Puerto);
            // An empty user name is refused with 1 and the server's message.
            Assert.Equal(1, a_Kactus.ProgramLogin(new object[] { "" }, out a_DataOut, out a_Error));
            Assert.Equal("Usuario no válido", a_Error);

            // Nothing is expected to listen on port 1.
            a_Kactus.Set_Appserver("localhost", "1");
            // An unreachable server is expected to still give 0, with the endpoint address in the
            // error text.
            Assert.Equal(0, a_Kactus.ProgramLogin(new object[] { "ana" }, out a_DataOut, out a_Error));
            Assert.Contains("net.tcp://localhost:1/", a_Error);
        }

        [Fact]
        public void EjecutarSQL_Y_AS_GetRecords_DevuelvenLasFilas()
        {
            using KNmTurtr a_Kactus = Conectar();
            Sql(a_Kactus, "CREATE TABLE REGISTROS (CODIGO, NOMBRE)");
            Sql(a_Kactus, "INSERT INTO REGISTROS VALUES (?, ?), (?, ?)", 1, "Ana", 2, "Luis");
            int a_RecsOut;
            object a_Params = DBNull.Value;
            object a_Filas = a_Kactus.AS_GetRecords("REGISTROS", -1, out a_RecsOut, 0, null, ref a_Params, ref g_OwnerData);
            // SQLite returns integer columns as Int64, so the inserted 1 and 2 come back as 1L and
            // 2L.
            Assert.Equal(new object[] { new object[] { 1L, "Ana" }, new object[] { 2L, "Luis" } }, a_Filas);
            Assert.Equal(2, a_RecsOut);

            // A single scalar Params binds the one ? mark; Count 5 is only an upper bound, and one
            // row matches.
            a_Params = 2;
            a_Filas = a_Kactus.AS_GetRecords("", 5, out a_RecsOut, 0, "SELECT NOMBRE FROM REGISTROS WHERE CODIGO = ?", ref a_Params, ref g_OwnerData);
            Assert.Equal(new object[] { new object[] { "Luis" } }, a_Filas);
            // After the call, Params is expected to come back as an empty string.
            Assert.Equal("", a_Params);
        }

        [Fact]
        public void EjecutarSQL_ConErrorDaUnoYElMensaje()
        {
            object a_DataOut;
            string a_Error;
            using KNmTurtr a_Kactus = Conectar();
            Assert.Equal(1, a_Kactus.EjecutarSQL(new object[] { "SELECT * FROM NO_EXISTE" }, out a_DataOut, out a_Error));
            Assert.Contains("NO_EXISTE", a_Error);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertaYDevuelveDBNull()
        {
            using KNmTurtr a_Kactus = Conectar();
            Sql(a_Kactus, "CREATE TABLE CAMBIOS (CODIGO, NOMBRE)");
            int a_Errores;
            object a_Delta = new object[] { new object[] { 1, "Ana" } };
            // MaxErrors -1 sets no error limit; a delta whose rows all insert is expected to give
            // DBNull.Value and ErrorCount 0.
            Assert.Equal(DBNull.Value, a_Kactus.AS_ApplyUpdates("CAMBIOS", a_Delta, -1, out a_Errores, ref g_OwnerData));
            Assert.Equal(0, a_Errores);
            Assert.Equal(new object[] { new object[] { 1L, "Ana" } }, Sql(a_Kactus, "SELECT * FROM CAMBIOS"));
        }

        [Fact]
        public void AS_DataRequest_DevuelveElPrimerValor()
        {
            using KNmTurtr a_Kactus = Conectar();
            Assert.Equal("Ana", a_Kactus.AS_DataRequest("", new object[] { "SELECT ?", "Ana" }));
            // With DBNull as Data, no query runs and the result is null.
            Assert.Null(a_Kactus.AS_DataRequest("", DBNull.Value));
        }

        [Fact]
        public void AS_GetProviderNames_Y_AS_GetParams_DescribenLasTablas()
        {
            using KNmTurtr a_Kactus = Conectar();
            Assert.Contains("PROGRAMAS,RMT,SALIDAS", (string)a_Kactus.AS_GetProviderNames());
            // AS_GetParams gives the column names of the table in declaration order.
            Assert.Equal(new object[] { "PROGRAMA", "USUARIO", "EMPRESA" }, a_Kactus.AS_GetParams("SALIDAS", ref g_OwnerData));
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFila()
        {
            using KNmTurtr a_Kactus = Conectar();
            Sql(a_Kactus, "CREATE TABLE FILAS (NOMBRE)");
            Sql(a_Kactus, "INSERT INTO FILAS VALUES ('Ana'), ('Luis')");
            // In a new table the rows get rowids 1 and 2 in insert order, so rowid 2 is Luis.
            Assert.Equal(new object[] { "Luis" }, a_Kactus.AS_RowRequest("FILAS", 2, 0, ref g_OwnerData));
        }

        [Fact]
        public void AS_Execute_DevuelveLasFilasEnParams()
        {
            object a_Params = new object[] { 21 };
            using KNmTurtr a_Kactus = Conectar();
            a_Kactus.AS_Execute("", "SELECT ? * 2", ref a_Params, ref g_OwnerData);
            // The result rows come back through Params, and 21 * 2 arrives as the Int64 42L.
            Assert.Equal(new object[] { new object[] { 42L } }, a_Params);
        }

        [Fact]
        public void Generic_DevuelveLasFilas_Y_ConErrorLanzaCOMException()
        {
            using KNmTurtr a_Kactus = Conectar();
            object a_DataOut;
            // Generic returns the row count, here 1, with the rows in DataOut.
            Assert.Equal(1, a_Kactus.Generic(new object[] { "SELECT ?", "Ana" }, out a_DataOut));
            Assert.Equal(new object[] { new object[] { "Ana" } }, a_DataOut);
            Assert.Equal(0, a_Kactus.Generic(DBNull.Value, out a_DataOut));

            // Unlike EjecutarSQL, which returns 1 with the message, Generic surfaces an SQL error
            // as a COMException.
            COMException a_Error = Assert.Throws<COMException>(() => a_Kactus.Generic(new object[] { "SELECT * FROM NO_EXISTE" }, out a_DataOut));
            Assert.Contains("NO_EXISTE", a_Error.Message);
        }

        [Fact]
        public void AsignaEmpresa_Y_ActualizarSalidas_GuardanLaSalida()
        {
            using KNmTurtr a_Kactus = Conectar();
            a_Kactus.AsignaEmpresa(new object[] { "EMP1" });
            a_Kactus.ActualizarSalidas("PROG1");
            // The stored row combines the program code, the logged-in user ana and the company set
            // just before.
            Assert.Equal(new object[] { new object[] { "PROG1", "ana", "EMP1" } }, Sql(a_Kactus, "SELECT * FROM SALIDAS WHERE PROGRAMA = 'PROG1'"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DaLaRutaDeCadaPrograma()
        {
            using KNmTurtr a_Kactus = Conectar();
            Sql(a_Kactus, "INSERT INTO PROGRAMAS VALUES ('P1', '/ruta/p1')");
            object a_DataOut;
            a_Kactus.BuscarPathProgramaArreglo(new object[] { "P1", "P9" }, "-x", "A", "ana", out a_DataOut);
            // A known code gets its path plus a space and the parameters; an unknown code gives an
            // empty string.
            Assert.Equal(new object[] { "/ruta/p1 -x", "" }, a_DataOut);
        }

        [Fact]
        public void GenerarRMT_GuardaLosDatosYDevuelveElId()
        {
            using KNmTurtr a_Kactus = Conectar();
            int a_Id = a_Kactus.GenerarRMT(new object[] { "a", "b" });
            // The data elements are stored joined by commas, and the returned id finds that row.
            Assert.Equal(new object[] { new object[] { "ana", "a,b" } }, Sql(a_Kactus, "SELECT USUARIO, DATOS FROM RMT WHERE ID = ?", a_Id));
        }

        [Fact]
        public void SinProgramLogin_LanzaCOMExceptionSesionNoIniciada()
        {
            using KNmTurtr a_Kactus = new KNmTurtr();
            a_Kactus.Set_Appserver("localhost", g_Servidor.Puerto);
            // Without ProgramLogin, the server's refusal text becomes the COMException message.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => a_Kactus.AS_GetProviderNames()).Message);
        }

        [Fact]
        public void SesionPerdida_SoloReconectanLasLlamadasQueLoHacen()
        {
            using KNmTurtr a_Kactus = Conectar();
            // Restarting the server drops its session and its in-memory database while the client
            // keeps its old channel.
            g_Servidor.Dispose();
            g_Servidor.Iniciar();

            // The first call after the restart is expected to fail with a CommunicationException
            // text carrying the inactivity timeout message.
            string a_Mensaje = Assert.Throws<COMException>(() => a_Kactus.BuscarFechaServidor()).Message;
            Assert.Contains("CommunicationException", a_Mensaje);
            Assert.Contains("El tiempo de inactividad ha sido superado", a_Mensaje);
            // AS_GetProviderNames is expected to log in again and succeed on the restarted server.
            Assert.Contains("PROGRAMAS", (string)a_Kactus.AS_GetProviderNames());

            // Si el nuevo login no llega al servidor, no se reintenta sin sesión
            g_Servidor.Dispose();
            // With the server stopped, the renewed login fails, and the message is expected to
            // name the endpoint address.
            Assert.Contains("net.tcp://localhost:" + g_Servidor.Puerto, Assert.Throws<COMException>(() => a_Kactus.AS_GetProviderNames()).Message);
            // Restarted so that later tests sharing the fixture still find a server.
            g_Servidor.Iniciar();
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmTurtr a_Cerrado = Conectar();
            a_Cerrado.Dispose();
            // Once disposed, any further call is expected to throw COMException.
            Assert.Throws<COMException>(() => a_Cerrado.AS_GetProviderNames());
        }
    }
}
