/*
 * Reports whether a data reader's result schema has a column with the given name. It filters the
 * schema table's default view and doubles any single quotes so the name stays one literal.
 */
using System;
using System.Data.SqlClient;

namespace Telsarel.Libraries.Databases.Sql
{
    public static class Extensions
    {
        public static bool ColumnExists(this SqlDataReader reader, string columnName)
        {
            reader.GetSchemaTable().DefaultView.RowFilter = $"ColumnName='{columnName?.Replace("'", "''")}'";
            return (reader.GetSchemaTable().DefaultView.Count > 0);
        }
    }
}
