namespace beltavia.garmebex
{
#region Enums
  ////////////////////////////////////////////////////////////////////////////////
  ///
  /// EQATLanguage enum
  ///
  /// @package    qow3
  /// @since      06.09.05
  public enum EQATLanguage {
    UNKNOWN                = 0x00000000,
    SWISS                  = 0x00000048,
    GERMAN                 = 0x00000065,
    ENGLISH                = 0x0000008e,
    FRENCH                 = 0x000000b2,
    ITALIAN                = 0x00000114,
    LUXEMBOURG             = 0x00000175
  };

  ////////////////////////////////////////////////////////////////////////////////
  ///
  /// EQATCountryCode enum
  ///
  /// @package    qow3
  /// @since      06.09.05
  public enum EQATCountryCode { 
    /// <summary>
    /// Unknown country code
    /// </summary>
    UNKNOWN = 0,
    /// <summary>
    /// Afghanistan
    /// </summary>
    AFGHANISTAN = 4,
    /// <summary>
    /// Albania
    /// </summary>
    ALBANIA = 8,
    /// <summary>
    /// Algeria
    /// </summary>
    ALGERIA = 12,
    /// <summary>
    /// American Samoa
    /// </summary>
    AMERICAN_SAMOA = 16,
    /// <summary>
    /// Andorra
    /// </summary>
    ANDORRA = 20,
    /// <summary>
    /// Angola
    /// </summary>
    ANGOLA = 24,
    /// <summary>
    /// Anguilla
    /// </summary>
    ANGUILLA = 660,
    /// <summary>
    /// Antarctica
    /// </summary>
    ANTARCTICA = 10,
    /// <summary>
    /// Antigua and Barbuda
    /// </summary>
    ANTIGUA_AND_BARBUDA = 28,
    /// <summary>
    /// Argentina
    /// </summary>
    ARGENTINA = 32,
    /// <summary>
    /// Armenia
    /// </summary>
    ARMENIA = 51,     
    /// <summary>
    /// Aruba
    /// </summary>
    ARUBA = 533,
    /// <summary>
    /// Australia
    /// </summary>
    AUSTRALIA = 36,
    /// <summary>
    /// Austria
    /// </summary>
    AUSTRIA = 40,
    /// <summary>
    /// Azerbaijan
    /// </summary>
    AZERBAIJAN = 31,
    /// <summary>
    /// Bahamas
    /// </summary>
    BAHAMAS = 44,
    /// <summary>
    /// Bahrain
    /// </summary>
    BAHRAIN = 48,
    /// <summary>
    /// Bangladesh
    /// </summary>
    BANGLADESH = 50,
    /// <summary>
    /// Barbados
    /// </summary>
    BARBADOS = 52,
    /// <summary>
    /// Belarus
    /// </summary>
    BELARUS = 112,
    /// <summary>
    /// Belgium
    /// </summary>
    BELGIUM = 56,
    /// <summary>
    /// Belize
    /// </summary>
    BELIZE = 84,
    /// <summary>
    /// Benin
    /// </summary>
    BENIN = 204,
    /// <summary>
    /// Bermuda
    /// </summary>
    BERMUDA = 60,
    /// <summary>
    /// Bhutan
    /// </summary>
    BHUTAN = 64,
    /// <summary>
    /// Bolivia
    /// </summary>
    BOLIVIA = 68,
    /// <summary>
    /// Bosnia and Herzegovina
    /// </summary>
    BOSNIA_AND_HERZEGOVINA = 70,
    /// <summary>
    /// Botswana
    /// </summary>
    BOTSWANA = 72,
    /// <summary>
    /// Bouvet Island
    /// </summary>
    BOUVET_ISLAND = 74,
    /// <summary>
    /// Brazil
    /// </summary>
    BRAZIL = 76,
    /// <summary>
    /// British Indian Ocean Territory
    /// </summary>
    BRITISH_INDIAN_OCEAN_TERRITORY = 86,
    /// <summary>
    /// Brunei Darussalam
    /// </summary>
    BRUNEI_DARUSSALAM = 96,
    /// <summary>
    /// Bulgaria
    /// </summary>
    BULGARIA = 100,
    /// <summary>
    /// Burkina Faso
    /// </summary>
    BURKINA_FASO = 854,
    /// <summary>
    /// Burundi
    /// </summary>
    BURUNDI = 108,
    /// <summary>
    /// Cambodia
    /// </summary>
    CAMBODIA = 116,
    /// <summary>
    /// Cameroon
    /// </summary>
    CAMEROON = 120,
    /// <summary>
    /// Canada
    /// </summary>
    CANADA = 124,
    /// <summary>
    /// Cape Verde
    /// </summary>
    CAPE_VERDE = 132,
    /// <summary>
    /// Cayman Islands
    /// </summary>
    CAYMAN_ISLANDS = 136,
    /// <summary>
    /// Central African Republic
    /// </summary>
    CENTRAL_AFRICAN_REPUBLIC = 140,
    /// <summary>
    /// Chad
    /// </summary>
    CHAD = 148,
    /// <summary>
    /// Chile
    /// </summary>
    CHILE = 152,
    /// <summary>
    /// China
    /// </summary>
    CHINA = 156,
    /// <summary>
    /// Christmas Island
    /// </summary>
    CHRISTMAS_ISLAND = 162,
    /// <summary>
    /// Cocos (Keeling) Islands
    /// </summary>
    COCOS_ISLANDS = 166,
    /// <summary>
    /// Colombia
    /// </summary>
    COLOMBIA = 170,
    /// <summary>
    /// Comoros
    /// </summary>
    COMOROS = 174,
    /// <summary>
    /// Congo
    /// </summary>
    CONGO = 178,
    /// <summary>
    /// Congo, the Democratic Republic of the
    /// </summary>
    DEMOCRATIC_REPUBLIC_OF_CONGO = 180,
    /// <summary>
    /// Cook Islands
    /// </summary>
    COOK_ISLANDS = 184,
    /// <summary>
    /// Costa Rica
    /// </summary>
    COSTA_RICA = 188,
    /// <summary>
    /// Côte d'Ivoire (Ivory Coast)
    /// </summary>
    COTE_D_IVOIRE = 384,
    /// <summary>
    /// Croatia (local name: Hrvatska)
    /// </summary>
    CROATIA = 191,
    /// <summary>
    /// Cuba
    /// </summary>
    CUBA = 192,
    /// <summary>
    /// Cyprus
    /// </summary>
    CYPRUS = 196,
    /// <summary>
    /// Czech Republic
    /// </summary>
    CZECH_REPUBLIC = 203,
    /// <summary>
    /// Denmark
    /// </summary>
    DENMARK = 208,
    /// <summary>
    /// Djibouti
    /// </summary>
    DJIBOUTI = 262,
    /// <summary>
    /// Dominica
    /// </summary>
    DOMINICA = 212,
    /// <summary>
    /// Dominican Republic
    /// </summary>
    DOMINICAN_REPUBLIC = 214,
    /// <summary>
    /// East Timor
    /// </summary>
    EAST_TIMOR = 626,
    /// <summary>
    /// Ecuador
    /// </summary>
    ECUADOR = 218,
    /// <summary>
    /// Egypt
    /// </summary>
    EGYPT = 818,
    /// <summary>
    /// El Salvador
    /// </summary>
    EL_SALVADOR = 222,
    /// <summary>
    /// Equatorial Guinea
    /// </summary>
    EQUATORIAL_GUINEA = 226,
    /// <summary>
    /// Eritrea
    /// </summary>
    ERITREA = 232,
    /// <summary>
    /// Estonia
    /// </summary>
    ESTONIA = 233,
    /// <summary>
    /// Ethiopia
    /// </summary>
    ETHIOPIA = 231,
    /// <summary>
    /// Falkland Islands (Malvinas)
    /// </summary>
    FALKLAND_ISLANDS = 238,
    /// <summary>
    /// Faroe Islands
    /// </summary>
    FAROE_ISLANDS = 234,
    /// <summary>
    /// Fiji
    /// </summary>
    FIJI = 242,
    /// <summary>
    /// Finland
    /// </summary>
    FINLAND = 246,
    /// <summary>
    /// France
    /// </summary>
    FRANCE = 250,
    /// <summary>
    /// France, Metropolitan
    /// </summary>
    METROPOLITAN_FRANCE = 249,
    /// <summary>
    /// French Guiana
    /// </summary>
    FRENCH_GUIANA = 254,
    /// <summary>
    /// French Polynesia
    /// </summary>
    FRENCH_POLYNESIA = 258,
    /// <summary>
    /// French Southern Territories
    /// </summary>
    FRENCH_SOUTHERN_TERRITORIES = 260,
    /// <summary>
    /// Gabon
    /// </summary>
    GABON = 266,
    /// <summary>
    /// Gambia
    /// </summary>
    GAMBIA = 270,
    /// <summary>
    /// Georgia
    /// </summary>
    GEORGIA = 268,
    /// <summary>
    /// Germany
    /// </summary>
    GERMANY = 276,
    /// <summary>
    /// Ghana
    /// </summary>
    GHANA = 288,
    /// <summary>
    /// Gibraltar
    /// </summary>
    GIBRALTAR = 292,
    /// <summary>
    /// Greece
    /// </summary>
    GREECE = 300,
    /// <summary>
    /// Greenland
    /// </summary>
    GREENLAND = 304,
    /// <summary>
    /// Grenada
    /// </summary>
    GRENADA = 308,
    /// <summary>
    /// Guadeloupe
    /// </summary>
    GUADELOUPE = 312,
    /// <summary>
    /// Guam
    /// </summary>
    GUAM = 316,
    /// <summary>
    /// Guatemala
    /// </summary>
    GUATEMALA = 320,
    /// <summary>
    /// Guinea
    /// </summary>
    GUINEA = 324, 
    /// <summary>
    /// Guinea-Bissau
    /// </summary>
    GUINEA_BISSAU = 624,
    /// <summary>
    /// Guyana
    /// </summary>
    GUYANA = 328,
    /// <summary>
    /// Haiti
    /// </summary>
    HAITI = 332,
    /// <summary>
    /// Heard and Mc Donald Islands
    /// </summary>
    HEARD_AND_MC_DONALD_ISLANDS = 334,
    /// <summary>
    /// Holy See (Vatican City State)
    /// </summary>
    VATICAN = 336,
    /// <summary>
    /// Honduras
    /// </summary>
    HONDURAS = 340,
    /// <summary>
    /// Hong Kong
    /// </summary>
    HONG_KONG = 344,
    /// <summary>
    /// Hungary
    /// </summary>
    HUNGARY = 348,
    /// <summary>
    /// Iceland
    /// </summary>
    ICELAND = 352,
    /// <summary>
    /// India
    /// </summary>
    INDIA = 356,
    /// <summary>
    /// Indonesia
    /// </summary>
    INDONESIA = 360,
    /// <summary>
    /// Iran (Islamic Republic of)
    /// </summary>
    IRAN = 364,
    /// <summary>
    /// Iraq
    /// </summary>
    IRAQ = 368,
    /// <summary>
    /// Ireland
    /// </summary>
    IRELAND = 372,
    /// <summary>
    /// Israel
    /// </summary>
    ISRAEL = 376,
    /// <summary>
    /// Italy
    /// </summary>
    ITALY = 380,
    /// <summary>
    /// Jamaica
    /// </summary>
    JAMAICA = 388,
    /// <summary>
    /// Japan
    /// </summary>
    JAPAN = 392,
    /// <summary>
    /// Jordan
    /// </summary>
    JORDAN = 400,
    /// <summary>
    /// Kazakhstan
    /// </summary>
    KAZAKHSTAN = 398,
    /// <summary>
    /// Kenya
    /// </summary>
    KENYA = 404,
    /// <summary>
    /// Kiribati
    /// </summary>
    KIRIBATI = 296,
    /// <summary>
    /// Democratic People's Republic of Korea (North Korea)
    /// </summary>
    NORTHERN_KOREA = 408,
    /// <summary>
    /// Republic of Korea (South Korea)
    /// </summary>
    SOUTHERN_KOREA = 410,
    /// <summary>
    /// Kuwait
    /// </summary>
    KUWAIT = 414,
    /// <summary>
    /// Kyrgyzstan
    /// </summary>
    KYRGYZSTAN = 417,
    /// <summary>
    /// Lao People's Democratic Republic
    /// </summary>
    LAO = 418,
    /// <summary>
    /// Latvia
    /// </summary>
    LATVIA = 428,
    /// <summary>
    /// Lebanon
    /// </summary>
    LEBANON = 422,
    /// <summary>
    /// Lesotho
    /// </summary>
    LESOTHO = 426,
    /// <summary>
    /// Liberia
    /// </summary>
    LIBERIA = 430,
    /// <summary>
    /// Libyan Arab Jamahiriya
    /// </summary>
    LIBYA = 434,
    /// <summary>
    /// Liechtenstein
    /// </summary>
    LIECHTENSTEIN = 438,
    /// <summary>
    /// Lithuania
    /// </summary>
    LITHUANIA = 440,
    /// <summary>
    /// Luxembourg
    /// </summary>
    LUXEMBOURG = 442,
    /// <summary>
    /// Macau
    /// </summary>
    MACAU = 446,
    /// <summary>
    /// Macedonia, the Former Yugoslav Republic of
    /// </summary>
    MACEDONIA = 807,
    /// <summary>
    /// Madagascar
    /// </summary>
    MADAGASCAR = 450,
    /// <summary>
    /// Malawi
    /// </summary>
    MALAWI = 454,
    /// <summary>
    /// Malaysia
    /// </summary>
    MALAYSIA = 458,
    /// <summary>
    /// Maldives
    /// </summary>
    MALDIVES = 462,
    /// <summary>
    /// Mali
    /// </summary>
    MALI = 466,
    /// <summary>
    /// Malta
    /// </summary>
    MALTA = 470,
    /// <summary>
    /// Marshall Islands
    /// </summary>
    MARSHALL_ISLANDS = 584,
    /// <summary>
    /// Martinique
    /// </summary>
    MARTINIQUE = 474,
    /// <summary>
    /// Mauritania
    /// </summary>
    MAURITANIA = 478,
    /// <summary>
    /// Mauritius
    /// </summary>
    MAURITIUS = 480,
    /// <summary>
    /// Mayotte
    /// </summary>
    MAYOTTE = 175,
    /// <summary>
    /// Mexico
    /// </summary>
    MEXICO = 484,
    /// <summary>
    /// Micronesia
    /// </summary>
    MICRONESIA = 583,
    /// <summary>
    /// Moldova
    /// </summary>
    MOLDOVA = 498,
    /// <summary>
    /// Monaco
    /// </summary>
    MONACO = 492,
    /// <summary>
    /// Mongolia
    /// </summary>
    MONGOLIA = 496,
    /// <summary>
    /// Montserrat
    /// </summary>
    MONTSERRAT = 500,
    /// <summary>
    /// Morocco
    /// </summary>
    MOROCCO = 504,
    /// <summary>
    /// Mozambique
    /// </summary>
    MOZAMBIQUE = 508, 
    /// <summary>
    /// Myanmar
    /// </summary>
    MYANMAR = 104,
    /// <summary>
    /// Namibia
    /// </summary>
    NAMIBIA = 516,
    /// <summary>
    /// Nauru
    /// </summary>
    NAURU = 520,
    /// <summary>
    /// Nepal
    /// </summary>
    NEPAL = 524,
    /// <summary>
    /// Netherlands
    /// </summary>
    NETHERLANDS = 528,
    /// <summary>
    /// Netherlands Antilles
    /// </summary>
    NETHERLANDS_ANTILLES = 530,
    /// <summary>
    /// New Caledonia
    /// </summary>
    NEW_CALEDONIA = 540,
    /// <summary>
    /// New Zealand
    /// </summary>
    NEW_ZEALAND = 554,
    /// <summary>
    /// Nicaragua
    /// </summary>
    NICARAGUA = 558,
    /// <summary>
    /// Niger
    /// </summary>
    NIGER = 562,
    /// <summary>
    /// Nigeria
    /// </summary>
    NIGERIA = 566,
    /// <summary>
    /// Niue
    /// </summary>
    NIUE = 570,
    /// <summary>
    /// Norfolk Island
    /// </summary>
    NORFOLK_ISLAND = 574,
    /// <summary>
    /// Northern Mariana Islands
    /// </summary>
    NORTHERN_MARIANA_ISLANDS = 580,
    /// <summary>
    /// Norway
    /// </summary>
    NORWAY = 578,
    /// <summary>
    /// Oman
    /// </summary>
    OMAN = 512,
    /// <summary>
    /// Pakistan
    /// </summary>
    PAKISTAN = 586,
    /// <summary>
    /// Palau
    /// </summary>
    PALAU = 585,
    /// <summary>
    /// Palestinian Territory
    /// </summary>
    PALESTINE = 275,
    /// <summary>
    /// Panama
    /// </summary>
    PANAMA = 591, 
    /// <summary>
    /// Papua New Guinea
    /// </summary>
    PAPUA_NEW_GUINEA = 598,
    /// <summary>
    /// Paraguay
    /// </summary>
    PARAGUAY = 600,
    /// <summary>
    /// Peru
    /// </summary>
    PERU = 604,
    /// <summary>
    /// Philippines
    /// </summary>
    PHILIPPINES = 608,
    /// <summary>
    /// Pitcairn
    /// </summary>
    PITCAIRN = 612,
    /// <summary>
    /// Poland
    /// </summary>
    POLAND = 616,
    /// <summary>
    /// Portugal
    /// </summary>
    PORTUGAL = 620,
    /// <summary>
    /// Puerto Rico
    /// </summary>
    PUERTO_RICO = 630,
    /// <summary>
    /// Qatar
    /// </summary>
    QATAR = 634,         
    /// <summary>
    /// Reunion
    /// </summary>
    REUNION = 638,
    /// <summary>
    /// Romania
    /// </summary>
    ROMANIA = 642,
    /// <summary>
    /// Russia
    /// </summary>
    RUSSIA = 643,
    /// <summary>
    /// Rwanda
    /// </summary>
    RWANDA = 646,
    /// <summary>
    /// Saint Kitts and Nevis
    /// </summary>
    SAINT_KITTS_AND_NEVIS = 659,
    /// <summary>
    /// Saint Lucia
    /// </summary>
    SAINT_LUCIA = 662,
    /// <summary>
    /// Saint Vincent and the Grenadines
    /// </summary>
    SAINT_VINCENT_AND_THE_GRENADINES = 670,
    /// <summary>
    /// Samoa
    /// </summary>
    SAMOA = 882,
    /// <summary>
    /// San Marino
    /// </summary>
    SAN_MARINO = 674,
    /// <summary>
    /// Sao Tome and Principe
    /// </summary>
    SAO_TOME_AND_PRINCIPE = 678,
    /// <summary>
    /// Saudi Arabia
    /// </summary>
    SAUDI_ARABIA = 682,
    /// <summary>
    /// Senegal
    /// </summary>
    SENEGAL = 686,
    /// <summary>
    /// Seychelles
    /// </summary>
    SEYCHELLES = 690,
    /// <summary>
    /// Sierra Leone
    /// </summary>
    SIERRA_LEONE = 694,
    /// <summary>
    /// Singapore
    /// </summary>
    SINGAPORE = 702,
    /// <summary>
    /// Slovakia
    /// </summary>
    SLOVAKIA = 703,  
    /// <summary>
    /// Slovenia
    /// </summary>
    SLOVENIA = 705,
    /// <summary>
    /// Solomon Islands
    /// </summary>
    SOLOMON_ISLANDS = 90,
    /// <summary>
    /// Somalia
    /// </summary>
    SOMALIA = 706,
    /// <summary>
    /// South Africa
    /// </summary>
    SOUTH_AFRICA = 710,
    /// <summary>
    /// South Georgia and the South Sandwich Islands
    /// </summary>
    SOUTH_GEORGIA_AND_SOUTH_SANDWICH_ISLANDS = 239,
    /// <summary>
    /// Spain
    /// </summary>
    SPAIN = 724,
    /// <summary>
    /// Sri Lanka
    /// </summary>
    SRI_LANKA = 144,
    /// <summary>
    /// St. Helena
    /// </summary>
    ST_HELENA = 654,
    /// <summary>
    /// St. Pierre and Miquelon
    /// </summary>
    ST_PIERRE_AND_MIQUELON = 666,
    /// <summary>
    /// Sudan
    /// </summary>
    SUDAN = 736,
    /// <summary>
    /// Suriname
    /// </summary>
    SURINAME = 740,
    /// <summary>
    /// Svalbard and Jan Mayen Islands
    /// </summary>
    SVALBARD_AND_JAN_MAYEN_ISLANDS = 744,
    /// <summary>
    /// Swaziland
    /// </summary>
    SWAZILAND = 748,
    /// <summary>
    /// Sweden
    /// </summary>
    SWEDEN = 752,
    /// <summary>
    /// Switzerland
    /// </summary>
    SWITZERLAND = 756,
    /// <summary>
    /// Syrian Arab Republic
    /// </summary>
    SYRIA = 760,
    /// <summary>
    /// Taiwan
    /// </summary>
    TAIWAN = 158,
    /// <summary>
    /// Tajikistan
    /// </summary>
    TAJIKISTAN = 762,
    /// <summary>
    /// Tanzania
    /// </summary>
    TANZANIA = 834,
    /// <summary>
    /// Thailand
    /// </summary>
    THAILAND = 764,
    /// <summary>
    /// Togo
    /// </summary>
    TOGO = 768,
    /// <summary>
    /// Tokelau
    /// </summary>
    TOKELAU = 772,
    /// <summary>
    /// Tonga
    /// </summary>
    TONGA = 776,
    /// <summary>
    /// Trinidad and Tobago
    /// </summary>
    TRINIDAD_AND_TOBAGO = 780,
    /// <summary>
    /// Tunisia
    /// </summary>
    TUNISIA = 788,
    /// <summary>
    /// Turkey
    /// </summary>
    TURKEY = 792,
    /// <summary>
    /// Turkmenistan
    /// </summary>
    TURKMENISTAN = 795,
    /// <summary>
    /// Turks and Caicos Islands
    /// </summary>
    TURKS_AND_CAICOS_ISLANDS = 796,
    /// <summary>
    /// Tuvalu
    /// </summary>
    TUVALU = 798,
    /// <summary>
    /// Uganda
    /// </summary>
    UGANDA = 800,
    /// <summary>
    /// Ukraine
    /// </summary>
    UKRAINE = 804,
    /// <summary>
    /// United Arab Emirates
    /// </summary>
    UNITED_ARAB_EMIRATES = 784,
    /// <summary>
    /// United Kingdom
    /// </summary>
    UNITED_KINGDOM = 826,
    /// <summary>
    /// United States
    /// </summary>
    UNITED_STATES = 840,
    /// <summary>
    /// United States Minor Outlying Islands
    /// </summary>
    UNITED_STATES_MINOR_OUTLYING_ISLANDS = 581,
    /// <summary>
    /// Uruguay
    /// </summary>
    URUGUAY = 858,
    /// <summary>
    /// Uzbekistan
    /// </summary>
    UZBEKISTAN = 860,
    /// <summary>
    /// Vanuatu
    /// </summary>
    VANUATU = 548,
    /// <summary>
    /// Venezuela
    /// </summary>
    VENEZUELA = 862,
    /// <summary>
    /// Viet Nam
    /// </summary>
    VIET_NAM = 704,
    /// <summary>
    /// British Virgin Islands
    /// </summary>
    BRITISH_VIRGIN_ISLANDS = 92,
    /// <summary>
    /// U.S. Virgin Islands
    /// </summary>
    US_VIRGIN_ISLANDS = 850,
    /// <summary>
    /// Wallis and Futuna Islands
    /// </summary>
    WALLIS_AND_FUTUNA_ISLANDS = 876,
    /// <summary>
    /// Western Sahara
    /// </summary>
    WESTERN_SAHARA = 732,
    /// <summary>
    /// Yemen
    /// </summary>
    YEMEN = 887,
    /// <summary>
    /// Yugoslavia
    /// </summary>
    YUGOSLAVIA = 891,
    /// <summary>
    /// Zambia
    /// </summary>
    ZAMBIA = 894,
    /// <summary>
    /// Zimbabwe 
    /// </summary>
    ZIMBABWE = 716
  };

  ////////////////////////////////////////////////////////////////////////////////
  ///
  /// EQATErrorCode enum
  ///
  /// @package    beltavia.qlibs
  /// @since      28.11.03
  public enum EQATErrorCode : uint { 
    /// <summary>
    /// The only zero code: every failure below has the top bit 0x80000000 set, so a failure check
    /// can be "code != OK" or the top bit, and a cast to int turns any failure negative.
    /// </summary>
    OK                        = 0x00000000,
    /// <summary>
    /// Codes whose low bits are all zero, like this one, head a group, and the members share the
    /// head's upper bits.
    /// </summary>
    GENERAL                   = 0x80000000,
    EXPIRED_VERSION           = 0x80000001,
    ACCESS_DENIED             = 0x80000002,
    /// <summary>
    /// MEMORY (0xC...) and FILE (0xA...) each carry a second high bit besides 0x80000000, so find
    /// the group by comparing the upper bits against the head value, not by testing one bit.
    /// </summary>
    MEMORY                    = 0xC0000000,
    GENERAL_MEMORY_ERROR      = 0xC0000001,
    CRITICAL_INTERNAL_ERROR   = 0xC0000002,
    NOT_ENOUGH_MEMORY         = 0xC0000003,
    OBJECT_NOT_INITIALIZED    = 0xC0000004,
    OBJECT_ALREADY_INITIALIZED= 0xC0000005,
    RANGE_ERROR               = 0xC0000006,
    ACCESS_VIOLATION          = 0xC0000007,
    /// <summary>
    /// File group: 0xA0000001 to 0xA000001F. A new file code must keep the 0xA0000000 prefix to
    /// stay in this group.
    /// </summary>
    FILE                      = 0xA0000000,
    GENERAL_FILE_ERROR        = 0xA0000001,
    RECORD_FORMAT_ERROR       = 0xA0000002,
    FIELD_FORMAT_ERROR        = 0xA0000003,
    FILE_FORMAT_ERROR         = 0xA0000004,
    UNKNOWN_FILE_FORMAT       = 0xA0000005,
    FILE_DOES_NOT_EXIST       = 0xA0000006,
    FILE_NAME_MISSED          = 0xA0000007,
    FILE_ALREADY_OPEN         = 0xA0000008,
    FILE_HAS_NOT_BEEN_OPEN    = 0xA0000009,
    FILE_HAS_NOT_BEEN_CLOSED  = 0xA000000A,
    CANNOT_CREATE_FILE        = 0xA000000B,
    CANNOT_OPEN_FILE          = 0xA000000C,
    CANNOT_MAP_FILE           = 0xA000000D,
    CANNOT_CLOSE_FILE         = 0xA000000E,
    FILE_READ_ERROR           = 0xA000000F,
    FILE_WRITE_ERROR          = 0xA0000010,
    FILE_ACCESS_ERROR         = 0xA0000011,
    INDEX_PARAMETERS_NOT_DEFINED = 0xA0000012,
    CRITICAL_SYSTEM_DATA_ERROR   = 0xA0000013,
    CANNOT_CREATE_DAO_DATABASE   = 0xA0000014,
    CANNOT_OPEN_DAO_DATABASE     = 0xA0000015,
    CANNOT_CREATE_DAO_TABLE      = 0xA0000016,
    CANNOT_OPEN_DAO_TABLE        = 0xA0000017,
    DAO_DATABASE_EDIT_ERROR      = 0xA0000018,
    DAO_DATABASE_APPEND_ERROR    = 0xA0000019,
    CRC_FILE_ERROR               = 0xA000001A,
    INI_FILE_SECTION_NOT_FOUND_OR_EMPTY = 0xA000001B,
    INI_FILE_KEY_NOT_DEFINED            = 0xA000001C,
    INI_FILE_DUPLICATED_SECTION         = 0xA000001D,
    INI_FILE_DUPLICATED_KEY             = 0xA000001E,
    INCOMPATIBLE_FILE_VERSION           = 0xA000001F,
    /// <summary>
    /// Conversion group, prefix 0x90000000.
    /// </summary>
    CONVERT                         = 0x90000000,
    GENERAL_CONVERT_ERROR           = 0x90000001,
    STRING_TO_NUMBER                = 0x90000002,
    DATA_FORMAT_ERROR               = 0x90000003,
    /// <summary>
    /// QAC group, prefix 0x88000000. QSERVER_ERROR (0x8C000000) shares the 0x08000000 bit and PARSE
    /// (0x04000000) shares the 0x04000000 bit, so testing a single bit would count server codes as
    /// QAC or parse codes. Compare the whole upper byte.
    /// </summary>
    QAC_ERROR                       = 0x88000000,
    GENERAL_QAC_ERROR               = 0x88000001,
    QAC_OUT_OF_RESOURCES            = 0x88000002,
    QAC_DATABASE_NOT_MOUNTED        = 0x88000003,
    CANNOT_OPEN_QAC_DATABASE        = 0x88000004,
    QAC_INVALID_PARAMETERS          = 0x88000005,
    QAC_DATABASE_FORMAT_ERROR       = 0x88000007,
    QAC_MORE_THAN_ONE_ADDRESS       = 0x88000008,
    QAC_MISSING_FUNCTIONALITY       = 0x88000009,
    CURSOR_NOT_SUPPORTED            = 0x8800000A,
    /// <summary>
    /// Warnings sit in the QAC group with the extra bit 0x00800000. They still have the top bit
    /// set, so a plain "is failure" test treats them as errors.
    /// </summary>
    QAC_WARNING                     = 0x88800000,
    QAC_WARNING_DB_NOT_ACTUAL       = 0x88800001,
    /// <summary>
    /// Parse group, prefix 0x84000000.
    /// </summary>
    PARSE                           = 0x84000000,
    GENERAL_PARSE_ERROR             = 0x84000001,
    SYNTAX_ERROR                    = 0x84000002,
    /// <summary>
    /// Dialog group. Its marker bit 0x00080000 is in the second byte, so the upper byte alone
    /// (0x80) matches GENERAL too. Compare at least the upper 16 bits.
    /// </summary>
    QDIALOG_ERROR                   = 0x80080000,
    QDIALOG_GENERAL_ERROR           = 0x80080001,
    QDIALOG_GENERAL_MANAGED_ERROR   = 0x80080002,
    QDIALOG_INVALID_PARAMETERS      = 0x80080003,
    QDIALOG_MISSING_FUNCTIONALITY   = 0x80080004,
    /// <summary>
    /// Telephone and duplicate-service group, prefix 0x82000000.
    /// </summary>
    QPH_ERROR                       = 0x82000000,
    QPH_GENERAL_ERROR               = 0x82000001,
    QPH_INVALID_PARAMETERS          = 0x82000002,
    QPH_UNDEFINED_FIELD             = 0x82000003,
    QPH_CONFIGURATION_ALREADY_EXISTS= 0x82000004,
    QPH_MISSING_FUNCTIONALITY       = 0x82000005,
    QPH_ADDRESS_DOES_NOT_EXIST      = 0x82000007,
    /// <summary>
    /// Locale group, prefix 0x81000000.
    /// </summary>
    LOCALE_ERROR                    = 0x81000000,
    LOCALE_GENERAL_ERROR            = 0x81000001,
    LOCALE_NOT_SUPPORTED            = 0x81000002,
    REGION_NOT_SUPPORTED            = 0x81000003,
    /// <summary>
    /// Server group, prefix 0x8C000000. See the QAC note on the overlapping bits.
    /// </summary>
    QSERVER_ERROR                   = 0x8C000000,
    QSERVER_GENERAL_ERROR           = 0x8C000001,
    QSERVER_HALTED                  = 0x8C000002,
    QSERVER_BINDING_FAILED          = 0x8C000003,
    QSERVER_REMOTE_CALL_FAILED      = 0x8C000004
  };
#endregion
}
