/*
 * Keeps two dictionaries mapping CRM entity type codes to logical names and back, filled from a
 * single RetrieveAllEntitiesRequest to the metadata service. The constructor fills them at once,
 * and Refresh replaces the contents with a new snapshot. The indexers throw QCrmArgumentException
 * for an unknown name or code, while Contains only reports presence. Every access locks on the
 * instance, and the indexers call Contains under the same lock, which is re-entrant.
 */
using System.Collections.Generic;
using System.Reflection;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.MsCrmInterop.CrmMetadataWeb;

namespace beltavia.MsCrm.MsCrmInterop
{
	public class MsCrmObjectsNameManager
	{
		private readonly Dictionary<int, string> _aoEntityCodeToName;
		private readonly Dictionary<string, int> _aoEntityNameToCode;
		private readonly MsCrmMetadataWebService _oMetadataService;

		public MsCrmObjectsNameManager(MsCrmMetadataWebService service)
		{
			if (service == null)
				throw new QCrmArgumentException(QCrmErrorMessages.ArgumentIsNull, MethodInfo.GetCurrentMethod(), "service");

			_oMetadataService = service;

			_aoEntityCodeToName = new Dictionary<int, string>();
			_aoEntityNameToCode = new Dictionary<string, int>();
			// The constructor calls the service, so a failed metadata request makes construction
			// itself throw.
			Refresh();
		}

		public int this[string objectName]
		{
			get
			{
				// Contains and the dictionary read run under one lock, so a Refresh cannot come
				// between them.
				lock (this)
				{
					if(!Contains(objectName))
						throw new QCrmArgumentException(string.Format("No meatadata available for the entity '{0}'", objectName), MethodInfo.GetCurrentMethod(), "objectName");

					return _aoEntityNameToCode[objectName];
				}
			}
		}

		public string this[int objectType]
		{
			get
			{
				lock (this)
				{
					if (!Contains(objectType))
						throw new QCrmArgumentException(string.Format("No meatadata available for the entity '{0}'", objectType), MethodInfo.GetCurrentMethod(), "objectType");

					return _aoEntityCodeToName[objectType];
				}
			}
		}

		public bool Contains(string objectName)
		{
			lock (this)
				return _aoEntityNameToCode.ContainsKey(objectName);
		}

		public bool Contains(int objectType)
		{
			lock (this)
				return _aoEntityCodeToName.ContainsKey(objectType);
		}

		public void Refresh()
		{
			lock (this)
			{
				var req = new RetrieveAllEntitiesRequest {MetadataItems = MetadataItems.EntitiesOnly, RetrieveAsIfPublished = true};
				var resp = (RetrieveAllEntitiesResponse)_oMetadataService.Execute(req);

				CrmMetadata[] metadata = resp.CrmMetadata;

				// The maps are cleared only after Execute has returned, so if the request throws,
				// the previous contents remain.
				_aoEntityCodeToName.Clear();
				_aoEntityNameToCode.Clear();

				for (int i = 0; i < metadata.Length; i++)
				{
					// The exact type comparison skips every item whose runtime type is not
					// EntityMetadata itself, including subclasses.
					if (metadata[i].GetType() != typeof(EntityMetadata)) continue;
					EntityMetadata item = (EntityMetadata) metadata[i];
					// If two entities share a code or a name, the later one in the array
					// overwrites the earlier mapping.
					_aoEntityCodeToName[item.ObjectTypeCode.Value] = item.LogicalName;
					_aoEntityNameToCode[item.LogicalName] = item.ObjectTypeCode.Value;
				}
			}
		}
	}
}
