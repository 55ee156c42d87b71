using System;
using System.Reflection;
using beltavia.MsCrm.Core;
using beltavia.Common;
using beltavia.garmebex.AC;

namespace beltavia.MsCrm.Sdk {

	#region  Web API AC-validation options and results

	/// <summary>
	/// Use this class to specify additional settings (processing options) for address validation engine used in Web API.
	/// </summary>
	/// <seealso cref="AcProcessingOptions"/>
	public class AcWebApiProcessingOptions : AcProcessingOptions
	{
		#region  Private class members

		/// <summary>
		/// Both fields get their defaults in the constructor, so an unset instance uses Xml with
		/// ShowOnUncorrect.
		/// </summary>
		private AcWebApiSourceDataFormat _eDataFormat;
		private AcWebApiDialogOptions _eDialogOptions;

		#endregion

		#region  Properties
		
		/// <summary>
		/// Gets or sets the data format of processed address.
		/// </summary>
		/// <seealso cref="AcWebApiSourceDataFormat"/>
		public AcWebApiSourceDataFormat DataFormat
		{
			get { return _eDataFormat; }
			set { _eDataFormat = value; }
		}

		/// <summary>
		/// Gets or sets the options used while displaying an interactive dialog.
		/// </summary>
		/// <seealso cref="AcWebApiDialogOptions"/>
		public AcWebApiDialogOptions DialogOptions
		{
			get { return _eDialogOptions; }
			set { _eDialogOptions = value; }
		}
		#endregion

		#region  Constructors and destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AcWebApiProcessingOptions"/> class. By default, source address format is set to <see cref="AcWebApiSourceDataFormat.Xml"/> and
		/// interactive dialog options are set to <see cref="AcWebApiDialogOptions.ShowOnUncorrect"/>.</summary>
		/// <seealso cref="AcProcessingOptions()"/>
		public AcWebApiProcessingOptions()
		{
			_eDataFormat = AcWebApiSourceDataFormat.Xml;
			_eDialogOptions = AcWebApiDialogOptions.ShowOnUncorrect;
		}

		#endregion
	}


	/// <summary>
	/// Contains the info about results of AddressChecker address validation performed in Web API.
	/// </summary>
	/// <seealso cref="AcProcessingOptions"/>
	/// <seealso cref="MsCrm.QLibInterop.AcProcessingResult"/>
	public sealed class AcWebApiProcessingResult
	{
		#region  Private members (for class implementation)

		private readonly uint _ciErrorCode;
		private readonly string _csErrorMessage;
		private readonly QACADDRESS _coResultAddress;
		private readonly int _ciSessionId;
		private readonly bool _cbShowDialog;
		private readonly EQACStatus _ceStatus;


		#endregion

		#region  Constructors and destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AcWebApiProcessingResult"/> class.
		/// </summary>
		/// <param name="acResult">Base AddressChecker processing result.</param>
		/// <param name="opts">AddressChecker WebApi SDK processing options.</param>
		/// <param name="session">Session instance.</param>
		/// <exception cref="QCrmArgumentNullException">Any argument is a null reference.</exception>
		/// <seealso cref="AcWebApiProcessingOptions"/>
		public AcWebApiProcessingResult(MsCrm.QLibInterop.AcProcessingResult acResult, AcWebApiProcessingOptions opts, MsCrm.QLibInterop.SessionHandle session)
		{
			// All three arguments are required even when no dialog is shown, because the session
			// is read below.
			if (acResult == null) throw new QCrmArgumentException(MethodInfo.GetCurrentMethod(), "acResult");
			if (opts == null) throw new QCrmArgumentException(MethodInfo.GetCurrentMethod(), "opts");
			if (session == null) throw new QCrmArgumentException(MethodInfo.GetCurrentMethod(), "session");

			_coResultAddress = acResult.ResultAddress;
			_ceStatus = acResult.Status;
			// On success ErrorCode is 0 and ErrorMessage stays null.
			if (acResult.IsError)
			{
				_ciErrorCode =(uint)acResult.ErrorCode;
				_csErrorMessage = QCrmExceptionInfoFormatter.Get(acResult.InnerException, true);
			}
			else
			{
				_ciErrorCode = 0;
			}

			// DoNotShow and ShowAlways override status; any other value is treated as a bit set
			// tested against the status group.
			switch (opts.DialogOptions)
			{
				case AcWebApiDialogOptions.DoNotShow:
					_cbShowDialog = false;
					break;
				case AcWebApiDialogOptions.ShowAlways:
					_cbShowDialog = true;
					break;
				default:
					// ABROAD, NOTFOUND, MULTIPLERESULTS and INVALID_QUERY count as uncorrected;
					// any status not listed never shows a dialog.
					switch (acResult.Status)
					{
						case EQACStatus.AUTOCORRECTED:
							_cbShowDialog = BitFlags.Test((int)opts.DialogOptions, (int)AcWebApiDialogOptions.ShowOnAutocorrect);
							break;
						case EQACStatus.CORRECT:
							_cbShowDialog = BitFlags.Test((int)opts.DialogOptions, (int)AcWebApiDialogOptions.ShowOnCorrect);
							break;
						case EQACStatus.ABROAD:
						case EQACStatus.NOTFOUND:
						case EQACStatus.MULTIPLERESULTS:
						case EQACStatus.INVALID_QUERY:
							_cbShowDialog = BitFlags.Test((int)opts.DialogOptions, (int)AcWebApiDialogOptions.ShowOnUncorrect);
							break;
						default:
							_cbShowDialog = false;
							break;
					}
					break;
			}

			// A session id is exposed only when a dialog will be shown; otherwise it is -1.
			_ciSessionId = _cbShowDialog ? session.Id : -1;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AcWebApiProcessingResult"/> class.
		/// </summary>
		public AcWebApiProcessingResult(Exception ex)
		{
			// This is bit 31 alone, so the code stays non-zero and separate from engine codes
			// taken from a successful result.
			_ciErrorCode = 2147483648u;
			_csErrorMessage = QCrmExceptionInfoFormatter.Get(ex, true);
			// An empty address rather than null, so readers of ResultAddress need no null check.
			_coResultAddress = new QACADDRESS();
			_ciSessionId = -1;
			_cbShowDialog = false;
			_ceStatus = EQACStatus.ERROR;
		}

		
		#endregion

		#region  Properties

		/// <summary>
		/// Gets the unmanaged engine result code.
		/// </summary>
		public uint ErrorCode { get { return _ciErrorCode; } }

		/// <summary>
		/// Gets the error message (if any) returned by engine processing.
		/// </summary>
		public string ErrorMessage { get { return _csErrorMessage; } }

		/// <summary>
		/// Gets the result address.
		/// </summary>
		public QACADDRESS ResultAddress { get { return _coResultAddress; } }

		/// <summary>
		/// Gets the unique identifier shown for this AddressChecker session.
		/// </summary>
		public int SessionId { get { return _ciSessionId; } }

		/// <summary>
		/// Gets a value indicating whether in this combination of options and register an interactive dialog should be shown.
		/// </summary>
		public bool ShowDialog { get { return _cbShowDialog; } }

		/// <summary>
		/// Gets resulting status.
		/// </summary>
		public EQACStatus Status { get { return _ceStatus; } }
		#endregion
	}

	#endregion
}
