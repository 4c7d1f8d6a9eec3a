/*
 * Response statuses numbered 0 to 8; these numbers are not HTTP status codes.
 */
namespace Telsarel.Communication.Hosting.OperationContext
{
    public enum ResponseStatus
    {
        OK = 0,
        Created = 1,
        NoContent = 2,
        BadRequest = 3,
        Unauthorized = 4,
        Forbidden = 5,
        NotFound = 6,
        InternalServerError = 7,
        GatewayTimeout = 8
    }
}
