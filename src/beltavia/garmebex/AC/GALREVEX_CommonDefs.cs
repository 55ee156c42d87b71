/*
 * Declares field-length limits and fixed-layout value types for address, company, user-data,
 * database, dialog and correction records, plus small serializable classes that bundle them. Each
 * struct uses sequential layout with one-byte packing and ANSI strings, so its managed fields map
 * byte for byte onto a flat native record. Its string fields become fixed-size, null-terminated
 * character buffers sized from the QACCommon constants. The properties only wrap private fields.
 * Where a field holds an enum, a second integer property exposes the same field to XmlSerializer.
 * Nested structs are stored by value, so a property getter hands back a copy, while a public field
 * on a class can be changed in place.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace beltavia.garmebex.AC
{
    /// <summary>
    /// Holds length constants only. It extends QATCommon, so COUNTRYLEN and REGIONLEN, used below
    /// through QACCommon, resolve to members inherited from that base.
    /// </summary>
    public abstract class QACCommon : QATCommon
    {
        /*
        * Constants defening maximal field length
        */
        public const int ZIPLEN = 11;
        /// <summary>
        /// Each limit counts characters without the terminating null, and the struct buffers below
        /// add 1. For example, CITYLEN 51 gives a 52-byte ANSI buffer, so a city of at most 51
        /// characters fits, and a longer string is cut when marshaled as ByValTStr.
        /// </summary>
        public const int CITYLEN = 51;
        public const int CITYEXTLEN = 31;
        public const int SHORTCITYLEN = 31;
        public const int DISTRICTLEN = 40;
        public const int STREETLEN = 63;
        public const int SHORTSTREETLEN = 31;
        public const int HOUSENOEXTLEN = 40;
        public const int USERSTRLEN = 39;
        public const int COMPANYNAMELEN = 159;
        /// <summary>
        /// Gives the 256-byte DatabaseName buffer in QACDATABASEINFO, which holds up to 255
        /// characters.
        /// </summary>
        public const int DATABASENAMELEN = 255;
        public const int DEU_LEITCODELEN = 14;
        public const int DEU_IDENTCODELEN = 12;
        public const int DEU_PARITYLEN = 1;
        /// <summary>
        /// These three dialog limits size the FileName, AddressID and RecipientName buffers of
        /// QACDIALOGINFO as 161, 41 and 161 bytes.
        /// </summary>
        public const int DIALOG_FILENAMELEN = 160;
        public const int DIALOG_ADDRESSIDLEN = 40;
        public const int DIALOG_RECIPIENTNAMELEN = 160;
        /// <summary>
        /// This is an element count, not a character length: QACDATABASEINFO reserves 64 integers,
        /// or 256 bytes, inline for its region list.
        /// </summary>
        public const int MAX_DB_REGIONS = 64;
    }

    /// <summary>
    /// Pack = 1 removes all padding, so each field's offset is the sum of the sizes before it. The
    /// nine 4-byte integers fill bytes 0 to 35, and m_szCountry starts at byte 36. Field order is
    /// the layout, so reordering, inserting or removing a field moves every later offset and breaks
    /// the native mapping.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct QACADDRESS
    {
        private int m_iAddressType;
        /// <summary>
        /// Kept unsigned so a flag combination that uses the top bit still round-trips through the
        /// EQACFlags cast and the uint property without a sign change.
        /// </summary>
        private uint m_iFlags;
        private int m_iCountryID;
        private int m_iRegionID;
        private int m_iLanguageID;
        private int m_iCodePage;

        private int m_iHouseNo;
        private int m_iHouseNoStart;
        private int m_iHouseNoEnd;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.COUNTRYLEN)]
        private string m_szCountry;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.REGIONLEN)]
        private string m_szRegion;
        /// <summary>
        /// The buffer is ZIPLEN + 1 = 12 bytes, holding at most 11 characters plus the null
        /// terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.ZIPLEN + 1)]
        private string m_szZIP;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.CITYLEN + 1)]
        private string m_szCity;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.CITYEXTLEN + 1)]
        private string m_szCityExt;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.SHORTCITYLEN + 1)]
        private string m_szShortCity;
        /// <summary>
        /// Shares CITYLEN with m_szCity, so the old and current city names have the same
        /// 51-character capacity; m_szOldCityExt likewise matches m_szCityExt.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.CITYLEN + 1)]
        private string m_szOldCity;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.CITYEXTLEN + 1)]
        private string m_szOldCityExt;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.DISTRICTLEN + 1)]
        private string m_szDistrict;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.STREETLEN + 1)]
        private string m_szStreet;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.SHORTSTREETLEN + 1)]
        private string m_szShortStreet;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.STREETLEN + 1)]
        private string m_szOldStreet;
        /// <summary>
        /// The three house-number extension buffers are each HOUSENOEXTLEN + 1 = 41 bytes, placed
        /// back to back with no gaps.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.HOUSENOEXTLEN + 1)]
        private string m_szHouseExt;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.HOUSENOEXTLEN + 1)]
        private string m_szHouseExtStart;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.HOUSENOEXTLEN + 1)]
        private string m_szHouseExtEnd;

        /// <summary>
        /// The enum view carries XmlIgnore, and the integer twin below is written under the element
        /// name "AddressType". The XML therefore holds the raw number rather than an enum name.
        /// Both properties read and write m_iAddressType, so setting either one changes the other.
        /// </summary>
        [XmlIgnore]
        public EQACAddressType AddressType
        {
            get { return (EQACAddressType)m_iAddressType; }
            set { m_iAddressType = (int)value; }
        }
        [XmlElement("AddressType")]
        public int AddressType_getAsInt
        {
            get { return m_iAddressType; }
            set { m_iAddressType = value; }
        }
        /// <summary>
        /// Casts between EQACFlags and the stored uint, so combined bits pass through unchanged in
        /// both directions; Flags_getAsInt serializes the same bits as a number.
        /// </summary>
        [XmlIgnore]
        public EQACFlags Flags
        {
            get { return (EQACFlags)m_iFlags; }
            set { m_iFlags = (uint)value; }
        }
        [XmlElement("Flags")]
        public uint Flags_getAsInt
        {
            get { return m_iFlags; }
            set { m_iFlags = value; }
        }
        /// <summary>
        /// Works like AddressType: CountryID_getAsInt writes the country as an integer under
        /// "CountryID", and both views share m_iCountryID.
        /// </summary>
        [XmlIgnore]
        public EQATCountryCode CountryID
        {
            get { return (EQATCountryCode)m_iCountryID; }
            set { m_iCountryID = (int)value; }
        }
        [XmlElement("CountryID")]
        public int CountryID_getAsInt
        {
            get { return m_iCountryID; }
            set { m_iCountryID = value; }
        }

        /// <summary>
        /// RegionID and LanguageID have no enum view, so they are serialized directly as integers
        /// under their own names.
        /// </summary>
        public int RegionID
        {
            get { return m_iRegionID; }
            set { m_iRegionID = value; }
        }

        public int LanguageID
        {
            get { return m_iLanguageID; }
            set { m_iLanguageID = value; }
        }
        /// <summary>
        /// The same enum and integer pairing as AddressType; XML gets the number under "CodePage".
        /// </summary>
        [XmlIgnore]
        public EQATCodePage CodePage
        {
            get { return (EQATCodePage)m_iCodePage; }
            set { m_iCodePage = (int)value; }
        }
        [XmlElement("CodePage")]
        public int CodePage_getAsInt
        {
            get { return m_iCodePage; }
            set { m_iCodePage = value; }
        }
        public int HouseNo
        {
            get { return m_iHouseNo; }
            set { m_iHouseNo = value; }
        }
        public int HouseNoStart
        {
            get { return m_iHouseNoStart; }
            set { m_iHouseNoStart = value; }
        }
        public int HouseNoEnd
        {
            get { return m_iHouseNoEnd; }
            set { m_iHouseNoEnd = value; }
        }
        public string Country
        {
            get { return m_szCountry; }
            set { m_szCountry = value; }
        }
        public string Region
        {
            get { return m_szRegion; }
            set { m_szRegion = value; }
        }
        public string ZIP
        {
            get { return m_szZIP; }
            set { m_szZIP = value; }
        }
        public string City
        {
            get { return m_szCity; }
            set { m_szCity = value; }
        }
        public string CityExt
        {
            get { return m_szCityExt; }
            set { m_szCityExt = value; }
        }
        public string ShortCity
        {
            get { return m_szShortCity; }
            set { m_szShortCity = value; }
        }
        public string OldCity
        {
            get { return m_szOldCity; }
            set { m_szOldCity = value; }
        }
        public string OldCityExt
        {
            get { return m_szOldCityExt; }
            set { m_szOldCityExt = value; }
        }
        public string District
        {
            get { return m_szDistrict; }
            set { m_szDistrict = value; }
        }
        public string Street
        {
            get { return m_szStreet; }
            set { m_szStreet = value; }
        }
        public string ShortStreet
        {
            get { return m_szShortStreet; }
            set { m_szShortStreet = value; }
        }
        public string OldStreet
        {
            get { return m_szOldStreet; }
            set { m_szOldStreet = value; }
        }
        public string HouseExt
        {
            get { return m_szHouseExt; }
            set { m_szHouseExt = value; }
        }
        public string HouseExtStart
        {
            get { return m_szHouseExtStart; }
            set { m_szHouseExtStart = value; }
        }
        public string HouseExtEnd
        {
            get { return m_szHouseExtEnd; }
            set { m_szHouseExtEnd = value; }
        }
        /// <summary>
        /// Sets every integer to 0 and every string to "". A default-constructed QACADDRESS holds
        /// null strings, so after Clear the string getters return empty strings instead of null.
        /// Any field added to the struct must also be reset here, or it keeps its old value.
        /// </summary>
        public void Clear()
        {
            m_iFlags = 0;
            m_iAddressType = 0;
            m_iCountryID = 0;
            m_iCodePage = 0;
            m_iHouseNo = 0;
            m_iHouseNoEnd = 0;
            m_iHouseNoStart = 0;
            m_iLanguageID = 0;
            m_iRegionID = 0;
            m_szCity = "";
            m_szCityExt = "";
            m_szCountry = "";
            m_szDistrict = "";
            m_szHouseExt = "";
            m_szHouseExtEnd = "";
            m_szHouseExtStart = "";
            m_szOldCity = "";
            m_szOldCityExt = "";
            m_szOldStreet = "";
            m_szRegion = "";
            m_szShortCity = "";
            m_szShortStreet = "";
            m_szStreet = "";
            m_szZIP = "";
        }
    }
    /// <summary>
    /// The address is embedded inline, so the company name buffer (COMPANYNAMELEN + 1 = 160 bytes)
    /// begins directly after the whole address record. StreetAddress returns a copy: to change one
    /// of its fields, read it, modify the copy and assign it back.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct QACCOMPANYDATA
    {
        private QACADDRESS m_oStreetAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.COMPANYNAMELEN + 1)]
        private string m_szCompanyName;

        public QACADDRESS StreetAddress
        {
            get { return m_oStreetAddress; }
            set { m_oStreetAddress = value; }
        }
        public string CompanyName
        {
            get { return m_szCompanyName; }
            set { m_szCompanyName = value; }
        }
    }
    /// <summary>
    /// Six 4-byte integers (24 bytes) followed by three 40-byte user string buffers give a 144-byte
    /// record with Pack = 1.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct QACCITYUSERDATA
    {
        private int m_iUserCityID;
        private int m_iStatisticalCode;
        private int m_iTelephoneCode;
        private int m_iUserNumValue1;
        private int m_iUserNumValue2;
        private int m_iUserNumValue3;

        /// <summary>
        /// USERSTRLEN 39 plus the terminator gives 40 bytes per user string. The same size is used
        /// in all three user-data structs.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.USERSTRLEN + 1)]
        private string m_szUserStrValue1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.USERSTRLEN + 1)]
        private string m_szUserStrValue2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.USERSTRLEN + 1)]
        private string m_szUserStrValue3;

        public int UserCityID
        {
            get { return m_iUserCityID; }
            set { m_iUserCityID = value; }
        }
        public int StatisticalCode
        {
            get { return m_iStatisticalCode; }
            set { m_iStatisticalCode = value; }
        }
        public int TelephoneCode
        {
            get { return m_iTelephoneCode; }
            set { m_iTelephoneCode = value; }
        }
        public int UserNumValue1
        {
            get { return m_iUserNumValue1; }
            set { m_iUserNumValue1 = value; }
        }
        public int UserNumValue2
        {
            get { return m_iUserNumValue2; }
            set { m_iUserNumValue2 = value; }
        }
        public int UserNumValue3
        {
            get { return m_iUserNumValue3; }
            set { m_iUserNumValue3 = value; }
        }
        public string UserStrValue1
        {
            get { return m_szUserStrValue1; }
            set { m_szUserStrValue1 = value; }
        }
        public string UserStrValue2
        {
            get { return m_szUserStrValue2; }
            set { m_szUserStrValue2 = value; }
        }
        public string UserStrValue3
        {
            get { return m_szUserStrValue3; }
            set { m_szUserStrValue3 = value; }
        }
    }
    /// <summary>
    /// Nine integers (36 bytes) plus three 40-byte buffers give 156 bytes.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct QACZIPCITYUSERDATA
    {
        private int m_iUserZIPCityID;
        private int m_iStatisticalCode;
        /// <summary>
        /// PostalCode, PackagesCenter, LettersCenter and DiscountRegion carry the same names and
        /// int type as the four fields of QACWSPostalData.
        /// </summary>
        private int m_iPostalCode;
        private int m_iPackagesCenter;
        private int m_iLettersCenter;
        private int m_iDiscountRegion;
        private int m_iUserNumValue1;
        private int m_iUserNumValue2;
        private int m_iUserNumValue3;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.USERSTRLEN + 1)]
        private string m_szUserStrValue1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.USERSTRLEN + 1)]
        private string m_szUserStrValue2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.USERSTRLEN + 1)]
        private string m_szUserStrValue3;

        public int UserZIPCityID
        {
            get { return m_iUserZIPCityID; }
            set { m_iUserZIPCityID = value; }
        }
        public int StatisticalCode
        {
            get { return m_iStatisticalCode; }
            set { m_iStatisticalCode = value; }
        }
        public int PostalCode
        {
            get { return m_iPostalCode; }
            set { m_iPostalCode = value; }
        }
        public int PackagesCenter
        {
            get { return m_iPackagesCenter; }
            set { m_iPackagesCenter = value; }
        }
        public int LettersCenter
        {
            get { return m_iLettersCenter; }
            set { m_iLettersCenter = value; }
        }
        public int DiscountRegion
        {
            get { return m_iDiscountRegion; }
            set { m_iDiscountRegion = value; }
        }
        public int UserNumValue1
        {
            get { return m_iUserNumValue1; }
            set { m_iUserNumValue1 = value; }
        }
        public int UserNumValue2
        {
            get { return m_iUserNumValue2; }
            set { m_iUserNumValue2 = value; }
        }
        public int UserNumValue3
        {
            get { return m_iUserNumValue3; }
            set { m_iUserNumValue3 = value; }
        }
        public string UserStrValue1
        {
            get { return m_szUserStrValue1; }
            set { m_szUserStrValue1 = value; }
        }
        public string UserStrValue2
        {
            get { return m_szUserStrValue2; }
            set { m_szUserStrValue2 = value; }
        }
        public string UserStrValue3
        {
            get { return m_szUserStrValue3; }
            set { m_szUserStrValue3 = value; }
        }
    }
    /// <summary>
    /// Seven integers (28 bytes) plus three 40-byte buffers give 148 bytes.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct QACSTREETUSERDATA
    {
        private int m_iUserAddressID;
        private int m_iUserStreetSegmentID;
        private int m_iStatisticalCode;
        private int m_iPostalCode;
        private int m_iUserNumValue1;
        private int m_iUserNumValue2;
        private int m_iUserNumValue3;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.USERSTRLEN + 1)]
        private string m_szUserStrValue1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.USERSTRLEN + 1)]
        private string m_szUserStrValue2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.USERSTRLEN + 1)]
        private string m_szUserStrValue3;

        public int UserAddressID
        {
            get { return m_iUserAddressID; }
            set { m_iUserAddressID = value; }
        }
        public int UserStreetSegmentID
        {
            get { return m_iUserStreetSegmentID; }
            set { m_iUserStreetSegmentID = value; }
        }
        public int StatisticalCode
        {
            get { return m_iStatisticalCode; }
            set { m_iStatisticalCode = value; }
        }
        public int PostalCode
        {
            get { return m_iPostalCode; }
            set { m_iPostalCode = value; }
        }
        public int UserNumValue1
        {
            get { return m_iUserNumValue1; }
            set { m_iUserNumValue1 = value; }
        }
        public int UserNumValue2
        {
            get { return m_iUserNumValue2; }
            set { m_iUserNumValue2 = value; }
        }
        public int UserNumValue3
        {
            get { return m_iUserNumValue3; }
            set { m_iUserNumValue3 = value; }
        }
        public string UserStrValue1
        {
            get { return m_szUserStrValue1; }
            set { m_szUserStrValue1 = value; }
        }
        public string UserStrValue2
        {
            get { return m_szUserStrValue2; }
            set { m_szUserStrValue2 = value; }
        }
        public string UserStrValue3
        {
            get { return m_szUserStrValue3; }
            set { m_szUserStrValue3 = value; }
        }
    }
    /// <summary>
    /// The twelve leading integers take bytes 0 to 47. The 256-byte region block follows, then the
    /// 256-byte database name, with no padding in between.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct QACDATABASEINFO
    {
        private int m_iCountryID;
        private int m_iLanguageID;
        private int m_iInstanceID;
        private int m_iMetrics;
        private int m_iCreationDate;
        private int m_iCreationTime;
        private int m_iZIPCount;
        private int m_iCityCount;
        private int m_iStreetCount;
        private int m_iPostBoxCount;
        private int m_iCompanyCount;
        /// <summary>
        /// RegionCount is a separate integer; nothing in this struct ties it to how many of the 64
        /// region slots are filled.
        /// </summary>
        private int m_iRegionCount;

        /// <summary>
        /// ByValArray embeds exactly 64 integers in the record instead of a pointer. The struct
        /// does not allocate the array, so a default instance holds null here until Regions is
        /// assigned.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = QACCommon.MAX_DB_REGIONS)]
        private int[] m_aRegions;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.DATABASENAMELEN + 1)]
        private string m_szDatabaseName;

        /// <summary>
        /// Same pairing as in QACADDRESS: the XML stores the integer under "CountryID", and both
        /// properties share m_iCountryID.
        /// </summary>
        [XmlIgnore]
        public EQATCountryCode CountryID
        {
            get { return (EQATCountryCode)m_iCountryID; }
            set { m_iCountryID = (int)value; }
        }
        [XmlElement("CountryID")]
        public int CountryID_getAsInt
        {
            get { return m_iCountryID; }
            set { m_iCountryID = value; }
        }
        public int LanguageID
        {
            get { return m_iLanguageID; }
            set { m_iLanguageID = value; }
        }
        public int InstanceID
        {
            get { return m_iInstanceID; }
            set { m_iInstanceID = value; }
        }
        public int Metrics
        {
            get { return m_iMetrics; }
            set { m_iMetrics = value; }
        }
        public int CreationDate
        {
            get { return m_iCreationDate; }
            set { m_iCreationDate = value; }
        }
        public int CreationTime
        {
            get { return m_iCreationTime; }
            set { m_iCreationTime = value; }
        }
        public int ZIPCount
        {
            get { return m_iZIPCount; }
            set { m_iZIPCount = value; }
        }
        public int CityCount
        {
            get { return m_iCityCount; }
            set { m_iCityCount = value; }
        }
        public int StreetCount
        {
            get { return m_iStreetCount; }
            set { m_iStreetCount = value; }
        }
        public int PostBoxCount
        {
            get { return m_iPostBoxCount; }
            set { m_iPostBoxCount = value; }
        }
        public int CompanyCount
        {
            get { return m_iCompanyCount; }
            set { m_iCompanyCount = value; }
        }
        public int RegionCount
        {
            get { return m_iRegionCount; }
            set { m_iRegionCount = value; }
        }
        /// <summary>
        /// Returns the array reference itself. Arrays are reference types, so editing elements
        /// through this getter, or through any copy of the struct, changes the one shared array.
        /// </summary>
        public int[] Regions
        {
            get { return m_aRegions; }
            set { m_aRegions = value; }
        }
        public string DatabaseName
        {
            get { return m_szDatabaseName; }
            set { m_szDatabaseName = value; }
        }
    }

    /// <summary>
    /// The strings start after the window handle and three integers, so their offsets depend on the
    /// handle's size.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct QACDIALOGINFO
    {
        /// <summary>
        /// IntPtr is 4 bytes in a 32-bit process and 8 bytes in a 64-bit one. With Pack = 1,
        /// m_iStyle therefore sits at offset 4 or 8, and every later field shifts with it.
        /// </summary>
        private IntPtr m_hParentWindow;
        private int m_iStyle;
        private int m_iShowingMode;
        private int m_iDialogResult;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.DIALOG_FILENAMELEN + 1)]
        private string m_szFileName; // path to file where record is expected to be added
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.DIALOG_ADDRESSIDLEN + 1)]
        private string m_szAddressID; // unique address identifier
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = QACCommon.DIALOG_RECIPIENTNAMELEN + 1)]
        private string m_szRecipientName;// recipient name

        public IntPtr ParentWindow
        {
            get { return m_hParentWindow; }
            set { m_hParentWindow = value; }
        }
        /// <summary>
        /// Unlike QACADDRESS, these enum properties have no integer twin and no XmlIgnore; each
        /// casts straight to and from its int field.
        /// </summary>
        public EQACDialogStyle Style
        {
            get { return (EQACDialogStyle)m_iStyle; }
            set { m_iStyle = (int)value; }
        }
        public EQACDialogShowMode ShowingMode
        {
            get { return (EQACDialogShowMode)m_iShowingMode; }
            set { m_iShowingMode = (int)value; }
        }
        public EQACDialogResult DialogResult
        {
            get { return (EQACDialogResult)m_iDialogResult; }
            set { m_iDialogResult = (int)value; }
        }
        public string FileName
        {
            get { return m_szFileName; }
            set { m_szFileName = value; }
        }
        public string AddressID
        {
            get { return m_szAddressID; }
            set { m_szAddressID = value; }
        }
        public string RecipientName
        {
            get { return m_szRecipientName; }
            set { m_szRecipientName = value; }
        }
    }

    /// <summary>
    /// Not marked Serializable, unlike the other structs. With CharSet.Ansi each char field
    /// marshals as a single byte, so the four correction values fill bytes 0 to 3 and the reserve
    /// follows at offset 4, for a 20-byte record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct QACEXTENDEDDATA
    {        
        private char m_cCorrectionLevel;
        private char m_cZIPCorrection;
        private char m_cCityCorrection;
        private char m_cStreetCorrection;

        /// <summary>
        /// Has no property; it holds space in the layout and takes up to 15 characters plus the
        /// terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        private string m_sReserve;

        public char CorrectionLevel
        {
            get { return m_cCorrectionLevel; }
            set { m_cCorrectionLevel = value; }
        }
        public char ZIPCorrection
        {
            get { return m_cZIPCorrection; }
            set { m_cZIPCorrection = value; }
        }
        public char CityCorrection
        {
            get { return m_cCityCorrection; }
            set { m_cCityCorrection = value; }
        }
        public char StreetCorrection
        {
            get { return m_cStreetCorrection; }
            set { m_cStreetCorrection = value; }
        }
    }

    /// <summary>
    /// The public field holds the address by value, so obj.Address.City can be assigned in place,
    /// which is not possible through the StreetAddress property of QACCOMPANYDATA.
    /// </summary>
    [Serializable]
    public class QACWSAddressAndStatus
    {
        public QACADDRESS Address;
        public int Status;
    }
    /// <summary>
    /// Pairs a by-value address with an integer similarity score; the class does not limit the
    /// score's range.
    /// </summary>
    [Serializable]
    public class QACWSAddressAndSimilarity
    {
        public QACADDRESS Address;
        public int Similarity;
    }
    /// <summary>
    /// Carries only the two integers and no address data.
    /// </summary>
    [Serializable]
    public class QACWSAddressCountAndStatus
    {
        public int AddressesCount;
        public int Status;
    }

    /// <summary>
    /// Holds three user-data records by value; assigning one of these fields copies the whole
    /// struct, strings included.
    /// </summary>
    [Serializable]
    public class QACWSUserData
    {
        public QACCITYUSERDATA CityData;
        public QACZIPCITYUSERDATA ZIPCityData;
        public QACSTREETUSERDATA StreetData;
    }

    /// <summary>
    /// Carries the four postal integers without the user values of QACZIPCITYUSERDATA.
    /// </summary>
    [Serializable]
    public class QACWSPostalData
    {
        public int PostalCode;
        public int PackagesCenter;
        public int LettersCenter;
        public int DiscountRegion;
    }

    /// <summary>
    /// Code and Parity are plain strings with no marshaling attributes, so no length limit is
    /// enforced on them here.
    /// </summary>
    [Serializable]
    public class QACWSCodeAndParity
    {
        public string Code;
        public string Parity;
    }
}
