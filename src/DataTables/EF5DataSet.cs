namespace EF5.DataTables
{
    /// <summary>
    /// A database held in memory: its name and its tables.
    /// </summary>
    public class EF5DataSet
    {
        /// <summary>
        /// Creates an empty data set with no name.
        /// </summary>
        public EF5DataSet()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Creates an empty data set with the given name.
        /// </summary>
        /// <param name="dataSetName">The name of the data set.</param>
        public EF5DataSet(string dataSetName)
        {
            this.DataSetName = dataSetName;
            this.Tables = new EF5DataTableCollection();
        }

        /// <summary>
        /// Gets or sets the name of the data set.
        /// </summary>
        public string DataSetName { get; set; }

        /// <summary>
        /// Gets the tables of the data set, each once.
        /// </summary>
        public EF5DataTableCollection Tables { get; private set; }
    }
}
