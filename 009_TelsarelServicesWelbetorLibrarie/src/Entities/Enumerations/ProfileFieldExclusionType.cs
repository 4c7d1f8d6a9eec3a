/*
 * Implicit values None 0 through Existing 3; None is the default.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    public enum ProfileFieldExclusionType
    {
        None,
        All,
        NewInstallation,
        Existing
    }
}
