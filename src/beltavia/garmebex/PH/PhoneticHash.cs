/*
 * Wraps a native duplicate-search library, loaded as QPH.dll, in static methods that pass plain
 * int handles for sessions and records. Most public methods call one or a few P/Invoke entry
 * points and treat any nonzero UInt32 return as failure. On failure they read the error text into
 * a 256-character buffer and throw QATException with the code and that text. The text comes from
 * the session where a session handle is at hand, otherwise from the library-wide error. The
 * expected order is Initialize, then create a session, then create records in it, then destroy the
 * records and close the session, then Deinitialize. The address-level methods read the shared
 * static flag m_bConverAddressesToRecords to choose their path. When it is set, they copy a
 * QPHDBADDRESS into a temporary record that is destroyed in a finally block. Otherwise they copy
 * it into the flat QPHDBADDRESS_Internal structure and call the matching *Adr entry point.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace beltavia.garmebex.PH
{
	///<summary>
	///Provides methods for searching duplicate records with C# applications
	///</summary>
	[System.Security.SuppressUnmanagedCodeSecurity]
	public class PhoneticHash
	{
		#region Initialization and finzalizing of the PhoneticHash

		// DLL name.
		const string m_sDllName = "QPH.dll";

		//Import QPHInitialize function.
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHInitialize", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHInitialize(
			[MarshalAs(UnmanagedType.LPStr)]
			string v_pszIniFilePath);

		//Import QPHFinalize function.
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHFinalize")]
		private static extern UInt32 QPHFinalize();

		/// <summary>
		/// Both hash conversions take no session handle, so their wrappers further down read
		/// failures from the library-wide error. The structure passed in goes by reference, and the
		/// result comes back through an out structure that the marshaller copies into the caller's
		/// variable.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHHashIndexToString", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHHashIndexToString(
			ref QPHHASHINDEX v_pHashIndex,
			out QPHHASHSTRING v_pHashString);

		/// <summary>
		/// This is the reverse of QPHHashIndexToString: a hash string goes in by reference and the
		/// binary hash index comes back through out.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHStringToHashIndex", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHStringToHashIndex(
			ref QPHHASHSTRING v_pHashString,
			out QPHHASHINDEX v_pHashIndex);

		/// <summary>
		/// The new session handle comes back through the out Int32. Every later session-scoped call
		/// passes that same value back in as v_hSession.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHCreateSession")]
		private static extern UInt32 QPHCreateSession(
			[Out] out Int32 v_phSession);

		/// <summary>
		/// No CharSet is given here, so v_szConfig goes with the default DllImport string
		/// marshalling, which is ANSI.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHCreateSessionByConfig")]
		private static extern UInt32 QPHCreateSessionByConfig(
			string v_szConfig,
			[Out] out Int32 v_phSession);

		/// <summary>
		/// The library writes the login response into the caller's StringBuilder, and v_iInfoSize
		/// tells it that buffer's size. CreateSessionByLogin sizes the buffer from the login string
		/// itself.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHCreateSessionByLogin")]
		private static extern UInt32 QPHCreateSessionByLogin(
			string v_sLoginInfo,
			StringBuilder v_sResponseInfo,
			int v_iInfoSize,
			[Out] out Int32 v_phSession);

		/// <summary>
		/// Takes the same parameters as QPHCreateSessionByLogin, with a configuration name in
		/// front.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHCreateSessionByConfigAndLogin")]
		private static extern UInt32 QPHCreateSessionByConfigAndLogin(
			string v_szConfig,
			string v_sLoginInfo,
			StringBuilder v_sResponseInfo,
			int v_iInfoSize,
			[Out] out Int32 v_phSession);

		/// <summary>
		/// Closing takes only the handle. The wrapper reads any failure from the library-wide
		/// error, not from the session being closed.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHCloseSession")]
		private static extern UInt32 QPHCloseSession(
			[In] Int32 v_hSession);

		/// <summary>
		/// Record handles belong to the session that created them, and every record call passes
		/// both values. CreateRecord sets the code page on each new handle right after this call
		/// returns.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHCreateRecord")]
		private static extern UInt32 QPHCreateRecord(
			[In] Int32 v_hSession,
			[Out] out Int32 v_phRecord);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDestroyRecord")]
		private static extern UInt32 QPHDestroyRecord(
			[In] int v_hSession,
			[In] int v_hRecord);

		/// <summary>
		/// Takes an int instead of a bool, and SetRecordCache maps true to 1 and false to 0. The
		/// call has no session argument.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHSetRecordCache")]
		private static extern UInt32 QPHSetRecordCache(
			[In] int v_iUseRecordCache);

		/// <summary>
		/// The handle array is marshalled as a C array in both directions so that the library can
		/// write one handle into each slot. v_iRecordCount is the number of slots it may fill.
		/// v_iCodePage is applied to the records as they are created, so no separate SetRecordCP
		/// call is needed for them.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHCreateRecords")]
		private static extern UInt32 QPHCreateRecords(
			[In] int v_hSession,
		    [Out, In, MarshalAs(UnmanagedType.LPArray)] int[] v_phRecord,
			[In] int v_iRecordCount,
			[In] int v_iCodePage);

		/// <summary>
		/// Destroys a batch of handles in one call. DestroyRecords always passes the full length of
		/// the array as the count.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDestroyRecords")]
		private static extern UInt32 QPHDestroyRecords(
			[In] int v_hSession,
		    [Out, In, MarshalAs(UnmanagedType.LPArray)] int[] v_phRecord,
			[In] int v_iRecordCount);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHClearRecord")]
		private static extern UInt32 QPHClearRecord(
			[In] int v_hSession,
			[In] int v_hRecord);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHCopyRecord")]
		private static extern UInt32 QPHCopyRecord(
			[In] int v_hSession,
			[In] int v_hSourceRecord,
			[In] int v_hTargetRecord);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHGetFieldCount")]
		private static extern UInt32 QPHGetFieldCount(
			[In] int v_hSession,
			[Out] out Int32 v_piCount);

		/// <summary>
		/// Copies the field name into the StringBuilder, with v_iMaxSize giving the buffer
		/// capacity. GetFieldName and GetExtendedFieldName both size that buffer at 127.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHGetFieldName", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHGetFieldName(
			[In] Int32 v_hSession,
			[In] Int32 v_iFieldIndex,
			StringBuilder v_sFieldName,
			[In] Int32 v_iMaxSize);

		/// <summary>
		/// Looks up a field by name and returns its position through v_piFieldIndex. The name is
		/// marshalled as ANSI.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHGetFieldIndex", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHGetFieldIndex(
			[In] Int32 v_hSession,
			[In] String v_sFieldName,
			[Out] out Int32 v_piFieldIndex);

		/// <summary>
		/// Extended fields are counted and named per session, separately from the regular field
		/// list. ConvertRecordToDBAddress walks that list to read every extended field back out of
		/// a record.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHGetExtendedFieldCount")]
		private static extern UInt32 QPHGetExtendedFieldCount(
			[In] int v_hSession,
			[Out] out Int32 v_piCount);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHGetExtendedFieldName", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHGetExtendedFieldName(
			[In] Int32 v_hSession,
			[In] Int32 v_iFieldIndex,
			StringBuilder v_sFieldName,
			[In] Int32 v_iMaxSize);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHSetFieldValue", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHSetFieldValue(
			[In] int v_hSession,
			[In] int v_hRecord,
			[In] int v_iFieldIndex,
			[In] string v_sFieldName,
			[In] string v_sFieldValue,
			[In] int v_iFieldLength);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHGetFieldValue", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHGetFieldValue(
			[In] int v_hSession,
			[In] int v_hRecord,
			[In] int v_iFieldIndex,
			[In] string v_sFieldName,
			StringBuilder v_sFieldValue,
			[In] int v_iMaxSize);

        [DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHSetFields", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHSetFields(
			int v_hSession, 
			int v_hRecord, 
			[In] string[] v_aFieldNames,
			[In] string[] v_aFieldValues, 
			[In]int[] v_aFieldLengths, 
			int v_iFieldCount);

		/// <summary>
		/// This wide-character setter is the one SetFieldValue uses. CharSet.Unicode sends both the
		/// name and the value as UTF-16, and there is no length argument, so the value is passed as
		/// a terminated string.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHSetFieldValueW", CharSet = CharSet.Unicode)]
		private static extern UInt32 QPHSetFieldValueW(
			[In] Int32 v_hSession,
			[In] Int32 v_hRecord,
			[In] Int32 v_iFieldIndex,
			[In] String v_wsFieldName,
			[In] String v_wsFieldValue);

		/// <summary>
		/// This wide-character getter is the one GetFieldValue uses. The value lands in the
		/// StringBuilder, and v_iMaxSize is that buffer's capacity in characters.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHGetFieldValueW", CharSet = CharSet.Unicode)]
		private static extern UInt32 QPHGetFieldValueW(
			[In] Int32 v_hSession,
			[In] Int32 v_hRecord,
			[In] Int32 v_iFieldIndex,
			[In] String v_wsFieldName,
			StringBuilder v_wsFieldValue,
			[In] Int32 v_iMaxSize);

		/// <summary>
		/// Takes parallel name and value arrays and sets v_iFieldCount fields on the record in one
		/// call. SetFields feeds it directly.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHSetFieldsW", CharSet = CharSet.Unicode)]
		private static extern UInt32 QPHSetFieldsW(
			[In] Int32 v_hSession,
			[In] Int32 v_hRecord,
			[In] string[] v_wsFieldNames,
			[In] string[] v_wsFieldValues,
			[In] Int32 v_iFieldCount);

		/// <summary>
		/// The EQATCodePage enum crosses the boundary as its underlying integer. CreateRecord uses
		/// this call to switch each new record to UTF-16LE.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHSetRecordCP")]
		private static extern UInt32 QPHSetRecordCP(
			[In] Int32 v_hSession,
			[In] Int32 v_hRecord,
			[In] EQATCodePage v_iCodePage);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHGetRecordCP")]
		private static extern UInt32 QPHGetRecordCP(
			[In] Int32 v_hSession,
			[In] Int32 v_hRecord,
			[Out] out EQATCodePage v_piCodePage);

		/// <summary>
		/// The cluster-schema and fuzzy-schema counts give the valid range for the schema argument
		/// of the matching Build call below.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHGetClusterSchemaCount")]
		private static extern UInt32 QPHGetClusterSchemaCount(
			[In] Int32 v_hSession,
			[Out] out Int32 v_piCount);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHBuildHashIndexes")]
		private static extern UInt32 QPHBuildHashIndexes(
			[In] Int32 v_hSession,
			[In] Int32 v_iClusterSchema,
			[In] Int32 v_hRecord);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHBuildAllHashIndexes")]
		private static extern UInt32 QPHBuildAllHashIndexes(
			[In] Int32 v_hSession,
			[In] Int32 v_hRecord);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHGetFuzzyHashSchemaCount")]
		private static extern UInt32 QPHGetFuzzyHashSchemaCount(
			[In] Int32 v_hSession,
			[Out] out Int32 v_piCount);

		/// <summary>
		/// Builds the indexes for one fuzzy schema of one record. The generated indexes are then
		/// read with QPHGetHashIndexCount and QPHGetHashIndexes.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHBuildFuzzyHashIndexes")]
		private static extern UInt32 QPHBuildFuzzyHashIndexes(
			[In] Int32 v_hSession,
			[In] Int32 v_iFuzzyHashSchema,
			[In] Int32 v_hRecord);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHGetHashIndexCount")]
		private static extern UInt32 QPHGetHashIndexCount(
			[In] Int32 v_hSession,
			[Out] out Int32 v_piCount);

		/// <summary>
		/// Fills an array of QPHHASHINDEX structures, starting at v_iStartIndex, with up to
		/// v_iMaxCount entries. The number actually written comes back in v_piCount.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHGetHashIndexes", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHGetHashIndexes(
			[In] Int32 v_hSession,
			[Out, In, MarshalAs(UnmanagedType.LPArray)] QPHHASHINDEX[] v_pHashIndex,
			[In] Int32 v_iStartIndex,
			[In] Int32 v_iMaxCount,
			[Out] out Int32 v_piCount);

		/// <summary>
		/// Takes the same paging arguments as QPHGetHashIndexes but fills QPHHASHSTRING structures
		/// instead.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHGetHashIndexesAsStrings", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHGetHashIndexesAsStrings(
			[In] Int32 v_hSession,
			[Out, In, MarshalAs(UnmanagedType.LPArray)] QPHHASHSTRING[] v_pHashString,
			[In] Int32 v_iStartIndex,
			[In] Int32 v_iMaxCount,
			[Out] out Int32 v_piCount);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHGetComparisonSchemaCount")]
		private static extern UInt32 QPHGetComparisonSchemaCount(
			[In] Int32 v_hSession,
			[Out] out Int32 v_piCount);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHCompareRecords")]
		private static extern UInt32 QPHCompareRecords(
			[In] Int32 v_hSession,
			[In] Int32 v_iComparisonSchema,
			[In] Int32 v_hRecord1,
			[In] Int32 v_hRecord2,
			[Out] out Int32 v_piSimilarity);

		/// <summary>
		/// Compares one record against v_iRecordCount others and writes one similarity per list
		/// entry into v_piSimilarities. That array must therefore have at least as many slots as
		/// the list.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHCompareRecordWithList")]
		private static extern UInt32 QPHCompareRecordWithList(
			[In] Int32 v_hSession,
			[In] Int32 v_iComparisonSchema,
			[In] Int32 v_hRecord,
			[In] Int32[] v_phRecordList,
			[In] Int32 v_iRecordCount,
			[Out, In, MarshalAs(UnmanagedType.LPArray)]  Int32[] v_piSimilarities);

		/// <summary>
		/// The uncertain and certain thresholds are kept per comparison schema. Getters return them
		/// through out, and setters take the new value by value despite the pointer-style parameter
		/// name.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHGetUncertainDuplicateThreshold")]
		private static extern UInt32 QPHGetUncertainDuplicateThreshold(
			[In] Int32 v_hSession,
			[In] Int32 v_iComparisonSchema,
			[Out] out Int32 v_piThreshold);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHGetCertainDuplicateThreshold")]
		private static extern UInt32 QPHGetCertainDuplicateThreshold(
			[In] Int32 v_hSession,
			[In] Int32 v_iComparisonSchema,
			[Out] out Int32 v_piThreshold);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHSetUncertainDuplicateThreshold")]
		private static extern UInt32 QPHSetUncertainDuplicateThreshold(
			[In] Int32 v_hSession,
			[In] Int32 v_iComparisonSchema,
			[In] Int32 v_piThreshold);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHSetCertainDuplicateThreshold")]
		private static extern UInt32 QPHSetCertainDuplicateThreshold(
			[In] Int32 v_hSession,
			[In] Int32 v_iComparisonSchema,
			[In] Int32 v_piThreshold);

		/// <summary>
		/// The field names and tolerance values are parallel arrays. The search rule is given both
		/// by id and by name.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBSetFieldsTolerances")]
		private static extern UInt32 QPHDBSetFieldsTolerances(
			[In] Int32 v_hSession,
			[In] Int32 v_iSearchRuleId,
			[In] string v_szSearchRuleName,
			[In] string[] v_aFieldNames,
			[In] Int32[] v_aFieldTolerances,
			[In] Int32 v_iFieldCount);

		/// <summary>
		/// Takes the same rule id and name pair as QPHDBSetFieldsTolerances. The returned count
		/// bounds the schema index accepted by QPHDBGetComparisonSchemaName.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetComparisonSchemaCount")]
		private static extern UInt32 QPHDBGetComparisonSchemaCount(
			[In] Int32 v_hSession,
			[In] Int32 v_iSearchRuleId,
			[In] string v_szSearchRuleName,
			[Out] out Int32 v_piCount);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetComparisonSchemaName")]
		private static extern UInt32 QPHDBGetComparisonSchemaName(
			[In] Int32 v_hSession,
			[In] Int32 v_iSearchRuleId,
			[In] string v_szSearchRuleName,
			[In] Int32 v_iComparisonSchema,
			StringBuilder v_pszSchemaName,
			[In] Int32 v_iMaxSize);

		/// <summary>
		/// Pages through the per-schema similarities of one found address. v_iAddressIndex picks
		/// the address, and the start index and maximum count pick the schemas.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetSimilarities")]
		private static extern UInt32 QPHDBGetSimilarities(
			[In] Int32 v_hSession,
			[In] Int32 v_iAddressIndex,
			[Out, In, MarshalAs(UnmanagedType.LPArray)] Int32[] v_piSimilarities,
			[In] Int32 v_iStartSchemaIndex,
			[In] Int32 v_iMaxCount,
			[Out] out Int32 v_piCount);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetToleranceLevel")]
		private static extern UInt32 QPHDBGetToleranceLevel(
			[In] Int32 v_hSession,
			[Out] out EQPHDBToleranceLevel v_piToleranceLevel);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBSetToleranceLevel")]
		private static extern UInt32 QPHDBSetToleranceLevel(
			[In] Int32 v_hSession,
			[In] EQPHDBToleranceLevel v_iToleranceLevel);

		/// <summary>
		/// The record-based search takes address flags, the address ID structure, the address type
		/// and a filled record handle. It returns how many candidates were found.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBSearchDuplicates")]
		private static extern UInt32 QPHDBSearchDuplicates(
			[In] Int32 v_hSession,
			[In] Int32 v_iSearchFlags,
			[In] Int32 v_iFlags,
			[In] ref HQPHDBRECORD v_phDBRecord,
			[In] Int32 v_iAddressType,
			[In] Int32 v_hRecord,
			[Out] out Int32 v_piDuplicateCount);

		/// <summary>
		/// The address-based search takes the flat QPHDBADDRESS_Internal structure in place of a
		/// record handle and the separate flag, ID and type arguments.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBSearchDuplicatesAdr")]
		private static extern UInt32 QPHDBSearchDuplicatesAdr(
			[In] Int32 v_hSession,
			[In] Int32 v_iSearchFlags,
			[In] ref QPHDBADDRESS_Internal v_pAddress,
			[Out] out Int32 v_piDuplicateCount);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBAdvancedSearch")]
		private static extern UInt32 QPHDBAdvancedSearch(
			[In] Int32 v_hSession,
			[In] Int32 v_iSearchFlags,
			[In] Int32 v_iFlags,
			[Out, In] ref HQPHDBRECORD v_phDBRecord,
			[In] Int32 v_iAddressType,
			[In] Int32 v_hRecord,
			[Out] out Int32 v_piDuplicateCount);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBAdvancedSearchAdr")]
		private static extern UInt32 QPHDBAdvancedSearchAdr(
			[In] Int32 v_hSession,
			[In] Int32 v_iSearchFlags,
			[In, Out] ref QPHDBADDRESS_Internal v_pAddress,
			[Out] out Int32 v_piDuplicateCount);

		/// <summary>
		/// This is the rule-driven search. It also takes a search rule id and name, and it returns
		/// result flags next to the candidate count.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBPerformSearch")]
		private static extern UInt32 QPHDBPerformSearch(
			[In] int v_hSession,
			[In] int v_iSearchRuleId,
			[In] string v_szSearchRuleName,
			[In] int v_iSearchFlags,
			[In] int v_iFlags,
			[Out, In] ref HQPHDBRECORD v_phDBRecord,
			[In] int v_iAddressType,
			[In] int v_hRecord,
			[Out] out int v_piCount,
			[Out] out int v_piResultFlags);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBPerformSearchAdr")]
		private static extern UInt32 QPHDBPerformSearchAdr(
			[In] int v_hSession,
			[In] int v_iSearchRuleId,
			[In] string v_szSearchRuleName,
			[In] int v_iSearchFlags,
			[Out, In] ref QPHDBADDRESS_Internal v_pAddress,
			[Out] out int v_piCount,
			[Out] out int v_piResultFlags);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetFoundAddressCount")]
		private static extern UInt32 QPHDBGetFoundAddressCount(
			[In] Int32 v_hSession,
			[Out] out Int32 v_piCount);

		/// <summary>
		/// Reads found addresses as flat structures in the requested code page, together with their
		/// similarities. The results are paged by start index and maximum count.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetAddresses")]
		private static extern UInt32 QPHDBGetAddresses(
			[In] Int32 v_hSession,
			[In] Int32 v_iCodePage,
			[Out, In, MarshalAs(UnmanagedType.LPArray)] QPHDBADDRESS_Internal[] v_phDBAddresses,
			[Out, In, MarshalAs(UnmanagedType.LPArray)] Int32[] v_piSimilarities,
			[In] Int32 v_iStartIndex,
			[In] Int32 v_iMaxCount,
			[Out] out Int32 v_piCount);

		/// <summary>
		/// Reads found addresses into five parallel arrays, each needing at least v_iMaxCount
		/// slots. v_phRecords carries handles of records that the caller has already created, and
		/// the library fills those records.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetRecords")]
		private static extern UInt32 QPHDBGetRecords(
			[In] Int32 v_hSession,
			[Out, In, MarshalAs(UnmanagedType.LPArray)] Int32[] v_piFlags,
			[Out, In, MarshalAs(UnmanagedType.LPArray)] Int32[] v_piAddressTypes,
			[Out, In, MarshalAs(UnmanagedType.LPArray)] Int32[] v_phRecords,
			[Out, In, MarshalAs(UnmanagedType.LPArray)] HQPHDBRECORD[] v_phDBRecords,
			[Out, In, MarshalAs(UnmanagedType.LPArray)] Int32[] v_piSimilarities,
			[In] Int32 v_iStartIndex,
			[In] Int32 v_iMaxCount,
			[Out] out Int32 v_piCount);

		/// <summary>
		/// Begin and end are separate calls and must be made on the same session. Batch indexing
		/// type, run, progress, status and cancel all follow the same session-only pattern.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBBeginBatchInsert")]
		private static extern UInt32 QPHDBBeginBatchInsert(
			[In] Int32 v_hSession);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBEndBatchInsert")]
		private static extern UInt32 QPHDBEndBatchInsert(
			[In] Int32 v_hSession);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBSetBatchIndexingType")]
		private static extern UInt32 QPHDBSetBatchIndexingType(
			[In] Int32 v_hSession,
			[In] Int32 v_iBatchIndexingType);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBRunBatchIndexing")]
		private static extern UInt32 QPHDBRunBatchIndexing(
			[In] Int32 v_hSession);

		/// <summary>
		/// Progress comes back through an out Int32 on the same session that started the batch.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetBatchIndexingProgress")]
		private static extern UInt32 QPHDBGetBatchIndexingProgress(
			[In] Int32 v_hSession,
			[Out] out Int32 v_piProgress);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetBatchStatus")]
		private static extern UInt32 QPHDBGetBatchStatus(
			[In] Int32 v_hSession,
			[Out] out EQPHDBBatchStatus v_piBatchStatus);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBCancelBatch")]
		private static extern UInt32 QPHDBCancelBatch(
			[In] Int32 v_hSession);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBRunDatabaseRebuild")]
		private static extern UInt32 QPHDBRunDatabaseRebuild(
			[In] Int32 v_hSession);

		/// <summary>
		/// Indexes a filled record together with its flags, type and ID structure, using the given
		/// indexing mode. QPHDBIndexAddress does the same from the flat structure.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBIndexRecord")]
		private static extern UInt32 QPHDBIndexRecord(
			[In] Int32 v_hSession,
			[In] EQPHDBIndexing v_iIndexingType,
			[In] Int32 v_iFlags,
			[In] Int32 v_iAddressType,
			[In] Int32 v_hRecord,
			[In] ref HQPHDBRECORD v_hDBRecord);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBIndexAddress")]
		private static extern UInt32 QPHDBIndexAddress(
			[In] Int32 v_hSession,
			[In] EQPHDBIndexing v_iIndexingType,
			[In, Out] ref QPHDBADDRESS_Internal v_pAddress);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetSearchRuleCount")]
		private static extern UInt32 QPHDBGetSearchRuleCount(
			[In] Int32 v_hSession,
			[Out] out Int32 v_piCount);

		/// <summary>
		/// The rule name comes back into a StringBuilder whose capacity is passed as v_iBufferSize.
		/// QPHDBGetSearchRuleIdByName is the reverse lookup.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetSearchRuleNameById")]
		private static extern UInt32 QPHDBGetSearchRuleNameById(
			[In] int v_hSession,
			[In] int v_iSearchRuleId,
			StringBuilder v_szSearchRuleName,
			[In] int v_iBufferSize);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetSearchRuleIdByName")]
		private static extern UInt32 QPHDBGetSearchRuleIdByName(
			[In] int v_hSession,
			[In] string v_szSearchRuleName,
			[Out] out int v_piSearchRuleId);

		/// <summary>
		/// Compares two flat addresses under a search rule. v_szComparisonShemaNames selects the
		/// schemas, and v_piSimilarities receives one value per schema. The overall verdict comes
		/// back as an EQPHDBDuplicateStatus.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBCompareAddresses")]
		private static extern UInt32 QPHDBCompareAddresses(
			[In] int v_hSession,
			[In] int v_iSearchRuleId,
			[In] string v_szSearchRuleName,
			[In] string v_szComparisonShemaNames,
			[In] int v_iComparisonSchemaCount,
			[Out, In] ref QPHDBADDRESS_Internal v_pAddress1,
			[Out, In] ref QPHDBADDRESS_Internal v_pAddress2,
			[Out, In, MarshalAs(UnmanagedType.LPArray)] int[] v_piSimilarities,
			[Out] out EQPHDBDuplicateStatus v_piDuplicateStatus);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBCompareRecords")]
		private static extern UInt32 QPHDBCompareRecords(
			[In] Int32 v_hSession,
			[In] Int32 v_iSearchRuleId,
			[In] string v_szSearchRuleName,
			[In] string v_szComparisonShemaNames,
			[In] Int32 v_iComparisonSchemaCount,
			[In] Int32 v_hRecord1,
			[In] Int32 v_hRecord2,
			[Out, In, MarshalAs(UnmanagedType.LPArray)] int[] v_piSimilarities,
			[Out] out EQPHDBDuplicateStatus v_piDuplicateStatus);

		/// <summary>
		/// The configuration calls take no session handle, and their wrappers read failures from
		/// the library-wide error.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBCreateDBConfig", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHDBCreateDBConfig(
			String v_szConfigurationName,
			String v_szConfigurationDescription);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBCreateDBConfigByTemplate", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHDBCreateDBConfigByTemplate(
			String v_szTemplateName,
			String v_szConfigurationName,
			String v_szConfigurationDescription);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBDeleteDBConfig", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHDBDeleteDBConfig(
			String v_szConfigurationName,
			Int32 v_iReturnErrorIfConfigDoesNotExist);

		/// <summary>
		/// The library reports existence as an int through ref, and DBConfigExists turns any
		/// nonzero value into true.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBConfigExists", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHDBConfigExists(
			String v_szConfigurationName,
			ref Int32 v_piConfigurationExists);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetConfigCount", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHDBGetConfigCount(ref Int32 v_piConfigurationCount);

		/// <summary>
		/// Writes the name for a configuration id into the buffer. The id range comes from
		/// QPHDBGetConfigCount.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetConfigName", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHDBGetConfigName(Int32 v_iConfigurationId,
			StringBuilder v_szConfigurationName,
			Int32 v_iBufferSize);

		/// <summary>
		/// Returns nothing itself. It writes the last library-wide error text into the buffer, and
		/// every wrapper passes the buffer's capacity as v_iMaxSize.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHGetError", CharSet = CharSet.Ansi)]
		private static extern void QPHGetError(
			StringBuilder v_sMessage,
			Int32 v_iMaxSize);

		/// <summary>
		/// This is the session-scoped version of QPHGetError, used by most wrappers that have a
		/// session handle.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHGetSessionError", CharSet = CharSet.Ansi)]
		private static extern void QPHGetSessionError(
			[In] Int32 v_hSession,
			StringBuilder v_sMessage,
			Int32 v_iMaxSize);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBBeginDataExtraction", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHDBBeginDataExtraction(Int32 v_hSession);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBEndDataExtraction", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHDBEndDataExtraction(Int32 v_hSession);

		/// <summary>
		/// Reads a page of the address table as flat structures. The count read and the index to
		/// resume from come back through ref parameters.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBReadAddressesTableAdr", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHDBReadAddressesTableAdr(
			Int32 v_hSession, 
			Int32 v_iCodePage, 
			[Out, In, MarshalAs(UnmanagedType.LPArray)] QPHDBADDRESS_Internal[] o_aoAddresses,
			Int32 v_iStartIndex,
			Int32 v_iMaxCount,
			ref Int32 o_iReadCount,
			ref Int32 o_iNextIndex);

		/// <summary>
		/// Reads a page of the address table into parallel arrays and caller-created records. The
		/// count read and the next index come back through ref.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBReadAddressesTable", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHDBReadAddressesTable(
			Int32 v_hSession,
			[Out, In, MarshalAs(UnmanagedType.LPArray)] Int32[] o_aiFlags,
			[Out, In, MarshalAs(UnmanagedType.LPArray)] Int32[] o_aiAddressTypes,
			[Out, In, MarshalAs(UnmanagedType.LPArray)] Int32[] o_ahRecords,
			[Out, In, MarshalAs(UnmanagedType.LPArray)] HQPHDBRECORD[] o_ahDBRecords,
			Int32 v_iStartIndex,
			Int32 v_iMaxCount,
			ref Int32 o_iReadCount,
			ref Int32 o_iNextIndex);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetAddressCount", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHDBGetAddressCount(
			Int32 v_hSession, 
			ref Int32 o_iAddressCount);

		/// <summary>
		/// Looks up one stored address by its ID structure and address type. A found flag comes
		/// back through ref, so a missing ID is not reported as an error code.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetAddressByID", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHDBGetAddressByID(
			Int32 v_hSession,
			ref HQPHDBRECORD v_hDBRecord,
			Int32 v_iAddressType,
			ref QPHDBADDRESS_Internal o_oAddress,
			ref Int32 v_iAddressFound);

		/// <summary>
		/// Loads a stored address into an existing record handle, returning its flags and the found
		/// flag through ref.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetRecordByID", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHDBGetRecordByID(
			Int32 v_hSession, 
			ref HQPHDBRECORD v_hDBRecord,
			Int32 v_iAddressType,
			ref Int32 o_iFlags,
			Int32 v_hRecord,
			ref Int32 v_iAddressFound);

		/// <summary>
		/// Returns, through ref parameters, the search rule, address ID, type, flags, search flags
		/// and result flags connected with v_hInputRecord.
		/// </summary>
		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetCheckData", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHDBGetCheckData(
			Int32 v_hSession, 
			ref Int32 v_piSearchRuleId,
			StringBuilder v_szSearchRuleName,
			Int32 v_iBufferSize, 
			Int32 v_hInputRecord, 
			ref HQPHDBRECORD v_poAddressID, 
			ref Int32 v_piAddressType,
			ref Int32 v_piFlags,
			ref Int32 v_piSearchFlags,
			ref Int32 v_piResultFlags);

		[DllImport(m_sDllName, CallingConvention = CallingConvention.StdCall, EntryPoint = "QPHDBGetCheckDataAdr", CharSet = CharSet.Ansi)]
		private static extern UInt32 QPHDBGetCheckDataAdr(
			Int32 v_hSession, 
			ref Int32 v_piSearchRuleId,
			StringBuilder v_szSearchRuleName,
			Int32 v_iBufferSize, 
			Int32 v_iCodePage, 
			ref QPHDBADDRESS_Internal v_poAddress, 
			ref Int32 v_piSearchFlags, 
			ref Int32 v_piResultFlags);

		#endregion

		///<summary>
		///If you need to avoid of additional convertions thru system records switch off this flag
		///so you can manage QPH records directly from C# code.
		///</summary>
		public static bool m_bConverAddressesToRecords = true;

		#region Private member functions

		/// <summary>
		/// Spreads a QPHDBADDRESS over fields of an existing record, addressing each field by name.
		/// Flags, address type and address ID do not go into fields; they come back through out,
		/// because the native search, index and compare calls take them as separate arguments. Any
		/// field that SetFieldValue rejects throws QATException and stops the copy midway.
		/// </summary>
		static private void ConvertDBAddressToRecord(
			int v_hSession, 
			QPHDBADDRESS v_oAddress, 
			int v_hRecord, 
			out int v_iFlags, 
			out HQPHDBRECORD v_hDBRecord, 
			out int v_iAddressType)
		{
			// The enum flags are narrowed to the plain int that the native calls expect. The
			// address ID is wrapped in a fresh HQPHDBRECORD through its Value member.
			v_iFlags = (int)v_oAddress.Flags;
			v_iAddressType = v_oAddress.AddressType;
			v_hDBRecord = new HQPHDBRECORD();
			v_hDBRecord.Value = v_oAddress.AddressID;

			// Each field is addressed by name and passes -1 as the index, and the rest of this
			// file uses the same convention for named fields.
			SetFieldValue(v_hSession, v_hRecord, -1, "CompanyName1", v_oAddress.CompanyName1);
			SetFieldValue(v_hSession, v_hRecord, -1, "CompanyName2", v_oAddress.CompanyName2);
			SetFieldValue(v_hSession, v_hRecord, -1, "CompanyName3", v_oAddress.CompanyName3);
			SetFieldValue(v_hSession, v_hRecord, -1, "Title", v_oAddress.Title);
			SetFieldValue(v_hSession, v_hRecord, -1, "FirstName", v_oAddress.FirstName);
			SetFieldValue(v_hSession, v_hRecord, -1, "LastName", v_oAddress.LastName);
			SetFieldValue(v_hSession, v_hRecord, -1, "Country", v_oAddress.Country);
			SetFieldValue(v_hSession, v_hRecord, -1, "ZIP", v_oAddress.ZIP);
			SetFieldValue(v_hSession, v_hRecord, -1, "City", v_oAddress.City);
			// The parent StreetAddr field is written as an empty string before its two dotted
			// subfields. ConvertRecordToDBAddress reads back only the subfields.
			SetFieldValue(v_hSession, v_hRecord, -1, "StreetAddr", "");
			SetFieldValue(v_hSession, v_hRecord, -1, "StreetAddr.Street", v_oAddress.Street);
			SetFieldValue(v_hSession, v_hRecord, -1, "StreetAddr.House", v_oAddress.House);

			// Nothing under TelGroup is written when the list is empty, so TelGroup.Count is set
			// only when there is at least one telephone.
			if (v_oAddress.TelephoneList.Count > 0)
			{
				SetFieldValue(v_hSession, v_hRecord, -1, "TelGroup.Count", v_oAddress.TelephoneList.Count.ToString());

				for (int i = 0; i < v_oAddress.TelephoneList.Count; i++)
				{
					// Telephone slots are numbered from 1. The entry at list index 0 goes to
					// TelGroup.Telephone1.Type, .Code and .Number, and index 1 goes to
					// TelGroup.Telephone2.
					string szTelFieldName = "TelGroup.Telephone";
					szTelFieldName += (i + 1).ToString();

					QPHDBTelephoneInfo oTelInfo = v_oAddress.TelephoneList[i];

					SetFieldValue(v_hSession, v_hRecord, -1, szTelFieldName + ".Type", oTelInfo.m_sTelType);
					SetFieldValue(v_hSession, v_hRecord, -1, szTelFieldName + ".Code", oTelInfo.m_sTelCode);
					SetFieldValue(v_hSession, v_hRecord, -1, szTelFieldName + ".Number", oTelInfo.m_sTelNumber);
				}
			}

			// Each extended entry's key is used directly as the field name, so every key must name
			// a field that the session knows. SetFieldValue turns a null value into an empty
			// string.
			if (v_oAddress.ExtendedFields.Count > 0)
			{
				foreach (KeyValuePair<string, string> oField in v_oAddress.ExtendedFields)
				{
					SetFieldValue(v_hSession, v_hRecord, -1, oField.Key, oField.Value);
				}
			}
		}

		/// <summary>
		/// Rebuilds a QPHDBADDRESS from a record by reading the same field names that
		/// ConvertDBAddressToRecord writes. Flags, type and ID come in as arguments instead of from
		/// the record. Each read goes through GetFieldValue, so values longer than its
		/// 256-character buffer depend on what the library does with a full buffer. Any read error
		/// throws and leaves the out address partly filled.
		/// </summary>
		static private void ConvertRecordToDBAddress(
			int v_hSession, 
			int v_hRecord, 
			int v_iFlags, 
			int v_iAddressType, 
			HQPHDBRECORD v_hDBRecord, 
			out QPHDBADDRESS v_oAddress)
		{
			// The address is created before the first field read, so the out parameter already
			// holds an object if a later read throws.
			v_oAddress = new QPHDBADDRESS();
			v_oAddress.Flags = (EQPHDBAddressFlags)v_iFlags;
			v_oAddress.AddressType = v_iAddressType;
			v_oAddress.AddressID = v_hDBRecord.Value;

			// The single local szName is reused for each plain field. This is safe because each
			// out call replaces it before it is copied into the address.
			string szName;
			GetFieldValue(v_hSession, v_hRecord, -1, "CompanyName1", out szName);
			v_oAddress.CompanyName1 = szName;
			GetFieldValue(v_hSession, v_hRecord, -1, "CompanyName2", out szName);
			v_oAddress.CompanyName2 = szName;
			GetFieldValue(v_hSession, v_hRecord, -1, "CompanyName3", out szName);
			v_oAddress.CompanyName3 = szName;
			GetFieldValue(v_hSession, v_hRecord, -1, "Title", out szName);
			v_oAddress.Title = szName;
			GetFieldValue(v_hSession, v_hRecord, -1, "FirstName", out szName);
			v_oAddress.FirstName = szName;
			GetFieldValue(v_hSession, v_hRecord, -1, "LastName", out szName);
			v_oAddress.LastName = szName;
			GetFieldValue(v_hSession, v_hRecord, -1, "Country", out szName);
			v_oAddress.Country = szName;
			GetFieldValue(v_hSession, v_hRecord, -1, "ZIP", out szName);
			v_oAddress.ZIP = szName;
			GetFieldValue(v_hSession, v_hRecord, -1, "City", out szName);
			v_oAddress.City = szName;

			// Only the dotted StreetAddr subfields are read back. The empty parent written by
			// ConvertDBAddressToRecord is not.
			string szStreet;
			string szHouse;
			GetFieldValue(v_hSession, v_hRecord, -1, "StreetAddr.Street", out szStreet);
			GetFieldValue(v_hSession, v_hRecord, -1, "StreetAddr.House", out szHouse);
			v_oAddress.Street = szStreet;
			v_oAddress.House = szHouse;

			string szNumTelGroup;
			GetFieldValue(v_hSession, v_hRecord, -1, "TelGroup.Count", out szNumTelGroup);

			// int.Parse accepts only integer text. The record therefore has to return digits for
			// TelGroup.Count, otherwise a FormatException escapes from here.
			int iTelGroup = int.Parse(szNumTelGroup);

			if (iTelGroup > 0)
			{
				// A count of 2 reads TelGroup.Telephone1 and then TelGroup.Telephone2, each with
				// Type, Code and Number, and appends them to TelephoneList in that order.
				for (int i = 0; i < iTelGroup; i++)
				{
					string szTelGroupName = "TelGroup.Telephone";
					szTelGroupName += (i + 1).ToString();

					QPHDBTelephoneInfo oTelInfo = new QPHDBTelephoneInfo();
					// The three reads write straight into the telephone object's fields through
					// out. The object is added to the list only after all three reads succeed.
					GetFieldValue(v_hSession, v_hRecord, -1, szTelGroupName + ".Type", out oTelInfo.m_sTelType);
					GetFieldValue(v_hSession, v_hRecord, -1, szTelGroupName + ".Code", out oTelInfo.m_sTelCode);
					GetFieldValue(v_hSession, v_hRecord, -1, szTelGroupName + ".Number", out oTelInfo.m_sTelNumber);
					v_oAddress.TelephoneList.Add(oTelInfo);
				}
			}

			// Which extended fields are read depends on the session's extended field list, not on
			// the record. Every name the session reports is read from this record and added to
			// ExtendedFields.
			int iExtendedFieldsCount;
			GetExtendedFieldCount(v_hSession, out iExtendedFieldsCount);

			for (int i = 0; i < iExtendedFieldsCount; i++)
			{
				string szExtendedFieldName;
				GetExtendedFieldName(v_hSession, i, out szExtendedFieldName);

				string szValue;
				GetFieldValue(v_hSession, v_hRecord, -1, szExtendedFieldName, out szValue);
				v_oAddress.ExtendedFields.Add(szExtendedFieldName, szValue);
			}
		}

#region Copy convertion of the managed and internal structures

		/// <summary>
		/// Copies a QPHDBADDRESS member by member into the flat structure used by the *Adr entry
		/// points. Telephones and extended fields are not copied, so that path carries only these
		/// fields. PostBox is copied here, while the record path writes no PostBox field.
		/// </summary>
		static private QPHDBADDRESS_Internal ConvertDBAddressToInternalAddress(
			QPHDBADDRESS v_oDBAddress)
		{
			QPHDBADDRESS_Internal oInternalAddress = new QPHDBADDRESS_Internal();
			// Clear runs before the copy, so any member not assigned below keeps the value Clear
			// gives it.
			oInternalAddress.Clear();
			oInternalAddress.m_iFlags = v_oDBAddress.m_iFlags;
			oInternalAddress.m_oAddressID = v_oDBAddress.m_oAddressID;
			oInternalAddress.m_iAddressType = v_oDBAddress.m_iAddressType;
			oInternalAddress.m_szCompanyName1 = v_oDBAddress.m_szCompanyName1;
			oInternalAddress.m_szCompanyName2 = v_oDBAddress.m_szCompanyName2;
			oInternalAddress.m_szCompanyName3 = v_oDBAddress.m_szCompanyName3;
			oInternalAddress.m_szTitle = v_oDBAddress.m_szTitle;
			oInternalAddress.m_szFirstName = v_oDBAddress.m_szFirstName;
			oInternalAddress.m_szLastName = v_oDBAddress.m_szLastName;
			oInternalAddress.m_szCountry = v_oDBAddress.m_szCountry;
			oInternalAddress.m_szZIP = v_oDBAddress.m_szZIP;
			oInternalAddress.m_szCity = v_oDBAddress.m_szCity;
			oInternalAddress.m_szStreet = v_oDBAddress.m_szStreet;
			oInternalAddress.m_szHouse = v_oDBAddress.m_szHouse;
			oInternalAddress.m_szPostBox = v_oDBAddress.m_szPostBox;

			return oInternalAddress;
		}

		/// <summary>
		/// Performs the reverse copy of ConvertDBAddressToInternalAddress, member for member. The
		/// returned address starts from Clear, so its telephone list and extended fields stay as
		/// Clear leaves them.
		/// </summary>
		static private QPHDBADDRESS ConvertInternalAddressToDBAddress(
			QPHDBADDRESS_Internal v_oInternalAddress)
		{
			QPHDBADDRESS oDBAddress = new QPHDBADDRESS();
			oDBAddress.Clear();
			oDBAddress.m_iFlags = v_oInternalAddress.m_iFlags;
			oDBAddress.m_oAddressID = v_oInternalAddress.m_oAddressID;
			oDBAddress.m_iAddressType = v_oInternalAddress.m_iAddressType;
			oDBAddress.m_szCompanyName1 = v_oInternalAddress.m_szCompanyName1;
			oDBAddress.m_szCompanyName2 = v_oInternalAddress.m_szCompanyName2;
			oDBAddress.m_szCompanyName3 = v_oInternalAddress.m_szCompanyName3;
			oDBAddress.m_szTitle = v_oInternalAddress.m_szTitle;
			oDBAddress.m_szFirstName = v_oInternalAddress.m_szFirstName;
			oDBAddress.m_szLastName = v_oInternalAddress.m_szLastName;
			oDBAddress.m_szCountry = v_oInternalAddress.m_szCountry;
			oDBAddress.m_szZIP = v_oInternalAddress.m_szZIP;
			oDBAddress.m_szCity = v_oInternalAddress.m_szCity;
			oDBAddress.m_szStreet = v_oInternalAddress.m_szStreet;
			oDBAddress.m_szHouse = v_oInternalAddress.m_szHouse;
			oDBAddress.m_szPostBox = v_oInternalAddress.m_szPostBox;

			return oDBAddress;
		}

#endregion

		#endregion

		#region Public member functions

		/// <summary>
		/// The class is used only through its static members, and the private constructor stops it
		/// from being instantiated.
		/// </summary>
		private PhoneticHash() { }

		/// <summary>
		/// Initializes the library from an ini file path marshalled as ANSI. A failure is read from
		/// the library-wide error, since no session exists yet.
		/// </summary>
		static public void Initialize(string v_sIniFilePath)
		{
			UInt32 iErrorCode = QPHInitialize(v_sIniFilePath);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetError(oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}

			// The record cache is switched on only after initialization succeeds. A failing
			// QPHInitialize throws before this call is reached.
			SetRecordCache(true);
		}

		/// <summary>
		/// Finalizes the library, and failures are read from the library-wide error. Sessions are
		/// not closed here; CloseSession handles them one at a time.
		/// </summary>
		static public void Deinitialize()
		{
			UInt32 iErrorCode = QPHFinalize();

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetError(oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}


		#region Session management

		/// <summary>
		/// On failure the out handle holds whatever the library wrote, but the exception stops the
		/// caller from seeing it.
		/// </summary>
		static public void CreateSession(out int v_hSession)
		{
			UInt32 iErrorCode = QPHCreateSession(out v_hSession);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetError(oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Takes the same error path as CreateSession. The configuration name goes straight through
		/// as an ANSI string.
		/// </summary>
		static public void CreateSessionByConfig(
			string v_szConfig,
			out int v_hSession)
		{
			UInt32 iErrorCode = QPHCreateSessionByConfig(v_szConfig, out v_hSession);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetError(oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Logs in while creating the session. The response buffer gets the same capacity as the
		/// login string after its terminator is appended, and that capacity is passed as the buffer
		/// size.
		/// </summary>
		static public void CreateSessionByLogin(
			string v_sLoginInfo,
			out string v_sResponseInfo,
			out int v_iSession)
		{
			// After the append, Length counts the terminator. A login of "abc" becomes "abc\0"
			// with Length 4, so the response buffer is built with capacity 4 and 4 is passed as
			// v_iInfoSize.
			v_sLoginInfo += "\0"; // Boundary marker for C/C++ strings	

			// The buffer is sized from the login and not from any expected response length, so the
			// response can use only that many characters.
			StringBuilder sbResponseInfo = new StringBuilder(v_sLoginInfo.Length);

			UInt32 iErrorCode =
				QPHCreateSessionByLogin(
				v_sLoginInfo,
				sbResponseInfo,
				v_sLoginInfo.Length,
				out v_iSession);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetError(oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
			// The response is read only on success. When an error code comes back, the exception
			// leaves v_sResponseInfo unassigned for the caller.
			v_sResponseInfo = sbResponseInfo.ToString();
		}

		/// <summary>
		/// Follows the same buffer sizing and terminator handling as CreateSessionByLogin, with a
		/// configuration name passed first.
		/// </summary>
		static public void CreateSessionByConfigAndLogin(
			string v_sConfig,
			string v_sLoginInfo,
			out string v_sResponseInfo,
			out int v_iSession)
		{
			v_sLoginInfo += "\0"; // Boundary marker for C/C++ strings	

			StringBuilder sbResponseInfo = new StringBuilder(v_sLoginInfo.Length);

			UInt32 iErrorCode =
				QPHCreateSessionByConfigAndLogin(
				v_sConfig,
				v_sLoginInfo,
				sbResponseInfo,
				v_sLoginInfo.Length,
				out v_iSession);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetError(oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
			v_sResponseInfo = sbResponseInfo.ToString();
		}

		/// <summary>
		/// Any failure is read from the library-wide error, not from the session being closed.
		/// </summary>
		static public void CloseSession(Int32 v_hSession)
		{
			UInt32 iErrorCode = QPHCloseSession(v_hSession);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetError(oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		#endregion

		#region Records management

		/// <summary>
		/// Creates a record in the session, then switches it to UTF-16LE. That matches the UTF-16
		/// text the wide SetFieldValue and GetFieldValue entry points send and receive.
		/// </summary>
		static public void CreateRecord(int v_hSession, out int v_iRecord)
		{
			UInt32 iErrorCode = QPHCreateRecord(v_hSession, out v_iRecord);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}

			// If setting the code page fails, QATException escapes after the native record already
			// exists, and the caller never receives its handle.
			SetRecordCP(v_hSession, v_iRecord, EQATCodePage.UTF16LE);
		}

		static public void DestroyRecord(
			int v_hSession, 
			int v_iRecord)
		{
			UInt32 iErrorCode = QPHDestroyRecord(v_hSession, v_iRecord);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Creates a batch of records in one native call and returns their handles. The UTF-16LE
		/// code page is passed into that call instead of being set per record.
		/// </summary>
		static public int[] CreateRecords(int v_hSession, int v_iRecordCount)
		{
			// A count of zero or less returns an empty array without calling the library, so
			// callers can pass a computed count that may be 0.
			if (v_iRecordCount <= 0)
			{
				return new int[0];
			}

			int[] piRecords = new int[v_iRecordCount];

			// For a count of 3, a three-slot array goes to the library, which writes one new
			// handle into each slot, and the same array is returned.
			UInt32 iErrorCode = QPHCreateRecords(
			    v_hSession,
				piRecords,
				piRecords.Length,
				(int)EQATCodePage.UTF16LE);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}

			return piRecords;
		}

		/// <summary>
		/// Destroys every handle in the array in one call. A null array throws
		/// NullReferenceException when its Length is read, before the library is called.
		/// </summary>
		static public void DestroyRecords(
			int v_hSession,
			int[] v_aiRecords)
		{
			// The count is always the full array length, so a partially used array must not
			// contain leftover handles in the unused slots.
			UInt32 iErrorCode = QPHDestroyRecords(
				v_hSession,
				v_aiRecords,
				v_aiRecords.Length);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// This setting is not scoped to a session. Initialize calls it with true, and failures are
		/// read from the library-wide error.
		/// </summary>
		static public void SetRecordCache(bool v_bUseRecordCache)
		{
			int iUseRecordCache = 0;

			if (v_bUseRecordCache)
			{
				iUseRecordCache = 1;
			}

			UInt32 iErrorCode = QPHSetRecordCache(iUseRecordCache);
			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetError(oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Clears the contents of an existing record while keeping the handle valid for reuse.
		/// </summary>
		static public void ClearRecord(int v_hSession, int v_iRecord)
		{
			UInt32 iErrorCode = QPHClearRecord(v_hSession, v_iRecord);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Copies a record within one session. Both handles must come from the session passed in.
		/// </summary>
		static public void CopyRecord(
			int v_hSession,
			int v_hSourceRecord,
			int v_hTargetRecord) 
		{
			UInt32 iErrorCode = QPHCopyRecord(v_hSession, v_hSourceRecord, v_hTargetRecord);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		#endregion

		#region Fields validation and control

		/// <summary>
		/// The session's field count bounds the index accepted by GetFieldName.
		/// </summary>
		static public void GetFieldCount(int v_hSession, out int v_iCount)
		{
			UInt32 iErrorCode = QPHGetFieldCount(v_hSession, out v_iCount);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Returns the name at a field index, using a 127-character buffer whose capacity is passed
		/// to the library as the maximum size.
		/// </summary>
		static public void GetFieldName(
			int v_hSession, 
			int v_iFieldIndex, 
			out string v_sFieldName)
		{
			// The name is converted to a string only after the error check, so a failing call
			// leaves the out parameter unassigned as the exception escapes.
			StringBuilder sbFieldName = new StringBuilder(127);
			UInt32 iErrorCode = QPHGetFieldName(
				v_hSession,
				v_iFieldIndex, 
				sbFieldName, 
				sbFieldName.Capacity);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
			v_sFieldName = sbFieldName.ToString();
		}

		/// <summary>
		/// This is the reverse of GetFieldName. The name is marshalled as ANSI, and the index comes
		/// back through out.
		/// </summary>
		static public void GetFieldIndex(
			int v_hSession,
			string v_sFieldName,
			out int v_iFieldIndex)
		{
			UInt32 iErrorCode = QPHGetFieldIndex(
				v_hSession, 
				v_sFieldName, 
				out v_iFieldIndex);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// ConvertRecordToDBAddress relies on this count to know how many extended fields to read
		/// from a record.
		/// </summary>
		static public void GetExtendedFieldCount(int v_hSession, out int v_iCount)
		{
			UInt32 iErrorCode = QPHGetExtendedFieldCount(v_hSession, out v_iCount);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Uses the same 127-character buffer as GetFieldName, but indexes the session's extended
		/// field list.
		/// </summary>
		static public void GetExtendedFieldName(
			int v_hSession,
			int v_iFieldIndex,
			out string v_sFieldName)
		{
			StringBuilder sbFieldName = new StringBuilder(127);
			UInt32 iErrorCode = QPHGetExtendedFieldName(
				v_hSession,
				v_iFieldIndex,
				sbFieldName,
				sbFieldName.Capacity);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
			v_sFieldName = sbFieldName.ToString();
		}

		/// <summary>
		/// Writes one field through the wide entry point. The field is addressed by name with an
		/// index of -1 or by index, as the callers here choose.
		/// </summary>
		static public void SetFieldValue(
			int v_hSession,
			int v_iRecord,
			int v_iFieldIndex,
			string v_sFieldName,
			string v_sFieldValue)
		{
			// Null is turned into an empty string, so the library receives an empty value instead
			// of a null pointer.
			if (v_sFieldValue == null)
			{
				v_sFieldValue = "";
			}

			UInt32 iErrorCode = QPHSetFieldValueW(
				v_hSession, 
				v_iRecord, 
				v_iFieldIndex, 
				v_sFieldName,
				v_sFieldValue);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Reads one field through the wide entry point into a 256-character buffer whose capacity
		/// is passed as the maximum size.
		/// </summary>
		static public void GetFieldValue(
			int v_hSession,
			int v_iRecord,
			int v_iFieldIndex,
			string v_sFieldName,
			out string v_sFieldValue)
		{
			// All values from ConvertRecordToDBAddress pass through a buffer of this size.
			StringBuilder sbFieldValue = new StringBuilder(256);
			UInt32 iErrorCode = QPHGetFieldValueW(
				v_hSession,
				v_iRecord,
				v_iFieldIndex,
				v_sFieldName,
				sbFieldValue,
				sbFieldValue.Capacity);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
			v_sFieldValue = sbFieldValue.ToString();
		}

		/// <summary>
		/// Sets several fields in one native call. v_iFieldCount, not the array lengths, decides
		/// how many entries are used. Both arrays need at least that many entries, and a null value
		/// among them throws NullReferenceException when its Length is read.
		/// </summary>
		static public void SetFields(
			int v_hSession,
			int v_hRecord,
			string[] v_aFieldNames,
			string[] v_aFieldValues,
			int v_iFieldCount)
		{
			// aFieldLengths is filled with -1 for each field, but only the names, values and count
			// are passed on.
			int[] aFieldLengths = new int[v_iFieldCount];
			for (int i = 0; i < v_iFieldCount; i++)
			{
				aFieldLengths[i] = -1;

				// An empty value is replaced in the caller's own array by a one-character string
				// holding a NUL character. The caller sees that change after the call returns.
				if (v_aFieldValues[i].Length == 0)
				{
					v_aFieldValues[i] = '\0'.ToString();
				}
			}

			// The wide entry point takes no per-field lengths, so each value goes as a terminated
			// UTF-16 string.
			UInt32 iErrorCode = QPHSetFieldsW(
				v_hSession,
				v_hRecord,
				v_aFieldNames,
				v_aFieldValues,
				v_iFieldCount);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		#endregion

		#region Codepage Management

		/// <summary>
		/// Sets the code page of one record. CreateRecord calls this with UTF-16LE for every record
		/// it creates.
		/// </summary>
		static public void SetRecordCP(
			int v_hSession,
			int v_hRecord,
			EQATCodePage v_iCodePage) 
		{
			UInt32 iErrorCode = QPHSetRecordCP(
			v_hSession,
			v_hRecord,
			v_iCodePage);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Returns the code page through the out enum exactly as the library reports it.
		/// </summary>
		static public void GetRecordCP(
			int v_hSession,
			int v_hRecord,
			out EQATCodePage v_piCodePage)
		{
			UInt32 iErrorCode = QPHGetRecordCP(
			v_hSession,
			v_hRecord,
			out v_piCodePage);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		#endregion

		#region Hash Indexes Generation and management

		/// <summary>
		/// The returned count bounds the cluster schema index accepted by BuildHashIndexes.
		/// </summary>
		static public void GetClusterSchemaCount(int v_hSession, out int v_piCount)
		{
			UInt32 iErrorCode = QPHGetClusterSchemaCount(v_hSession, out v_piCount);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// This routine generates the indexes for the phonetic cluster index schema.
		/// </summary>
		/// <param name="v_hSession">session handle</param>
		/// <param name="v_iClusterSchema">Phonetic schema identifier</param>
		/// <param name="v_iRecord">record handle</param>
		[Obsolete("This method belongs to old PhoneticHash API")]
		static public void BuildHashIndexes(
			int v_hSession, 
			int v_iClusterSchema, 
			int v_iRecord)
		{
			// Builds the indexes of a single cluster schema for the record. They are then read
			// with GetHashIndexCount and GetHashIndexes.
			UInt32 iErrorCode = QPHBuildHashIndexes(
				v_hSession, v_iClusterSchema, v_iRecord);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// This routine builds the phonetic hashes for the record.
		/// </summary>
		/// <param name="v_hSession">session handle</param>
		/// <param name="v_iRecord">record handle</param>
		[Obsolete("This method belongs to old PhoneticHash API")]
		static public void BuildAllHashIndexes(
			int v_hSession,
			int v_iRecord)
		{
			UInt32 iErrorCode = QPHBuildAllHashIndexes(v_hSession, v_iRecord);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// The returned count bounds the schema index accepted by BuildFuzzyHashIndexes.
		/// </summary>
		static public void GetFuzzyHashSchemaCount(int v_hSession, out int v_piCount)
		{
			UInt32 iErrorCode = QPHGetFuzzyHashSchemaCount(v_hSession, out v_piCount);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// This routine generates the indexes for the fuzzy index schema.
		/// </summary>
		/// <param name="v_hSession">session handle</param>
		/// <param name="v_iFuzzyHashSchema">Fuzzy fields’ index schema identifier</param>
		/// <param name="v_iRecord">record handle</param>
		[Obsolete("This method belongs to old PhoneticHash API")]
		static public void BuildFuzzyHashIndexes(
			int v_hSession,
			int v_iFuzzyHashSchema,
			int v_iRecord)
		{
			UInt32 iErrorCode = QPHBuildFuzzyHashIndexes(
				v_hSession, v_iFuzzyHashSchema, v_iRecord);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Reports how many hash indexes the last build produced in this session, which gives the
		/// range for GetHashIndexes.
		/// </summary>
		[Obsolete("This method belongs to old PhoneticHash API")]
		static public void GetHashIndexCount(int v_hSession, out int v_iCount)
		{
			UInt32 iErrorCode = QPHGetHashIndexCount(v_hSession, out v_iCount);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Reads a page of generated hash indexes. The array is always allocated with v_iMaxCount
		/// slots, and only the first v_piCount of them hold data.
		/// </summary>
		[Obsolete("This method belongs to old PhoneticHash API")]
		static public void GetHashIndexes(
			int v_hSession, 
			out QPHHASHINDEX[] v_pHashIndexes, 
			int v_iStartIndex,
			int v_iMaxCount,
			out int v_piCount)
		{
			// A negative v_iMaxCount makes this allocation throw OverflowException before the
			// library is called. The array is not trimmed to v_piCount afterwards.
			v_pHashIndexes = new QPHHASHINDEX[v_iMaxCount];

			UInt32 iErrorCode = QPHGetHashIndexes(
				v_hSession,
				v_pHashIndexes,
				v_iStartIndex,
				v_iMaxCount,
				out v_piCount);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Uses the same paging as GetHashIndexes but fills hash strings. The array keeps all
		/// v_iMaxCount slots, and only the first v_piCount of them are filled.
		/// </summary>
		[Obsolete("This method belongs to old PhoneticHash API")]
		static public void GetHashIndexesAsStrings(
			int v_hSession, 
			out QPHHASHSTRING[] v_sHashStrings, 
			int v_iStartIndex,
			int v_iMaxCount,
			out int v_piCount)
		{
			v_sHashStrings = new QPHHASHSTRING[v_iMaxCount];

			UInt32 iErrorCode = QPHGetHashIndexesAsStrings(
				v_hSession,
				v_sHashStrings,
				v_iStartIndex,
				v_iMaxCount,
				out v_piCount);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Converts a single hash index with no session involved, so failures are read from the
		/// library-wide error.
		/// </summary>
		[Obsolete("This method belongs to old PhoneticHash API")]
		static public void HashIndexToString(
			ref QPHHASHINDEX v_pHashIndex, 
			out QPHHASHSTRING v_pHashString)
		{
			UInt32 iErrorCode = QPHHashIndexToString(ref v_pHashIndex, out v_pHashString);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetError(oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// This is the reverse of HashIndexToString and handles errors the same way.
		/// </summary>
		[Obsolete("This method belongs to old PhoneticHash API")]
		static public void StringToHashIndex(
			ref QPHHASHSTRING v_pHashString, 
			out QPHHASHINDEX v_pHashIndex)
		{
			UInt32 iErrorCode = QPHStringToHashIndex(ref v_pHashString, out v_pHashIndex);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetError(oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		#endregion

		#region Searching of the exact values in the database

		/// <summary>
		/// The returned count bounds the comparison schema argument of CompareRecords,
		/// CompareRecordWithList and the threshold methods.
		/// </summary>
		static public void GetComparisonSchemaCount(int v_hSession, out int v_iCount)
		{
			UInt32 iErrorCode = QPHGetComparisonSchemaCount(v_hSession, out v_iCount);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Compares two records of the session under one comparison schema and returns the
		/// library's similarity value.
		/// </summary>
		static public void CompareRecords(
			int v_hSession, 
			int v_iComparisonSchema, 
			int v_iRecord1, 
			int v_iRecord2,
			out int v_iSimilarity)
		{
			UInt32 iErrorCode = QPHCompareRecords(
				v_hSession,
				v_iComparisonSchema,
				v_iRecord1,
				v_iRecord2,
				out v_iSimilarity);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Compares one record against every handle in the list, in one native call.
		/// </summary>
		static public void CompareRecordWithList(
			int v_hSession, 
			int v_iComparisonSchema, 
			int v_hRecord, 
			ref int[] v_phRecordList,
			out int[] v_piSimilarities)
		{
			// The similarity array always has the same length as the record list. Entry i holds
			// the similarity to v_phRecordList[i], and an empty list gives an empty result.
			v_piSimilarities = new int[v_phRecordList.Length];

			UInt32 iErrorCode = QPHCompareRecordWithList(
				v_hSession,
				v_iComparisonSchema,
				v_hRecord,
				v_phRecordList,
				v_phRecordList.Length,
				v_piSimilarities);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Thresholds are stored per comparison schema, so each schema is read and set on its own.
		/// </summary>
		static public void GetUncertainDuplicateThreshold(
			int v_hSession, 
			int v_iComparisonSchema, 
			out int v_iThreshold) 
		{
			UInt32 iErrorCode =	QPHGetUncertainDuplicateThreshold(
				v_hSession,
				v_iComparisonSchema,
				out v_iThreshold);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		static public void GetCertainDuplicateThreshold(
			int v_hSession,
			int v_iComparisonSchema,
			out int v_iThreshold)
		{
			UInt32 iErrorCode =
				QPHGetCertainDuplicateThreshold(v_hSession, v_iComparisonSchema, out v_iThreshold);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// The setters pass the value straight through. Any range check is left to the library and
		/// surfaces as an error code.
		/// </summary>
		static public void SetUncertainDuplicateThreshold(
			int v_hSession, 
			int v_iComparisonSchema, 
			int v_iThreshold)
		{
			UInt32 iErrorCode = QPHSetUncertainDuplicateThreshold(
				v_hSession,
				v_iComparisonSchema,
				v_iThreshold);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		static public void SetCertainDuplicateThreshold(
			int v_hSession,
			int v_iComparisonSchema,
			int v_iThreshold)
		{
			UInt32 iErrorCode = QPHSetCertainDuplicateThreshold(
				v_hSession,
				v_iComparisonSchema,
				v_iThreshold);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		#endregion

		#region Duplicate searching with database

		/// <summary>
		/// Sets per-field tolerances for a search rule from parallel arrays of names and enum
		/// levels.
		/// </summary>
		static public void DBSetFieldsTolerances(
			int v_hSession,
			int v_iSearchRuleId,
			string v_sSearchRuleName,
			string[] v_aFieldNames,
			EQPHDBToleranceLevel[] v_aFieldTolerances)
		{
			// A length mismatch is reported as QPH_INVALID_PARAMETERS before anything reaches the
			// library. Two names with one tolerance throw here.
			if (v_aFieldNames.Length != v_aFieldTolerances.Length)
			{
				throw new QATException(
					EQATErrorCode.QPH_INVALID_PARAMETERS,
					"Size of field names array does not match to size of field tolerances array.");
			}

			// Equal but empty arrays return without a native call, so nothing is changed in that
			// case.
			if (v_aFieldNames.Length == 0)
			{
				return;
			}

			// The enum tolerances are converted to their integer values to match the native int
			// array, keeping the same order as the names.
			int[] aiFieldTolerances = new int[v_aFieldNames.Length];
			for (int i = 0; i < v_aFieldNames.Length; i++)
			{
				aiFieldTolerances[i] = (int)v_aFieldTolerances[i];
			}

			UInt32 iErrorCode = QPHDBSetFieldsTolerances(
				v_hSession,
				v_iSearchRuleId,
				v_sSearchRuleName,
				v_aFieldNames,
				aiFieldTolerances,
				v_aFieldNames.Length);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Returns the number of comparison schemas for a search rule given by id and name. That
		/// count bounds the schema id accepted by DBGetComparisonSchemaName.
		/// </summary>
		static public int DBGetComparisonSchemaCount(
			int v_hSession, 
			int v_iSearchRuleId, 
			string v_sSearchRuleName)
		{
			int iCount;

			UInt32 iErrorCode = QPHDBGetComparisonSchemaCount(
				v_hSession, 
				v_iSearchRuleId, 
				v_sSearchRuleName, 
				out iCount);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}

			return iCount;
		}

		/// <summary>
		/// The schema name comes back through a 256-character buffer whose capacity is passed as
		/// the maximum size.
		/// </summary>
		static public string DBGetComparisonSchemaName(
			int v_hSession, 
			int v_iSearchRuleId, 
			string v_sSearchRuleName, 
			int v_iComparisonSchemaId)
		{
			StringBuilder sbSchemaName = new StringBuilder(256);

			UInt32 iErrorCode = QPHDBGetComparisonSchemaName(
				v_hSession,
				v_iSearchRuleId,
				v_sSearchRuleName,
				v_iComparisonSchemaId,
				sbSchemaName,
				sbSchemaName.Capacity);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}

			return sbSchemaName.ToString();
		}

		/// <summary>
		/// Returns the per-schema similarities of one found address, trimmed to the number the
		/// library reports.
		/// </summary>
		static public Int32[] DBGetSimilarities(
			int v_hSession,
			int v_iAddressIndex,
			int v_iStartSchemaIndex,
			int v_iMaxCount)
		{
			// A buffer of v_iMaxCount slots goes to the library. A negative maximum throws
			// OverflowException at this allocation.
			int[] aSimilarities = new int[v_iMaxCount];

			int iCount;
			UInt32 iErrorCode = QPHDBGetSimilarities(
				v_hSession,
				v_iAddressIndex,
				aSimilarities,
				v_iStartSchemaIndex,
				v_iMaxCount,
				out iCount);
			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}

			// The result has exactly iCount entries, and the copy stops at the end of the shorter
			// array. With a maximum of 5 and a reported count of 3, three values are returned. If
			// the reported count were larger than the buffer, the extra entries would stay 0.
			int[] aRetVal = new int[iCount];
			for (int i = 0; (i < aRetVal.Length) && (i < aSimilarities.Length); i++)
			{
				aRetVal[i] = aSimilarities[i];
			}

			return aRetVal;
		}

		/// <summary>
		/// Returns the session-wide tolerance level as the enum the library writes.
		/// </summary>
		static public void DBGetToleranceLevel(
			int v_hSession,
			out EQPHDBToleranceLevel v_piToleranceLevel)
		{
			UInt32 iErrorCode =
				QPHDBGetToleranceLevel(
				v_hSession,
				out v_piToleranceLevel);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Sets the session-wide tolerance level, which is separate from the per-field tolerances
		/// set by DBSetFieldsTolerances.
		/// </summary>
		static public void DBSetToleranceLevel(
			int v_hSession,
			EQPHDBToleranceLevel v_iToleranceLevel)
		{
			UInt32 iErrorCode = QPHDBSetToleranceLevel(v_hSession, v_iToleranceLevel);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		///<summary>
		/// Searching for duplicate candidates in the database.
		///</summary>
		///<param name="v_hSession">[In]handle to the open PhoneticHash Algorithm generic session</param> 
		///<param name="v_iSearchFlags">[In]flags to set additional options for search operation</param>
		///<param name="v_iFlags">[In]record’s flags</param> 
		///<param name="v_phDBRecord">[In]personalized information for the database record</param> 
		///<param name="v_iAddressType">[In]address type identifier</param> 
		///<param name="v_hRecord">[In]record</param> 
		///<param name="v_piDuplicateCount">[Out]returns the number of duplicate candidates found in the database</param>
		static public void DBSearchDuplicates(
			int v_hSession,
			EQPHDBSearchFalgs v_iSearchFlags,
			int v_iFlags, // Address flags
			HQPHDBRECORD v_phDBRecord, // Reference to the Address ID we like to search
			int v_iAddressType,
			int v_hRecord, // hRecord - record handle
			out int v_piDuplicateCount) // piDuplicateCount - Number of duplicate candidates found
		{
			// The address ID arrives by value and goes to the library by ref, so anything the
			// library writes into it stays in this method's copy and is not returned to the
			// caller.
			UInt32 iErrorCode = QPHDBSearchDuplicates(
				v_hSession,
				(int)v_iSearchFlags,
				v_iFlags,
				ref v_phDBRecord,
				v_iAddressType,
				v_hRecord,
				out v_piDuplicateCount);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Searches for duplicates of a QPHDBADDRESS. The path depends on
		/// m_bConverAddressesToRecords: a temporary record through the record entry point, or the
		/// flat structure through the *Adr entry point.
		/// </summary>
		static public void DBSearchDuplicatesAdr(
			int v_hSession,
			EQPHDBSearchFalgs v_iSearchFlags,
			QPHDBADDRESS v_pAddress,
			out int v_piDuplicateCount) 
		{
			// The code page is set on the address before either path runs.
			v_pAddress.m_iCodePage = EQATCodePage.UTF16LE;

			UInt32 errorCode = 0;

			// In the record path, a failure while creating or filling the record throws
			// QATException straight away. A failure of the search itself is kept in errorCode and
			// thrown after the temporary record has been destroyed.
			if (m_bConverAddressesToRecords)
			{
				int flags = 0;
				int addressType = 0;
				int record = 0;

				// The temporary record is created outside the try block, so a failure to create it
				// has nothing to destroy.
				PhoneticHash.CreateRecord(v_hSession, out record);

				try
				{
					HQPHDBRECORD personalizedData = new HQPHDBRECORD();
				
					PhoneticHash.ConvertDBAddressToRecord(v_hSession, v_pAddress, record, out flags, out personalizedData, out addressType);

					errorCode = QPHDBSearchDuplicates(
						v_hSession,
						(int)v_iSearchFlags,
						flags,
						ref personalizedData,
						addressType,
						record,
						out v_piDuplicateCount);
				}
				finally
				{
					// Destroying the record in finally frees it on success, on a failed fill and
					// on a search failure. If the destroy itself fails, its QATException replaces
					// any earlier one.
					PhoneticHash.DestroyRecord(v_hSession, record);
				}
			}
			else
			{
				// Only the members copied by ConvertDBAddressToInternalAddress reach the library
				// on this path, so telephones and extended fields play no part.
				QPHDBADDRESS_Internal oInternalAddress = ConvertDBAddressToInternalAddress(v_pAddress);

				errorCode = QPHDBSearchDuplicatesAdr(
					v_hSession,
					(int)v_iSearchFlags,
					ref oInternalAddress,
					out v_piDuplicateCount);
			}

			// One error check covers both paths. The message is read from the session after the
			// temporary record has already been destroyed.
			if (errorCode != 0)
			{
				StringBuilder errorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, errorMsg, errorMsg.Capacity);
				throw new QATException(errorCode, errorMsg.ToString());
			}
		}

		/// <summary>
		/// Takes the same arguments as DBSearchDuplicates but calls the advanced search entry
		/// point. Changes the library makes to the ID structure stay in the local copy here as
		/// well.
		/// </summary>
		static public void DBAdvancedSearch(
			int v_hSession,
			EQPHDBSearchFalgs v_iSearchFlags,
			int v_iFlags, // Address flags
			HQPHDBRECORD v_phDBRecord, // Reference to the Address ID we like search
			int v_iAddressType,
			int v_hRecord, // hRecord - record handle
			out int v_piCount) // Number of duplicate candidates found
		{
			UInt32 iErrorCode = QPHDBAdvancedSearch(
				v_hSession,
				(int) v_iSearchFlags,
				v_iFlags,
				ref v_phDBRecord,
				v_iAddressType,
				v_hRecord,
				out v_piCount);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Follows the same two-path pattern and record lifetime as DBSearchDuplicatesAdr, calling
		/// the advanced search entry points.
		/// </summary>
		static public void DBAdvancedSearchAdr(
			int v_hSession,
			EQPHDBSearchFalgs v_iSearchFlags,
			QPHDBADDRESS v_pAddress,
			out int v_piCount) 
		{
			v_pAddress.m_iCodePage = EQATCodePage.UTF16LE;

			UInt32 iErrorCode = 0;

			if(m_bConverAddressesToRecords)
			{
				int iFlags = 0;
				int iAddressType = 0;
				int hRecord = 0;

				PhoneticHash.CreateRecord(v_hSession, out hRecord);

				try
				{
					HQPHDBRECORD hDBRecord = new HQPHDBRECORD();
				
					PhoneticHash.ConvertDBAddressToRecord(v_hSession, v_pAddress, hRecord, out iFlags, out hDBRecord, out iAddressType);

					iErrorCode = QPHDBAdvancedSearch(
						v_hSession,
						(int)v_iSearchFlags,
						iFlags,
						ref hDBRecord,
						iAddressType,
						hRecord,
						out v_piCount);
				}
				finally
				{
					PhoneticHash.DestroyRecord(v_hSession, hRecord);
				}
			}
			else
			{
				QPHDBADDRESS_Internal oInternalAddress = ConvertDBAddressToInternalAddress(v_pAddress);

				iErrorCode = QPHDBAdvancedSearchAdr(
					v_hSession,
					(int)v_iSearchFlags,
					ref oInternalAddress,
					out v_piCount);
			}

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// This is the rule-driven search over a filled record. The ID structure is ref at both
		/// levels, so changes the library makes reach the caller.
		/// </summary>
		static public void DBPerformSearch(
			int v_hSession,
			int v_iSearchRuleId,
			string v_szSearchRuleName,
			EQPHDBSearchFalgs v_iSearchFlags,
			int v_iFlags,
			ref HQPHDBRECORD v_phDBRecord,
			int v_iAddressType,
			int v_hRecord,
			out int v_piCount,
			out EQPHDBResultFalgs v_piResultFlags) // piResultFlags - Result flags (for duplicates found)
		{
			int resultFlags;
			UInt32 iErrorCode = QPHDBPerformSearch(
				v_hSession,
				v_iSearchRuleId,
				v_szSearchRuleName,
				(int) v_iSearchFlags,
				v_iFlags,
				ref v_phDBRecord,
				v_iAddressType,
				v_hRecord,
				out v_piCount,
				out resultFlags);
			// The result flags are converted before the error check. On failure the exception
			// still escapes, so the caller never sees them.
			v_piResultFlags = (EQPHDBResultFalgs)resultFlags;
			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		///<summary>Searching for duplicate candidates in the database</summary>
		///<param name="v_hSession">[In]handle to the open PhoneticHash Algorithm generic session</param> 
		///<param name="v_iSearchRuleId">[In]search rule identifier</param> 
		///<param name="v_szSearchRuleName">[In]search rule name</param> 
		///<param name="v_iSearchFlags">[In]flags to set additional options for search operation</param>
		///<param name="v_pAddress">[In]address</param>
		///<param name="v_piCount">[Out]returns the number of duplicate candidates found in the database</param>
		///<param name="v_piResultFlags">[Out]digital flag indicating the resulting search flags</param>
		static public void DBPerformSearchAdr(
			int v_hSession,
			int v_iSearchRuleId,
			string v_szSearchRuleName,
			EQPHDBSearchFalgs v_iSearchFlags,
			QPHDBADDRESS v_pAddress,
			out int v_piCount,
			out EQPHDBResultFalgs v_piResultFlags) 
		{
			// The code page is set before either path, as in the other *Adr methods.
			v_pAddress.m_iCodePage = EQATCodePage.UTF16LE;

			UInt32 errorCode = 0;

			int resultFlags = 0;

			// The record path fills a temporary record, runs the rule-driven record search, and
			// destroys the record in finally. The search error is thrown only after that.
			if(m_bConverAddressesToRecords)
			{
				int flags = 0;
				int addressType = 0;
				int record = 0;
				CreateRecord(v_hSession, out record);

				try
				{
					HQPHDBRECORD personalizedData = new HQPHDBRECORD();
				
					PhoneticHash.ConvertDBAddressToRecord(v_hSession, v_pAddress, record, out flags, out personalizedData, out addressType);

					errorCode = QPHDBPerformSearch(
						v_hSession,
						v_iSearchRuleId,
						v_szSearchRuleName,
						(int)v_iSearchFlags,
						flags,
						ref personalizedData,
						addressType,
						record,
						out v_piCount,
						out resultFlags);

					// The result flags are assigned inside the try, so they are set whenever the
					// native search returns, whether or not it reported an error.
					v_piResultFlags = (EQPHDBResultFalgs)resultFlags;
				}
				finally
				{
					PhoneticHash.DestroyRecord(v_hSession, record);
				}
			}
			else
			{
				// The flat path has no record to free and assigns the result flags straight after
				// the call.
				QPHDBADDRESS_Internal oInternalAddress = ConvertDBAddressToInternalAddress(v_pAddress);

				errorCode = QPHDBPerformSearchAdr(
					v_hSession,
					v_iSearchRuleId,
					v_szSearchRuleName,
					(int)v_iSearchFlags,
					ref oInternalAddress,
					out v_piCount,
					out resultFlags);

				v_piResultFlags = (EQPHDBResultFalgs)resultFlags;
			}

			if (errorCode != 0)
			{
				StringBuilder errorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, errorMsg, errorMsg.Capacity);
				throw new QATException(errorCode, errorMsg.ToString());
			}
		}

		/// <summary>
		/// Returns how many candidates the last search on this session found. DBGetAddresses limits
		/// its reads to this number.
		/// </summary>
		static public int DBGetFoundAddressCount(int v_hSession)
		{
			int iCount = 0;

			UInt32 iErrorCode = QPHDBGetFoundAddressCount(v_hSession, out iCount);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}

			return iCount;
		}

		/// <summary>
		/// The addresses come from the last search on this session, through records or the internal
		/// structure as m_bConverAddressesToRecords selects.
		/// </summary>
		static public void DBGetAddresses(
			int v_hSession,
			out QPHDBADDRESS[] v_phDBAddresses,
			out int[] v_piSimilarities,
			int v_iMaxCount)
		{
			// Both out arrays start empty, so with no found addresses, or a maximum of 0 or less,
			// the caller gets two empty arrays and no exception.
			int iCount = 0;
			UInt32 iErrorCode = 0;

			v_phDBAddresses = new QPHDBADDRESS[0];
			v_piSimilarities = new int[0];

			// If reading the count fails, that QATException escapes before anything is allocated.
			int iFoundAddresses = PhoneticHash.DBGetFoundAddressCount(v_hSession);

			// The number read is the smaller of the found count and v_iMaxCount. With 12 found and
			// a maximum of 5, five addresses are read, always starting at index 0.
			iFoundAddresses = (v_iMaxCount < iFoundAddresses) ? v_iMaxCount : iFoundAddresses;

			if (iFoundAddresses > 0) 
			{
				// The record path needs one temporary record for each address, and the flat path
				// reads the structures directly.
				if (m_bConverAddressesToRecords)
				{
					int[] aFlags = new int[iFoundAddresses];
					int[] aAddressTypes = new int[iFoundAddresses];
					HQPHDBRECORD[] aDBRecords = new HQPHDBRECORD[iFoundAddresses];
					v_phDBAddresses = new QPHDBADDRESS[iFoundAddresses];
					v_piSimilarities = new int[iFoundAddresses];
					int[] aSimilarities = new int[iFoundAddresses];

					// All records are created in one batch before the try block, so a failure here
					// throws with nothing left to clean up.
					int[] aRecords = PhoneticHash.CreateRecords(v_hSession, iFoundAddresses);

					try
					{
						// The library fills the parallel arrays and the caller-created records
						// from start index 0. The error code is checked only after the records are
						// destroyed.
						iErrorCode = QPHDBGetRecords(
							v_hSession,
							aFlags,
							aAddressTypes,
							aRecords,
							aDBRecords,
							aSimilarities,
							0,
							iFoundAddresses,
							out iCount);

						// Only the iCount entries the library reports are converted. Any slot
						// beyond that stays at its default in both output arrays.
						for (int i = 0; i < iCount; i++) 
						{
							PhoneticHash.ConvertRecordToDBAddress(
								v_hSession,
								aRecords[i],
								aFlags[i],
								aAddressTypes[i],
								aDBRecords[i],
								out v_phDBAddresses[i]);

							v_piSimilarities[i] = aSimilarities[i];
						}
					}
					finally
					{
						// Every record of the batch is destroyed, including any that the library
						// did not fill.
						PhoneticHash.DestroyRecords(v_hSession, aRecords);
					}
				}
				else
				{
					// The flat path reads UTF-16LE structures and similarities in one call, again
					// from index 0.
					QPHDBADDRESS_Internal[] aInternalAddresses = new QPHDBADDRESS_Internal[iFoundAddresses];
					v_piSimilarities = new int[iFoundAddresses];
					iErrorCode = QPHDBGetAddresses(v_hSession, (int)EQATCodePage.UTF16LE, aInternalAddresses, v_piSimilarities, 0, iFoundAddresses, out iCount);
					// Array.ConvertAll converts every allocated slot, including slots beyond
					// iCount.
					v_phDBAddresses = Array.ConvertAll(aInternalAddresses, ConvertInternalAddressToDBAddress);
				}
			}

			// A failed read is reported through the session error after any conversion and
			// cleanup.
			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Reads one found address at v_iIndex. A successful call that reads nothing is reported as
		/// an invalid index.
		/// </summary>
		static public void DBGetAddress(
			int v_hSession,
			out QPHDBADDRESS v_phDBAddress,
			out int v_piSimilarity,
			int v_iIndex)
		{
			int iCount = 0;

			v_phDBAddress = new QPHDBADDRESS();
			v_phDBAddress.Clear();
			v_piSimilarity = 0;

			UInt32 iErrorCode = 0;

			// The record path uses one temporary record as the single slot of the record array.
			if (m_bConverAddressesToRecords)
			{
				int[] aFlags = new int[1];
				int[] aAddressTypes = new int[1];
				int[] aRecords = new int[1];
				HQPHDBRECORD[] aDBRecords = new HQPHDBRECORD[1];
				QPHDBADDRESS[] aAddresses = new QPHDBADDRESS[1];
				int[] aSimilarities = new int[1];

				int hRecord;
				CreateRecord(v_hSession, out hRecord);

				try
				{
					aRecords[0] = hRecord;

					// Reads exactly one entry, starting at v_iIndex, into the one-slot arrays.
					iErrorCode = QPHDBGetRecords(
						v_hSession,
						aFlags,
						aAddressTypes,
						aRecords,
						aDBRecords,
						aSimilarities,
						v_iIndex,
						1,
						out iCount);

					// The conversion runs before the error code is checked, so a conversion
					// exception takes precedence over the library's error.
					PhoneticHash.ConvertRecordToDBAddress(
						v_hSession,
						hRecord,
						aFlags[0],
						aAddressTypes[0],
						aDBRecords[0],
						out aAddresses[0]);

					v_phDBAddress = aAddresses[0];
					v_piSimilarity = aSimilarities[0];
				}
				finally
				{
					PhoneticHash.DestroyRecord(v_hSession, hRecord);
				}
			}
			else
			{
				QPHDBADDRESS_Internal[] aInternalAddresses =
					new QPHDBADDRESS_Internal[1];
				int[] aSimilarity = new int[1];

				// The flat path reads one structure at v_iIndex in UTF-16LE.
				iErrorCode = QPHDBGetAddresses(
					v_hSession,
					(int)EQATCodePage.UTF16LE,
					aInternalAddresses,
					aSimilarity,
					v_iIndex,
					1,
					out iCount);

				v_phDBAddress = ConvertInternalAddressToDBAddress(aInternalAddresses[0]);
				v_piSimilarity = aSimilarity[0];
			}

			// Library errors are checked first. Only a successful call that read zero entries is
			// turned into the GENERAL error.
			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
			else if (iCount == 0)
			{
				// With 3 found addresses, an index of 3 reads nothing and ends here with "Invalid
				// address index: 3".
				throw new QATException(
					EQATErrorCode.GENERAL,
					"Invalid address index: " + v_iIndex);
			}
		}

		/// <summary>
		/// Reads found entries into caller-created records and returns the other data as parallel
		/// arrays. v_phRecords must hold at least v_iMaxCount handles.
		/// </summary>
		static public void DBGetRecords(
			int v_hSession,
			out int[] v_piFlags, 
			out int[] v_piAddressTypes,
			int[] v_phRecords,
			out HQPHDBRECORD[] v_phDBRecords, 
			out int[] v_piSimilarities,
			int v_iStartIndex,
			int v_iMaxCount,
			out int v_piCount)
		{
			// A negative maximum is rejected as GENERAL before anything is allocated.
			if (v_iMaxCount < 0)
			{
				throw new QATException(
					EQATErrorCode.GENERAL,
					"Invalid value of v_iMaxCount: " + v_iMaxCount);
			}

			// The output arrays keep v_iMaxCount slots. Only the first v_piCount are filled, and
			// nothing trims them.
			v_piFlags = new int[v_iMaxCount];
			v_piAddressTypes = new int[v_iMaxCount];
			v_phDBRecords = new HQPHDBRECORD[v_iMaxCount];
			v_piSimilarities = new int[v_iMaxCount];

			// The caller's handle array goes through as is. The library fills those records, and
			// the handles themselves are not replaced.
			UInt32 iErrorCode = QPHDBGetRecords(
				v_hSession,
				v_piFlags,
				v_piAddressTypes,
				v_phRecords,
				v_phDBRecords,
				v_piSimilarities,
				v_iStartIndex,
				v_iMaxCount,
				out v_piCount);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Reads one found entry at v_iIndex into the caller's record v_hRecord.
		/// </summary>
		static public void DBGetRecord(
			int v_hSession,
			out int v_iFlags,
			out int v_iAddressType,
			int v_hRecord,
			out HQPHDBRECORD v_hDBRecord,
			out int v_iSimilarity,
			int v_iIndex)
		{
			int[] aFlags = new int[1];
			int[] aAddressTypes = new int[1];
			int[] aRecords = new int[1];
			HQPHDBRECORD[] aDBRecords = new HQPHDBRECORD[1];
			int[] aSimilarities = new int[1];
			int iCount = 0;

			// The caller's handle is placed in the single slot, so this record receives the field
			// data.
			aRecords[0] = v_hRecord;

			UInt32 iErrorCode = QPHDBGetRecords(
				v_hSession,
				aFlags,
				aAddressTypes,
				aRecords,
				aDBRecords,
				aSimilarities,
				v_iIndex,
				1,
				out iCount);

			// The outs are copied before the error check. On failure the exception hides them
			// anyway, and a read of zero entries leaves them at their defaults with no exception.
			v_iFlags = aFlags[0];
			v_iAddressType = aAddressTypes[0];
			v_hDBRecord = aDBRecords[0];
			v_iSimilarity = aSimilarities[0];

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Starts batch insertion on the session. DBEndBatchInsert on the same session closes it.
		/// </summary>
		static public void DBBeginBatchInsert(int v_hSession)
		{
			UInt32 iErrorCode = QPHDBBeginBatchInsert(v_hSession);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Ends the batch started by DBBeginBatchInsert, and failures are read from the session.
		/// </summary>
		static public void DBEndBatchInsert(int v_hSession)
		{
			UInt32 iErrorCode = QPHDBEndBatchInsert(v_hSession);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// The batch indexing type crosses the boundary as the integer value of the enum.
		/// </summary>
		static public void DBSetBatchIndexingType(
			int v_hSession, 
			EQPHDBBatchIndexingType v_eBatchIndexingType)
		{
			UInt32 iErrorCode = QPHDBSetBatchIndexingType(
				v_hSession,
				(int)v_eBatchIndexingType);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Starts batch indexing for the session. DBGetBatchIndexingProgress and DBGetBatchStatus
		/// report on it, and DBCancelBatch cancels it.
		/// </summary>
		static public void DBRunBatchIndexing(int v_hSession)
		{
			UInt32 iErrorCode = QPHDBRunBatchIndexing(v_hSession);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Reports progress as the integer the library writes, with no scaling applied here.
		/// </summary>
		static public void DBGetBatchIndexingProgress(
			int v_hSession, 
			out int v_piProgress)
		{
			UInt32 iErrorCode = QPHDBGetBatchIndexingProgress(v_hSession, out v_piProgress);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Returns the batch status as the enum the library writes.
		/// </summary>
		static public void DBGetBatchStatus(
			int v_hSession, 
			out EQPHDBBatchStatus v_piBatchStatus)
		{
			UInt32 iErrorCode = QPHDBGetBatchStatus(v_hSession, out v_piBatchStatus);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Cancels the batch on the session, and failures are read from the session error.
		/// </summary>
		static public void DBCancelBatch(int v_hSession)
		{
			UInt32 iErrorCode = QPHDBCancelBatch(v_hSession);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Triggers a database rebuild for the session as one native call, with no further
		/// arguments.
		/// </summary>
		static public void DBRunDatabaseRebuild(int v_hSession)
		{
			UInt32 iErrorCode = QPHDBRunDatabaseRebuild(v_hSession);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// The ID structure goes to the library by ref from a by-value parameter, so changes the
		/// library makes stay in this method.
		/// </summary>
		static public void DBIndexRecord(
			int v_hSession,
			EQPHDBIndexing v_iIndexingType,
			int v_iFlags,
			int v_iAddressType,
			int v_hRecord,
			HQPHDBRECORD v_hDBRecord)
		{
			UInt32 iErrorCode = QPHDBIndexRecord(
				v_hSession,
				v_iIndexingType,
				v_iFlags,
				v_iAddressType,
				v_hRecord,
				ref v_hDBRecord);

			if (iErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(iErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Indexes a QPHDBADDRESS, choosing a temporary record or the flat structure according to
		/// m_bConverAddressesToRecords.
		/// </summary>
		static public void DBIndexAddress(
			int v_hSession,
			EQPHDBIndexing v_iIndexingType,
			QPHDBADDRESS v_pAddress)
		{
			v_pAddress.m_iCodePage = EQATCodePage.UTF16LE;

			UInt32 errorCode = 0;

			// Record lifetime follows DBSearchDuplicatesAdr: created before the try, destroyed in
			// finally, and errors thrown after cleanup.
			if (m_bConverAddressesToRecords)
			{
				int record = 0;
				int flags = 0;
				int addressType = 0;

				PhoneticHash.CreateRecord(v_hSession, out record);

				try
				{
					HQPHDBRECORD personalizedData = new HQPHDBRECORD();
				
					// The flags, type and ID produced by the conversion become the separate
					// arguments of the record indexing call.
					PhoneticHash.ConvertDBAddressToRecord(v_hSession, v_pAddress, record, out flags, out personalizedData, out addressType);

					errorCode = QPHDBIndexRecord(
						v_hSession,
						v_iIndexingType,
						flags,
						addressType,
						record,
						ref personalizedData);
				}
				finally
				{
					PhoneticHash.DestroyRecord(v_hSession, record);
				}
			}
			else
			{
				// The flat path sends only the members copied into the internal structure.
				QPHDBADDRESS_Internal oInternalAddress = ConvertDBAddressToInternalAddress(v_pAddress);
				errorCode = QPHDBIndexAddress(v_hSession, v_iIndexingType, ref oInternalAddress); 
			}

			if (errorCode != 0)
			{
				StringBuilder errorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, errorMsg, errorMsg.Capacity);
				throw new QATException(errorCode, errorMsg.ToString());
			}
		}

		/// <summary>
		/// Returns the number of search rules known to the session.
		/// </summary>
		static public int DBGetSearchRuleCount(int v_hSession) 
		{
			int count = 0;
			UInt32 errorCode = 0;
				
			errorCode = QPHDBGetSearchRuleCount(v_hSession, out count);
			
			if(errorCode != 0)
			{
				StringBuilder errorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, errorMsg, errorMsg.Capacity);
				throw new QATException(errorCode, errorMsg.ToString());
			}
			
			return count;
		}

		/// <summary>
		/// Looks up a rule name by id, using a 256-character buffer whose capacity is passed to the
		/// library.
		/// </summary>
		static public string DBGetSearchRuleNameById(
			int v_hSession,
			int v_iSearchRuleId) 
		{
			UInt32 errorCode = 0;
			StringBuilder ruleName = new StringBuilder(256);

			errorCode = PhoneticHash.QPHDBGetSearchRuleNameById(v_hSession, v_iSearchRuleId, ruleName, ruleName.Capacity);
			if (errorCode != 0)
			{
				StringBuilder errorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, errorMsg, errorMsg.Capacity);
				throw new QATException(errorCode, errorMsg.ToString());
			}

			return ruleName.ToString();
		}

		/// <summary>
		/// This is the reverse lookup of DBGetSearchRuleNameById.
		/// </summary>
		static public int DBGetSearchRuleIdByName(
			int v_hSession,
			string v_szSearchRuleName) 
		{
			// The -1 starting value is replaced by whatever the library writes through out before
			// it is returned.
			int ruleId = -1;
			UInt32 errorCode = 0;

			errorCode = PhoneticHash.QPHDBGetSearchRuleIdByName(v_hSession, v_szSearchRuleName, out ruleId);
			if (errorCode != 0)
			{
				StringBuilder errorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, errorMsg, errorMsg.Capacity);
				throw new QATException(errorCode, errorMsg.ToString());
			}

			return ruleId;
		}

		/// <summary>
		/// Compares two QPHDBADDRESS values under a search rule and returns the duplicate status.
		/// Per-schema similarities are written into the caller's array.
		/// </summary>
		static public EQPHDBDuplicateStatus DBCompareAddresses(
			int v_hSession,
			int v_iSearchRuleId,
			string v_szSearchRuleName,
			string v_szComparisonShemaNames,
			int v_iComparisonSchemaCount,
			QPHDBADDRESS v_poAddress1,
			QPHDBADDRESS v_poAddress2,
			int[] v_piSimilarities)
		{
			// NOT_DUPLICATES is the starting value, which the native call overwrites through out.
			EQPHDBDuplicateStatus duplicateStatus = EQPHDBDuplicateStatus.NOT_DUPLICATES;
			v_poAddress1.m_iCodePage = EQATCodePage.UTF16LE;
			v_poAddress2.m_iCodePage = EQATCodePage.UTF16LE;

			UInt32 errorCode = 0;

			if(m_bConverAddressesToRecords)
			{
				int flags = 0;
				int addressType = 0;
				int record1 = 0;
				// Both temporary records are created before the try block, and the finally block
				// destroys both of them.
				PhoneticHash.CreateRecord(v_hSession, out record1);
				int record2 = 0;
				PhoneticHash.CreateRecord(v_hSession, out record2);

				try
				{
					HQPHDBRECORD personalizedData = new HQPHDBRECORD();
				
					PhoneticHash.ConvertDBAddressToRecord(v_hSession, v_poAddress1, record1, out flags, out personalizedData, out addressType);
					// Flags, ID and type from the two conversions overwrite one another and are
					// not passed on. Only the two record handles reach the comparison.
					PhoneticHash.ConvertDBAddressToRecord(v_hSession, v_poAddress2, record2, out flags, out personalizedData, out addressType);

					// The caller's similarity array is passed straight through, so it must have
					// room for one value per selected comparison schema.
					errorCode = QPHDBCompareRecords(
						v_hSession,
						v_iSearchRuleId,
						v_szSearchRuleName,
						v_szComparisonShemaNames,
						v_iComparisonSchemaCount,
						record1,
						record2,
						v_piSimilarities,
						out duplicateStatus);
				}
				finally
				{
					PhoneticHash.DestroyRecord(v_hSession, record1);
					PhoneticHash.DestroyRecord(v_hSession, record2);
				}
			}
			else
			{
				// Both addresses are copied to the flat structure, so telephones and extended
				// fields are left out of the comparison.
				QPHDBADDRESS_Internal oInternalAddress1 = ConvertDBAddressToInternalAddress(v_poAddress1);
				QPHDBADDRESS_Internal oInternalAddress2 = ConvertDBAddressToInternalAddress(v_poAddress2);

				errorCode = QPHDBCompareAddresses(
					v_hSession,
					v_iSearchRuleId, 
					v_szSearchRuleName, 
					v_szComparisonShemaNames, 
					v_iComparisonSchemaCount, 
					ref oInternalAddress1, 
					ref oInternalAddress2, 
					v_piSimilarities, 
					out duplicateStatus);
			}

			if (errorCode != 0)
			{
				StringBuilder errorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, errorMsg, errorMsg.Capacity);
				throw new QATException(errorCode, errorMsg.ToString());
			}

			return duplicateStatus;
		}

		/// <summary>
		/// Compares two caller-owned records under a search rule. The similarities and the status
		/// come back the same way as in DBCompareAddresses.
		/// </summary>
		static public EQPHDBDuplicateStatus DBCompareRecords(
			int v_hSession,
			int v_iSearchRuleId,
			string v_szSearchRuleName,
			string v_szComparisonShemaNames,
			int v_iComparisonSchemaCount,
			int v_hRecord1,
			int v_hRecord2,
			int[] v_piSimilarities)
		{
			EQPHDBDuplicateStatus duplicateStatus = EQPHDBDuplicateStatus.NOT_DUPLICATES;

			UInt32 errorCode = QPHDBCompareRecords(
				v_hSession,
				v_iSearchRuleId,
				v_szSearchRuleName,
				v_szComparisonShemaNames,
				v_iComparisonSchemaCount,
				v_hRecord1,
				v_hRecord2,
				v_piSimilarities,
				out duplicateStatus);

			if (errorCode != 0)
			{
				StringBuilder errorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, errorMsg, errorMsg.Capacity);
				throw new QATException(errorCode, errorMsg.ToString());
			}

			return duplicateStatus;
		}

		/// <summary>
		/// Creates a named configuration. No session is involved, so failures are read from the
		/// library-wide error.
		/// </summary>
		static public void DBCreateDBConfig(
			String v_szConfigurationName,
			String v_szConfigurationDescription) 
		{
			UInt32 errorCode = QPHDBCreateDBConfig(v_szConfigurationName, v_szConfigurationDescription);
			if (errorCode != 0)
			{
				StringBuilder errorMsg = new StringBuilder(256);
				QPHGetError(errorMsg, errorMsg.Capacity);
				throw new QATException(errorCode, errorMsg.ToString());
			}
		}

		/// <summary>
		/// Creates a configuration from a named template, with the same error handling as
		/// DBCreateDBConfig.
		/// </summary>
		static public void DBCreateDBConfigByTemplate(
			String v_szTemplateName,
			String v_szConfigurationName,
			String v_szConfigurationDescription)
		{
			UInt32 errorCode =
				QPHDBCreateDBConfigByTemplate(
				v_szTemplateName, 
				v_szConfigurationName, 
				v_szConfigurationDescription);

			if (errorCode != 0)
			{
				StringBuilder errorMsg = new StringBuilder(256);
				QPHGetError(errorMsg, errorMsg.Capacity);
				throw new QATException(errorCode, errorMsg.ToString());
			}
		}

		/// <summary>
		/// Deletes a configuration. The flag decides whether a missing configuration counts as an
		/// error.
		/// </summary>
		static public void DBDeleteDBConfig(
			String v_szConfigurationName,
			bool v_bReturnErrorIfConfigDoesNotExist)
		{
			// The bool is passed as 1 for true and 0 for false, matching the int parameter of the
			// native call.
			int returnErrorIfConfigDoesNotExist = 0;

			if (v_bReturnErrorIfConfigDoesNotExist)
			{
				returnErrorIfConfigDoesNotExist = 1;
			}

			UInt32 errorCode = QPHDBDeleteDBConfig(v_szConfigurationName, returnErrorIfConfigDoesNotExist);
			if(errorCode != 0)
			{
				StringBuilder errorMsg = new StringBuilder(256);
				QPHGetError(errorMsg, errorMsg.Capacity);
				throw new QATException(errorCode, errorMsg.ToString());
			}
		}

		/// <summary>
		/// Returns whether a configuration exists, reading the library's int result.
		/// </summary>
		static public bool DBConfigExists(String v_szConfigurationName) 
		{
			int configurationExists = 0;

			UInt32 errorCode = QPHDBConfigExists(v_szConfigurationName, ref configurationExists);
			if(errorCode != 0)
			{
				StringBuilder errorMsg = new StringBuilder(256);
				QPHGetError(errorMsg, errorMsg.Capacity);
				throw new QATException(errorCode, errorMsg.ToString());
			}

			// Only 0 means absent, and any other value the library writes counts as existing.
			if (configurationExists == 0) 
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns the number of configurations, which gives the id range for DBGetConfigName.
		/// </summary>
		static public int DBGetConfigCount() 
		{
			int configurationCount = 0;

			UInt32 errorCode = QPHDBGetConfigCount(ref configurationCount);
			if(errorCode != 0)
			{
				StringBuilder errorMsg = new StringBuilder(256);
				QPHGetError(errorMsg, errorMsg.Capacity);
				throw new QATException(errorCode, errorMsg.ToString());
			}

			return configurationCount;
		}

		/// <summary>
		/// Returns a configuration name through a 256-character buffer whose capacity is passed to
		/// the library.
		/// </summary>
		static public String DBGetConfigName(int v_iConfigurationId) 
		{
			StringBuilder configurationName = new StringBuilder(256);

			UInt32 errorCode = QPHDBGetConfigName(v_iConfigurationId, configurationName, configurationName.Capacity);
			if(errorCode != 0)
			{
				StringBuilder errorMsg = new StringBuilder(256);
				QPHGetError(errorMsg, errorMsg.Capacity);
				throw new QATException(errorCode, errorMsg.ToString());
			}

			return configurationName.ToString();
		}
		
		/// <summary>
		/// Data extraction takes a session handle, but failures are read from the library-wide
		/// error.
		/// </summary>
		static public void DBBeginDataExtraction(int v_hSession) 
		{
			UInt32 ErrorCode = QPHDBBeginDataExtraction(v_hSession);

			if (ErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetError(oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(ErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Ends the extraction started by DBBeginDataExtraction, with the same error source.
		/// </summary>
		static public void DBEndDataExtraction(int v_hSession) 
		{
			UInt32 ErrorCode = QPHDBEndDataExtraction(v_hSession);
	
			if (ErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetError(oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(ErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Reads up to v_iMaxCount stored addresses starting at v_iStartIndex. It returns the
		/// number read and sets o_iNextIndex to the index the next call should start from.
		/// </summary>
		static public int DBReadAddressesTableAdr(
			Int32 v_hSession,
			Int32 v_iStartIndex, 
			Int32 v_iMaxCount,
			out QPHDBADDRESS[] o_aoAddresses,
			out Int32 o_iNextIndex)
		{
			int actualRecordSize = 0;
			// -1 is the starting next index. The record path replaces it with v_iStartIndex, and
			// the flat path passes it to the library by ref.
			o_iNextIndex = -1;

			UInt32 ErrorCode = 0;

			// The record path reads one address per native call into a fresh temporary record.
			if(m_bConverAddressesToRecords)
			{
				int[] flags = new int[1];
				int[] addressTypes = new int[1];
				int[] records = new int[1];
				HQPHDBRECORD[] dbRecords = new HQPHDBRECORD[1];

				QPHDBADDRESS[] addresses = new QPHDBADDRESS[v_iMaxCount];

				int readCount = 0;

				// With a maximum of 0 the loop does not run, so the method returns 0 and hands
				// back v_iStartIndex as the next index.
				o_iNextIndex = v_iStartIndex;

				// With start 10 and maximum 3, each pass reads one entry at the current next index
				// and advances it. The loop stops after three entries, at an empty read, or when
				// the next index comes back as -1.
				for (int i = 0; i < v_iMaxCount; i++)
				{
					int record;
					// Each address gets its own record, which is destroyed at the end of the same
					// pass.
					PhoneticHash.CreateRecord(v_hSession, out record);

					try
					{
						records[0] = record;

						// The count read goes into readCount; o_iNextIndex gives the position of
						// the next call.
						ErrorCode = QPHDBReadAddressesTable(v_hSession, flags, addressTypes, records, dbRecords, o_iNextIndex, 1, ref readCount, ref o_iNextIndex);
						
						if (ErrorCode != 0)
						{
							StringBuilder oErrorMsg = new StringBuilder(256);
							QPHGetError(oErrorMsg, oErrorMsg.Capacity);
							throw new QATException(ErrorCode, oErrorMsg.ToString());
						}

						// A call that reads nothing ends the table; the record is still destroyed
						// by finally.
						if (readCount == 0) break;

						// Conversion is the only step that uses the data read. A FormatException
						// or QATException here ends the whole read after the record is destroyed.
						PhoneticHash.ConvertRecordToDBAddress(v_hSession, record, flags[0], addressTypes[0], dbRecords[0], out addresses[i]);

						++actualRecordSize;

						// A next index of -1 ends the table after the address read on this call.
						if (o_iNextIndex == -1) break;
					}
					finally
					{
						PhoneticHash.DestroyRecord(v_hSession, record);
					}
				}

				// The result is trimmed to the number actually converted. Two addresses read with
				// a maximum of 5 give a two-element array.
				o_aoAddresses = new QPHDBADDRESS[actualRecordSize];
				
				if (actualRecordSize != 0)
				{
					for (int i = 0; i < actualRecordSize; i++) 
					{
						o_aoAddresses[i] = addresses[i];
					}
				}
			}
			else
			{
				// The flat path reads the whole page in one call into a buffer of v_iMaxCount
				// structures.
				QPHDBADDRESS_Internal[] aInternalAddresses = new QPHDBADDRESS_Internal[v_iMaxCount];

				// The library writes the count read and the next index straight into the locals by
				// ref.
				ErrorCode = QPHDBReadAddressesTableAdr(v_hSession, (int)EQATCodePage.UTF16LE,  aInternalAddresses, v_iStartIndex, v_iMaxCount, ref actualRecordSize, ref o_iNextIndex);

				if (ErrorCode != 0)
				{
					StringBuilder oErrorMsg = new StringBuilder(256);
					QPHGetError(oErrorMsg, oErrorMsg.Capacity);
					throw new QATException(ErrorCode, oErrorMsg.ToString());
				}

				o_aoAddresses = new QPHDBADDRESS[actualRecordSize];

				if (actualRecordSize != 0) 
				{
					for (int i = 0; i < actualRecordSize; i++) 
					{
						o_aoAddresses[i] = ConvertInternalAddressToDBAddress(aInternalAddresses[i]);
					}
				}
			}

			return actualRecordSize;
		}

		/// <summary>
		/// Reads a page of the address table into caller-created records, with the other data
		/// returned as trimmed arrays.
		/// </summary>
		static public int DBReadAddressesTable(
			Int32 v_hSession,
			Int32 v_iStartIndex, 
			Int32 v_iMaxCount,
			ref int[] o_aiFlags,
			ref int[] o_aiAddressTypes,
			int[] o_ahRecords,
			ref HQPHDBRECORD[] o_ahDBRecords,
			out Int32 o_iNextIndex) 
		{
			// Staging arrays of v_iMaxCount slots receive the raw results before they are trimmed
			// into the ref outputs.
			int[] aFlags = new int[v_iMaxCount];
			int[] aAddressTypes = new int[v_iMaxCount];
			HQPHDBRECORD[] aDBRecords = new HQPHDBRECORD[v_iMaxCount];

			int actualRecordSize = 0;
			o_iNextIndex = -1;

			// o_ahRecords goes through unchanged, so it must hold at least v_iMaxCount handles for
			// the library to fill.
			UInt32 ErrorCode = QPHDBReadAddressesTable(v_hSession, aFlags, aAddressTypes, o_ahRecords, aDBRecords, v_iStartIndex, v_iMaxCount, ref actualRecordSize, ref o_iNextIndex);

			if (ErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetError(oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(ErrorCode, oErrorMsg.ToString());
			}
	
			// The ref arrays are replaced by new arrays of exactly the count read, so arrays the
			// caller passed in are not reused.
			o_aiFlags = new int[actualRecordSize];
			o_aiAddressTypes = new int[actualRecordSize];
			o_ahDBRecords = new HQPHDBRECORD[actualRecordSize];

			if (actualRecordSize != 0) 
			{
				for (int i = 0; i < actualRecordSize; i++) 
				{
					o_aiFlags[i] = aFlags[i];
					o_aiAddressTypes[i] = aAddressTypes[i];
					o_ahDBRecords[i] = aDBRecords[i];
				}
			}

			return actualRecordSize;
		}

		/// <summary>
		/// Returns the total number of addresses stored, reading failures from the library-wide
		/// error.
		/// </summary>
		static public int DBGetAddressCount(Int32 v_hSession)
		{
			int addressCount = 0;
			UInt32 ErrorCode = QPHDBGetAddressCount(v_hSession, ref addressCount);
	
			if (ErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetError(oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(ErrorCode, oErrorMsg.ToString());
			}

			return addressCount;
		}

		/// <summary>
		/// Looks up one stored address by ID and type. The found flag is returned separately from
		/// the address.
		/// </summary>
		static public void DBGetAddressByID(
			Int32 v_hSession,
			HQPHDBRECORD v_hDBRecord,
			Int32 v_iAddressType, 
			out QPHDBADDRESS o_oAddress,
			out bool o_bAddressFound)
		{
			o_oAddress = new QPHDBADDRESS();

			int addressFound = 0;
			UInt32 ErrorCode = 0;

			// In the record path, the stored address is loaded into a temporary record and then
			// converted.
			if(m_bConverAddressesToRecords)
			{
				int flags = 0;

				// The record handle is declared inline in the call, and the finally block below
				// destroys it.
				PhoneticHash.CreateRecord(v_hSession, out int recordAddress);

				try
				{
					// Only the flags come from this call. The address type and ID given to the
					// conversion are the ones the caller passed in.
					ErrorCode = QPHDBGetRecordByID(v_hSession, ref v_hDBRecord, v_iAddressType, ref flags, recordAddress, ref addressFound);
					
					if (ErrorCode != 0)
					{
						StringBuilder oErrorMsg = new StringBuilder(256);
						QPHGetError(oErrorMsg, oErrorMsg.Capacity);
						throw new QATException(ErrorCode, oErrorMsg.ToString());
					}

					// The conversion runs whatever the found flag says.
					PhoneticHash.ConvertRecordToDBAddress(v_hSession, recordAddress, flags, v_iAddressType, v_hDBRecord, out o_oAddress);
				}
				finally
				{
					PhoneticHash.DestroyRecord(v_hSession, recordAddress);
				}
			}
			else
			{
				// The flat path receives the stored address directly as the internal structure.
				QPHDBADDRESS_Internal oInternalAddress = new QPHDBADDRESS_Internal();

				ErrorCode = QPHDBGetAddressByID(v_hSession, ref v_hDBRecord, v_iAddressType, ref oInternalAddress, ref addressFound);

				if (ErrorCode != 0)
				{
					StringBuilder oErrorMsg = new StringBuilder(256);
					QPHGetError(oErrorMsg, oErrorMsg.Capacity);
					throw new QATException(ErrorCode, oErrorMsg.ToString());
				}

				o_oAddress = ConvertInternalAddressToDBAddress(oInternalAddress);
			}

			// Any nonzero found value becomes true.
			o_bAddressFound = addressFound != 0;
		}

		/// <summary>
		/// Loads a stored address by ID and type into the caller's record and returns its flags and
		/// a found flag.
		/// </summary>
		static public void DBGetRecordByID(
			Int32 v_hSession,
			HQPHDBRECORD v_hDBRecord,
			Int32 v_iAddressType, 
			out int v_iFlags,
			Int32 v_hRecord,
			out bool o_bAddressFound) 
		{
			// The flags start at 0 because the same variable goes to the library by ref.
			v_iFlags = 0;
			int addressFound = 0;

			UInt32 ErrorCode = QPHDBGetRecordByID(v_hSession, ref v_hDBRecord, v_iAddressType, ref v_iFlags, v_hRecord, ref addressFound);
	
			if (ErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetError(oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(ErrorCode, oErrorMsg.ToString());
			}

			o_bAddressFound = addressFound != 0;
		}

		/// <summary>
		/// Returns the check data for an input record through ref parameters. Each one starts at
		/// zero or empty, so the native call has defined values to read.
		/// </summary>
		static public void DBGetCheckData(
			Int32 v_hSession, 
			out Int32 v_piSearchRuleId, 
			out string v_szSearchRuleName, 
			Int32 v_hInputRecord, 
			out HQPHDBRECORD v_poAddressID,
			out Int32 v_piAddressType,
			out Int32 v_piFlags,
			out Int32 v_piSearchFlags,
			out Int32 v_piResultFlags)
		{
			// These defaults are what the caller would see from the outs if the library left them
			// unchanged.
			v_piSearchRuleId = 0;
			StringBuilder searchRuleName = new StringBuilder(256);
			v_poAddressID = new HQPHDBRECORD();
			v_piAddressType = 0;
			v_piFlags = 0;
			v_piSearchFlags = 0;
			v_piResultFlags = 0;

			UInt32 ErrorCode = QPHDBGetCheckData(
				v_hSession,
				ref v_piSearchRuleId,
				searchRuleName, 
				searchRuleName.Capacity, 
				v_hInputRecord, 
				ref v_poAddressID, 
				ref v_piAddressType,
				ref v_piFlags,
				ref v_piSearchFlags,
				ref v_piResultFlags);

			// The rule name is copied out before the error check. The exception still hides it
			// from the caller on failure.
			v_szSearchRuleName = searchRuleName.ToString();

			if (ErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(ErrorCode, oErrorMsg.ToString());
			}
		}

		/// <summary>
		/// Returns the check data as a QPHDBADDRESS, either read into a temporary record and
		/// converted, or read as the flat structure.
		/// </summary>
		static public void DBGetCheckDataAdr(
			Int32 v_hSession, 
			out Int32 v_piSearchRuleId, 
			out string v_szSearchRuleName, 
			out QPHDBADDRESS v_poAddress,
			out Int32 v_piSearchFlags, 
			out Int32 v_piResultFlags)
		{
			v_piSearchRuleId = 0;
			StringBuilder searchRuleName = new StringBuilder(256);
			v_poAddress = new QPHDBADDRESS();
			v_piSearchFlags = 0;
			v_piResultFlags = 0;
			// This code page is sent only on the flat path. The record path relies on CreateRecord
			// having set UTF-16LE.
			EQATCodePage codePage = EQATCodePage.UTF16LE;

			UInt32 ErrorCode = 0;

			// The record path fetches the check data into a temporary record, then converts it
			// using the flags, type and ID that came with it.
			if (m_bConverAddressesToRecords)
			{
				int flags = 0;
				int addressType = 0;
				HQPHDBRECORD personalizedData = new HQPHDBRECORD();

				int record;
				PhoneticHash.CreateRecord(v_hSession, out record);

				try
				{
					// The error code is kept and checked only after the conversion and the
					// record's destruction.
					ErrorCode = QPHDBGetCheckData(
						v_hSession,
						ref v_piSearchRuleId,
						searchRuleName,
						searchRuleName.Capacity,
						record,
						ref personalizedData,
						ref addressType,
						ref flags,
						ref v_piSearchFlags,
						ref v_piResultFlags);

					// The conversion runs even when the native call failed, so a conversion
					// exception can take the place of the library error.
					PhoneticHash.ConvertRecordToDBAddress(v_hSession, record, flags, addressType, personalizedData, out v_poAddress);
				}
				finally
				{
					PhoneticHash.DestroyRecord(v_hSession, record);
				}
			}
			else
			{
				// The flat path reads the address directly into the internal structure.
				QPHDBADDRESS_Internal oInternalAddress = new QPHDBADDRESS_Internal();

				ErrorCode = QPHDBGetCheckDataAdr(
					v_hSession,
					ref v_piSearchRuleId,
					searchRuleName, 
					searchRuleName.Capacity,
					(int)codePage,
					ref oInternalAddress,
					ref v_piSearchFlags, 
					ref v_piResultFlags);

				// The copy back into QPHDBADDRESS happens before the error check, on this path as
				// well.
				v_poAddress = ConvertInternalAddressToDBAddress(oInternalAddress);
			}

			// The rule name is read after either path runs, so it reflects whatever the library
			// wrote into the buffer.
			v_szSearchRuleName = searchRuleName.ToString();

			if (ErrorCode != 0)
			{
				StringBuilder oErrorMsg = new StringBuilder(256);
				QPHGetSessionError(v_hSession, oErrorMsg, oErrorMsg.Capacity);
				throw new QATException(ErrorCode, oErrorMsg.ToString());
			}
		}
		#endregion
		#endregion
	}

}
