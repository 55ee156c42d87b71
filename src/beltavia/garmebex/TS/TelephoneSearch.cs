/*
 * Static P/Invoke wrapper around the telephone-search DLL. Each public method calls the native
 * function and hands its return code to CheckError, which throws QATException with the error text
 * from the library or from the session when the code is not 0. Callers call Initialize first, then
 * get a session handle from CreateSession or CreateSessionByLogin, pass it to the search and
 * paging calls, and end with CloseSession. IsValidSessionHandle is the only call that skips the
 * error check.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace beltavia.garmebex.TS
{
	///<summary>
	///Provides methods for telephone searching with C# applications
	///</summary>
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static class TelephoneSearch
	{
		// DLL name.
		const string m_sDllName = "QTS.dll";

		/// <summary>
		/// With CharSet.Ansi the ini path is passed as a null-terminated ANSI string.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern UInt32 QTSInitialize(string v_pszIniFilePath);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
		private static extern UInt32 QTSCreateSession([Out] out Int32 v_phSession);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern UInt32 QTSCreateSessionByLogin(string v_sLoginInfo, StringBuilder v_sResponseInfo, Int32 v_iInfoSize, [Out] out Int32 v_phSession);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
		private static extern UInt32 QTSCloseSession([In] Int32 v_hSession);

		/// <summary>
		/// By default a bool return is marshalled as a 4-byte Win32 BOOL, and any nonzero value
		/// means true.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
		private static extern bool QTSIsValidSessionHandle([In] Int32 v_hSession);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
		private static extern UInt32 QTSSetToleranceLevel([In] Int32 v_hSession, [In] EQTSToleranceLevel v_iToleranceLevel);

		/// <summary>
		/// The query record goes in by reference, and the best match, the status and the result
		/// flags come back through out parameters.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
		private static extern UInt32 QTSBatchSearch([In] Int32 v_hSession, [In] EQTSBatchSearchFlags v_iFlags, [In] ref QTSRECORD v_pRecord,
			[Out] out QTSRECORD v_pFoundRecord, [Out] out EQTSStatus v_piStatus, [Out] out EBSResultFlags v_piResultFlags);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
		private static extern UInt32 QTSInteractiveSearch([In] Int32 v_hSession, [In] EQTSInteractiveSearchFlags v_iFlags, [In] ref QTSRECORD v_pRecord,
			[Out] out Int32 v_piCount, [Out] out EISResultFlags v_piResultFlags);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
		private static extern UInt32 QTSGetFoundRecordCount([In] Int32 v_hSession, [Out] out Int32 v_piCount);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall)]
		private static extern UInt32 QTSGetRecords([In] Int32 v_hSession,
			[Out, In, MarshalAs(UnmanagedType.LPArray)] QTSRECORD[] v_pRecords,
			[Out, In, MarshalAs(UnmanagedType.LPArray)] Int32[] v_piSimilarities,
			[In] Int32 v_iStartIndex, [In] Int32 v_iMaxCount, [Out] out Int32 v_piCount);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern void QTSGetError(StringBuilder v_sMessage, Int32 v_iMaxSize);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern void QTSGetSessionError([In] Int32 v_hSession, StringBuilder v_sMessage, Int32 v_iMaxSize);

		// Calls without a session read the library error text, the others the session's.
		static private void CheckError(UInt32 iErrorCode)
		{
			// Zero means success; any other code throws, with the code and the text kept in the
			// exception.
			if (iErrorCode != 0)
			{
				// The 256-character buffer's capacity is passed as the maximum size the native
				// side may write.
				StringBuilder oErrorMsg = new StringBuilder(256);
				QTSGetError(oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Used for calls that already have a session, so the message comes from that session and
		/// not from the library.
		/// </summary>
		static private void CheckError(Int32 v_hSession, UInt32 iErrorCode)
		{
			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QTSGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		static public void Initialize(string v_sIniFilePath)
		{
			CheckError(QTSInitialize(v_sIniFilePath));
		}

		static public void CreateSession(out int v_hSession)
		{
			// No session exists yet, so a failure is reported with the library-level error text.
			CheckError(QTSCreateSession(out v_hSession));
		}

		static public void CreateSessionByLogin(string v_sLoginInfo, out string v_sResponseInfo, out int v_iSession)
		{
			// Same terminator and response buffer rule as PhoneticHash.CreateSessionByLogin.
			v_sLoginInfo += "\0";
			// For a login "abc" the terminated string has length 4, so the response buffer's
			// capacity and the size passed in are both 4.
			StringBuilder sbResponseInfo = new StringBuilder(v_sLoginInfo.Length);
			CheckError(QTSCreateSessionByLogin(v_sLoginInfo, sbResponseInfo, v_sLoginInfo.Length, out v_iSession));
			v_sResponseInfo = sbResponseInfo.ToString();
		}

		static public void CloseSession(Int32 v_hSession)
		{
			// Checked without a session, so the error text is read from the library.
			CheckError(QTSCloseSession(v_hSession));
		}

		static public bool IsValidSessionHandle(Int32 v_hSession)
		{
			// Returns the native result directly and never throws on a false result.
			return QTSIsValidSessionHandle(v_hSession);
		}

		static public void SetToleranceLevel(int v_hSession, EQTSToleranceLevel v_iToleranceLevel)
		{
			CheckError(v_hSession, QTSSetToleranceLevel(v_hSession, v_iToleranceLevel));
		}

		static public void BatchSearch(int v_hSession, EQTSBatchSearchFlags v_iFlags, QTSRECORD v_oRecord,
			out QTSRECORD v_oFoundRecord, out EQTSStatus v_iStatus, out EBSResultFlags v_iResultFlags)
		{
			// v_oRecord is a by-value copy in this wrapper, so anything the native side writes
			// through ref does not reach the caller.
			CheckError(v_hSession, QTSBatchSearch(v_hSession, v_iFlags, ref v_oRecord, out v_oFoundRecord, out v_iStatus, out v_iResultFlags));
		}

		static public void GetFoundRecordCount(int v_hSession, out int v_iCount)
		{
			CheckError(v_hSession, QTSGetFoundRecordCount(v_hSession, out v_iCount));
		}

		/// <summary>
		/// Fills the caller's arrays, which must hold at least v_iMaxCount entries.
		/// </summary>
		static public void GetRecords(int v_hSession, QTSRECORD[] v_aRecords, int[] v_aiSimilarities,
			int v_iStartIndex, int v_iMaxCount, out int v_iCount)
		{
			// v_iCount reports how many entries were actually filled, which can be fewer than
			// v_iMaxCount.
			CheckError(v_hSession, QTSGetRecords(v_hSession, v_aRecords, v_aiSimilarities, v_iStartIndex, v_iMaxCount, out v_iCount));
		}

		static public void InteractiveSearch(int v_hSession, EQTSInteractiveSearchFlags v_iFlags, QTSRECORD v_oRecord,
			out int v_iCount, out EISResultFlags v_iResultFlags)
		{
			// The count reports how many records the search found, and they are then read with
			// GetFoundRecordCount and GetRecords; as in BatchSearch, the record is a local copy.
			CheckError(v_hSession, QTSInteractiveSearch(v_hSession, v_iFlags, ref v_oRecord, out v_iCount, out v_iResultFlags));
		}
	}
}
