/*
 * Runs the converter end to end. One test calls Program.Main in process on an XML dump of the
 * sample data and reads both outputs back. The other starts the built DLL with dotnet and checks
 * the exit code and message for an unsupported output extension.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EF5.DataTables;
using Xunit;

namespace EARfit5.DatabaseConversionUtils.Tests
{
    /// <summary>
    /// The start: a response file in, every output written.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// An XML dump converts to XML and to a .sdf that hold its tables and rows.
        /// </summary>
        [Fact]
        public void MainConvertsEachFileToEachOutput()
        {
            string dir = Sample.Folder();
            // The input is written by the same XML saver whose format the program must then load.
            new SaveXMLDatabase().SaveFile(Sample.DataSet(), new OutputStorage { OutputPath = Path.Combine(dir, "in.xml") }, false, new string[0]);
            string response = Path.Combine(dir, "response.xml");
            File.WriteAllText(response, "<DatabaseConversion><File FileName=\"" + Path.Combine(dir, "in.xml") + "\">"
                + "<OutputType OutputPath=\"" + Path.Combine(dir, "out.xml") + "\" />"
                + "<OutputType OutputPath=\"" + Path.Combine(dir, "out.sdf") + "\" /></File></DatabaseConversion>");

            // The second argument names the Items table, and Main is expected to return 0 once
            // every output is written.
            Assert.Equal(0, Program.Main(new[] { response, "Items" }));

            EF5DataSet xml = new LoadXMLDatabase().LoadAllTables(new FileStorage { FileName = Path.Combine(dir, "out.xml") });
            EF5DataSet sdf = new LoadCompactSQLDatabases().LoadAllTables(new FileStorage { FileName = Path.Combine(dir, "out.sdf") });
            foreach (EF5DataSet ds in new[] { xml, sdf })
            {
                Assert.Equal(new[] { "Items", "Notes" }, ds.Tables.Select(t => t.TableName));
                // Ids 1 and 2 from the sample rows must survive both conversions, and Notes, which
                // has no rows, must stay empty.
                Assert.Equal(new object[] { 1, 2 }, ds.Tables[0].Rows.Select(r => r[0]));
                Assert.Equal("O'Brien", ds.Tables[0].Rows[0][1]);
                Assert.Empty(ds.Tables[1].Rows);
            }
        }

        /// <summary>
        /// An output of an unknown type stops the program with exit code 2.
        /// </summary>
        [Fact]
        public void UnknownOutputTypeExitsWithTwo()
        {
            string dir = Sample.Folder();
            File.WriteAllText(Path.Combine(dir, "response.xml"), "<DatabaseConversion><File FileName=\"in.xml\"><OutputType OutputPath=\"out.txt\" /></File></DatabaseConversion>");
            // A separate process is started so the exit code is read from the process itself.
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "DatabaseConversionUtils.dll"));
            // This relative path resolves against the working directory set below, where the
            // response file was written.
            start.ArgumentList.Add("response.xml");
            start.WorkingDirectory = dir;
            start.RedirectStandardOutput = true;

            using (Process process = Process.Start(start))
            {
                // Reading standard output to the end before WaitForExit keeps a full pipe buffer
                // from blocking the child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                Assert.Equal(2, process.ExitCode);
                // The 'txt' comes from the extension of out.txt.
                Assert.Contains("Invalid export type: 'txt'", output);
            }
        }
    }
}
