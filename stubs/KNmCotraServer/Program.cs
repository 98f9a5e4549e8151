// Plain stand-in for the Kactus KNmCotra WCF application server: it hosts IKNmCotraWCF
// on net.tcp://localhost:{port}/IKNmCotraWCF and answers each call from its input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmCotraBD.ServiceReference;

namespace KNmCotraServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var host = Iniciar(args.Length > 0 ? int.Parse(args[0]) : 8523);
            Console.WriteLine("Servidor KNmCotra en " + host.BaseAddresses[0] + "; Enter para terminar");
            Console.ReadLine();
            host.Close();
        }

        /// <summary>
        /// Abre el servicio IKNmCotraWCF en el puerto dado.
        /// </summary>
        public static ServiceHost Iniciar(int puerto)
        {
            var host = new ServiceHost(typeof(KNmCotraWCF), new Uri("net.tcp://localhost:" + puerto));
            host.AddServiceEndpoint(typeof(IKNmCotraWCF), new NetTcpBinding(SecurityMode.Transport), "IKNmCotraWCF");
            host.Open();
            return host;
        }
    }

    /// <summary>
    /// Una instancia por sesión: guarda la empresa y los paquetes de datos de la sesión.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class KNmCotraWCF : IKNmCotraWCF
    {
        private readonly Dictionary<string, object> paquetes = new Dictionary<string, object>();
        private object empresa;

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            paquetes[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object paquete;
            if (!paquetes.TryGetValue(ProviderName, out paquete))
            {
                throw new FaultException("No hay datos para el proveedor " + ProviderName);
            }
            RecsOut = Count;
            return paquete;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return ProviderName + ": " + string.Join(", ", Data);
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", paquetes.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return ProviderName + ": " + OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            OwnerData = ProviderName + ": " + CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var usuario = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (usuario == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario no informado";
                return 1;
            }
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            if (Convert.ToString(pDataIN[0]) == "")
            {
                throw new FaultException("Solicitud Generic sin método");
            }
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Console.WriteLine("Salida del programa " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(codigo => (object)("/kactus/programas/" + codigo + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (Convert.ToString(pDataIN[0]) == "")
            {
                pDataOUT = new object[0];
                pStError = "Sentencia SQL vacía";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0], empresa };
            pStError = "";
            return 0;
        }
    }
}
