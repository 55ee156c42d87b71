/*
 * Wraps the CRM 2007 SDK web service proxy: the static factories build an authentication token
 * holding the organization name and choose credentials, and each instance method hands a lambda to
 * ExecWebFunc0 (for a result) or ExecWebFunc1 (no result) from the base class. Each lambda
 * receives the CrmService proxy, sets its out argument req to a short label or to the request
 * itself, and makes one proxy call. Fetch temporarily changes the proxy's timeout and always
 * restores it.
 */
using System;
using System.Net;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.Core.Settings;
using beltavia.MsCrm.MsCrmInterop.CrmSdkWeb;

namespace beltavia.MsCrm.MsCrmInterop
{
	public sealed partial class MsCrmSdkWebService : MsCrmWebServiceBase<CrmService>
	{
		private readonly CrmAuthenticationToken _coCrmAuthToken;

		/// <summary>
		/// Relative path of the SDK endpoint on the CRM server.
		/// </summary>
		public static string ServicePath
		{
			get { return "MSCRMServices/2007/CrmService.asmx"; }
		}

		public CrmAuthenticationToken CrmAuthenticationTokenValue
		{
			get { return _coCrmAuthToken; }
		}

		/// <summary>
		/// Only OrganizationName is set on the token; it is passed with the server URL and
		/// credentials to the constructor.
		/// </summary>
		public static MsCrmSdkWebService CreateService(string serverUrl, string orgName, ICredentials credentials)
		{
			var crmAuthToken = new CrmAuthenticationToken {OrganizationName = orgName};
			return new MsCrmSdkWebService(serverUrl, credentials, crmAuthToken);
		}

		public static MsCrmSdkWebService CreateService(CRMConfigFile settings, string orgName, bool asAdmin)
		{
			// A null settings object is replaced by a parameterless CRMConfigFile, so callers can
			// omit the configuration.
			settings = settings ?? new CRMConfigFile();
			var crmSettings = new CRMSettings(orgName, settings);
			// asAdmin true builds a NetworkCredential from the configured login's user, password
			// and domain; false uses the current process's default network credentials.
			ICredentials credentials = asAdmin ? new NetworkCredential(crmSettings.CRMLogin.User, crmSettings.CRMLogin.Password, crmSettings.CRMLogin.Domain) : CredentialCache.DefaultNetworkCredentials;
			// Both cases connect to the services server named in the CRM login settings.
			return CreateService(crmSettings.CRMLogin.ServicesServer, orgName, credentials);
		}

		public Guid Create(BusinessEntity entity)
		{
			return ExecWebFunc0((CrmService service, out object req) =>
			                                       {
			                                       	req = "Create business entity";
			                                       	return service.Create(entity);
			                                       });
		}

		public void Delete(string entityName, Guid id)
		{
			ExecWebFunc1((CrmService service, out object req) =>
			             	{
			             		// The label carries the entity name, unlike the fixed labels of
			             		// Retrieve and Update.
			             		req = "Delete " + entityName;
			             		service.Delete(entityName, id);
			             	});
		}

		public Response Execute(Request request)
		{
			return ExecWebFunc0((CrmService service, out object req) =>
			                                       {
			                                       	// Here req carries the request object itself rather
			                                       	// than a text label.
			                                       	req = request;
			                                       	return service.Execute(request);
			                                       });
		}

		public string Fetch(string fetchXml, int timeout /* in seconds */)
		{
			return ExecWebFunc0((CrmService service, out object req) =>
			                                       {
			                                       	// The old timeout is saved before any change so the
			                                       	// finally block can put it back on success or
			                                       	// failure.
			                                       	int currentTimeout = service.Timeout;
                                                    try
			                                       	{
			                                       		req = fetchXml;
			                                       		if (timeout != -1)
			                                       		{
			                                       			// The argument is in seconds and the proxy timeout
			                                       			// in milliseconds, e.g. 30 becomes 30000; -1 leaves
			                                       			// the proxy's current timeout in place.
			                                       			service.Timeout = timeout*1000;
			                                       		}
			                                       		return service.Fetch(fetchXml);
			                                       	}
			                                       	finally
			                                       	{
			                                       		service.Timeout = currentTimeout;
			                                       	}
			                                       });
		}

		public string Fetch(string fetchXml)
		{
			// Passing -1 keeps the proxy's existing timeout.
			return Fetch(fetchXml, -1);
		}

		public BusinessEntity Retrieve(string entityName, Guid id, ColumnSetBase columnSet)
		{
			return ExecWebFunc0((CrmService service, out object req) =>
			                                               {
			                                               	req = "Retrieve";
			                                               	return service.Retrieve(entityName, id, columnSet);
			                                               });
		}

		public BusinessEntityCollection RetrieveMultiple(QueryBase query)
		{
			return ExecWebFunc0((CrmService service, out object req) =>
			                                                         {
			                                                         	req = "RetrieveMultiple";
			                                                         	return service.RetrieveMultiple(query);
			                                                         });
		}

		public void Update(BusinessEntity entity)
		{
			ExecWebFunc1((CrmService service, out object req) =>
			             	{
			             		req = "Update";
			             		service.Update(entity);
			             	});
		}

		public void UpdateAsync(BusinessEntity entity)
		{
			ExecWebFunc1((CrmService service, out object req) =>
			             	{
			             		req = "UpdateAsync";
			             		service.UpdateAsync(entity);
			             	});
		}
	}
}
