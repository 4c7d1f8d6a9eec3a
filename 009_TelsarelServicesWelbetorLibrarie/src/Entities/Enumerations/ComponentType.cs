/*
 * Component kinds Utg and Engine; Unknown, zero, is the default.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    public enum ComponentType
    {
        Unknown = 0,

        Utg         = 1,
        Engine      = 2,
    }
}
