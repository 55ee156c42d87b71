namespace beltavia.garmebex.TS
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Structure q.TransScript record.
	/// </summary>
	public struct QTSRECORD
	{
		/// <summary>
		/// Field order and the SizeConst values set the layout the native library reads, so fields
		/// must not be reordered, removed or resized.
		/// </summary>
		int m_iFlags;
		int m_iCodePage;
		/// <summary>
		/// ByValTStr reserves a fixed buffer that includes the terminating character, so at most
		/// 255 characters of each company name part are kept.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		string m_szCompanyName1;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		string m_szCompanyName2;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		string m_szCompanyName3;
		/// <summary>
		/// Fixed buffer of 12, so a salutation longer than 11 characters is cut short when
		/// marshalled.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=12)]
		string m_szSalutation;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
		string m_szTitle;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
		string m_szFirstName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		string m_szLastName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=48)]
		string m_szCountry;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)]
		string m_szZIP;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=52)]
		string m_szCity;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
		string m_szStreet;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=24)]
		string m_szHouse;
		/// <summary>
		/// Tells how many of the five telephone slots are in use; GetTelephones reads slots 1 to
		/// this count.
		/// </summary>
		int m_iTelephoneCount;
		int m_iTelephoneType1;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=24)]
		string m_szTelephoneCode1;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=44)]
		string m_szTelephoneNumber1;
		int m_iTelephoneType2;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=24)]
		string m_szTelephoneCode2;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=44)]
		string m_szTelephoneNumber2;
		int m_iTelephoneType3;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=24)]
		string m_szTelephoneCode3;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=44)]
		string m_szTelephoneNumber3;
		int m_iTelephoneType4;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=24)]
		string m_szTelephoneCode4;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=44)]
		string m_szTelephoneNumber4;
		int m_iTelephoneType5;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=24)]
		string m_szTelephoneCode5;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=44)]
		string m_szTelephoneNumber5;

		/// <summary>
		/// Gets or sets the record processing flags.
		/// </summary>
		/// <value>The processing flags.</value>
		public EQTSFlags Flags { get { return (EQTSFlags)m_iFlags; } set { m_iFlags = (int)value; } }
		/// <summary>
		/// Gets or sets the code page for the names and address strings.
		/// </summary>
		/// <value>The code page.</value>
		public EQATCodePage CodePage { get { return (EQATCodePage)m_iCodePage; } set { m_iCodePage = (int)value; } }
		/// <summary>
		/// Gets or sets the name of company.
		/// </summary>
		/// <value>The name of company.</value>
		public string CompanyName 
		{ 
			// Joins the non-empty parts with single spaces, so "A", "" and "C" give "A C". A null
			// first part is read as empty and adds no leading space.
			get 
			{
				// Copies the first part as it is, so a part that begins or ends with a space keeps
				// it and may give a double space.
				string result = m_szCompanyName1 ?? string.Empty;
				if (!string.IsNullOrEmpty(m_szCompanyName2))
				{
					if (!string.IsNullOrEmpty(result))
					{
						result += " ";
					}
					result += m_szCompanyName2;
				}
				if (!string.IsNullOrEmpty(m_szCompanyName3))
				{
					if (!string.IsNullOrEmpty(result))
					{
						result += " ";
					}
					result += m_szCompanyName3;
				}
				return result;
			} 
			// Splits the value into chunks of 255 characters, one per buffer. For example, 600
			// characters give 255, 255 and 90. Anything past 765 characters is dropped.
			set 
			{
				// Null is stored as empty, and all three parts are cleared first so that no tail
				// of an earlier, longer value remains.
				string data = value ?? string.Empty;
				m_szCompanyName1 = "";
				m_szCompanyName2 = "";
				m_szCompanyName3 = "";
				// 255 is the usable length of each 256-character buffer, leaving room for the
				// terminator.
				if (data.Length <= 255)
				{
					m_szCompanyName1 = data;
					return;
				}
				m_szCompanyName1 = data.Substring(0, 255);
				data = data.Substring(255);
				if (data.Length <= 255)
				{
					m_szCompanyName2 = data;
					return;
				}
				m_szCompanyName2 = data.Substring(0, 255);
				data = data.Substring(255);
				if (data.Length <= 255)
				{
					m_szCompanyName3 = data;
					return;
				}
				m_szCompanyName3 = data.Substring(0, 255);
			} 
		}
		/// <summary>
		/// Gets or sets the first name of company.
		/// </summary>
		/// <value>The first name of company.</value>
		public string CompanyName1 { get { return m_szCompanyName1; } set { m_szCompanyName1 = value; } }
		/// <summary>
		/// Gets or sets the second name of company.
		/// </summary>
		/// <value>The second name of company.</value>
		public string CompanyName2 { get { return m_szCompanyName2; } set { m_szCompanyName2 = value; } }
		/// <summary>
		/// Gets or sets the third name of company.
		/// </summary>
		/// <value>The third name of company.</value>
		public string CompanyName3 { get { return m_szCompanyName3; } set { m_szCompanyName3 = value; } }
		/// <summary>
		/// Gets or sets the salutation.
		/// </summary>
		/// <value>The salutation.</value>
		public string Salutation { get { return m_szSalutation; } set { m_szSalutation = value; } }
		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>The title.</value>
		public string Title { get { return m_szTitle; } set { m_szTitle = value; } }
		/// <summary>
		/// Gets or sets the first name.
		/// </summary>
		/// <value>The first name.</value>
		public string FirstName { get { return m_szFirstName; } set { m_szFirstName = value; } }
		/// <summary>
		/// Gets or sets the last name.
		/// </summary>
		/// <value>The last name.</value>
		public string LastName { get { return m_szLastName; } set { m_szLastName = value; } }
		/// <summary>
		/// Gets or sets the country.
		/// </summary>
		/// <value>The country.</value>
		public string Country { get { return m_szCountry; } set { m_szCountry = value; } }
		/// <summary>
		/// Gets or sets the ZIP.
		/// </summary>
		/// <value>The ZIP.</value>
		public string ZIP { get { return m_szZIP; } set { m_szZIP = value; } }
		/// <summary>
		/// Gets or sets the city.
		/// </summary>
		/// <value>The city.</value>
		public string City { get { return m_szCity; } set { m_szCity = value; } }
		/// <summary>
		/// Gets or sets the street.
		/// </summary>
		/// <value>The street.</value>
		public string Street { get { return m_szStreet; } set { m_szStreet = value; } }
		/// <summary>
		/// Gets or sets the house number.
		/// </summary>
		/// <value>The house number.</value>
		public string House { get { return m_szHouse; } set { m_szHouse = value; } }
		/// <summary>
		/// Gets or sets the telephone count.
		/// </summary>
		/// <value>The telephone count.</value>
		public int TelephoneCount { get { return m_iTelephoneCount; } set { m_iTelephoneCount = value; } }
		/// <summary>
		/// Gets or sets the telephone type1.
		/// </summary>
		/// <value>The telephone type1.</value>
		public EQTSPhoneType TelephoneType1 { get { return (EQTSPhoneType)m_iTelephoneType1; } set { m_iTelephoneType1 = (int)value; } }
		/// <summary>
		/// Gets or sets the telephone code1.
		/// </summary>
		/// <value>The telephone code1.</value>
		public string TelephoneCode1 { get { return m_szTelephoneCode1; } set { m_szTelephoneCode1 = value; } }
		/// <summary>
		/// Gets or sets the telephone number1.
		/// </summary>
		/// <value>The telephone number1.</value>
		public string TelephoneNumber1 { get { return m_szTelephoneNumber1; } set { m_szTelephoneNumber1 = value; } }
		/// <summary>
		/// Gets or sets the telephone type2.
		/// </summary>
		/// <value>The telephone type2.</value>
		public EQTSPhoneType TelephoneType2 { get { return (EQTSPhoneType)m_iTelephoneType2; } set { m_iTelephoneType2 = (int)value; } }
		/// <summary>
		/// Gets or sets the telephone code2.
		/// </summary>
		/// <value>The telephone code2.</value>
		public string TelephoneCode2 { get { return m_szTelephoneCode2; } set { m_szTelephoneCode2 = value; } }
		/// <summary>
		/// Gets or sets the telephone number2.
		/// </summary>
		/// <value>The telephone number2.</value>
		public string TelephoneNumber2 { get { return m_szTelephoneNumber2; } set { m_szTelephoneNumber2 = value; } }
		/// <summary>
		/// Gets or sets the telephone type3.
		/// </summary>
		/// <value>The telephone type3.</value>
		public EQTSPhoneType TelephoneType3 { get { return (EQTSPhoneType)m_iTelephoneType3; } set { m_iTelephoneType3 = (int)value; } }
		/// <summary>
		/// Gets or sets the telephone code3.
		/// </summary>
		/// <value>The telephone code3.</value>
		public string TelephoneCode3 { get { return m_szTelephoneCode3; } set { m_szTelephoneCode3 = value; } }
		/// <summary>
		/// Gets or sets the telephone number3.
		/// </summary>
		/// <value>The telephone number3.</value>
		public string TelephoneNumber3 { get { return m_szTelephoneNumber3; } set { m_szTelephoneNumber3 = value; } }
		/// <summary>
		/// Gets or sets the telephone type4.
		/// </summary>
		/// <value>The telephone type4.</value>
		public EQTSPhoneType TelephoneType4 { get { return (EQTSPhoneType)m_iTelephoneType4; } set { m_iTelephoneType4 = (int)value; } }
		/// <summary>
		/// Gets or sets the telephone code4.
		/// </summary>
		/// <value>The telephone code4.</value>
		public string TelephoneCode4 { get { return m_szTelephoneCode4; } set { m_szTelephoneCode4 = value; } }
		/// <summary>
		/// Gets or sets the telephone number4.
		/// </summary>
		/// <value>The telephone number4.</value>
		public string TelephoneNumber4 { get { return m_szTelephoneNumber4; } set { m_szTelephoneNumber4 = value; } }
		/// <summary>
		/// Gets or sets the telephone type5.
		/// </summary>
		/// <value>The telephone type5.</value>
		public EQTSPhoneType TelephoneType5 { get { return (EQTSPhoneType)m_iTelephoneType5; } set { m_iTelephoneType5 = (int)value; } }
		/// <summary>
		/// Gets or sets the telephone code5.
		/// </summary>
		/// <value>The telephone code5.</value>
		public string TelephoneCode5 { get { return m_szTelephoneCode5; } set { m_szTelephoneCode5 = value; } }
		/// <summary>
		/// Gets or sets the telephone number5.
		/// </summary>
		/// <value>The telephone number5.</value>
		public string TelephoneNumber5 { get { return m_szTelephoneNumber5; } set { m_szTelephoneNumber5 = value; } }

		#region Public methods

		/// <summary>
		/// Returns specified telephone.
		/// </summary>
		/// <param name="v_iIndex">Index of telephone. Valid index range is 1-5</param>
		/// <returns>Telephone</returns>
		public QTSPhoneInfo GetTelephone(int v_iIndex)
		{
			// Slots are numbered from 1, matching the TelephoneNumber1 to TelephoneNumber5 fields,
			// not from 0.
			switch (v_iIndex)
			{
				case 1:
					return new QTSPhoneInfo(m_szTelephoneCode1, m_szTelephoneNumber1, (EQTSPhoneType)m_iTelephoneType1);
				case 2:
					return new QTSPhoneInfo(m_szTelephoneCode2, m_szTelephoneNumber2, (EQTSPhoneType)m_iTelephoneType2);
				case 3:
					return new QTSPhoneInfo(m_szTelephoneCode3, m_szTelephoneNumber3, (EQTSPhoneType)m_iTelephoneType3);
				case 4:
					return new QTSPhoneInfo(m_szTelephoneCode4, m_szTelephoneNumber4, (EQTSPhoneType)m_iTelephoneType4);
				case 5:
					return new QTSPhoneInfo(m_szTelephoneCode5, m_szTelephoneNumber5, (EQTSPhoneType)m_iTelephoneType5);
				default:
					// Any index outside 1 to 5 fails here, including 0 and negative values.
					throw new ArgumentException("Index is outside of array. Valid index range is 1-5.", "v_iIndex");
			}
		}

		/// <summary>
		/// Returns information about telephones in current processing.
		/// </summary>
		/// <returns>List of telephones</returns>
		public List<QTSPhoneInfo> GetTelephones()
		{
			// A negative TelephoneCount makes this constructor throw. A count above 5 makes the
			// loop reach GetTelephone(6), which throws.
			List<QTSPhoneInfo> coResult = new List<QTSPhoneInfo>(m_iTelephoneCount);

			// Slots are read in order from 1, so entries past TelephoneCount are ignored even if
			// they hold data.
			for (int i = 1; i <= m_iTelephoneCount; i++)
			{
				coResult.Add(GetTelephone(i));
			}
			return coResult;
		}
		/// <summary>
		/// Returns information about telephones in current processing.
		/// </summary>
		/// <param name="v_ePhoneType">Type of the phone.</param>
		/// <returns>
		/// List of telephones of the given type
		/// </returns>
		public List<QTSPhoneInfo> GetTelephones(EQTSPhoneType v_ePhoneType)
		{
			// Same capacity and count rules as the overload without a type filter.
			List<QTSPhoneInfo> coResult = new List<QTSPhoneInfo>(m_iTelephoneCount);

			for (int i = 1; i <= m_iTelephoneCount; i++)
			{
				QTSPhoneInfo coPhoneInfo = GetTelephone(i);
				// Bit test: a phone is kept when its Type holds every flag set in v_ePhoneType.
				// With no flags set in v_ePhoneType, every phone matches.
				if ((coPhoneInfo.Type | v_ePhoneType) == coPhoneInfo.Type)
				{
					coResult.Add(coPhoneInfo);
				}
			}
			return coResult;
		}

		#endregion

	}

	/// <summary>
	/// Provides information about phone from telephone list <see cref="QTSRECORD"/>.Telephone
	/// </summary>
	public struct QTSPhoneInfo
	{
		/// <summary>
		/// Codes the phone.
		/// </summary>
		public string Code;
		/// <summary>
		/// Numbers the phone.
		/// </summary>
		public string Number;
		/// <summary>
		/// Types the phone.
		/// </summary>
		public EQTSPhoneType Type;

		/// <summary>
		/// Initializes a new instance of the <see cref="QTSPhoneInfo"/> struct.
		/// </summary>
		/// <param name="v_sCode">Phone code.</param>
		/// <param name="v_sNumber">Phone number.</param>
		/// <param name="v_eType">Type of the phone.</param>
		public QTSPhoneInfo(string v_sCode, string v_sNumber, EQTSPhoneType v_eType)
		{
			Code = v_sCode;
			Number = v_sNumber;
			Type = v_eType;
		}
		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return ToString(string.Empty);
		}
		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <param name="v_sFormat">The format.</param>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public string ToString(string v_sFormat)
		{
			if (!string.IsNullOrEmpty(v_sFormat))
			{
				// Replacements run one after another on the growing string, so an N or C inside
				// the inserted number or code is replaced again by the later steps. A null Number
				// or Code is replaced by an empty string.
				return v_sFormat.Replace("N", Number).Replace("C", Code).Replace("T", Type.ToString());
			}
			// With no format, only the number is returned, without code or type.
			return Number;
		}
	}

}
