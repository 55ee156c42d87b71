namespace beltavia.MsCrm.QLibInterop
{
	using System;
	using System.Reflection;
	using beltavia.garmebex;
	using beltavia.garmebex.AC;
	using MsCrm.Core;
	using beltavia.Common;

	/// <summary>
	/// q.AddressChecker module.
	/// </summary>
	public sealed class AcModule: ModuleBase
	{
		/// <summary>
		/// Read from the "AddressesCount" value of the server response during initialization.
		/// </summary>
		int _iAddressCountLimit;

		/// <summary>
		/// Initializes a new instance of the <see cref="AcModule"/> class.
		/// </summary>
		public AcModule()
			: base(4353, "AC", "AddressChecker")
		{ }

		/// <summary>
		/// Gets address count limit.
		/// </summary>
		/// <value>The address count limit.</value>
		public int AddressCountLimit { get { return _iAddressCountLimit; } }

		internal override void OnCloseSessionRequest(int session)
		{
			AddressChecker.CloseSession(session);
		}
		internal override void OnCreateSessionRequest(string licData, out string response, out int session)
		{
			AddressChecker.CreateSessionByLogin(licData, out response, out session);
		}
		/// <summary>
		/// Runs during Initialize, before the module is marked initialized, so it must lock a
		/// session without the checks. Opening the session also fills ServerResponse.
		/// </summary>
		internal override void OnInitialize(string iniPath, string licData, double crmVersion, out bool isEnabled)
		{
			AddressChecker.Initialize(iniPath);
			using (LockSessionUncheckable())
			{
				_iAddressCountLimit = QServerResponse.GetIntValue(ServerResponse, "AddressesCount");
				// The module is enabled only if the response's flag named after the module code
				// ("AC") converts to true.
				isEnabled = beltavia.Common.Convert.ObjectToBool(QServerResponse.GetStringValue(ServerResponse, ModuleCode));
			}
		}
		/// <summary>
		/// No check is made; every pooled session is taken as valid.
		/// </summary>
		internal override void OnValidateSessionRequest(int session, out bool isValid)
		{
			isValid = true;
		}
		/// <summary>
		/// Errors are never thrown. They are returned inside the result together with the original
		/// record.
		/// </summary>
		AcProcessingResult CheckAddressInternal(SessionHandle session, QACADDRESS record, bool useTolerance, EQACToleranceLevel tolerance, bool getSimilarities)
		{
			AcSimilarObject[] aSimilar = new AcSimilarObject[0];

			try
			{
				CheckIsInitializedAndEnabled();
				CheckSessionHandle(session);

				QACADDRESS coCorrectedRecord;
				EQACStatus eStatus;

				if (useTolerance)
				{
					AddressChecker.SetToleranceLevel((int)session, tolerance);
					AddressChecker.CheckAddress((int)session, record, out coCorrectedRecord, out eStatus);
				}
				else
				{
					// Wildcard checking corrects the record in place through ref, so it starts
					// from a copy of the input.
					coCorrectedRecord = record;
					int iSimilarCount;
					AddressChecker.CheckWildcardAddress((int)session, ref coCorrectedRecord, out iSimilarCount, out eStatus);
				}

				if (getSimilarities)
				{
					int iSimilarAddresses;
					AddressChecker.GetSimilarAddressCount((int)session, out iSimilarAddresses);
					if (iSimilarAddresses != 0)
					{
						QACADDRESS[] aSimilarRecords;
						int[] aSimilarDistance;
						// At most 1024 suggestions are fetched from offset 0; any beyond that are
						// left out.
						AddressChecker.GetSimilarAddresses((int)session, out aSimilarRecords, out aSimilarDistance, 0, (iSimilarAddresses <= 1024) ? iSimilarAddresses : 1024, out iSimilarAddresses);
						aSimilar = new AcSimilarObject[aSimilarRecords.Length];
						// The record and distance arrays are indexed together, so both are taken
						// to have the same length.
						for (int i = 0; i < aSimilarRecords.Length; i++)
						{
							aSimilar[i] = new AcSimilarObject(aSimilarRecords[i], aSimilarDistance[i]);
						}
					}
					return new AcProcessingResult(aSimilar, coCorrectedRecord, eStatus);
				}
				else
				{
					return new AcProcessingResult(new AcSimilarObject[0], coCorrectedRecord, eStatus);
				}
			}
			catch (QATException e)
			{
				QCrmQLibException exQLibException = new QCrmQLibException("q.AddressChecker can not check address", e, ModuleId);
				return new AcProcessingResult((int)ModuleId, exQLibException, record);
			}
			catch (Exception e)
			{
				return new AcProcessingResult((int)ModuleId, e, record);
			}
		}

		/// <summary>
		/// Checks the address.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="record">The record.</param>
		/// <param name="tolerance">Tolerance level.</param>
		/// <param name="getSimilarAddresses">If <c>true</c> - fill the processing result with similar records.</param>
		/// <returns>Processing result.</returns>
		public AcProcessingResult CheckAddress(SessionHandle session, QACADDRESS record, EQACToleranceLevel tolerance, bool getSimilarAddresses)
		{
			return CheckAddressInternal(session, record, true, tolerance, getSimilarAddresses);
		}
		/// <summary>
		/// Checks the address (AddressChecker.CheckAddress wrapper).
		/// </summary>
		/// <param name="record">The record.</param>
		/// <returns>
		/// Processing result.
		/// </returns>
		public AcProcessingResult CheckAddress(QACADDRESS record, EQACToleranceLevel tolerance, bool getSimilarAddresses)
		{
			using (SessionHandle hSession = LockSession())
			{
				return CheckAddressInternal(hSession, record, true, tolerance, getSimilarAddresses);
			}
		}
		/// <summary>
		/// Checks the wildcard address (AddressChecker.CheckWildcardAddress wrapper).
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="record">The record.</param>
		/// <returns>
		/// Processing result.
		/// </returns>
		public AcProcessingResult CheckWildcardAddress(SessionHandle session, QACADDRESS record, bool getSimilarAddresses)
		{
			return CheckAddressInternal(session, record, false, EQACToleranceLevel.STANDARD, getSimilarAddresses);
		}
		/// <summary>
		/// Checks the wildcard address (AddressChecker.CheckWildcardAddress wrapper).
		/// </summary>
		/// <param name="record">The record.</param>
		/// <returns>
		/// Processing result.
		/// </returns>
		public AcProcessingResult CheckWildcardAddress(QACADDRESS record, bool getSimilarAddresses)
		{
			using (SessionHandle hSession = LockSession())
			{
				return CheckAddressInternal(hSession, record, false, EQACToleranceLevel.STANDARD, getSimilarAddresses);
			}
		}


		#region Static methods

		/// <summary>
		/// Combines the record.
		/// </summary>
		/// <param name="fields">Record fields.</param>
		/// <param name="addrNo">Address source number.</param>
		/// <returns><see cref="QACADDRESS"/> structure.</returns>
		/// <exception cref="QCrmArgumentException">When <paramref name="fields"/> is <c>null</c> or <paramref name="addrNo"/> has invalid value.</exception>
		public static QACADDRESS CombineRecord(NamedArray fields, int addrNo)
		{
			if (fields == null)
			{
				throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "fields");
			}
			// Address numbers start at 1 and select fields named "Addr1Country", "Addr2City" and
			// so on.
			if (addrNo < 1)
			{
				throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "addrNo");
			}
			QACADDRESS record = new QACADDRESS();
			// An empty field set returns an empty record without looking up any names.
			if (fields.Count == 0)
			{
				return record;
			}
			string sAddrNo = string.Format("Addr{0}", addrNo);

			record.Country = fields[string.Format("{0}Country", sAddrNo)];
			// The "State" field fills Region.
			record.Region = fields[string.Format("{0}State", sAddrNo)];
			record.ZIP = fields[string.Format("{0}ZIP", sAddrNo)];
			record.City = fields[string.Format("{0}City", sAddrNo)];
			record.Street = fields[string.Format("{0}Street", sAddrNo)];

			return record;
		}
		/// <summary>
		/// Combines the record.
		/// </summary>
		/// <param name="fields">The fields.</param>
		/// <param name="addrNo">The address source number.</param>
		/// <param name="flags">Record flags.</param>
		/// <param name="type">Address type.</param>
		/// <returns><see cref="QACADDRESS"/> structure.</returns>
		/// <exception cref="QCrmArgumentException">When <paramref name="fields"/> is <c>null</c> or <paramref name="addrNo"/> has invalid value.</exception>
		public static QACADDRESS CombineRecord(NamedArray fields, int addrNo, EQACFlags flags, EQACAddressType type)
		{
			QACADDRESS record = CombineRecord(fields, addrNo);
			record.Flags = flags;
			record.AddressType = type;
			return record;
		}
		/// <summary>
		/// Combines the record.
		/// </summary>
		/// <param name="fields">The fields.</param>
		/// <param name="addrNo">The address source number.</param>
		/// <param name="flags">Record flags.</param>
		/// <returns><see cref="QACADDRESS"/> structure.</returns>
		/// <exception cref="QCrmArgumentException">When <paramref name="fields"/> is <c>null</c> or <paramref name="addrNo"/> has invalid value.</exception>
		public static QACADDRESS CombineRecord(NamedArray fields, int addrNo, EQACFlags flags)
		{
			QACADDRESS record = CombineRecord(fields, addrNo);
			record.Flags = flags;
			return record;
		}

		#endregion
	}
}
