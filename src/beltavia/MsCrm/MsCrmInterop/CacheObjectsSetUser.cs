/*
 * Keeps per-user cached data on top of an organization context: the user's UI language code and a
 * language manager loaded from a localization XML file under the application root. Both are built
 * lazily through InitializeProperty, and both are cleared together whenever ReinitializeRequest
 * fires. Instances come only from Create, which checks its arguments first. The helper methods
 * hand out object wrappers, customization objects and queries, built from the organization's names
 * and metadata and from the current services.
 */
using System.IO;
using System.Reflection;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.MsCrmInterop.CrmSdkWeb;

namespace beltavia.MsCrm.MsCrmInterop
{
  public sealed class CacheObjectsSetUser : CacheObjectsSetBase, ICacheObjectsSet
  {
    private readonly CacheObjectsSetOrganization _coOrgContext;
    private readonly string _csAppRootPath;

    private CacheObjectsSetUser(CacheObjectsSetOrganization orgContext, string appRootPath)
      : base( orgContext.OrgName, false, "")
    {
      // Subscribing here means every later ReinitializeRequest resets the cache in the same way
      // the constructor does.
      ReinitializeRequest += ReInitializeInternal;
      _csAppRootPath = appRootPath;
      _coOrgContext = orgContext;

      //there may be some init code so this ensures that it is run
      ReInitializeInternal();
    }

    public string AppRootFsPath
    {
      get { return _csAppRootPath; }
    }

    private int? _iLangCode;
    public int CrmLangCode
    {
      get
      {
        // The lambda asks the user-settings request for uilanguageid only, for the current
        // User.Id, and returns its numeric value. If InitializeProperty yields null, the property
        // reports -1.
        var iCode = InitializeProperty("CrmLangCode", ref _iLangCode, () =>
            {
              var columnSet = new ColumnSet { Attributes = new[] { "uilanguageid" } };
              var userSettingsRequest = new RetrieveUserSettingsSystemUserRequest
                  {
                    ColumnSet = columnSet,
                    EntityId = User.Id,
                    ReturnDynamicEntities = true
                  };

              var userSettingsResponse = (RetrieveUserSettingsSystemUserResponse)SdkService.Execute(userSettingsRequest);
              var businessEntity = (DynamicEntity)userSettingsResponse.BusinessEntity;
              var uiCode = DynamicEntityHelper.GetProperty<CrmNumberProperty>(businessEntity, "uilanguageid");
              return uiCode.Value.Value;
            });
        return iCode ?? -1;
      }
    }

    private CRMMultiLanguage _oLangMan;
    public CRMMultiLanguage LangMan
    {
      get
      {
        return this.InitializeProperty("LangMan", ref _oLangMan, () =>
        {
          // Builds a path of the form AppRootFsPath/localization/<code>.xml, where the internal
          // code is derived from CrmLangCode.
          var cultureCode = CRMMultiLanguage.GetInternalLanguageCode(CrmLangCode);
          var langDir = Path.Combine(AppRootFsPath, "localization");
          var xmlParth = Path.Combine(langDir, string.Format("{0}.xml", cultureCode));
          return new CRMMultiLanguage(cultureCode, xmlParth);
        });
      }
    }

    public CacheObjectsSetOrganization OrgContext
    {
      get { return _coOrgContext; }
    }


    private void ReInitializeInternal()
    {
      lock (SyncObj)
      {
        // Both fields are cleared together under SyncObj because LangMan is built from
        // CrmLangCode; clearing only one would leave them out of step.
        _oLangMan = null;
        _iLangCode = null;
      }
    }

    public static CacheObjectsSetUser Create(CacheObjectsSetOrganization orgContext, string appRootPath)
    {
      if (orgContext == null)
      {
        throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "orgContext");
      }

      // Directory.Exists returns false for a null or missing path, so either one fails here before
      // construction.
      if (!Directory.Exists(appRootPath))
      {
        throw new QCrmArgumentException(string.Format("Directory does not exist: {0}", appRootPath), MethodInfo.GetCurrentMethod(),
                                        "appRootPath");
      }

      return new CacheObjectsSetUser(orgContext, appRootPath);
    }

    public CRMObjectCustomization GetCrmCustomization()
    {
      var crmObject = new CRMObjectCustomization();
      crmObject.Initialize(MetadataService, CRMMultiLanguage.GetInternalLanguageCode(CrmLangCode));
      return crmObject;
    }

    public CrmObject GetCrmObjectWrapper(string objName, bool processInactive)
    {
      return GetCrmObjectWrapper(objName, _coOrgContext.ObjectsNames, _coOrgContext.ObjectsMetadata, processInactive, false);
    }

    public CrmObject GetCrmObjectWrapper(string objName)
    {
      return GetCrmObjectWrapper(objName, _coOrgContext.ObjectsNames, _coOrgContext.ObjectsMetadata,
                           CrmSettings.ProcessDeactivatedRecords, false);
    }

    /// <summary>
    /// objType indexes the organization's ObjectsNames to find the entity name. The single-argument
    /// overloads take the inactive flag from CrmSettings.ProcessDeactivatedRecords.
    /// </summary>
    public CrmObject GetCrmObjectWrapper(int objType, bool processInactive)
    {
      return GetCrmObjectWrapper(_coOrgContext.ObjectsNames[objType], _coOrgContext.ObjectsNames, _coOrgContext.ObjectsMetadata,
                           processInactive, false);
    }

    public CrmObject GetCrmObjectWrapper(int objType)
    {
      return GetCrmObjectWrapper(_coOrgContext.ObjectsNames[objType], _coOrgContext.ObjectsNames, _coOrgContext.ObjectsMetadata,
                           CrmSettings.ProcessDeactivatedRecords, false);
    }

    public CRMObjectQuery GetCrmQuery()
    {
      // The query comes back already initialized with SdkService, so ExecuteQuery can be called on
      // it at once.
      var crmObject = new CRMObjectQuery();
      crmObject.Initialize(SdkService, CrmSettings.ProcessDeactivatedRecords);
      return crmObject;
    }
  }
}
