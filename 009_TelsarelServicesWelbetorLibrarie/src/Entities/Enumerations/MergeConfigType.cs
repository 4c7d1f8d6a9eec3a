/*
 * Implicit values Root 0, Device 1, Interface 2; Root is the default.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    public enum MergeConfigType
    {
        Root,
        Device,
        Interface
    }
}
