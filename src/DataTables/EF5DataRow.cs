namespace EF5.DataTables
{
    /// <summary>
    /// A row of a table: a value for each column.
    /// </summary>
    public class EF5DataRow
    {
        /// <summary>
        /// Creates a row with a null value for each of the given number of columns.
        /// </summary>
        /// <param name="columnCount">The number of columns of the table.</param>
        public EF5DataRow(int columnCount)
        {
            this.ItemArray = new object[columnCount];
        }

        /// <summary>
        /// Gets or sets the row's values in column order.
        /// </summary>
        public object[] ItemArray { get; set; }

        /// <summary>
        /// Gets the value of the column at the given index.
        /// </summary>
        /// <param name="index">The index of the column.</param>
        /// <returns>The value.</returns>
        public object this[int index]
        {
            get
            {
                return this.ItemArray[index];
            }
        }
    }
}
