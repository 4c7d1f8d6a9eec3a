/*
 * Pages an in-memory or queryable sequence. The shared implementation normalizes the paging
 * parameters and checks that the sort column is a plain property path. It then orders the sequence
 * with a dynamic LINQ OrderBy string, and finally skips and takes one page. Both GetPage overloads
 * run the same path; the IQueryable overload re-wraps the resulting sequence with AsQueryable.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Dynamic.Core.Exceptions;
using System.Text.RegularExpressions;

namespace Telsarel.Libraries.Collections
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Accepts a dotted identifier path, optionally followed by a direction word, with case
        /// ignored; for example "Customer.Name desc" matches. Parentheses, quotes and operators
        /// fail.
        /// </summary>
        private static readonly Regex SortItemPattern = new Regex(@"^[\p{L}_]\w*(\.[\p{L}_]\w*)*(\s+(asc|ascending|desc|descending))?$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Every comma-separated part must match after trimming. "Name, Id desc" passes, while
        /// "Name," fails because its empty last part does not match.
        /// </summary>
        private static bool IsSortExpression(string sortColumn) =>
            sortColumn.Split(',').All(part => SortItemPattern.IsMatch(part.Trim()));
       /// <summary>
       /// A simple extension method to "page" a collection using paging parameters. It uses System.Linq.Dynamic.
       /// </summary>
        public static IEnumerable<T> GetPage<T>(this IEnumerable<T> list, PagingParameters parameters)
        {
            return GetPageImpl(list, parameters);
        }

        public static IQueryable<T> GetPage<T>(this IQueryable<T> list, PagingParameters parameters)
        {
            return GetPageImpl(list, parameters).AsQueryable();
        }

        private static IEnumerable<T> GetPageImpl<T>(IEnumerable<T> list, PagingParameters parameters)
        {
            // ensure parameters are sane
            parameters.Normalize();

            // Counted before sorting and paging so GetRecordsToSkip can compare the page size with
            // the full set.
            var totalRecordCount = list.Count();

            // first, sort based on the parameters            
            if (string.IsNullOrWhiteSpace(parameters.SortColumn))
                throw new ArgumentException("A column to sort on must be specified, otherwise it is not possible to page in a deterministic fashion.");
            else
            {
                // Validation runs before the text reaches the dynamic parser, so only property
                // paths are ever composed into the ordering string.
                if (!IsSortExpression(parameters.SortColumn))
                    throw new ArgumentException($"The sort column \"{parameters.SortColumn}\" is not a valid property path.");
                // Unspecified order falls through to ascending.
                var sortDirection = parameters.SortOrder == SortOrder.Descending ? "desc" : "asc";
                try
                {
                    list = list.AsQueryable().OrderBy(
                        $"{parameters.SortColumn} {sortDirection}");
                }
                catch (ParseException pe)
                {
                    // Parser failures, such as an unknown property name, are rethrown as
                    // ArgumentException with the parser error kept as the inner exception.
                    throw new ArgumentException(pe.Message, pe);
                }
            }
            
            // second, skip and take records needed
            var recordCountToSkip = parameters.GetRecordsToSkip(totalRecordCount);
            // Example: page 3 of size 20 over 100 records skips 40 and takes 20.
            list = list.Skip(recordCountToSkip).Take(parameters.PageSize);

            // third, return the "paged" list            
            return list;
        }
    }
}
