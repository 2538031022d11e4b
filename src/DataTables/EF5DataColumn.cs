using System;

namespace EF5.DataTables
{
    /// <summary>
    /// A column of a table: its name, type, size and flags.
    /// </summary>
    public class EF5DataColumn
    {
        /// <summary>
        /// Creates a column with no name or type yet.
        /// </summary>
        public EF5DataColumn()
            : this(string.Empty, typeof(object))
        {
        }

        /// <summary>
        /// Creates a column whose size has no limit.
        /// </summary>
        /// <param name="columnName">The name of the column.</param>
        /// <param name="dataType">The type of its values.</param>
        public EF5DataColumn(string columnName, Type dataType)
            : this(columnName, dataType, int.MaxValue)
        {
        }

        /// <summary>
        /// Creates a column of the given size.
        /// </summary>
        /// <param name="columnName">The name of the column.</param>
        /// <param name="dataType">The type of its values.</param>
        /// <param name="fieldSize">The largest size of its values.</param>
        public EF5DataColumn(string columnName, Type dataType, int fieldSize)
        {
            this.ColumnName = columnName;
            this.DataType = dataType;
            this.FieldSize = fieldSize;
            this.IsNullable = true;
        }

        /// <summary>
        /// Gets or sets the name of the column.
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// Gets or sets the type of the column's values.
        /// </summary>
        public Type DataType { get; set; }

        /// <summary>
        /// Gets or sets the largest size of the column's values; int.MaxValue when there is no limit.
        /// </summary>
        public int FieldSize { get; set; }

        /// <summary>
        /// Gets or sets whether the column is part of the table's primary key.
        /// </summary>
        public bool PrimaryKey { get; set; }

        /// <summary>
        /// Gets or sets whether the column may hold null; true until told otherwise.
        /// </summary>
        public bool IsNullable { get; set; }
    }
}
