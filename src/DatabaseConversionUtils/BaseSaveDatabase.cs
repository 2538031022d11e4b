using EF5.DataTables;

namespace EARfit5.DatabaseConversionUtils
{
    /// <summary>
    /// This is the base class for all types that can save databases.
    /// </summary>
    public abstract class BaseSaveDatabase
    {
        /// <summary>
        /// Gets the file exension used on this database.
        /// </summary>
        public abstract string DatabaseExtension
        {
            get;
        }

        /// <summary>
        /// Writes the data set to the place described by output. tablesToAlwaysOutput lists tables
        /// whose rows are written even when other data is left out.
        /// </summary>
        public abstract void SaveFile(EF5DataSet ds, OutputStorage output, bool copyFileDateTime, string[] tablesToAlwaysOutput);

    }
}
