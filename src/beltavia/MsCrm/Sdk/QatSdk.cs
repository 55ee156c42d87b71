using System;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using beltavia.Common;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.MsCrmInterop;
using beltavia.MsCrm.QLibInterop;
using beltavia.garmebex;
using beltavia.garmebex.AC;
using beltavia.garmebex.PH;

namespace beltavia.MsCrm.Sdk {

	#region  SDK class implementation
	/// <summary> Helper class representing Q.App SDK core functionality.</summary>
	/// <seealso cref="CacheObjectsSetOrganization"/>
	public sealed class QatSdk
	{
		#region  Private members (for class implementation)

		/// <summary>
		/// Set once by a constructor and never replaced, so every call on this instance works
		/// against the same organization cache, licence state and user.
		/// </summary>
		private readonly CacheObjectsSetOrganization _coOrgContext;

		#endregion

		#region  Constructors and destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="QatSdk"/> class.
		/// </summary>
		/// <param name="orgName">Name of organization to connect to.</param>
		/// <param name="userCredentials">Credentials used to connect (authenticate) to Microsoft Dynamics CRM server.</param>
		/// <param name="configPath">CONFIG.XML path location.</param>
		/// <exception cref="QCrmArgumentNullException">Either <paramref name="orgName"/> or <paramref name="userCredentials"/> is empty or null reference.</exception>
		/// <exception cref="QCrmInvalidInputException">An QCrm error occured trying to find organization with specified name.</exception>
		/// <exception cref="QCrmOrganizationNotFoundException"> is thrown if specified organization cannot be found within the organization list.</exception>
		public QatSdk(string orgName, ICredentials userCredentials, string configPath="")
		{
			// Name lookup runs first, so an empty, null or unknown organization name throws here
			// before any cache is built.
			MsCrmOrgName tmpName = MsCrmOrganizationNameManager.Get(orgName);
			// The GUID literal is passed unchanged by both connection constructors; keep the two
			// in step if it ever changes.
			_coOrgContext = new CacheObjectsSetOrganization(tmpName, configPath, true, userCredentials, "40E1B89A-06D2-4030-81C4-B73B50D6113C");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QatSdk"/> class.
		/// </summary>
		/// <param name="orgName">Name of organization to connect to.</param>
		/// <param name="configPath">CONFIG.XML path location.</param>
		/// <exception cref="QCrmArgumentNullException"><paramref name="orgName"/> is empty or null reference.</exception>
		/// <exception cref="QCrmInvalidInputException">An QCrm error occured trying to find organization with specified name.</exception>
		/// <exception cref="QCrmOrganizationNotFoundException"> is thrown if specified organization cannot be found within the organization list.</exception>
		public QatSdk(string orgName, string configPath="")
		{
			MsCrmOrgName tmpName = MsCrmOrganizationNameManager.Get(orgName);
			// Same as the credentialed constructor except that no credentials are passed to the
			// cache.
			_coOrgContext = new CacheObjectsSetOrganization(tmpName, configPath, true, "40E1B89A-06D2-4030-81C4-B73B50D6113C");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QatSdk"/> class.
		/// </summary>
		public QatSdk(CacheObjectsSetOrganization orgCache)
		{
			// Rejects null at construction so later calls never dereference a missing context.
			if (orgCache == null)
				throw new QCrmArgumentException(MethodInfo.GetCurrentMethod(), "orgCache");
			_coOrgContext = orgCache;
		}

		#endregion

		#region  Properties
		
		internal CacheObjectsSetOrganization Context { get { return _coOrgContext; } }

		#endregion

		#region  Public methods

		/// <summary>
		/// Executes address validation engine processing over <paramref name="address"/>.
		/// </summary>
		/// <param name="session">Locked AddressChecker session.</param>
		/// <param name="address">Address to pass to AddressChecker for validation.</param>
		/// <param name="opts">AddressChecker processing options used when validating.</param>
		/// <param name="getSimilarAddresses">Specifies whether engine should match address by performing full text search in AVS base.</param>
		/// <returns>Instance of <see cref="AcProcessingResult"/> containing ProcessingResult info.</returns>
		/// <seealso cref="CheckAddress(QACADDRESS,AcProcessingOptions)" />
		public AcProcessingResult CheckAddress(SessionHandle session, QACADDRESS address, AcProcessingOptions opts, bool getSimilarAddresses)
		{
			try
			{
				// A disabled module yields an error result with code 4611 rather than an
				// exception, so callers always get a result object back.
				if (!_coOrgContext.AC.Enabled)
				{
					QCrmLicenseValidationException tmpEx = new QCrmLicenseValidationException(String.Format(QCrmErrorMessages.ModuleIsDisabledF, "AddressChecker"), 4611);
					return new AcProcessingResult((int)tmpEx.ErrorCode, tmpEx, address);
				}

				// Zero means "keep the flags already on the address"; only a non-zero option
				// overrides them.
				if (opts.ProcessingFlags != 0)
				{
					address.Flags = opts.ProcessingFlags;
				}

				AcProcessingResult oResult = null;
				// The engine call runs inside the AC locking wrapper; the session passed in must
				// already be locked by the caller.
				LockingWrapperForAc(delegate { oResult = _coOrgContext.AC.CheckAddress(session, address, opts.ToleranceLevel, getSimilarAddresses); });

				return oResult;
			}
			catch (QGenericException ex)
			{
				// Engine errors keep their own code; anything else is reported as 4356, so this
				// method does not throw for failures inside the try block.
				return new AcProcessingResult((int)ex.ErrorCode, ex, address);
			}
			catch (Exception ex)
			{
				return new AcProcessingResult(4356, ex, address);
			}
		}

		
		/// <summary>
		/// Executes address validation engine processing over <paramref name="address"/>.
		/// </summary>
		/// <param name="address">Address to pass to AddressChecker for validation.</param>
		/// <param name="opts">AddressChecker processing options used when validating.</param>
		/// <returns>Instance of <see cref="AcProcessingResult"/> containing ProcessingResult info.</returns>
		/// <seealso cref="CheckAddress(SessionHandle, QACADDRESS,AcProcessingOptions,bool)" />
		public AcProcessingResult CheckAddress(QACADDRESS address, AcProcessingOptions opts)
		{
			// Starts from an empty result so something is returned even if the delegate never
			// assigns one.
			AcProcessingResult oResult = new AcProcessingResult();	
			try
			{
				LockingWrapperForAc(delegate
				{
					// The session is locked only for this one call and released by the using block
					// even when the check throws.
					using (SessionHandle tmpSession = _coOrgContext.AC.LockSession(null))
					{
						// Always asks for similar addresses, unlike the session overload, where
						// the caller chooses.
						oResult = CheckAddress(tmpSession, address, opts, true);
					}
				});
			}
			catch (QGenericException ex)
			{
				oResult = new AcProcessingResult((int)ex.ErrorCode, ex, address);
			}
			catch (Exception ex)
			{
				oResult = new AcProcessingResult(4356, ex, address);
			}
			return oResult;
		}

		
		/// <summary>
		/// Executes address searching engine processing over <paramref name="address"/>.
		/// </summary>
		/// <param name="addressType">Type of address - either object's type identifier or 0. I.e. "user search only".</param>
		/// <param name="addressId">Unique identifier of address being processed.</param>
		/// <param name="address">In-out address to pass to AddressChecker for duplicate checking.</param>
		/// <param name="opts">DC processing options used when validating.</param>
		/// <returns>Instance of <see cref="DcProcessingResult"/> containing ProcessingResult info.</returns>
		/// <seealso cref="DcProcessingOptions"/>
		public DcProcessingResult SearchDuplicates(int addressType, Guid addressId, QPHDBADDRESS address, DcProcessingOptions opts)
		{
			try
			{
				// A disabled DuplicateChecker licence returns code 4611 with no similar objects
				// instead of throwing.
				if (!_coOrgContext.DC.Enabled)
				{
					QCrmLicenseValidationException tmpEx = new QCrmLicenseValidationException(String.Format(QCrmErrorMessages.ModuleIsDisabledF, "DuplicateChecker"), 4611);
					return new DcProcessingResult((int)tmpEx.ErrorCode, tmpEx);
				}

				DcProcessingResult oResult = new DcProcessingResult();
				// Zero keeps the address's existing flags; any other value replaces them.
				if (opts.ProcessingFlags != 0)
				{
					address.Flags = opts.ProcessingFlags;
				}
				// -1 widens the search to every entity type and overrides the addressType the
				// caller passed.
				addressType = opts.SearchInOtherEntityTypes ? -1 : addressType;

				LockingWrapperForDc(delegate
				{
					if (opts.UseAdvancedSearch)
					{
						// Both search paths force STANDARD tolerance through the callback; the
						// options object carries no DC tolerance setting.
						oResult = _coOrgContext.DC.InteractiveSearchDuplicates(addressType, addressId, address,
																			   opts.SearchInDeactivatedObjects, delegate(int session)
																			   {
																				   _coOrgContext.DC.Action_SetToleranceLevel(
																					   session, EQPHDBToleranceLevel.STANDARD);
																			   });
					}
					else
					{
						// perform local search

						using (SessionHandle tmpSession = _coOrgContext.DC.LockSession(null))
						{
							// Local search locks its own session for the call only; the
							// interactive path passes no session.
							oResult = _coOrgContext.DC.BatchSearchDuplicates(tmpSession, addressType, addressId, address,
																			 opts.SearchInDeactivatedObjects, delegate(int session)
																			 {
																				 _coOrgContext.DC.Action_SetToleranceLevel(
																					 session, EQPHDBToleranceLevel.STANDARD);
																			 });
						}
					}
				});
				// An error of the engine search is returned as it came, with its code.
				if (oResult.IsError)
					return oResult;

				// filter similar objects according to Microsoft Dynamics CRM Security Policy
				DcSimilarObject[] tmpSimilar = oResult.SimilarObjects;
				if (opts.UseCrmSecurityPolicy && !oResult.IsError)
				{
					var accepted = new System.Collections.Generic.List<DcSimilarObject>(tmpSimilar.Length);
					foreach (DcSimilarObject obj in tmpSimilar)
						if (MsCrmFilters.ByAccessRights(_coOrgContext, _coOrgContext.User.Id, obj, MsCrmInterop.CrmSdkWeb.AccessRights.ReadAccess))
							accepted.Add(obj);
					tmpSimilar = accepted.ToArray();
				}

				// update monikers

				DcSimilarObject[] tmpNoMonikers = new DcSimilarObject[tmpSimilar.Length];
				// Copies each match into a new array of the same length, so filtered-out records
				// are never returned. Example: 5 matches of which 2 are readable give 2 entries.
				for (int i = 0; i < tmpSimilar.Length; i++)
				{
					MsCrmInterop.CrmSdkWeb.Moniker tmpMoniker = new MsCrmInterop.CrmSdkWeb.Moniker {Id = tmpSimilar[i].Record.AddressID};
					// Indexing ObjectsNames by the record's AddressType throws for a type it does
					// not hold, and the catch below turns that into an error result.
					tmpMoniker.Name = _coOrgContext.ObjectsNames[tmpSimilar[i].Record.AddressType];
					tmpNoMonikers[i] = new DcSimilarObject(tmpSimilar[i].Record, tmpSimilar[i].Similarity);
				}

				return new DcProcessingResult(tmpNoMonikers);
			}
			catch (QCrmException ex)
			{
				// Only QCrmException keeps its own code here; every other exception becomes 4353.
				return new DcProcessingResult((int) ex.ErrorCode, ex);
			}
			catch (Exception ex)
			{
				return new DcProcessingResult(4353, ex);
			}
		}

		/// <summary>
		/// Executes address searching engine processing over <paramref name="address"/>.
		/// </summary>
		/// <param name="address">In-out address to pass to AddressChecker for duplicate checking.</param>
		/// <param name="addressType">Type of address being processed - either object's type identifier of 0.</param>
		/// <param name="opts">DC processing options used when validating.</param>
		/// <returns>Instance of <see cref="DcProcessingResult"/> containing ProcessingResult info.</returns>
		/// <seealso cref="DcProcessingOptions"/>
		[Obsolete("This method is obsolete since version 2.4.10120 and provided only for backward compatibility. Contact the developers for an updated SDK documentation.")]
		public DcProcessingResult SearchDuplicates1(QPHDBADDRESS address, int addressType, DcProcessingOptions opts)
		{
			// Reuses the address's own AddressID as the record id, so the old parameter order maps
			// directly onto the new overload.
			return SearchDuplicates(addressType, address.AddressID, address, opts);
		}

		#endregion

		#region  Locking methods

		/// <summary>
		/// Kept out of line so each wrapper stays a distinct frame that always runs the delegate
		/// synchronously on the caller's thread.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void LockingWrapperForAc(VoidFunc0 func)
		{
			func();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static void LockingWrapperForDc(VoidFunc0 func)
		{
			func();
		}


		#endregion
	}
	#endregion
}
