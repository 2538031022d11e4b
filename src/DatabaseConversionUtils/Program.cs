using System;
using System.IO;
using EF5.DataTables;

namespace EARfit5.DatabaseConversionUtils
{
    /// <summary>
    /// Starts the converter.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Loads each database that the response file lists and writes it to each of its outputs.
        /// </summary>
        /// <param name="args">The response file, then the tables whose data is always output.</param>
        /// <returns>0 when done, 1 without a response file, 2 for a database of an unknown type.</returns>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: DatabaseConversionUtils <response file> [table to always output ...]");
                return 1;
            }

            string[] tablesToAlwaysOutput = new string[args.Length - 1];
            Array.Copy(args, 1, tablesToAlwaysOutput, 0, tablesToAlwaysOutput.Length);

            foreach (FileStorage file in FileStorage.ParseFiles(args[0]))
            {
                Console.WriteLine(file);

                // Pick the loader by the database's extension.
                BaseLoadDatabases loader;
                string extension = Path.GetExtension(file.FileName).ToLowerInvariant();
                if (extension == ".mdb")
                {
                    loader = new LoadJetDatabases();
                }
                else if (extension == ".sdf")
                {
                    loader = new LoadCompactSQLDatabases();
                }
                else if (extension == ".xml")
                {
                    loader = new LoadXMLDatabase();
                }
                else
                {
                    Console.WriteLine("Invalid database type: '{0}', try one of: [mdb,sdf,xml]", extension);
                    return 2;
                }

                EF5DataSet ds = loader.LoadAllTables(file);

                // Write the database to each output.
                foreach (OutputStorage output in file.Outputs)
                {
                    BaseSaveDatabase saver;
                    if (output.ExportType == FileExportType.SQL)
                    {
                        saver = new SaveSQLDatabase();
                    }
                    else if (output.ExportType == FileExportType.SDF)
                    {
                        saver = new SaveCompactSQLDatabase();
                    }
                    else
                    {
                        saver = new SaveXMLDatabase();
                    }

                    saver.SaveFile(ds, output, false, tablesToAlwaysOutput);
                }
            }

            return 0;
        }
    }
}
