/*
 * Exposes an address-checking interface backed by up to 16 configured web services, keeping a
 * ranking of those services and a table of client session handles. Initialize reads two INI files,
 * builds one WebAddressChecker per service, ranks them with CheckWebservices and then re-ranks
 * them periodically on a background thread. CreateSession walks the ranking until a service opens
 * a remote session, stores that pairing in the first free slot as a WebServiceSession and returns
 * the slot index as the handle. Session-based calls map the handle back to its service and remote
 * session id, while session-less calls go to the service ranked first. CloseSession and
 * Deinitialize stop the per-session threads and close the remote sessions.
 */
using System;

using System.Runtime;

namespace beltavia.garmebex.AC
{
	/// <summary>
	/// Binds one client handle to the service that opened it and to that service's remote session
	/// id, and keeps the remote session alive from a dedicated thread started in the constructor.
	/// </summary>
	internal class WebServiceSession 
	{
		private int									m_iWSSession;
		private System.Threading.Thread				m_oConfirmThread;
		private WebAddressChecker					m_oWebAC;
		
		public WebServiceSession(WebAddressChecker v_oWebAC, int v_iWSSession)
		{
			m_oWebAC = v_oWebAC;
			m_iWSSession = v_iWSSession;
			// The thread starts as soon as the object exists, so the keep-alive runs for the whole
			// time the session is stored in a slot.
			m_oConfirmThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.ConfirmThreadProc));
			m_oConfirmThread.Start();
		}
		
		public WebAddressChecker GetWebAddressChecker(out int v_iWSSession)
		{
			v_iWSSession=m_iWSSession;
			return m_oWebAC;
		}
		
		public void Close()
		{
			// The keep-alive thread is stopped before the remote session is closed, so it does not
			// go on pinging an id the service has already released.
			m_oConfirmThread.Abort();
			m_oWebAC.CloseSession(m_iWSSession);
		}
		
		private void ConfirmThreadProc()
		{
			while (true) 
			{
				try 
				{
					// The returned level is discarded; the call only keeps the remote session in
					// use. Exceptions are swallowed so a failed ping does not end the loop, and
					// the next attempt comes after the same wait.
					m_oWebAC.GetToleranceLevel(m_iWSSession);
				}
				catch (System.Exception) 
				{
				}
				
				// Sleep for 240 seconds
				for (int i=0;i<12000;i++)
					System.Threading.Thread.Sleep(20);
			}
		}
	}
	
	
	//
	//	QACWeb																	
	//

	internal class QACWeb: IQAC
	{
		/// <summary>
		/// Handles are indexes into m_aoSessions, so valid handles run from 0 to 1023.
		/// </summary>
		private const int				m_iMaxSessionsCount     = 1024;
		private const int               m_iMaxWebServicesCount  = 16;
		private const string			sConfigKey	            = "QACConfig";
		private const string			sWSCountKey				= "WebServicesCount";
		private const string            sSystemSection			= "System";
		private const string            sAddressCheckerSection	= "AddressChecker";
		private const string			sNoIniKeyError			= "invalid configuration file {0}: key \"{1}\" is not defined in section [{2}]";
		private const string			sMissingFunctionalityError  = "missing functionality";
		private const string			sNoSessionHandlesError		= "no more free session handles";
		private const string			sInvalidSessionHandleError  = "invalid session handle: {0}";

		/// <summary>
		/// A null slot is free; CloseSession sets a slot back to null to reuse it.
		/// </summary>
		private	WebServiceSession[]     m_aoSessions = new WebServiceSession[m_iMaxSessionsCount];
		private int				        m_iWSCount;
		/// <summary>
		/// Holds service indexes in rank order, one entry per service; entry 0 is the service used
		/// for session-less calls and the first one tried by CreateSession.
		/// </summary>
		private int[]			        m_aiWSPriority;
		private WebAddressChecker[]     m_aoWebAC;
		private System.Threading.Thread m_oCheckWebservicesThread;
		/// <summary>
		/// Taken as writer by CheckWebservices while it rebuilds the ranking and by CreateSession
		/// while it allocates a slot.
		/// </summary>
		private System.Threading.ReaderWriterLock     m_oWSPriorityRWLock;
		
		
		// Decodes a string of two hex-digits per character by XOR'ing each character with "123".
		private string DecodeStringXOR(string v_sInputStr)
		{
			string sResult="";
			
			// Each output character needs exactly two hex digits, so an odd length cannot be
			// decoded and yields an empty string.
			if (v_sInputStr.Length%2!=0) 
			{
				return "";
			}
			
			try 
			{
				for (int i=0;i<v_sInputStr.Length/2;i++) 
				{
					string sHex = v_sInputStr.Substring(i*2,2);
					// The key character cycles with the pair index: pairs 0, 1, 2, 3 use key
					// positions 0, 1, 2, 0. An input of 8 hex digits therefore gives 4 characters.
					char cOneCharConvert="123"[i%3];
					int iDecInt = Convert.ToInt32(sHex,16) ^ cOneCharConvert;
					
					sResult += Convert.ToChar(iDecInt);
				}
			}
			catch (System.Exception) 
			{
				// Any pair that is not valid hex makes Convert.ToInt32 throw, and the whole result
				// becomes an empty string rather than a partial one.
				return "";
			}
			
			return sResult;
		}


		public void Initialize(string v_sIniFilePath)
		{
			// Open QAC-ini file
			INIFile oQACIniFile = new INIFile(v_sIniFilePath);
			 
			// Read path to WebAddressChecker-ini file
			string sWebACIniPath = oQACIniFile.ReadString( sSystemSection, sConfigKey );
			
			if (sWebACIniPath == "") 
			{
				// A missing key in the first file is reported with that file's path; the check
				// below reports against the second file instead.
				throw new QATException(EQATErrorCode.INI_FILE_KEY_NOT_DEFINED, string.Format(sNoIniKeyError, v_sIniFilePath, sConfigKey, sSystemSection ) );
			}
			
			// Open WebAddressChecker-ini file
			INIFile oWebACIniFile = new INIFile(sWebACIniPath);
			
			// Get number of web services
			m_iWSCount = oWebACIniFile.ReadInteger( sAddressCheckerSection, sWSCountKey, 0 );
			
			// Maximum value for m_iWSCount is m_MaxWebServicesCount
			if (m_iWSCount>m_iMaxWebServicesCount) 
				m_iWSCount = m_iMaxWebServicesCount;
			
			if (m_iWSCount==0) 
			{
				throw new QATException(EQATErrorCode.INI_FILE_KEY_NOT_DEFINED, string.Format(sNoIniKeyError, sWebACIniPath, sWSCountKey, sAddressCheckerSection ) );
			}
			
			// Initialize web services
			m_aoWebAC = new WebAddressChecker[m_iWSCount];
			
			for (int i=0;i<m_iWSCount;i++) 
			{
				// Sections are numbered from 1, so WebService1 becomes m_aoWebAC[0]. A missing
				// Password key reads as an empty string, which decodes to an empty password.
				string sWSKey = string.Format("WebService{0}",i+1);
				string sURL = oWebACIniFile.ReadString( sWSKey, "Url" );
				string sUser = oWebACIniFile.ReadString( sWSKey, "User" );
				string sPassword = DecodeStringXOR( oWebACIniFile.ReadString( sWSKey, "Password","" ) );
				
				m_aoWebAC[i] = new WebAddressChecker( sURL, sUser, sPassword );
			}
			
			// Initialize service priority list
			m_aiWSPriority = new int[m_iWSCount];
			
			// The lock must exist before the first CheckWebservices call, which acquires it. The
			// ranking array is sized first for the same reason.
			m_oWSPriorityRWLock = new System.Threading.ReaderWriterLock();
			
			// The background checker is started only after at least one service has passed the
			// credential check; otherwise Initialize throws and no thread is left running.
			if ( !CheckWebservices() ) 
			{
				throw new QATException(EQATErrorCode.GENERAL, "No any web service accessible." );
			}
			
			// Start thread for checking web services

			m_oCheckWebservicesThread = new System.Threading.Thread(new System.Threading.ThreadStart(CheckWebservicesThreadProc));
			
			m_oCheckWebservicesThread.Start();
		}
		
		public void Deinitialize()
		{
			m_oCheckWebservicesThread.Abort();
			
			// Every slot is scanned, and a failing close is ignored so the remaining sessions
			// still get closed.
			for (int i=0; i < m_iMaxSessionsCount; i++) 
			{
				if (m_aoSessions[i]!=null) 
				{
					try 
					{
						CloseSession(i);
					}
					catch (System.Exception) 
					{
					}
				}
			}
		}
		
		/// <summary>
		/// Rebuilds m_aiWSPriority so the first service whose credentials check succeeds goes to
		/// entry 0 and all others keep their configured order behind it. Example with three
		/// services where service 0 fails and service 1 answers: 0 goes to entry 1, 1 goes to entry
		/// 0, and 2 goes to entry 2, giving [1,0,2]. If all three fail the result is [2,0,1] and
		/// false is returned. Once a service has answered, the services after it are not checked.
		/// </summary>
		private bool CheckWebservices()
		{
			bool bAccessibleFound=false;
			int iNextPriority=1;
			
			// Lock service priority list since it is going to be changed
			m_oWSPriorityRWLock.AcquireWriterLock(-1);
			
			for (int i=0;i<m_iWSCount;i++) 
			{
				bool bInaccessible=false;
				
				if (!bAccessibleFound) 					// First accessible web service will be 
				{							// the "preferred" server
					try 
					{
						m_aoWebAC[i].CheckCredentials();
					}
					catch (System.Exception) 
					{
						bInaccessible=true;
					}
					
					if (bInaccessible && i<m_iWSCount-1) 
					{					// Web service inaccessible, keep normal priority
						m_aiWSPriority[iNextPriority++]=i;
						continue;
					}
					m_aiWSPriority[0]=i;		// Web service accessible move to first priority
						// bAccessibleFound stays false when the server was the last one and did not
						// answer, so the caller can tell that no server is reachable.
						bAccessibleFound=!bInaccessible;
						continue;
				}
				
				m_aiWSPriority[iNextPriority++]=i; // Store normal priority
			}
			
			m_oWSPriorityRWLock.ReleaseWriterLock();
			
			return bAccessibleFound;
		}
		
		// Thread procedure for checking web services
		private void CheckWebservicesThreadProc()
		{
			while (true) 
			{
				// Sleep 300 seconds
				for (int i=0;i<1000;i++)
					System.Threading.Thread.Sleep(300);
				
				try 
				{
					CheckWebservices();
				}
				catch (System.Exception) 
				{
				
				}
			}
		}

		// Allocates, checks and returns a session handle from the list
		private int AllocSessionHandle()
		{
			int iHandle=0;
			
			// Get first empty slot
			while (m_aoSessions[iHandle]!=null) 
			{
				// The bound check comes right after the increment, so index 1024 is never read; -1
				// means all 1024 slots are taken.
				iHandle++;
				
				// Check if there are no more open slots
				if (iHandle==m_iMaxSessionsCount)
				{
					return -1;
				}
			}
			
			return iHandle;
		}


		private WebAddressChecker GetACWS()
		{
			// This uses the current ranking, so successive session-less calls can go to different
			// services after a re-check.
			return m_aoWebAC[m_aiWSPriority[0]];
		}

		/// <summary>
		/// The session keeps the service chosen when it was created, even if the ranking later
		/// changes, because the remote session id is only valid on that service.
		/// </summary>
		private WebAddressChecker GetACWS(int v_iSession, out int v_iWSSession)
		{
			if (v_iSession<0 || v_iSession>=m_iMaxSessionsCount) 
			{
				throw new QATException(EQATErrorCode.QAC_INVALID_PARAMETERS, string.Format(sInvalidSessionHandleError,v_iSession ) );
			}
			
			if (m_aoSessions[v_iSession]!=null) 
			{
				return m_aoSessions[v_iSession].GetWebAddressChecker(out v_iWSSession);
			}
			else 	// Invalid session
			{
				throw new QATException(EQATErrorCode.QAC_INVALID_PARAMETERS, string.Format(sInvalidSessionHandleError,v_iSession ) );
			}
		}




		public void CreateSession(out int v_iSession)
		{
			// The writer lock keeps CheckWebservices from reordering the list between the lookup
			// and the use of m_aiWSPriority[i], and keeps another CreateSession from taking the
			// same free slot before this one fills it.
			int iHandle;
			int iWSSession=-1;
			
			// Lock service priority list and session slots until the new session is stored
			m_oWSPriorityRWLock.AcquireWriterLock(-1);
			
			try 
			{
				iHandle=AllocSessionHandle();
				
				if (iHandle<0) 
				{
					throw new QATException(EQATErrorCode.NOT_ENOUGH_MEMORY, sNoSessionHandlesError );
				}
				
				int i=0;
				
				// Services are tried in rank order. When the last one fails too, its exception is
				// rethrown, the finally block releases the lock and no slot is filled.
				for (;i<m_iWSCount;i++) 
				{
					try 					// Find an accessible web service
					{
						iWSSession = m_aoWebAC[m_aiWSPriority[i]].CreateSession();
						break;
						
					}
					catch (Exception) 
					{
						if (i<m_iWSCount-1)		// It wasn't the last try, go to the next one
							continue;
							
						throw;				// Pass exception to the caller
						}
				}
				// Create a new session
				m_aoSessions[iHandle] = new WebServiceSession(m_aoWebAC[m_aiWSPriority[i]], iWSSession);
			}
			finally 
			{
				m_oWSPriorityRWLock.ReleaseWriterLock();
			}

			v_iSession=iHandle;
		}
			

		public void CreateSessionByLogin(string v_sLoginInfo, out string v_sResponseInfo, out int v_iSession)
		{
			throw new QATException(EQATErrorCode.QAC_MISSING_FUNCTIONALITY, sMissingFunctionalityError);
		}
		
		public void CloseSession(int v_iSession)
		{
			if (v_iSession<0 || v_iSession>=m_iMaxSessionsCount) 
			{
				throw new QATException(EQATErrorCode.QAC_INVALID_PARAMETERS, string.Format( sInvalidSessionHandleError,v_iSession) );
			}
			
			// Closing a free slot inside the valid range does nothing, which lets Deinitialize and
			// callers close a handle twice without error.
			if (m_aoSessions[v_iSession]!=null) 
			{
				m_aoSessions[v_iSession].Close();
				m_aoSessions[v_iSession]=null;
			}
		}
		
		public void GetToleranceLevel( int v_iSession, out EQACToleranceLevel v_iToleranceLevel )
		{
			int iWSSession;
			
			v_iToleranceLevel = (EQACToleranceLevel)GetACWS(v_iSession, out iWSSession).GetToleranceLevel(iWSSession);
		}
		
		public void SetToleranceLevel( int v_iSession, EQACToleranceLevel v_iToleranceLevel )
		{
			int iWSSession;
			
			GetACWS(v_iSession, out iWSSession).SetToleranceLevel(iWSSession, (int)v_iToleranceLevel);
		}
		
		public void CheckAddress(int v_iSession, QACADDRESS v_oSourceAddress, out QACADDRESS v_oResultAddress, out EQACStatus v_iResultStatus)
		{
			int iWSSession;
			QACWSAddressAndStatus oResult = GetACWS(v_iSession, out iWSSession).CheckAddress(iWSSession,v_oSourceAddress);
			
			v_oResultAddress = oResult.Address;
			v_iResultStatus = (EQACStatus)oResult.Status;
		}
		
		public void CheckWildcardAddress( int v_iSession, ref QACADDRESS v_oSourceAddress, out int v_oResultAddressesCount, out EQACStatus v_iResultStatus )
		{
			int iWSSession;
			// When exactly one address matches, a second request fetches it as the single entry
			// starting at index 0 and writes it into the caller's address. For any other count the
			// caller's address is left as passed in.
			QACWSAddressCountAndStatus oResult = GetACWS(v_iSession, out iWSSession).CheckWildcardAddress(iWSSession,v_oSourceAddress);
			// The reply has no address: the one match is what the engine writes back.
			if (oResult.AddressesCount == 1)
				v_oSourceAddress = GetACWS(v_iSession, out iWSSession).GetSimilarAddresses(iWSSession, 0, 1)[0].Address;
			
			v_oResultAddressesCount = oResult.AddressesCount;
			v_iResultStatus = (EQACStatus)oResult.Status;
		}

		public void CheckDialog(ref QACDIALOGINFO v_oDialogInfo, int v_iSession, QACADDRESS v_oSourceAddress, out QACADDRESS v_oResultAddress, out EQACStatus v_iResultStatus)
		{
			throw new QATException(EQATErrorCode.QAC_MISSING_FUNCTIONALITY, sMissingFunctionalityError);
		}	
		
		public void GetExtendedData( int v_iSession, out QACEXTENDEDDATA v_pExtendedData )
		{
			int iWSSession;
			
			v_pExtendedData = GetACWS(v_iSession, out iWSSession).GetExtendedData(iWSSession);
		}
		
		public void GetSimilarAddressCount( int v_iSession, out int v_iCount )
		{
			int iWSSession;
			
			v_iCount= GetACWS(v_iSession, out iWSSession).GetSimilarAddressCount(iWSSession);
		}

		public void GetSimilarAddresses( int v_iSession, out QACADDRESS[] v_oAddresses, out int[] v_iSimilarities, int v_iStartIndex, int v_iMaxCount, out int v_iCount )
		{
			int iWSSession;
			
			QACWSAddressAndSimilarity[] oResult = GetACWS(v_iSession, out iWSSession).GetSimilarAddresses(iWSSession, v_iStartIndex, v_iMaxCount);
			
			// The count is whatever the service returned, which may be fewer than v_iMaxCount; the
			// output arrays are sized to it.
			v_iCount = oResult.Length;
			
			v_oAddresses = new QACADDRESS[v_iCount];
			v_iSimilarities = new int[v_iCount];
			
			for (int i=0;i<v_iCount;i++) 
			{
				v_oAddresses[i] = oResult[i].Address;
				v_iSimilarities[i] = oResult[i].Similarity;
			}
		}
		
		public void ShiftAddress( int v_iSession, int v_iTakeFromIndex, int v_iInsertBeforeIndex )
		{
			int iWSSession;
			
			GetACWS(v_iSession, out iWSSession).ShiftAddress(iWSSession,v_iTakeFromIndex,v_iInsertBeforeIndex);
		}
		
		public void GetUserData( int v_iSession, out QACCITYUSERDATA[] v_oCityData, out QACZIPCITYUSERDATA[] v_oZIPCityData, out QACSTREETUSERDATA[] v_oStreetData, int v_iStartIndex, int v_iMaxCount, out int v_iCount ) 
		{
			int iWSSession;
			
			QACWSUserData[] oResult = GetACWS(v_iSession, out iWSSession).GetUserData(iWSSession, v_iStartIndex, v_iMaxCount);
			
			// Each returned record is split across three parallel arrays, so index i in each array
			// belongs to the same record.
			v_iCount = oResult.Length;
			
			v_oCityData = new QACCITYUSERDATA[v_iCount];
			v_oZIPCityData = new QACZIPCITYUSERDATA[v_iCount];
			v_oStreetData = new QACSTREETUSERDATA[v_iCount];
			
			for (int i=0;i<v_iCount;i++) 
			{
				v_oCityData[i] = oResult[i].CityData;
				v_oZIPCityData[i] = oResult[i].ZIPCityData;
				v_oStreetData[i] = oResult[i].StreetData;
			}
		}
		
		public void GetCompanyCount( int v_iSession, int v_iAddressIndex, out int v_iCount ) 
		{
			int iWSSession;
			
			v_iCount = GetACWS(v_iSession, out iWSSession).GetCompanyCount(iWSSession,v_iAddressIndex);
		}
		
		public void GetCompanyData( int v_iSession, int v_iAddressIndex, out QACCOMPANYDATA[] v_oCompanyData, int v_iCompanyStartIndex, int v_iMaxCount, out int v_iCount) 
		{
			int iWSSession;
			
			QACCOMPANYDATA[] oResult= GetACWS(v_iSession, out iWSSession).GetCompanyData(iWSSession,v_iAddressIndex,v_iCompanyStartIndex,v_iMaxCount);
			
			v_iCount = oResult.Length;
			
			v_oCompanyData = new QACCOMPANYDATA[v_iCount];
			
			for (int i=0;i<v_iCount;i++) 
			{
				v_oCompanyData[i] = oResult[i];
			}
		}
		
		
		
		//
		//	Functions that don't use sessions
		//
 
		public void ConvertAddressCP( ref QACADDRESS v_oSourceAddress, out QACADDRESS v_oTargetAddress, EQATCodePage v_TargetCodePage )
		{
			// Session-less calls like this one go to whichever service is ranked first at the
			// moment of the call.
			v_oTargetAddress = GetACWS().ConvertAddressCP( v_oSourceAddress, (int)v_TargetCodePage );
		}
		
		public void GetPostalData( int v_iSession, out int v_iPostalCode, out int v_iPackagesCenter, out int v_iLettersCenter, out int v_iDiscountRegion )
		{
			int iWSSession;
			// The four postal values are copied field by field from the single reply.
			QACWSPostalData oResult = GetACWS(v_iSession, out iWSSession).GetPostalData(iWSSession);
			
			v_iPostalCode = oResult.PostalCode;
			v_iPackagesCenter = oResult.PackagesCenter;
			v_iLettersCenter = oResult.LettersCenter;
			v_iDiscountRegion = oResult.DiscountRegion;
		}
		
		public void GetDatabaseCount( out int v_iCount )
		{
			v_iCount = GetACWS().GetDatabaseCount();
		}
		
		public void GetDatabaseInfo( out QACDATABASEINFO[] v_oDatabaseInfo, int v_iStartIndex, int v_iMaxCount, out int v_iCount)
		{
			// As with the other list calls, the output array is a new one sized to what the
			// service returned, not to v_iMaxCount.
			QACDATABASEINFO[] oResult = GetACWS().GetDatabaseInfo(v_iStartIndex,v_iMaxCount);
			
			v_iCount = oResult.Length;
			
			v_oDatabaseInfo = new QACDATABASEINFO[v_iCount];
			
			for (int i=0;i<v_iCount;i++) 
			{
				v_oDatabaseInfo[i] = oResult[i];
			}
		}


		public void CreateCursor(string v_sSelectFields, ref QACADDRESS v_oFilter, out int v_hCursor)
		{
			throw new QATException(EQATErrorCode.QAC_MISSING_FUNCTIONALITY, sMissingFunctionalityError);
		}
		
		public void CloseCursor(int v_hCursor)
		{
			throw new QATException(EQATErrorCode.QAC_MISSING_FUNCTIONALITY, sMissingFunctionalityError);
		}

		public void ReadAtCursor(int v_hCursor, out QACADDRESS v_oAddress, out int v_iEndFlag)
		{
			throw new QATException(EQATErrorCode.QAC_MISSING_FUNCTIONALITY, sMissingFunctionalityError);
		}
		
		public void RestartCursor(int v_hCursor)
		{
			throw new QATException(EQATErrorCode.QAC_MISSING_FUNCTIONALITY, sMissingFunctionalityError);
		}

		public void DEUCalcLeitcode( string v_sZIP, int v_iStreetCode, int v_iHouseNo, int v_iProductCode, out string v_sLeitcode, out string v_sParity )
		{
			// The service computes both the code and its parity; they are returned unchanged.
			QACWSCodeAndParity oResult = GetACWS().DEUCalcLeitcode(v_sZIP, v_iStreetCode, v_iHouseNo, v_iProductCode);
			
			v_sLeitcode = oResult.Code;
			v_sParity = oResult.Parity;
		}
		
		public void DEUCalcIdentcode( int v_iCustomerID, int v_iSeqNum, out string v_sIdentcode, out string v_sParity )
		{
			QACWSCodeAndParity oResult = GetACWS().DEUCalcIdentcode(v_iCustomerID, v_iSeqNum);
			
			v_sIdentcode = oResult.Code;
			v_sParity = oResult.Parity;
		}
		
		public void GetCheckData ( int v_iSession, out QACADDRESS v_oInputAddress, out QACADDRESS v_oResultAddress, out EQACStatus v_iResultStatus )
		{
			v_oInputAddress = new QACADDRESS();
			v_oResultAddress = new QACADDRESS();
			v_iResultStatus = EQACStatus.CORRECT;
		}


	}
}
