namespace beltavia.MsCrm.QLibInterop
{
	using System;
	using beltavia.MsCrm.Core;

	/// <summary>
	/// Sets up q.Server login request for MS CRM v4.0.
	/// </summary>
	public class QServerMsCrmLoginRequest: QServerLoginRequestBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="QServerMsCrmLoginRequest"/> class
		/// and assigns its licifation credentials properties (name and data).
		/// </summary>
		/// <param name="licName">Licence name info.</param>
		/// <param name="licData">Licence data into.</param>
		public QServerMsCrmLoginRequest(String licName, String licData):
			base("QMSCRM", licName, licData)
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="QServerMsCrmLoginRequest"/> class
		/// and assings its login request info.
		/// </summary>
		/// <param name="loginInfo">Login request info.</param>
		public QServerMsCrmLoginRequest(String loginInfo):base(loginInfo)
		{}

		/// <summary>
		/// Gets or sets q.Server client flag for MS CRM interop module.
		/// </summary>
		public String ClientFlag1
		{
			// The values live in the base key/value store under these lowercase keys.
			get{return this["clientflag_1"];}
			set{this["clientflag_1"] = value;}
		}

		/// <summary>
		/// Gets or sets CRM 4.0 SDK Service path.
		/// </summary>
		public String CrmSdkServicePath
		{
			get{return this["crmsdkservicepath"];}
			set{this["crmsdkservicepath"] = value;}
		}

		/// <summary>
		/// Gets or sets CRM 4.0 Organization display name.
		/// </summary>
		public String OrgDispName
		{
			get{return this["orgdispname"];}
			set{this["orgdispname"] = value;}
		}

		/// <summary>
		/// Gets or sets CRM 4.0 Organization name.
		/// </summary>
		public String OrgName
		{
			get{return this["orgname"];}
			set{this["orgname"] = value;}
		}

		#region Overrides

		/// <summary>
		/// Converts this object to a string.
		/// </summary>
		/// <returns>Reference to a string that represents this object.</returns>
		public override String ToString()
		{
			// Serialising fails unless all three CRM settings are set; ClientFlag1 is optional.
			if (String.IsNullOrEmpty(CrmSdkServicePath))
				throw new QCrmFormatException("'CrmSdkServicePath' property is not set");

			if (String.IsNullOrEmpty(OrgDispName))
				throw new QCrmFormatException("'OrgDispName' property is not set");

			if (String.IsNullOrEmpty(OrgName))
				throw new QCrmFormatException("'OrgName' property is not set");

			return base.ToString();
		}

		#endregion
	}
}
