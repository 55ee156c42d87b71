/*
 * Lazily builds and caches, for one CRM organization, the configuration file, CRM, QAT and SQL
 * settings, the SDK and metadata web-service clients and the current user, each on first access
 * through InitializeProperty. The getters call one another: User needs SdkService, and the
 * services and settings need ConfigFile or CrmSettings, so one access can build a chain of
 * objects. Building and clearing both run under the lock on SyncObj, which is re-entrant on one
 * thread, so nested getters do not deadlock. A failure while building raises ReinitializeRequest,
 * which clears every cached field, and then rethrows; the public events let subscribers watch
 * timing and memory or supply a ready object.
 */
using System.Diagnostics;
using System.Net;
using System.Reflection;
using beltavia.Common.Diagnostic;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.Core.Settings;

namespace beltavia.MsCrm.MsCrmInterop
{
    /// <summary>
    /// Класс кэшированных объектов взаимодействия с CRM.
    /// </summary>
    public class CacheObjectsSetBase
    {
        /// <summary>
        /// Chooses how the web services authenticate when no explicit credentials were given: true
        /// makes them log in with the account from the CRM settings, false with the process's
        /// default network credentials.
        /// </summary>
        private readonly bool _cbUseAdminCredentials;
        /// <summary>
        /// When not null, this takes precedence: both service getters then use these credentials
        /// against CrmSettings.CRMLogin.ServicesServer instead of building from the config file.
        /// </summary>
        private readonly ICredentials _coUserCredentials;

        /// <summary>
        /// Cached instances; null means "not built yet", so the next getter call builds the object
        /// and ReInitializeInternal sets them back to null.
        /// </summary>
        private CRMConfigFile _oConfigFile;
        private CRMSettings _oCrmSettings;
        private MsCrmMetadataWebService _oMetadataService;
        private QATSettings _oQatSettings;
        private MsCrmSdkWebService _oSdkService;
        private SQLLoginSettings _oSqlSettings;
        private MsCrmUser _oUser;

        /// <summary>
        /// Empty or null selects the parameterless CRMConfigFile in the ConfigFile getter; any
        /// other value is passed to CRMConfigFile as a path.
        /// </summary>
        private string _configPath;

        /// <summary>
        /// Конструктор кэшированных объектов взаимодействия с CRM.
        /// </summary>
        /// <param name="orgName">Имя организации CRM.</param>
        /// <param name="configPath"> Путь к конфигурационному файлу </param>
        private CacheObjectsSetBase(MsCrmOrgName orgName, string configPath = "")
        {
            OrgName = orgName;
            // SyncObj must exist before ReInitializeInternal runs on the next lines, because that
            // method locks on it.
            SyncObj = new object();
            ConfigFilePath = configPath;

            // The class subscribes its own reset to the public event, so ReInitialize clears this
            // instance's caches as well as notifying any outside subscribers.
            ReinitializeRequest += ReInitializeInternal;
            ReInitializeInternal();
        }

        /// <summary>
        /// Конструктор кэшированных объектов взаимодействия с CRM.
        /// </summary>
        /// <param name="orgName">Имя организации CRM.</param>
        /// <param name="useAdminCredentials">Признак использования учётных данных администратора.</param>
        /// <param name="configPath"> Путь к конфигурационному файлу </param>
        public CacheObjectsSetBase(MsCrmOrgName orgName, bool useAdminCredentials, string configPath = "")
            : this(orgName, configPath)
        {
            // These fields are assigned after the chained private constructor has run; nothing
            // there reads them, and the service getters read them only later.
            _cbUseAdminCredentials = useAdminCredentials;
            _coUserCredentials = null;
        }

        /// <summary>
        /// Конструктор кэшированных объектов взаимодействия с CRM.
        /// </summary>
        /// <param name="orgName">Имя организации CRM.</param>
        /// <param name="userCredentials">Учетные данные пользователя для доступа к веб-сервисам CRM.</param>
        /// <param name="configPath"> Путь к конфигурационному файлу </param>
        public CacheObjectsSetBase(MsCrmOrgName orgName, ICredentials userCredentials, string configPath = "")
            : this(orgName, configPath)
        {
            // Passing null here gives the same result as the boolean constructor with false: the
            // getters then build services from ConfigFile with the default network credentials.
            _cbUseAdminCredentials = false;
            _coUserCredentials = userCredentials;
        }

        /// <summary>
        /// Событие с информацией о памяти, занимаемой процессом.
        /// </summary>
        public event ItemNotificationHandler AvailableMemoryChanged;

        /// <summary>
        /// Событие перед созданием свойства.
        /// </summary>
        public event ItemCreatingHandler ItemInstantiating;

        /// <summary>
        /// Событие начала инициализации свойства.
        /// </summary>
        public event ItemInitializingHandler ItemInitializing;

        /// <summary>
        /// Событие после инициализации свойства.
        /// </summary>
        public event ItemNotificationHandler ItemInitialized;

        /// <summary>
        /// Событие запроса повторной инициализации свойоства.
        /// </summary>
        public event ReinitializeRequestHandler ReinitializeRequest;

        /// <summary>
        /// Настройки конфигурации сервера.
        /// </summary>
        public CRMConfigFile ConfigFile
        {
            get
            {
                // Both branches cache into the same field, so the path is only consulted the first
                // time; after that the cached file is returned until a reinitialization.
                if (!string.IsNullOrEmpty(_configPath))
                    return
                        InitializeProperty("ConfigFile", ref _oConfigFile,
                                           () => new CRMConfigFile(_configPath, true));
                return InitializeProperty("ConfigFile", ref _oConfigFile, () => new CRMConfigFile());
            }
        }

        /// <summary>
        /// Настройки конфигурации CRM
        /// </summary>
        public CRMSettings CrmSettings
        {
            get
            {
                // Reading ConfigFile inside the factory may build it too; the re-entrant lock lets
                // this nested InitializeProperty call proceed on the same thread.
                return InitializeProperty("CrmSettings", ref _oCrmSettings,
                                          () => new CRMSettings(OrgName.InternalName, ConfigFile));
            }
        }

        /// <summary>
        /// Клиент веб- сервиса Метаданных.
        /// </summary>
        public MsCrmMetadataWebService MetadataService
        {
            get
            {
                return InitializeProperty("MetadataService", ref _oMetadataService,
                                          () =>
                                              {
                                                  // No explicit credentials: the service is created
                                                  // from ConfigFile, and _cbUseAdminCredentials
                                                  // decides between the configured login and default
                                                  // credentials.
                                                  if (_coUserCredentials == null)
                                                      return MsCrmMetadataWebService.CreateService(ConfigFile,
                                                                                                   OrgName.InternalName,
                                                                                                   _cbUseAdminCredentials);
                                                  // With explicit credentials only the server address
                                                  // is taken from the CRM login settings; the login's
                                                  // user and password are not used.
                                                  CRMLoginSettings loginSettigs = CrmSettings.CRMLogin;
                                                  return
                                                      MsCrmMetadataWebService.CreateService(loginSettigs.ServicesServer,
                                                                                            OrgName.InternalName,
                                                                                            _coUserCredentials);
                                              });
            }
        }

        /// <summary>
        /// Возвращает имя организации CRM.
        /// </summary>
        public MsCrmOrgName OrgName { get; private set; }

        /// <summary>
        /// Настройки QatSystem.
        /// </summary>
        public QATSettings QatSettings
        {
            get
            {
                return InitializeProperty("QatSettings", ref _oQatSettings,
                                          () => new QATSettings(OrgName.InternalName, CrmSettings));
            }
        }

        /// <summary>
        /// Клиент веб- сервиса CRM SDK.
        /// </summary>
        public MsCrmSdkWebService SdkService
        {
            get
            {
                // The choice of credentials follows the same two paths as MetadataService above.
                return InitializeProperty("SdkService", ref _oSdkService,
                                          () =>
                                              {
                                                  if (_coUserCredentials == null)
                                                      return MsCrmSdkWebService.CreateService(ConfigFile,
                                                                                              OrgName.InternalName,
                                                                                              _cbUseAdminCredentials);
                                                  CRMLoginSettings loginSettigs = CrmSettings.CRMLogin;
                                                  return MsCrmSdkWebService.CreateService(loginSettigs.ServicesServer,
                                                                                          OrgName.InternalName,
                                                                                          _coUserCredentials);
                                              });
            }
        }

        /// <summary>
        /// Настройки SQL сервера.
        /// </summary>
        public SQLLoginSettings SqlSettings
        {
            get
            {
                return InitializeProperty("SqlSettings", ref _oSqlSettings,
                                          () => new SQLLoginSettings(OrgName.InternalName, ConfigFile));
            }
        }

        /// <summary>
        /// Синхронизирующий объект.
        /// </summary>
        public object SyncObj { get; private set; }

        /// <summary>
        /// Текущий пользователь.
        /// </summary>
        public MsCrmUser User
        {
            // Building the user first builds SdkService if needed, so a failure there also clears
            // every cache through InitializeProperty's catch.
            get { return InitializeProperty("User", ref _oUser, () => new MsCrmUser(SdkService)); }
        }

        /// <summary>
        /// Set only by the constructor; ConfigFile reads it the first time it builds the
        /// configuration file.
        /// </summary>
        public string ConfigFilePath
        {
            get { return _configPath; }
            private set { _configPath = value; }
        }

        /// <summary>
        /// Переинициализация всех доступных свойств.
        /// </summary>
        private void ReInitializeInternal()
        {
            // Clearing the fields makes the next access to each property rebuild it through
            // InitializeProperty; they are cleared under the lock the getters take.
            lock (SyncObj)
            {
                _oConfigFile = null;
                _oCrmSettings = null;
                _oMetadataService = null;
                _oQatSettings = null;
                _oSdkService = null;
                _oSqlSettings = null;
                _oUser = null;
            }
        }

        /// <summary>
        /// Создание обёртки с указанным именем.
        /// </summary>
        /// <param name="processInactive"> Обрабатывать неактивных пользоватлей</param>
        /// <param name="isAdmin"> Обрабатывать администраторов </param>
        protected CrmObject GetCrmObjectWrapper(string objName, MsCrmObjectsNameManager nameManager,
                                                MsCrmObjectsMetadataManager metadataManager, bool processInactive,
                                                bool isAdmin)
        {
            // Arguments on the next line are evaluated left to right, so SdkService,
            // MetadataService, ConfigFile, User and SqlSettings are built in that order if not
            // already cached.
            var result = new CrmObject(objName, nameManager, metadataManager, isAdmin);
            result.Initialize(SdkService, MetadataService, ConfigFile, User.Id, SqlSettings, processInactive);
            return result;
        }

        /// <summary>
        /// Метод инициализации свойств.
        /// </summary>
        protected T InitializeProperty<T>(string propName, ref T property, ItemInitFunc<T> initFunc)
        {
            lock (SyncObj)
                try
                {
                    // Equals against default(T) treats null as "not built"; if a hook or factory
                    // yields null, the next access runs the whole initialization again.
                    if (Equals(property, default(T)))
                    {
                            var perfCounter = new PerfCounter { };
                            if (AvailableMemoryChanged != null)
                                AvailableMemoryChanged(OrgName.InternalName, string.Empty,
                                                       string.Format("Process WorkingSet before initialize property {0}.{1} [{2} Mb]", GetType().Name, propName, Process.GetCurrentProcess().WorkingSet64/1048576L));
                            float elapsedTime;

                            try 
                            {
                                perfCounter.Start();
                                var skipInitialize = false;
                                if (ItemInstantiating != null)
                                {
                                    // A subscriber can return a ready object and set
                                    // skipInitialize to true, so initFunc is not called; if the
                                    // returned object is not a T, the cast throws and the outer
                                    // catch resets everything.
                                    object value = ItemInstantiating(propName, out skipInitialize);
                                    if (skipInitialize)
                                        property = (T)value;
                                }

                                if (!skipInitialize)
                                    property = initFunc();
                                // Runs for both created and supplied objects, after the field has
                                // been assigned.
                                if (ItemInitializing != null)
                                    ItemInitializing(propName, property);
                                elapsedTime = perfCounter.Finish();
                            }
                            catch (TargetInvocationException ex)
                            {
                                // Callers see the exception from inside the reflective call
                                // instead of the wrapper; the outer catch still runs ReInitialize
                                // before it propagates.
                                throw ex.InnerException;
                            }
                            if (AvailableMemoryChanged != null)
                                AvailableMemoryChanged(OrgName.InternalName, string.Empty,
                                                       string.Format("Process WorkingSet after initialize property {0}.{1} [{2} Mb]", GetType().Name,propName, Process.GetCurrentProcess().WorkingSet64 / 1048576L));
                            if (ItemInitialized != null)
                                ItemInitialized(OrgName.InternalName, string.Empty,
                                                string.Format("Property {0}.{1} was initialized [{2} sec]", GetType().Name, propName,elapsedTime));

                    }
                    return property;
                }
                catch
                {
                    // Any exception, from the factory or from an event handler, clears all cached
                    // objects, including ones built earlier in the same chain, before it is
                    // rethrown to the caller.
                    ReInitialize();
                    throw;
                }
        }

        /// <summary>
        /// Вызов переинициализации для всех доступных свойств.
        /// </summary>
        public void ReInitialize()
        {
            try
            {
                // An exception from any handler is discarded; handlers that come after a throwing
                // one in the invocation list do not run for this call.
                if (ReinitializeRequest != null)
                    ReinitializeRequest();
            }
            catch
            {
            }
        }
    }
}
