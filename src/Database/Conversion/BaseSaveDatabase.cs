using EF5.DataTables;
using System.Data.SqlServerCe;
using EF5.Version;

namespace EARfit5.DatabaseConversionUtils
{
	public abstract class BaseSaveDatabase
	{
		public abstract string DatabaseExtension { get; }

		public abstract void SaveFile(EF5DataSet ds, OutputStorage output, bool copyFileDateTime, string[] tablesToAlwaysOutput);

	}
}
