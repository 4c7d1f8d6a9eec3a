namespace Telsarel.Fortress.Libraries.Entities.Vt4.Enumerations
{
    /// <summary>
    /// Members have implicit values starting at zero, so inserting one shifts every later number;
    /// add new filters at the end.
    /// </summary>
    public enum SearchFilter
    {
        /// <summary>
        /// The search string doesn't specify a particular filter
        /// </summary>
        None,

        /// <summary>
        /// The search string will be a sale number string ("Sale#: 1234_14141_1326", for example)
        /// in the VT4-web panel search box
        /// </summary>
        SaleNumber,

        /// <summary>
        /// The search string will be a 4 alphanumeric string preceded by "Total: " ("Total: 45.36", for example)
        /// in the VT4-web panel search box
        /// </summary>
        Total,

        /// <summary>
        /// The search string will be a string preceded by "Item: " ("Item: #35", for example)
        /// in the VT4-web panel search box
        /// </summary>
        Item,

        /// <summary>
        /// Implicitly 4, following Item; it carries no documented search-string format.
        /// </summary>
        Last4,
    }
}
