using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Telsarel.Communication.Hosting.Rest.Cors
{
    /// <summary>
    /// Wraps the operation's invoker in a CorsOptionsRequestInvoker, so a CORS pre-flight for the
    /// operation is answered without running it.
    /// </summary>
    public class CorsOperationBehavior : IOperationBehavior
    {
        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            dispatchOperation.Invoker = new CorsOptionsRequestInvoker(dispatchOperation.Invoker)
            {
                OperationName = operationDescription.Name
            };
        }

        public void Validate(OperationDescription operationDescription)
        {
        }
    }
}
