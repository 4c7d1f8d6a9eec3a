namespace Telsarel.Libraries.Databases.Filtering
{
    /// <summary>
    /// An enumeration of <see cref="TypeHint"/>
    /// </summary>
    public enum TypeHint
    {
        /// <summary>
        /// Several members are aliases, Number/Integer/Decimal and Bool/Boolean, each with its own
        /// numeric value.
        /// </summary>
        String,
        Guid,
        Number,
        Integer,
        Decimal,
        Version,
        DateTime,
        Bool,
        Boolean
    }
}
