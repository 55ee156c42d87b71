/*
 * Holds one fixed XML document that maps generic field names to entity attribute names for seven
 * entity types: account, contact, lead, invoice, quote, salesorder and customeraddress. The
 * document is exposed only through the static Defaults property. Inside each entity's Fields
 * element, the element name is the generic key and SchemaName gives the attribute. Type marks
 * entries as 'reference' or 'composite', and composite entries carry an empty SchemaName or none
 * at all.
 */
using System;

namespace beltavia.MsCrm.MsCrmInterop
{
  /// <summary>
  /// All data is static; creating an instance adds nothing, since the constructor is empty and the
  /// only accessor is static.
  /// </summary>
  public class CRMObjectsDefaults
  {
    /// <summary>
    /// Built by concatenation, with \r\n and leading spaces giving indentation. Account, contact
    /// and lead use address1_/address2_ attributes; invoice, quote and salesorder use
    /// billto_/shipto_ and add WillCall. Customeraddress uses unprefixed names such as line1 and
    /// has only an Addr1 block. Except for customeraddress, every entity lists Addr3 fields as
    /// composite with no SchemaName and maps StateCode to statecode. Phone mappings vary: account
    /// and contact map Addr1Telephone2 to address1_telephone1, while lead uses telephone1 to
    /// telephone3.
    /// </summary>
    private static string m_sDefaults = "<Customization><account><Fields>\r\n" +
                                        "          <Number SchemaName='accountnumber'/>\r\n" +
                                        "          <CompanyName SchemaName='name'/>\r\n" +
                                        "          <PersonName SchemaName='primarycontactid' Type='reference'/>\r\n" +
                                        "          <FirstName SchemaName='' Type='composite'/>\r\n" +
                                        "          <LastName SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr1Country SchemaName='address1_country'/>\r\n" +
                                        "          <Addr1State SchemaName='address1_stateorprovince'/>\r\n" +
                                        "          <Addr1ZIP SchemaName='address1_postalcode'/>\r\n" +
                                        "          <Addr1City SchemaName='address1_city'/>\r\n" +
                                        "          <Addr1Street SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr1Street1 SchemaName='address1_line1'/>\r\n" +
                                        "          <Addr1Street2 SchemaName='address1_line2'/>\r\n" +
                                        "          <Addr1Street3 SchemaName='address1_line3'/>\r\n" +
                                        "          <Addr1Telephone1 SchemaName='telephone1' />\r\n" +
                                        "          <Addr1Telephone2 SchemaName='address1_telephone1'/>\r\n" +
                                        "          <Addr1Telephone3 SchemaName='telephone2'/>\r\n" +
                                        "          <Addr1Fax SchemaName='fax'/>\r\n" +
                                        "          <Addr1Mobile SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Country SchemaName='address2_country'/>\r\n" +
                                        "          <Addr2State SchemaName='address2_stateorprovince'/>\r\n" +
                                        "          <Addr2ZIP SchemaName='address2_postalcode'/>\r\n" +
                                        "          <Addr2City SchemaName='address2_city'/>\r\n" +
                                        "          <Addr2Street SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Street1 SchemaName='address2_line1'/>\r\n" +
                                        "          <Addr2Street2 SchemaName='address2_line2'/>\r\n" +
                                        "          <Addr2Street3 SchemaName='address2_line3'/>\r\n" +
                                        "          <Addr2Telephone1 SchemaName='address2_telephone1'/>\r\n" +
                                        "          <Addr2Telephone2 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Telephone3 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Fax SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Mobile SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr3Country Type='composite'/>\r\n" +
                                        "          <Addr3State Type='composite'/>\r\n" +
                                        "          <Addr3ZIP Type='composite'/>\r\n" +
                                        "          <Addr3City Type='composite'/>\r\n" +
                                        "          <Addr3Street Type='composite'/>\r\n" +
                                        "          <Addr3Street1 Type='composite'/>\r\n" +
                                        "          <Addr3Street2 Type='composite'/>\r\n" +
                                        "          <Addr3Street3 Type='composite'/>\r\n" +
                                        "          <Addr3Telephone1 Type='composite'/>\r\n" +
                                        "          <Addr3Telephone2 Type='composite'/>\r\n" +
                                        "          <Addr3Telephone3 Type='composite'/>\r\n" +
                                        "          <Addr3Fax Type='composite'/>\r\n" +
                                        "          <Addr3Mobile Type='composite'/>\r\n" +
                                        "          <StateCode SchemaName='statecode'/>\r\n" +
                                        "        </Fields></account>\r\n" +
                                        "        <contact><Fields>\r\n" +
                                        "          <CompanyName SchemaName='parentcustomerid' Type='reference'/>\r\n" +
                                        "          <PersonName SchemaName='' Type='composite'/>\r\n" +
                                        "          <FirstName SchemaName='firstname'/>\r\n" +
                                        "          <LastName SchemaName='lastname'/>\r\n" +
                                        "          <Addr1Country SchemaName='address1_country'/>\r\n" +
                                        "          <Addr1State SchemaName='address1_stateorprovince'/>\r\n" +
                                        "          <Addr1ZIP SchemaName='address1_postalcode'/>\r\n" +
                                        "          <Addr1City SchemaName='address1_city'/>\r\n" +
                                        "          <Addr1Street SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr1Street1 SchemaName='address1_line1'/>\r\n" +
                                        "          <Addr1Street2 SchemaName='address1_line2'/>\r\n" +
                                        "          <Addr1Street3 SchemaName='address1_line3'/>\r\n" +
                                        "          <Addr1Telephone1 SchemaName='telephone1' />\r\n" +
                                        "          <Addr1Telephone2 SchemaName='address1_telephone1'/>\r\n" +
                                        "          <Addr1Telephone3 SchemaName='telephone2'/>\r\n" +
                                        "          <Addr1Fax SchemaName='fax'/>\r\n" +
                                        "          <Addr1Mobile SchemaName='mobilephone'/>\r\n" +
                                        "          <Addr2Country SchemaName='address2_country'/>\r\n" +
                                        "          <Addr2State SchemaName='address2_stateorprovince'/>\r\n" +
                                        "          <Addr2ZIP SchemaName='address2_postalcode'/>\r\n" +
                                        "          <Addr2City SchemaName='address2_city'/>\r\n" +
                                        "          <Addr2Street SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Street1 SchemaName='address2_line1'/>\r\n" +
                                        "          <Addr2Street2 SchemaName='address2_line2'/>\r\n" +
                                        "          <Addr2Street3 SchemaName='address2_line3'/>\r\n" +
                                        "          <Addr2Telephone1 SchemaName='address2_telephone1'/>\r\n" +
                                        "          <Addr2Telephone2 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Telephone3 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Fax SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Mobile SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr3Country Type='composite'/>\r\n" +
                                        "          <Addr3State Type='composite'/>\r\n" +
                                        "          <Addr3ZIP Type='composite'/>\r\n" +
                                        "          <Addr3City Type='composite'/>\r\n" +
                                        "          <Addr3Street Type='composite'/>\r\n" +
                                        "          <Addr3Street1 Type='composite'/>\r\n" +
                                        "          <Addr3Street2 Type='composite'/>\r\n" +
                                        "          <Addr3Street3 Type='composite'/>\r\n" +
                                        "          <Addr3Telephone1 Type='composite'/>\r\n" +
                                        "          <Addr3Telephone2 Type='composite'/>\r\n" +
                                        "          <Addr3Telephone3 Type='composite'/>\r\n" +
                                        "          <Addr3Fax Type='composite'/>\r\n" +
                                        "          <Addr3Mobile Type='composite'/>\r\n" +
                                        "          <StateCode SchemaName='statecode'/>\r\n" +
                                        "        </Fields></contact>\r\n" +
                                        "        <lead><Fields>\r\n" +
                                        "          <CompanyName SchemaName='companyname'/>\r\n" +
                                        "          <PersonName SchemaName='' Type='composite'/>\r\n" +
                                        "          <FirstName SchemaName='firstname'/>\r\n" +
                                        "          <LastName SchemaName='lastname'/>\r\n" +
                                        "          <Addr1Country SchemaName='address1_country'/>\r\n" +
                                        "          <Addr1State SchemaName='address1_stateorprovince'/>\r\n" +
                                        "          <Addr1ZIP SchemaName='address1_postalcode'/>\r\n" +
                                        "          <Addr1City SchemaName='address1_city'/>\r\n" +
                                        "          <Addr1Street SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr1Street1 SchemaName='address1_line1'/>\r\n" +
                                        "          <Addr1Street2 SchemaName='address1_line2'/>\r\n" +
                                        "          <Addr1Street3 SchemaName='address1_line3'/>\r\n" +
                                        "          <Addr1Telephone1 SchemaName='telephone1'/>\r\n" +
                                        "          <Addr1Telephone2 SchemaName='telephone2'/>\r\n" +
                                        "          <Addr1Telephone3 SchemaName='telephone3'/>\r\n" +
                                        "          <Addr1Fax SchemaName='fax'/>\r\n" +
                                        "          <Addr1Mobile SchemaName='mobilephone'/>\r\n" +
                                        "          <Addr2Country SchemaName='address2_country'/>\r\n" +
                                        "          <Addr2State SchemaName='address2_stateorprovince'/>\r\n" +
                                        "          <Addr2ZIP SchemaName='address2_postalcode'/>\r\n" +
                                        "          <Addr2City SchemaName='address2_city'/>\r\n" +
                                        "          <Addr2Street SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Street1 SchemaName='address2_line1'/>\r\n" +
                                        "          <Addr2Street2 SchemaName='address2_line2'/>\r\n" +
                                        "          <Addr2Street3 SchemaName='address2_line3'/>\r\n" +
                                        "          <Addr2Telephone1 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Telephone2 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Telephone3 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Fax SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Mobile SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr3Country Type='composite'/>\r\n" +
                                        "          <Addr3State Type='composite'/>\r\n" +
                                        "          <Addr3ZIP Type='composite'/>\r\n" +
                                        "          <Addr3City Type='composite'/>\r\n" +
                                        "          <Addr3Street Type='composite'/>\r\n" +
                                        "          <Addr3Street1 Type='composite'/>\r\n" +
                                        "          <Addr3Street2 Type='composite'/>\r\n" +
                                        "          <Addr3Street3 Type='composite'/>\r\n" +
                                        "          <Addr3Telephone1 Type='composite'/>\r\n" +
                                        "          <Addr3Telephone2 Type='composite'/>\r\n" +
                                        "          <Addr3Telephone3 Type='composite'/>\r\n" +
                                        "          <Addr3Fax Type='composite'/>\r\n" +
                                        "          <Addr3Mobile Type='composite'/>\r\n" +
                                        "          <StateCode SchemaName='statecode'/>\r\n" +
                                        "        </Fields></lead>\r\n" +
                                        "        <invoice><Fields>\r\n" +
                                        "          <Number SchemaName='invoicenumber'/>\r\n" +
                                        "          <Addr1Country SchemaName='billto_country'/>\r\n" +
                                        "          <Addr1State SchemaName='billto_stateorprovince'/>\r\n" +
                                        "          <Addr1ZIP SchemaName='billto_postalcode'/>\r\n" +
                                        "          <Addr1City SchemaName='billto_city'/>\r\n" +
                                        "          <Addr1Street SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr1Street1 SchemaName='billto_line1'/>\r\n" +
                                        "          <Addr1Street2 SchemaName='billto_line2'/>\r\n" +
                                        "          <Addr1Street3 SchemaName='billto_line3'/>\r\n" +
                                        "          <Addr1Telephone1 SchemaName='billto_telephone'/>\r\n" +
                                        "          <Addr1Telephone2 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr1Telephone3 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr1Fax SchemaName='billto_fax'/>\r\n" +
                                        "          <Addr1Mobile SchemaName='' Type='composite'/>\r\n" +
                                        "          <WillCall SchemaName='willcall'/>\r\n" +
                                        "          <Addr2Country SchemaName='shipto_country'/>\r\n" +
                                        "          <Addr2State SchemaName='shipto_stateorprovince'/>\r\n" +
                                        "          <Addr2ZIP SchemaName='shipto_postalcode'/>\r\n" +
                                        "          <Addr2City SchemaName='shipto_city'/>\r\n" +
                                        "          <Addr2Street SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Street1 SchemaName='shipto_line1'/>\r\n" +
                                        "          <Addr2Street2 SchemaName='shipto_line2'/>\r\n" +
                                        "          <Addr2Street3 SchemaName='shipto_line3'/>\r\n" +
                                        "          <Addr2Telephone1 SchemaName='shipto_telephone'/>\r\n" +
                                        "          <Addr2Telephone2 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Telephone3 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Fax SchemaName='shipto_fax'/>\r\n" +
                                        "          <Addr2Mobile SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr3Country Type='composite'/>\r\n" +
                                        "          <Addr3State Type='composite'/>\r\n" +
                                        "          <Addr3ZIP Type='composite'/>\r\n" +
                                        "          <Addr3City Type='composite'/>\r\n" +
                                        "          <Addr3Street Type='composite'/>\r\n" +
                                        "          <Addr3Street1 Type='composite'/>\r\n" +
                                        "          <Addr3Street2 Type='composite'/>\r\n" +
                                        "          <Addr3Street3 Type='composite'/>\r\n" +
                                        "          <Addr3Telephone1 Type='composite'/>\r\n" +
                                        "          <Addr3Telephone2 Type='composite'/>\r\n" +
                                        "          <Addr3Telephone3 Type='composite'/>\r\n" +
                                        "          <Addr3Fax Type='composite'/>\r\n" +
                                        "          <Addr3Mobile Type='composite'/>\r\n" +
                                        "          <StateCode SchemaName='statecode'/>\r\n" +
                                        "        </Fields></invoice>\r\n" +
                                        "        <quote><Fields>\r\n" +
                                        "          <Number SchemaName='quotenumber'/>\r\n" +
                                        "          <Addr1Country SchemaName='billto_country'/>\r\n" +
                                        "          <Addr1State SchemaName='billto_stateorprovince'/>\r\n" +
                                        "          <Addr1ZIP SchemaName='billto_postalcode'/>\r\n" +
                                        "          <Addr1City SchemaName='billto_city'/>\r\n" +
                                        "          <Addr1Street SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr1Street1 SchemaName='billto_line1'/>\r\n" +
                                        "          <Addr1Street2 SchemaName='billto_line2'/>\r\n" +
                                        "          <Addr1Street3 SchemaName='billto_line3'/>\r\n" +
                                        "          <Addr1Telephone1 SchemaName='billto_telephone'/>\r\n" +
                                        "          <Addr1Telephone2 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr1Telephone3 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr1Fax SchemaName='billto_fax'/>\r\n" +
                                        "          <Addr1Mobile SchemaName='' Type='composite'/>\r\n" +
                                        "          <WillCall SchemaName='willcall'/>\r\n" +
                                        "          <Addr2Country SchemaName='shipto_country'/>\r\n" +
                                        "          <Addr2State SchemaName='shipto_stateorprovince'/>\r\n" +
                                        "          <Addr2ZIP SchemaName='shipto_postalcode'/>\r\n" +
                                        "          <Addr2City SchemaName='shipto_city'/>\r\n" +
                                        "          <Addr2Street SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Street1 SchemaName='shipto_line1'/>\r\n" +
                                        "          <Addr2Street2 SchemaName='shipto_line2'/>\r\n" +
                                        "          <Addr2Street3 SchemaName='shipto_line3'/>\r\n" +
                                        "          <Addr2Telephone1 SchemaName='shipto_telephone'/>\r\n" +
                                        "          <Addr2Telephone2 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Telephone3 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Fax SchemaName='shipto_fax'/>\r\n" +
                                        "          <Addr2Mobile SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr3Country Type='composite'/>\r\n" +
                                        "          <Addr3State Type='composite'/>\r\n" +
                                        "          <Addr3ZIP Type='composite'/>\r\n" +
                                        "          <Addr3City Type='composite'/>\r\n" +
                                        "          <Addr3Street Type='composite'/>\r\n" +
                                        "          <Addr3Street1 Type='composite'/>\r\n" +
                                        "          <Addr3Street2 Type='composite'/>\r\n" +
                                        "          <Addr3Street3 Type='composite'/>\r\n" +
                                        "          <Addr3Telephone1 Type='composite'/>\r\n" +
                                        "          <Addr3Telephone2 Type='composite'/>\r\n" +
                                        "          <Addr3Telephone3 Type='composite'/>\r\n" +
                                        "          <Addr3Fax Type='composite'/>\r\n" +
                                        "          <Addr3Mobile Type='composite'/>\r\n" +
                                        "          <StateCode SchemaName='statecode'/>\r\n" +
                                        "        </Fields></quote>\r\n" +
                                        "        <salesorder><Fields>\r\n" +
                                        "          <Number SchemaName='ordernumber'/>\r\n" +
                                        "          <Addr1Country SchemaName='billto_country'/>\r\n" +
                                        "          <Addr1State SchemaName='billto_stateorprovince'/>\r\n" +
                                        "          <Addr1ZIP SchemaName='billto_postalcode'/>\r\n" +
                                        "          <Addr1City SchemaName='billto_city'/>\r\n" +
                                        "          <Addr1Street SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr1Street1 SchemaName='billto_line1'/>\r\n" +
                                        "          <Addr1Street2 SchemaName='billto_line2'/>\r\n" +
                                        "          <Addr1Street3 SchemaName='billto_line3'/>\r\n" +
                                        "          <Addr1Telephone1 SchemaName='billto_telephone'/>\r\n" +
                                        "          <Addr1Telephone2 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr1Telephone3 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr1Fax SchemaName='billto_fax'/>\r\n" +
                                        "          <Addr1Mobile SchemaName='' Type='composite'/>\r\n" +
                                        "          <WillCall SchemaName='willcall'/>\r\n" +
                                        "          <Addr2Country SchemaName='shipto_country'/>\r\n" +
                                        "          <Addr2State SchemaName='shipto_stateorprovince'/>\r\n" +
                                        "          <Addr2ZIP SchemaName='shipto_postalcode'/>\r\n" +
                                        "          <Addr2City SchemaName='shipto_city'/>\r\n" +
                                        "          <Addr2Street SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Street1 SchemaName='shipto_line1'/>\r\n" +
                                        "          <Addr2Street2 SchemaName='shipto_line2'/>\r\n" +
                                        "          <Addr2Street3 SchemaName='shipto_line3'/>\r\n" +
                                        "          <Addr2Telephone1 SchemaName='shipto_telephone'/>\r\n" +
                                        "          <Addr2Telephone2 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Telephone3 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr2Fax SchemaName='shipto_fax'/>\r\n" +
                                        "          <Addr2Mobile SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr3Country Type='composite'/>\r\n" +
                                        "          <Addr3State Type='composite'/>\r\n" +
                                        "          <Addr3ZIP Type='composite'/>\r\n" +
                                        "          <Addr3City Type='composite'/>\r\n" +
                                        "          <Addr3Street Type='composite'/>\r\n" +
                                        "          <Addr3Street1 Type='composite'/>\r\n" +
                                        "          <Addr3Street2 Type='composite'/>\r\n" +
                                        "          <Addr3Street3 Type='composite'/>\r\n" +
                                        "          <Addr3Telephone1 Type='composite'/>\r\n" +
                                        "          <Addr3Telephone2 Type='composite'/>\r\n" +
                                        "          <Addr3Telephone3 Type='composite'/>\r\n" +
                                        "          <Addr3Fax Type='composite'/>\r\n" +
                                        "          <Addr3Mobile Type='composite'/>\r\n" +
                                        "          <StateCode SchemaName='statecode'/>\r\n" +
                                        "        </Fields></salesorder>\r\n" +
                                        "        <customeraddress><Fields>\r\n" +
                                        "          <CompanyName SchemaName='' Type='composite' />\r\n" +
                                        "          <PersonName SchemaName='' Type='composite' />\r\n" +
                                        "          <FirstName SchemaName='' Type='composite' />\r\n" +
                                        "          <LastName SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr1Country SchemaName='country'/>\r\n" +
                                        "          <Addr1State SchemaName='stateorprovince'/>\r\n" +
                                        "          <Addr1ZIP SchemaName='postalcode'/>\r\n" +
                                        "          <Addr1City SchemaName='city'/>\r\n" +
                                        "          <Addr1Street SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr1Street1 SchemaName='line1'/>\r\n" +
                                        "          <Addr1Street2 SchemaName='line2'/>\r\n" +
                                        "          <Addr1Street3 SchemaName='line3'/>\r\n" +
                                        "          <Addr1Telephone1 SchemaName='telephone1'/>\r\n" +
                                        "          <Addr1Telephone2 SchemaName='telephone2'/>\r\n" +
                                        "          <Addr1Telephone3 SchemaName='' Type='composite'/>\r\n" +
                                        "          <Addr1Fax SchemaName='fax'/>\r\n" +
                                        "          <Addr1Mobile SchemaName='' Type='composite'/>\r\n" +
                                        "          <StateCode SchemaName='' Type='composite'/>\r\n" +
                                        "        </Fields></customeraddress></Customization>";

    /// <summary>
    /// Empty constructor; constructing the class has no effect on the shared defaults.
    /// </summary>
    public CRMObjectsDefaults()
    {
    }

    /// <summary>
    /// Read-only access to the defaults document. Callers get the same string on every call and
    /// cannot replace it, because the field has no setter.
    /// </summary>
    public static string Defaults
    {
      // Returns the stored string itself; strings are immutable, so callers cannot change the
      // shared value through this reference.
      get { return m_sDefaults; }
    }
  }
}
