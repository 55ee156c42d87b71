/*
 * Wraps an external address checker for address validation and reads attribute metadata by name.
 * ClQACWrapper must have ACInitialize called before either check method, or that method throws.
 * Each check opens a session with the stored login data and enforces version limits from the
 * session response. It then runs the check and converts the checker's matches into a
 * QACCheckResult of QACSimilarAddress entries. MsCrmObjectAttributeManager indexes an
 * AttributeMetadata array by logical name for lookup.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

using beltavia.MsCrm.MsCrmInterop.CrmMetadataWeb;

using beltavia.MsCrm.Core;


namespace beltavia.MsCrm.MsCrmInterop
{
    [Obsolete("This class is obsolete since version 2.4.10060 and provided only for backward compatibility. Contact the developers for an updated SDK documentation.")]
    public class ClQACWrapper
    {
        /// <summary>
        /// Set only by ACInitialize and cleared by ACFinalize; both check methods refuse to run
        /// while it is false.
        /// </summary>
        protected bool m_bInitialized;
        /// <summary>
        /// Filled from the AddressesCount entry of the most recent check's session response; stays
        /// 0 until a check has run.
        /// </summary>
        protected int m_iAddressesCount;
        /// <summary>
        /// Login data passed to CreateSessionByLogin; every session, including the one in
        /// ACInitialize, uses this same value.
        /// </summary>
        protected string m_sData = "";
        /// <summary>
        /// Built as "&lt;MSCRMVersionLimit&gt;.&lt;MSCRMSubversionLimit&gt;" by each check; empty
        /// until the first check.
        /// </summary>
        protected string m_sMSCRMVersion = "";

        public ClQACWrapper(string sData)
        {
            this.m_bInitialized = false;
            this.m_sData = sData;
        }

        ~ClQACWrapper()
        {
        }

        public string MSCRMVersion
        {
            get
            {
                return this.m_sMSCRMVersion;
            }
        }

        public int AddressesCount
        {
            get
            {
                return this.m_iAddressesCount;
            }
        }

        /// <summary>
        /// Calling this again after success does nothing, because the flag short-circuits it.
        /// </summary>
        public void ACInitialize()
        {
            if (!this.IsInitialized())
            {
                string sIniFileName = "";
                // The ini path is the Windows directory from the windir variable plus QAC.ini, so
                // the file must live there.
                sIniFileName = System.Environment.GetEnvironmentVariable("windir");
                sIniFileName += "\\QAC.ini";
                beltavia.garmebex.AC.AddressChecker.Initialize(sIniFileName);

                string sResponce;
                int iEnumHandle;

                // Opens a login session and closes it at once, without reading the response.
                beltavia.garmebex.AC.AddressChecker.CreateSessionByLogin(m_sData, out sResponce, out iEnumHandle);

                beltavia.garmebex.AC.AddressChecker.CloseSession(iEnumHandle);

                this.m_bInitialized = true;
            }
        }

        public bool IsInitialized()
        {
            return this.m_bInitialized;
        }

        /// <summary>
        /// Only clears the flag and makes no call into the checker.
        /// </summary>
        public void ACFinalize()
        {
            this.m_bInitialized = false;
        }

        public QACCheckResult CheckWildcardAddress(beltavia.garmebex.AC.QACADDRESS SourceAddress)
        {
            if (!IsInitialized())
            {
                throw new Exception("QACWrapper: Object not initialized!");
            }

            QACCheckResult oResult = new QACCheckResult();
            // This assembly's own version is compared against the limits that the session response
            // returns.
            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            string sResponce;
            int iEnumHandle;

            beltavia.garmebex.AC.AddressChecker.CreateSessionByLogin(m_sData, out sResponce, out iEnumHandle);

            // An empty response is treated as a failed version check; these exceptions are thrown
            // before the try block, so they reach the caller instead of landing in ErrorCode.
            if (sResponce == "")
            {
                throw new Exception("Version check failed (20)!\nPossible cause: q.libraries PhoneticHash Stub version installed instead of Client version.");
            }

            // Fails when Major exceeds VersionLimit, or Major equals it and Minor exceeds
            // SubversionLimit. For example, version 3.1 against limits 3 and 0 fails with code 21.
            // A missing or unparsable limit reads as -1, so any non-negative Major fails.
            if ((version.Major > this.GetIntResponceValue(sResponce, "VersionLimit")) ||
                ((version.Major == this.GetIntResponceValue(sResponce, "VersionLimit")) && (version.Minor > this.GetIntResponceValue(sResponce, "SubversionLimit"))))
            {
                throw new Exception("Version check failed (21)!");
            }

            // Build is compared on its own, whatever Major and Minor are.
            if (version.Build > this.GetIntResponceValue(sResponce, "BuildLimit"))
            {
                throw new Exception("Version check failed (22)!");
            }

            m_sMSCRMVersion = this.GetResponceValue(sResponce, "MSCRMVersionLimit") + "." + this.GetResponceValue(sResponce, "MSCRMSubversionLimit");
            m_iAddressesCount = this.GetIntResponceValue(sResponce, "AddressesCount");

            // Failures raised by the checker inside this block are caught and reported as
            // ErrorCode 1 with the message. The session is then closed below.
            try
            {
                int iNumMatches;
                beltavia.garmebex.AC.EQACStatus eRetval;

                // SourceAddress is passed by ref, so after this call it holds whatever the checker
                // wrote back. oQS is taken from it afterwards.
                beltavia.garmebex.AC.AddressChecker.CheckWildcardAddress(iEnumHandle, ref SourceAddress, out iNumMatches, out eRetval);
                beltavia.garmebex.AC.QACADDRESS oQS = SourceAddress;

                // With no alternatives and a CORRECT status, the input address itself is reported
                // as the single candidate with similarity 100.
                if ((iNumMatches == 0) && (eRetval == beltavia.garmebex.AC.EQACStatus.CORRECT))
                {
                    QACSimilarAddress oSimilarAddress = new QACSimilarAddress();

                    oSimilarAddress.Similarity = 100;
                    oSimilarAddress.Address = SourceAddress;
                    // ProvinceCode is the country number, a dash, then the region ID padded to two
                    // digits. For example, country 40 and region 7 give "40-07".
                    oSimilarAddress.ProvinceCode = String.Format("{0}-{1}", oQS.CountryID_getAsInt, oSimilarAddress.Address.RegionID.ToString("D2"));
                    oSimilarAddress.ProvinceName = oQS.Region;

                    oResult.SimilarAddresses.Add(oSimilarAddress);
                }
                else if (iNumMatches > 0)
                {
                    beltavia.garmebex.AC.QACADDRESS[] oAlternatives;
                    int[] oSimilarity;
                    int iResultsCount;

                    // Requests alternatives from index 0 with a limit of 1024. The loop trusts
                    // iResultsCount rather than the array lengths.
                    beltavia.garmebex.AC.AddressChecker.GetSimilarAddresses(iEnumHandle, out oAlternatives, out oSimilarity, 0, 1024, out iResultsCount);

                    for (int i = 0; i < iResultsCount; i++)
                    {
                        QACSimilarAddress oSimilarAddress = new QACSimilarAddress();

                        oSimilarAddress.Similarity = oSimilarity[i];
                        oSimilarAddress.Address = oAlternatives[i];
                        oSimilarAddress.ProvinceCode = String.Format("{0}-{1}", oSimilarAddress.Address.CountryID_getAsInt, oSimilarAddress.Address.RegionID.ToString("D2"));
                        oSimilarAddress.ProvinceName = oSimilarAddress.Address.Region;

                        oResult.SimilarAddresses.Add(oSimilarAddress);
                    }
                }

                // Status and address are set even when no candidate was added. They stay at their
                // constructor defaults only when the catch runs first.
                oResult.ResultStatus = eRetval;
                oResult.ResultAddress = oQS;
                oResult.ErrorCode = 0;
            }
            catch (System.Exception ex)
            {
                oResult.ErrorCode = 1;
                oResult.ErrorMessage = ex.Message;
            }

            beltavia.garmebex.AC.AddressChecker.CloseSession(iEnumHandle);

            return oResult;
        }

        /// <summary>
        /// Same as the three-argument overload with every candidate requested.
        /// </summary>
        public QACCheckResult CheckAddress(int Tolerance, beltavia.garmebex.AC.QACADDRESS SourceAddress)
        {
            return this.CheckAddress(Tolerance, SourceAddress, true);
        }

        public QACCheckResult CheckAddress(int Tolerance, beltavia.garmebex.AC.QACADDRESS SourceAddress, bool GetAllCandidates)
        {
            if (!IsInitialized())
            {
                throw new Exception("QACWrapper: Object not initialized!");
            }

            QACCheckResult oResult = new QACCheckResult();
            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            string sResponce;
            int iEnumHandle;

            beltavia.garmebex.AC.AddressChecker.CreateSessionByLogin(m_sData, out sResponce, out iEnumHandle);

            if (sResponce == "")
            {
                throw new Exception("Version check failed (20)!\nPossible cause: q.libraries PhoneticHash Stub version installed instead of Client version.");
            }

            if ((version.Major > this.GetIntResponceValue(sResponce, "VersionLimit")) ||
                ((version.Major == this.GetIntResponceValue(sResponce, "VersionLimit")) && (version.Minor > this.GetIntResponceValue(sResponce, "SubversionLimit"))))
            {
                throw new Exception("Version check failed (21)!");
            }

            if (version.Build > this.GetIntResponceValue(sResponce, "BuildLimit"))
            {
                throw new Exception("Version check failed (22)!");
            }

            m_sMSCRMVersion = this.GetResponceValue(sResponce, "MSCRMVersionLimit") + "." + this.GetResponceValue(sResponce, "MSCRMSubversionLimit");
            m_iAddressesCount = this.GetIntResponceValue(sResponce, "AddressesCount");

            try
            {
                beltavia.garmebex.AC.QACADDRESS oQS = new beltavia.garmebex.AC.QACADDRESS();

                // Tolerance is cast straight to the enum, so any int reaches the checker
                // unchanged.
                beltavia.garmebex.AC.AddressChecker.SetToleranceLevel(iEnumHandle, (beltavia.garmebex.AC.EQACToleranceLevel)Tolerance);

                beltavia.garmebex.AC.EQACStatus eRetval;

                // SourceAddress goes in by value, and the checker's corrected address comes back
                // in oQS.
                beltavia.garmebex.AC.AddressChecker.CheckAddress(iEnumHandle, SourceAddress, out oQS, out eRetval);

                int iMatches;

                // The number of similar addresses is queried separately after the check, because
                // CheckAddress itself does not return it.
                beltavia.garmebex.AC.AddressChecker.GetSimilarAddressCount(iEnumHandle, out iMatches);

                if ((iMatches == 0) && (eRetval == beltavia.garmebex.AC.EQACStatus.CORRECT))
                {
                    QACSimilarAddress oSimilarAddress = new QACSimilarAddress();

                    oSimilarAddress.Similarity = 100;
                    // Address is the caller's input, but the country part and ProvinceName come
                    // from the corrected oQS, while RegionID comes from the input.
                    oSimilarAddress.Address = SourceAddress;
                    oSimilarAddress.ProvinceCode = String.Format("{0}-{1}", oQS.CountryID_getAsInt, oSimilarAddress.Address.RegionID.ToString("D2"));
                    oSimilarAddress.ProvinceName = oQS.Region;

                    oResult.SimilarAddresses.Add(oSimilarAddress);
                }
                else if (iMatches > 0)
                {
                    beltavia.garmebex.AC.QACADDRESS[] oAlternatives;
                    int[] oSimilarity;
                    int iResultsCount;

                    if (GetAllCandidates == true)
                    {
                        beltavia.garmebex.AC.AddressChecker.GetSimilarAddresses(iEnumHandle, out oAlternatives, out oSimilarity, 0, 1024, out iResultsCount);
                    }
                    else
                    {
                        // Without all candidates, the corrected address is returned as one
                        // candidate with similarity 100, however many matches were found.
                        iResultsCount = 1;
                        oAlternatives = new beltavia.garmebex.AC.QACADDRESS[1];
                        oAlternatives[0] = oQS;
                        oSimilarity = new int[1];
                        oSimilarity[0] = 100;
                    }

                    for (int i = 0; i < iResultsCount; i++)
                    {
                        QACSimilarAddress oSimilarAddress = new QACSimilarAddress();

                        oSimilarAddress.Similarity = oSimilarity[i];
                        oSimilarAddress.Address = oAlternatives[i];

                        oSimilarAddress.ProvinceCode = String.Format("{0}-{1}", oSimilarAddress.Address.CountryID_getAsInt, oSimilarAddress.Address.RegionID.ToString("D2"));
                        oSimilarAddress.ProvinceName = oSimilarAddress.Address.Region;

                        oResult.SimilarAddresses.Add(oSimilarAddress);
                    }
                }

                oResult.ResultStatus = eRetval;
                oResult.ResultAddress = oQS;
                oResult.ErrorCode = 0;
            }
            catch (System.Exception ex)
            {
                oResult.ErrorCode = 1;
                oResult.ErrorMessage = ex.Message;
            }

            beltavia.garmebex.AC.AddressChecker.CloseSession(iEnumHandle);

            return oResult;
        }

        /// <summary>
        /// Finds the first occurrence of the name anywhere in the response and skips one separator
        /// character after it. It returns the text up to the next newline. For example,
        /// "BuildLimit:500\n" gives "500"; a missing name gives "".
        /// </summary>
        private string GetResponceValue(string sResponce, string sValueName)
        {
            if (sResponce.IndexOf(sValueName) < 0)
            {
                return "";
            }

            string sResult = sResponce.Substring(sResponce.IndexOf(sValueName) + sValueName.Length + 1);

            sResult = sResult.Substring(0, sResult.IndexOf("\n"));

            return sResult;
        }

        /// <summary>
        /// Returns -1 when the value is absent or Convert.ToInt32 cannot parse it, since the
        /// exception is swallowed.
        /// </summary>
        private int GetIntResponceValue(string sResponce, string sValueName)
        {
            int iResult = -1;
            string sResult = this.GetResponceValue(sResponce, sValueName);

            try
            {
                iResult = System.Convert.ToInt32(sResult);
            }
            catch (System.Exception)
            {
            }

            return iResult;
        }
    }

    [Obsolete("This class is obsolete since version 2.4.10060 and provided only for backward compatibility. Contact the developers for an updated SDK documentation.")]
    public class QACSimilarAddress
    {
        public int Similarity;
        public string ProvinceCode;
        public string ProvinceName;
        public beltavia.garmebex.AC.QACADDRESS Address;

        /// <summary>
        /// Fields start as empty values rather than null, so a candidate is always safe to format.
        /// </summary>
        public QACSimilarAddress()
        {
            this.Similarity = 0;
            this.ProvinceCode = "";
            this.ProvinceName = "";
            this.Address = new beltavia.garmebex.AC.QACADDRESS();
        }
    }

    [Obsolete("This class is obsolete since version 2.4.10060 and provided only for backward compatibility. Contact the developers for an updated SDK documentation.")]
    public class QACCheckResult
    {
        public int ErrorCode;
        public string ErrorMessage;

        public beltavia.garmebex.AC.EQACStatus ResultStatus;
        public beltavia.garmebex.AC.QACADDRESS ResultAddress;

        public List<QACSimilarAddress> SimilarAddresses;

        /// <summary>
        /// ErrorCode 0 with status NOTFOUND is the starting state. The check methods overwrite
        /// both, except when their catch block runs before the status is assigned.
        /// </summary>
        public QACCheckResult()
        {
            this.ErrorCode = 0;
            this.ErrorMessage = "";

            this.ResultStatus = beltavia.garmebex.AC.EQACStatus.NOTFOUND;
            this.SimilarAddresses = new List<QACSimilarAddress>();
            this.ResultAddress = new beltavia.garmebex.AC.QACADDRESS();
        }
    }

    /// <summary>
    /// Resolves AttributeMetadata by logical name through a dictionary of array positions built
    /// once in the constructor.
    /// </summary>
    public sealed class MsCrmObjectAttributeManager
    {
        private readonly AttributeMetadata[] _aoAttributeMetadata;
        private readonly Dictionary<string, int> _aoAttributeNameToIndex;

        public AttributeMetadata this[string attributeName]
        {
            get
            {
                // Unknown names throw QCrmArgumentException carrying the name. Callers can test
                // with Contains first to avoid it.
                if (!Contains(attributeName))
                {
                    throw new QCrmArgumentException(String.Format("Unknown MS CRM object attribute name '{0}'", attributeName), MethodBase.GetCurrentMethod(), "attributeName");
                }
                return _aoAttributeMetadata[_aoAttributeNameToIndex[attributeName]];
            }
        }

        public MsCrmObjectAttributeManager(AttributeMetadata[] attributeMetadata)
        {
            if (attributeMetadata == null)
            {
                throw new QCrmArgumentException(MethodBase.GetCurrentMethod(), "attributeMetadata");
            }

            // The array is kept by reference. Its elements are reached through the stored
            // positions, and the index is never rebuilt.
            _aoAttributeMetadata = attributeMetadata;

            _aoAttributeNameToIndex = new Dictionary<string, int>(attributeMetadata.Length);
            for (int i = 0; i < _aoAttributeMetadata.Length; i++)
            {
                // With duplicate logical names the later position overwrites the earlier one, so
                // lookups return the last such attribute. Keys compare case-sensitively with the
                // default comparer.
                _aoAttributeNameToIndex[_aoAttributeMetadata[i].LogicalName] = i;
            }
        }

        public bool Contains(string attributeName)
        {
            // Returns false for any name not in the index. Dictionary.ContainsKey throws
            // ArgumentNullException on a null name.
            return _aoAttributeNameToIndex.ContainsKey(attributeName);
        }
    }
}
