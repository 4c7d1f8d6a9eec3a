/*
 * Holds the sort and page settings for a paged query and clamps them into usable ranges. Both
 * value constructors store the raw fields and then call Normalize. Normalize maps the sort-order
 * text onto SortOrder and raises a page number below 1 to 1. It also turns a zero page size into
 * the default and clamps other sizes to 1..10000. GetRecordsToSkip turns the normalized page
 * number and size into an offset for a given total.
 */
using System;
using System.Data.SqlClient;
using Telsarel.Libraries.Logging;
using System.Reflection;
using System.Linq;

namespace Telsarel.Libraries.Collections
{
    public class PagingParameters
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public string SortColumn { get; set; }

        public SortOrder SortOrder { get; set; }

        /// <summary>
        /// Raw sort-order text from the constructors. Normalize changes SortOrder only when this
        /// text matches one of the ascending or descending words; otherwise the current SortOrder
        /// is kept.
        /// </summary>
        private string SortOrderString { get; set; }

        public int PageNumber { get; set; }

        public int PageSize { get; set; }

        /// <summary>
        /// Matched case-insensitively, so "DESC", "d" and "Descending" all select descending.
        /// </summary>
        public static readonly string[] SortOrdersAscending = new[] { "a", "asc", "ascending" };
        public static readonly string[] SortOrdersDescending = new[] { "d", "desc", "descending" };
        public const int PAGE_NUMBER_MIN = 1;
        public const int PAGE_SIZE_MIN = 1;
        public const int PAGE_SIZE_MAX = 10000;
        public const int DEFAULT_PAGE_SIZE = 200;

        public PagingParameters()
        {
            SortOrder = SortOrder.Unspecified;
        }
                
        /// <summary>
        /// Unparseable numbers leave TryParse's out value at 0. After Normalize, "abc" as
        /// pageNumber becomes 1, and "abc" as pageSize becomes 200.
        /// </summary>
        public PagingParameters(string sortColumn, string sortOrder, string pageNumber, string pageSize)
            : this()
        {
            if (string.IsNullOrWhiteSpace(sortColumn))
                throw new ArgumentException("A column to sort on must be specified, otherwise it is not possible to page in a deterministic fashion.");

            this.SortColumn = sortColumn;
            this.SortOrderString = sortOrder;
            if (string.IsNullOrWhiteSpace(pageNumber) == false)
            {
                int pn;
                int.TryParse(pageNumber, out pn);
                this.PageNumber = pn;
            }
            if (string.IsNullOrWhiteSpace(pageSize) == false)
            {
                int ps;
                int.TryParse(pageSize, out ps);
                this.PageSize = ps;
            }
            this.Normalize();
        }

        /// <summary>
        /// Unlike the string overload, this one does not reject an empty sort column; GetPage
        /// rejects it later when paging.
        /// </summary>
        public PagingParameters(string sortColumn, string sortOrder, int pageNumber, int pageSize)
            : this()
        {
            this.SortColumn = sortColumn;
            this.SortOrderString = sortOrder;
            this.PageNumber = pageNumber;
            this.PageSize = pageSize;
            this.Normalize();
        }
        
        /// <summary>
        /// This method returns the number of records to skip based on the total record count passed in.
        /// </summary>
        /// <param name="totalRecordCount">This is the total number of records in the data set. This parameter must be greater than zero.</param>
        public int GetRecordsToSkip(int totalRecordCount)
        {
            // Example: page 3 of size 50 over 120 records skips 100. A size of 200 over 120
            // records returns 0 for any page. Page 5 of size 50 over 120 skips 200, past the end,
            // so the page comes back empty.
            if (PageNumber == 1 || PageSize > totalRecordCount)
                return 0;
            else
                return PageSize * (PageNumber - 1);
        }

        public void Normalize()
        {
            Logger.Info("Begin");
            try
            {
                // Both checks run, and a null SortOrderString matches neither. The two lists share
                // no entry, so at most one assignment applies.
                if (SortOrdersAscending.Any(so => so.Equals(SortOrderString, StringComparison.OrdinalIgnoreCase)))
                    SortOrder = SortOrder.Ascending;
                if (SortOrdersDescending.Any(so => so.Equals(SortOrderString, StringComparison.OrdinalIgnoreCase)))
                    SortOrder = SortOrder.Descending;
                if (PageNumber < 1)
                    PageNumber = PAGE_NUMBER_MIN;
                // Zero means "not set" and gets the default, while other values are clamped. For
                // example, -5 becomes 1, 0 becomes 200 and 50000 becomes 10000.
                if (PageSize == 0)
                {
                    PageSize = DEFAULT_PAGE_SIZE;
                }
                else
                {
                    if (PageSize < PAGE_SIZE_MIN)
                        PageSize = PAGE_SIZE_MIN;
                    if (PageSize > PAGE_SIZE_MAX)
                        PageSize = PAGE_SIZE_MAX;
                }
            }
            finally
            {
                Logger.Info("End");
            }
        }
    }
}
