using System.ServiceModel;

namespace KactusDiscovery
{
    //Canal WCF (net.tcp, sin seguridad) hacia el AppServer de Kactus en host:puerto
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string p_servidor, string p_puerto)
        {
            // Both ends must use SecurityMode.None. Host and port go into the URI exactly as
            // given, with no checks.
            ChannelFactory<T> fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + p_servidor + ":" + p_puerto + "/"));
            Channel = fabrica.CreateChannel();
        }
    }
}
