/*
 * The only member, Password, is zero, so it is also the default value.
 */
namespace Telsarel.Fortress.Libraries.Entities.Security.Enumerations
{
    public enum ValidationType
    {
        Password = 0
    }
}
