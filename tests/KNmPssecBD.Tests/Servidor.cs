using KNmPssecBD;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace KNmPssecBD.Tests
{
    //Arranca el stand-in del AppServer (stubs/AppServer) bajo Mono en un puerto libre de loopback
    public class Servidor : IDisposable
    {
        public readonly string Puerto;
        readonly List<string> g_lineas = new List<string>();
        Process g_proceso;

        public Servidor()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Iniciar();
        }

        void Iniciar()
        {
            string exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
                "../../../../../stubs/AppServer/bin/Debug/net48/AppServer.exe"));
            g_proceso = Process.Start(new ProcessStartInfo("mono", exe + " " + Puerto) { RedirectStandardOutput = true });
            // A local copy keeps the reader task on the process it started, even after Reiniciar
            // replaces g_proceso.
            Process proceso = g_proceso;
            Task.Run(() =>
            {
                string linea;
                while ((linea = proceso.StandardOutput.ReadLine()) != null)
                    lock (g_lineas)
                        g_lineas.Add(linea);
            });
            Assert.True(Recibio("AppServer escuchando en el puerto " + Puerto), "el AppServer no arranco");
        }

        //Espera a que el stand-in imprima la linea de una llamada recibida
        public bool Recibio(string p_linea)
        {
            // Matching is on whole lines, and the result is false once 30 seconds pass without a
            // match.
            return SpinWait.SpinUntil(() => { lock (g_lineas) return g_lineas.Contains(p_linea); }, 30000);
        }

        public void Reiniciar()
        {
            Dispose();
            // Old lines are cleared so they cannot satisfy a later Recibio meant for the new
            // process.
            lock (g_lineas)
                g_lineas.Clear();
            Iniciar();
        }

        public KNmPssec Cliente()
        {
            KNmPssec knm = new KNmPssec();
            knm.Set_Appserver("localhost", Puerto);
            return knm;
        }

        public KNmPssec Logueado(string p_usuario = "ADMIN")
        {
            KNmPssec knm = Cliente();
            object salida;
            string error;
            // The login result is ignored, which lets tests pass an empty user to set up a
            // rejected session.
            knm.ProgramLogin(new object[] { p_usuario }, out salida, out error);
            return knm;
        }

        public void Dispose()
        {
            g_proceso.Kill();
            g_proceso.WaitForExit();
        }
    }
}
