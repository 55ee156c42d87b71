namespace beltavia.MsCrm.Core
{
    /// <summary>
    /// This struct holds all informations about source track (street) that necessary to build a target tracks splits.
    /// </summary>
    public struct QCrmStreetElements
    {
        public string District;
        public string Street;
        public string HouseNo;
        public string HouseNoExt;

        /// <summary>
        /// Hashes the concatenated fields, so values that are equal under Equals always get equal
        /// hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return string.Format("{0}{1}{2}{3}", District, HouseNo, HouseNoExt, Street).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is QCrmStreetElements))
            {
                return false;
            }

            QCrmStreetElements cmp = (QCrmStreetElements)obj;
            // Ordinal, case-sensitive comparison. Two null fields count as equal.
            return string.Equals(cmp.District, District) && string.Equals(cmp.HouseNo, HouseNo) && string.Equals(cmp.HouseNoExt, HouseNoExt) && string.Equals(cmp.Street, Street);
        }

        public static bool operator ==(QCrmStreetElements obj1, QCrmStreetElements obj2)
        {
            return obj1.Equals(obj2);
        }

        public static bool operator !=(QCrmStreetElements obj1, QCrmStreetElements obj2)
        {
            return !(obj1 == obj2);
        }
    }

    /// <summary>
    /// This class implements street split procedure.
    /// </summary>
    public class StreetSplitter
    {
        /// <summary>
        /// Perform a street split procedure and returns the results
        /// </summary>
        /// <param name="v_asSplitRules">Split rules defined in SplitRules.config</param>
        /// <param name="v_asDefaultStreets">Values to store into the street track of the result address if specific rule was ignored</param>
        /// <param name="v_stSourceRecord">Track</param>
        /// <returns>Source track splited into the specific map of targets</returns>
        public static string[] Split(string[] v_asSplitRules, string[] v_asDefaultStreets, QCrmStreetElements v_stSourceRecord)
        {
            if (v_asSplitRules == null)
            {
                throw (new QCrmException(QCrmErrorMessages.ArgumentIsNull, "v_asSplitRules", QCrmException.ErrorTypes.InternalCodingError, null));
            }

            if (v_asDefaultStreets == null)
            {
                throw (new QCrmException(QCrmErrorMessages.ArgumentIsNull, "v_asDefaultStreets", QCrmException.ErrorTypes.InternalCodingError, null));
            }

            // Rules and defaults are parallel arrays: index i of each describes the same target.
            if (v_asSplitRules.Length != v_asDefaultStreets.Length)
            {
                throw new QCrmValidationException("'v_asSplitRules' and 'v_asDefaultStreets' must be same length.");
            }

            // Set array of street elements, fill with source values.
            NamedArray oElements = new NamedArray();
            oElements.Add("district", v_stSourceRecord.District);
            oElements.Add("street", v_stSourceRecord.Street);
            // housenoext is added before houseno. Tags are replaced in this order, and replacing
            // "houseno" first would leave "ext" behind inside "housenoext".
            oElements.Add("housenoext", v_stSourceRecord.HouseNoExt);
            // A house number of "0" is treated as no house number.
            oElements.Add("houseno", (v_stSourceRecord.HouseNo == "0" ? string.Empty : v_stSourceRecord.HouseNo));

            // Perform street split, fill targets with default or split valus.
            string[] asTargets = new string[v_asSplitRules.Length];

            for (int ii = 0; ii < v_asSplitRules.Length; ii++)
            {
                // Rules are lower-cased before tags are replaced, so literal text in a rule comes
                // out lowercase. Inserted values keep their case.
                asTargets[ii] = v_asSplitRules[ii].ToLower().Trim();
                if (asTargets[ii] == "ignore")
                {
                    // Use default value
                    asTargets[ii] = v_asDefaultStreets[ii];
                }
                else
                {
                    int nCount;

                    // Replace tags by elements.
                    for (nCount = 0; nCount < oElements.Count; nCount++)
                    {
                        // Text inserted by an earlier tag is still searched by the later tags.
                        asTargets[ii] = asTargets[ii].Replace(oElements.KeyOf(nCount).ToLower(), oElements[nCount]);
                    }

                    asTargets[ii] = asTargets[ii].Trim();

                    // Remove double spaces (if exists).
                    do
                    {
                        // Repeats until the length stops changing, e.g. four spaces go to two,
                        // then to one.
                        nCount = asTargets[ii].Length;
                        asTargets[ii] = asTargets[ii].Replace("  ", " ");
                    }
                    while (asTargets[ii].Length != nCount);
                }
            }

            return asTargets;
        }
    }
}
