/*
 * Create, retrieve, update and delete actions numbered 0 to 3; Create is the default value.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    public enum UserActivity
    {
        Create = 0,
        Retrieve = 1,
        Update = 2,
        Delete = 3
    }
}
