/*
 * Performs create, retrieve, update, state change and delayed delete for one CRM entity type,
 * chosen by logical name, converting between a keyed CRMFieldsEx field set and CRM dynamic-entity
 * properties or fetch XML. The constructor checks the name against the name manager and builds a
 * fixed default field list. Initialize must run next: it attaches the SDK and metadata services,
 * reads the skip-access-check registry flag, and overlays field settings from the default
 * customization XML and then from the organization's config file. Until then IsInitialized is
 * false and most public operations throw. Writes map each field to a typed property by its
 * metadata attribute type. Reads build fetch XML from the field masks, parse each result row back
 * into the fields, and for activity entities add participant names through a direct SQL query on
 * ActivityParty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using CrmSdk = Microsoft.Crm.Sdk;
using beltavia.Common;
using beltavia.Common.Interop;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.Core.Settings;
using beltavia.MsCrm.MsCrmInterop.CrmMetadataWeb;
using beltavia.MsCrm.MsCrmInterop.CrmSdkWeb;
using beltavia.MsCrm.SqlInterop;
using System.Collections;
using System.Data.SqlClient;
using AccessRights = beltavia.MsCrm.MsCrmInterop.CrmSdkWeb.AccessRights;
using CrmNumber = beltavia.MsCrm.MsCrmInterop.CrmSdkWeb.CrmNumber;


namespace beltavia.MsCrm.MsCrmInterop
{
	/// <summary>
	/// CRM object wrapper class provides CRUD operations for CRM objects
	/// </summary>
	public class CrmObjectWrapper
	{
		/// <summary>
		/// Object logical name
		/// </summary>
		private readonly string m_sLogicalName;

		/// <summary>
		/// Web-service object
		/// </summary>
		private MsCrmSdkWebService m_svcCrm;

		/// <summary>
		/// Object connection string
		/// </summary>
		private string m_sConnectionString;

		/// <summary>
		/// Crm configuration file
		/// </summary>
		private CRMConfigFile m_oConfigFile;

		/// <summary>
		/// Used fields
		/// </summary>
		private CRMFieldsEx m_oFields;

		/// <summary>
		/// Web-service object
		/// </summary>
		private MsCrmMetadataWebService m_svcMetadata;

		/// <summary>
		/// Name of the organization
		/// </summary>
		private string m_sOrganizationName;

		/// <summary>
		/// Flag determines whether to process inactive instances when calling Retrieve()
		/// method or not
		/// </summary>
		private bool m_bProcessInactive;

		/// <summary>
		/// Current workflow user's id. Needed to check accesss rights
		/// </summary>
		private Guid m_gUserId;


		/// <summary>
		/// Objects name manager (used for object type codes resolution)
		/// </summary>
		private MsCrmObjectsNameManager _oObjectsNameMgr;

		/// <summary>
		/// Objects attributes manager (used to get attribute the type (boolean, int, etc.))
		/// </summary>
		private MsCrmObjectAttributeManager _oObjectsAttrMgr;

		/// <summary>
		/// Metadata of all CRM objects
		/// </summary>
		private MsCrmObjectsMetadataManager _oObjectsMetadataMgr;

		/// <summary>
		/// Used to skip access rights check in case of critical operations
		/// </summary>
		private bool _bSkipAcrCheck;


		// delayed delete

		/// <summary>
		/// Table containing objects ids of delayed delete
		/// </summary>
		private DelayedDeleteTable _tblDelayedDelete;

		/// <summary>
		/// Whether the current user has admin privileges
		/// </summary>
		private readonly bool _bIsAdmin;


		/// <summary>
		/// Checks that the name manager exists and knows the logical name, then builds the
		/// per-entity attribute manager and the built-in field list. No service is stored here, so
		/// the instance stays uninitialized until Initialize is called. A null name manager or an
		/// unknown entity name throws QCrmException with InvalidArgument.
		/// </summary>
		public CrmObjectWrapper( String v_sEntityLogicalName, MsCrmObjectsNameManager objNameManager,
				MsCrmObjectsMetadataManager objMetadataManager, bool isAdmin )
		{
			if
			(
					objNameManager == null 
					)
			{
				throw new QCrmException( QCrmErrorMessages.ArgumentIsNull,
						"v_oMetadata", QCrmException.ErrorTypes.InvalidArgument );
			}

			if
			(
					!objNameManager.Contains( v_sEntityLogicalName ) 
					)
			{
				throw new QCrmException( "Entity name is not valid",
						"v_sEntityLogicalName", QCrmException.ErrorTypes.InvalidArgument );
			}

			_bIsAdmin = isAdmin;

			// internal fields
			_oObjectsNameMgr = objNameManager;
			// The attribute manager holds only this entity's attributes, so every later Contains
			// or indexer lookup by schema name is scoped to this entity, and names belonging to
			// other entities are treated as unknown and skipped.
			_oObjectsAttrMgr = new MsCrmObjectAttributeManager( objMetadataManager[ v_sEntityLogicalName ].Attributes );
			_oObjectsMetadataMgr = objMetadataManager;

			// object wrapper fields
			m_sLogicalName = v_sEntityLogicalName;
			
			// Default fields exist from construction, so Fields and GetFieldsByMask already return
			// the built-in keys before Initialize. Initialize only adjusts masks and schema names
			// and appends numbered extension fields.
			InitializeDefaultFields();
		}

		public CRMFieldsEx Fields
		{
			get{
				// Returns a new CRMFieldsEx built from the internal set, so callers fill values in
				// their own instance. This is the usual template passed to Retrieve, Create and
				// Update.
				return new CRMFieldsEx( m_oFields );
			}
		}

		public string IdFieldName
		{
			get{
				// Activity entity types share "activityid"; any other name gets "<lowercased
				// name>id", e.g. "Account" gives "accountid".
				return CrmObjectWrapper.GetIdFieldName( LogicalName );
			}
		}

		public bool IsInitialized
		{
			get{
				// Initialization is judged only by the SDK service reference, which Initialize
				// assigns first.
				return ( m_svcCrm != null );
			}
		}

		public string LogicalName
		{
			get{
				return m_sLogicalName;
			}
		}

		public bool SkipAcrCheck
		{
			get { return _bSkipAcrCheck; }
		}

		public EntityMetadata Metadata
		{
			get
			{
				try
				{
					// Any failure in the metadata lookup yields null rather than an exception, so
					// callers of Metadata must test for null.
					return _oObjectsMetadataMgr[ LogicalName ];
				}
				catch ( Exception )
				{					
					return null;
				}
			}
		}

		public int TypeCode
		{
			get
			{
				try
				{
					// A null Metadata or a missing type code value raises inside the try, so both
					// cases return -1.
					return Metadata.ObjectTypeCode.Value;
				}
				catch ( Exception )
				{					
					return -1;
				}
			}
		}


		/// <summary>
		/// Creates object with specified fields
		/// </summary>
		public Guid Create( CRMFieldsEx v_oFields )
		{
			// Requires Initialize. Converts non-empty fields whose schema names exist in this
			// entity's metadata, wraps them in a dynamic entity and sends a CreateRequest. Returns
			// the new record's id.
			if ( !IsInitialized )
			{
				throw new QCrmException( QCrmErrorMessages.ObjectNotInitialized,
					typeof( CrmObjectWrapper ).Name, QCrmException.ErrorTypes.InvalidOperation );
			}

			if ( v_oFields == null )
			{
				throw new QCrmException( QCrmErrorMessages.ArgumentIsNull,
					"v_oFields", QCrmException.ErrorTypes.InvalidArgument );
			}

			// create dynamic entity
			DynamicEntity oEntity = new DynamicEntity();
			oEntity.Name = LogicalName;
			// Passing false drops blank values, so a create never sends empty properties. Clearing
			// a value needs Update, which passes true.
			oEntity.Properties = GetObjectPropertiesFromFields( v_oFields, false );	// do not process empty fields

			TargetCreateDynamic oTarget = new TargetCreateDynamic();
			oTarget.Entity = oEntity;

			// create request
			CreateRequest oRequest = new CreateRequest();
			oRequest.Target = oTarget;

			try
			{
				// A null response and a SOAP fault both become QCrmWebServiceException carrying
				// the request. The fault detail text is not included.
				CreateResponse oResponse = (CreateResponse) m_svcCrm.Execute( oRequest );
				if ( oResponse == null )
				{
					throw new QCrmWebServiceException( "Cannot create object", oRequest );
				}

				return oResponse.id;
				
			}
			catch ( System.Web.Services.Protocols.SoapException )
			{
				throw new QCrmWebServiceException( "Cannot create object", oRequest );
			}
		}


		/// <summary>
		/// Creates object with specified fields
		/// </summary>
		public Guid Create( string v_sObjectXml )
		{
			// Same create flow as the field-based overload, but the properties come from the child
			// elements of the XML root, each named by attribute schema name, e.g.
			// <x><name>abc</name></x> gives a string property "name" if the entity has that
			// attribute.
			if ( !IsInitialized )
			{
				throw new QCrmException( QCrmErrorMessages.ObjectNotInitialized,
					typeof( CrmObjectWrapper ).Name, QCrmException.ErrorTypes.InvalidOperation );
			}

			if ( string.IsNullOrEmpty( v_sObjectXml ) )
			{
				throw new QCrmException( QCrmErrorMessages.ArgumentIsNull,
					"v_sObjectXml", QCrmException.ErrorTypes.InvalidArgument );
			}

			// create dynamic entity
			DynamicEntity oEntity = new DynamicEntity();
			oEntity.Name = LogicalName;
			// An unparsable document becomes an InvalidDataFormat QCrmException. Conversion errors
			// on individual values, such as a bad decimal, propagate as the raw .NET exception
			// because this call sits outside the try block.
			oEntity.Properties = GetObjectPropertiesFromXml( v_sObjectXml );

			TargetCreateDynamic oTarget = new TargetCreateDynamic();
			oTarget.Entity = oEntity;

			// create request
			CreateRequest oRequest = new CreateRequest();
			oRequest.Target = oTarget;

			try
			{
				CreateResponse oResponse = (CreateResponse)m_svcCrm.Execute( oRequest );
				if ( oResponse == null )
				{
					throw new QCrmWebServiceException( "Cannot create object", oRequest );
				}

				return oResponse.id;

			}
			catch ( System.Web.Services.Protocols.SoapException )
			{
				throw new QCrmWebServiceException( "Cannot create object", oRequest );
			}
		}

		/// <summary>
		/// Sets object state
		/// </summary>
		/// <param name="objId">Object identifier</param>
		/// <param name="active">Whether to activate or deactivate the object</param>
		public void SetObjectState( Guid objId, bool active )
		{
			// Sends a SetStateDynamicEntity request for one record of this entity, naming the
			// target state as text.
			SetStateDynamicEntityRequest oRequest = new SetStateDynamicEntityRequest();
			oRequest.Entity = new Moniker();
			oRequest.Entity.Id = objId;
			oRequest.Entity.Name = LogicalName;
			oRequest.Status = -1;
			oRequest.State = active ? "Active" : "Inactive";
			// The comparison is case-insensitive, so "Lead" also takes the lead branch. Leads use
			// "Open" and "Qualified"; every other entity uses "Active" and "Inactive".
			if ( LogicalName.ToLower() == "lead" )
			{
				oRequest.State = active ? "Open" : "Qualified";
			}

			m_svcCrm.Execute( oRequest );
		}

		/// <summary>
		/// Checks whether an object with specified identifier exists in CRM database
		/// </summary>
		public bool IsObjectExists( Guid objId )
		{
			// The fetch selects only the id attribute and filters on equality with the id. For
			// entity "contact" the condition is on 'contactid'; for activity types it is on
			// 'activityid'.
			String sFetch = String.Format(
				"<fetch mapping='logical'>" +
					"<entity name='{0}'>" +
						"<attribute name='{1}'/>" +
						"<filter type='and'>" +
							"<condition attribute='{1}' operator='eq' value='{2}'/>" +
						"</filter>" +
					"</entity>" +
				"</fetch>", LogicalName, GetIdFieldName( LogicalName ), GuidHelper.ToString( objId ) );

			// execute fetch
			String sResult;

			sResult = m_svcCrm.Fetch( sFetch );

			XmlDocument oResult = new XmlDocument();
			// The fetch result is parsed as a document. A missing root returns false; otherwise
			// any child under the root (one result row) means the record exists.
			oResult.InnerXml = sResult;

			if ( oResult.DocumentElement == null )
			{
				return false;
			}

			return ( oResult.DocumentElement.ChildNodes.Count != 0 );
		}

		/// <summary>
		/// Deactivates the object if requested and schedules it for delayed delete
		/// </summary>
		public void DeleteDelayed( Guid v_gObjectId, bool deactivateBeforeDelete = true )
		{
			// Ids not found in CRM are ignored, so no delayed-delete row is written for a missing
			// record.
			if ( !IsObjectExists( v_gObjectId ) )
			{
				return;
			}

			if ( deactivateBeforeDelete )
			{
				// Deactivation goes through SetObjectState, so a lead is set to "Qualified" rather
				// than "Inactive".
				this.SetObjectState( v_gObjectId, false );
			}

			// The CRM record is not deleted here. Only its id and logical name are stored in the
			// delayed-delete table, which Initialize creates, so Initialize must have run first.
			_tblDelayedDelete.InsertObject( v_gObjectId, m_sLogicalName );
		}

		/// <summary>
		/// Removes deleted object info from the delayed delete table
		/// </summary>
		public void RemoveDeleteDelayed( Guid v_gObjectId )
		{
			// Only the table row matching the id is removed. No request is sent to CRM.
			_tblDelayedDelete.RemoveObject( v_gObjectId );
		}

		/// <summary>
		/// Creates fetch-xml attribute list from specified fields
		/// </summary>
		private static string GetFetchByFields( CRMFieldsEx v_oFields )
		{
			// Returns one fetch fragment per field, to be placed inside the <entity> element. As a
			// side effect, every value in the passed set is cleared to empty, including the fields
			// that are skipped.
			StringBuilder oBuilder = new StringBuilder();

			for ( int i = 0; i < v_oFields.Count; i++ )
			{
				v_oFields[ i ] = string.Empty;

				// Activity-party fields are filled later by the SQL query, and composite fields
				// have no CRM column, so neither appears in the fetch.
				if ( v_oFields.CheckFieldMask( i, QModules.ActivityParty ) )
				{
					continue;
				}

				if ( v_oFields.CheckFieldMask( i, QModules.Composite ) )
				{
					continue;
				}

				// The stored schema name is XML-escaped. When the unescaped form contains a
				// link-entity element and the field is a Reference, that raw XML is inserted so
				// the fetch joins the related entity. Otherwise an attribute element is emitted,
				// e.g. "telephone1" gives <attribute name='telephone1'/>.
				String sSchemaName = Common.Convert.XmlStringToString( v_oFields.GetCrmName( i ) );
				bool bAttribute = ( sSchemaName.IndexOf( "<link-entity" ) < 0 );
				if ( !v_oFields.CheckFieldMask( i, QModules.Reference ) || bAttribute )
				{
					oBuilder.AppendFormat( "<attribute name='{0}'/>", v_oFields.GetCrmName( i ) );
				}
				else
				{
					oBuilder.Append( sSchemaName );
				}

				// The line break only separates fragments; the fetch would parse the same without
				// it.
				oBuilder.Append( "\r\n" );
			}

			return oBuilder.ToString();
		}

		/// <summary>
		/// Gets specified fields based on module mask
		/// </summary>
		public CRMFieldsEx GetFieldsByMask( QModules v_eFieldMask )
		{
			// Delegates to the CRMFieldsEx constructor that filters the internal set by the given
			// module mask.
			return new CRMFieldsEx( m_oFields, v_eFieldMask );
		}

		/// <summary>
		/// Prepares MS CRM object's properties from specified fields
		/// </summary>
		public Property[] GetObjectPropertiesFromFields( CRMFieldsEx v_oFields, bool v_bIncludeEmptyFields )
		{
			// Walks the fields in order and maps each one to a typed property chosen by its
			// metadata attribute type. A field is skipped when it has no schema name, when the
			// name is unknown to this entity, when its type has no case (e.g. Lookup or Customer),
			// or when its value fails to parse. Empty values are skipped unless
			// v_bIncludeEmptyFields is true. Even then, only the Boolean, DateTime, Memo, String
			// and State cases emit a property for an empty value.
			ArrayList oProperties = new ArrayList();

			for ( int i = 0; i < v_oFields.Count; i++ )
			{
				string attrName = v_oFields.GetCrmName( i );

				if ( string.IsNullOrEmpty( attrName ) )
				{
					continue;
				}

				string fieldValue = v_oFields[ i ];
				if ( !string.IsNullOrEmpty( fieldValue ) )
				{
					// Only space characters are trimmed; tabs and line breaks stay in the value.
					fieldValue = fieldValue.Trim( ' ' );
				}

				// The emptiness test runs on the trimmed value, so "   " counts as empty.
				if ( string.IsNullOrEmpty( fieldValue ) && !v_bIncludeEmptyFields )
				{
					continue;
				}

				if ( !_oObjectsAttrMgr.Contains( attrName ) )
				{
					continue;
				}

				AttributeMetadata oAttribute = _oObjectsAttrMgr[ attrName ];

				switch ( oAttribute.AttributeType.Value )
				{
					case AttributeType.Boolean:
					{
						CrmBooleanProperty oProperty = new CrmBooleanProperty();
						oProperty.Name = attrName;
						oProperty.Value = new CrmBoolean();
						// The text-to-bool rules live in Common.Convert.ObjectToBool, and an empty
						// value still produces a property here.
						oProperty.Value.Value = Common.Convert.ObjectToBool( fieldValue );

						oProperties.Add( oProperty );
						break;
					}

					case AttributeType.DateTime:
					{
						CrmDateTimeProperty oProperty = new CrmDateTimeProperty();
						oProperty.Name = attrName;
						oProperty.Value = new CrmDateTime();
						// Date text is passed through unparsed, so its format is interpreted by
						// CRM.
						oProperty.Value.Value = fieldValue;

						oProperties.Add( oProperty );
						break;
					}

					case AttributeType.Decimal:
					{
						CrmDecimalProperty oProperty = new CrmDecimalProperty();
						oProperty.Name = attrName;
						oProperty.Value = new CrmDecimal();
						// Decimal.Parse uses the current culture. The continue in the catch
						// applies to the enclosing for loop, so a bad number drops only this field
						// and processing moves to the next one.
						try
						{
							if ( !String.IsNullOrEmpty( fieldValue ) )
							{
								oProperty.Value.Value = Decimal.Parse( fieldValue );
								oProperties.Add( oProperty );
							}
						}
						catch
						{
							// Skip this field
							continue;
						}
						break;
					}

					case AttributeType.Float:
					{
						CrmFloatProperty oProperty = new CrmFloatProperty();
						oProperty.Name = attrName;
						oProperty.Value = new CrmFloat();
						try
						{
							if ( !String.IsNullOrEmpty( fieldValue ) )
							{
								oProperty.Value.Value = Double.Parse( fieldValue );
								oProperties.Add( oProperty );
							}
						}
						catch
						{
							// Skip this field
							continue;
						}
						break;
					}

					case AttributeType.Integer:
					{
						CrmNumberProperty oProperty = new CrmNumberProperty();
						oProperty.Name = attrName;
						oProperty.Value = new CrmNumber();
						try
						{
							if ( !String.IsNullOrEmpty( fieldValue ) )
							{
								oProperty.Value.Value = Int32.Parse( fieldValue );
								oProperties.Add( oProperty );
							}
						}
						catch
						{
							// Skip this field
							continue;
						}
						break;
					}

					case AttributeType.Memo:
					{
						StringProperty oProperty = new StringProperty();
						oProperty.Name = attrName;
						oProperty.Value = fieldValue;
						oProperties.Add( oProperty );
						break;
					}

					case AttributeType.Money:
					{
						CrmMoneyProperty oProperty = new CrmMoneyProperty();
						oProperty.Name = attrName;
						oProperty.Value = new CrmMoney();
						try
						{
							if ( !String.IsNullOrEmpty( fieldValue ) )
							{
								oProperty.Value.Value = Decimal.Parse( fieldValue );
								oProperties.Add( oProperty );
							}
						}
						catch
						{
							// Skip this field
							continue;
						}
						break;
					}

					case AttributeType.Owner:
					{
						OwnerProperty oProperty = new OwnerProperty();
						oProperty.Name = attrName;
						oProperty.Value = new Owner();
						try
						{
							if ( !String.IsNullOrEmpty( fieldValue ) )
							{
								// The owner type is fixed to systemuser, so the value must be a
								// user id in Guid text form. Anything else fails the Guid
								// constructor and the field is dropped.
								oProperty.Value.type = EntityName.systemuser.ToString();
								oProperty.Value.Value = new Guid( fieldValue );
								oProperties.Add( oProperty );
							}
						}
						catch
						{
							// Skip this field
							continue;
						}
						break;
					}

					case AttributeType.Picklist:
					{
						// The "objecttypecode" picklist is sent as an entity name reference
						// instead: its number is turned into an entity name through the name
						// manager. A number the manager cannot resolve drops the field.
						if ( attrName != "objecttypecode" )
						{
							PicklistProperty oProperty = new PicklistProperty();
							oProperty.Name = attrName;
							oProperty.Value = new Picklist();
							try
							{
								if ( !String.IsNullOrEmpty( fieldValue ) )
								{
									oProperty.Value.Value = Int32.Parse( fieldValue );
									oProperties.Add( oProperty );
								}
							}
							catch
							{
								// Skip this field
								continue;
							}
						}
						else
						{
							EntityNameReferenceProperty oPropertyReference = new EntityNameReferenceProperty();
							oPropertyReference.Name = attrName;
							oPropertyReference.Value = new EntityNameReference();

							try
							{
								if ( !String.IsNullOrEmpty( fieldValue ) )
								{
									oPropertyReference.Value.Value = _oObjectsNameMgr[ Int32.Parse( fieldValue ) ];
									oProperties.Add( oPropertyReference );
								}

							}
							catch
							{
								// Skip this field
								continue;
							}
						}

						break;
					}

					case AttributeType.PrimaryKey:
					{
						// get identifier field propert
						KeyProperty oProperty = new KeyProperty();
						oProperty.Name = attrName;
						oProperty.Value = new Key();

						try
						{
							if ( !String.IsNullOrEmpty( fieldValue ) )
							{
								// A non-Guid key value is dropped silently like the other parse
								// failures.
								oProperty.Value.Value = new Guid( fieldValue );
								oProperties.Add( oProperty );
							}
						}
						catch
						{
							// Skip this field
							continue;
						}
						break;
					}

					case AttributeType.State:
					{
						StateProperty oProperty = new StateProperty();
						oProperty.Name = attrName;
						if ( !String.IsNullOrEmpty( fieldValue ) )
						{
							// State mapping: "0", "active" or "open" in any case give Active (Open
							// for leads). Any other text, including "1", gives Inactive (Qualified
							// for leads). Example: "ACTIVE" on a lead yields "Open".
							if (
								( fieldValue == "0" ) ||
								( fieldValue.ToLower() == "active" ) ||
								( fieldValue.ToLower() == "open" ) 
							)
							{
								oProperty.Value = ( LogicalName.ToLower() != "lead" ? "Active" : "Open" );

							} else {
								oProperty.Value = ( LogicalName.ToLower() != "lead" ? "Inactive" : "Qualified" );
							}
						} else {
							// An empty state value is only reachable when empty fields are
							// included, as in Update, and it deactivates: Inactive, or Qualified
							// for leads.
							oProperty.Value = ( LogicalName.ToLower() != "lead" ? "Inactive" : "Qualified" );
						}
						oProperties.Add( oProperty );
						break;
					}

					case AttributeType.Status:
					{
						StatusProperty oProperty = new StatusProperty();
						oProperty.Name = attrName;
						oProperty.Value = new Status();

						try
						{
							if ( !String.IsNullOrEmpty( fieldValue ) )
							{
								// The status is sent as the parsed integer code, with no
								// translation of names.
								oProperty.Value.Value = Int32.Parse( fieldValue );
								oProperties.Add( oProperty );
							}
						}
						catch
						{
							// Skip this field
							continue;
						}
						break;
					}

					case AttributeType.String:
					{
						StringProperty oProperty = new StringProperty();
						oProperty.Name = attrName;
						oProperty.Value = fieldValue;
						oProperties.Add( oProperty );
						break;
					}

					case AttributeType.UniqueIdentifier:
					{
						UniqueIdentifierProperty oProperty = new UniqueIdentifierProperty();
						oProperty.Name = attrName;
						oProperty.Value = new UniqueIdentifier();

						try
						{
							if ( !String.IsNullOrEmpty( fieldValue ) )
							{
								oProperty.Value.Value = new Guid( fieldValue );
								oProperties.Add( oProperty );
							}
						}
						catch
						{
							// Skip this field
							continue;
						}
						break;
					}

					// This continue also targets the outer loop, so unhandled attribute types
					// never reach the request.
					default:
					{
						// Just skip the field
						continue;
					}
				}
			}

			// return dynamic entity's properties
			return (Property[])oProperties.ToArray( typeof( Property ) );
		}

		/// <summary>
		/// Converts specified fields to CRM-supported DynamicEntityProperty[]
		/// </summary>
		public CrmSdk.Property[] GetObjectPropertiesFromFieldsSdk( CRMFieldsEx v_oFields, bool v_bIncludeEmptyFields )
		{
			// Same filtering and per-type mapping as GetObjectPropertiesFromFields, but it builds
			// the CrmSdk property classes instead of the web-service proxy classes. The State case
			// differs: it passes the trimmed text through unchanged instead of mapping it to state
			// names.
			List<CrmSdk.Property> oProperties = new List<CrmSdk.Property>();

			for ( int i = 0; i < v_oFields.Count; i++ )
			{
				string attrName = v_oFields.GetCrmName( i );

				if ( string.IsNullOrEmpty( attrName ) )
				{
					continue;
				}

				string fieldValue = v_oFields[ i ];
				if ( !string.IsNullOrEmpty( fieldValue ) )
				{
					fieldValue = fieldValue.Trim( ' ' );
				}

				if ( string.IsNullOrEmpty( fieldValue ) && !v_bIncludeEmptyFields )
				{
					continue;
				}

				if ( !_oObjectsAttrMgr.Contains( attrName ) )
				{
					continue;
				}

				AttributeMetadata oAttribute = _oObjectsAttrMgr[ attrName ];

				switch ( oAttribute.AttributeType.Value )
				{
					case AttributeType.Boolean:
					{
						CrmSdk.CrmBooleanProperty oProperty = new CrmSdk.CrmBooleanProperty();
						oProperty.Name = attrName;
						oProperty.Value = new CrmSdk.CrmBoolean();
						oProperty.Value.Value = Common.Convert.ObjectToBool( fieldValue );

						oProperties.Add( oProperty );
						break;
					}

					case AttributeType.DateTime:
					{
						CrmSdk.CrmDateTimeProperty oProperty = new CrmSdk.CrmDateTimeProperty();
						oProperty.Name = attrName;
						oProperty.Value = new CrmSdk.CrmDateTime();
						oProperty.Value.Value = fieldValue;

						oProperties.Add( oProperty );
						break;
					}

					case AttributeType.Decimal:
					{
						CrmSdk.CrmDecimalProperty oProperty = new CrmSdk.CrmDecimalProperty();
						oProperty.Name = attrName;
						oProperty.Value = new CrmSdk.CrmDecimal();
						try
						{
							if ( !String.IsNullOrEmpty( fieldValue ) )
							{
								oProperty.Value.Value = Decimal.Parse( fieldValue );
								oProperties.Add( oProperty );
							}
						}
						catch
						{
							// Skip this field
							continue;
						}
						break;
					}

					case AttributeType.Float:
					{
						CrmSdk.CrmFloatProperty oProperty = new CrmSdk.CrmFloatProperty();
						oProperty.Name = attrName;
						oProperty.Value = new CrmSdk.CrmFloat();
						try
						{
							if ( !String.IsNullOrEmpty( fieldValue ) )
							{
								oProperty.Value.Value = Double.Parse( fieldValue );
								oProperties.Add( oProperty );
							}
						}
						catch
						{
							// Skip this field
							continue;
						}
						break;
					}

					case AttributeType.Integer:
					{
						CrmSdk.CrmNumberProperty oProperty = new CrmSdk.CrmNumberProperty();
						oProperty.Name = attrName;
						oProperty.Value = new CrmSdk.CrmNumber();
						try
						{
							if ( !String.IsNullOrEmpty( fieldValue ) )
							{
								oProperty.Value.Value = Int32.Parse( fieldValue );
								oProperties.Add( oProperty );
							}
						}
						catch
						{
							// Skip this field
							continue;
						}
						break;
					}

					case AttributeType.Memo:
					{
						CrmSdk.StringProperty oProperty = new CrmSdk.StringProperty();
						oProperty.Name = attrName;
						oProperty.Value = fieldValue;
						oProperties.Add( oProperty );
						break;
					}

					case AttributeType.Money:
					{
						CrmSdk.CrmMoneyProperty oProperty = new CrmSdk.CrmMoneyProperty();
						oProperty.Name = attrName;
						oProperty.Value = new CrmSdk.CrmMoney();
						try
						{
							if ( !String.IsNullOrEmpty( fieldValue ) )
							{
								oProperty.Value.Value = Decimal.Parse( fieldValue );
								oProperties.Add( oProperty );
							}
						}
						catch
						{
							// Skip this field
							continue;
						}
						break;
					}

					case AttributeType.Owner:
					{
						CrmSdk.OwnerProperty oProperty = new CrmSdk.OwnerProperty();
						oProperty.Name = attrName;
						oProperty.Value = new CrmSdk.Owner();
						try
						{
							if ( !String.IsNullOrEmpty( fieldValue ) )
							{
								// The owner type string still comes from the proxy EntityName
								// enum, giving "systemuser".
								oProperty.Value.type = EntityName.systemuser.ToString();
								oProperty.Value.Value = new Guid( fieldValue );
								oProperties.Add( oProperty );
							}
						}
						catch
						{
							// Skip this field
							continue;
						}
						break;
					}

					case AttributeType.Picklist:
					{
						if ( attrName != "objecttypecode" )
						{
							CrmSdk.PicklistProperty oProperty = new CrmSdk.PicklistProperty();
							oProperty.Name = attrName;
							oProperty.Value = new CrmSdk.Picklist();
							try
							{
								if ( !String.IsNullOrEmpty( fieldValue ) )
								{
									oProperty.Value.Value = Int32.Parse( fieldValue );
									oProperties.Add( oProperty );
								}
							}
							catch
							{
								// Skip this field
								continue;
							}
						}
						else
						{
							CrmSdk.EntityNameReferenceProperty oPropertyReference = new CrmSdk.EntityNameReferenceProperty();
							oPropertyReference.Name = attrName;
							oPropertyReference.Value = new CrmSdk.EntityNameReference();

							try
							{
								if ( !String.IsNullOrEmpty( fieldValue ) )
								{
									// objecttypecode is again resolved to an entity name through
									// the name manager. A failure drops only this field.
									oPropertyReference.Value.Value = _oObjectsNameMgr[ Int32.Parse( fieldValue ) ];
									oProperties.Add( oPropertyReference );
								}

							}
							catch
							{
								// Skip this field
								continue;
							}
						}

						break;
					}

					case AttributeType.PrimaryKey:
					{
						// get identifier field propert
						CrmSdk.KeyProperty oProperty = new CrmSdk.KeyProperty();
						oProperty.Name = attrName;
						oProperty.Value = new CrmSdk.Key();

						try
						{
							if ( !String.IsNullOrEmpty( fieldValue ) )
							{
								oProperty.Value.Value = new Guid( fieldValue );
								oProperties.Add( oProperty );
							}
						}
						catch
						{
							// Skip this field
							continue;
						}
						break;
					}

					case AttributeType.State:
					{
						CrmSdk.StateProperty oProperty = new CrmSdk.StateProperty();
						oProperty.Name = attrName;
						// No translation is applied, so a value such as "0" is sent as the literal
						// text "0", and an included empty value is sent as it is.
						oProperty.Value = fieldValue;
						oProperties.Add( oProperty );
						break;
					}

					case AttributeType.Status:
					{
						CrmSdk.StatusProperty oProperty = new CrmSdk.StatusProperty();
						oProperty.Name = attrName;
						oProperty.Value = new CrmSdk.Status();

						try
						{
							if ( !String.IsNullOrEmpty( fieldValue ) )
							{
								oProperty.Value.Value = Int32.Parse( fieldValue );
								oProperties.Add( oProperty );
							}
						}
						catch
						{
							// Skip this field
							continue;
						}
						break;
					}

					case AttributeType.String:
					{
						CrmSdk.StringProperty oProperty = new CrmSdk.StringProperty();
						oProperty.Name = attrName;
						oProperty.Value = fieldValue;
						oProperties.Add( oProperty );
						break;
					}

					case AttributeType.UniqueIdentifier:
					{
						CrmSdk.UniqueIdentifierProperty oProperty = new CrmSdk.UniqueIdentifierProperty();
						oProperty.Name = attrName;
						oProperty.Value = new CrmSdk.UniqueIdentifier();

						try
						{
							if ( !String.IsNullOrEmpty( fieldValue ) )
							{
								oProperty.Value.Value = new Guid( fieldValue );
								oProperties.Add( oProperty );
							}
						}
						catch
						{
							// Skip this field
							continue;
						}
						break;
					}

					default:
					{
						// Just skip the field
						continue;
					}
				}
			}

			// return dynamic entity's properties
			return oProperties.ToArray();
		}

		/// <summary>
		/// Prepares MS CRM object's properties from specified xml
		/// </summary>
		private Property[] GetObjectPropertiesFromXml( string v_sObjectXml )
		{
			// Each child of the root whose element name is an attribute of this entity becomes a
			// typed property; other elements are ignored. Most conversions here are unguarded, so
			// a bad number, Guid or missing "type" attribute throws out of the method. Only Float,
			// Lookup and ordinary Picklist values skip bad input.
			ArrayList lstProperties = new ArrayList();
			XmlDocument xmlData;
			XmlNodeList lstNodes;

			try
			{
				xmlData = new XmlDocument();
				xmlData.LoadXml( v_sObjectXml );
				if ( xmlData.DocumentElement == null )
				{
					throw new Exception( "Xml document element is null" );
				}

				lstNodes = xmlData.DocumentElement.ChildNodes;
			}
			catch ( Exception ex )
			{
				// The whole input XML is passed as the exception's second argument, so it appears
				// in the error details.
				throw new QCrmException( QCrmErrorMessages.InvalidDataFormat, v_sObjectXml,
					QCrmException.ErrorTypes.InvalidDataFormat, ex );
			}

			foreach ( XmlNode xmlNode in lstNodes )
			{
				if ( !_oObjectsAttrMgr.Contains( xmlNode.Name ) )
				{
					continue;
				}

				AttributeMetadata oAttribute = _oObjectsAttrMgr[ xmlNode.Name ];

				switch ( oAttribute.AttributeType.Value )
				{
					case AttributeType.Boolean:
						CrmBooleanProperty oBooleanProperty = new CrmBooleanProperty();
						oBooleanProperty.Name = xmlNode.Name;
						oBooleanProperty.Value = new CrmBoolean();
						// Only the exact text "0" is false. "1", "false" and an empty element all
						// give true.
						oBooleanProperty.Value.Value = ( xmlNode.InnerText != "0" );
						lstProperties.Add( oBooleanProperty );
						break;

					case AttributeType.Customer:
						CustomerProperty oCustomerProperty = new CustomerProperty();
						oCustomerProperty.Name = xmlNode.Name;
						oCustomerProperty.Value = new Customer();
						oCustomerProperty.Value.Value = new Guid( xmlNode.InnerText );
						// Customer and Owner need a numeric "type" attribute, which the name
						// manager turns into an entity name. If the attribute is absent the
						// indexer returns null and the dereference throws.
						oCustomerProperty.Value.type = _oObjectsNameMgr[ int.Parse( xmlNode.Attributes[ "type" ].InnerText ) ];
						lstProperties.Add( oCustomerProperty );
						break;

					case AttributeType.DateTime:
						CrmDateTimeProperty oDateTimeProperty = new CrmDateTimeProperty();
						oDateTimeProperty.Name = xmlNode.Name;
						oDateTimeProperty.Value = new CrmDateTime();
						oDateTimeProperty.Value.Value = xmlNode.InnerText;
						lstProperties.Add( oDateTimeProperty );
						break;

					case AttributeType.Decimal:
						CrmDecimalProperty oDecimalProperty = new CrmDecimalProperty();
						oDecimalProperty.Name = xmlNode.Name;
						oDecimalProperty.Value = new CrmDecimal();
						oDecimalProperty.Value.Value = Decimal.Parse( xmlNode.InnerText );
						lstProperties.Add( oDecimalProperty );
						break;

					case AttributeType.Float:
						CrmFloatProperty oFloatProperty = new CrmFloatProperty();
						oFloatProperty.Name = xmlNode.Name;
						oFloatProperty.Value = new CrmFloat();
						double dValue;
						// A non-numeric float skips the element; the continue here advances the
						// foreach loop.
						if ( !double.TryParse( xmlNode.InnerText, out dValue ) )
						{
							continue;
						}
						oFloatProperty.Value.Value = dValue;
						lstProperties.Add( oFloatProperty );
						break;

					case AttributeType.Integer:
						CrmNumberProperty oIntegerProperty = new CrmNumberProperty();
						oIntegerProperty.Name = xmlNode.Name;
						oIntegerProperty.Value = new CrmNumber();
						oIntegerProperty.Value.Value = Int32.Parse( xmlNode.InnerText );
						lstProperties.Add( oIntegerProperty );
						break;

					case AttributeType.Lookup:
						LookupProperty oLookupProperty = new LookupProperty();
						oLookupProperty.Name = xmlNode.Name;
						// in order to skip invalid guids
						Guid id;
						// A Guid that fails to parse drops only this lookup.
						try
						{
							id = new Guid( xmlNode.InnerText );
						}
						catch
						{
							continue;
						}
						oLookupProperty.Value = new Lookup();
						oLookupProperty.Value.Value = id;

						XmlAttribute oLookupAttr = xmlNode.Attributes[ "type" ];
						// Without a usable type attribute, the lookup is sent with its id only and
						// no entity type.
						if ( ( oLookupAttr != null ) && ( !string.IsNullOrEmpty( oLookupAttr.Value ) ) ) // workaround for bug in CRM 3.0 and 4.0
						{
							oLookupProperty.Value.type = _oObjectsNameMgr[ Int32.Parse( oLookupAttr.Value ) ];
						}

						lstProperties.Add( oLookupProperty );
						break;

					case AttributeType.Money:
						CrmMoneyProperty oMoneyProperty = new CrmMoneyProperty();
						oMoneyProperty.Name = xmlNode.Name;
						oMoneyProperty.Value = new CrmMoney();
						oMoneyProperty.Value.Value = Decimal.Parse( xmlNode.InnerText );
						lstProperties.Add( oMoneyProperty );
						break;

					case AttributeType.Owner:
						OwnerProperty oOwnerProperty = new OwnerProperty();
						oOwnerProperty.Name = xmlNode.Name;
						oOwnerProperty.Value = new Owner();
						oOwnerProperty.Value.Value = new Guid( xmlNode.InnerText );
						oOwnerProperty.Value.type = _oObjectsNameMgr[ int.Parse( xmlNode.Attributes[ "type" ].InnerText ) ];
						lstProperties.Add( oOwnerProperty );
						break;

					case AttributeType.Picklist:
						if ( xmlNode.Name != "objecttypecode" )
						{
							int iSel;
							// Non-numeric picklist text skips the element instead of throwing.
							if ( !int.TryParse( xmlNode.InnerText, out iSel ) )
							{
								continue;
							}

							PicklistProperty oPicklistProperty = new PicklistProperty();
							oPicklistProperty.Name = xmlNode.Name;
							oPicklistProperty.Value = new Picklist();
							oPicklistProperty.Value.Value = iSel;
							lstProperties.Add( oPicklistProperty );
						}
						else
						{
							EntityNameReferenceProperty oPicklistReferenceProperty = new EntityNameReferenceProperty();
							oPicklistReferenceProperty.Name = xmlNode.Name;
							oPicklistReferenceProperty.Value = new EntityNameReference();
							// Unlike ordinary picklists, a non-numeric or unknown objecttypecode
							// throws, because the parse is not guarded here.
							oPicklistReferenceProperty.Value.Value = _oObjectsNameMgr[ Int32.Parse( xmlNode.InnerText ) ];

							lstProperties.Add( oPicklistReferenceProperty );
						}
						break;

					case AttributeType.PrimaryKey:
						// get identifier field propert
						KeyProperty keyProperty = new KeyProperty();
						keyProperty.Name = xmlNode.Name;
						keyProperty.Value = new Key();
						keyProperty.Value.Value = new Guid( xmlNode.InnerText );
						lstProperties.Add( keyProperty );
						break;

					case AttributeType.State:
						StateProperty stateProperty = new StateProperty();
						stateProperty.Name = xmlNode.Name;
						// State text is sent exactly as it appears in the XML, with no mapping.
						stateProperty.Value = xmlNode.InnerText;
						lstProperties.Add( stateProperty );
						break;

					case AttributeType.Status:
						StatusProperty statusProperty = new StatusProperty();
						statusProperty.Name = xmlNode.Name;
						statusProperty.Value = new Status();
						statusProperty.Value.Value = Int32.Parse( xmlNode.InnerText );
						lstProperties.Add( statusProperty );
						break;

					case AttributeType.String:
						StringProperty oStringProperty = new StringProperty();
						oStringProperty.Name = xmlNode.Name;
						oStringProperty.Value = xmlNode.InnerText;
						lstProperties.Add( oStringProperty );
						break;

					case AttributeType.UniqueIdentifier:
						UniqueIdentifierProperty oGuidProperty = new UniqueIdentifierProperty();
						oGuidProperty.Name = xmlNode.Name;
						oGuidProperty.Value = new UniqueIdentifier();
						oGuidProperty.Value.Value = new Guid( xmlNode.InnerText );
						lstProperties.Add( oGuidProperty );
						break;

				}
			}

			return (Property[])lstProperties.ToArray( typeof( Property ) );
		}

		/// <summary>
		/// Creates a set of field with values taken from specified xml
		/// </summary>
		public NamedArray GetFieldsFromXml( string v_sObjectXml )
		{
			// Returns name/text pairs keyed by XML element name (the schema name), not by field
			// key. Only Boolean, State, String and UniqueIdentifier attributes are kept. The
			// IsInitialized check applies even though only the attribute manager is used.
			if ( !IsInitialized )
			{
				throw new QCrmException( QCrmErrorMessages.ObjectNotInitialized,
					typeof( CrmObjectWrapper ).Name, QCrmException.ErrorTypes.InvalidOperation );
			}

			if ( string.IsNullOrEmpty( v_sObjectXml ) )
			{
				throw new QCrmException( QCrmErrorMessages.ArgumentIsNull,
					"v_sObjectXml", QCrmException.ErrorTypes.InvalidArgument );
			}

			NamedArray oFields = new NamedArray();

			if ( string.IsNullOrEmpty( v_sObjectXml ) )
			{
				return oFields;
			}

			XmlDocument xmlData;
			XmlNodeList lstNodes;

			try
			{
				xmlData = new XmlDocument();
				xmlData.LoadXml( v_sObjectXml );

				if ( xmlData.DocumentElement == null )
				{
					throw new Exception( "Xml document element is null" );
				}

				lstNodes = xmlData.DocumentElement.ChildNodes;
			}
			catch ( Exception ex )
			{
				throw new QCrmException( QCrmErrorMessages.InvalidDataFormat,"v_sObjectXml",
					QCrmException.ErrorTypes.InvalidDataFormat, ex );
			}

			foreach ( XmlNode xmlNode in lstNodes )
			{
				if ( !_oObjectsAttrMgr.Contains( xmlNode.Name ) )
				{
					continue;
				}

				AttributeMetadata oAttribute = _oObjectsAttrMgr[ xmlNode.Name ];

				switch ( oAttribute.AttributeType.Value )
				{
					case AttributeType.Boolean:
					case AttributeType.State:
					case AttributeType.String:
					case AttributeType.UniqueIdentifier:
						// Text is stored raw, e.g. a Boolean "0" stays "0". Picklist, Lookup,
						// numeric and date elements are dropped.
						oFields.Add( xmlNode.Name, xmlNode.InnerText ); 
						break;
				}				
			}

			return oFields;
		}

		/// <summary>
		/// Creates a set of fields with values taken from specified crm properties
		/// </summary>
		/// <param name="props">Dynamic entity properties</param>
		/// <param name="usedFields">Fields used</param>
		public NamedArray GetFieldsFromProperties( Property[] props, CRMFieldsEx usedFields )
		{
			// Builds a NamedArray keyed by field key (KeyOf) for the used fields whose schema
			// names appear in props. Lookups and picklists yield their display name text, not the
			// id or numeric code. Primary key and status attributes, and any type without a case,
			// add nothing.
			if ( props == null )
			{
				throw new QCrmException( QCrmErrorMessages.ArgumentIsNull,
					"props", QCrmException.ErrorTypes.InvalidArgument );
			}

			if ( usedFields == null )
			{
				throw new QCrmException( QCrmErrorMessages.ArgumentIsNull,
					"usedFields", QCrmException.ErrorTypes.InvalidArgument );
			}

			if ( !IsInitialized )
			{
				throw new QCrmException( QCrmErrorMessages.ObjectNotInitialized,
					typeof( CrmObjectWrapper ).Name, QCrmException.ErrorTypes.InvalidOperation );
			}

			NamedArray oFields = new NamedArray();

			// An empty property array or field set returns an empty result without touching
			// metadata.
			if ( ( props.Length == 0 ) || ( usedFields.Count == 0 ) )
			{
				// No properties, just return an empty set
				return oFields;
			}

			for ( int i = 0; i < usedFields.Count; i++ )
			{
				string attrName = usedFields.GetCrmName( i );

				if ( !DynamicEntityHelper.ContainsProperty( props, attrName ) )
				{
					continue;
				}

				AttributeMetadata oAttr = _oObjectsAttrMgr[ attrName ];

				switch ( oAttr.AttributeType.Value )
				{
					case AttributeType.PrimaryKey:
						continue;

					case AttributeType.Status:
						continue;

					case AttributeType.Lookup:
						LookupProperty oLookup = DynamicEntityHelper.GetProperty<LookupProperty>( props, attrName );

						if ( oLookup == null )
						{
							continue;
						}

						// The referenced record's name is stored, not its id.
						oFields.Add( usedFields.KeyOf( i ), oLookup.Value.name );
						break;

					case AttributeType.Picklist:
						PicklistProperty oPicklist = DynamicEntityHelper.GetProperty<PicklistProperty>( props, attrName );

						if ( oPicklist == null )
						{
							continue;
						}

						oFields.Add( usedFields.KeyOf( i ), oPicklist.Value.name );
						break;

					case AttributeType.State:
						StateProperty oState = DynamicEntityHelper.GetProperty<StateProperty>( props, attrName );

						if ( oState == null )
						{
							continue;
						}

						oFields.Add( usedFields.KeyOf( i ), oState.Value );
						break;

					case AttributeType.String:
						StringProperty oString = DynamicEntityHelper.GetProperty<StringProperty>( props, attrName );

						if ( oString == null )
						{
							continue;
						}

						oFields.Add( usedFields.KeyOf( i ), oString.Value );
						break;

					case AttributeType.UniqueIdentifier:
						UniqueIdentifierProperty oGuidProperty = DynamicEntityHelper.GetProperty<UniqueIdentifierProperty>( props, attrName );

						if ( oGuidProperty != null )
						{
							// The Guid is formatted with default ToString, i.e. hyphenated and
							// without braces.
							oFields.Add( usedFields.KeyOf( i ), oGuidProperty.Value.Value.ToString() );
						}

						break;
				}
			}

			return oFields;
		}

		/// <summary>
		/// Creates a set of fields with values taken from specified crm properties
		/// </summary>
		/// <param name="props">Dynamic entity properties</param>
		/// <param name="usedFields">Fields used</param>
		public NamedArray GetFieldsFromProperties( CrmSdk.PropertyCollection props, CRMFieldsEx usedFields )
		{
			// Same logic as the Property[] overload, applied to a CrmSdk PropertyCollection and
			// the CrmSdk property types.
			if ( props == null )
			{
				throw new QCrmException( QCrmErrorMessages.ArgumentIsNull,
					"props", QCrmException.ErrorTypes.InvalidArgument );
			}

			if ( usedFields == null )
			{
				throw new QCrmException( QCrmErrorMessages.ArgumentIsNull,
					"usedFields", QCrmException.ErrorTypes.InvalidArgument );
			}

			if ( !IsInitialized )
			{
				throw new QCrmException( QCrmErrorMessages.ObjectNotInitialized,
					typeof( CrmObjectWrapper ).Name, QCrmException.ErrorTypes.InvalidOperation );
			}

			NamedArray oFields = new NamedArray();

			if ( ( props.Count == 0 ) || ( usedFields.Count == 0 ) )
			{
				// No properties, just return an empty set
				return oFields;
			}

			for ( int i = 0; i < usedFields.Count; i++ )
			{
				string attrName = usedFields.GetCrmName( i );

				if ( !DynamicEntityHelper.ContainsProperty( props, attrName ) )
				{
					continue;
				}

				AttributeMetadata oAttr = _oObjectsAttrMgr[ attrName ];

				switch ( oAttr.AttributeType.Value )
				{
					case AttributeType.PrimaryKey:
						continue;

					case AttributeType.Status:
						continue;

					case AttributeType.Lookup:
						CrmSdk.LookupProperty oLookup = DynamicEntityHelper.GetProperty<CrmSdk.LookupProperty>( props, attrName );

						if ( oLookup == null )
						{
							continue;
						}

						// As in the proxy overload, the lookup's name text is stored rather than
						// its id.
						oFields.Add( usedFields.KeyOf( i ), oLookup.Value.name );
						break;

					case AttributeType.Picklist:
						CrmSdk.PicklistProperty oPicklist = DynamicEntityHelper.GetProperty<CrmSdk.PicklistProperty>( props, attrName );

						if ( oPicklist == null )
						{
							continue;
						}

						oFields.Add( usedFields.KeyOf( i ), oPicklist.Value.name );
						break;

					case AttributeType.State:
						CrmSdk.StateProperty oState = DynamicEntityHelper.GetProperty<CrmSdk.StateProperty>( props, attrName );

						if ( oState == null )
						{
							continue;
						}

						oFields.Add( usedFields.KeyOf( i ), oState.Value );
						break;

					case AttributeType.String:
						CrmSdk.StringProperty oString = DynamicEntityHelper.GetProperty<CrmSdk.StringProperty>( props, attrName );

						if ( oString == null )
						{
							continue;
						}

						oFields.Add( usedFields.KeyOf( i ), oString.Value );
						break;

					case AttributeType.UniqueIdentifier:
						CrmSdk.UniqueIdentifierProperty oGuidProperty = DynamicEntityHelper.GetProperty<CrmSdk.UniqueIdentifierProperty>( props, attrName );

						if ( oGuidProperty != null )
						{
							oFields.Add( usedFields.KeyOf( i ), oGuidProperty.Value.Value.ToString() );
						}

						break;
				}
			}

			return oFields;
		}

		/// <summary>
		/// Initializes this object with specified settings
		/// </summary>
		/// <param name="v_bProcessInactive">Whether to process inactive objects when calling Retrieve() or RetrieveMultiple() methods</param>
		public void Initialize
		(
			MsCrmSdkWebService v_svcCrm,
			MsCrmMetadataWebService v_svcMetadata,
			Guid v_gUserId,
			CRMConfigFile v_oConfigFile,
			string v_sConnectionString,
			string v_sDefaultFieldsXml,
			bool v_bProcessInactive
			)
		{
			// Stores the services and settings, creates the delayed-delete table, validates the
			// arguments, reads the access-check flag, then applies field configuration in two
			// layers: first the default customization XML, then the organization section of the
			// config file. Keys missing from the second layer keep what the first layer set.
			m_svcCrm = v_svcCrm;
			m_svcMetadata = v_svcMetadata;
			m_gUserId = v_gUserId;
			m_oConfigFile = v_oConfigFile;
			m_sConnectionString = v_sConnectionString;
			m_bProcessInactive = v_bProcessInactive;

			// delayed delete
			_tblDelayedDelete = new DelayedDeleteTable( new SQLLoginSettings( v_svcCrm.CrmAuthenticationTokenValue.OrganizationName, v_oConfigFile ) );

			if ( m_svcCrm == null )
			{
				throw new QCrmException( QCrmErrorMessages.ArgumentIsNull,
					"v_svcCrm", QCrmException.ErrorTypes.InvalidArgument );
			}

			if ( m_svcMetadata == null )
			{
				throw new QCrmException( QCrmErrorMessages.ArgumentIsNull,
					"v_svcMetadata", QCrmException.ErrorTypes.InvalidArgument );
			}


			if ( m_oConfigFile == null )
			{
				throw new QCrmException( QCrmErrorMessages.ArgumentIsNull,
					"v_oConfigFile", QCrmException.ErrorTypes.InvalidArgument );
			}

			// This connection string is used later by the ActivityParty SQL query in
			// FillWithActivityPartyData.
			if ( string.IsNullOrEmpty( m_sConnectionString ) )
			{
				throw new QCrmException( QCrmErrorMessages.ArgumentIsNull,
					"v_sConnectionString", QCrmException.ErrorTypes.InvalidArgument );
			}


			// get organization name
			m_sOrganizationName = m_svcCrm.CrmAuthenticationTokenValue.OrganizationName;

			// Defaults to false. Any registry read failure is swallowed, so access checks stay
			// enabled when the flag cannot be read.
			_bSkipAcrCheck = false;
			try
			{
				// get skip-access-rights-check flag
				RegistryManager oReg = new RegistryManager( QCrmRegKeys.QAT, false );
				// When true, GetAccessRights returns every right without asking CRM.
				_bSkipAcrCheck = oReg.ReadBoolValue( "SkipAccessRightsCheck", false );
			}
			catch
			{
			}



			//
			// initialize fields
			//

			XmlDocument xmlDefaultCustomization;
			XmlElement xmlDefaultFields;

			try
			{
				xmlDefaultCustomization = new XmlDocument();
				// The default XML must parse and have a root, or InvalidDataFormat is thrown. The
				// fields node is looked up at /Customization/<logical name>/Fields; if it is
				// absent the result is null and the first layer does nothing.
				xmlDefaultCustomization.LoadXml( v_sDefaultFieldsXml );

				if ( xmlDefaultCustomization.DocumentElement == null )
				{
					throw new Exception( "Xml document element is null" );
				}

				// try to get node with fields
				xmlDefaultFields = (XmlElement) xmlDefaultCustomization.SelectSingleNode(
					String.Format( "/Customization/{0}/Fields", m_sLogicalName ) );
			}
			catch ( Exception ex )
			{
				throw new QCrmException( QCrmErrorMessages.InvalidDataFormat, v_sDefaultFieldsXml,
					QCrmException.ErrorTypes.InvalidDataFormat, ex );
			}

			InitializeFieldsFromXml( xmlDefaultFields );

			// For organization "org1" and entity "contact" the path is
			// /configuration/org1/Customization/contact/Fields. A missing node leaves the first
			// layer's settings intact.
			xmlDefaultFields = v_oConfigFile.GetNode( String.Format( "/configuration/{0}/Customization/{1}/Fields",
				m_sOrganizationName, LogicalName ) );

			InitializeFieldsFromXml( xmlDefaultFields );
		}


		/// <summary>
		/// Initializes default set of uses fields
		/// </summary>
		private void InitializeDefaultFields()
		{
			// Builds the fixed key list with module masks. Only ObjectId and StateCode start with
			// schema names; every other key has an empty schema name and the Composite flag. Those
			// keys are neither fetched nor sent until configuration assigns a schema name.
			m_oFields = new CRMFieldsEx();

			// 1. Fields common for all modules
			m_oFields.Add( "ObjectId", GetIdFieldName( LogicalName ), String.Empty,
				QModules.AC1 | QModules.AC2 | QModules.AC3 | QModules.PH |
				QModules.TS1 | QModules.TS2, String.Empty );

			// 2. Module-specific fields
			m_oFields.Add( "Number", String.Empty, String.Empty,
				QModules.PH | QModules.Composite, String.Empty );

			// The name keys carry PH, TS1 and TS2. The masks decide which fields GetFieldsByMask
			// returns for each module.
			m_oFields.Add( "CompanyName", String.Empty, String.Empty,
				QModules.PH | QModules.Composite | QModules.TS1 | QModules.TS2, String.Empty );

			m_oFields.Add( "PersonName", String.Empty, String.Empty,
				QModules.PH | QModules.Composite | QModules.TS1 | QModules.TS2, String.Empty );

			m_oFields.Add( "FirstName", String.Empty, String.Empty,
				QModules.PH | QModules.Composite | QModules.TS1 | QModules.TS2, String.Empty );

			m_oFields.Add( "LastName", String.Empty, String.Empty,
				QModules.PH | QModules.Composite | QModules.TS1 | QModules.TS2, String.Empty );

			// Addr1* keys carry AC1, Addr2* keys AC2 and TS2, and Addr3* keys AC3 and PH.
			// Addr1State, Addr2State and the Addr3 keys lack TS masks.
			m_oFields.Add( "Addr1Country", String.Empty, String.Empty,
				QModules.AC1 | QModules.PH | QModules.Composite | QModules.TS1, String.Empty );

			m_oFields.Add( "Addr1State", String.Empty, String.Empty,
				QModules.AC1 | QModules.PH | QModules.Composite, String.Empty );
			m_oFields.Add( "Addr1ZIP", String.Empty, String.Empty,
				QModules.AC1 | QModules.PH | QModules.Composite | QModules.TS1, String.Empty );
			m_oFields.Add( "Addr1City", String.Empty, String.Empty,
				QModules.AC1 | QModules.PH | QModules.Composite | QModules.TS1, String.Empty );
			m_oFields.Add( "Addr1Street", String.Empty, String.Empty,
				QModules.AC1 | QModules.PH | QModules.Composite | QModules.TS1, String.Empty );
			m_oFields.Add( "Addr1Street1", String.Empty, String.Empty,
				QModules.AC1 | QModules.PH | QModules.Composite | QModules.TS1, String.Empty );
			m_oFields.Add( "Addr1Street2", String.Empty, String.Empty,
				QModules.AC1 | QModules.PH | QModules.Composite | QModules.TS1, String.Empty );
			m_oFields.Add( "Addr1Street3", String.Empty, String.Empty,
				QModules.AC1 | QModules.PH | QModules.Composite | QModules.TS1, String.Empty );

			// Telephone, fax and mobile keys belong only to TS1 for address 1 and TS2 for address
			// 2.
			m_oFields.Add( "Addr1Telephone1", String.Empty, String.Empty,
				QModules.Composite | QModules.TS1, String.Empty );
			m_oFields.Add( "Addr1Telephone2", String.Empty, String.Empty,
				QModules.Composite | QModules.TS1, String.Empty );
			m_oFields.Add( "Addr1Telephone3", String.Empty, String.Empty,
				QModules.Composite | QModules.TS1, String.Empty );
			m_oFields.Add( "Addr1Fax", String.Empty, String.Empty,
				QModules.Composite | QModules.TS1, String.Empty );
			m_oFields.Add( "Addr1Mobile", String.Empty, String.Empty,
				QModules.Composite | QModules.TS1, String.Empty );

			m_oFields.Add( "WillCall", String.Empty, String.Empty,
				QModules.AC2 | QModules.Composite | QModules.TS2, String.Empty );

			m_oFields.Add( "Addr2Country", String.Empty, String.Empty,
				QModules.AC2 | QModules.Composite | QModules.TS2, String.Empty );
			m_oFields.Add( "Addr2State", String.Empty, String.Empty,
				QModules.AC2 | QModules.Composite, String.Empty );
			m_oFields.Add( "Addr2ZIP", String.Empty, String.Empty,
				QModules.AC2 | QModules.Composite | QModules.TS2, String.Empty );
			m_oFields.Add( "Addr2City", String.Empty, String.Empty,
				QModules.AC2 | QModules.Composite | QModules.TS2, String.Empty );
			m_oFields.Add( "Addr2Street", String.Empty, String.Empty,
				QModules.AC2 | QModules.Composite | QModules.TS2, String.Empty );
			m_oFields.Add( "Addr2Street1", String.Empty, String.Empty,
				QModules.AC2 | QModules.Composite | QModules.TS2, String.Empty );
			m_oFields.Add( "Addr2Street2", String.Empty, String.Empty,
				QModules.AC2 | QModules.Composite | QModules.TS2, String.Empty );
			m_oFields.Add( "Addr2Street3", String.Empty, String.Empty,
				QModules.AC2 | QModules.Composite | QModules.TS2, String.Empty );
			// StateCode is not Composite, so by default GetFetchXmlForRetrieve filters on
			// statecode 0 unless inactive processing was requested in Initialize.
			m_oFields.Add( "StateCode", "statecode", String.Empty,
				QModules.AC1 | QModules.AC2 | QModules.PH | QModules.TS1 | QModules.TS2, string.Empty );

			m_oFields.Add( "Addr2Telephone1", String.Empty, String.Empty,
				QModules.Composite | QModules.TS2, String.Empty );
			m_oFields.Add( "Addr2Telephone2", String.Empty, String.Empty,
				QModules.Composite | QModules.TS2, String.Empty );
			m_oFields.Add( "Addr2Telephone3", String.Empty, String.Empty,
				QModules.Composite | QModules.TS2, String.Empty );
			m_oFields.Add( "Addr2Fax", String.Empty, String.Empty,
				QModules.Composite | QModules.TS2, String.Empty );
			m_oFields.Add( "Addr2Mobile", String.Empty, String.Empty,
				QModules.Composite | QModules.TS2, String.Empty );

			m_oFields.Add( "Addr3Country", String.Empty, String.Empty,
				QModules.AC3 | QModules.PH | QModules.Composite, String.Empty );
			m_oFields.Add( "Addr3State", String.Empty, String.Empty,
				QModules.AC3 | QModules.PH | QModules.Composite, String.Empty );
			m_oFields.Add( "Addr3ZIP", String.Empty, String.Empty,
				QModules.AC3 | QModules.PH | QModules.Composite, String.Empty );
			m_oFields.Add( "Addr3City", String.Empty, String.Empty,
				QModules.AC3 | QModules.PH | QModules.Composite, String.Empty );
			m_oFields.Add( "Addr3Street", String.Empty, String.Empty,
				QModules.AC3 | QModules.PH | QModules.Composite, String.Empty );
			m_oFields.Add( "Addr3Street1", String.Empty, String.Empty,
				QModules.AC3 | QModules.PH | QModules.Composite, String.Empty );
			m_oFields.Add( "Addr3Street2", String.Empty, String.Empty,
				QModules.AC3 | QModules.PH | QModules.Composite, String.Empty );
			m_oFields.Add( "Addr3Street3", String.Empty, String.Empty,
				QModules.AC3 | QModules.PH | QModules.Composite, String.Empty );
		}


		/// <summary>
		/// Initializes fields from specified xml element
		/// </summary>
		private void InitializeFieldsFromXml( XmlElement v_xmlFields )
		{
			// A null element leaves all fields unchanged.
			if ( v_xmlFields == null )
			{
				return;
			}

			// Only keys that already exist and have a child element of the same name are
			// reconfigured; their ActivityParty, Picklist, Reference and Composite flags are all
			// recomputed from Type and UsePicklist. Elements that match no key are ignored, apart
			// from numbered extensions of a matched key.
			for ( int i = 0; i < m_oFields.Count; i++ )
			{
				string sKey = m_oFields.KeyOf( i );

				XmlNode xmlField = v_xmlFields.SelectSingleNode( sKey );
				if ( xmlField == null )
				{
					continue;
				}

				// existing field!

				String sFieldType = ConfigFile.GetValue( v_xmlFields, sKey, "Type" ).ToLower();
				sFieldType = sFieldType.ToLower();
				String sUsePicklist = ConfigFile.GetValue( v_xmlFields, sKey, "UsePicklist" );

				// A type such as "ActivityParty:ToRecipient" is lowercased and split on ':'. If
				// the first part is "activityparty", the second part, "torecipient", is stored as
				// raw data and later becomes participation type 2 in ResolveParticipationType.
				string[] arrTypes = sFieldType.Split( ':' );
				if ( arrTypes.Length == 2 )
				{
					if ( arrTypes[ 0 ] == FieldTypes.activityparty.ToString() )
					{
						m_oFields.SetFieldMask( i, QModules.ActivityParty );
						m_oFields.SetRawData( sKey, arrTypes[ 1 ] );
					}
					else
					{
						m_oFields.ClearFieldMask( i, QModules.ActivityParty );
					}
				}
				else
				{
					m_oFields.ClearFieldMask( i, QModules.ActivityParty );
				}

				bool bUsePicklist = Common.Convert.ObjectToBool( sUsePicklist );
				// A field is a picklist when its type is "picklist" or when UsePicklist converts
				// to true, whatever its type.
				if ( ( sFieldType == FieldTypes.picklist.ToString() ) || bUsePicklist )
				{
					m_oFields.SetFieldMask( i, QModules.Picklist );
				}
				else
				{
					m_oFields.ClearFieldMask( i, QModules.Picklist );
				}
				if ( sFieldType == FieldTypes.reference.ToString() )
				{
					m_oFields.SetFieldMask( i, QModules.Reference );
				}
				else
				{
					m_oFields.ClearFieldMask( i, QModules.Reference );
				}

				// Type "composite" keeps the field out of fetches and requests. Any other type
				// clears Composite, takes SchemaName when given, and falls back to Composite when
				// the field still has no schema name.
				if ( sFieldType == FieldTypes.composite.ToString() )
				{
					m_oFields.SetFieldMask( i, QModules.Composite );
				}
				else
				{
					m_oFields.ClearFieldMask( i, QModules.Composite );
					String sCrmName = ConfigFile.GetValue( v_xmlFields, sKey, "SchemaName" );
					if ( !string.IsNullOrEmpty( sCrmName ) )
					{
						m_oFields.SetCrmName( sKey, sCrmName );
					}
					if ( string.IsNullOrEmpty( m_oFields.GetCrmName( sKey ) ) )
					{
						m_oFields.SetFieldMask( i, QModules.Composite );
					}
				}

				// Type "ignore" forces Composite after the schema-name step, so the field is
				// skipped even when a schema name is set.
				if ( sFieldType == FieldTypes.ignore.ToString() )
				{
					m_oFields.SetFieldMask( i, QModules.Composite );
				}

				// search for extended fields, sFieldId1..sFieldIdN
				for ( int j = 1; ; ++j )
				{
					String sSecondaryKey = sKey + j;
					XmlElement xmlSecondaryField = (XmlElement)v_xmlFields.SelectSingleNode( sKey + j );
					if ( xmlSecondaryField == null )
					{
						break;
					}

					// extended field exists!
					String sCrmName = ConfigFile.GetValue( v_xmlFields, sSecondaryKey, "SchemaName" );
					int iIndex = m_oFields.IndexOf( sSecondaryKey );
					if ( iIndex >= 0 )
					{
						if ( !string.IsNullOrEmpty( sCrmName ) )
						{
							m_oFields.SetCrmName( sSecondaryKey, sCrmName );
						}
					}
					else
					{
						if ( string.IsNullOrEmpty( sCrmName ) )
						{
							m_oFields.Add( sSecondaryKey, sCrmName,
								m_oFields.GetRawData( i ),
								( m_oFields.GetFieldMask( sKey ) | QModules.Composite ),
								string.Empty );
						}
						else
						{
							m_oFields.Add( sSecondaryKey, sCrmName,
								m_oFields.GetRawData( i ),
								( m_oFields.GetFieldMask( sKey ) & ~QModules.Composite ),
								string.Empty );
						}

					}
					// After add or update, the extension's Composite flag always follows whether
					// it has a schema name, overriding the parent's mask.
					iIndex = m_oFields.IndexOf( sSecondaryKey );
					if ( string.IsNullOrEmpty( m_oFields.GetCrmName( iIndex ) ) )
					{
						m_oFields.SetFieldMask( iIndex, QModules.Composite );
					}
					else
					{
						m_oFields.ClearFieldMask( iIndex, QModules.Composite );
					}

				}
			}
		}

		/// <summary>
		/// Initializes CRMFieldsEx from specified extended PH fields
		/// </summary>
		public void InitializeExtPHFields( string[] extFields )
		{
			// Each name is added with PH and Composite and no schema name. The config-file
			// overrides are then re-applied so the new keys can receive schema names. This uses
			// m_oConfigFile, so Initialize must have run.
			foreach ( string fieldName in extFields )
			{
				m_oFields.Add( fieldName, string.Empty, string.Empty, QModules.PH | QModules.Composite, string.Empty );
			}

			// override with configuration
			XmlElement xmlConfigFields = m_oConfigFile.GetNode( String.Format( "/configuration/{0}/Customization/{1}/Fields",
							m_sOrganizationName, LogicalName ) );

			InitializeFieldsFromXml( xmlConfigFields );
		}


		/// <summary>
		/// Gets specified fields from XML document returned via Fetch() call
		/// </summary>
		private static CRMFieldsEx GetFieldsFromFetchResult( CRMFieldsEx v_oFields, XmlNode v_xmlFetchResult )
		{
			// Fills values into the passed set and returns that same instance. A null node returns
			// it with its values unchanged.
			if ( v_xmlFetchResult == null )
			{
				return v_oFields;
			}

			for ( int i = 0; i < v_oFields.Count; i++ )
			{
				String sFieldValue = string.Empty;

				// check activity party
				if ( v_oFields.CheckFieldMask( i, QModules.ActivityParty ) )
				{
					// value is always empty
					v_oFields[ i ] = string.Empty;
					continue;
				}

				// check composite field
				if ( v_oFields.CheckFieldMask( i, QModules.Composite ) )
				{
					// value is always empty
					v_oFields[ i ] = string.Empty;
					continue;
				}

				// There are three cases. Non-reference fields take the element text under the
				// schema name. Reference fields with a plain schema name take the element's "name"
				// attribute (the display name). Reference fields whose schema name holds
				// link-entity XML are read from a dotted path built below.
				String sSchemaName = Common.Convert.XmlStringToString( v_oFields.GetCrmName( i ) );

				bool bAttribute = ( sSchemaName.IndexOf( "<link-entity" ) < 0 );

				XmlNode xmlFieldValue;
				if ( !v_oFields.CheckFieldMask( i, QModules.Reference ) || bAttribute )
				{
					// take the value directly
					xmlFieldValue = v_xmlFetchResult.SelectSingleNode( v_oFields.GetCrmName( i ) );
					if ( xmlFieldValue != null )
					{
						if ( !v_oFields.CheckFieldMask( i, QModules.Reference ) )
						{
							// take value
							sFieldValue = xmlFieldValue.InnerText;
						}
						else
						{
							// otherwise take 'name' attribute
							if ( xmlFieldValue.Attributes[ "name" ] != null )
							{
								sFieldValue = xmlFieldValue.Attributes[ "name" ].InnerText;
							}

						}
					}
				}
				else
				{
					// construct field address 
					XmlDocument xmlLinkEntity = new XmlDocument();
					// Walks to the innermost link-entity, collecting names. Outer link 'x'
					// containing link 'y' with attribute 'z' yields "x.y.z", which is then looked
					// up as a child element of the result row.
					xmlLinkEntity.LoadXml( Common.Convert.XmlStringToString( v_oFields.GetCrmName( i ) ) );

					while ( xmlLinkEntity.DocumentElement.InnerXml.IndexOf( "<link-entity" ) >= 0 )
					{
						sFieldValue += ( xmlLinkEntity.DocumentElement.Attributes[ "name" ].InnerText ) + "."; // build schema name
						xmlLinkEntity.LoadXml( xmlLinkEntity.DocumentElement.SelectSingleNode( "link-entity" ).OuterXml ); // goto inner-most node
					}

					// retrieve name from inner node
					if ( xmlLinkEntity.DocumentElement != null && xmlLinkEntity.DocumentElement.Attributes[ "name" ] != null )
					{
						sFieldValue += xmlLinkEntity.DocumentElement.Attributes[ "name" ].InnerText;

						xmlFieldValue = xmlLinkEntity.DocumentElement.SelectSingleNode( "attribute" );
						if ( xmlFieldValue != null )
						{
							sFieldValue = sFieldValue + "." + xmlFieldValue.Attributes[ "name" ].InnerText;
						}

						// lookup for value
						xmlFieldValue = v_xmlFetchResult.SelectSingleNode( sFieldValue );
						// A missing path element gives an empty value rather than an error.
						sFieldValue = ( xmlFieldValue != null ) ? xmlFieldValue.InnerText : string.Empty;
					}
				}
				// Every non-skipped field is overwritten, so values from a previous row never
				// survive into the next one.
				v_oFields[ i ] = sFieldValue;
			}


			return v_oFields;
		}

		/// <summary>
		/// Gets identifier field name by the specified entity logical name
		/// </summary>
		public static string GetIdFieldName( string v_sEntityName )
		{
			if ( string.IsNullOrEmpty( v_sEntityName ) )
			{
				throw new QCrmException( QCrmErrorMessages.ArgumentIsNull, "v_sEntityName", QCrmException.ErrorTypes.InvalidArgument );
			}

			// Lowercasing makes the activity test case-insensitive, and the returned name is also
			// lowercase.
			String sEntity = v_sEntityName.ToLower();
			if ( ( sEntity == EntityName.task.ToString() ) ||
				( sEntity == EntityName.fax.ToString() ) ||
				( sEntity == EntityName.phonecall.ToString() ) ||
				( sEntity == EntityName.email.ToString() ) ||
				( sEntity == EntityName.letter.ToString() ) ||
				( sEntity == EntityName.appointment.ToString() ) ||
				( sEntity == EntityName.serviceappointment.ToString() ) ||
				( sEntity == EntityName.campaignresponse.ToString() ))
			{
				return "activityid";
			}

			return string.Format( "{0}id", sEntity );
		}

		/// <summary>
		/// Creates fetch-xml string
		/// </summary>
		private string GetFetchXmlForRetrieve( IEnumerable<Guid> v_asEntityIds, CRMFieldsEx v_oFields )
		{
			// The statecode 0 condition is added only when the StateCode field is not Composite
			// and inactive processing is off. It is AND-ed with an OR group holding one id
			// equality per id. Two ids give and(statecode=0, or(id=A, id=B)).
			String sStateCodeFetchXml = string.Empty;

			if ( !Common.BitFlags.Test( (int)v_oFields.GetFieldMask( "StateCode" ), (int)QModules.Composite ) && ( !m_bProcessInactive ) )
			{
				sStateCodeFetchXml = "<condition attribute='statecode' operator='eq' value='0'/>\r\n";
			}


			StringBuilder oBuilder = new StringBuilder( 256 );
			foreach ( Guid gObjectId in v_asEntityIds )
			{
				oBuilder.AppendFormat( "        <condition attribute='{0}' operator='eq' value='{1}'/>\r\n",
							GetIdFieldName( LogicalName ), GuidHelper.ToString( gObjectId ) );
			}
			String sConditionFetchXml = oBuilder.ToString();

			// This call also clears every value in v_oFields, which the per-row parsing then
			// refills.
			String sFieldsFetchXml = GetFetchByFields( v_oFields );
			String sFetchXml = string.Format(
			"<fetch mapping='logical'>\r\n" +
			"  <entity name='{0}'>\r\n" +
			"    <filter type='and'>\r\n" +
			"      {1}      <filter type='or'>\r\n" +
			"        {2}      </filter>\r\n" +
			"    </filter>\r\n" +
			"    {3}  </entity>\r\n" +
			"</fetch>", LogicalName, sStateCodeFetchXml, sConditionFetchXml, sFieldsFetchXml );

			return sFetchXml;
		}

		/// <summary>
		/// Creates select command used to retrieve participants data
		/// </summary>
		private static string GetSelectCmdForRetrieve( ICollection<Guid> v_asEntityIds,
			CRMFieldsEx v_oUsedFields, CRMFieldsEx[] v_aoRetrievedFields )
		{
			// Builds one (activityid, participation type) pair per retrieved record and
			// activity-party field. The ids come from each record's "ObjectId" value with braces
			// trimmed, not from v_asEntityIds, which is only null-checked.
			if ( ( v_asEntityIds == null ) || ( v_oUsedFields == null ) || ( v_aoRetrievedFields == null ) )
			{
				throw new Exception( "Internal error (ArgumentIsNull)" );
			}

			StringBuilder oBuilder = new StringBuilder( 256 );

			//
			// form a condition string
			//
			for ( int i = 0; i < v_aoRetrievedFields.Length; i++ )
			{
				for ( int j = 0; j < v_oUsedFields.Count; j++ )
				{
					if ( !v_oUsedFields.CheckFieldMask( j, QModules.ActivityParty ) )
					{
						continue;
					}

					// prepare guid
					String sGuid = v_aoRetrievedFields[ i ][ "ObjectId" ].Trim( '{', '}' );
					Guid gActivityId;
					// Records whose ObjectId is not a Guid are skipped. The SQL text gets the
					// parsed Guid's canonical form, not the raw field value.
					if ( !Guid.TryParse( sGuid, out gActivityId ) )
					{
						continue;
					}

					// resolve type
					int iType = ResolveParticipationType( v_oUsedFields.GetRawData( j ) );

					if ( iType == -1 )
					{
						continue;
					}

					// attach to condition string
					oBuilder.AppendFormat( "(activityid = '{0}' AND participationtypemask = {1}) OR ", gActivityId, iType );
				}
			}

			// remove last " OR "
			if ( oBuilder.Length < 4 )
			{
				return string.Empty;
			}
			oBuilder.Remove( oBuilder.Length - 4, 4 );

			// produce SQL command
			String sSelectCmd =
				String.Format(
@"SELECT partyidname, activityid, participationtypemask
FROM ActivityParty
WHERE ({0})
ORDER BY activityid, participationtypemask",
				oBuilder );

			// Ordering by activity and type keeps the names under each key in a stable order when
			// they are concatenated.
			return sSelectCmd;
		}

		/// <summary>
		/// Fills used fields with partitipants data
		/// </summary>
		private CRMFieldsEx[] FillWithActivityPartyData( ICollection<Guid> v_asEntityIds,
			CRMFieldsEx v_oUsedFields, CRMFieldsEx[] v_aoRetrievedFields )
		{
			// Runs the query on the stored connection string and groups partyidname values by a
			// lowercased "activityid-type" key, joining them with spaces. Each record's
			// activity-party fields then receive the joined text. Two recipients "A" and "B" of
			// type 2 give "A B ", including the trailing space.
			String sSelectCmd = GetSelectCmdForRetrieve( v_asEntityIds, v_oUsedFields, v_aoRetrievedFields );
			if ( string.IsNullOrEmpty( sSelectCmd ) )
			{
				return v_aoRetrievedFields;
			}

			SqlConnection sqlConn = new SqlConnection( m_sConnectionString );

			SqlCommand sqlCmd = new SqlCommand( sSelectCmd, sqlConn );
			// The query may run up to 300 seconds.
			sqlCmd.CommandTimeout = 300;

			Dictionary<string, StringBuilder> dicData = new Dictionary<string, StringBuilder>( 5 );

			// Queries from callers locking the same LogicalName string object run one at a time.
			lock ( LogicalName )
			{
				sqlConn.Open();
				try
				{
					SqlDataReader oRdr = sqlCmd.ExecuteReader();

					// With no rows the records are returned unchanged; the finally block still
					// closes the connection.
					if ( !oRdr.HasRows )
					{
						return v_aoRetrievedFields;
					}

					while ( oRdr.Read() )
					{
						String sKey = String.Format( "{0}-{1}", oRdr[ "activityid" ], oRdr[ "participationtypemask" ] );
						// Lowercasing makes this key match the record-side key, which is built
						// from the brace-trimmed ObjectId and is also lowercased.
						sKey = sKey.ToLower();

						String sValue = oRdr[ "partyidname" ].ToString();

						if ( dicData.ContainsKey( sKey ) )
						{
							dicData[ sKey ].AppendFormat( "{0} ", sValue );
						}
						else
						{
							dicData.Add( sKey, new StringBuilder( sValue + " " ) );
						}

					}
				}
				catch ( Exception ex )
				{
					// Any SQL failure is wrapped in QCrmException carrying the original message
					// and exception.
					throw new QCrmException( "Cannot retrieve activity party", ex.Message, 1537, ex );
				}
				finally
				{
					// Close connection
					sqlConn.Close();
				}
			}

			//
			// fill participations data into retrieved fields
			//
			for ( int i = 0; i < v_aoRetrievedFields.Length; i++ )
			{
				for ( int j = 0; j < v_oUsedFields.Count; j++ )
				{
					if ( !v_oUsedFields.CheckFieldMask( j, QModules.ActivityParty ) )
					{
						continue;
					}

					// prepare guid
					String sGuid = v_aoRetrievedFields[ i ][ "ObjectId" ].Trim( '{', '}' );

					// resolve type
					int iType = ResolveParticipationType( v_oUsedFields.GetRawData( j ) );
					if ( iType == -1 )
					{
						continue;
					}

					// dictionary key
					String sKey = String.Format( "{0}-{1}", sGuid, iType );
					sKey = sKey.ToLower();

					// set field if this object has this option
					if ( dicData.ContainsKey( sKey ) )
					{
						// Fields with no matching rows keep their existing value, which is empty
						// because the fetch pass clears activity-party fields.
						v_aoRetrievedFields[ i ][ j ] = dicData[ sKey ].ToString();
					}
				}
			}

			return v_aoRetrievedFields;
		}


		/// <summary>
		/// Resolves participation type from its string representation
		/// </summary>
		private static int ResolveParticipationType( string v_sParticipationMask )
		{
			// Matching is case-insensitive, e.g. "CCRecipient" gives 3. Unknown roles return -1,
			// which both callers skip.
			switch ( v_sParticipationMask.ToLower() )
			{
				case "sender": return 1;
				case "torecipient": return 2;
				case "ccrecipient": return 3;
				case "bccrecipient": return 4;
				case "requiredattendee": return 5;
				case "optionalattendee": return 6;
				case "organizer": return 7;
				case "regarding": return 8;
				case "owner": return 9;
				case "resource": return 10;
				case "customer": return 11;
				case "partner": return 12;
			}

			return -1;
		}


		/// <summary>
		/// Retrieves object by id
		/// </summary>
		public CRMFieldsEx Retrieve( Guid v_gEntityId, CRMFieldsEx v_oUsedFields, int timeout )
		{
			// Single-id wrapper over RetrieveMultiple. When no row comes back (missing id or
			// filtered out as inactive), it returns a new set built from the passed fields, whose
			// values the fetch build has already cleared.
			Guid[] oTmp = { v_gEntityId };
			CRMFieldsEx[] aoTmp = RetrieveMultiple( oTmp, v_oUsedFields, timeout );

			if ( aoTmp.Length == 0 )
			{
				return new CRMFieldsEx( v_oUsedFields );
			}
			return aoTmp[ 0 ];
		}



		/// <summary>
		/// Retreives object by id using infinite timeout HTTP request
		/// </summary>
		public CRMFieldsEx Retrieve( Guid v_gEntityId, CRMFieldsEx v_oUsedFields )
		{
			return Retrieve( v_gEntityId, v_oUsedFields, -1 );
		}

		/// <summary>
		/// Retrieves specified fields from the specified object xml
		/// </summary>
		public CRMFieldsEx Retrieve( string v_sObjectXml, CRMFieldsEx v_oUsedFields )
		{
			// Parses the given object XML and fills the fields from its root element's children,
			// using the same schema-name lookups as fetch results. The fields are filled in place
			// and returned.
			if ( !IsInitialized )
			{
				throw new QCrmException( QCrmErrorMessages.ObjectNotInitialized,
					typeof( CrmObjectWrapper ).Name, QCrmException.ErrorTypes.InvalidOperation );
			}

			if ( string.IsNullOrEmpty( v_sObjectXml ) )
			{
				throw new QCrmException( QCrmErrorMessages.ArgumentIsNull, "v_sObjectXml", QCrmException.ErrorTypes.InvalidArgument );
			}

			if ( v_oUsedFields == null )
			{
				throw new QCrmException( QCrmErrorMessages.ArgumentIsNull,
					"v_oUsedFields", QCrmException.ErrorTypes.InvalidArgument );
			}

			XmlDocument xmlDocument = new XmlDocument();

			try
			{
				xmlDocument.LoadXml( v_sObjectXml );
				if ( xmlDocument.DocumentElement == null )
				{
					throw new Exception( "Xml document element is null" );
				}
			}
			catch ( Exception ex )
			{
				throw new QCrmException( QCrmErrorMessages.InvalidDataFormat, v_sObjectXml,
					QCrmException.ErrorTypes.InvalidDataFormat, ex );
			}

			return GetFieldsFromFetchResult( v_oUsedFields, xmlDocument.DocumentElement );
		}

		/// <summary>
		/// Gets fields from specified object xml
		/// </summary>
		/// <param name="v_oUsedFields">Fields to use</param>
		/// <param name="v_sObjectXml">Entity xml</param>
		public CRMFieldsEx Retrieve( CRMFieldsEx v_oUsedFields, string v_sObjectXml )
		{
			// Same extraction as the overload above, but without the initialization and null
			// checks. Only parse failures are wrapped, with a fixed message.
			XmlDocument xmlDocument = new XmlDocument();

			try
			{
				xmlDocument.LoadXml( v_sObjectXml );
			}
			catch ( Exception ex )
			{
				throw new QCrmException( "Xml data is not in valid format",
					"Data: object Xml", QCrmException.ErrorTypes.InvalidDataFormat, ex );
			}

			return GetFieldsFromFetchResult( v_oUsedFields, xmlDocument.DocumentElement );
		}

		/// <summary>
		/// Checks run in order: initialization, then the skip flag (which returns all eight
		/// rights), then the admin requirement, then a customer address swapped for its parent
		/// record, then RetrievePrincipalAccess for the given user on the target.
		/// </summary>
		public AccessRights GetAccessRights( Guid objId, Guid gUserId )
		{
			if ( !IsInitialized )
			{
				throw new QCrmNotInitializedException( GetType() );
			}

			if ( _bSkipAcrCheck )
			{
				return AccessRights.ReadAccess | AccessRights.WriteAccess | AccessRights.AppendAccess |
					AccessRights.AppendToAccess | AccessRights.CreateAccess | AccessRights.DeleteAccess |
					AccessRights.ShareAccess | AccessRights.AssignAccess;
			}

			if ( !_bIsAdmin )
			{
				throw new QCrmInvalidOpException("Unable to retrieve object access rights",
					"CrmObject.GetAcccessRights() requires admin priveleges to execute");
			}

			Guid gRequestEntityId = objId;
			String sRequestEntityName = LogicalName;

			// for customeraddress entity type we should get the parent object
			if ( LogicalName == EntityName.customeraddress.ToString() )
			{
				// Only parentid is read; its value and type become the record and entity whose
				// rights are checked.
				ColumnSet oColumnSet = new ColumnSet();
				oColumnSet.Attributes = new string[] { "parentid" };

				customeraddress custAdress = (customeraddress)m_svcCrm.Retrieve( EntityName.customeraddress.ToString(),
					objId, oColumnSet );

				gRequestEntityId = custAdress.parentid.Value;	// Object being checked
				sRequestEntityName = custAdress.parentid.type;
			}

			SecurityPrincipal principal = new SecurityPrincipal();
			principal.Type = SecurityPrincipalType.User;
			principal.PrincipalId = gUserId;

			TargetOwnedDynamic targetOwned = new TargetOwnedDynamic();
			targetOwned.EntityName = sRequestEntityName;
			targetOwned.EntityId = gRequestEntityId;

			RetrievePrincipalAccessRequest request = new RetrievePrincipalAccessRequest();
			request.Principal = principal;
			request.Target = targetOwned;

			RetrievePrincipalAccessResponse response =
				(RetrievePrincipalAccessResponse)m_svcCrm.Execute( request );

			return response.AccessRights;
		}

		/// <summary>
		/// Retrieves multiple objects by their identifiers
		/// </summary>
		public CRMFieldsEx[] RetrieveMultiple( Guid[] v_asObjectIds, CRMFieldsEx v_oUsedFields, int timeout )
		{
			// Builds the fetch from the ids and used fields, runs it with the given timeout,
			// parses resultset/result rows and fills one field set per row. Activity entities also
			// get participant names from SQL. SOAP faults are wrapped with their detail text.
			if ( !IsInitialized )
			{
				throw new QCrmException( QCrmErrorMessages.ObjectNotInitialized,
					typeof( CrmObjectWrapper ).Name, QCrmException.ErrorTypes.InvalidOperation );
			}

			if ( v_asObjectIds == null )
			{
				throw new QCrmException( QCrmErrorMessages.ArgumentIsNull,
					"v_asObjectIds", QCrmException.ErrorTypes.InvalidArgument );
			}

			if ( v_oUsedFields == null )
			{
				throw new QCrmException( QCrmErrorMessages.ArgumentIsNull,
					"v_oUsedFields", QCrmException.ErrorTypes.InvalidArgument );
			}

			// prepare fetch-xml query
			string sFetch = GetFetchXmlForRetrieve( v_asObjectIds, v_oUsedFields );

			String sResult;

			try
			{
				sResult = m_svcCrm.Fetch( sFetch, timeout );
				if ( sResult == null )
				{
					throw new QCrmWebServiceException( "Cannot retrieve multiple objects", sFetch );
				}
			}
			catch ( System.Web.Services.Protocols.SoapException e )
			{
				throw new QCrmException( "Can not retrieve object", e.Detail.InnerText, 4865, e );
			}

			XmlDocument oDoc;
			XmlNodeList oNodeList;
			try
			{
				oDoc = new XmlDocument();
				oDoc.LoadXml( sResult );
				if ( oDoc.DocumentElement == null )
				{
					throw new Exception( "Xml document element is null" );
				}

				// The XPath is relative to the document, so the root element must be named
				// resultset.
				oNodeList = oDoc.SelectNodes( "resultset/result" );
				if ( oNodeList == null ) // nodelist can't be null. It can be empty.
				{
					throw new Exception( "Xml document has invalid format" );
				}
			}
			catch ( Exception e )
			{
				throw new QCrmException( QCrmErrorMessages.InvalidDataFormat, sResult,
					QCrmException.ErrorTypes.InvalidDataFormat, e );
			}

			// Result order follows the fetch result, not the order of the ids, and ids with no
			// match produce no entry.
			CRMFieldsEx[] aoFields = new CRMFieldsEx[ oNodeList.Count ];
			if ( oNodeList.Count == 0 )
			{
				return new CRMFieldsEx[ 0 ];
			}

			for ( int i = 0; i < oNodeList.Count; i++ )
			{
				// The caller's v_oUsedFields instance is reused for every row: its values are
				// overwritten by each row, and a new CRMFieldsEx is built from it for the result.
				// The caller's set ends up holding the last row's values.
				v_oUsedFields = GetFieldsFromFetchResult( v_oUsedFields, oNodeList[ i ] );
				aoFields[ i ] = new CRMFieldsEx( v_oUsedFields );
			}

			// fetch activityparty data

			String sFieldName = GetIdFieldName( LogicalName );
			// Only entities whose id field is "activityid" take the SQL participant pass.
			bool bIsActivityParty = ( sFieldName == "activityid" );

			if ( bIsActivityParty )
			{
				return FillWithActivityPartyData( v_asObjectIds, v_oUsedFields, aoFields );
			}

			return aoFields;
		}


		/// <summary>
		/// Retrives multiple object and fills them in to customer defined schemas
		/// </summary>
		public CRMFieldsEx[] RetrieveMultiple( Guid[] v_asObjectIds, CRMFieldsEx v_oUsedFields )
		{

			return RetrieveMultiple( v_asObjectIds, v_oUsedFields, -1 );
		}

		/// <summary>
		/// Updates specified object with specified values
		/// </summary>
		public void Update( Guid v_gObjectId, CRMFieldsEx v_oFields )
		{
			// Puts the id into the field set, converts the fields with empty values included so
			// blanks clear CRM values, appends acs_qatflags with value 1, and sends an
			// UpdateRequest.
			if ( !IsInitialized )
			{
				throw new QCrmException( QCrmErrorMessages.ObjectNotInitialized,
					typeof( CrmObjectWrapper ).Name, QCrmException.ErrorTypes.InvalidOperation );
			}

			if ( v_oFields == null )
			{
				throw new QCrmException( QCrmErrorMessages.ArgumentIsNull,
					"v_oFields", QCrmException.ErrorTypes.InvalidArgument );
			}

			// create dynamic entity
			DynamicEntity oEntity = new DynamicEntity();
			oEntity.Name = LogicalName;

			// set identifier
			// add to update atribute list - Id's need to be in the attrib list to update
			String sIdName = GetIdFieldName( LogicalName );

			// The id field is added to, or overwritten in, the caller's own field set, so the set
			// keeps the id entry after the call.
			if ( !v_oFields.Contains( sIdName ) )
			{
				v_oFields.Add( sIdName, sIdName, string.Empty, QModules.None, v_gObjectId.ToString() );
			}
			else
			{
				v_oFields[ sIdName ] = v_gObjectId.ToString();
			}

			// update object and qat flags
			Property[] lstProperties = GetObjectPropertiesFromFields( v_oFields, true );
			// The array is one longer than the converted properties so that the flag property
			// fills the last slot.
			Property[] lstPropertiesFlags = new Property[lstProperties.Length + 1];
			lstProperties.CopyTo( lstPropertiesFlags, 0 );
			CrmNumber oCrmNumber = new CrmNumber();
			oCrmNumber.Value = 1;
			CrmNumberProperty oQatFlagsProperty = new CrmNumberProperty();
			oQatFlagsProperty.Name = "acs_qatflags";
			oQatFlagsProperty.Value = oCrmNumber;
			lstPropertiesFlags[ lstProperties.Length ] = oQatFlagsProperty;

			oEntity.Properties = lstPropertiesFlags;

			// update target
			TargetUpdateDynamic target = new TargetUpdateDynamic();
			target.Entity = oEntity;

			// create request
			UpdateRequest oRequest = new UpdateRequest();
			oRequest.Target = target;


			try
			{
				m_svcCrm.Execute( oRequest );
			}
			catch ( System.Web.Services.Protocols.SoapException e )
			{
				// SOAP faults are rethrown as QCrmException carrying the fault detail text.
				throw new QCrmException( "Can not update object", e.Detail.InnerText, 4865, e );
			}

		}




	}
}
