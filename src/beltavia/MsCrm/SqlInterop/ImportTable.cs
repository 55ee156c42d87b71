namespace beltavia.MsCrm.SqlInterop
{
	using beltavia.MsCrm.Core.Settings;

	/// <summary>
	/// Represents the Import table of the qat database. This type can not be inherited.
	/// </summary>
	public sealed class ImportTable: SqlTableBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ImportTable"/> class. 
		/// </summary>
		public ImportTable(SQLLoginSettings settings):base(settings.ImportTableName, true, settings){}
	}
}
