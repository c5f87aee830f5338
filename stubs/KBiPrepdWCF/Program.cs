// Stand-in for the host of the KBiPrepdWCF back-end service: opens it on net.tcp on this machine.
using System;
using System.ServiceModel;
using System.Threading;
using KBiPrepdBD.ServiceReference;

namespace KBiPrepdWCF
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int _puerto = args.Length > 0 ? int.Parse(args[0]) : 8090;
            ServiceHost _host = Abrir(_puerto);
            Console.WriteLine("KBiPrepdWCF escucha en " + _host.BaseAddresses[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(int pPuerto)
        {
            Uri _direccion = new Uri("net.tcp://localhost:" + pPuerto + "/KBiPrepdWCF");
            ServiceHost _host = new ServiceHost(typeof(KBiPrepdWCF), _direccion);
            _host.AddServiceEndpoint(typeof(IKBiPrepdWCF), new NetTcpBinding(SecurityMode.None), _direccion);
            _host.Open();
            return _host;
        }
    }
}
