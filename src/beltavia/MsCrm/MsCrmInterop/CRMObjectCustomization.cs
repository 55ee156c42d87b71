/*
 * Reads the options of a picklist attribute through the metadata web service and returns them as
 * value/label pairs, picking each label by language. Initialize must be called first to supply the
 * service and language code, or RetrievePicklist throws.
 */
using System;
using beltavia.MsCrm.MsCrmInterop.CrmMetadataWeb;
using beltavia.MsCrm.Core;

namespace beltavia.MsCrm.MsCrmInterop
{
  public class CRMObjectCustomization
  {
    protected MsCrmMetadataWebService m_oMDService = null;
    protected string m_sLanguage = null;
    protected bool m_bInitialized = false;

    public bool IsInitialized
    {
      get { return m_bInitialized; }
    }

    /// <summary>
    /// Can be called again to switch service or language, and the flag stays set.
    /// </summary>
    public void Initialize(MsCrmMetadataWebService oMDService, string sLanguage)
    {
      m_oMDService = oMDService;
      m_sLanguage = sLanguage;
      m_bInitialized = true;
    }

    public NamedArray RetrievePicklist(string sEntityName, string sFieldName)
    {
      if (!IsInitialized) { throw new Exception("Customization object not initialized!"); }

      NamedArray oRes = new NamedArray();

      RetrieveAttributeRequest oReqAttr = new RetrieveAttributeRequest();
      oReqAttr.EntityLogicalName = sEntityName;
      oReqAttr.LogicalName = sFieldName;
      oReqAttr.RetrieveAsIfPublished = false;
      RetrieveAttributeResponse oResAttr = (RetrieveAttributeResponse)m_oMDService.Execute(oReqAttr);
      // The cast throws InvalidCastException when the field is not a picklist attribute.
      PicklistAttributeMetadata oAttr = (PicklistAttributeMetadata)oResAttr.AttributeMetadata;
      foreach (Option o in oAttr.Options)
      {
        string sDispName = "";
        // A label with code 1031 is used, and ends the loop, only when the language is "deu".
        // Otherwise the first label with code 1033 is kept, and the name stays empty if neither
        // code occurs.
        foreach (LocLabel l in o.Label.LocLabels)
        {
          if (l.LanguageCode.Value == 1031 && m_sLanguage == "deu")
          { sDispName = l.Label; break; }
          else if (l.LanguageCode.Value == 1033 && sDispName == "")
          { sDispName = l.Label; }
        }
        // The key is the option's integer value as text, so value 3 gives key "3".
        oRes.Add(o.Value.Value.ToString(), sDispName);
      }

      return oRes;
    }
  }
}
