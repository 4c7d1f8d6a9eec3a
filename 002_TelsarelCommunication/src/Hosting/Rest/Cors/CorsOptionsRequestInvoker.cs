/*
 * Wraps a WCF operation invoker so that CORS pre-flight requests are answered without running the
 * operation, while other requests go to the wrapped invoker. The sync path and both async steps
 * first call CorsMethodOverrideBehavior.IsCorsPreflightRequest. On a pre-flight they return null
 * and null outputs; otherwise they delegate unchanged.
 */
using System;
using System.Diagnostics;
using System.ServiceModel.Dispatcher;
using System.Threading.Tasks;
 
namespace Telsarel.Communication.Hosting.Rest.Cors
{
    public class CorsOptionsRequestInvoker : IOperationInvoker
    {
        public IOperationInvoker DefaultInvoker { get; set; }
        public string OperationName { get; set; }
        /// <summary>
        /// Mirrors the wrapped invoker, so WCF takes the same sync or async path it would have
        /// taken without the wrapper.
        /// </summary>
        public bool IsSynchronous => DefaultInvoker.IsSynchronous;
 
        public CorsOptionsRequestInvoker(IOperationInvoker defaultInvoker)
        {
            DefaultInvoker = defaultInvoker;
        }
 
        public object[] AllocateInputs()
        {
            return DefaultInvoker.AllocateInputs();
        }
 
        public object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Verbose, 0, "Checking to see if this is a CORS pre-flight request");
            if (CorsMethodOverrideBehavior.IsCorsPreflightRequest())
            {
                TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Verbose, 0, "This is a pre-flight request.");
                outputs = null;
                return null;
            }
            return DefaultInvoker.Invoke(instance, inputs, out outputs);
        }
 
        public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
        {
            if (CorsMethodOverrideBehavior.IsCorsPreflightRequest())
            {
                // A completed task satisfies the IAsyncResult contract, so the wrapped InvokeBegin
                // is skipped and the callback is not called. InvokeEnd repeats the same check, so
                // the wrapped InvokeEnd is skipped on a pre-flight as well.
                return Task.CompletedTask;
            }
            return DefaultInvoker.InvokeBegin(instance, inputs, callback, state);
        }
 
        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
        {
            if (CorsMethodOverrideBehavior.IsCorsPreflightRequest())
            {
                outputs = null;
                return null;
            }
            return DefaultInvoker.InvokeEnd(instance, out outputs, result);
        }
    }
}
