/*
 * Describes the CRM user behind one SDK web service connection, reading each fact from the service
 * on first use and caching it. Id comes from a WhoAmI call. CrmName and SystemName share one
 * systemuser retrieve keyed by that Id, and IsAdmin runs a role query keyed by it. The cached
 * getters all take the same lock and call Id while holding it, which works because the lock can be
 * re-entered on the same thread. Organization reads the authentication token on every access.
 */
using System;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using beltavia.MsCrm.Core;
using beltavia.garmebex;
using beltavia.Common;
using beltavia.MsCrm.MsCrmInterop.CrmSdkWeb;
using System.Security.Principal;

namespace beltavia.MsCrm.MsCrmInterop
{
    public sealed class MsCrmUser
    {
        private readonly MsCrmSdkWebService _coSdkService;
        /// <summary>
        /// Single lock object guarding all four cached fields.
        /// </summary>
        private readonly object _coSyncObj;
        private string _sCrmName;
        /// <summary>
        /// Null means not fetched yet.
        /// </summary>
        private Guid? _gId;
        private bool? _bIsAdmin;
        private string _sSysName;

        public MsCrmUser(MsCrmSdkWebService service)
        {
            if (service == null)
            {
                // A missing service is rejected at once, since every property depends on it.
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "service");
            }
            _coSdkService = service;
            _coSyncObj = new object();
            _sCrmName = null;
            _gId = null;
            _bIsAdmin = null;
            _sSysName = null;
        }

        public Guid Id
        {
            get
            {
                lock (_coSyncObj)
                {
                    if (_gId == null)
                    {
                        // One WhoAmI round trip per instance; later reads return the cached id.
                        WhoAmIResponse response = (WhoAmIResponse)_coSdkService.Execute(new WhoAmIRequest());
                        _gId = response.UserId;
                    }
                    return _gId.Value;
                }
            }
        }

        public string CrmName
        {
            get
            {
                lock (_coSyncObj)
                {
                    // An empty name triggers a fetch as well as a null one, so a user whose
                    // fullname is empty causes a retrieve on every read.
                    if (string.IsNullOrEmpty(_sCrmName))
                    {
                        ColumnSet oColumnSet = new ColumnSet();
                        oColumnSet.Attributes = new string[]
                                                {
                                                    "domainname",
                                                    "fullname"
                                                };
                        systemuser crmUser = (systemuser)_coSdkService.Retrieve(
                            EntityName.systemuser.ToString(),
                            this.Id,
                            oColumnSet);

                        // Both names are cached together, so a following SystemName read needs no
                        // call.
                        _sCrmName = crmUser.fullname;
                        _sSysName = crmUser.domainname;
                    }
                    return _sCrmName;
                }
            }
        }

        public bool IsAdmin
        {
            get
            {
                lock (_coSyncObj)
                {
                    // Runs a single query for role names linked through systemuserroles to this
                    // user's id; the result is cached for the life of the instance.
                    if (_bIsAdmin == null)
                    {
                        // Create ConditionExpression (to filter systemuserroles by systemuserid)
                        ConditionExpression oSysUserCondExpr = new ConditionExpression();
                        oSysUserCondExpr.AttributeName = "systemuserid";
                        oSysUserCondExpr.Operator = ConditionOperator.Equal;
                        oSysUserCondExpr.Values = new object[] { this.Id };

                        // Create a filter expression
                        FilterExpression oFilterExpr = new FilterExpression();
                        oFilterExpr.Conditions = new ConditionExpression[] { oSysUserCondExpr };

                        //Construct a LinkEntity (to get role assigned to this user)
                        LinkEntity oLinkSysUserRoles = new LinkEntity();
                        oLinkSysUserRoles.LinkFromEntityName = "systemuserroles";
                        oLinkSysUserRoles.LinkFromAttributeName = "systemuserid";
                        oLinkSysUserRoles.LinkToEntityName = EntityName.systemuser.ToString();
                        oLinkSysUserRoles.LinkToAttributeName = "systemuserid";
                        oLinkSysUserRoles.LinkCriteria = oFilterExpr;

                        // Create a LinkEntity (from systemuserroles to roles - we need roles by name) (INNER JOIN roles ON systemuserroles.roleid=roles.roleid)
                        LinkEntity oLinkSysUserRole1Roles = new LinkEntity();
                        oLinkSysUserRole1Roles.LinkFromEntityName = EntityName.role.ToString();
                        oLinkSysUserRole1Roles.LinkFromAttributeName = "roleid";
                        oLinkSysUserRole1Roles.LinkToEntityName = "systemuserroles";
                        oLinkSysUserRole1Roles.LinkToAttributeName = "roleid";
                        oLinkSysUserRole1Roles.LinkEntities = new LinkEntity[] { oLinkSysUserRoles };

                        // Create ColumnSet for roles (to get names of roles)
                        ColumnSet oColumnSet = new ColumnSet();
                        oColumnSet.Attributes = new string[]
            		                                {
            		                                    "name",
            		                                };

                        // Create QueryExpression for roles
                        QueryExpression oQueryRoles = new QueryExpression();
                        oQueryRoles.EntityName = EntityName.role.ToString();
                        oQueryRoles.ColumnSet = oColumnSet;
                        oQueryRoles.LinkEntities = new LinkEntity[] { oLinkSysUserRole1Roles };

                        // Get all roles assigned to this user
                        BusinessEntityCollection roles = _coSdkService.RetrieveMultiple(oQueryRoles);
                        // Set only once the roles are read, so a failed query is asked again next time.
                        _bIsAdmin = false;
                        foreach (role item in roles.BusinessEntities)
                        {
                            // Role names are compared ignoring case, both with and without the
                            // space; any other role leaves the result false.
                            if (String.Compare(item.name, @"system administrator", true) == 0)
                            {
                                _bIsAdmin = true;
                                break;
                            }
                            if (String.Compare(item.name, @"systemadministrator", true) == 0)
                            {
                                _bIsAdmin = true;
                                break;
                            }
                        }
                    }
                    return _bIsAdmin.Value;
                }
            }
        }

        public string Organization
        {
            // Read from the authentication token on each access, with no lock or cache.
            get { return _coSdkService.CrmAuthenticationTokenValue.OrganizationName; }
        }

        public string ShortSystemName
        {
            get
            {
                string sName = SystemName;
                if (string.IsNullOrEmpty(sName))
                {
                    return string.Empty;
                }
                int index = sName.LastIndexOf('\\');
                if (index != -1)
                {
                    return sName.Substring(index).TrimStart(@"\".ToCharArray());
                }
                else
                {
                    return sName;
                }
            }
        }

        public string SystemName
        {
            get
            {
                lock (_coSyncObj)
                {
                    // Mirrors CrmName: either getter fills both cached names from one retrieve.
                    if (string.IsNullOrEmpty(_sSysName))
                    {
                        ColumnSet oColumnSet = new ColumnSet();
                        oColumnSet.Attributes = new string[]
                                                {
                                                    "domainname",
                                                    "fullname"
                                                };
                        systemuser crmUser = (systemuser)_coSdkService.Retrieve(
                            EntityName.systemuser.ToString(),
                            this.Id,
                            oColumnSet);

                        _sCrmName = crmUser.fullname;
                        _sSysName = crmUser.domainname;
                    }
                    return _sSysName;
                }
            }
        }
    }
}
