using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string pServidor, string pPuerto)
        {
            ChannelFactory<T> a_Factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + pServidor + ":" + pPuerto + "/"));
            Channel = a_Factory.CreateChannel();
        }
    }
}
