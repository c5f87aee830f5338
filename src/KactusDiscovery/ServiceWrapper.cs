/*
 * Creates a WCF client channel for contract T over net.tcp with security turned off; the
 * constructor builds it once and Channel hands it out unchanged.
 */
using System.ServiceModel;

namespace KactusDiscovery
{
    // Abre el canal WCF del contrato T en net.tcp://{servidor}:{puerto}/{T sin su I inicial}.
    public class ServiceWrapper<T>
    {
        private T g_channel;

        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            string _servicio = typeof(T).Name;
            if (_servicio.StartsWith("I"))
            {
                _servicio = _servicio.Substring(1);
            }
            EndpointAddress _direccion = new EndpointAddress("net.tcp://" + pStServidor + ":" + pStPuerto + "/" + _servicio);
            ChannelFactory<T> _factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), _direccion);
            g_channel = _factory.CreateChannel();
        }

        public T Channel
        {
            get { return g_channel; }
        }
    }
}
