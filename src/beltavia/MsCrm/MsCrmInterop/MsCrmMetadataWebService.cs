/*
 * Client for the CRM metadata web service. The constructor is private and is reached only through
 * the CreateService factories: one builds the auth token from an organization name, and the other
 * first resolves the server and credentials from the CRM config file. Requests go through the base
 * class helper ExecWebFunc0.
 */
using System.Net;
using beltavia.MsCrm.Core.Settings;
using beltavia.MsCrm.MsCrmInterop.CrmMetadataWeb;

namespace beltavia.MsCrm.MsCrmInterop
{
	public sealed class MsCrmMetadataWebService : MsCrmWebServiceBase<MetadataService>
	{
		public static string ServicePath
		{
			// This relative path is handed to the base class together with the server URL.
			get { return "MSCRMServices/2007/MetadataService.asmx"; }
		}

		private MsCrmMetadataWebService(string serverUrl, ICredentials credentials, CrmAuthenticationToken crmAuthToken)
			: base(serverUrl, ServicePath, credentials, service => service.CrmAuthenticationTokenValue = crmAuthToken)
		{
		}

		public static MsCrmMetadataWebService CreateService(string serverUrl, string orgName, ICredentials credentials)
		{
			// The token carries only the organization name, and the callback in the constructor
			// puts it on the generated service.
			var crmAuthToken = new CrmAuthenticationToken {OrganizationName = orgName};
			return new MsCrmMetadataWebService(serverUrl, credentials, crmAuthToken);
		}

		public static MsCrmMetadataWebService CreateService(CRMConfigFile settings, string orgName, bool asAdmin)
		{
			// A null settings object is replaced by a default CRMConfigFile, so CRMSettings always
			// gets an instance.
			settings = settings ?? new CRMConfigFile();
			var crmSettings = new CRMSettings(orgName, settings);
			// asAdmin uses the login configured for the organization; otherwise the credentials of
			// the current process identity are sent.
			ICredentials credentials = asAdmin ? new NetworkCredential(crmSettings.CRMLogin.User, crmSettings.CRMLogin.Password, crmSettings.CRMLogin.Domain) : CredentialCache.DefaultNetworkCredentials;
			return CreateService(crmSettings.CRMLogin.ServicesServer, orgName, credentials);
		}

		public MetadataServiceResponse Execute(MetadataServiceRequest request)
		{
			// The lambda hands the request back through the out parameter before calling Execute,
			// which gives the base helper the request object.
			return ExecWebFunc0((MetadataService service, out object req) =>
			                    	{
			                    		req = request;
			                    		return service.Execute(request);
			                    	});
		}
	}
}
