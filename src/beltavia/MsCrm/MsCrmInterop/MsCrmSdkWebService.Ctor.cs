/*
 * Private constructor of the CRM SDK service client. It hands the auth token to the base class
 * through a callback that sets it on the generated service, and it also keeps the token in
 * _coCrmAuthToken for the rest of the partial class.
 */
using System.Net;
using beltavia.MsCrm.MsCrmInterop.CrmSdkWeb;

namespace beltavia.MsCrm.MsCrmInterop
{
	public sealed partial class MsCrmSdkWebService
	{
		private MsCrmSdkWebService(string serverUrl, ICredentials credentials, CrmAuthenticationToken crmAuthToken)
			: base(serverUrl, ServicePath, credentials, service => service.CrmAuthenticationTokenValue = crmAuthToken)
		{
			_coCrmAuthToken = crmAuthToken;
		}
	}
}
