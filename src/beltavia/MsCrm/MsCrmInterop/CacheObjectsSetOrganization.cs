/*
 * Holds per-organization objects that are built when first read and dropped on reinitialization:
 * the CRM version, the metadata and name managers, the login data string, an import table and
 * three modules. Each module is initialized with an ini file, the login data and the CRM version
 * number. Construction uses the sdk flag to choose which static invoker runs each module's
 * Initialize call, attaches ReInitializeInternal to ReinitializeRequest, and clears the cache.
 * Every property goes through InitializeProperty with its backing field. Module properties pull in
 * QServerLoginData and CrmVersion, and ObjectsMetadata pulls in ObjectsNames. The
 * GetCrmObjectWrapper overloads resolve an entity by name or type code through these managers.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using beltavia.MsCrm.QLibInterop;
using beltavia.MsCrm.SqlInterop;
using beltavia.MsCrm.Core;

namespace beltavia.MsCrm.MsCrmInterop
{
  public class CacheObjectsSetOrganization: CacheObjectsSetBase, ICacheObjectsSet
  {
    #region Fields

    #region Objekte-Felder
    /// <summary>
    /// Invoker delegates chosen once per instance; each receives the Initialize call as a VoidFunc0
    /// and runs it.
    /// </summary>
    private readonly VoidFunc1 _coAcInitFunc;
    private readonly VoidFunc1 _coDcInitFunc;
    private readonly VoidFunc1 _coTsInitFunc;

    /// <summary>
    /// Copied into the login request when QServerLoginData is first built, with null becoming an
    /// empty string.
    /// </summary>
    private string _clientFlag1;

    private AcModule _oAc;
    private MsCrmVersionManager _oCrmVersion;
    private DcModule _oDc;
    private ImportTable _oImportTable;
    private MsCrmObjectsMetadataManager _oObjMetadataMgr;
    private MsCrmObjectsNameManager _oObjNameMgr;
    private string _sQServerLoginData;
    private TsModule _oTs;
    #endregion

    #endregion

    #region Funktionen

    /// <summary>
    /// Uses the base constructor without credentials, and after attaching the handler it clears the
    /// cache directly instead of going through ReInitialize.
    /// </summary>
    private CacheObjectsSetOrganization(MsCrmOrgName orgName ,string configPath,
                                        bool sdk)
      : base(orgName ,true ,configPath)
    {
      ReinitializeRequest += ReInitializeInternal;

      if (sdk)
      {
        _coAcInitFunc = InvokeSdkInit;
        _coDcInitFunc = InvokeSdkInit;
        _coTsInitFunc = InvokeSdkInit;
      }
      else
      {
        _coAcInitFunc = InvokeAcInit;
        _coDcInitFunc = InvokeDcInit;
        _coTsInitFunc = InvokeTsInit;
      }

      ReInitializeInternal();
    }


    /// <summary>
    /// Sets the invokers before attaching the handler and calling ReInitialize, so a
    /// ReinitializeRequest raised from there reaches ReInitializeInternal with the delegates
    /// already in place.
    /// </summary>
    private CacheObjectsSetOrganization(MsCrmOrgName orgName ,string configPath,
                                        bool sdk ,ICredentials userCredentials)
      : base(orgName , userCredentials ,configPath)
    {
      if (sdk)
      {
        _coAcInitFunc = InvokeSdkInit;
        _coDcInitFunc = InvokeSdkInit;
        _coTsInitFunc = InvokeSdkInit;
      }
      else
      {
        _coAcInitFunc = InvokeAcInit;
        _coDcInitFunc = InvokeDcInit;
        _coTsInitFunc = InvokeTsInit;
      }

      ReinitializeRequest += ReInitializeInternal;
      ReInitialize();
    }

    /// <summary>
    /// _clientFlag1 is assigned only after the chained constructor finishes. It still takes effect
    /// because QServerLoginData reads it when that property is first accessed.
    /// </summary>
    public CacheObjectsSetOrganization(MsCrmOrgName orgName ,string configPath ,bool sdk ,string clientFlag1)
      : this(orgName ,configPath ,sdk)
    {
      _clientFlag1 = clientFlag1;
    }

    public CacheObjectsSetOrganization(MsCrmOrgName orgName ,string configPath ,bool sdk ,
                                       ICredentials userCredentials ,string clientFlag1)
      : this(orgName ,configPath ,sdk ,userCredentials)
    {
      _clientFlag1 = clientFlag1;
    }

    /// <summary>
    /// All four invokers just run the delegate, so the sdk flag only decides which of them appears
    /// in the call path.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void InvokeSdkInit(VoidFunc0 func)
    {
      func();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void InvokeAcInit(VoidFunc0 func)
    {
      func();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void InvokeTsInit(VoidFunc0 func)
    {
      func();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void InvokeDcInit(VoidFunc0 func)
    {
      func();
    }

    /// <summary>
    /// Clears the cached objects under SyncObj so the next property access rebuilds them;
    /// _oImportTable is not among them and keeps its value. lockTaken makes Monitor.Exit run only
    /// when Enter actually acquired the lock.
    /// </summary>
    private void ReInitializeInternal()
    {
      Object syncRoot = null;
      bool lockTaken = false;

      try
      {
        Monitor.Enter(syncRoot = SyncObj ,ref lockTaken);

        _oAc = null;
        _oCrmVersion = null;
        _oDc = null;
        _oObjMetadataMgr = null;
        _oObjNameMgr = null;
        _sQServerLoginData = null;
        _oTs = null;
      }
      finally
      {
        if (lockTaken)
        {
          Monitor.Exit(syncRoot);
        }
      }
    }

    #region Eigenschaften

    public AcModule AC
    {
      // The factory stores the new module in _oAc before Initialize runs, then returns it.
      // Initialize needs QServerLoginData and CrmVersion.AsNumber, so the first AC access can
      // build both and query the server version.
      get { return InitializeProperty<AcModule>("AC" ,ref _oAc ,delegate
                {
                  _oAc = new AcModule();
                  _coAcInitFunc(delegate
                                      {
                                        _oAc.Initialize("QAC.ini" ,QServerLoginData
                                                        ,CrmVersion.AsNumber
                                                        ,QatSettings.AC.Enabled);

                                      });

                  return _oAc;
                });
      }
    }

    public MsCrmVersionManager CrmVersion
    {
      // Built on the SDK service; the version itself is fetched later, on the first AsNumber or
      // AsString read.
      get { return InitializeProperty<MsCrmVersionManager>("CrmVersion" ,ref _oCrmVersion 
                  ,delegate { return new MsCrmVersionManager(SdkService); }); }
    }

    public DcModule DC
    {
      get { return InitializeProperty<DcModule>("DC" ,ref _oDc ,delegate
                {
                  // Unlike AC and TS, the DC module takes the organization's internal name in its
                  // constructor.
                  _oDc = new DcModule(OrgName.InternalName);
                                                 
                  _coDcInitFunc(delegate
                                 {
                                   _oDc.Initialize("QPH.ini"
                                                   ,QServerLoginData 
                                                   , CrmVersion.AsNumber 
                                                   ,QatSettings.DC.Enabled);
                                 });
                  return _oDc;
                }); }
    }

    public ImportTable ImportTable
    {
    
      get
      {
        return InitializeProperty<ImportTable>("ImportTable" ,ref _oImportTable , 
                      delegate 
                      { return new ImportTable(SqlSettings); });
      }
    }

    public MsCrmObjectsMetadataManager ObjectsMetadata
    {
      // Needs ObjectsNames, so its first access also builds the name manager.
      get { return InitializeProperty<MsCrmObjectsMetadataManager>("ObjectsMetadata" ,ref _oObjMetadataMgr , 
                delegate { return new MsCrmObjectsMetadataManager(MetadataService ,ObjectsNames); }); }
    }

    public MsCrmObjectsNameManager ObjectsNames
    {
      get { return InitializeProperty<MsCrmObjectsNameManager>("ObjectsNames" ,ref _oObjNameMgr , 
                delegate { return new MsCrmObjectsNameManager(MetadataService);}); }
    }

    public string QServerLoginData
    {
      get
      {
        return InitializeProperty<string>("QServerLoginData" ,ref _sQServerLoginData , delegate
                 {
                   // Reads the license file at CrmSettings.LicensePath. Its name and content seed
                   // the login request, together with the SDK service path and both organization
                   // names.
                   var licFile = new QLicenseFile(CrmSettings.LicensePath);
                   QServerMsCrmLoginRequest ret
                     = new QServerMsCrmLoginRequest(licFile.Name ,licFile.Content)
                             {
                               CrmSdkServicePath = MsCrmSdkWebService.ServicePath
                               ,ClientFlag1 = _clientFlag1 ?? String.Empty
                               ,OrgDispName = OrgName.DisplayName
                               ,OrgName = OrgName.InternalName
                             };
                   // The request is turned into a string by its explicit conversion, and that
                   // string is what gets cached.
                   return (string)ret;
                 });
      }
    }

    public TsModule TS
    {
      get { return InitializeProperty<TsModule>("TS" ,ref _oTs , delegate
                {
                  _oTs = new TsModule();
                  // Same pattern as AC, using QTS.ini and the TS enabled setting.
                  _coTsInitFunc(delegate
                                 {
                                   _oTs.Initialize("QTS.ini"
                                                   ,QServerLoginData
                                                   , CrmVersion.AsNumber
                                                   ,QatSettings.TS.Enabled
                                                   );
                                 });
                  return _oTs;
                }); }
    }

    #endregion

    public CrmObject GetCrmObjectWrapper(string objName, bool processInactive)
    {
      // Passes processInactive explicitly; the overloads without it use
      // CrmSettings.ProcessDeactivatedRecords.
      return GetCrmObjectWrapper(objName, ObjectsNames, ObjectsMetadata
        , processInactive, true);
    }

    public CrmObject GetCrmObjectWrapper(string objName)
    { 
      return GetCrmObjectWrapper(objName, ObjectsNames, ObjectsMetadata, CrmSettings.ProcessDeactivatedRecords
        , true);
    }

    public CrmObject GetCrmObjectWrapper(int objType, bool processInactive)
    {
      // The type code is mapped to an entity name through the ObjectsNames indexer before the
      // shared lookup.
      return GetCrmObjectWrapper(ObjectsNames[objType], ObjectsNames, ObjectsMetadata
        , processInactive, true);
    }

    public CrmObject GetCrmObjectWrapper(int objType)
    {
      return GetCrmObjectWrapper(ObjectsNames[objType], ObjectsNames, ObjectsMetadata
        , CrmSettings.ProcessDeactivatedRecords, true);
    }

    #endregion
  }
}
