using System.ServiceModel;

namespace KactusDiscovery
{
    //Conecta con el servicio pStServicio del servidor de aplicaciones pStServidor (host:puerto):
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string pStServidor, string pStServicio)
        {
            var binding = new NetTcpBinding(SecurityMode.Transport);
            Channel = new ChannelFactory<T>(binding, new EndpointAddress("net.tcp://" + pStServidor + "/" + pStServicio)).CreateChannel();
        }
    }
}
