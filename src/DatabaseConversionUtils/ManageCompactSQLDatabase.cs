using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using EF5.DataTables;

namespace EARfit5.DatabaseConversionUtils
{
    /// <summary>
    /// Static helpers that load a SQL Server Compact file into an EF5DataSet and write a data set
    /// back out. Writing recreates the tables, copies rows and resets identity seeds.
    /// </summary>
    public class ManageCompactSQLDatabase
    {
        /// <summary>
        /// The file extension all of these file uses.
        /// </summary>
        public static string DatabaseExtension
        {
            get
            {
                return "sdf";
            }
        }

        /// <summary>
        /// Takes a connection string for a compact database and parses out the password.
        /// </summary>
        /// <param name="connectionString"></param>
        public static void ParseConnectionString(string connectionString, ref string fileName, ref SecureString password)
        {
            // Parse the connection string.
            char[] trimSymbols = new char[] { ' ', '\"' };
            // Each ';'-separated section is split at its first '=' only, and keys are compared
            // without case. "Data Source=\"a.sdf\"; Password=x=y" gives fileName a.sdf and
            // password "x=y". A value containing ';' is cut at it. Missing keys leave fileName and
            // password untouched.
            string[] split = connectionString.Split(';');
            foreach (string section in split)
            {
                string[] nameSection = section.Split(new char[] { '=' }, 2);
                string name = nameSection[0].Trim().ToUpper();

                if (name == "DATA SOURCE" && nameSection.Length > 1)
                {
                    fileName = nameSection[1].Trim(trimSymbols);
                }
                else if (name == "PASSWORD" && nameSection.Length > 1)
                {
                    // Characters are appended to whatever password already holds. It must be a
                    // non-null SecureString that is not read-only.
                    Array.ForEach<char>(nameSection[1].Trim(trimSymbols).ToCharArray(), password.AppendChar);
                }
            }

        }

        /// <summary>
        /// Loads the specified database file into memory.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="password"></param>
        /// <param name="openReadOnly"></param>
        public static EF5DataSet LoadDataset(string fileName, SecureString password)
        {
            return LoadDataset(fileName, password, false);
        }

        /// <summary>
        /// Loads the specified database file into memory.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="password"></param>
        /// <param name="openReadOnly"></param>
        public static EF5DataSet LoadDataset(string fileName, SecureString password, Boolean openReadOnly)
        {
            // Create the connection string.
            SqlCeConnectionStringBuilder sqlCsBuilder = new SqlCeConnectionStringBuilder();
            sqlCsBuilder.DataSource = fileName;
            // The SecureString is turned into plain text because the connection string needs it
            // that way.
            sqlCsBuilder.Password = new NetworkCredential(string.Empty, password).Password;

            if (openReadOnly)
            {
                // Read-only mode is given the system temp folder for the engine's temporary files.
                string tempPath = Path.GetTempPath();
                sqlCsBuilder.FileMode = @"Read Only";
                sqlCsBuilder.TempFilePath = tempPath;
            }
            else
            {
                // Exclusive mode keeps other connections from opening the file while it loads.
                sqlCsBuilder.FileMode = "Exclusive";
            }

            // Create the new data set.
            EF5DataSet ds = new EF5DataSet(Path.GetFileNameWithoutExtension(fileName));

            // Open a connection to the server, this is going to a table in the database since the table locks when you try
            // and open it.
            using (SqlCeConnection conn = new SqlCeConnection(sqlCsBuilder.ConnectionString))
            {
                try
                {
                    conn.Open();

                    // Query out the tables.
                    DataTable schema = conn.GetSchema("Tables", new string[] { null, null, null, "Table" });

                    // The restrictions above keep only rows whose TABLE_TYPE is "Table". Field 2
                    // of each row is the table name.
                    for (int i = 0; i < schema.Rows.Count; i++)
                    {
                        string tableName = schema.Rows[i][2].ToString();

                        // Create our data table and tell it what to use for the schema
                        EF5DataTable table = BuildDataTable(conn, tableName, tableName, true);

                        // Get all of the rows in the table.
                        string query = string.Format("SELECT * FROM [{0}]", tableName.Replace("]", "]]"));

                        // Create our commands.
                        SqlCeCommand cmd = new SqlCeCommand();
                        cmd.Connection = conn;
                        cmd.CommandType = CommandType.Text;
                        // Any ']' in the name was doubled for the query, so "a]b" becomes [a]]b]
                        // and stays inside the brackets.
                        LoadASingleTable(cmd, table, query);

                        // Add the table.
                        ds.Tables.Add(table);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Failed to open '{0}' because: {1}", fileName, e.Message);
                    throw;
                }
            }


            // Return the loaded dataset.
            return ds;
        }

        /// <summary>
        /// Takes in a database and saves it out under a different filename.  
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="newFilename"></param>
        /// <param name="password"></param>
        /// <param name="outputData"></param>
        public static void SaveFile(EF5DataSet ds, string newFilepath, SecureString password, bool outputData, string[] tablesToAlwaysOutput)
        {
            // Remove the file.
            if (File.Exists(newFilepath))
            {
                // A failed delete is not reported here. CreateDatabase below then throws, since it
                // does not overwrite an existing file.
                try
                {
                    File.Delete(newFilepath);
                }
                catch
                {
                }
            }

            // Create the connection string.
            SqlCeConnectionStringBuilder sqlCsBuilder = new SqlCeConnectionStringBuilder();
            sqlCsBuilder.DataSource = newFilepath;
            sqlCsBuilder.Password = new NetworkCredential(string.Empty, password).Password;

            // Create a new database engine.
            using (SqlCeEngine engine = new SqlCeEngine(sqlCsBuilder.ConnectionString))
            {
                // Creates the empty file, protected by the password in the connection string.
                engine.CreateDatabase();

                // Open the connection to copy the data.
                using (SqlCeConnection conn = new SqlCeConnection(sqlCsBuilder.ConnectionString))
                {
                    conn.Open();

                    // Tables must exist before PopulateData inserts rows and reseeds identity
                    // columns.
                    CreateSchema(conn, ds);
                    PopulateData(conn, ds, outputData, tablesToAlwaysOutput);
                }
            }
        }

        /// <summary>
        /// Returns a DT that contains the schema of the given table.
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        private static EF5DataTable GetSchema(SqlCeConnection conn)
        {
            string query = "SELECT * from information_schema.tables";

            EF5DataTable table = new EF5DataTable();
            try
            {
                // Create our data table and tell it what to use for the schema
                table = BuildDataTable(conn, "Tables", query, false);

                // Create our commands.
                SqlCeCommand cmd = new SqlCeCommand();
                cmd.Connection = conn;
                cmd.CommandType = CommandType.Text;
                LoadASingleTable(cmd, table, query);
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to load schmea table because : {0}.", e.Message);
                throw;
            }

            return table;
        }

        /// <summary>
        /// Loads the data from a single table.
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        private static void LoadASingleTable(IDbCommand cmd, EF5DataTable table, string query)
        {
            IDataReader rdr = null;
            try
            {
                // Get the Jet 4 version of the database and check the tables for information.
                cmd.CommandText = query;

                // Run the query.
                rdr = cmd.ExecuteReader();

                // Unlike the base loader, values are copied as read, with no Guid conversion.
                // Value i goes to column i.
                while (rdr.Read())
                {
                    object[] values = new object[rdr.FieldCount];

                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        EF5DataColumn column = table.Columns[i];
                        object value = rdr[i];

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

        /// <summary>
        /// This function makes sure the src source has the same table layout, same column layout and data types, it then copies the data 
        /// into the destination data source.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="name"></param>
        /// <param name="tableOrQuery"></param>
        /// <param name="isTableSchema"></param>
        /// <returns></returns>
        private static EF5DataTable BuildDataTable(SqlCeConnection conn, string name, string tableOrQuery, bool isTableSchema)
        {
            // The table is named after tableOrQuery, so when a query is passed the table's name is
            // the query text.
            EF5DataTable table = new EF5DataTable(tableOrQuery);

            SqlCeCommand selectCommandSrc = new SqlCeCommand(tableOrQuery, conn);

            selectCommandSrc.CommandType = isTableSchema ? CommandType.TableDirect : CommandType.Text;

            // Create a scheama table.
            SqlCeDataReader rdrSrc = null;
            try
            {
                rdrSrc = selectCommandSrc.ExecuteReader(CommandBehavior.KeyInfo);
                // Schema fields are read by position: 0 for the column name, 6 for the key flag
                // and 9 for the CLR type.
                foreach (DataRow rowSrc in rdrSrc.GetSchemaTable().Rows)
                {
                    // Get the values for this table.
                    string columnName = (string)rowSrc[0];
                    Type columnType = (Type)rowSrc[9];

                    // Create the column.
                    EF5DataColumn column = new EF5DataColumn(columnName, columnType);
                    if ((bool)rowSrc[6])
                    {
                        column.PrimaryKey = true;
                    }

                    table.Columns.Add(column);
                }
                
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to load table '{0}' because : {1}.", tableOrQuery, e.Message);
                // On failure the message is printed and null is returned instead of an exception.
                table = null;
            }
            finally
            {
                // Don't forget to close the reader.
                if (rdrSrc != null && !rdrSrc.IsClosed)
                {
                    rdrSrc.Close();
                }
            }

            return table;
        }

        /// <summary>
        /// Creates a database schema that matches the given table.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="data"></param>
        private static void CreateSchema(SqlCeConnection conn, EF5DataSet data)
        {
            // Build all of the tables.
            foreach (EF5DataTable table in data.Tables)
            {
                // Get the primary keys for this table.
                List<string> primaryKeys = new List<string>();
                // Every key column is collected for the table-level PRIMARY KEY clause added after
                // the column list.
                for (int j = 0; j < table.Columns.Count; j++)
                {
                    EF5DataColumn column = table.Columns[j];
                    if (column.PrimaryKey)
                    {
                        primaryKeys.Add(column.ColumnName);
                    }
                }

                // Create a database for this column.
                SqlCeCommand command = conn.CreateCommand();

                StringBuilder builder = new StringBuilder();
                builder.Append("CREATE TABLE [");
                builder.Append(table.TableName);
                builder.Append("] (");

                bool addedPrimary = false;
                for (int j = 0; j < table.Columns.Count; j++)
                {
                    EF5DataColumn column = table.Columns[j];

                    // Add seperators if we need to.
                    if (j > 0)
                    {
                        builder.Append(",");
                    }

                    builder.Append("[");
                    builder.Append(column.ColumnName);
                    builder.Append("] ");

                    SqlDbType nativeType = GetSQLType(column.DataType);
                    // Make sure we aren't out of range.  Any NVARCHARs will have a max size.
                    if (nativeType == SqlDbType.NVarChar)
                    {
                        // String columns up to 255 become NVARCHAR of their size, for example
                        // FieldSize 50 gives "NVARCHAR(50)". Anything longer becomes NText.
                        int maxSize = 255;

                        // If we are out of range add the string or text.
                        if (column.FieldSize <= maxSize)
                        {
                            builder.Append(nativeType.ToString().ToUpper());

                            // Add the size.
                            builder.Append("(" + column.FieldSize.ToString() + ")");
                        }
                        else
                        {
                            builder.Append(SqlDbType.NText);
                        }
                    }
                    else
                    {
                        // Other types are written as the SqlDbType name, such as
                        // "UniqueIdentifier" or "Bit". SQL type names are not case-sensitive.
                        builder.Append(nativeType);
                    }

                    // Add primary key if we should and this is an int.
                    if (column.PrimaryKey && nativeType == SqlDbType.Int && !addedPrimary)
                    {
                        builder.Append(" IDENTITY");
                        addedPrimary = true;
                    }

                    // Check to see if the value is nullable.
                    if (column.IsNullable)
                    {
                        builder.Append(" NULL");
                    }
                    else
                    {
                        builder.Append(" NOT NULL");
                    }
                }

                // Move the primary keys if any to the end of the list
                if (primaryKeys.Count > 0)
                {
                    // Keys A and B give ", PRIMARY KEY ([A],[B])".
                    builder.Append(string.Format(", PRIMARY KEY ([{0}])", string.Join("],[", primaryKeys.ToArray())));
                }

                builder.Append(")");


                // Build the table.
                command.CommandText = builder.ToString();
                command.ExecuteNonQuery();
            }


        }

        /// <summary>
        /// Moves the data from the given pack and copies the data into the destination connection.
        /// </summary>
        /// <param name="destConn"></param>
        /// <param name="fileName"></param>
        private static void PopulateData(SqlCeConnection conn, EF5DataSet dataSet, bool outputData, string[] tablesToAlwaysOutput)
        {
            // Move the data over.
            foreach (EF5DataTable table in dataSet.Tables)
            {
                // Don't clear out the db if we aren't saving the user data.
                if (outputData ||  Array.IndexOf<string>(tablesToAlwaysOutput, table.TableName) >= 0)
                {
                    // Array.IndexOf matches names exactly and throws if tablesToAlwaysOutput is
                    // null. The condition uses it only when outputData is false.
                    int maxPrimaryKey = 0;


                    string baseCommandText = "SET IDENTITY_INSERT [" + table.TableName + "] ";

                    // Create the commands to move the data.
                    SqlCeCommand command = conn.CreateCommand();

                    // Find the primary key for this set.
                    int primaryKey = -1;
                    // The same rule as CreateSchema, first int key column, so this index is the
                    // IDENTITY column.
                    for (int j = 0; j < table.Columns.Count; j++)
                    {
                        EF5DataColumn column = table.Columns[j];
                        if (column.PrimaryKey && GetSQLType(column.DataType) == SqlDbType.Int)
                        {
                            primaryKey = j;
                            break;
                        }
                    }

                    // If this table has a primary key we need to make it so we can insert.
                    if (primaryKey > -1)
                    {
                        // Turn the primary key insert on.
                        command.CommandText = baseCommandText + "ON";
                        // IDENTITY_INSERT ON lets copied rows keep their original key values. The
                        // parameters are cleared before the INSERT's parameters are added below.
                        command.Parameters.Clear();
                        command.ExecuteNonQuery();
                    }


                    StringBuilder builder = new StringBuilder();
                    builder.Append("INSERT INTO [");
                    builder.Append(table.TableName);
                    builder.Append("] (");

                    for (int j = 0; j < table.Columns.Count; j++)
                    {
                        EF5DataColumn column = table.Columns[j];

                        if (j > 0)
                        {
                            builder.Append(",");
                        }

                        builder.Append("[" + column.ColumnName + "]");

                        // Add the column info.
                        string colParamName = "@" + StripSpaces(column.ColumnName);
                        // Parameters are added in column order so Parameters[k] matches column k
                        // in the row loop. Spaces are dropped, so "Serial No" becomes "@SerialNo".
                        command.Parameters.Add(colParamName, GetSQLType(column.DataType));
                    }

                    builder.Append(") VALUES (");
                    for (int j = 0; j < table.Columns.Count; j++)
                    {
                        EF5DataColumn column = table.Columns[j];
                        if (j > 0)
                        {
                            builder.Append(",");
                        }

                        builder.Append("@" + StripSpaces(column.ColumnName));
                    }
                    builder.Append(")");
                    command.CommandText = builder.ToString();

                    for (int j = 0; j < table.Rows.Count; j++)
                    {
                        EF5DataRow row = table.Rows[j];
                        for (int k = 0; k < table.Columns.Count; k++)
                        {
                            EF5DataColumn column = table.Columns[k];

                            SqlCeParameter parameter = command.Parameters[k] as SqlCeParameter;
                            // Null becomes DBNull.Value, because a parameter whose Value is null
                            // is not sent as SQL NULL.
                            parameter.Value = row[k] ?? DBNull.Value;

                            // Record the max primary key value so we can create it later.
                            if (k == primaryKey)
                            {
                                // Assumes the identity column holds an int in every row, since the
                                // cast throws otherwise.
                                maxPrimaryKey = Math.Max((int)row[k], maxPrimaryKey);
                            }
                        }

                        // One INSERT is run per row, reusing the same command and parameters.
                        command.ExecuteNonQuery();
                    }

                    // Turn the insert off.
                    if (primaryKey > -1)
                    {
                        command.CommandText = baseCommandText + "OFF";
                        command.Parameters.Clear();
                        command.ExecuteNonQuery();

                        // Set the identity seed.
                        command.CommandText = string.Format("ALTER TABLE [{0}] ALTER COLUMN [{1}] IDENTITY ({2},1)", table.TableName, table.Columns[primaryKey].ColumnName, maxPrimaryKey + 1);
                        // New rows continue after the largest copied key. Keys 1, 5 and 3 give
                        // IDENTITY (6,1), and an empty table gives a seed of 1.
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Removes any spaces in the string.
        /// </summary>
        /// <param name="text"></param>
        private static string StripSpaces(string text)
        {
            // Only the space character is removed, so tabs and other whitespace remain.
            StringBuilder builder = new StringBuilder();
            foreach (char c in text)
            {
                if (c != ' ')
                {
                    builder.Append(c);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Gets the SQL data type from the given system.type.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private static SqlDbType GetSQLType(Type t)
        {
            if (t == typeof(SByte))
            {
                return SqlDbType.Char;
            }
            else if (t == typeof(Int16))
            {
                return SqlDbType.SmallInt;
            }
            else if (t == typeof(Int32))
            {
                return SqlDbType.Int;
            }
            else if (t == typeof(Int64))
            {
                return SqlDbType.BigInt;
            }
            else if (t == typeof(Byte))
            {
                return SqlDbType.TinyInt;
            }
            else if (t == typeof(UInt16))
            {
                // Unsigned types map to signed types of the same width. UInt16 65535, for example,
                // exceeds the SmallInt maximum of 32767.
                return SqlDbType.SmallInt;
            }
            else if (t == typeof(UInt32))
            {
                return SqlDbType.Int;
            }
            else if (t == typeof(UInt64))
            {
                return SqlDbType.BigInt;
            }
            else if (t == typeof(Single))
            {
                return SqlDbType.Real;
            }
            else if (t == typeof(Double))
            {
                return SqlDbType.Float;
            }
            else if (t == typeof(Decimal))
            {
                // Decimal columns become Money, which keeps four decimal places.
                return SqlDbType.Money;
            }
            else if (t == typeof(Boolean))
            {
                return SqlDbType.Bit;
            }
            else if (t == typeof(Guid))
            {
                return SqlDbType.UniqueIdentifier;
            }
            else if (t == typeof(Byte[]))
            {
                return SqlDbType.Image;
            }
            else if (t == typeof(string))
            {
                return SqlDbType.NVarChar;
            }
            else if (t == typeof(DateTime))
            {
                return SqlDbType.DateTime;
            }
            else if (t == typeof(Char))
            {
                return SqlDbType.NChar;
            }
            else if (t == typeof(byte[]))
            {
                return SqlDbType.Binary;
            }
            else
            {
                // Any other type throws, including Object, which the XML loader uses when
                // ColumnType is missing.
                throw new Exception("Unable to get matching SQL CE type for type " + t.Name);
            }
        }

        
    }
}
