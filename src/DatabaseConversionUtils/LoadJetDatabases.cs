using System;
using System.Data;
using System.Data.OleDb;
using System.Net;
using EF5.DataTables;

namespace EARfit5.DatabaseConversionUtils
{
    /// <summary>
    /// Class that defines how to load JET databases.
    /// </summary>
    public class LoadJetDatabases : BaseLoadDatabases
    {
        /// <summary>
        /// Loads all of the tables in the database.
        /// </summary>
        /// <returns></returns>
        public override EF5DataSet LoadAllTables(FileStorage file)
        {
            // Create the connection string.
            OleDbConnectionStringBuilder jet3CsBuilder = new OleDbConnectionStringBuilder();
            // The builder quotes values, so paths with spaces or semicolons stay in one key.
            jet3CsBuilder.DataSource = file.FileName;
            jet3CsBuilder.PersistSecurityInfo = true;
            jet3CsBuilder.Add("Provider", "Microsoft.Jet.Oledb.4.0");
            // NetworkCredential turns the SecureString into a plain string, because the connection
            // string can only carry text.
            jet3CsBuilder.Add("Jet OLEDB:Database Password", new NetworkCredential(string.Empty, file.Password).Password);

            // Create the new data set.
            EF5DataSet ds = new EF5DataSet(this.CreateDatasetName(file.FileName));
            
            // Open a connection to the server, this is going to a table in the database since the table locks when you try
            // and open it.
            using (OleDbConnection conn = new OleDbConnection(jet3CsBuilder.ConnectionString))
            {
                try
                {
                    conn.Open();

                    // Query out the tables.
                    DataTable schema = conn.GetSchema("Tables", new string[] { null, null, null, "Table" });

                    // The restrictions above set only TABLE_TYPE to "Table", so views and system
                    // tables are left out.
                    for (int i = 0; i < schema.Rows.Count; i++)
                    {
                        // Field 2 of each schema row is the table name.
                        string tableName = schema.Rows[i][2].ToString();

                        // Create our data table and tell it what to use for the schema
                        EF5DataTable table = BuildDataTable(conn, tableName);

                        // Get all of the rows in the table.
                        string query = string.Format("SELECT * FROM [{0}]", tableName);

                        // Create our commands.
                        OleDbCommand cmd = new OleDbCommand();
                        cmd.Connection = conn;
                        cmd.CommandType = CommandType.Text;
                        // The name is bracketed so names with spaces work in the SELECT.
                        // LoadASingleTable fills by position, so the columns from BuildDataTable
                        // must follow SELECT * order.
                        this.LoadASingleTable(cmd, table, query);

                        // Add the table.
                        ds.Tables.Add(table);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Failed to open '{0}' because: {1}", file.FileName, e.Message);
                    conn.Dispose();
                    throw;
                }
            }


            // Return the loaded dataset.
            return ds;
        }

        /// <summary>
        /// This function makes sure the src source has the same table layout, same column layout and data types, it then copies the data 
        /// into the destination data source.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="name"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private EF5DataTable BuildDataTable(OleDbConnection conn, string tableName)
        {
            EF5DataTable table = new EF5DataTable(tableName);

            OleDbCommand selectCommandSrc = new OleDbCommand(tableName, conn);
            // TableDirect opens the table by name with no SQL text.
            selectCommandSrc.CommandType = CommandType.TableDirect;

            // Create a scheama table.
            OleDbDataReader rdrSrc = null;
            try
            {
                // SchemaOnly reads column metadata without fetching rows. KeyInfo is what fills
                // the IsKey field used below.
                rdrSrc = selectCommandSrc.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo);
                foreach (DataRow rowSrc in rdrSrc.GetSchemaTable().Rows)
                {
                    // Get the values for this table.
                    string name = (string)rowSrc["ColumnName"];

                    // We don't want anything w/o a column name.  This should ensure we won't get the Jet column.
                    if (!string.IsNullOrEmpty(name))
                    {
                        // ColumnSize and DataType come from the provider's schema table. The casts
                        // throw if a row holds DBNull.
                        int size = (int)rowSrc["ColumnSize"];
                        Type dataType = (Type)rowSrc["dataType"];
                        Boolean isPrimaryKey = (Boolean)rowSrc["IsKey"];
                        Boolean isNullable = (Boolean)rowSrc["AllowDBNull"];



                        // Older databases (JET 3 or pre 5.2.0) have Guids as strings, we need to convert them into guids.
                        if (name.ToUpper().Contains("ID"))
                        {
                            // Any string column of size 16 whose name contains "ID" in any case
                            // becomes a Guid column. LoadASingleTable then converts its text. The
                            // test is a plain substring match, so a name like "Width" also
                            // qualifies.
                            if (size == 16 && dataType == typeof(string))
                            {
                                dataType = typeof(Guid);
                            }
                        }

                        // Create the column.
                        EF5DataColumn column = new EF5DataColumn(name, dataType, size);
                        column.PrimaryKey = isPrimaryKey;
                        column.IsNullable = isNullable;
                        table.Columns.Add(column);
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to load table '{0}' because : {1}.", tableName, e.Message);
                if (rdrSrc != null)
                {
                    rdrSrc.Close();
                }
                throw;
            }
            finally
            {
                // Don't forget to close the reader.
                if (rdrSrc != null)
                {
                    rdrSrc.Close();
                }

            }

            return table;
        }
    }
}
