using System.Collections.Generic;

namespace EF5.DataTables
{
    /// <summary>
    /// The columns of a table, in order.
    /// </summary>
    public class EF5DataColumnCollection : List<EF5DataColumn>
    {
        /// <summary>
        /// Finds a column by its name.
        /// </summary>
        /// <param name="columnName">The name of the column.</param>
        /// <returns>The index of the column, -1 when the table has none by that name.</returns>
        public int IndexOf(string columnName)
        {
            return this.FindIndex(column => column.ColumnName == columnName);
        }
    }
}
