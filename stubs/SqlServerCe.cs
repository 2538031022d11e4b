// Stand-in for System.Data.SqlServerCe (SQL Server Compact), which is Windows native code: a .sdf file
// is a SQLite file here, and the classes hand the work on to the shared SQLite stand-in (SqliteStandIn.cs).
// Only the members that the converter calls.
using DatabaseStandIns;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Builds a SQL Server Compact connection string.
    /// </summary>
    public class SqlCeConnectionStringBuilder : StandInConnectionStringBuilder
    {
        /// <summary>
        /// Gets or sets the database password.
        /// </summary>
        public string Password
        {
            get
            {
                return (string)this["Password"];
            }
            set
            {
                this["Password"] = value;
            }
        }

        /// <summary>
        /// Gets or sets how the file is opened: "Read Only" opens it read-only.
        /// </summary>
        public string FileMode
        {
            get
            {
                return (string)this["File Mode"];
            }
            set
            {
                this["File Mode"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the folder for temporary files.
        /// </summary>
        public string TempFilePath
        {
            get
            {
                return (string)this["Temp File Path"];
            }
            set
            {
                this["Temp File Path"] = value;
            }
        }
    }

    /// <summary>
    /// Creates SQL Server Compact database files.
    /// </summary>
    public class SqlCeEngine : IDisposable
    {
        /// <summary>
        /// The connection string of the file to create.
        /// </summary>
        private readonly string connectionString;

        /// <summary>
        /// Creates the engine for a connection string.
        /// </summary>
        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Creates the empty database file, keeping its password.
        /// </summary>
        public void CreateDatabase()
        {
            StandInConnection.CreateDatabase(this.connectionString, "Password");
        }

        /// <summary>
        /// Releases the engine.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A connection to a SQL Server Compact file.
    /// </summary>
    public class SqlCeConnection : StandInConnection
    {
        /// <summary>
        /// Creates the connection.
        /// </summary>
        public SqlCeConnection(string connectionString)
            : base(connectionString, "Password")
        {
        }

        /// <summary>
        /// Creates a command on this connection.
        /// </summary>
        public new SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(null, this);
        }
    }

    /// <summary>
    /// A SQL Server Compact command.
    /// </summary>
    public class SqlCeCommand : StandInCommand
    {
        /// <summary>
        /// Creates a command with no text or connection yet.
        /// </summary>
        public SqlCeCommand()
            : base(null, null)
        {
        }

        /// <summary>
        /// Creates a command on a connection.
        /// </summary>
        public SqlCeCommand(string commandText, SqlCeConnection connection)
            : base(commandText, connection)
        {
        }

        /// <summary>
        /// Opens the table named by CommandText for its key information.
        /// </summary>
        public new SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            // The behavior is ignored and only the table's schema is read, unlike SQL Server
            // Compact, which runs CommandText and applies the behavior.
            return new SqlCeDataReader(this.GetSchemaTable());
        }
    }

    /// <summary>
    /// A reader opened for a table's key information.
    /// </summary>
    public class SqlCeDataReader : StandInSchemaReader
    {
        /// <summary>
        /// Creates the reader over a schema table.
        /// </summary>
        internal SqlCeDataReader(DataTable schema)
            : base(schema)
        {
        }
    }

    /// <summary>
    /// A command parameter; as in SQL Server Compact, a null value is missing and DBNull is written as NULL.
    /// </summary>
    public class SqlCeParameter : SqliteParameter
    {
        /// <summary>
        /// Creates the parameter.
        /// </summary>
        internal SqlCeParameter(string parameterName)
            : base(parameterName, DBNull.Value)
        {
        }
    }

    /// <summary>
    /// Adds SQL Server Compact parameters to a command's parameter collection.
    /// </summary>
    public static class SqlCeParameterCollectionExtensions
    {
        /// <summary>
        /// Adds a parameter by name; SQLite keeps each value by its own type, so the SQL type is not needed.
        /// </summary>
        public static SqlCeParameter Add(this SqliteParameterCollection parameters, string parameterName, SqlDbType dbType)
        {
            SqlCeParameter parameter = new SqlCeParameter(parameterName);
            // The dbType argument is dropped, unlike SQL Server Compact, where the added parameter
            // carries that SQL type.
            parameters.Add(parameter);
            return parameter;
        }
    }
}
