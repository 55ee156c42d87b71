namespace beltavia.MsCrm.QLibInterop
{
	using System;
	using beltavia.garmebex;
	using beltavia.garmebex.TS;
	using beltavia.MsCrm.Core;

	/// <summary>
	/// Interop module for q.TelephoneSearch.
	/// This type can not be inherited.
	/// </summary>
	public sealed class TsModule: ModuleBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TsModule"/> class.
		/// </summary>
		public TsModule():base(4355, "TS", "TelephoneSearch")
		{}
		
		internal override void OnCloseSessionRequest(Int32 session)
		{
			TelephoneSearch.CloseSession(session);
		}

		internal override void OnCreateSessionRequest(String licData, out String response, out Int32 session)
		{
			TelephoneSearch.CreateSessionByLogin(licData, out response, out session);
		}

		internal override void OnInitialize(String iniPath, String licData, Double crmVersion, out Boolean isEnabled)
		{
			// The enabled state is read from the server reply under this module's code, so the
			// library must be initialized before the session lock is taken.
			TelephoneSearch.Initialize(iniPath);

			using (LockSessionUncheckable())
				isEnabled = beltavia.Common.Convert.ObjectToBool(QServerResponse.GetStringValue(ServerResponse, ModuleCode));
		}

		internal override void OnValidateSessionRequest(Int32 session, out Boolean isValid)
		{
			isValid = TelephoneSearch.IsValidSessionHandle(session);
		}
		
		/// <summary>
		/// Common batch search implementation. Protected method.
		/// </summary>
		/// <param name="session">Reference to a valid session handle.</param>
		/// <param name="record">References to a record that must be processed.</param>
		/// <param name="useTolerance">True if tolerance level is used, False otherwise.</param>
		/// <param name="tolerance">Tolerance level to use.</param>
		/// <param name="getSimilarities">True to get similairties (results), False otherwise.</param>
		/// <param name="flags">Batch search flags.</param> 
		/// <returns>Reference ot a TsBatchProcessingResult.</returns>
		private TsBatchProcessingResult BatchSearch(SessionHandle session,
										    QTSRECORD record,
											Boolean useTolerance,
											EQTSToleranceLevel tolerance,
										    Boolean getSimilarities,
											EQTSBatchSearchFlags flags)
		{
			TsBatchProcessingResult result;
			try
			{
				CheckIsInitializedAndEnabled();
				CheckSessionHandle(session);

				if (useTolerance)
				{
					TelephoneSearch.SetToleranceLevel(session, tolerance);
					flags |= EQTSBatchSearchFlags.USE_TOLERANCE_LEVEL;
				}

				QTSRECORD foundRecord;
				EQTSStatus status;
				EBSResultFlags resultFlags;
				
				TelephoneSearch.BatchSearch(session, flags, record, out foundRecord, out status, out resultFlags);

				if (!getSimilarities)
				{
					result = new TsBatchProcessingResult(foundRecord, resultFlags, status);
				}
				else
				{
					Int32 total;

					TelephoneSearch.GetFoundRecordCount(session, out total);

					// A negative count from the library is clamped to an empty array, not allowed
					// to throw.
					var similarities = new QTSRECORD[Math.Max(total, 0)];
					var simValues = new Int32[Math.Max(total, 0)];

					// GetRecords writes back the number it actually returned, but the arrays keep
					// their allocated length.
					TelephoneSearch.GetRecords(session, similarities, simValues, 0, total, out total);
				
					var recSims = new TsSimilarObject[similarities.Length];
					for (var i = 0; i < similarities.Length; ++i)
						recSims[i] = new TsSimilarObject(similarities[i], simValues[i]);
					
					result = new TsBatchProcessingResult(recSims, foundRecord, resultFlags, status);
				}
			}
			catch(QATException e)
			{
				var ex = new QCrmQLibException("Error occured while processing q.TelephoneSearch request", e, ModuleId);
				result = new TsBatchProcessingResult((Int32)ModuleId, ex);
			}
			catch(Exception e)
			{
				result = new TsBatchProcessingResult((Int32)ModuleId, e);
			}
			
			return result;		
		}

		/// <summary>
		/// Combine delivered address info into a QTSRECORD.
		/// </summary>
		/// <param name="fields">Reference to fields that must be combined.</param>
		/// <param name="addrNo">Field addresse number (Addr1 - 1, Addr2 - 2).</param>
		/// <returns>Reference to a combined QTSRECORD.</returns>
		public QTSRECORD CombineRecord(NamedArray fields, Int32 addrNo)
		{
			// -1 means unprefixed fields; 1 and 2 select the Addr1/Addr2 field set.
			if (addrNo != -1 && addrNo != 1 && addrNo != 2)
				throw new QCrmException(String.Format("Argument value '{0}' is not valid", addrNo), "v_iAddrNo", QCrmError.E_INVALIDARG);
			
			var record = new QTSRECORD();
			var pref = addrNo == -1 ? String.Empty : String.Format("Addr{0}", addrNo);

			record.CompanyName = fields["CompanyName"];
			// Both company name slots get the same value.
			record.CompanyName1 = record.CompanyName;

			var hasPersonName = !String.IsNullOrEmpty(fields["PersonName"]);
			var hasFirstName = !String.IsNullOrEmpty(fields["FirstName"]);
			var hasLastName = !String.IsNullOrEmpty(fields["LastName"]);

			// Separate first and last names win; PersonName is used only when both are empty, and
			// then it goes whole into FirstName.
			if (hasFirstName || hasLastName)
			{
				if (hasFirstName)
					record.FirstName = fields["FirstName"];

				if (hasLastName)
					record.LastName = fields["LastName"];
			}
			else if (hasPersonName)
			{
				record.FirstName = fields["PersonName"];
			}

			record.Country = fields[String.Format("{0}Country", pref)];
			record.ZIP = fields[String.Format("{0}ZIP", pref)];
			record.City = fields[String.Format("{0}City", pref)];

			var street = fields[String.Format("{0}Street", pref)];
			// A single Street field wins. Otherwise Street1..3 are joined with spaces, so the
			// result starts with a space; for example, "" + "A" + "B" gives " A B".
			if (String.IsNullOrEmpty(street))
			{
				var temp = fields[String.Format("{0}Street1", pref)];
				if (!String.IsNullOrEmpty(temp))
					street = String.Format("{0} {1}", street, temp);

				temp = fields[String.Format("{0}Street2", pref)];
				if (!String.IsNullOrEmpty(temp))
					street = String.Format("{0} {1}", street, temp);

				temp = fields[String.Format("{0}Street3", pref)];
				if (!String.IsNullOrEmpty(temp))
					street = String.Format("{0} {1}", street, temp);
			}
			record.Street = street;

			return record;
		}

		/// <summary>
		/// Combines both addresses of the delivered record.
		/// </summary>
		/// <param name="fields">Reference to fields tyhat must be combined.</param>
		/// <returns>
		///		A 2-elemenents reference to a QTSRECORD structure.
		///		Element[0] coresponds to the first address and Element[1] to the second.
		/// </returns>
		public QTSRECORD[] CombineRecord(NamedArray fields)
		{
			var r1 = CombineRecord(fields, 1);
			var r2 = CombineRecord(fields, 2);
		
			return new[]{r1, r2};
		}

		/// <summary>
		/// Search record in a database. This method can be used when re are not required to modify op change a record.
		/// </summary>
		/// <param name="session">Session handle.</param>
		/// <param name="record">Record to search for.</param>
		/// <param name="flags">Query flags.</param>
		/// <param name="tolerance">Tolerance level.</param>
		/// <param name="getSimilarities">True to retrieve similarities, false - otherwise.</param>
		/// <returns>Reference to a TsBatchProcessingResult structure.</returns>
		public TsBatchProcessingResult BatchSearch(SessionHandle session,
											  QTSRECORD record,
											  EQTSBatchSearchFlags flags,
											  EQTSToleranceLevel tolerance,
											  Boolean getSimilarities)
		{
			return BatchSearch(session, record, true, tolerance, getSimilarities, flags);
		}

		/// <summary>
		/// Search record in a database. This method can be used when re are not required to modify op change a record.
		/// Standard tolerance level is used.
		/// </summary>
		/// <param name="session">Session handle.</param>
		/// <param name="record">Record to search for.</param>
		/// <param name="flags">Query flags.</param>
		/// <param name="getSimilarities">True to retrieve similarities, false - otherwise.</param>
		/// <returns>Reference to a TsBatchProcessingResult structure.</returns>
		public TsBatchProcessingResult BatchSearch(SessionHandle session,
											  QTSRECORD record,
											  EQTSBatchSearchFlags flags,
											  Boolean getSimilarities)
		{
			return BatchSearch(session, record, false, EQTSToleranceLevel.STANDARD, getSimilarities, flags);
		}
		
		/// <summary>
		/// Interactive search request.
		/// </summary>
		/// <param name="record">Reference to a records to search for.</param>
		/// <param name="flags">Interactive search flags.</param>
		/// <param name="tolerance">Tolerance level to use.</param>
		/// <returns>Reference to a TsInteractiveProcessingResult.</returns>
		public TsInteractiveProcessingResult InteractiveSearch(QTSRECORD record,
															   EQTSInteractiveSearchFlags flags,
															   EQTSToleranceLevel tolerance)
		{
			TsInteractiveProcessingResult result;
			try
			{
				CheckIsInitializedAndEnabled();
				
				using(var locker = LockSession())
				{
					TelephoneSearch.SetToleranceLevel(locker, tolerance);

					Int32 count;
					EISResultFlags resultFlags;
					TelephoneSearch.InteractiveSearch(locker, flags, record, out count, out resultFlags);

					// A count of zero gives an empty result without calling GetRecords.
					if (count == 0) 
					{
						result = new TsInteractiveProcessingResult();
					}
					else
					{
						var foundRecords = new QTSRECORD[count];
						var similarities = new Int32[count];
						TelephoneSearch.GetRecords(locker, foundRecords, similarities, 0, count, out count);
				
						var recSims = new TsSimilarObject[foundRecords.Length];
						for (var i = 0; i < foundRecords.Length; ++i)
							recSims[i] = new TsSimilarObject(foundRecords[i], similarities[i]);
				
						result = new TsInteractiveProcessingResult(recSims, resultFlags);
					}
				}
			}
			catch(QATException e)
			{
				var ex = new QCrmQLibException("Error occured while processing q.TelephoneSearch request", e, ModuleId);
				result = new TsInteractiveProcessingResult((Int32)ModuleId, ex);
			}
			catch(Exception e)
			{
				// Unlike batch search, other exceptions are wrapped, keeping only their message.
				var ex = new QCrmQLibException("Error occured while processing q.TelephoneSearch request", ModuleId, e.Message);
				result = new TsInteractiveProcessingResult((Int32)ModuleId, ex);
			}
			
			return result;		
		}

		/// <summary>
		/// Splits a q.TelephoneSearch record into a CRMFieldsEx structure.
		/// </summary>
		/// <param name="r">Reference to a QTSRECORD structure.</param>
		/// <param name="template">Field template instance.</param>
		/// <param name="addrNo">Address number (-1 for no prefix, 1 for Addr1 or 2 for Addr2).</param>
		/// <param name="phonesOnly">True to fill only telephone fields, False otherwise.</param>
		/// <returns>Reference to a CRMFieldsEx structure.</returns>
		public CRMFieldsEx SplitRecord(QTSRECORD r, CRMFieldsEx template, Int32 addrNo, Boolean phonesOnly)
		{
			if (template == null)
				throw new QCrmException(QCrmErrorMessages.ArgumentIsNull, "template");
			
			if (addrNo != -1 && addrNo != 1 && addrNo != 2)
				throw new QCrmException(String.Format("Argument value '{0}' is not valid", addrNo), "addrNo");
			
			var fields = new CRMFieldsEx(template);
			var pref = addrNo == -1 ? String.Empty : String.Format("Addr{0}", addrNo);

			if (!phonesOnly)
			{
				if (fields.IndexOf("CompanyName") >= 0)
					fields["CompanyName"] = r.CompanyName;

				if (fields.IndexOf("FirstName") >= 0)
					fields["FirstName"] = r.FirstName;

				if (fields.IndexOf("LastName") >= 0)
					fields["LastName"] = r.LastName;

				if (fields.IndexOf("PersonName") >= 0)
				{
					var firstNameNotEmpty = !String.IsNullOrEmpty(r.FirstName);
					var lastNameNotEmpty = !String.IsNullOrEmpty(r.LastName);
					// For example, "Ann" and "Lee" give "Ann Lee"; with only one name, that name
					// is used; with neither, the field gets the last name's value.
					fields["PersonName"] = firstNameNotEmpty && lastNameNotEmpty ? String.Format("{0} {1}", r.FirstName, r.LastName) :
									      firstNameNotEmpty ? r.FirstName : r.LastName;
				}
				
				var countryKey = String.Format("{0}Country", pref);
				if (fields.IndexOf(countryKey) >= 0)
					fields[countryKey] = r.Country;

				var zipKey = String.Format("{0}ZIP", pref);
				if (fields.IndexOf(zipKey) >= 0)
					fields[zipKey] = r.ZIP;

				var cityKey = String.Format("{0}City", pref);
				if (fields.IndexOf(cityKey) >= 0)
					fields[cityKey] = r.City;

				var streetKey = String.Format("{0}Street", pref);
				var street1Key = String.Format("{0}Street1", pref);

				// The house number is appended after a comma, for example "Main St, 5". Street and
				// Street1 both get this same text.
				var street = String.IsNullOrEmpty(r.House) ? r.Street : String.Format("{0}, {1}", r.Street, r.House);
	
				if (fields.IndexOf(streetKey) >= 0)
					fields[streetKey] = street;
		
				if (fields.IndexOf(street1Key) >= 0)
					fields[street1Key] = street;
			}

			// Station and unknown phones fill Telephone1..3 in the order they come. The position
			// advances even when that field is absent, and any phone past the third is dropped.
			var iPhoneDefaultPosition = 1;
			foreach (var phone in r.GetTelephones())
			{
				switch (phone.Type)
				{
					case EQTSPhoneType.MOBILE:
					{
						var mobileKey = String.Format("{0}Mobile", pref);
						if (fields.IndexOf(mobileKey) >= 0)
							fields[mobileKey] = phone.ToString();
						break;
					}

					case EQTSPhoneType.TELEFAX:
					{
						var faxKey = String.Format("{0}Fax", pref);
						if (fields.IndexOf(faxKey) >= 0)
							fields[faxKey] = phone.ToString();
						break;
					}

					case EQTSPhoneType.STATION:
					case EQTSPhoneType.UNKNOWN:
					{
						if (iPhoneDefaultPosition <= 3)
						{
							var telephoneKey = String.Format("{0}Telephone{1}", pref, iPhoneDefaultPosition);
							if (fields.IndexOf(telephoneKey) >= 0)
								fields[telephoneKey] = phone.ToString();
							iPhoneDefaultPosition++;
						}
						break;
					}
				}
			}

			return fields;
		}
	}
}
