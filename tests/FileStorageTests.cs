/*
 * Writes a two-file response file to a temp folder, parses it with FileStorage.ParseFiles and
 * checks names, decrypted passwords and the export type, vanilla flag, password and table of each
 * output.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace EARfit5.DatabaseConversionUtils.Tests
{
    /// <summary>
    /// The response file.
    /// </summary>
    public class FileStorageTests
    {
        /// <summary>
        /// Files, their decrypted passwords and their outputs are read from the response file.
        /// </summary>
        [Fact]
        public void ParseFilesReadsFilesAndOutputs()
        {
            string response = Path.Combine(Sample.Folder(), "response.xml");
            File.WriteAllText(response, @"<DatabaseConversion>
  <File FileName=""a.sdf"" Password=""Wm60ZhQ2UwdkscWL3BIV5A=="">
    <OutputType OutputPath=""a.xml"" OutputVanilla=""true"" />
    <OutputType OutputPath=""b.sdf"" Password=""own"" />
    <OutputType OutputPath=""c.xml"" Table=""Items"" />
  </File>
  <File FileName=""b.mdb"" />
</DatabaseConversion>");

            List<FileStorage> files = FileStorage.ParseFiles(response);

            Assert.Equal(new[] { "a.sdf", "b.mdb" }, files.ConvertAll(f => f.FileName));
            Assert.Equal("pa ss=wörd", Sample.Plain(files[0].Password));
            // A File with no Password attribute gets null, and one with no OutputType children
            // gets an empty list, not null.
            Assert.Null(files[1].Password);
            Assert.Empty(files[1].Outputs);

            List<OutputStorage> outputs = files[0].Outputs;
            // The third output has a Table attribute and is expected as SQL despite its .xml path.
            Assert.Equal(new[] { FileExportType.XML, FileExportType.SDF, FileExportType.SQL }, outputs.ConvertAll(o => o.ExportType));
            Assert.Equal(new[] { true, false, false }, outputs.ConvertAll(o => o.OutputVanilla));
            // An output without its own Password is expected to share the file's SecureString
            // instance.
            Assert.Same(files[0].Password, outputs[0].Password);
            Assert.Equal("own", Sample.Plain(outputs[1].Password));
            Assert.Equal("Items", outputs[2].Table);
        }
    }
}
