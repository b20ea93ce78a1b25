using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        // valueA: servidor de aplicaciones, valueB: puerto
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> a_Factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/"));
            Channel = a_Factory.CreateChannel();
        }
    }
}
