/*
 * Internal to the assembly, as it has no access modifier.
 */
namespace Telsarel.Libraries.Logging
{
    enum TokenType
    {
        Wildcard,
        Prefix,
        Suffix
    }
}
