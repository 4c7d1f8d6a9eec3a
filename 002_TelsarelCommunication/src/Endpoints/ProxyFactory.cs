/*
 * Creates a proxy of the requested EndpointProxy type through its parameterless constructor and
 * attaches the given connection before returning it.
 */
using Telsarel.Communication.Connections;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Telsarel.Communication.Endpoints
{
	public class ProxyFactory<T> where T: EndpointProxy, new()
    {
        public T CreateProxy(Connection activeConnection)
        {
            var novelProxy = new T();
            novelProxy.Connection = activeConnection;
            return novelProxy;
        }
    }
}
