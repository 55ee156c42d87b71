using System;
using System.Collections;
using System.Text;

namespace beltavia.MsCrm.Core
{
    /// <summary>
    /// dictionary emulation in a way better compatible with VBScript
    /// </summary>
    public class NamedArray
    {
        #region methods
        #region constructors and destructors

        /// <summary>
        /// creates new instance of NamedArray
        /// </summary>
        public NamedArray()
        {
            // Names and values live in two parallel lists; every add and remove must touch both at
            // the same index or lookups return the wrong value.
            this.asNames = new ArrayList();
            this.asValues = new ArrayList();
        }

        /// <summary>
        /// creates new instance of NamedArray, copy constructor
        /// </summary>
        /// <param name="oNamedArray"></param>
        public NamedArray(NamedArray oNamedArray)
        {
            // Copies the lists, not the strings, so later adds or removes on the copy leave the
            // source unchanged.
            this.asNames = new ArrayList(oNamedArray.asNames);
            this.asValues = new ArrayList(oNamedArray.asValues);
        }

        #endregion

        /// <summary>
        /// array size
        /// </summary>
        public int Count
        {
            get { return asNames.Count; }
        }

        /// <summary>
        /// adds key/value pair to the array
        /// new insances of key are duplicated!
        /// caller should control this!
        /// </summary>
        /// <param name="v_sName"></param>
        /// <param name="v_sValue"></param>
        public void Add(string sName, string sValue)
        {
            // Duplicate names are kept; IndexOf and the name-based getters then see only the first
            // occurrence.
            asNames.Add(sName);
            asValues.Add(sValue);
        }

        /// <summary>
        /// removes specified key from the array
        /// </summary>
        /// <param name="v_sName"></param>
        public void Remove(string sName)
        {
            // Only the first entry with this name is removed; an unknown name is ignored.
            int iIdx = asNames.IndexOf(sName);
            if (iIdx != -1)
            {
                asNames.RemoveAt(iIdx);
                asValues.RemoveAt(iIdx);
            }
        }

        /// <summary>
        /// removes key by its index
        /// </summary>
        /// <param name="v_iIdx"></param>
        public void Remove(int v_iIdx)
        {
            // Throws ArgumentOutOfRangeException for an index outside 0..Count-1.
            asNames.RemoveAt(v_iIdx);
            asValues.RemoveAt(v_iIdx);
        }

        /// <summary>
        /// gets key by its index
        /// </summary>
        /// <param name="v_iIdx"></param>
        /// <returns></returns>
        public string KeyOf(int iIdx)
        {
            return asNames[iIdx] as string;
        }

        /// <summary>
        /// gets index by its key
        /// in case no key found -1 is returned
        /// </summary>
        /// <param name="v_sName"></param>
        /// <returns></returns>
        public int IndexOf(string sName)
        {
            return asNames.IndexOf(sName);
        }

        /// <summary>
        /// gets value by its index
        /// </summary>
        /// <param name="v_iIdx"></param>
        /// <returns></returns>
        public string GetValue(int iIdx)
        {
            return asValues[iIdx] as string;
        }

        /// <summary>
        /// gets value by its key
        /// empty string is returned if key is not being found
        /// </summary>
        /// <param name="v_sName"></param>
        /// <returns></returns>
        public string GetValue(string sName)
        {
            // An unknown name yields an empty string, so a missing key and a stored empty value
            // look the same.
            int iIdx = asNames.IndexOf(sName);
            if (iIdx >= 0)
            {
                return asValues[iIdx] as string;
            }
            return "";
        }

        /// <summary>
        /// sets value by its index
        /// </summary>
        /// <param name="v_iIdx"></param>
        /// <param name="v_sValue"></param>
        public void SetValue(int iIdx, string sValue)
        {
            asValues[iIdx] = sValue;
        }

        /// <summary>
        /// sets value by its key
        /// if such key not exists it would be added
        /// </summary>
        /// <param name="v_sName"></param>
        /// <param name="v_sValue"></param>
        public void SetValue(string sName, string sValue)
        {
            // Updates the first matching entry, otherwise appends a new pair at the end.
            int iIdx = asNames.IndexOf(sName);
            if (iIdx >= 0)
            {
                asValues[iIdx] = sValue;
                return;
            }
            this.Add(sName, sValue);
        }

        /// <summary>
        /// delegates index/value getter/setter to some "smart" syntax
        /// </summary>
        /// <param name="v_iIdx"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public string this[int v_iIdx]
        {
            get { return GetValue(v_iIdx); }
            set { SetValue(v_iIdx, value); }
        }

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
        /// Entries are joined with the delimiter, and none follows the last one: two pairs a=1 and
        /// b=2 give "a:1;b:2". An empty array gives an empty string.
        /// </summary>
        public string ToString(bool withNames = true, char delimiter = ';')
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < this.Count; i++)
			{
                if (withNames) sb.AppendFormat("{0}:{1}", this.KeyOf(i), this.GetValue(i));
                else sb.Append(this.GetValue(i));
                if(i < Count - 1) sb.Append(delimiter);
			}
            return sb.ToString();
        }

        /// <summary>
        /// converts to string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ToString(true, ';');
        }

        #region fields
        private ArrayList asNames;
        private ArrayList asValues;
        #endregion
        #endregion

    }
}
