using System.Data.SqlServerCe;
using EF5.DataTables;

namespace EARfit5.DatabaseConversionUtils
{
    /// <summary>
    /// Class that defines how to load SQL Compact databases.
    /// </summary>
    public class LoadCompactSQLDatabases : BaseLoadDatabases
    {
        /// <summary>
        /// Loads all of the tables in the database.
        /// </summary>
        public override EF5DataSet LoadAllTables(FileStorage file)
        {
            // Opens the file in exclusive mode, not read-only. That loader copies values as they
            // are, with no conversion of Guid text.
            return ManageCompactSQLDatabase.LoadDataset(file.FileName, file.Password);
        }
    }
}
