using System;
using Microsoft.Crm.Sdk;
using beltavia.Common.Serialization;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.QLibInterop;
using beltavia.garmebex;
using beltavia.garmebex.AC;
using beltavia.garmebex.PH;

namespace beltavia.MsCrm.Sdk {

	// This class provides Microsoft Dynamics SDKs wrappers suitable for QatSdk-based implementation

	#region  SDK plugin class implementation

	/// <summary>
	/// Helper class representing SDK core functionality used for developing plugins.
	/// </summary>
	/// <remarks>
	/// This class uses <see cref="Microsoft.Crm.Sdk">MS CRM SDK Wrapper</see> providing conversions from MS CRM CXF Objects to QLib/Abstract Core structures.
	/// </remarks>
	public sealed class PluginSdk
	{
		#region  Private members (for class implementation)
		
		/// <summary>
		/// Guards only reads and writes of the _oSdk reference; the engine calls themselves run
		/// outside this lock.
		/// </summary>
		private readonly object _coSyncObj;
		private QatSdk _oSdk;
		#endregion

		#region  Constructors and destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PluginSdk"/> class.
		/// </summary>
		public PluginSdk()
		{
			_coSyncObj = new object();
		}
		#endregion

		#region  Public methods

		/// <summary>
		/// Executes address validation engine processing over <paramref name="obj"/>.
		/// </summary>
		/// <param name="obj">In-out address to pass to AddressChecker for validation. This parameter is in actual fact a <see cref="DynamicEntity">Dynamic Entity</see>.</param>
		/// <param name="opts">AddressChecker processing options used when validating.</param>
		/// <param name="addrNo">Number of address withing specified Dynamic Entity. Starts from 1.</param>
		/// <returns>Instance of <see cref="AcProcessingResult"/> containing ProcessingResult info.</returns>
		/// <seealso cref="CheckAddress(Microsoft.Crm.Sdk.DynamicEntity,AcProcessingOptions)" />
		public AcProcessingResult CheckAddress(DynamicEntity obj, AcProcessingOptions opts, int addrNo)
		{
			try
			{
				lock (_coSyncObj)
				{
					// Throws until Initialize succeeds; the catch below turns this into an error
					// result with the exception's own code.
					if (_oSdk == null)
					{
						throw new QCrmNotInitializedException(GetType());
					}
				}

				// _oSdk is read again outside the lock; a concurrent Initialize may swap it
				// between the check and this use.
				if (!_oSdk.Context.AC.Enabled)
				{
					QCrmLicenseValidationException tmpEx = new QCrmLicenseValidationException(String.Format(QCrmErrorMessages.ModuleIsDisabledF, "AddressChecker"), 4611);
					return new AcProcessingResult((int)tmpEx.ErrorCode, tmpEx, obj);
				}

				MsCrmInterop.CrmObject tmpObject = _oSdk.Context.GetCrmObjectWrapper(obj.Name);
				tmpObject.InitializeACFields(addrNo);
				CRMFieldsEx inFields = tmpObject.RetrieveFromEntity(obj);
				QACADDRESS tmpAddress = MsCrm.QLibInterop.AcModule.CombineRecord(inFields, addrNo);
				// Forces the system code page on every address built from entity fields, whatever
				// the record held.
				tmpAddress.CodePage = EQATCodePage.CPSYSTEM;
				MsCrm.QLibInterop.AcProcessingResult tmpResult = _oSdk.CheckAddress(tmpAddress, opts);

				// Entity fields are written back only for CORRECT or AUTOCORRECTED; other statuses
				// return the original entity and an empty address.
				if (tmpResult.Status == EQACStatus.AUTOCORRECTED || tmpResult.Status == EQACStatus.CORRECT)
				{
					// Output goes to the address slot addrNo selected for input.
					CRMFieldsEx outFields = tmpObject.InitializeACFields(addrNo);
					string tmpAddr = String.Format("Addr{0}", addrNo);
					outFields[tmpAddr + "City"] = tmpResult.ResultAddress.City;
					outFields[tmpAddr + "Country"] = tmpResult.ResultAddress.Country;
					// The field map has no house field: house number and extension follow the street
					// in line 1. Example: "Main St", 12 and "b" give "Main St 12 b".
					string tmpHouse = tmpResult.ResultAddress.HouseNo == 0 ? String.Empty : String.Format("{0} {1}", tmpResult.ResultAddress.HouseNo, tmpResult.ResultAddress.HouseExt).Trim();
					outFields[tmpAddr + "State"] = tmpResult.ResultAddress.Region;
					outFields[tmpAddr + "Street"] = tmpResult.ResultAddress.Street;
					outFields[tmpAddr + "Street1"] = String.Format("{0} {1}", tmpResult.ResultAddress.Street, tmpHouse).Trim();
					outFields[tmpAddr + "ZIP"] = tmpResult.ResultAddress.ZIP;
					
					// Works on a clone so the caller's entity is left unchanged.
					DynamicEntity tmpObjResult = ObjectCloner.Clone(obj);
					Property[] tmpProps = tmpObject.GetObjectPropertiesFromFieldsSdk(outFields, false);
					foreach (Property prop in tmpProps)
					{
						// Only properties the entity already has are overwritten; new fields are
						// never added.
						if (MsCrmInterop.DynamicEntityHelper.ContainsProperty(tmpObjResult, prop.Name))
							MsCrmInterop.DynamicEntityHelper.SetProperty(tmpObjResult, prop.Name, prop);
					}

					return new AcProcessingResult(tmpResult.SimilarObjects, tmpResult.ResultAddress, tmpObjResult, tmpResult.Status);
				}
				else
				{
					return new AcProcessingResult(tmpResult.SimilarObjects, new QACADDRESS(), obj, tmpResult.Status);
				}
			}
			catch (QCrmException ex)
			{
				return new AcProcessingResult((int)ex.ErrorCode, ex, obj);
			}
			catch (Exception ex)
			{
				return new AcProcessingResult(4356, ex, obj);
			}
		}

		/// <summary>
		/// Executes address validation engine processing over <paramref name="obj"/>.
		/// </summary>
		/// <param name="obj">In-out address to pass to AddressChecker for validation. This parameter is in actual fact a <see cref="DynamicEntity">Dynamic Entity</see>.</param>
		/// <param name="opts">AddressChecker processing options used when validating.</param>
		/// <returns>Instance of <see cref="AcProcessingResult"/> containing ProcessingResult info.</returns>
		/// <seealso cref="CheckAddress(Microsoft.Crm.Sdk.DynamicEntity,AcProcessingOptions,int)" />
		public AcProcessingResult CheckAddress(DynamicEntity obj, AcProcessingOptions opts)
		{
			return CheckAddress(obj, opts, 1);
		}

		/// <summary>
		/// Executes address validation engine processing over <paramref name="obj"/>.
		/// <remarks>This method uses <see cref="AcProcessingOptions.DefaultProcessingFlags">default processing flags</see> and <see cref="EQACToleranceLevel.STANDARD">STANDARD</see> tolerance level.</remarks>
		/// </summary>
		/// <param name="obj">In-out address to pass to AddressChecker for validation. This parameter is in actual fact a <see cref="DynamicEntity">Dynamic Entity</see>.</param>
		/// <returns>Instance of <see cref="AcProcessingResult"/> containing ProcessingResult info.</returns>
		/// <seealso cref="CheckAddress(Microsoft.Crm.Sdk.DynamicEntity,AcProcessingOptions)" />
		public AcProcessingResult CheckAddress(DynamicEntity obj)
		{
			return CheckAddress(obj, new AcProcessingOptions());
		}

		/// <summary>
		/// Initializes QatSdk instance which is used by most methods in class.
		/// </summary>
		/// <param name="orgName">Name of server organization to connect to.</param>
		/// <param name="userCredentials">Credentials used to connect (authenticate) to Microsoft Dynamics CRM server.</param>
		/// <seealso cref="QatSdk"/>
		public void Initialize(string orgName, System.Net.ICredentials userCredentials)
		{
			lock (_coSyncObj)
			{
				_oSdk = new QatSdk(orgName, userCredentials);
			}
		}

		/// <summary>
		/// Executes duplicate checking engine processing over <paramref name="obj"/>.
		/// </summary>
		/// <param name="obj">Address to pass to DuplicateChecker for search. This parameter is in actual fact a <see cref="DynamicEntity">Dynamic Entity</see>.</param>
		/// <param name="opts">DuplicateChecker processing options used when searching for similar addresses.</param>
		/// <param name="addrNo">Number of address withing specified Dynamic Entity to use. Starts from 1.</param>
		/// <returns>Instance of <see cref="DcProcessingResult"/> containing ProcessingResult info.</returns>
		/// <seealso cref="SearchDuplicates(Microsoft.Crm.Sdk.DynamicEntity,DcProcessingOptions)" />
		public DcProcessingResult SearchDuplicates(DynamicEntity obj, DcProcessingOptions opts, int addrNo)
		{
			try
			{
				lock (_coSyncObj)
				{
					if (_oSdk == null)
					{
						throw new QCrmNotInitializedException(GetType());
					}
				}

				if (!_oSdk.Context.DC.Enabled)
				{
					QCrmLicenseValidationException tmpEx = new QCrmLicenseValidationException(String.Format(QCrmErrorMessages.ModuleIsDisabledF, "DuplicateChecker"), 4611);
					return new DcProcessingResult((int)tmpEx.ErrorCode, tmpEx);
				}

				// Throws for an entity name not found in ObjectsNames, reported through the catch
				// as an error result.
				int tmpType = _oSdk.Context.ObjectsNames[obj.Name];
				MsCrmInterop.CrmObject tmpObject = _oSdk.Context.GetCrmObjectWrapper(obj.Name);
				tmpObject.InitializePHFields(_oSdk.Context.DC.ExtFields);
				CRMFieldsEx inFields = tmpObject.RetrieveFromEntity(obj);
				QPHDBADDRESS tmpAddress = _oSdk.Context.DC.CombineRecord(inFields, addrNo);
				string tmpIdField = MsCrmInterop.CrmObject.GetNameOfIdField(obj.Name);
				// A record without its id property, as on create, is searched with Guid.Empty.
				Guid tmpId = obj.Properties.Contains(tmpIdField) ? ((KeyProperty)obj.Properties[tmpIdField]).Value.Value : Guid.Empty;
				MsCrm.QLibInterop.DcProcessingResult tmpResult = _oSdk.SearchDuplicates(tmpType, tmpId, tmpAddress, opts);
				if (tmpResult.IsError)
					return new DcProcessingResult(tmpResult.ErrorCode, tmpResult.InnerException);

				// Rebuilds each match with a moniker naming the matched record's entity type and
				// id.
				DcSimilarObject[] tmpSimilarites = new DcSimilarObject[tmpResult.SimilarObjects.Length];
				for (int i = 0; i < tmpResult.SimilarObjects.Length; i++)
				{
					Moniker tmpMoniker = new Moniker();
					tmpMoniker.Id = tmpResult.SimilarObjects[i].Record.AddressID;
					tmpMoniker.Name = _oSdk.Context.ObjectsNames[tmpResult.SimilarObjects[i].Record.AddressType];
					tmpSimilarites[i] = new DcSimilarObject(tmpResult.SimilarObjects[i].Record,
													  tmpResult.SimilarObjects[i].Similarity,
													  tmpMoniker);
				}

				return new DcProcessingResult(tmpSimilarites);
			}
			catch (QCrmException ex)
			{
				return new DcProcessingResult((int)ex.ErrorCode, ex);
			}
			catch (Exception ex)
			{
				return new DcProcessingResult(4353, ex);
			}
		}

		/// <summary>
		/// Executes duplicate checking engine processing over <paramref name="obj"/>.
		/// </summary>
		/// <param name="obj">Address to pass to DuplicateChecker for search. This parameter is in actual fact a <see cref="DynamicEntity">Dynamic Entity</see>.</param>
		/// <param name="opts">DuplicateChecker processing options used when searching for similar addresses.</param>
		/// <returns>Instance of <see cref="DcProcessingResult"/> containing ProcessingResult info.</returns>
		/// <seealso cref="SearchDuplicates(Microsoft.Crm.Sdk.DynamicEntity,DcProcessingOptions,int)" />
		public DcProcessingResult SearchDuplicates(DynamicEntity obj, DcProcessingOptions opts)
		{
			return SearchDuplicates(obj, opts, 1);
		}

		/// <summary>
		/// Searches duplicates using <c>default</c> <see cref="DcProcessingOptions">options</see>.
		/// </summary>
		/// <param name="obj">Dynamic Entity involved in the operation.</param>
		/// <returns>Search result.</returns>
		public DcProcessingResult SearchDuplicates(DynamicEntity obj)
		{
			return SearchDuplicates(obj, new DcProcessingOptions());
		}

		#endregion

		#region  Nested result classes

		public sealed class AcProcessingResult : MsCrm.QLibInterop.AcProcessingResult
		{
			private readonly DynamicEntity _oResultEntity;
			public AcProcessingResult(AcSimilarObject[] similarities, QACADDRESS resultAddress, DynamicEntity resultEntity,
				EQACStatus status)
				: base(similarities, resultAddress, status)
			{
				_oResultEntity = resultEntity;
			}

			/// <summary>
			/// On error the input entity is returned unchanged, together with an empty address.
			/// </summary>
			public AcProcessingResult(int error, Exception exception, DynamicEntity inEntity)
				: base(error, exception, new QACADDRESS())
			{
				_oResultEntity = inEntity;
			}

			public DynamicEntity ResultDynamicEntity
			{
				get { return _oResultEntity; }
			}
		}

		public sealed class DcProcessingResult : ProcessingResultT<QPHDBADDRESS, DcSimilarObject>
		{
			public DcProcessingResult(int error, Exception exception)
				: base(error, exception, new DcSimilarObject[] { })
			{
			}

			public DcProcessingResult(DcSimilarObject[] similarities)
				: base(0, null, similarities)
			{
			}

			/// <summary>
			/// Chains to the error constructor with code 0 and no exception, giving an empty
			/// non-error result.
			/// </summary>
			public DcProcessingResult()
				: this(0, null)
			{
			}
		}

		public sealed class DcSimilarObject : SimilarObject<QPHDBADDRESS>
		{
			private readonly Moniker _oMoniker;

			public DcSimilarObject()
			{
			}

			public DcSimilarObject(QPHDBADDRESS record, int similarity, Moniker moniker)
				: base(record, similarity)
			{
				_oMoniker = moniker;
			}

			public Moniker Moniker
			{
				get { return _oMoniker; }
			}
		}

		#endregion
	}

	#endregion
}
