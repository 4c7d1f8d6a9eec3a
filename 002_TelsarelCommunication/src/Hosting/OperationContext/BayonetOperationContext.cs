/*
 * Keeps per-call state (request, response, user identity and required permissions) in the logical
 * call context under BAYONET_OPERATION_CONTEXT_KEY, so every read of Current along one logical
 * flow of execution sees the same instance. Current creates and stores an empty context on first
 * read, and SetRequestAuthenticationToken writes through it into the request, from which
 * OperationRequest later builds the outgoing Authorization header.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using Telsarel.Libraries.Security;

namespace Telsarel.Communication.Hosting.OperationContext
{
    [Serializable]
    public class BayonetOperationContext : MarshalByRefObject
    {
        public const string BAYONET_OPERATION_CONTEXT_KEY = "BayonetOperationContext";

        public OperationRequest Request { get; set; }

        public OperationResponse Response { get; set; }

        public int UserId { get; set; }

        public string UserName { get; set; }

        public int UserType { get; set; }

        public BayonetOperationContext()
        {
            Request = new OperationRequest();
            Response = new OperationResponse();
        }

        public static void SetRequestAuthenticationToken(Guid token)
        {
            Current.Request.SetAuthenticationToken(token);
        }

        /// <summary>
        /// Never returns null: a missing entry is replaced by a new context that is stored before
        /// returning, so later reads share it; setting null through the internal setter clears the
        /// slot and the next read starts fresh.
        /// </summary>
        public static BayonetOperationContext Current
        {
            get
            {
                var current = (BayonetOperationContext)CallContext.LogicalGetData(BAYONET_OPERATION_CONTEXT_KEY);
                if (current == null)
                {
                    current = new BayonetOperationContext();
                    CallContext.LogicalSetData(BAYONET_OPERATION_CONTEXT_KEY, current);
                    return current;
                }
                else
                {
                    return current;
                }
            }
            internal set { CallContext.LogicalSetData(BAYONET_OPERATION_CONTEXT_KEY, value); }
        }

        /// <summary>
        /// Left null by the constructor; AuthenticationHandler fills it from the method's
        /// AuthorizationAttribute.
        /// </summary>
        public List<Permission> RequiredPermissions { get; internal set; }
    }
}
