/*
 * Runs SaveSQLDatabase on the sample data plus one Notes row, under a German culture with only
 * Items named. It then checks the SQL Server script for drops, creates, identity keys and literal
 * inserts.
 */
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using EF5.DataTables;
using Xunit;

namespace EARfit5.DatabaseConversionUtils.Tests
{
    /// <summary>
    /// The SQL Server build script.
    /// </summary>
    public class SaveSQLDatabaseTests
    {
        /// <summary>
        /// The script creates every table and inserts the rows of the named tables only, each value as an
        /// SQL literal whatever the culture, and nulls as NULL.
        /// </summary>
        [Fact]
        public void ScriptCreatesTablesAndInsertsNamedOnes()
        {
            string dir = Sample.Folder();
            EF5DataSet ds = Sample.DataSet();
            // This row must not be inserted because only Items is named, so the script should hold
            // exactly the two Items inserts counted at the end.
            ds.Tables[1].Rows.Add(Sample.Row(ds.Tables[1], 7, "not output"));
            string current = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German writes 2.5 as 2,5, so the expected 2.5 in the insert shows values are
            // formatted without the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                new SaveSQLDatabase().SaveFile(ds, new OutputStorage(), false, new[] { "Items" });
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
                CultureInfo.CurrentCulture = culture;
            }

            // The test expects the script at this path relative to the working directory that was
            // current during SaveFile.
            string script = File.ReadAllText(Path.Combine(dir, "..\\..\\..\\..\\..\\Libraries\\EARfit5\\EARfitDAL\\Database\\SQL Server\\BuildEF5Database.sql"));

            Assert.Contains("if exists (select * from sysobjects where name = 'Notes')\n\tDROP TABLE [EF5].[Notes]", script);
            Assert.Contains("CREATE TABLE [EF5].[Items] (\n\t[Id] Int IDENTITY (1, 1) NOT NULL,\n\t[Name] NVARCHAR(50) NULL,", script);
            Assert.Contains("\t[Count] SmallInt NULL,\n\n\tCONSTRAINT \"PK_Items\"\n\tPRIMARY KEY CLUSTERED (\"Id\")\n)", script);
            Assert.Contains("CREATE TABLE [EF5].[Notes] (\n\t[NoteId] Int IDENTITY (1, 1) NOT NULL,\n\t[Text] NText NULL,", script);
            // Id is left out of the column list, matching its IDENTITY column. The quote in
            // O'Brien is doubled and the string gets the N prefix.
            Assert.Contains("INSERT INTO [EF5].[Items] ([Name],[Code],[Data],[Made],[Active],[Weight],[Count]) VALUES (N'O''Brien','8c1a2b3d-0000-4000-8000-000000000001',0x010203,'2024-05-06T07:08:09.000',1,2.5,300)", script);
            Assert.Contains("VALUES (N'Smith','00000000-0000-0000-0000-000000000000',0x09,'2001-02-03T00:00:00.000',0,NULL,-1)", script);
            Assert.Equal(2, Regex.Matches(script, "INSERT INTO").Count);
        }
    }
}
