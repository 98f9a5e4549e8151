using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal WCF hacia el servidor de aplicaciones Kactus.
    /// </summary>
    /// <typeparam name="T">Contrato del servicio; su nombre es la ruta del servicio.</typeparam>
    public class ServiceWrapper<T>
    {
        /// <param name="pStServidor">Nombre del equipo del servidor de aplicaciones.</param>
        /// <param name="pStPuerto">Puerto del servidor de aplicaciones.</param>
        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            var address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", pStServidor, pStPuerto, typeof(T).Name));
            // Transport security must match the server's binding, or the connection fails.
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), address).CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
