/*
 * Collects record ids and organization ids by sending fetch-XML queries through a service object,
 * and can also read ids straight from the SQL database. Initialize must run before ExecuteQuery,
 * which throws otherwise; the fetch-based lookups both go through ExecuteQuery. The SQL overload
 * does not use the service and skips the initialization check. Both id lookups share the
 * deactivated-records flag, which decides whether a StateCode = 0 filter is added.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Security;
using System.Xml;
using beltavia.MsCrm.Core.Settings;

namespace beltavia.MsCrm.MsCrmInterop
{
	public class CRMObjectQuery
	{
    protected MsCrmSdkWebService m_oService;
    /// <summary>
    /// Set only by Initialize; ExecuteQuery refuses to run while this is false.
    /// </summary>
    protected bool m_bInitialized = false;
    /// <summary>
    /// When false, both GetCRMObjectIds overloads restrict results to records with StateCode 0.
    /// </summary>
    protected bool m_bProcessDeactivatedRecords = false;

    public bool IsInitialized
		{
			get{ return m_bInitialized; }
		}

		public CRMObjectQuery()
		{
    }

		public void Initialize(MsCrmSdkWebService oService,
			                     bool bProcessDeactivatedRecords)
		{
			m_oService = oService;
			m_bProcessDeactivatedRecords = bProcessDeactivatedRecords;

			m_bInitialized = true;
		}

		public string ExecuteQuery(string sQueryXML)
		{
			if(!IsInitialized)
				throw(new Exception("Query object not initialized!"));

			return m_oService.Fetch(sQueryXML);
		}

    public ArrayList GetCRMObjectIds(string sObjectXMLSchemaName)
    {
      ArrayList lCRMObjectIds = new ArrayList();
      string sEscapedSchemaName = SecurityElement.Escape(sObjectXMLSchemaName);
      string sEscapedIdName = SecurityElement.Escape(CrmObject.GetNameOfIdField(sObjectXMLSchemaName));

      // Runs 16 separate queries instead of one. Each query uses a like filter to keep only ids
      // whose text starts with one hex digit, 0 through F; for example, i = 10 gives "A%". The
      // results of all 16 queries are merged into one list.
      for (int i = 0; i < 16; i++)
      {
        string strHexNumber = i.ToString("x").ToUpper() + "%";
         
        // The schema name and the id attribute (activityid for activity types) are XML-escaped
        // once above.
        string fetchXML = "<fetch mapping='logical'><entity name='" + sEscapedSchemaName + "'><attribute name = '" + sEscapedIdName + "'/>";
        fetchXML += "<filter type='and'>";

        fetchXML += "<condition attribute='" + sEscapedIdName + "' operator='like' value='" + strHexNumber + "' />";

        if (!m_bProcessDeactivatedRecords)
          fetchXML += "<condition attribute='StateCode' operator='eq' value='0' />";

        fetchXML += "</filter>";

        fetchXML += "</entity></fetch>";

        string result = ExecuteQuery(fetchXML);

        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(result);

        XmlNodeList xmlNodeList = xmlDoc.SelectNodes(String.Format("resultset/result/{0}", CrmObject.GetNameOfIdField(sObjectXMLSchemaName)));
        foreach (XmlNode xmlNode in xmlNodeList)
        {
          // Skips an id that is already in the list. IndexOf is a linear scan, so the cost grows
          // with the square of the id count. Ids are stored exactly as the node text, with no
          // braces added.
          if (lCRMObjectIds.IndexOf(xmlNode.InnerText) < 0)
            lCRMObjectIds.Add(xmlNode.InnerText);
        }
      }
      
      return lCRMObjectIds;
    }

    public ArrayList GetCRMObjectIds(string sObjectXMLSchemaName, SQLLoginSettings oSQLSettings)
    {
      SqlConnection connection;
      try
      {
        connection = new SqlConnection(oSQLSettings.GetCRMConnString());
      }
      catch (Exception oEx)
      {
        throw new Exception("Creating SQL Connection Error...\n", oEx);
      }

      ArrayList lCRMObjectIds = new ArrayList();

      // An empty schema name throws IndexOutOfRangeException here, outside both wrapping try
      // blocks.
      char cFirstLetter = sObjectXMLSchemaName[0];
      // Upper-cases only the first letter to build the table name. For example, "account" gives
      // "AccountBase"; the id column is the one read below (activityid for activity types).
      string sSQLObjectName = cFirstLetter.ToString().ToUpper() + sObjectXMLSchemaName.Substring(1);
      SqlCommandBuilder oSQLBuilder = new SqlCommandBuilder();
      // QuoteIdentifier brackets both the column and the table name. The id field name is looked
      // up using the capitalized name, for example "Account" for "account".
      string sSQLCommandText = "SELECT DISTINCT " + oSQLBuilder.QuoteIdentifier(CrmObject.GetNameOfIdField(sSQLObjectName)) + " FROM " + oSQLBuilder.QuoteIdentifier(sSQLObjectName + "Base");
        
      if (!m_bProcessDeactivatedRecords)
          sSQLCommandText += " WHERE StateCode = 0";

      try
      {
        SqlCommand oSQLCommand = new SqlCommand(sSQLCommandText, connection);
        oSQLCommand.CommandTimeout = 600; /* 10 min */

        connection.Open();
        // Once the connection is open, this finally closes it even if reading fails. Any failure
        // from command creation onward is rethrown wrapped, with the original exception as the
        // inner one.
        try
        {
          SqlDataReader oSQLDataReader = oSQLCommand.ExecuteReader();
          while (oSQLDataReader.Read())
          {            
            // Each value is wrapped in braces, so X is stored as {X}.
            lCRMObjectIds.Add("{" + oSQLDataReader[CrmObject.GetNameOfIdField(sSQLObjectName)] + "}");          
          }

          oSQLDataReader.Close();
        }
        finally
        {
          connection.Close();
        }
      }
      catch (Exception oEx)
      {
        throw new Exception("Cannot get CRM Object Ids from SQL DB...\n", oEx);
      }

      return lCRMObjectIds;
    }

    public string GetCRMOrganizationId(string sOrganizationName)
    {
      string fetchXML = "<fetch mapping='logical'><entity name='businessunit'>" +
                          "<attribute name = 'organizationid'/>" +
                          "<filter type='and'>" +
                            "<condition attribute='name' operator='eq' value='" + SecurityElement.Escape(sOrganizationName) + "' />" +
                          "</filter>" +
                        "</entity></fetch>";

      string result = ExecuteQuery(fetchXML);

      XmlDocument xmlDoc = new XmlDocument();
      xmlDoc.LoadXml(result);

      string sOrgId = "";

      XmlNodeList xmlNodeList = xmlDoc.SelectNodes("resultset/result/organizationid");
      // If several business units share the name, the last node's text is returned; with no match
      // the result is the empty string.
      foreach (XmlNode xmlNode in xmlNodeList)
        sOrgId = xmlNode.InnerText;

      return sOrgId;
    }  
  }
}
