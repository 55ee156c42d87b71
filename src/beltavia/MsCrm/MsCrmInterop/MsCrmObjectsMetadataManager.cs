using System.Collections.Generic;
using System.Reflection;
using beltavia.MsCrm.Core;
using beltavia.MsCrm.MsCrmInterop.CrmMetadataWeb;

namespace beltavia.MsCrm.MsCrmInterop
{
	/// <summary>
	/// Тип для упрощения доступа к метаданным сущностей CRM.
	/// </summary>
	public sealed class MsCrmObjectsMetadataManager
	{
		/// <summary>
		/// Per-entity metadata with attributes, loaded lazily on first request and kept for the
		/// life of this object.
		/// </summary>
		private readonly Dictionary<string, EntityMetadata> _caoMetadata;
		private readonly MsCrmMetadataWebService _coMetadataService;

		private readonly MsCrmObjectsNameManager _coObjNames;
		private readonly object _coSyncObj;

		/// <summary>
		/// Конструктор типа.
		/// </summary>
		/// <param name="service">Прокси веб-клиента веб- сервиса МетаДанных.</param>
		/// <param name="objNameMgr">Менеджер имён объектов CRM.</param>
		public MsCrmObjectsMetadataManager(MsCrmMetadataWebService service, MsCrmObjectsNameManager objNameMgr)
		{
			if (service == null)
				throw new QCrmArgumentException(QCrmErrorMessages.ArgumentIsNull, MethodInfo.GetCurrentMethod(), "service");

			if (objNameMgr == null)
				throw new QCrmArgumentException(QCrmErrorMessages.ArgumentIsNull, MethodInfo.GetCurrentMethod(), "objNameMgr");

			_caoMetadata = new Dictionary<string, EntityMetadata>();
			_coMetadataService = service;
			_coObjNames = objNameMgr;
			_coSyncObj = new object();
		}

		/// <summary>
		/// Получение метаданных сущности.
		/// </summary>
		public EntityMetadata this[string objName]
		{
			get
			{
				lock (_coSyncObj)
				{
					// Contains loads the entry if it is absent, so the following lookup finds it;
					// it never returns false.
					Contains(objName);
					return _caoMetadata[objName];
				}
			}
		}

		/// <summary>
		/// Получение метаданных сущности.
		/// </summary>
		public EntityMetadata this[int objType]
		{
			// Throws from the name manager if the code is unknown there.
			get { return this[_coObjNames[objType]]; }
		}

		/// <summary>
		/// Проверка наличия метаданных для указанного объекта.
		/// </summary>
		public bool Contains(string objName)
		{
			lock (_coSyncObj)
			{
				// Only absent names trigger a server call; once cached, an entry is never
				// refreshed.
				if (!_caoMetadata.ContainsKey(objName))
				{
					var req = new RetrieveEntityRequest
					          	{
					          		EntityItems = EntityItems.IncludeAttributes, 
									LogicalName = objName, 
									RetrieveAsIfPublished = true
					          	};
					var resp = (RetrieveEntityResponse)_coMetadataService.Execute(req);

					_caoMetadata[objName] = resp.EntityMetadata;
				}
				// Always true: a failed load throws instead of returning false.
				return true;
			}
		}

		/// <summary>
		/// Проверка наличия метаданных для указанного объекта.
		/// </summary>
		public bool Contains(int objType)
		{
			// An unknown code throws from the name manager rather than returning false.
			return Contains(_coObjNames[objType]);
		}

		/// <summary>
		/// Получить имя коллекции объекта для указанной языковой версии.
		/// </summary>
		/// <param name="objName">Системное имя объекта.</param>
		/// <param name="langCode">Код языка.</param>
		public string GetLocDisplayCollectionObjectName(string objName, int langCode)
		{
			CrmLabel cl = this[objName].DisplayCollectionName;
			// The first label matching the language code wins.
			foreach (LocLabel locLabel in cl.LocLabels)
				if (locLabel.LanguageCode.Value == langCode)
					return locLabel.Label;
			// When no label has the requested language, the label in the user's language is
			// returned.
			return cl.UserLocLabel.Label;
		}

		/// <summary>
		/// Получить имя коллекции объекта для указанной языковой версии.
		/// </summary>
		/// <param name="objType">Код объекта.</param>
		/// <param name="langCode">Код языка.</param>
		public string GetLocDisplayCollectionObjectName(int objType, int langCode)
		{
			return GetLocDisplayCollectionObjectName(_coObjNames[objType], langCode);
		}
	}
}
