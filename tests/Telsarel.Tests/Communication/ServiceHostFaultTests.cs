/*
 * Checks how a service method's exception becomes a fault reply. Each exception type is wrapped in
 * TargetInvocationException and passed by reflection to the private static HandleServiceException.
 * The reply must be flagged as a fault whose ServiceFault has the matching FaultType and the
 * exception's message. InvalidOperationException, which is not one of the service exceptions, must
 * map to Unknown.
 */
using System;
using System.Reflection;
using Telsarel.Communication.Hosting;
using Telsarel.Communication.Hosting.Exceptions;
using Telsarel.Communication.Messaging;
using Telsarel.Communication.Messaging.Serializers;
using Xunit;

namespace Telsarel.Tests.Communication
{
    public class ServiceHostFaultTests
    {
        [Theory]
        [InlineData(typeof(BadRequestException), FaultType.Argument)]
        [InlineData(typeof(UnauthorizedException), FaultType.Authentication)]
        [InlineData(typeof(ForbiddenException), FaultType.Access)]
        [InlineData(typeof(NotFoundException), FaultType.NotFound)]
        [InlineData(typeof(UnprocessableEntityException), FaultType.UnprocessableEntity)]
        [InlineData(typeof(ConflictException), FaultType.Conflict)]
        [InlineData(typeof(InvalidOperationException), FaultType.Unknown)]
        public void Service_exception_becomes_fault_of_its_type(Type exceptionType, FaultType expected)
        {
            // A service method's exception reaches the host wrapped by MethodInfo.Invoke.
            var thrown = new TargetInvocationException((Exception)Activator.CreateInstance(exceptionType, "why"));
            var response = new Message();
            // The method is private, so it is found by name and binding flags. ServiceHost<object>
            // serves because a static method needs no service instance.
            typeof(ServiceHost<object>)
                .GetMethod("HandleServiceException", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { "Op", response, thrown });

            Assert.True(response.IsFault);
            var fault = new DefaultSerializer().Deserialize<ServiceFault>(response.Content);
            Assert.Equal(expected, fault.Type);
            Assert.Equal("why", fault.Message);
        }
    }
}
