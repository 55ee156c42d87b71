/*
 * SOAP client for the address-checker service, built on SoapHttpClientProtocol. Each public method
 * calls Call with its own name, and Invoke finds the matching SoapDocumentMethod on this class,
 * sends the arguments in order and returns the reply parts as an array. Where a method returns
 * something, the result is element 0, cast to the declared type. CreateSession returns the session
 * number that later calls pass in, and CloseSession ends it. The database queries, the code-page
 * conversion and the two calculation calls work without a session.
 */
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace beltavia.garmebex.AC
{
	/// <summary>
	/// SOAP client of the address-checker web service; one instance per configured server. The
	/// user and password go as the request's credentials.
	/// </summary>
	[WebServiceBinding(Name = "AddressCheckerSoap", Namespace = WebAddressChecker.Namespace)]
	public class WebAddressChecker : SoapHttpClientProtocol
	{
		/// <summary>
		/// The SOAPAction of each method is this namespace with the method name appended, as in
		/// Namespace + "CheckAddress".
		/// </summary>
		public const string Namespace = "http://beltavia/garmebex/AddressChecker/";

		public WebAddressChecker(string v_sUrl, string v_sUser, string v_sPassword)
		{
			Url = v_sUrl;
			// The credentials are sent with the HTTP requests; the user and password are not part
			// of any SOAP body.
			Credentials = new NetworkCredential(v_sUser, v_sPassword);
		}

		/// <summary>
		/// The method name must match a method on this class that carries SoapDocumentMethod, or
		/// Invoke throws; the arguments keep their declared order.
		/// </summary>
		private object[] Call(string v_sMethod, params object[] v_aoArgs)
		{
			return Invoke(v_sMethod, v_aoArgs);
		}

		[SoapDocumentMethod(Namespace + "CheckCredentials", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public void CheckCredentials() { Call("CheckCredentials"); }

		[SoapDocumentMethod(Namespace + "CreateSession", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public int CreateSession() { return (int)Call("CreateSession")[0]; }

		[SoapDocumentMethod(Namespace + "CloseSession", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public void CloseSession(int session) { Call("CloseSession", session); }

		[SoapDocumentMethod(Namespace + "GetToleranceLevel", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public int GetToleranceLevel(int session) { return (int)Call("GetToleranceLevel", session)[0]; }

		[SoapDocumentMethod(Namespace + "SetToleranceLevel", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public void SetToleranceLevel(int session, int toleranceLevel) { Call("SetToleranceLevel", session, toleranceLevel); }

		[SoapDocumentMethod(Namespace + "CheckAddress", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public QACWSAddressAndStatus CheckAddress(int session, QACADDRESS address) { return (QACWSAddressAndStatus)Call("CheckAddress", session, address)[0]; }

		[SoapDocumentMethod(Namespace + "CheckWildcardAddress", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public QACWSAddressCountAndStatus CheckWildcardAddress(int session, QACADDRESS address) { return (QACWSAddressCountAndStatus)Call("CheckWildcardAddress", session, address)[0]; }

		[SoapDocumentMethod(Namespace + "GetExtendedData", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public QACEXTENDEDDATA GetExtendedData(int session) { return (QACEXTENDEDDATA)Call("GetExtendedData", session)[0]; }

		[SoapDocumentMethod(Namespace + "GetSimilarAddressCount", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public int GetSimilarAddressCount(int session) { return (int)Call("GetSimilarAddressCount", session)[0]; }

		[SoapDocumentMethod(Namespace + "GetSimilarAddresses", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public QACWSAddressAndSimilarity[] GetSimilarAddresses(int session, int startIndex, int maxCount) { return (QACWSAddressAndSimilarity[])Call("GetSimilarAddresses", session, startIndex, maxCount)[0]; }

		[SoapDocumentMethod(Namespace + "ShiftAddress", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public void ShiftAddress(int session, int takeFromIndex, int insertBeforeIndex) { Call("ShiftAddress", session, takeFromIndex, insertBeforeIndex); }

		[SoapDocumentMethod(Namespace + "GetUserData", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public QACWSUserData[] GetUserData(int session, int startIndex, int maxCount) { return (QACWSUserData[])Call("GetUserData", session, startIndex, maxCount)[0]; }

		[SoapDocumentMethod(Namespace + "GetCompanyCount", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public int GetCompanyCount(int session, int addressIndex) { return (int)Call("GetCompanyCount", session, addressIndex)[0]; }

		[SoapDocumentMethod(Namespace + "GetCompanyData", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public QACCOMPANYDATA[] GetCompanyData(int session, int addressIndex, int companyStartIndex, int maxCount) { return (QACCOMPANYDATA[])Call("GetCompanyData", session, addressIndex, companyStartIndex, maxCount)[0]; }

		[SoapDocumentMethod(Namespace + "ConvertAddressCP", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public QACADDRESS ConvertAddressCP(QACADDRESS address, int targetCodePage) { return (QACADDRESS)Call("ConvertAddressCP", address, targetCodePage)[0]; }

		[SoapDocumentMethod(Namespace + "GetPostalData", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public QACWSPostalData GetPostalData(int session) { return (QACWSPostalData)Call("GetPostalData", session)[0]; }

		[SoapDocumentMethod(Namespace + "GetDatabaseCount", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public int GetDatabaseCount() { return (int)Call("GetDatabaseCount")[0]; }

		[SoapDocumentMethod(Namespace + "GetDatabaseInfo", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public QACDATABASEINFO[] GetDatabaseInfo(int startIndex, int maxCount) { return (QACDATABASEINFO[])Call("GetDatabaseInfo", startIndex, maxCount)[0]; }

		[SoapDocumentMethod(Namespace + "DEUCalcLeitcode", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public QACWSCodeAndParity DEUCalcLeitcode(string zip, int streetCode, int houseNo, int productCode) { return (QACWSCodeAndParity)Call("DEUCalcLeitcode", zip, streetCode, houseNo, productCode)[0]; }

		[SoapDocumentMethod(Namespace + "DEUCalcIdentcode", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
		public QACWSCodeAndParity DEUCalcIdentcode(int customerID, int seqNum) { return (QACWSCodeAndParity)Call("DEUCalcIdentcode", customerID, seqNum)[0]; }
	}
}
