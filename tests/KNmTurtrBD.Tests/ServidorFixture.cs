/*
 * Picks a free loopback port once and then runs the substitute server under mono on it. Iniciar
 * and Dispose can be called again to restart the server on the same port, which the session-loss
 * test relies on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KNmTurtrBD.Tests
{
    // Arranca el servidor sustituto (stubs/KNmTurtrWCF) con mono en un puerto libre de localhost
    public class ServidorFixture : IDisposable
    {
        public string Puerto { get; private set; }

        private Process g_Proceso;

        public ServidorFixture()
        {
            TcpListener a_Libre = new TcpListener(IPAddress.Loopback, 0);
            a_Libre.Start();
            Puerto = ((IPEndPoint)a_Libre.LocalEndpoint).Port.ToString();
            a_Libre.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            string a_Exe = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/KNmTurtrWCF/bin/Debug/net48/KNmTurtrWCF.exe");
            ProcessStartInfo a_Inicio = new ProcessStartInfo("mono", "\"" + Path.GetFullPath(a_Exe) + "\" " + Puerto);
            a_Inicio.RedirectStandardOutput = true;
            g_Proceso = Process.Start(a_Inicio);
            // Blocks until the server prints its first line, which it does only after its host is
            // open, so tests never connect too early.
            g_Proceso.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            g_Proceso.Kill();
            g_Proceso.WaitForExit();
        }
    }
}
