using System;
using System.Collections;

namespace beltavia.MsCrm.Core
{
    /// <summary>
    /// dictionary emulation in a way better compatible with VBScript
    /// </summary>
    /// <remarks> Implementation notes:
    /// It is the copy of the NamedArray class with adding a new hook parameter
    /// </remarks>
    public class CRMFieldsEx : NamedArray
    {
        #region nested types
        /// <summary>
        /// represents data stored in dictionary for each item in it
        /// </summary>
        private struct CRMFieldInfo
        {
            public string sIntCRMName; // internal CRM name
            public string sExtCRMName; // external name
            public uint iModulesMask; // bit mask
        };
        #endregion
        #region fields
        /// <summary>
        /// Holds one CRMFieldInfo per entry, parallel to the base name and value lists; every add
        /// or remove must keep all three at the same index.
        /// </summary>
        public ArrayList astCRMFieldInfos;
        #endregion
        #region methods
        #region constructors and destructors

        /// <summary>
        /// creates new instance of CRMFieldsEx
        /// </summary>
        public CRMFieldsEx()
        {
            astCRMFieldInfos = new ArrayList();
        }

        /// <summary>
        /// creates new instance of CRMFieldsEx, copy constructor
        /// </summary>
        /// <param name="oCRMFieldsEx"></param>
        public CRMFieldsEx(CRMFieldsEx oCRMFieldsEx)
            : base(oCRMFieldsEx)
        {
            // The struct entries are value types, so the copied list holds independent field info.
            astCRMFieldInfos = new ArrayList(oCRMFieldsEx.astCRMFieldInfos);
        }

        /// <summary>
        /// copy constructor using module mask
        /// </summary>
        /// <param name="oCRMFieldsEx"></param>
        /// <param name="xModulesMask"></param>
        public CRMFieldsEx(CRMFieldsEx oCRMFieldsEx, QModules xModulesMask)
        {
            // The base constructor starts empty here, and only entries whose mask shares at least
            // one bit with xModulesMask are copied, keeping their full original mask.
            astCRMFieldInfos = new ArrayList();

            for (int i = 0; i < oCRMFieldsEx.Count; ++i)
            {
                if (oCRMFieldsEx.CheckFieldMask(i, xModulesMask))
                {
                    CRMFieldInfo field = (CRMFieldInfo)oCRMFieldsEx.astCRMFieldInfos[i];
                    // Goes through the five-argument Add so the base lists and astCRMFieldInfos
                    // stay aligned.
                    Add(oCRMFieldsEx.KeyOf(i), oCRMFieldsEx.GetCrmName(i), oCRMFieldsEx.GetRawData(i), (QModules)field.iModulesMask, oCRMFieldsEx.GetValue(i));
                }
            }
        }

        #endregion

        /// <summary>
        /// delegates key/value getter/setter to some "smart" syntax
        /// </summary>
        /// <param name="v_sName"></param>
        /// <returns></returns>
        public string this[string v_sName]
        {
            get { return GetValue(v_sName); }
            set { SetValue(v_sName, value); }
        }

        /// <summary>
        /// delegates key/value getter by index of key
        /// </summary>
        /// <param name="v_iIndex"></param>
        /// <returns></returns>
        public string this[int v_iIndex]
        {
            get { return GetValue(v_iIndex); }
            set { SetValue(v_iIndex, value); }
        }

        /// <summary>
        /// adds key/value pair to the array
        /// new insances of key are duplicated!
        /// caller MUST control this!
        /// </summary>
        /// <param name="v_sName"></param>
        /// <param name="v_sValue"></param>
        public void Add(string sName, string sIntCRMName, string sRawData, QModules xModulesMask, string sValue)
        {
            // The base pair is added first and the field info second; both end at the same new
            // index.
            base.Add(sName, sValue);
            CRMFieldInfo field;
            field.sIntCRMName = sIntCRMName;
            field.sExtCRMName = sRawData;
            field.iModulesMask = (uint)xModulesMask;
            astCRMFieldInfos.Add(field);
        }

        /// <summary>
        /// removes specified key from the array
        /// </summary>
        /// <param name="v_sName"></param>
        public void Remove(string sName)
        {
            // Removes from the base lists and from astCRMFieldInfos at the same index so the three
            // lists stay aligned.
            int index = this.IndexOf(sName);
            if (index != -1)
            {
                base.Remove(index);
                astCRMFieldInfos.RemoveAt(index);
            }
        }

        /// <summary>
        /// verifies is special field for module is exists
        /// </summary>
        /// <param name="v_sName"></param>
        /// <returns></returns>
        public bool Contains(string v_sName)
        {
            // This is true when at least one entry has the name; with duplicates only the first
            // one is reachable by name.
            return (IndexOf(v_sName) == -1 ? false : true);
        }

        /// <summary>
        /// gets crm internal name for specified item
        /// </summary>
        /// <param name="v_iIdx"></param>
        /// <returns></returns>
        public string GetCrmName(int iIdx)
        {
            return ((CRMFieldInfo)astCRMFieldInfos[iIdx]).sIntCRMName;
        }

        /// <summary>
        /// gets crm internal name for specified item
        /// </summary>
        /// <param name="v_sName"></param>
        /// <returns></returns>
        public string GetCrmName(string sName)
        {
            int iIdx = IndexOf(sName);
            if (iIdx >= 0)
            {
                return ((CRMFieldInfo)astCRMFieldInfos[iIdx]).sIntCRMName;
            }
            return "";
        }

        /// <summary>
        /// gets raw external data for specified item
        /// </summary>
        /// <param name="v_iIdx"></param>
        /// <returns></returns>
        public string GetRawData(int iIdx)
        {
            return ((CRMFieldInfo)astCRMFieldInfos[iIdx]).sExtCRMName;
        }

        /// <summary>
        /// gets raw external data for specified item
        /// </summary>
        /// <param name="v_sName"></param>
        /// <returns></returns>
        public string GetRawData(string sName)
        {
            int iIdx = IndexOf(sName);
            if (iIdx >= 0)
            {
                return ((CRMFieldInfo)astCRMFieldInfos[iIdx]).sExtCRMName;
            }
            return "";
        }

        /// <summary>
        /// sets value for specified item by its key
        /// if such item do not exists, it would be added
        /// this may be unsafe
        /// </summary>
        /// <param name="v_sName"></param>
        /// <param name="v_sValue"></param>
        public void SetValue(string sName, string sValue)
        {
            int iIdx = IndexOf(sName);
            if (iIdx >= 0)
            {
                // Reaches the inherited index setter, so only the value changes and the name, raw
                // data and mask stay as they were.
                SetValue(iIdx, sValue);
                return;
            }
            // A new name gets empty CRM name and raw data and mask None, so CheckFieldMask is
            // false for it until SetFieldMask is called.
            Add(sName, String.Empty, String.Empty, QModules.None, sValue);
        }

        /// <summary>
        /// sets CRM internal name for specified item
        /// </summary>
        /// <param name="v_sName"></param>
        /// <param name="v_sIntCRMName"></param>
        public void SetCrmName(string sName, string sIntCRMName)
        {
            int iIdx = IndexOf(sName);
            if (iIdx >= 0)
            {
                // CRMFieldInfo is a struct, so the edited copy must be written back to the list or
                // the change is lost.
                CRMFieldInfo field = (CRMFieldInfo)astCRMFieldInfos[iIdx];
                field.sIntCRMName = sIntCRMName;
                astCRMFieldInfos[iIdx] = field;
            }
        }

        /// <summary>
        /// sets raw external data for specified item
        /// </summary>
        /// <param name="v_sName"></param>
        /// <param name="v_sExtCRMName"></param>
        public void SetRawData(string sName, string sExtCRMName)
        {
            int iIdx = IndexOf(sName);
            if (iIdx >= 0)
            {
                CRMFieldInfo field = (CRMFieldInfo)astCRMFieldInfos[iIdx];
                field.sExtCRMName = sExtCRMName;
                astCRMFieldInfos[iIdx] = field;
            }
        }

        /// <summary>
        /// checks is specified item is in specified module bit mask
        /// </summary>
        /// <param name="v_iIdx"></param>
        /// <param name="v_xModulesMask"></param>
        /// <returns></returns>
        public bool CheckFieldMask(int iIdx, QModules xModulesMask)
        {
            // Matches when any bit is shared: mask 0b0101 tested with 0b0100 is true, and testing
            // with None is always false.
            if ((((CRMFieldInfo)astCRMFieldInfos[iIdx]).iModulesMask & (uint)xModulesMask) != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// sets module bit mask for specified item
        /// </summary>
        /// <param name="v_iIdx"></param>
        /// <param name="v_xModuleMask"></param>
        public void SetFieldMask(int iIdx, QModules xModuleMask)
        {
            if (iIdx >= 0)
            {
                CRMFieldInfo field = (CRMFieldInfo)astCRMFieldInfos[iIdx];
                // Adds bits without clearing others: 0b0001 combined with 0b0100 gives 0b0101. A
                // negative index is ignored, but a too-large one throws.
                field.iModulesMask |= (uint)xModuleMask;
                astCRMFieldInfos[iIdx] = field;
            }
        }

        /// <summary>
        /// clears module bit mask for specified item
        /// </summary>
        /// <param name="v_iIdx"></param>
        /// <param name="v_xModuleMask"></param>
        public void ClearFieldMask(int iIdx, QModules xModuleMask)
        {
            if (iIdx >= 0)
            {
                CRMFieldInfo field = (CRMFieldInfo)astCRMFieldInfos[iIdx];
                // Clears only the given bits: 0b0101 with 0b0100 cleared gives 0b0001.
                field.iModulesMask &= ~(uint)xModuleMask;
                astCRMFieldInfos[iIdx] = field;
            }
        }

        /// <summary>
        /// gets module bit mask for specified item
        /// </summary>
        /// <param name="v_sName"></param>
        /// <returns></returns>
        public QModules GetFieldMask(string sName)
        {
            // An unknown name gives -1, which the index overload maps to None.
            int iIdx = IndexOf(sName);
            return GetFieldMask(iIdx);
        }

        /// <summary>
        /// gets module bit mask for specified item
        /// </summary>
        /// <param name="v_iIdx"></param>
        /// <returns></returns>
        public QModules GetFieldMask(int v_iIdx)
        {
            if (v_iIdx < 0)
            {
                return QModules.None;
            }
            // An index past the end is caught here and reported as None instead of throwing.
            try
            {
                return (QModules)((CRMFieldInfo)this.astCRMFieldInfos[v_iIdx]).iModulesMask;
            }
            catch
            {
                return QModules.None;
            }
        }
        #endregion
    }
}
