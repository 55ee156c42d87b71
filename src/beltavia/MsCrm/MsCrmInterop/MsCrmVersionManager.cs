/*
 * Fetches the CRM server version once through the SDK service and exposes it as a "major.minor"
 * string and as a double. Both properties lock on the service object and cache their result.
 * AsNumber builds on AsString, and ToString and the implicit conversion to double forward to them.
 */
using System;
using System.Globalization;
using beltavia.MsCrm.Core;

namespace beltavia.MsCrm.MsCrmInterop
{
  public class MsCrmVersionManager
  {
    #region Felder

    private readonly MsCrmSdkWebService _oSdkService;
    private double _dCrmVersion;
    private string _sCrmVersion;

    #endregion

    #region Kontruktoren

    public MsCrmVersionManager(MsCrmSdkWebService service)
    {
      if (service == null)
      {
        throw new QCrmArgumentException(QCrmErrorMessages.ArgumentIsNull ,System.Reflection.MethodBase.GetCurrentMethod() ,"service");
      }
      // -1 marks the number as not yet parsed, and a null string marks the version as not yet
      // fetched.
      _dCrmVersion = -1.0;
      _sCrmVersion = null;
      _oSdkService = service;
    }

    #endregion

    #region Funktionen

    private void Retrieve()
    {
      CrmSdkWeb.RetrieveVersionRequest req = new CrmSdkWeb.RetrieveVersionRequest();
      CrmSdkWeb.RetrieveVersionResponse res = (MsCrmInterop.CrmSdkWeb.RetrieveVersionResponse)_oSdkService.Execute(req);
      string sVersions = res.Version;
      // Keeps the text before the second dot, so "12.34.56" gives "12.34". The reply therefore
      // needs at least two dots.
      string sMVer = sVersions.Substring(0 ,sVersions.IndexOf("."));
      string sAfterMajor = sVersions.Substring(sVersions.IndexOf(".") + 1);
      string sMinorVer = sAfterMajor.Substring(0 ,sAfterMajor.IndexOf("."));
      _sCrmVersion = String.Format("{0}.{1}" ,sMVer ,sMinorVer);
    }

    #endregion

    #region Eigenschaften und Indexzugriffe

    public double AsNumber
    {
      get
      {
        // AsString takes the same lock again inside, which Monitor allows on the same thread.
        lock (_oSdkService)
        {

          if (_dCrmVersion == -1)
          {
            NumberFormatInfo fi = new NumberFormatInfo();
            fi.NumberDecimalSeparator = ".";
            // A fixed "." separator keeps parsing independent of the current culture, so "12.34"
            // parses to 12.34.
            _dCrmVersion = Double.Parse(AsString ,NumberStyles.Float ,fi);
          }
          return _dCrmVersion;
        }
      }
    }

    public string AsString
    {
      get
      {
        lock (_oSdkService)
        {
          if (String.IsNullOrEmpty(_sCrmVersion))
            Retrieve();
          return _sCrmVersion;
        }
      }
    }


    #endregion

    #region Überschreibungen

    public override string ToString()
    {
      return AsString;
    }

    #endregion

    #region Operator-Überladungen

    public static implicit operator double(MsCrmVersionManager obj)
    {
      return obj.AsNumber;
    }

    #endregion
  }
}
