using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using EF5.DataTables;
using Microsoft.Data.Sqlite;
using Xunit;

namespace EARfit5.DatabaseConversionUtils.Tests
{
    /// <summary>
    /// Each kind of database, loaded and saved through the converter's own classes.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// An XML dump comes back with each table once, the same columns and the same values; a value left out is null.
        /// </summary>
        [Fact]
        public void XmlDumpRoundTrips()
        {
            string path = Path.Combine(Sample.Folder(), "db.xml");
            EF5DataSet saved = Sample.DataSet();
            new SaveXMLDatabase().SaveFile(saved, new OutputStorage { OutputPath = path }, false, new string[0]);

            EF5DataSet loaded = new LoadXMLDatabase().LoadAllTables(new FileStorage { FileName = path });

            Assert.Equal("Sample", loaded.DataSetName);
            Assert.Equal(2, loaded.Tables.Count);
            for (int t = 0; t < 2; t++)
            {
                Assert.Equal(saved.Tables[t].TableName, loaded.Tables[t].TableName);
                Assert.Equal(Describe(saved.Tables[t]), Describe(loaded.Tables[t]));
                Assert.Equal(saved.Tables[t].Rows.Select(r => r.ItemArray), loaded.Tables[t].Rows.Select(r => r.ItemArray));
            }

            // The removed text must match exactly what SaveXMLDatabase writes for the first row's
            // Name; if it does not, nothing is removed and values[1] stays "O'Brien".
            File.WriteAllText(path, File.ReadAllText(path).Replace("<Data Col=\"Name\" Value=\"O'Brien\" />", string.Empty));
            object[] values = new LoadXMLDatabase().LoadAllTables(new FileStorage { FileName = path }).Tables[0].Rows[0].ItemArray;
            // Indexes 0, 1 and 7 are Id, Name and Count, so this also checks that the removal
            // touched only Name.
            Assert.Equal(new object[] { 1, null, (short)300 }, new[] { values[0], values[1], values[7] });
        }

        /// <summary>
        /// A .sdf keeps the tables, keys (a spaced name too) and typed values; without outputData only the named tables get rows.
        /// </summary>
        [Fact]
        public void CompactDatabaseRoundTrips()
        {
            string path = Path.Combine(Sample.Folder(), "db.sdf");
            EF5DataSet saved = Sample.DataSet();
            // A key column with a space in its name checks that keys with spaced names survive the
            // save and load.
            saved.Tables[1].Columns[0].ColumnName = "Note Id";
            ManageCompactSQLDatabase.SaveFile(saved, path, Sample.Secure("pw"), true, new string[0]);

            EF5DataSet loaded = new LoadCompactSQLDatabases().LoadAllTables(new FileStorage { FileName = path, Password = Sample.Secure("pw") });

            Assert.Equal(new[] { "Items", "Notes" }, loaded.Tables.Select(t => t.TableName));
            EF5DataTable items = loaded.Tables[0];
            // There are eight columns and only the first, Id, is a key.
            Assert.Equal(new[] { true, false, false, false, false, false, false, false }, items.Columns.Select(c => c.PrimaryKey));
            Assert.Equal(saved.Tables[0].Columns.Select(c => c.DataType), items.Columns.Select(c => c.DataType));
            Assert.Equal(saved.Tables[0].Rows[0].ItemArray, items.Rows[0].ItemArray);
            // Weight is null in the second sample row, and it comes back from a .sdf as DBNull.
            Assert.Equal(DBNull.Value, items.Rows[1][6]);
            Assert.Equal((short)-1, items.Rows[1][7]);

            // Notes gets a row while Items keeps its two. Saving with outputData false writes rows
            // only for the named table, so Items comes back empty.
            saved.Tables[1].Rows.Add(Sample.Row(saved.Tables[1], 7, "kept"));
            ManageCompactSQLDatabase.SaveFile(saved, path, null, false, new[] { "Notes" });
            // This file was saved with no password, so a null password opens it.
            loaded = ManageCompactSQLDatabase.LoadDataset(path, null, true);
            Assert.Empty(loaded.Tables[0].Rows);
            Assert.Equal(new object[] { 7, "kept" }, loaded.Tables[1].Rows.Single().ItemArray);
        }

        /// <summary>
        /// A .sdf saved with a password does not open with another one: the load fails, it gives no empty data set.
        /// </summary>
        [Fact]
        public void CompactDatabaseRefusesWrongPassword()
        {
            string path = Path.Combine(Sample.Folder(), "db.sdf");
            ManageCompactSQLDatabase.SaveFile(Sample.DataSet(), path, Sample.Secure("pw"), true, new string[0]);
            // The console is captured to read the failure message. It is restored in finally
            // because Console.Out is shared by the whole process.
            StringWriter console = new StringWriter();
            TextWriter original = Console.Out;
            Console.SetOut(console);
            try
            {
                Assert.ThrowsAny<Exception>(() => ManageCompactSQLDatabase.LoadDataset(path, Sample.Secure("other")));
            }
            finally
            {
                Console.SetOut(original);
            }

            Assert.Contains("Failed to open '" + path + "'", console.ToString());
        }

        /// <summary>
        /// The file name and password come out of a connection string, with spaces after semicolons and '=' in the password.
        /// </summary>
        [Fact]
        public void ConnectionStringGivesFileAndPassword()
        {
            string fileName = null;
            SecureString password = new SecureString();
            ManageCompactSQLDatabase.ParseConnectionString("Data Source=\"C:\\db.sdf\";Password=secret", ref fileName, ref password);

            Assert.Equal("C:\\db.sdf", fileName);
            Assert.Equal("secret", Sample.Plain(password));

            password = new SecureString();
            // A space after the semicolon is allowed, and the value is split at its first '='
            // only, so "a=b" stays whole.
            ManageCompactSQLDatabase.ParseConnectionString("Data Source=a.sdf; Password=a=b", ref fileName, ref password);
            Assert.Equal("a.sdf", fileName);
            Assert.Equal("a=b", Sample.Plain(password));
        }

        /// <summary>
        /// A Jet database loads with its declared columns, and its text Guids are parsed or replaced.
        /// </summary>
        [Fact]
        public void JetDatabaseLoads()
        {
            string path = Path.Combine(Sample.Folder(), "db.mdb");
            // Pooling=False releases the file when the connection is disposed, before the loader
            // opens it.
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + path + ";Pooling=False"))
            {
                conn.Open();
                SqliteCommand cmd = conn.CreateCommand();
                // The .mdb is written as a SQLite file. OldID is declared as text, and the loader
                // reports it as a nullable Guid.
                cmd.CommandText = "CREATE TABLE [People] ([Id] Int NOT NULL PRIMARY KEY, [Name] NVARCHAR(50) NOT NULL, [OldID] NVARCHAR(16) NULL);"
                    + "INSERT INTO People VALUES (1, 'a', '" + Sample.Code + "'), (2, 'b', 'bad'), (3, 'c', 'bad'), (4, 'd', '')";
                cmd.ExecuteNonQuery();
            }

            EF5DataTable table = new LoadJetDatabases().LoadAllTables(new FileStorage { FileName = path }).Tables.Single();

            Assert.Equal("People", table.TableName);
            Assert.Equal(new[] { "Id:System.Int32:True:False", "Name:System.String:False:False", "OldID:System.Guid:False:True" }, Describe(table));
            // FieldSize comes from the declared lengths of Name (50) and OldID (16).
            Assert.Equal(new[] { 50, 16 }, table.Columns.Skip(1).Select(c => c.FieldSize));
            Guid[] guids = table.Rows.Select(r => (Guid)r[2]).ToArray();
            Assert.Equal(Sample.Code, guids[0]);
            Assert.Equal(guids[1], guids[2]);
            Assert.NotEqual(Guid.Empty, guids[1]);
            Assert.Equal(Guid.Empty, guids[3]);
        }

        /// <summary>
        /// Describes each column by its name, type, key and null flags.
        /// </summary>
        private static IEnumerable<string> Describe(EF5DataTable table)
        {
            // For example, "Id:System.Int32:True:False" means name, type, key and nullable.
            return table.Columns.Select(c => string.Join(":", c.ColumnName, c.DataType, c.PrimaryKey, c.IsNullable));
        }
    }
}
