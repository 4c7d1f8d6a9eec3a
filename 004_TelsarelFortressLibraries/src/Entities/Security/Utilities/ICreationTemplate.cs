/*
 * Exposes one read-only boolean, CreateAsRoot, whose value each implementer supplies.
 */
namespace Telsarel.Fortress.Libraries.Entities.Security.Utilities
{
    public interface ICreationTemplate
    {
        bool CreateAsRoot { get; }
    }
}
