namespace beltavia.MsCrm.SqlInterop
{
	using System;
	using System.Data.SqlClient;
	using beltavia.Common.Data;
	using beltavia.MsCrm.Core.Settings;

	/// <summary>
	/// Represents table db table base.
	/// This type can not be inherited or instantiated directly.
	/// </summary>
	public abstract class SqlTableBase: SqlDbTableBase
	{
		private readonly Boolean _cbIsQatDb;
		private readonly SQLLoginSettings _coLoginSettings;

		/// <summary>
		/// Initializes a new instance of the <see cref="SqlTableBase"/> class. Protected constructor.
		/// </summary>
		/// <param name="name">Tabel name.</param>
		/// <param name="qatDb">True if the table is in 'qat' database, False otherwise.</param>
		protected SqlTableBase(String name, Boolean qatDb, SQLLoginSettings settings) : base(name)
		{
			_cbIsQatDb = qatDb;
			_coLoginSettings = settings;
		}

		/// <summary>
		/// Implemntation of the OnInitializeConnection method. 
		/// </summary>
		protected override SqlConnection OnInitializeConnectionRequest()
		{
			// The flag chooses between the two databases; a new connection is created on each
			// request.
			return _cbIsQatDb ? new SqlConnection(_coLoginSettings.GetQConnString()) :
								new SqlConnection(_coLoginSettings.GetCRMConnString());
		}
	}
}
