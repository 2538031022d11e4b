using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlTypes;
using EF5.DataTables;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;

namespace EARfit5.DatabaseConversionUtils
{
	/// <summary>
	/// Writes a T-SQL script that drops and recreates the whole database, creates every table, then
	/// adds INSERT statements for the tables named in tablesToAlwaysOutput.
	/// </summary>
	public class SaveSQLDatabase : BaseSaveDatabase
	{
		public override string DatabaseExtension { get { return "";} }

		private static string SchemaName = "EF5";
		private static readonly string dashes = new string('-', 80);
		private static readonly string stars = "-- " + new string('*', 77); 
		/// <summary>
		/// Relative to the process working directory, five folders up. The folder must already
		/// exist.
		/// </summary>
		private static readonly string OutputFileName = "..\\..\\..\\..\\..\\Libraries\\EARfit5\\EARfitDAL\\Database\\SQL Server\\BuildEF5Database.sql";
		private static readonly string EF5DatabaseName = "EARfit5db";

		/// <summary>
		/// Having to add the output to database every time is a slow process.
		/// By exporting commands to a text file we can speed up the process.
		/// </summary>
		public override void SaveFile(EF5DataSet ds, OutputStorage output, bool copyFileDateTime, string[] tablesToAlwaysOutput)
		{
			// The script always goes to OutputFileName; output and copyFileDateTime are not used,
			// and an existing script is overwritten.
			using (TextWriter writer = new StreamWriter(OutputFileName))
			{
				writer.WriteLine(dashes);
				writer.WriteLine("-- Create database. Built on: " + DateTime.Now.ToString());
				writer.WriteLine(dashes);

				// GO is a batch separator understood by sqlcmd and Management Studio, not by the
				// server. It lets each later USE see the database created by the batch before it.
				writer.WriteLine("USE [master]\nGO\n");

				// Dropping first lets the script be run again on a server that already has the
				// database.
				writer.WriteLine(string.Format("if exists (select * from sysdatabases where name = '{0}')\n\tDROP Database [{0}]\nGO\n", EF5DatabaseName));

				writer.WriteLine(string.Format("Create database [{0}]\nGO\n", EF5DatabaseName));

				writer.WriteLine(string.Format("USE [{0}]\nGO\n", EF5DatabaseName));
				// The dbo schema always exists, and CREATE SCHEMA for it would fail.
				if (SchemaName != "dbo")
					writer.WriteLine(string.Format("Create Schema [{0}]\nGO\n", SchemaName));

				//Create the different tables
				CreateSchema(ds, writer);
				// Inserts follow all CREATE TABLE batches, so every table exists before rows are
				// added.
				PopulateData(ds, writer, tablesToAlwaysOutput);
			}
		}

		/// <summary>
		/// Writes the commands that drop and recreate each table.
		/// </summary>
		private void CreateSchema(EF5DataSet data, TextWriter writer)
		{
			// Create tables and relationships.
			foreach (EF5DataTable table in data.Tables)
			{
				// All key columns go into one composite PRIMARY KEY constraint below.
				List<string> primaryKeyNames = new List<string>();

				//Check for primary keys.
				for (int i = 0; i < table.Columns.Count; i++)
				{
					EF5DataColumn column = table.Columns[i];
					if (column.PrimaryKey == true)
						primaryKeyNames.Add(column.ColumnName);
				}

				//Table title
				writer.WriteLine(dashes);
				writer.WriteLine("-- {0}", table.TableName);
				writer.WriteLine(dashes);

				//Check for existing table deletion
				string deleteTable = string.Format("if exists (select * from sysobjects where name = '{1}')\n\tDROP TABLE [{0}].[{1}]\nGO\n", SchemaName, table.TableName);
				// Matches any object of that name in sysobjects, whatever its schema or kind.
				OutputQueryCommand(deleteTable, writer);

				//Create en empty table with primary keys
				StringBuilder createTable = new StringBuilder();

				createTable.AppendFormat("CREATE TABLE [{0}].[{1}] (\n", SchemaName, table.TableName);

				//create columns and primary keys, if any
				bool isIdentityCreated = false;
				for (int i = 0; i < table.Columns.Count; i++)
				{
					var column = table.Columns[i];

					if (i > 0)
						createTable.Append(",\n"); 

					createTable.Append("\t");
					createTable.Append("[");
					createTable.Append(column.ColumnName);
					createTable.Append("] ");

					var t = GetSQLType(column.DataType);
					if (t == SqlDbType.NVarChar) //String
					{
						// Strings of up to 255 characters become NVARCHAR(n), e.g. FieldSize 50
						// gives "NVARCHAR(50)". Longer ones become NTEXT. Other types append the
						// enum name, e.g. "Int", which SQL Server reads case-insensitively.
						if (column.FieldSize <= 255)
						{
							createTable.Append(t.ToString().ToUpper());
							createTable.Append("(" + column.FieldSize.ToString() + ")");
						}
						else
							createTable.Append(SqlDbType.NText);
					}
					else
						createTable.Append(t);

					// SQL Server allows one IDENTITY column per table, so only the first int key
					// column gets one. PopulateData must pick the same column.
					if (column.PrimaryKey && t == SqlDbType.Int && !isIdentityCreated)
					{
						createTable.Append(" IDENTITY (1, 1)");
						isIdentityCreated = true;
					}

					if (column.IsNullable == true)
						createTable.Append(" NULL");
					else
						createTable.Append(" NOT NULL");
				}

				//Now add constraint for all columns in database that are primary keys
				if (primaryKeyNames.Count > 0)
				{
					// Double-quoted names rely on QUOTED_IDENTIFIER being on, which is the
					// default.
					createTable.Append(string.Format(",\n\n\tCONSTRAINT \"PK_{0}\"\n\tPRIMARY KEY CLUSTERED (", table.TableName));
					for (int i = 0; i < primaryKeyNames.Count; i++)
					{
						var item = primaryKeyNames[i];
						if (i > 0)
							createTable.Append(", ");
						createTable.Append(string.Format("\"{0}\"", item));
					}
					createTable.Append(")");
				}
				createTable.Append("\n)\nGO\n");

				string createQuery = createTable.ToString();
				OutputQueryCommand(createQuery, writer);
			}

		}


		/// <summary>
		/// Only tables whose name exactly matches an entry of tablesToAlwaysOutput get rows. The
		/// match is case-sensitive, and a null array throws.
		/// </summary>
		private void PopulateData(EF5DataSet data, TextWriter writer, string[] tablesToAlwaysOutput)
		{
			// Populate the tables.
			foreach (EF5DataTable table in data.Tables)
			{
				if (Array.IndexOf(tablesToAlwaysOutput, table.TableName) >= 0)
				{
					writer.WriteLine(stars);
					writer.WriteLine(stars);

					//Check if there is a primary key in the table
					int primaryKeyColumnIndex = -1;
					// Same test and order as the IDENTITY choice in CreateSchema. That column is
					// left out of the INSERT because the server generates its values 1, 2, 3… in
					// insert order. The stored key values are not kept.
					for (int i = 0; i < table.Columns.Count; i++)
					{
						EF5DataColumn column = table.Columns[i];
						if (column.PrimaryKey == true && GetSQLType(column.DataType) == SqlDbType.Int)
						{
							primaryKeyColumnIndex = i;
							break;
						}
					}

					StringBuilder commandText = new StringBuilder();
					commandText.Append(string.Format("INSERT INTO [{0}].[{1}] (", SchemaName, table.TableName));

					//Only set database values, as primary key will be overwrriten by database
					bool firstColumnSkipped = false;
					for (int i = 0; i < table.Columns.Count; i++)
					{
						EF5DataColumn column = table.Columns[i];
						if (i != primaryKeyColumnIndex)
						{
							if (firstColumnSkipped) commandText.Append(",");
							firstColumnSkipped = true;
							commandText.Append("[" + column.ColumnName + "]");
						}
					}

					commandText.Append(") VALUES (");
					// Column list shared by every row of this table. Each row copies it before
					// adding values.
					string rowColumnNames = commandText.ToString();

					foreach (EF5DataRow row in table.Rows)
					{
						//Create a cache of the row SQL up to the values
						StringBuilder rowCommand = new StringBuilder(rowColumnNames);
						firstColumnSkipped = false;

						for (int i = 0; i < table.Columns.Count; i++)
						{
							if (i != primaryKeyColumnIndex)
							{
								EF5DataColumn column = table.Columns[i];

								object colValue = FilterRowData(row[i]);

								if (firstColumnSkipped) 
									rowCommand.Append(",");
								firstColumnSkipped = true;

								//Added as bit wasn't accepted. Either true, false, or 1 or 0
								string colChar = column.DataType == typeof(string) || column.DataType == typeof(DateTime) || column.DataType == typeof(Guid) ? "'" : string.Empty;

								// bool becomes 1 or 0. byte[] becomes an unquoted hex literal,
								// e.g. {0x0A, 0xFF} gives 0x0AFF. DateTime uses the ISO form with
								// a 'T', which SQL Server reads the same under any language
								// setting.
								if (colValue is bool)
									colValue = (bool)colValue ? 1 : 0;
								else if (colValue is byte[])
									colValue = "0x" + Convert.ToHexString((byte[])colValue);
								else if (colValue is DateTime)
									colValue = ((DateTime)colValue).ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture);

								// Doubles embedded quotes, e.g. it's becomes it''s, so the literal
								// cannot end early.
								if (colChar.Length > 0 && colValue != null)
									colValue = colValue.ToString().Replace("'", "''");

								if (colValue == null || colValue is DBNull)
									rowCommand.Append("NULL");
								else
									rowCommand.AppendFormat(CultureInfo.InvariantCulture, "{2}{0}{1}{0}", colChar, colValue, column.DataType == typeof(string) ? "N" : string.Empty);
							}
						}

						// Each row is its own batch, so a failing row does not stop later ones.
						rowCommand.Append(")\nGO\n");

						OutputQueryCommand(rowCommand.ToString(), writer);
					}
				}
			}
		}

		/// <summary>
		/// Filter NaN (not valid for databases) to -1 (valid)
		/// </summary>
		private object FilterRowData(object val)
		{
			// SQL Server cannot store NaN in REAL or FLOAT columns. NaN becomes -1 of the same
			// type.
			if (val is float && Single.IsNaN((float)val))
				val = -1.0f;
			if (val is double && Double.IsNaN((double)val))
				val = -1.0d;

			return val;
		}

		private string StripSpaces(string text)
		{
			StringBuilder sb = new StringBuilder ();
			foreach (var item in text)
			{
				if (item != ' ')
					sb.Append(item);
			}

			return sb.ToString();
		}

		/// <summary>
		/// SQL server allows the following types
		/// Bit
		///	TinyInt (char or sbyte)   - Integer data from 0 through 255. 
		///	SmallInt - Integer data from –32,768 through 32,767.
		///	Int	- Integer data from –2^31 (-2,147,483,648) through 2^31-1 (2,147,483,647).
		///	BigInt - Integer data from –2^63 (-9,223,372,036,854,775,808) through 2^63-1 (9,223,372,036,854,775,807). 
		///	Real - Floating precision number data from -3.40E + 38 through 3.40E + 38.
		///	Float - Floating precision number data from -1.79E + 308 through 1.79E + 308.
		///	Money - Monetary data values from -263 (-922,337,203,685,477.5808) through 263 - 1 (+922,337,203,685,477.5807), with accuracy to a ten-thousandth of a monetary unit.
		///	Char - Fixed-length non-Unicode character data with a maximum length of 8,000 characters.
		///	Image - Variable-length binary data from 0 through 2^31-1 (2,147,483,647) bytes.
		///	DateTime - Date and time data from January 1, 1753, through December 31, 9999, with an accuracy of one-three-hundredth of a second (equivalent to 3.33 milliseconds or 0.00333 seconds).
		/// </summary> 
		private SqlDbType GetSQLType(Type t)
		{
			// Any type not listed throws, which leaves the script partly written.
			if (t == typeof(sbyte))
				return SqlDbType.Char;
			else if (t == typeof(short))
				return SqlDbType.SmallInt;
			else if (t == typeof(int))
				return SqlDbType.Int;
			else if (t == typeof(long))
				return SqlDbType.BigInt;
			else if (t == typeof(byte))
				return SqlDbType.TinyInt;
			else if (t == typeof(ushort))
				return SqlDbType.SmallInt;
			else if (t == typeof(uint))
				return SqlDbType.Int;
			else if (t == typeof(ulong))
				return SqlDbType.BigInt;
			else if (t == typeof(float))
				return SqlDbType.Real;
			else if (t == typeof(double))
				return SqlDbType.Float;
			else if (t == typeof(decimal))
				return SqlDbType.Money;
			else if (t == typeof(bool))
				return SqlDbType.Bit;
			else if (t == typeof(Guid))
				return SqlDbType.UniqueIdentifier;
			else if (t == typeof(byte[]))
				return SqlDbType.Image;
			else if (t == typeof(string))
				return SqlDbType.NVarChar;
			else if (t == typeof(DateTime))
				return SqlDbType.DateTime;
            else if (t == typeof(Char))
                return SqlDbType.NChar;
			else
				throw new Exception("Unable to get matching SQL CE type for type " + t.Name);


		}
		/// <summary>
		/// Writes a command to the output script
		/// </summary>
		private void OutputQueryCommand(string commandText, TextWriter writer)
		{
			// A null writer discards the command.
			if (writer != null)
				writer.WriteLine(commandText);
		}
	}
}
