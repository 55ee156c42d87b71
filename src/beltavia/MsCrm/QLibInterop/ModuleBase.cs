namespace beltavia.MsCrm.QLibInterop
{
	using System;
	using System.IO;
	using System.Reflection;
	using Common;
	using MsCrm.Core;
	using beltavia.garmebex;

	/// <summary>
	/// Base class for Microsoft CRM q.Server modules.
	/// </summary>
	/// <remarks>
	/// This class contains wrappers for methods <see cref="beltavia.garmebex.AC.AddressChecker"/>.
	/// </remarks>
	public abstract class ModuleBase
	{
		/// <summary>
		/// One pool per module; it is created in the constructor and torn down in the finalizer.
		/// </summary>
		readonly SessionPool _coSessionPool;
		bool _bEnabled;
		bool _bInitialized;
		/// <summary>
		/// The login data used to create sessions. LockSessionUncheckable may replace it for a
		/// moment with a request that carries a client flag.
		/// </summary>
		string _sLicenseData;
		/// <summary>
		/// The CRM version given to Initialize; each new session is checked against the licence
		/// limit for it.
		/// </summary>
		double _dMsCrmVersion;
		/// <summary>
		/// The response from the last session creation. It is read by GetResponseValue and by the
		/// subclasses.
		/// </summary>
		string _sServerResponse;

		/// <summary>
		/// Module code.
		/// </summary>
		internal readonly string ModuleCode;
		/// <summary>
		/// Module Id.
		/// </summary>
		internal readonly ushort ModuleId;
		/// <summary>
		/// Module name.
		/// </summary>
		internal readonly string ModuleName;
		/// <summary>
		/// Synchronization object.
		/// </summary>
		internal readonly object SyncObj;


		/// <summary>
		/// Closes the session.
		/// </summary>
		/// <param name="session">Session.</param>
		internal abstract void OnCloseSessionRequest(int session);
		/// <summary>
		/// Creates the session.
		/// </summary>
		/// <param name="licData">License data.</param>
		/// <param name="response">Server response.</param>
		/// <param name="session">Session identifier.</param>
		internal abstract void OnCreateSessionRequest(string licData, out string response, out int session);
		/// <summary>
		/// Initializes the module.
		/// </summary>
		/// <param name="iniPath">The IniPath.</param>
		/// <param name="licData">License data.</param>
		/// <param name="crmVersion">MS CRM version.</param>
		/// <param name="isEnabled">Activation status.</param>
		internal abstract void OnInitialize(string iniPath, string licData, double crmVersion, out bool isEnabled);
		/// <summary>
		/// Validates the session.
		/// </summary>
		/// <param name="session">Session.</param>
		/// <param name="isValid">Validation status.</param>
		internal abstract void OnValidateSessionRequest(int session, out bool isValid);

		/// <summary>
		/// Initializes a new instance of the <see cref="ModuleBase"/> class.
		/// </summary>
		/// <param name="moduleId">Module Id.</param>
		/// <param name="moduleCode">Module code</param>
		/// <param name="moduleName">Module name</param>
		/// <exception cref="QGenericException">When <paramref name="moduleCode"/> is invalid.</exception>
		/// <exception cref="QGenericException">When <paramref name="moduleName"/> is invalid.</exception>
		internal ModuleBase(ushort moduleId, string moduleCode, string moduleName)
		{
			// The module code must be exactly two characters. The name of each licence flag in the
			// server response is the module code.
			if (string.IsNullOrEmpty(moduleCode) || moduleCode.Length != 2)
			{
				throw new QGenericException("Module code is not valid", ExceptionFormatter.ArgumentName("moduleCode"), QGenericException.ErrorTypes.InvalidArgument);
			}
			if (string.IsNullOrEmpty(moduleName))
			{
				throw new QGenericException("Module name is not valid", ExceptionFormatter.ArgumentName("moduleName"), QGenericException.ErrorTypes.InvalidArgument);
			}

			ModuleCode = moduleCode;
			ModuleId = moduleId;
			ModuleName = moduleName;
			SyncObj = new object();
			// The pool is wired to this instance's handlers, so a session created later runs the
			// version checks in CreateSessionRequestHandler.
			_coSessionPool = new SessionPool(0, 1, 1);
			_coSessionPool.Initialize(CloseSessionRequestHandler, CreateSessionRequestHandler, ValidateSessionRequestHandler);
		}
		/// <summary>
		/// Errors are swallowed, because an exception thrown from a finalizer would end the
		/// process.
		/// </summary>
		~ModuleBase()
		{
			try
			{
				_coSessionPool.Deinitialize();
			}
			catch
			{ }
		}

		#region Internal properties

		/// <summary>
		/// Gets the server response.
		/// </summary>
		/// <value>The server response.</value>
		internal string ServerResponse { get { return _sServerResponse; } }

		#endregion

		#region Public properties

		/// <summary>
		/// Gets a value indicating whether this module is enabled.
		/// </summary>
		/// <value>
		/// <c>true</c> if enabled; otherwise, <c>false</c>.
		/// </value>
		public bool Enabled { get { return _bEnabled; } }
		/// <summary>
		/// Gets a value indicating whether this <see cref="ModuleBase"/> is initialized.
		/// </summary>
		/// <value>
		/// <c>true</c> if initialized; otherwise, <c>false</c>.
		/// </value>
		public bool IsInitialized { get { return _bInitialized; } }

		#endregion

		#region Private methods

		/// <summary>
		/// Each handler lets QGenericException through as it is and wraps every other error in
		/// QCrmQLibException with this module's id.
		/// </summary>
		void CloseSessionRequestHandler(int session)
		{
			string sMessage = String.Format("Can not close {0} session", ModuleName);
			try
			{
				OnCloseSessionRequest(session);
			}
			catch (QGenericException)
			{
				throw;
			}
			catch (QATException e)
			{
				throw new QCrmQLibException(sMessage, e, ModuleId);
			}
			catch (Exception e)
			{
				throw new QCrmQLibException(sMessage, ModuleId, e);
			}
		}
		/// <summary>
		/// Called by the pool when it needs a new session. It opens the session, then checks the
		/// licence limits before returning the session id.
		/// </summary>
		int CreateSessionRequestHandler()
		{
			string sMessage = String.Format("Can not create {0} session", ModuleName);
			int iSession = -1;

			try
			{
				OnCreateSessionRequest(_sLicenseData, out _sServerResponse, out iSession);
			}
			catch (QGenericException)
			{
				throw;
			}
			catch (QATException e)
			{
				throw new QCrmQLibException(sMessage, e, ModuleId);
			}
			catch (Exception e)
			{
				throw new QCrmQLibException(sMessage, ModuleId, e);
			}

			// The response is checked for validity before any limit is read from it.
			if (!QServerResponse.Validate(_sServerResponse))
			{
				throw new QCrmQLibException(sMessage, ModuleId, "Bad q.Server response");
			}

			Version v = Assembly.GetExecutingAssembly().GetName().Version;

			int iVersion = QServerResponse.GetIntValue(_sServerResponse, "VersionLimit");
			int iSubversion = QServerResponse.GetIntValue(_sServerResponse, "SubversionLimit");
			int iBuild = QServerResponse.GetIntValue(_sServerResponse, "BuildLimit");

			// Compares major, then minor, then build. For example, an assembly at 3.2.5 with
			// limits 3.2.4 is rejected, and 3.1.9 is accepted.
			if (v.Major > iVersion || (v.Major == iVersion && v.Minor > iSubversion) || (v.Major == iVersion && v.Minor == iSubversion && v.Build > iBuild))
			{
				// The session is already open on the server, so it is closed before throwing to
				// avoid leaving it open. An error while closing is ignored so that the licence
				// error is the one reported.
				try
				{
					CloseSessionRequestHandler(iSession);
				}
				catch
				{ }
				throw new QCrmLicenseValidationException("Application version", v.ToString(3), string.Format("{0}.{1}.{2}", iVersion, iSubversion, iBuild), (ushort)QCrmLicenseValidationException.ID.ApplicationVersion);
			}

			string sVersion = QServerResponse.GetStringValue(_sServerResponse, "MSCRMVersionLimit");
			string sSubversion = QServerResponse.GetStringValue(_sServerResponse, "MSCRMSubversionLimit");

			// A fixed "." separator means "4" and "0" parse as 4.0 whatever the current culture
			// is.
			System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
			nfi.NumberDecimalSeparator = ".";
			nfi.CurrencyDecimalSeparator = ".";

			string sServerMsCrmVersion = string.Format("{0}.{1}", sVersion, sSubversion);

			// Parsing as a double means "4.10" equals 4.1, so a minor part with more than one
			// digit does not order the way a version would.
			double dServerMsCrmVersion = double.Parse(sServerMsCrmVersion, System.Globalization.NumberStyles.Float, (System.IFormatProvider)nfi);

			// Unlike the failure on the application version, the session is not closed before this
			// exception is thrown.
			if (_dMsCrmVersion > dServerMsCrmVersion)
			{
				throw new QCrmLicenseValidationException("MS CRM version", _dMsCrmVersion.ToString(), dServerMsCrmVersion.ToString(), (ushort)QCrmLicenseValidationException.ID.MsCrm);
			}

			return iSession;
		}
		bool ValidateSessionRequestHandler(int session)
		{
			string sMessage = String.Format("Can not validate {0} session", ModuleName);
			try
			{
				bool isValid;
				OnValidateSessionRequest(session, out isValid);

				return isValid;
			}
			catch (QGenericException)
			{
				throw;
			}
			catch (QATException e)
			{
				throw new QCrmQLibException(sMessage, e, ModuleId);
			}
			catch (Exception e)
			{
				throw new QCrmQLibException(sMessage, ModuleId, e);
			}
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Locks the session without checking conditions.
		/// </summary>
		/// <returns>Session handle.</returns>
		protected SessionHandle LockSessionUncheckable(string clientFlag1 = null)
		{
			// The login data is restored in finally, so a client flag applies only to a session
			// created during this one call.
			string sSaveLicenseData = _sLicenseData;
			try
			{
				if (!string.IsNullOrEmpty(clientFlag1))
				{
					QServerMsCrmLoginRequest coLoginRequest = new QServerMsCrmLoginRequest(_sLicenseData)
					{
						ClientFlag1 = clientFlag1,
					};
					_sLicenseData = coLoginRequest.ToString();
				}
				// A session already in the pool may be returned, in which case the changed login
				// data is not used.
				return _coSessionPool.LockSession();
			}
			finally
			{
				_sLicenseData = sSaveLicenseData;
			}
		}
		/// <summary>
		/// Executes the server function.
		/// </summary>
		/// <param name="func">The function.</param>
		/// <param name="funcName">Name of the function.</param>
		protected void ExecServerFunc(string funcName, VoidFunc0 func)
		{
			try
			{
				func();
			}
			catch (Exception e)
			{
				if (e is QATException)
				{
					throw new QCrmQLibException(string.Format("Error while executing q.Server function ({0}).", funcName), (QATException)e, ModuleId);
				}
				else if (e is TargetInvocationException)
				{
					// Reports the message of the inner exception, which holds the real error
					// raised by the invoked call.
					throw new QCrmQLibException(string.Format("Error while executing q.Server function ({0}).", funcName), ModuleId, e.InnerException.Message);
				}
				else
				{
					throw new QCrmQLibException(string.Format("Error while executing q.Server function ({0}).", funcName), ModuleId, e);
				}
			}
		}

		#endregion

		#region Internal methods

		internal void CheckIsInitializedAndEnabled()
		{
			lock (SyncObj)
			{
				if (!_bInitialized)
				{
					throw new QCrmNotInitializedException(GetType());
				}
				if (!_bEnabled)
				{
					throw new QCrmLicenseValidationException(string.Format("Module {0} is disabled by license limitations", ModuleName), (ushort)QCrmLicenseValidationException.ID.ModuleDisabled);
				}
			}
		}
		internal void CheckSessionHandle(SessionHandle session)
		{
			if (session == null)
			{
				throw new QCrmArgumentException(QCrmErrorMessages.ArgumentIsNull, MethodBase.GetCurrentMethod(), "session");
			}
			if (!session.IsLocked)
			{
				throw new QCrmArgumentException(string.Format(QCrmErrorMessages.InvalidSessionHandleF, session.Id), MethodBase.GetCurrentMethod(), "session");
			}
		}

		#endregion

		/// <summary>
		/// Provides wrapper for <see cref="QServerResponse.GetStringValue"/>.
		/// </summary>
		/// <param name="name">The response value name.</param>
		/// <returns>Response value.</returns>
		/// <exception cref="QCrmNotInitializedException">When <see cref="T:ModuleBase"/> is not initialized.</exception>
		/// <exception cref="QCrmLicenseValidationException">When <see cref="T:ModuleBase"/> is disabled.</exception>
		/// <exception cref="QCrmQLibException">When q.Server returned an error.</exception>
		public string GetResponseValue(string name)
		{
			CheckIsInitializedAndEnabled();
			return QServerResponse.GetStringValue(_sServerResponse, name);
		}
		/// <summary>
		/// Provides wrapper for <see cref="AddressChecker"/>.<see cref="AddressChecker.Initialize"/> method.
		/// </summary>
		/// <param name="iniName">Initialization file name.</param>
		/// <param name="loginData">The login data.</param>
		/// <param name="crmVersion">MS CRM version.</param>
		/// <param name="enabled">Module status.</param>
		/// <param name="ignoreAlreadyInitialized">If set to <c>true</c> - ignore AlreadyInitializedException.</param>
		/// <exception cref="QCrmArgumentException">When <paramref name="loginData"/> is Null or Empty.</exception>
		/// <exception cref="QCrmQLibException">When q.Server returned an error.</exception>
		/// <exception cref="QCrmAlreadyInitializedException">When <see cref="IsInitialized"/> is <c>true</c> and <paramref name="ignoreAlreadyInitialized"/> is <c>false</c>.</exception>
		public void Initialize(string iniName, string loginData, double crmVersion, bool enabled, bool ignoreAlreadyInitialized)
		{
			lock (SyncObj)
			{
				if (string.IsNullOrEmpty(loginData))
				{
					// The exception names "licData", not the parameter name "loginData".
					throw new QCrmArgumentException(QCrmErrorMessages.ArgumentIsNull, MethodBase.GetCurrentMethod(), "licData");
				}
				// A disabled module counts as initialized, so later calls fail with the licence
				// error, not the not-initialized error. This check comes before the
				// already-initialized check, so passing enabled = false always turns the module
				// off.
				if (!enabled)
				{
					_bInitialized = true;
					_bEnabled = false;
					return;
				}
				if (_bInitialized)
				{
					if (!ignoreAlreadyInitialized)
					{
						throw new QCrmAlreadyInitializedException(GetType());
					}
					return;
				}
				_sLicenseData = loginData;
				_dMsCrmVersion = crmVersion;

				// The ini file is looked up in the Windows directory. If windir is not set, the
				// default path is used.
				string sWinDir = Environment.GetEnvironmentVariable("windir") ?? @"c:\windows";
				string sIniPath = Path.Combine(sWinDir, iniName);

				// A missing ini file disables the module without raising an error.
				if (!File.Exists(sIniPath))
				{
					_bInitialized = true;
					_bEnabled = false;
					return;
				}
				try
				{
					// OnInitialize writes _bEnabled directly through the out parameter.
					OnInitialize(sIniPath, loginData, crmVersion, out _bEnabled);
				}
				catch (Exception e)
				{
					// Both flags are reset on failure, so Initialize can be called again.
					_bInitialized = false;
					_bEnabled = false;
					if (e is QGenericException)
					{
						throw;
					}
					else if (e is QATException)
					{
						throw new QCrmQLibException(string.Format("Can not initialize {0} module", ModuleName), (QATException)e, ModuleId);
					}
					else
					{
						throw new QCrmQLibException(string.Format("Can not initialize {0} module", ModuleName), ModuleId, e);
					}
				}
				// Set only after OnInitialize succeeds.
				_bInitialized = true;
			}
		}
		/// <summary>
		/// Provides wrapper for <see cref="AddressChecker"/>.<see cref="AddressChecker.Initialize"/> method.
		/// </summary>
		/// <param name="iniName">Initialization file name.</param>
		/// <param name="loginData">The login data.</param>
		/// <param name="crmVersion">MS CRM version.</param>
		/// <param name="enabled">Module status.</param>
		/// <exception cref="QCrmArgumentException">When <paramref name="loginData"/> is Null or Empty.</exception>
		/// <exception cref="QCrmQLibException">When q.Server returned an error.</exception>
		public void Initialize(string iniName, string loginData, double crmVersion, bool enabled)
		{
			// A call that repeats Initialize is ignored, with no exception.
			Initialize(iniName, loginData, crmVersion, enabled, true);
		}
		/// <summary>
		/// Provides wrapper for <see cref="SessionPool"/>.<see cref="SessionPool.LockSession"/> method.
		/// </summary>
		/// <returns>Session handle.</returns>
		/// <exception cref="QCrmNotInitializedException">When <see cref="T:ModuleBase"/> is not initialized.</exception>
		/// <exception cref="QCrmLicenseValidationException">When <see cref="T:ModuleBase"/> is disabled.</exception>
		/// <exception cref="QCrmQLibException">When q.Server returned an error.</exception>
		public SessionHandle LockSession(string clientFlag1 = null)
		{
			// The lock keeps the state check and the lock attempt together while another thread
			// runs Initialize.
			lock (SyncObj)
			{
				CheckIsInitializedAndEnabled();

				return LockSessionUncheckable(clientFlag1);
			}
		}
	}
}
