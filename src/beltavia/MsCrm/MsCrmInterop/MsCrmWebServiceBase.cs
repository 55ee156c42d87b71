/*
 * Base for CRM web service wrappers that own one SOAP client proxy of type TS and run calls
 * against it through ExecWebFunc0 or ExecWebFunc1. The constructor builds the proxy's address from
 * a server URL and a service path, sets the credentials and hands the proxy to an init callback
 * for further setup. Each call runs a delegate with the proxy, and any exception leaves as a
 * QCrmWebServiceException carrying the delegate's custom error argument.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;
using beltavia.Common;
using beltavia.MsCrm.Core;
using beltavia.garmebex;

namespace beltavia.MsCrm.MsCrmInterop
{
    /// <summary>
    /// The delegate can set customErrorArg before it fails. The value reaches the wrapped exception
    /// because out arguments write straight into the caller's variable.
    /// </summary>
    public delegate TR CrmWebServiceFunc0<TS, TR>(TS service, out object customErrorArg);
    public delegate void CrmWebServiceFunc1<TS>(TS service, out object customErrorArg);

    public abstract class MsCrmWebServiceBase<TS>
        where TS : SoapHttpClientProtocol, new()
    {
        #region Fields
        private readonly TS _coService;
        private readonly string _csServicePath;
        private readonly string _csServerUrl;
        #endregion

        protected MsCrmWebServiceBase(string serverUrl, string servicePath, ICredentials credentials, ServiceInit<TS> init)
        {
            _csServerUrl = serverUrl;
            _csServicePath = servicePath;
            _coService = new TS { Url = GetServiceUrl(serverUrl, servicePath), Credentials = credentials };
            // Runs after Url and Credentials are set, so the callback sees the final address.
            init(_coService);
        }

        public ICredentials Credentials
        {
            get { return _coService.Credentials; }
        }
        public string Path
        {
            get { return _csServicePath; }
        }
        public string Url
        {
            // Returns the server URL as given, not the combined service address.
            get { return _csServerUrl; }
        }

        private static bool CertValidationCallBack(object obj, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            // Accepts a certificate only when the SSL policy check reported no errors.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        private static string GetServiceUrl(string serverUrl, string servicePath)
        {
            Uri serviceUri = new Uri(new Uri(serverUrl), servicePath);
            return serviceUri.ToString();
        }

        protected TR ExecWebFunc0<TR>(CrmWebServiceFunc0<TS, TR> func)
        {
            object customErrorArg = null;
            try
            {
                return func(_coService, out customErrorArg);
            }
            catch (Exception ex)
            {
                // Three known exception types are wrapped through typed constructors, and an
                // existing QCrmWebServiceException passes through unchanged. Anything else is
                // wrapped from its message alone.
                if (ex is System.InvalidOperationException)
                {
                    throw new QCrmWebServiceException(ex as System.InvalidOperationException, customErrorArg);
                }
                else if (ex is System.Reflection.TargetInvocationException)
                {
                    throw new QCrmWebServiceException(ex as System.Reflection.TargetInvocationException, customErrorArg);
                }
                else if (ex is System.Web.Services.Protocols.SoapException)
                {
                    throw new QCrmWebServiceException(ex as System.Web.Services.Protocols.SoapException, customErrorArg);
                }
                else if (ex is QCrmWebServiceException)
                {
                    throw;
                }
                else
                {
                    throw new QCrmWebServiceException(ex.Message, customErrorArg);
                }
            }
        }

        protected void ExecWebFunc1(CrmWebServiceFunc1<TS> func)
        {
            object customErrorArg = null;
            try
            {
                func(_coService, out customErrorArg);
            }
            catch (Exception ex)
            {
                // Same mapping as ExecWebFunc0, for calls that return nothing.
                if (ex is System.InvalidOperationException)
                {
                    throw new QCrmWebServiceException(ex as System.InvalidOperationException, customErrorArg);
                }
                else if (ex is System.Reflection.TargetInvocationException)
                {
                    throw new QCrmWebServiceException(ex as System.Reflection.TargetInvocationException, customErrorArg);
                }
                else if (ex is System.Web.Services.Protocols.SoapException)
                {
                    throw new QCrmWebServiceException(ex as System.Web.Services.Protocols.SoapException, customErrorArg);
                }
                else if (ex is QCrmWebServiceException)
                {
                    throw;
                }
                else
                {
                    throw new QCrmWebServiceException(ex.Message, customErrorArg);
                }
            }
        }

        /// <summary>
        /// Nested in the generic class; the constructor takes it as ServiceInit&lt;TS&gt; and calls
        /// it once.
        /// </summary>
        public delegate void ServiceInit<T>(T service);
    }
}
