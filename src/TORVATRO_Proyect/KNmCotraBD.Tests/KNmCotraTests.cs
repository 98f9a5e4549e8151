/*
 * xUnit tests that drive the KNmCotra client against a KNmCotraServer host opened inside the test
 * process. ServidorEnProceso opens the host once, on a free port, for the whole class. Each test
 * connects with Conectar, calls one group of operations and disposes the client. The asserts pin
 * down echoed input, state kept per connection such as stored packets and the assigned company,
 * and server faults arriving as COMException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using Xunit;

namespace KNmCotraBD.Tests
{
    public class ServidorEnProceso : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so Iniciar receives this port.
        /// </summary>
        public readonly int Puerto = KNmCotraTests.PuertoLibre();
        private readonly ServiceHost host;

        public ServidorEnProceso()
        {
            host = KNmCotraServer.Program.Iniciar(Puerto);
        }

        public void Dispose()
        {
            // xUnit disposes the fixture once, after every test of the class has run.
            host.Close();
        }
    }

    public class KNmCotraTests : IClassFixture<ServidorEnProceso>
    {
        private readonly int puerto;

        public KNmCotraTests(ServidorEnProceso servidor)
        {
            puerto = servidor.Puerto;
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused loopback port, and the listener is stopped
        /// at once so the server can bind that number.
        /// </summary>
        public static int PuertoLibre()
        {
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }

        /// <summary>
        /// The login result is not checked, so a user such as "" returns a client whose login
        /// failed, and ReconexionTests relies on that.
        /// </summary>
        public static KNmCotra Conectar(int puerto, string usuario)
        {
            var cliente = new KNmCotra();
            cliente.Set_Appserver("localhost", puerto.ToString());
            object datos;
            string error;
            cliente.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error);
            return cliente;
        }

        [Fact]
        public void ProgramLogin_DevuelveLosDatosOElError()
        {
            using (var cliente = Conectar(puerto, "ana"))
            {
                object datos;
                string error;
                // A second login on the same client with a named user gives 0 and echoes the user,
                // while an empty user gives 1 with the server's message.
                Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
                Assert.Equal(new object[] { "ana" }, datos);
                Assert.Equal(1, cliente.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
                Assert.Equal("Usuario no informado", error);
            }
        }

        [Fact]
        public void AS_ApplyUpdatesYAS_GetRecords_DevuelvenElPaquete()
        {
            using (var cliente = Conectar(puerto, "ana"))
            {
                object ownerData = "", parametros = DBNull.Value;
                int errores, registros;
                var paquete = Encoding.UTF8.GetBytes("EMPLEADOS");
                // The test expects DBNull.Value back where the server method returns null.
                Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("dspEmpleados", paquete, 0, out errores, ref ownerData));
                Assert.Equal(paquete, cliente.AS_GetRecords("dspEmpleados", -1, out registros, 0, null, ref parametros, ref ownerData));
                // parametros went out as DBNull.Value, and the test expects it to come back as an
                // empty string.
                Assert.Equal("", parametros);
                Assert.Equal("dspEmpleados", cliente.AS_GetProviderNames());
            }
        }

        [Fact]
        public void LlamadasMidas_RespondenDesdeSuEntrada()
        {
            using (var cliente = Conectar(puerto, "ana"))
            {
                object ownerData = "datos", parametros = "";
                Assert.Equal("dspEmpleados: ", cliente.AS_DataRequest("dspEmpleados", DBNull.Value));
                Assert.Equal("dspEmpleados: datos", cliente.AS_GetParams("dspEmpleados", ref ownerData));
                Assert.Equal("fila", cliente.AS_RowRequest("dspEmpleados", "fila", 0, ref ownerData));
                // AS_Execute gives its result through the ref ownerData, not as a return value.
                cliente.AS_Execute("dspEmpleados", "DELETE", ref parametros, ref ownerData);
                Assert.Equal("dspEmpleados: DELETE", ownerData);
            }
        }

        [Fact]
        public void Generic_DevuelveLosDatosYUnFalloLlegaComoCOMException()
        {
            using (var cliente = Conectar(puerto, "ana"))
            {
                object datos;
                Assert.Equal(2, cliente.Generic(new object[] { "metodo", 7 }, out datos));
                Assert.Equal(new object[] { "metodo", 7 }, datos);
                // A server fault for an empty request is expected to arrive as a COMException
                // whose Message is the server's text.
                var ex = Assert.Throws<COMException>(() => cliente.Generic(DBNull.Value, out datos));
                Assert.Equal("Solicitud Generic sin método", ex.Message);
            }
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            using (var cliente = Conectar(puerto, "ana"))
            {
                // The server shares the machine clock, so a window of one minute on either side is
                // enough.
                Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            // The host runs in this process, so the server's Console output lands in this writer.
            var salida = new StringWriter();
            var consola = Console.Out;
            Console.SetOut(salida);
            try
            {
                using (var cliente = Conectar(puerto, "ana"))
                {
                    cliente.ActualizarSalidas("NMCOTRA");
                }
            }
            finally
            {
                // The finally restores Console even when the call throws, so later tests write to
                // the real console.
                Console.SetOut(consola);
            }
            Assert.Contains("NMCOTRA", salida.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnPathPorPrograma()
        {
            using (var cliente = Conectar(puerto, "ana"))
            {
                object paths;
                cliente.BuscarPathProgramaArreglo(new object[] { "NMCOTRA", "NMEMPLE" }, "", "U", "ana", out paths);
                Assert.Equal(new object[] { "/kactus/programas/NMCOTRA.exe", "/kactus/programas/NMEMPLE.exe" }, paths);
            }
        }

        [Fact]
        public void GenerarRMT_DevuelveElResultadoDelServidor()
        {
            using (var cliente = Conectar(puerto, "ana"))
            {
                Assert.Equal(3, cliente.GenerarRMT(new object[] { "a", "b", "c" }));
            }
        }

        [Fact]
        public void EjecutarSQL_VeLaEmpresaAsignada()
        {
            using (var cliente = Conectar(puerto, "ana"))
            {
                object datos;
                string error;
                // The company is kept in the connection's server state, so it must be assigned on
                // this same client before EjecutarSQL.
                cliente.AsignaEmpresa(new object[] { "01" });
                Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
                Assert.Equal(new object[] { "SELECT 1", "01" }, datos);
            }
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            var cliente = Conectar(puerto, "ana");
            cliente.Dispose();
            // After Dispose, any call is expected to fail with COMException.
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }
    }
}
