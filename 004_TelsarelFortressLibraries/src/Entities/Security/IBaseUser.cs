/*
 * Minimal user shape: integer id, user type and business entity id, each readable and settable.
 */
using Telsarel.Fortress.Libraries.Entities.Enumerations;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    public interface IBaseUser
    {
        int Id { get; set; }

        UserType UserType { get; set; }

        int BusinessEntityId { get; set; }
    }
}
