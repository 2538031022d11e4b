using System;
using System.Data;
using EF5.DataTables;
using System.Xml;

namespace EARfit5.DatabaseConversionUtils
{
    /// <summary>
    /// Class that defines how to load XML databases.
    /// </summary>
    public class LoadXMLDatabase : BaseLoadDatabases
    {
        /// <summary>
        /// Loads all of the tables in the database.
        /// </summary>
        public override EF5DataSet LoadAllTables(FileStorage file)
        {
            // Expects a root element with UtcSaved and DatabaseName, "Table" children with
            // TableName, and under each table "Column" elements (ColumnName, ColumnType,
            // IsPrimaryKey, IsNullable) and "Row" elements holding "Data" elements (Col, Value).
            EF5DataSet returnValue = new EF5DataSet();
            string name = file.FileName;
            XmlDocument doc = new XmlDocument();
            // With no resolver, DTDs and external entities are not fetched.
            doc.XmlResolver = null;

            doc.Load(name);

            XmlElement database = doc.DocumentElement;

            DateTime dateTime = this.GetDateTime(database, "UtcSaved");
            // Get the tables.
            returnValue.DataSetName = this.GetString(database, "DatabaseName");
            foreach (XmlElement table in database.SelectNodes("Table"))
            {
                EF5DataTable dTable = new EF5DataTable();
                dTable.TableName = this.GetString(table, "TableName");

                // Get the columns.
                foreach (XmlElement column in table.SelectNodes("Column"))
                {
                    EF5DataColumn dColumn = new EF5DataColumn();

                    dColumn.ColumnName = this.GetString(column, "ColumnName");
                    // Type.GetType resolves only names it can find, such as "System.Int32", and
                    // returns null for others. A missing attribute gives typeof(Object).
                    dColumn.DataType = this.GetType(column, "ColumnType");
                    dColumn.PrimaryKey = this.GetBoolean(column, "IsPrimaryKey");
                    dColumn.IsNullable = this.GetBoolean(column, "IsNullable");

                    dTable.Columns.Add(dColumn);
                }

                // Get the rows.
                foreach (XmlElement row in table.SelectNodes("Row"))
                {
                    EF5DataRow dRow = dTable.NewRow();

                    // Get the values.
                    var nodes = row.SelectNodes("Data");
                    // Columns with no matching Data element stay null in the row.
                    object[] values = new object[dTable.Columns.Count];
                    foreach (XmlElement data in nodes)
                    {
                        string columnName = this.GetString(data, "Col");
                        // Values are matched by column name, so Data elements may come in any
                        // order.
                        int idx = dTable.Columns.IndexOf(columnName);

                        // Ensure the table contains the column.
                        Type type = dTable.Columns[idx].DataType;

                        values[idx] = ConvertToType(type, data, "Value");
                    }

                    dRow.ItemArray = values;

                    // Add the table for the first row.
                    returnValue.Tables.Add(dTable);
                    dTable.Rows.Add(dRow);
                }

                returnValue.Tables.Add(dTable);
            }

            return returnValue;
        }

        /// <summary>
        /// Converts the given XML value to the appropriate .NET value.
        /// </summary>
        /// <param name="type">Type of the.</param>
        /// <param name="element">The element.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <returns>System.Object.</returns>
        private object ConvertToType(Type type, XmlElement element, string attributeName)
        {
            // A missing attribute always gives null. Empty text stays "" for string columns but
            // gives null for any other type.
            object result = null;
            XmlAttribute attr = element.Attributes[attributeName];
            if (attr != null)
            {
                string val = attr.Value;
                if (type == typeof(string))
                {
                    result = val;
                }
                else if (!String.IsNullOrEmpty(val))
                {
                    if (type == typeof(byte[]))
                    {
                        // byte[] values are stored as Base64.
                        result = Convert.FromBase64String(attr.Value);
                    }
                    else if (type == typeof(Guid))
                    {
                        // The Guid constructor throws FormatException on text that is not a Guid.
                        result = new Guid(val);
                    }
                    else
                    {
                        // Convert.ChangeType parses with the current culture, so "1.5" reads as
                        // one and a half only where '.' is the decimal separator.
                        result = Convert.ChangeType(attr.Value, type);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the date time.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <returns>DateTime.</returns>
        private DateTime GetDateTime(XmlElement element, string attributeName)
        {
            // A missing or unparseable value gives DateTime.MinValue, because TryParse sets it on
            // failure.
            DateTime value = DateTime.MinValue;
            XmlAttribute attr = element.Attributes[attributeName];
            if (attr != null)
            {
                DateTime.TryParse(attr.Value, out value);
            }
            return value;
        }

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <returns>System.String.</returns>
        private string GetString(XmlElement element, string attributeName)
        {
            // A missing attribute gives "" rather than null.
            string value = string.Empty;
            XmlAttribute attr = element.Attributes[attributeName];
            if (attr != null)
            {
                value = attr.Value;
            }
            return value;
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <returns>Type.</returns>
        private Type GetType(XmlElement element, string attributeName)
        {
            Type value = typeof(Object);
            XmlAttribute attr = element.Attributes[attributeName];
            if (attr != null)
            {
                value = System.Type.GetType(attr.Value);
            }
            return value;
        }

        /// <summary>
        /// Gets the boolean.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <returns><c>true</c> if the attribute holds true, <c>false</c> otherwise.</returns>
        private bool GetBoolean(XmlElement element, string attributeName)
        {
            // Anything other than "true" or "false", in any case, gives false.
            bool value = false;
            XmlAttribute attr = element.Attributes[attributeName];
            if (attr != null)
            {
                Boolean.TryParse(attr.Value, out value);
            }
            return value;
        }
    }
}
