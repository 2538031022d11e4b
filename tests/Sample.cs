using System;
using System.IO;
using System.Net;
using System.Security;
using EF5.DataTables;

namespace EARfit5.DatabaseConversionUtils.Tests
{
    /// <summary>
    /// The data set and small helpers the tests share.
    /// </summary>
    internal static class Sample
    {
        /// <summary>
        /// The Guid of the first row.
        /// </summary>
        public static readonly Guid Code = new Guid("8c1a2b3d-0000-4000-8000-000000000001");

        /// <summary>
        /// A data set of two tables: Items with a row of each type and a row with a null, and Notes without rows.
        /// </summary>
        public static EF5DataSet DataSet()
        {
            EF5DataTable items = new EF5DataTable("Items");
            // Id is the only key and is not nullable. The columns are indexed 0 to 7 in the order
            // they are added.
            items.Columns.Add(new EF5DataColumn("Id", typeof(int)) { PrimaryKey = true, IsNullable = false });
            // The 50 is the FieldSize, which the SQL script writes as NVARCHAR(50).
            items.Columns.Add(new EF5DataColumn("Name", typeof(string), 50));
            items.Columns.Add(new EF5DataColumn("Code", typeof(Guid)));
            items.Columns.Add(new EF5DataColumn("Data", typeof(byte[])));
            items.Columns.Add(new EF5DataColumn("Made", typeof(DateTime)));
            items.Columns.Add(new EF5DataColumn("Active", typeof(bool)));
            items.Columns.Add(new EF5DataColumn("Weight", typeof(double)));
            items.Columns.Add(new EF5DataColumn("Count", typeof(short)));
            // Values go in column order. The quote in O'Brien tests escaping, and the time has
            // seconds so the format is checked.
            items.Rows.Add(Row(items, 1, "O'Brien", Code, new byte[] { 1, 2, 3 }, new DateTime(2024, 5, 6, 7, 8, 9), true, 2.5, (short)300));
            // The null Weight, Guid.Empty and a negative short cover nulls and edge values.
            items.Rows.Add(Row(items, 2, "Smith", Guid.Empty, new byte[] { 9 }, new DateTime(2001, 2, 3), false, null, (short)-1));

            EF5DataTable notes = new EF5DataTable("Notes");
            notes.Columns.Add(new EF5DataColumn("NoteId", typeof(int)) { PrimaryKey = true, IsNullable = false });
            notes.Columns.Add(new EF5DataColumn("Text", typeof(string)));

            EF5DataSet ds = new EF5DataSet("Sample");
            ds.Tables.Add(items);
            ds.Tables.Add(notes);
            return ds;
        }

        /// <summary>
        /// Makes a row of the table with the given values.
        /// </summary>
        public static EF5DataRow Row(EF5DataTable table, params object[] values)
        {
            EF5DataRow row = table.NewRow();
            // The values are assigned by position, so their order and count must match the
            // columns.
            row.ItemArray = values;
            return row;
        }

        /// <summary>
        /// Makes a new empty folder.
        /// </summary>
        public static string Folder()
        {
            // Each call makes a new uniquely named folder, so tests never share files. The folders
            // are not deleted.
            return Directory.CreateTempSubdirectory("dcu").FullName;
        }

        /// <summary>
        /// Makes a secure string of the text.
        /// </summary>
        public static SecureString Secure(string text)
        {
            // NetworkCredential only converts between string and SecureString here; the user name
            // is unused.
            return new NetworkCredential(string.Empty, text).SecurePassword;
        }

        /// <summary>
        /// Reads the text of a secure string.
        /// </summary>
        public static string Plain(SecureString text)
        {
            return new NetworkCredential(string.Empty, text).Password;
        }
    }
}
