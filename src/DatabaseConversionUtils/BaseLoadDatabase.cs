using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using EF5.DataTables;

namespace EARfit5.DatabaseConversionUtils
{
    /// <summary>
    /// Base for loaders that read a whole source database into an EF5DataSet. LoadASingleTable
    /// matches reader values to table columns by position, so the table's columns must already
    /// exist in the order the query returns them.
    /// </summary>
    public abstract class BaseLoadDatabases
    {
        /// <summary>
        /// Holds a list of the guids that we have fixed.  We should only have a few of these, but we
        /// want to use the same guid every time so we need a collection for looking up previous values
        /// </summary>
        private Dictionary<string, Guid> _horkedGuids = new Dictionary<string, Guid>();

        /// <summary>
        /// Loads all of the tables in the database.
        /// </summary>
        /// <returns></returns>
        public abstract EF5DataSet LoadAllTables(FileStorage file);

        /// <summary>
        /// Creates the name of the data set based on the file name.
        /// </summary>
        /// <param name="file"></param>
        protected string CreateDatasetName(string file)
        {
            // Keeps only the file name without its folder or extension, so "C:\data\fit.mdb" gives
            // "fit".
            string dsName = Path.GetFileNameWithoutExtension(file);
            return dsName;
        }

        /// <summary>
        /// Loads the data from a single table.
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public void LoadASingleTable(IDbCommand cmd, EF5DataTable table, string query)
        {
            IDataReader rdr = null;
            try
            {
                if (table.TableName == "tbl_filtered_octave_band_results")
                {
                    Console.WriteLine("");
                }
                // Get the Jet 4 version of the database and check the tables for information.
                cmd.CommandText = query;

                // Run the query.
                rdr = cmd.ExecuteReader();

                while (rdr.Read())
                {
                    object[] values = new object[rdr.FieldCount];

                    // Value i of the row goes into column i, so the table needs at least as many
                    // columns as the reader returns.
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        EF5DataColumn column = table.Columns[i];
                        object value = rdr[i];

                        // If the value is a guid, try and parse it, if it is invalid put in a new guid.
                        if (column.DataType == typeof(Guid) && value is string)
                        {
                            // A string read into a Guid column is converted here. Empty text
                            // becomes Guid.Empty, valid text is parsed, and text that will not
                            // parse gets a generated Guid.
                            if (string.IsNullOrEmpty((string)value))
                            {
                                value = Guid.Empty;
                            }
                            else
                            {
                                string str = (string)value;
                                Guid g;

                                // Try and parse the guid.
                                if (Guid.TryParse(str, out g) == false)
                                {
                                    // If we have already horked this guid then use the existing hork.  Otherwise
                                    // hork it and add it to the list.
                                    if (_horkedGuids.ContainsKey(str))
                                    {
                                        g = _horkedGuids[str];
                                    }
                                    else
                                    {
                                        // The map lives on the loader instance, so the same
                                        // unparseable text gets the same new Guid in every table
                                        // this instance loads. References between tables stay
                                        // consistent.
                                        g = Guid.NewGuid();
                                        _horkedGuids.Add(str, g);
                                    }
                                }

                                value = g;
                            }
                        }

                        values[i] = value;
                    }


                    EF5DataRow line = table.NewRow();
                    line.ItemArray = values;

                    table.Rows.Add(line);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to load table '{0}' because : {1}.", table.TableName, e.Message);
                if (rdr != null)
                {
                    rdr.Close();
                }
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
            finally
            {
                // Don't forget to close the reader.
                if (rdr != null)
                {
                    rdr.Close();
                }
            }
        }
    }
}
