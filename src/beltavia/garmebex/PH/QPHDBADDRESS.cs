/*
 * Address types for the duplicate-search engine. QPHDBADDRESS is the managed address that callers
 * fill in; besides the fields of QPHDBADDRESS_Internal it holds a code page, telephones and
 * extended fields. QPHDBADDRESS_Internal is the fixed-size Unicode struct that is marshalled to
 * the address-based engine calls. Flags and state share the single m_iFlags word, with StateMask
 * separating the two. The CompanyName property spreads one name over three parts of up to 255
 * characters.
 */
namespace beltavia.garmebex.PH
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Which address of an object a duplicate search works on
	/// </summary>
	public enum EQPHDBAddress
	{
		/// <summary>
		/// There is no member for 0, so default(EQPHDBAddress) is not one of the named values.
		/// </summary>
		NONE = -1,
		ADDR1 = 1,
		ADDR2 = 2
	}

	/// <summary>
	/// Engine-side ID of an indexed address
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct HQPHDBRECORD
	{
		/// <summary>
		/// Wraps the GUID in a sequential struct so it marshals as the engine's record handle.
		/// </summary>
		public Guid Value;
	}

	/// <summary>
	/// One telephone of an address
	/// </summary>
	public class QPHDBTelephoneInfo
	{
		public string m_sTelType;
		public string m_sTelCode;
		public string m_sTelNumber;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct QPHHASHINDEX
	{
		/// <summary>
		/// long is 64 bits on every platform, so the field is always 8 bytes.
		/// </summary>
		public long m_iHashIndex;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public struct QPHHASHSTRING
	{
		/// <summary>
		/// With ByValTStr the buffer holds 32 ANSI characters including the terminator, so at most
		/// 31 are passed and longer text is cut off.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string m_szHashString;
	}

	/// <summary>
	/// Address marshalled to the address-based engine calls
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct QPHDBADDRESS_Internal
	{
		/// <summary>
		/// Sequential layout means the field order and the SizeConst values define the native
		/// struct, so fields must not be reordered or resized.
		/// </summary>
		public int m_iFlags;
		public Guid m_oAddressID;
		public int m_iAddressType;
		/// <summary>
		/// 256 Unicode characters leave 255 for text, the same length as each part made by
		/// QPHDBADDRESS.Part.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string m_szCompanyName1;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string m_szCompanyName2;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string m_szCompanyName3;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string m_szTitle;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string m_szFirstName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string m_szLastName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
		public string m_szCountry;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
		public string m_szZIP;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 52)]
		public string m_szCity;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string m_szStreet;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
		public string m_szHouse;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
		public string m_szPostBox;

		/// <summary>
		/// Sets the strings to empty rather than leaving null, so every text field is marshalled as
		/// an empty buffer.
		/// </summary>
		public void Clear()
		{
			m_iFlags = 0;
			m_oAddressID = Guid.Empty;
			m_iAddressType = 0;
			m_szCompanyName1 = m_szCompanyName2 = m_szCompanyName3 = string.Empty;
			m_szTitle = m_szFirstName = m_szLastName = string.Empty;
			m_szCountry = m_szZIP = m_szCity = m_szStreet = m_szHouse = m_szPostBox = string.Empty;
		}
	}

	/// <summary>
	/// Address of a duplicate-search record
	/// </summary>
	public class QPHDBADDRESS
	{
		// The address state is kept in the flags word, the only part of it that reaches the engine.
		private const int StateMask = (int)EQPHDBAddressState.DEACTIVATED;

		/// <summary>
		/// These public fields back the properties below, and any field can be written directly.
		/// </summary>
		public int m_iFlags;
		public Guid m_oAddressID;
		public int m_iAddressType;
		/// <summary>
		/// The struct has no code-page field, so this value stays on the managed side.
		/// </summary>
		public EQATCodePage m_iCodePage;
		public string m_szCompanyName1;
		public string m_szCompanyName2;
		public string m_szCompanyName3;
		public string m_szTitle;
		public string m_szFirstName;
		public string m_szLastName;
		public string m_szCountry;
		public string m_szZIP;
		public string m_szCity;
		public string m_szStreet;
		public string m_szHouse;
		public string m_szPostBox;

		/// <summary>
		/// Both collections are readonly and exposed by reference; Clear empties them instead of
		/// replacing them, so references held by callers stay valid.
		/// </summary>
		private readonly List<QPHDBTelephoneInfo> _oTelephoneList = new List<QPHDBTelephoneInfo>();
		private readonly Dictionary<string, string> _oExtendedFields = new Dictionary<string, string>();

		public QPHDBADDRESS()
		{
			// Runs Clear so every string starts empty instead of null.
			Clear();
		}

		/// <summary>
		/// The getter returns the whole word, state bits included. The setter ORs the new value
		/// over the state bits that are currently set, so setting flags never clears the state.
		/// </summary>
		public EQPHDBAddressFlags Flags { get { return (EQPHDBAddressFlags)m_iFlags; } set { m_iFlags = (int)value | (m_iFlags & StateMask); } }
		/// <summary>
		/// The getter masks out everything except the state bits; the setter clears those bits
		/// first and then ORs in the new state, leaving the other flags as they are.
		/// </summary>
		public EQPHDBAddressState AddressState { get { return (EQPHDBAddressState)(m_iFlags & StateMask); } set { m_iFlags = (m_iFlags & ~StateMask) | (int)value; } }
		public int AddressType { get { return m_iAddressType; } set { m_iAddressType = value; } }
		public Guid AddressID { get { return m_oAddressID; } set { m_oAddressID = value; } }

		/// <summary>
		/// The company name parts joined by single spaces; set splits it into parts of 255 characters.
		/// </summary>
		public string CompanyName
		{
			get
			{
				// A null first part counts as empty, so the join never fails on null.
				string result = m_szCompanyName1 ?? string.Empty;
				foreach (string part in new string[] { m_szCompanyName2, m_szCompanyName3 })
				{
					if (!string.IsNullOrEmpty(part))
					{
						// A space is added only if text is already present: parts "", "B", "C"
						// give "B C", not " B C".
						result += (result.Length > 0 ? " " : string.Empty) + part;
					}
				}
				return result;
			}
			set
			{
				// Null is taken as empty, which sets all three parts to empty.
				string data = value ?? string.Empty;
				// A 600-character name splits into 255, 255 and 90 characters; anything past 765
				// characters is dropped.
				m_szCompanyName1 = Part(data, 0);
				m_szCompanyName2 = Part(data, 1);
				m_szCompanyName3 = Part(data, 2);
			}
		}

		/// <summary>
		/// These setters write the part directly, without the 255-character split.
		/// </summary>
		public string CompanyName1 { get { return m_szCompanyName1; } set { m_szCompanyName1 = value; } }
		public string CompanyName2 { get { return m_szCompanyName2; } set { m_szCompanyName2 = value; } }
		public string CompanyName3 { get { return m_szCompanyName3; } set { m_szCompanyName3 = value; } }
		public string Title { get { return m_szTitle; } set { m_szTitle = value; } }
		public string FirstName { get { return m_szFirstName; } set { m_szFirstName = value; } }
		public string LastName { get { return m_szLastName; } set { m_szLastName = value; } }
		public string Country { get { return m_szCountry; } set { m_szCountry = value; } }
		public string ZIP { get { return m_szZIP; } set { m_szZIP = value; } }
		public string City { get { return m_szCity; } set { m_szCity = value; } }
		public string Street { get { return m_szStreet; } set { m_szStreet = value; } }
		public string House { get { return m_szHouse; } set { m_szHouse = value; } }
		public List<QPHDBTelephoneInfo> TelephoneList { get { return _oTelephoneList; } }
		public Dictionary<string, string> ExtendedFields { get { return _oExtendedFields; } }

		public void Clear()
		{
			m_iFlags = 0;
			m_oAddressID = Guid.Empty;
			m_iAddressType = 0;
			// Clear also resets the code page to the system ANSI code page, unlike the struct's
			// Clear, which has no code page.
			m_iCodePage = EQATCodePage.CPSYSTEM;
			m_szCompanyName1 = m_szCompanyName2 = m_szCompanyName3 = string.Empty;
			m_szTitle = m_szFirstName = m_szLastName = string.Empty;
			m_szCountry = m_szZIP = m_szCity = m_szStreet = m_szHouse = m_szPostBox = string.Empty;
			_oTelephoneList.Clear();
			_oExtendedFields.Clear();
		}

		/// <summary>
		/// Returns the index-th 255-character slice of data, or empty when it starts past the end
		/// of data.
		/// </summary>
		private static string Part(string data, int index)
		{
			int start = index * 255;
			// For 300 characters and index 1, start is 255 and the length is Math.Min(255, 45) =
			// 45; for index 2, start 510 is past the end, so the result is empty.
			return start >= data.Length ? string.Empty : data.Substring(start, Math.Min(255, data.Length - start));
		}
	}
}
