namespace EARfit5.DatabaseConversionUtils
{
	/// <summary>
	/// The types of file that can be output for the user.
	/// </summary>
	public enum FileExportType
	{
		/// <summary>
		/// A SQL text file. Only works in EARfit 5.40 and above
		/// </summary>
		SQL,

		/// <summary>
		/// A SQL CE local database file.
		/// </summary>
		SDF,

		/// <summary>
		/// An XML dump file
		/// </summary>
		XML,
	}
}
