/*
 * Serializes every table of an EF5DataSet into one indented XML document and writes it to the
 * output path. SaveFile builds the whole document in memory: a root element carrying the save time
 * and dataset name, then per table its column definitions followed by its rows. Each cell value
 * becomes text through ConvertValueToString. The XmlWriter writes into a StringBuilder through
 * StringWriterWithEncoding, so the declaration reads UTF-8, and the text is saved to disk only at
 * the end.
 */
using System;
using System.Text;
using EF5.DataTables;
using System.Xml;
using System.IO;

//Note: XML files can also include XMLSave stuff, with options for serialising and maintaining types, but using external XML for simplicity.
namespace EARfit5.DatabaseConversionUtils
{
    /// <summary>
    /// An XML dump of table data
    /// </summary>
    public class SaveXMLDatabase : BaseSaveDatabase
    {
        public override string DatabaseExtension { get { return "xml"; } }

        public override void SaveFile(EF5DataSet ds, OutputStorage output, bool copyFileDateTime, string[] tablesToAlwaysOutput)
        {
            // An existing file is removed first, and a failed delete is ignored; the StreamWriter
            // at the end overwrites the file anyway.
            if (File.Exists(output.OutputPath))
            {
                try
                {
                    File.Delete(output.OutputPath);
                }
                catch { }
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;

			StringBuilder builder = new StringBuilder();

            // A plain StringWriter reports UTF-16, which would make the XML declaration say
            // utf-16; the wrapper reports UTF-8 instead.
            XmlWriter writer = XmlWriter.Create(new StringWriterWithEncoding(builder, Encoding.UTF8), settings);
            try
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(XMLConstants.DatabaseHeader);

                // The timestamp uses DateTime.ToString() with the current culture, so its format
                // depends on the machine's settings.
                writer.WriteAttributeString(XMLConstants.SaveDateAttributeName, DateTime.UtcNow.ToString());
                writer.WriteAttributeString(XMLConstants.DatabaseNameAttributeName, ds.DataSetName.ToString());

                foreach (EF5DataTable table in ds.Tables)
                {
                    writer.WriteStartElement(XMLConstants.TableElementName);
                    writer.WriteAttributeString(XMLConstants.TableNameAttributeName, table.TableName.ToString());

                    // Column definitions come before rows, so a reader sees each column's name,
                    // CLR type name, key flag and nullability before any data; booleans are
                    // written as "True" or "False".
                    foreach (EF5DataColumn column in table.Columns)
                    {
                        writer.WriteStartElement(XMLConstants.ColumnElementName);

                        writer.WriteAttributeString(XMLConstants.ColumnNameAttributeName, column.ColumnName.ToString());
                        writer.WriteAttributeString(XMLConstants.ColumnTypeAttributeName, column.DataType.ToString());
                        writer.WriteAttributeString(XMLConstants.ColumnIsPrimaryKeyAttributeName, column.PrimaryKey.ToString());
                        writer.WriteAttributeString(XMLConstants.ColumnIsNullableAttributeName, column.IsNullable.ToString());

                        writer.WriteEndElement();
                    }

                    foreach (EF5DataRow row in table.Rows)
                    {	
						//Change: Not having several columns for arrays within rows, simply getting the array, and them simply inserting all in there.
						object[] items = row.ItemArray;

                        writer.WriteStartElement(XMLConstants.RowElementName);

						// ItemArray follows column order, so index i names its cell with
						// table.Columns[i].
						for (int i = 0; i < items.Length; i++)
						{
							writer.WriteStartElement(XMLConstants.RowDataElementName);

							writer.WriteAttributeString(XMLConstants.RowDataNameAttributeName, table.Columns[i].ColumnName);
							writer.WriteAttributeString(
								XMLConstants.RowDataValueAttributeName,
								ConvertValueToString(items[i]));

							writer.WriteEndElement();
						}

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement(); 

                writer.WriteEndDocument();
            }
            catch (Exception ex)
            {
				// Errors are only printed; the finally block still closes the writer and saves
				// whatever text was built, so a failure can leave an incomplete document on disk.
				Console.WriteLine("Failed to save: " + ex.Message);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }

				//Work-around. Need UTF8
				using (StreamWriter file = new StreamWriter(output.OutputPath))
					file.Write(builder.ToString());
            }
        }

        /// <summary>
        /// Null gives an empty string, and so does DBNull through its ToString. Byte arrays become
        /// Base64, so {1, 2, 3} is written as "AQID". Every other value uses its own ToString.
        /// </summary>
        private string ConvertValueToString(object val)
        {
            string v = string.Empty;
            if (val != null)
            {
                if (val.GetType() == typeof(byte[]))
                {
                    v = Convert.ToBase64String((byte[])val);
                }
                else
                {
                    v = val.ToString();
                }
            }
            return v;
        }
    }

	//Work-around for UTF8 saving in xml.
	//http://stackoverflow.com/a/957466/3293245
	class StringWriterWithEncoding : StringWriter
	{
		private Encoding encoding;

		/// <summary>
		/// The StringBuilder is shared with the caller, which reads the finished text from it after
		/// the XmlWriter closes.
		/// </summary>
		public StringWriterWithEncoding(StringBuilder builder, Encoding encoding) : base(builder)
		{
			this.encoding = encoding;
		}

		public override Encoding Encoding
		{
			get
			{
				return encoding;
			}
		}
	}
}
