/*
 * Keeps only those similar-object records that the user's fetch still returns from CRM, optionally
 * limited to one owner. Records are grouped by address type, and one FetchXML query per type asks
 * the user's SDK service for that group's ids. The returned ids go into a sorted set keyed by id
 * and type. A final pass over the input keeps the matching records in their original order,
 * duplicates included.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using beltavia.MsCrm.MsCrmInterop.CrmSdkWeb;
using beltavia.MsCrm.QLibInterop;
using beltavia.MsCrm.Core;

namespace beltavia.MsCrm.MsCrmInterop
{
  /// <summary>
  /// Class for Filter the data array with CRM
  /// </summary>
  public class MsCrmFiltersByFetch
  {
    /// <summary>
    /// Filter output array witch crm
    /// </summary>
    /// <param name="v_oInputArray"></param>
    /// <param name="orgContext"></param>
    /// <returns></returns>
    public static DcSimilarObject[] Filter(CacheObjectsSetOrganization orgContext ,CacheObjectsSetUser usrContext ,
                                           DcSimilarObject[] v_oInputArray ,Guid v_oOwnerId)
    {
      SortedSet<ClAddressKey> oRecords = new SortedSet<ClAddressKey>();

      if (usrContext == null)
        throw new QCrmArgumentException(System.Reflection.MethodBase.GetCurrentMethod() ,"orgContext");

      if (v_oInputArray == null)
        throw new QCrmArgumentException(System.Reflection.MethodBase.GetCurrentMethod() ,"v_oInputArray");

      // Maps each address type code to the ids seen for it. Records of types 1, 2, 1 give two
      // entries and so two queries.
      Dictionary<int , List<Guid>> types = new Dictionary<int , List<Guid>>();


      foreach (var record in v_oInputArray)
      {
        if (!types.ContainsKey(record.Record.AddressType))
          types[record.Record.AddressType] = new List<Guid>();

        types[record.Record.AddressType].Add(record.Record.AddressID);

      }
      foreach (var typeIds in types)
      {
        // The organization context is used only here, to map a type code to an entity name and its
        // id field.
        string entityName = orgContext.ObjectsNames[typeIds.Key];
        string field = CrmObject.GetNameOfIdField(entityName);

        List<Guid> values = typeIds.Value;

        string cCommand = @"
          <fetch mapping='logical'>
	          <entity name='" + entityName + @"'>
		          <attribute name='" + field + @"'/>
		          <filter type='and'>
			          <condition attribute='" + field + @"' operator='in'>";

        cCommand += "\n";
        // Every id of the group goes into one 'in' condition, so the query grows with the group.
        foreach (Guid value in values)
        {
          string part = "<value>" + value + "</value>\n";
          cCommand += part;
        }

        cCommand += @"
		            </condition>
		          </filter>";

        // Guid.Empty skips the owner filter; otherwise a second and-filter requires ownerid to
        // equal the given id.
        if (v_oOwnerId != Guid.Empty)
        {
          cCommand = cCommand + @"		
              <filter type='and'>
                <condition attribute='ownerid' operator='eq' value='" + v_oOwnerId + @"'/>
		          </filter>";
        }
        cCommand += @"
	          </entity>
          </fetch>";

        {
          string ret = "";
          try
          {
            // Runs in the user's context, so only records that user's fetch returns can survive
            // the filter.
            ret = usrContext.SdkService.Fetch(cCommand);
          }
          catch (QCrmWebServiceException ex)
          {
            //only missing read privileges of the user are ignored here
            //we will do security error in other operation step
            if (ex.Details.IndexOf(" prvRead") == -1)
              throw;
          }
          // When the error details mention prvRead, ret stays empty and every record of this type
          // drops out of the result.
          if (ret != "")
          {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ret);

            // Parses each result's id field as a Guid and pairs it with the current type code.
            XmlNodeList avaliable_records = doc.SelectNodes(String.Format("resultset/result/{0}", field));
            foreach (XmlNode node in avaliable_records)
            {
              ClAddressKey key = new ClAddressKey();
              key.m_iAddressType = typeIds.Key;
              key.m_oAddressId = new Guid(node.InnerText);
              oRecords.Add(key);
            }
          }
        }
      }// foreach

      {
        List<DcSimilarObject> ret = new List<DcSimilarObject>();
        // Empty input runs no queries and returns an empty array.
        foreach (var record in v_oInputArray)
        {
          ClAddressKey model = new ClAddressKey();
          model.m_oAddressId = record.Record.AddressID;
          model.m_iAddressType = record.Record.AddressType;
          if (oRecords.Contains(model))
            ret.Add(record);
        }
        return ret.ToArray();
      }
    }//end members

    /// <summary>
    /// SortedSet orders keys through this CompareTo, by id first and then by type, so equal id and
    /// type count as one key.
    /// </summary>
    protected class ClAddressKey : IComparable
    {
      public Guid m_oAddressId;
      public int m_iAddressType;

      #region IComparable Members

      public int CompareTo(Object obj)
      {
        ClAddressKey oTmp;

        oTmp = obj as ClAddressKey;

        if (oTmp == null)
        {
          return 0;
        }

        int iRes = m_oAddressId.CompareTo(oTmp.m_oAddressId);

        if (iRes != 0)
          return iRes;

        iRes = m_iAddressType.CompareTo(oTmp.m_iAddressType);

        return iRes;
      }

      #endregion
    }
  }
}
