/*
 * Names like Eq and Equal look alike, but each member has its own value: Eq is 0 and Equal is 1.
 */
namespace Telsarel.Libraries.Databases.Filtering
{
    /// <summary>
    /// An enumeration of <see cref="Operators"/>
    /// </summary>
    public enum Operators
    {
        Eq = 0,
        Equal,
        Neq,
        NotEqual,
        Like,
        Gt,
        GreaterThan,
        Gte,
        GreaterThanOrEqual,
        Lt,
        LessThan,
        Lte,
        LessThanOrEqual,
        And,
        Or
    }
}
