using System.ServiceModel;

namespace KactusDiscovery
{
    //Conecta con el servicio valueB del servidor de aplicaciones valueA (host:puerto):
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var binding = new NetTcpBinding(SecurityMode.Transport);
            Channel = new ChannelFactory<T>(binding, new EndpointAddress("net.tcp://" + valueA + "/" + valueB)).CreateChannel();
        }
    }
}
