/*
 * Loads a UTF-8 XML localization file whose root element is <localization> and serves translated
 * strings from it by XPath, either one at a time through GetValue or in bulk by writing them into
 * ASP.NET controls whose IDs name the XML elements. LoadLanguageFile parses and checks the file,
 * then swaps in the document and its LocalizationInfo, and ChangeLanguage marks the instance
 * initialized only once that load returns. Lookup paths are built from the fixed root, an optional
 * base node and the element name. A GetValue that finds nothing, or runs before any load, returns
 * the "<Undefined>" sentinel instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Web.UI;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using beltavia.Common;

namespace beltavia.MsCrm.Core
{
    public class CRMMultiLanguage
    {
        /// <summary>
        /// Header data copied from the file's /localization/LocalizationInfo element; sLanguage is
        /// required there, while sDescription stays null when the file has no Description element.
        /// </summary>
        public struct stLocalizationInfo
        {
            public string sLanguage;
            public string sDescription;
        }

        /// <summary>
        /// Set only after LoadLanguageFile returns without throwing. While it is false, GetValue
        /// returns the sentinel and SetListItemCollection fills lists with it, so the empty
        /// starting document is never queried.
        /// </summary>
        private bool m_bInitialized = false;
        private string m_sFileName;
        private string m_sLanguageCode;
        public stLocalizationInfo m_oLocalizationInfo;

        public string LanguageCode
        {
            get { return this.m_sLanguageCode; }
        }

        /// <summary>
        /// Stores the code as given and loads the file at once. An empty file name skips loading
        /// and leaves the instance uninitialized, and a load failure propagates out of the
        /// constructor. The code is not compared with the file's Language element.
        /// </summary>
        public CRMMultiLanguage(string sLanguageCode, string sFileName)
        {
            this.m_sLanguageCode = sLanguageCode;
            this.ChangeLanguage(sFileName);
        }

        /// <summary>
        /// Chains to the two-argument constructor, so the file is loaded first and the base node is
        /// stored afterwards; a failed load throws before SetBaseNode runs.
        /// </summary>
        public CRMMultiLanguage(string sLanguageCode, string sFileName, string sBaseNode)
            : this(sLanguageCode, sFileName)
        {
            this.SetBaseNode(sBaseNode);
        }

        public string MissedValue
        {
            get { return m_sMissedValue; }
        }

        public bool IsInitialized()
        {
            return this.m_bInitialized;
        }

        /// <summary>
        /// Only the empty string skips the load. The flag is set after LoadLanguageFile returns, so
        /// an exception from parsing or validation leaves both the flag and the previous document
        /// as they were.
        /// </summary>
        public void ChangeLanguage(string sFileName)
        {
            if (sFileName != "")
            {
                this.LoadLanguageFile(sFileName);
                this.m_bInitialized = true;
            }
        }

        /// <summary>
        /// Maps a Windows locale identifier to the three-letter code used elsewhere. The listed
        /// English variants give "eng", the listed German variants give "deu", and every other
        /// number falls through to "eng", so 3079 yields "deu" and 1036 yields "eng".
        /// </summary>
        public static string GetInternalLanguageCode(int v_iLanguageCode)
        {
            switch (v_iLanguageCode)
            {
                case 1033:  // English (United States)
                case 2057:  // English (United Kingdom)
                case 3081:  // English (Australia)
                case 4105:  // English (Canada)
                case 5129:  // English (New Zealand)
                case 6153:  // English (Ireland)
                case 7177:  // English (South Africa)
                case 8201:  // English (Jamaica)
                case 9225:  // English (Caribbean)
                case 10249: // English (Belize)
                case 11273: // English (Trinidad and Tobago)
                case 12297: // English (Zimbabwe)
                case 13321: return "eng"; // English (Philippines)

                case 1031: // German (Germany)
                case 2055: // German (Switzerland)
                case 3079: // German (Austria)
                case 4103: // German (Luxembourg)
                case 5127: return "deu"; // German (Liechtenstein)
            }
            return  "eng";
        }

        // Base node do the automatical concatenation in certain methods (i.e. GetValue)
        // by inserting it between prefix string ("/root") and suffix string
        // (usually is a node name inside the specified node, see GetValue impl.)
        // Normally base node should NOT be a tag name, it could be empty or contains a complex node path (i.e. "LeadConvert/MappingResult")
        private string m_sBaseNode = "/" + CRMMultiLanguage.m_sRoot;

        // inserts or replaces the current base node
        public string SetBaseNode(string sBaseNode)
        {
            // The returned value is the stored absolute path, not the argument given earlier:
            // after SetBaseNode("LeadConvert/MappingResult"), the next call returns
            // "/localization/LeadConvert/MappingResult".
            string sPreviousBaseNode = this.m_sBaseNode;
            // Stores the base as an absolute XPath by running it through ConcatNode with no node
            // name; an empty argument resets it to "/localization", the same value the field
            // starts with.
            this.m_sBaseNode = this.ConcatNode(sBaseNode, "");
            return sPreviousBaseNode;
        }

        // Wraps a node name with base node string and root string
        // constructing an absolute path into resulting string. If any of the parameters
        // are empty, it is skipped from the final string.
        // Thus, if all of the parameters are empty the output of this function will be an absolute
        // path to the root node in XML file
        // This method operates with XPath queries
        protected string ConcatNode(string sBaseNode, string sNode)
        {
            // For example, ("LeadConvert", "Title") gives "/localization/LeadConvert/Title", ("",
            // "Title") gives "/localization/Title", and ("", "") gives "/localization". Arguments
            // are inserted unescaped, so slashes inside them add path steps.
            string sConcatString = "/" + CRMMultiLanguage.m_sRoot;
            if (sBaseNode != "")
            {
                sConcatString = sConcatString + "/" + sBaseNode;
            }
            if (sNode != "")
            {
                sConcatString = sConcatString + "/" + sNode;
            }
            return sConcatString;
        }

        private static string m_sMissedValue = "<Undefined>";
        private static string m_sRoot = "localization";

        /// <summary>
        /// Starts as an empty document with no root element; LoadLanguageFile replaces it with a
        /// newly parsed document instead of reloading this one.
        /// </summary>
        private XmlDocument m_oLanguageDocument = new XmlDocument();

        /// <summary>
        /// Looks the node up under the base path stored by SetBaseNode or the constructor and
        /// returns the element's InnerText, which includes the text of all descendant elements. A
        /// match that is not an element, or no match at all, gives the sentinel.
        /// </summary>
        public string GetValue(string sNode)
        {
            if (this.m_bInitialized)
            {
                XmlElement objRoot = this.m_oLanguageDocument.DocumentElement;
                // With the default base, GetValue("Title") queries "/localization/Title"; the
                // leading slash makes the XPath absolute, so evaluating it from the root element
                // still starts at the document.
                XmlElement objElement = objRoot.SelectSingleNode(this.m_sBaseNode + "/" + sNode) as XmlElement;
                if (objElement != null)
                {
                    return objElement.InnerText;
                }
            }
            return m_sMissedValue;
        }

        /// <summary>
        /// Ignores the stored base node and builds the path from the arguments alone through
        /// ConcatNode, so GetValue("", "Title") reads "/localization/Title" even when a different
        /// base is set.
        /// </summary>
        public string GetValue(string sBaseNode, string sNode)
        {
            if (this.m_bInitialized)
            {
                XmlElement objRoot = this.m_oLanguageDocument.DocumentElement;
                string sQuery = this.ConcatNode(sBaseNode, sNode);

                XmlElement objElement = objRoot.SelectSingleNode(sQuery) as XmlElement;
                if (objElement != null)
                {
                    return objElement.InnerText;
                }
            }
            return CRMMultiLanguage.m_sMissedValue;
        }

        /// <summary>
        /// Finds the page's immediate child control whose ID equals sBaseNode and fills each of its
        /// direct children that has an ID from the element of the same name under that base node.
        /// Deeper nested controls are not visited, and a control whose lookup returns the sentinel
        /// keeps its current text.
        /// </summary>
        public void SetValues(Page oPage, string sBaseNode)
        {
            for (int pagectrl = 0; pagectrl < oPage.Controls.Count; pagectrl++)
            {
                Control oMainDiv = oPage.Controls[pagectrl];
                if (oMainDiv.ID == sBaseNode)
                {
                    for (int ctrl = 0; ctrl < oMainDiv.Controls.Count; ctrl++)
                    {
                        Control oCurrentControl = oMainDiv.Controls[ctrl];

                        if (oCurrentControl.ID != null)
                        {
                            string sValue = GetValue(sBaseNode, oCurrentControl.ID);
                            if (sValue != CRMMultiLanguage.m_sMissedValue)
                            {
                                // Control does not override ToString, so this is the runtime
                                // type's full name. The match is exact, so a subclass of any type
                                // listed below hits the default case and is left unchanged.
                                string sCurrentControl = oCurrentControl.ToString();
                                switch (sCurrentControl)
                                {
                                    case "System.Web.UI.HtmlControls.HtmlGenericControl":
                                        {
                                            HtmlGenericControl objControl = (HtmlGenericControl)oCurrentControl;
                                            objControl.InnerText = sValue;
                                        }
                                        break;
                                    case "System.Web.UI.HtmlControls.HtmlTableCell":
                                        {
                                            HtmlTableCell objControl = (HtmlTableCell)oCurrentControl;
                                            objControl.InnerText = sValue;
                                        }
                                        break;
                                    case "System.Web.UI.HtmlControls.HtmlInputButton":
                                        {
                                            HtmlInputButton objControl = (HtmlInputButton)oCurrentControl;
                                            objControl.Value = sValue;
                                        }
                                        break;
                                    case "System.Web.UI.HtmlControls.HtmlButton":
                                        {
                                            HtmlButton objControl = (HtmlButton)oCurrentControl;
                                            objControl.InnerText = sValue;
                                        }
                                        break;
                                    case "System.Web.UI.WebControls.Button":
                                        {
                                            Button objControl = (Button)oCurrentControl;
                                            objControl.Text = sValue;
                                        }
                                        break;
                                    case "System.Web.UI.WebControls.CheckBox":
                                        {
                                            CheckBox objControl = (CheckBox)oCurrentControl;
                                            objControl.Text = sValue;
                                        }
                                        break;
                                    case "System.Web.UI.WebControls.HyperLink":
                                        {
                                            HyperLink objControl = (HyperLink)oCurrentControl;
                                            objControl.Text = sValue;
                                        }
                                        break;
                                    case "System.Web.UI.WebControls.Label":
                                        {
                                            Label objControl = (Label)oCurrentControl;
                                            objControl.Text = sValue;
                                        }
                                        break;
                                    case "System.Web.UI.WebControls.LinkButton":
                                        {
                                            LinkButton objControl = (LinkButton)oCurrentControl;
                                            objControl.Text = sValue;
                                        }
                                        break;
                                    case "System.Web.UI.WebControls.TextBox":
                                        {
                                            TextBox objControl = (TextBox)oCurrentControl;
                                            // A TextBox is filled only when it is empty, so text
                                            // it already holds, for example text restored on a
                                            // postback, is kept.
                                            if (objControl.Text == "")
                                            {
                                                objControl.Text = sValue;
                                            }
                                        }
                                        break;
                                    case "System.Web.UI.WebControls.DropDownList":
                                        {
                                            DropDownList objControl = (DropDownList)oCurrentControl;
                                            // For list controls sValue only confirms that the
                                            // element exists; the items themselves are filled one
                                            // by one from its child nodes.
                                            this.SetListItemCollection(sBaseNode, oCurrentControl.ID, objControl.Items);
                                        }
                                        break;
                                    case "System.Web.UI.WebControls.ListBox":
                                        {
                                            ListBox objControl = (ListBox)oCurrentControl;
                                            this.SetListItemCollection(sBaseNode, oCurrentControl.ID, objControl.Items);
                                        }
                                        break;
                                    case "System.Web.UI.WebControls.CheckBoxList":
                                        {
                                            CheckBoxList objControl = (CheckBoxList)oCurrentControl;
                                            this.SetListItemCollection(sBaseNode, oCurrentControl.ID, objControl.Items);
                                        }
                                        break;
                                    case "System.Web.UI.WebControls.RadioButtonList":
                                        {
                                            RadioButtonList objControl = (RadioButtonList)oCurrentControl;
                                            this.SetListItemCollection(sBaseNode, oCurrentControl.ID, objControl.Items);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                    // Stops after the first container with a matching ID; later top-level controls
                    // with the same ID are not processed.
                    break;
                }
            }
        }

        /// <summary>
        /// Fills only the direct members of the collection, and only three HTML control types.
        /// Unlike SetValues it does not skip missing entries, so a control whose element is absent,
        /// or any control before a file is loaded, gets the "&lt;Undefined&gt;" text.
        /// </summary>
        public void SetCollectionValues(ControlCollection oCol, string sNode)
        {
            for (int iCurrentControl = 0; iCurrentControl < oCol.Count; iCurrentControl++)
            {
                if (oCol[iCurrentControl].ID != null)
                {
                    string sCurrentControl = oCol[iCurrentControl].ToString();
                    switch (sCurrentControl)
                    {
                        case "System.Web.UI.HtmlControls.HtmlGenericControl":
                            {
                                HtmlGenericControl objControl = (HtmlGenericControl)oCol[iCurrentControl];
                                objControl.InnerText = GetValue(sNode, oCol[iCurrentControl].ID);
                            }
                            break;
                        case "System.Web.UI.HtmlControls.HtmlTableCell":
                            {
                                HtmlTableCell objControl = (HtmlTableCell)oCol[iCurrentControl];
                                objControl.InnerText = this.GetValue(sNode, oCol[iCurrentControl].ID);
                            }
                            break;
                        case "System.Web.UI.HtmlControls.HtmlButton":
                            {
                                HtmlButton objControl = (HtmlButton)oCol[iCurrentControl];
                                objControl.InnerText = GetValue(sNode, oCol[iCurrentControl].ID);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Gives item i the inner text of child node i of the list's XML element, and items beyond
        /// the last child get the sentinel. With three items and an element holding two children,
        /// the third item shows "&lt;Undefined&gt;". A missing element or an unloaded instance
        /// gives every item the sentinel.
        /// </summary>
        private void SetListItemCollection(string sBaseNode, string sListItemNode, ListItemCollection oItems)
        {
            bool isCollectionMissed = true;
            if (this.m_bInitialized)
            {
                XmlElement objRoot = this.m_oLanguageDocument.DocumentElement;
                string sQuery = this.ConcatNode(sBaseNode, sListItemNode);

                XmlElement objNode = objRoot.SelectSingleNode(sQuery) as XmlElement;
                if (objNode != null)
                {
                    isCollectionMissed = false;
                    for (int iCurItem = 0; iCurItem < oItems.Count; iCurItem++)
                    {
                        if (oItems[iCurItem] != null)
                        {
                            // ChildNodes counts every child node, not only elements, so a comment
                            // inside the list element also takes up a position.
                            if (objNode.ChildNodes[iCurItem] == null)
                            {
                                oItems[iCurItem].Text = CRMMultiLanguage.m_sMissedValue;
                            }
                            else
                            {
                                oItems[iCurItem].Text = objNode.ChildNodes[iCurItem].InnerText;
                            }
                        }
                    }
                }
            }

            if (isCollectionMissed)
            {
                for (int iCurItem = 0; iCurItem < oItems.Count; iCurItem++)
                {
                    oItems[iCurItem].Text = CRMMultiLanguage.m_sMissedValue;
                }
            }
        }

        /// <summary>
        /// Parses the file into a separate document and assigns the fields only after the required
        /// /localization/LocalizationInfo/Language element is found. A file that fails to parse or
        /// validate therefore throws and leaves the current document, file name and info untouched.
        /// </summary>
        private void LoadLanguageFile(string sFileName)
        {
            XmlDocument newDoc = new XmlDocument();
            // With no resolver, DTDs and external entities referenced by the file are not fetched
            // while it loads.
            newDoc.XmlResolver = null;
            using (StreamReader sr = new StreamReader(sFileName, Encoding.UTF8))
            {
                newDoc.Load(sr);

                XmlElement objRoot = newDoc.DocumentElement;
                string sLocalizationQuery = "/" + CRMMultiLanguage.m_sRoot + "/LocalizationInfo";

                XmlElement objTmp;

                XmlElement eleLocRoot = objRoot.SelectSingleNode(sLocalizationQuery) as XmlElement;
                if (eleLocRoot == null)
                {
                    throw new Exception("Localization file \"" + sFileName + "\" has invalid format");
                }
                else
                {
                    // get language general info
                    stLocalizationInfo newInfo = new stLocalizationInfo();
                    objTmp = eleLocRoot.SelectSingleNode("Language") as XmlElement;
                    if (objTmp != null)
                    {
                        newInfo.sLanguage = objTmp.InnerText;
                    }
                    else
                    {
                        throw new Exception("Localization file \"" + sFileName + "\" has invalid format");
                    }
                    // get language description
                    objTmp = eleLocRoot.SelectSingleNode("Description") as XmlElement;
                    if (objTmp != null)
                    {
                        newInfo.sDescription = objTmp.InnerText;
                    }

                    this.m_sFileName = sFileName;
                    this.m_oLanguageDocument = newDoc;
                    this.m_oLocalizationInfo = newInfo;
                }
            }
        }
    }
}
