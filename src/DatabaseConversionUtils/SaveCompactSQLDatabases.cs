/*
 * Saves a loaded data set as a SQL Compact file by passing the output path and password to
 * ManageCompactSQLDatabase.
 */
using EF5.DataTables;

namespace EARfit5.DatabaseConversionUtils
{
    /// <summary>
    /// Class that defines how to save SQL Compact databases.
    /// </summary>
    public class SaveCompactSQLDatabase : BaseSaveDatabase
    {
        public override string DatabaseExtension
        {
            get
            {
                return ManageCompactSQLDatabase.DatabaseExtension;
            }
        }

        public override void SaveFile(EF5DataSet ds, OutputStorage output, bool copyFileDateTime, string[] tablesToAlwaysOutput)
        {
            // OutputVanilla is inverted, so a vanilla output creates every table but fills only
            // those named in tablesToAlwaysOutput.
            ManageCompactSQLDatabase.SaveFile(ds, output.OutputPath, output.Password, !output.OutputVanilla, tablesToAlwaysOutput);
        }
    }
}
