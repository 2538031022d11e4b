using System.Collections.Generic;

namespace EF5.DataTables
{
    /// <summary>
    /// A table held in memory: its name, columns and rows.
    /// </summary>
    public class EF5DataTable
    {
        /// <summary>
        /// Creates an empty table with no name.
        /// </summary>
        public EF5DataTable()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Creates an empty table with the given name.
        /// </summary>
        /// <param name="tableName">The name of the table.</param>
        public EF5DataTable(string tableName)
        {
            this.TableName = tableName;
            this.Columns = new EF5DataColumnCollection();
            this.Rows = new List<EF5DataRow>();
        }

        /// <summary>
        /// Gets or sets the name of the table.
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// Gets the columns of the table, in order.
        /// </summary>
        public EF5DataColumnCollection Columns { get; private set; }

        /// <summary>
        /// Gets the rows of the table.
        /// </summary>
        public List<EF5DataRow> Rows { get; private set; }

        /// <summary>
        /// Creates a row for this table's columns; it is not added to the table.
        /// </summary>
        /// <returns>The new row, its values all null.</returns>
        public EF5DataRow NewRow()
        {
            return new EF5DataRow(this.Columns.Count);
        }
    }
}
