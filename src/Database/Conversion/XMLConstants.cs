/*
 * Holds the element and attribute names that define the XML export format, one constant per name.
 * SaveXMLDatabase builds its output from these names.
 */
using System;

namespace EARfit5.DatabaseConversionUtils
{
	public class XMLConstants
	{
		/// <summary>
		/// The root element, which carries the save time and database name attributes.
		/// </summary>
		public const string DatabaseHeader = "EF5_XMLDatabase";
        public const string SaveDateAttributeName = "UtcSaved";
        public const string DatabaseNameAttributeName = "DatabaseName";

        public const string TableElementName = "Table"; 
        public const string TableNameAttributeName = "TableName";

        /// <summary>
        /// A Column element describes a column and carries its name, type, key and nullable
        /// attributes.
        /// </summary>
        public const string ColumnElementName = "Column";
        public const string ColumnNameAttributeName = "ColumnName";
        public const string ColumnTypeAttributeName = "ColumnType";
        public const string ColumnIsPrimaryKeyAttributeName = "IsPrimaryKey";
        public const string ColumnIsNullableAttributeName = "IsNullable";

        /// <summary>
        /// Within a row, each Data element pairs a column name ("Col") with its text value
        /// ("Value").
        /// </summary>
        public const string RowElementName = "Row";
        public const string RowDataElementName = "Data";
		//Not used, stores name of Table column, stores name of array column too
        public const string RowDataIndexAttributeName = "Index";
        public const string RowDataNameAttributeName = "Col";
        public const string RowDataValueAttributeName = "Value";
	}
}
