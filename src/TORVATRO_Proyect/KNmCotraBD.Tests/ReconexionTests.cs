/*
 * Tests how a KNmCotra client behaves when its server process dies and a new one starts on the
 * same port. Each test starts KNmCotraServer.exe under mono, logs in, then kills and restarts the
 * server. It then makes one call on the old client and checks whether the client logs in again,
 * reports the inactivity timeout, or carries the server's login error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

// El servidor en proceso y los que se inician y terminan aquí no corren a la vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmCotraBD.Tests
{
    /// <summary>
    /// El servidor corre en su propio proceso, que cada prueba termina e inicia de nuevo.
    /// </summary>
    public class ReconexionTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own port.
        /// </summary>
        private readonly int puerto = KNmCotraTests.PuertoLibre();

        private Process IniciarServidor()
        {
            // The port goes to the server as its only argument, and the executable path is quoted
            // in case the output folder contains spaces.
            var servidor = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KNmCotraServer.exe") + "\" " + puerto)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // Blocks until the server writes its first line, so the test does not connect before
            // the server listens.
            servidor.StandardOutput.ReadLine();
            return servidor;
        }

        private void TrasReiniciarElServidor(string usuario, Action<KNmCotra> llamada)
        {
            var servidor = IniciarServidor();
            var cliente = KNmCotraTests.Conectar(puerto, usuario);
            servidor.Kill();
            // Waiting for the exit makes sure the old process has released the port before a new
            // server binds it.
            servidor.WaitForExit();
            servidor = IniciarServidor();
            try
            {
                llamada(cliente);
            }
            finally
            {
                // Kills the second server even when the call's asserts fail.
                servidor.Kill();
            }
        }

        [Fact]
        public void EjecutarSQL_ReconectaEIngresaDeNuevo()
        {
            TrasReiniciarElServidor("ana", cliente =>
            {
                object datos;
                string error;
                Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
                Assert.Equal("SELECT 1", ((object[])datos)[0]);
            });
        }

        [Fact]
        public void Generic_AvisaLaInactividad()
        {
            TrasReiniciarElServidor("ana", cliente =>
            {
                object datos;
                var ex = Assert.Throws<COMException>(() => cliente.Generic(new object[] { "metodo" }, out datos));
                Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
            });
        }

        [Fact]
        public void ProgramLogin_SinConexion_DevuelveFracaso()
        {
            TrasReiniciarElServidor("ana", cliente =>
            {
                object datos;
                string error;
                Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
                Assert.NotEqual("", error);
            });
        }

        [Fact]
        public void Reconexion_ConLoginFallido_LlevaElErrorDelServidor()
        {
            TrasReiniciarElServidor("", cliente =>
            {
                object datos;
                string error;
                var ex = Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
                Assert.Equal("Usuario no informado", ex.Message);
            });
        }
    }
}
