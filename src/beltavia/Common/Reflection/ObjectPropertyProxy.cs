using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace beltavia.Common.Reflection
{
    /// <summary>
    /// Wraps one object and reads or writes its public instance and static properties by name. The
    /// property list is captured once, in the constructor, from the object's runtime type.
    /// </summary>
    public class ObjectPropertyProxy : IEnumerable<string>
    {
        private readonly Object _oObject;
        private readonly Dictionary<string, PropertyInfo> _aoProperties;

        #region Constructors
        /// <summary>
        /// Создает новый объект-обертку над объектом
        /// </summary>
        /// <param name="obj">Объект, над которым создается обертка</param>
        /// <exception cref="QGenericException">QGenericException генерируется, если obj равен null</exception>
        public ObjectPropertyProxy(object obj)
        {
            // A null obj is stored first and only rejected inside ParseProperties, so the
            // constructor throws QGenericException (code 257) rather than ArgumentNullException.
            _oObject = obj;
            _aoProperties = new Dictionary<string, PropertyInfo>();
            ParseProperties();
        }
        #endregion

        #region Private & Protected Methods
        /// <summary>
        /// CanRead already calls CheckForExists, so a missing name fails with code 257 before the
        /// read-only check (code 259) is reached.
        /// </summary>
        private void CheckForRead(string name)
        {
            if (!CanRead(name))
            {
                string sDetail = string.Format("Property name: {0}", name);
                throw new QGenericException("Cannot get value of the write-only property", sDetail,
                    QGenericException.ErrorTypes.InvalidOperation);
            }
        }
        private void CheckForExists(string name)
        {
            if (!ContainsProperty(name))
            {
                throw new QGenericException("Property with given name is not exists",
                    (ushort)QGenericException.ErrorTypes.InvalidArgument);
            }
        }
        private void CheckForWrite(string name)
        {
            if (!CanWrite(name))
            {
                string sDetail = string.Format("Property name: {0}", name);
                throw new QGenericException("Cannot set value for the read-only property", sDetail,
                    QGenericException.ErrorTypes.InvalidOperation);
            }
        }
        /// <summary>
        /// Properties are keyed by bare name. Of two public properties with the same name, such as a
        /// "new" property hiding a base one or several indexers named "Item", the first that
        /// GetProperties returns (the most derived) is kept.
        /// </summary>
        private void ParseProperties()
        {
            if (_oObject == null)
            {
                throw new QGenericException("Source object cannot be null", (ushort)QGenericException.ErrorTypes.InvalidArgument);
            }
            Type oType = _oObject.GetType();
            // Static properties are included, so GetValue and SetValue also reach them; for those,
            // reflection ignores the target instance.
            PropertyInfo[] aoProperties = oType.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
            foreach (PropertyInfo oProperty in aoProperties)
            {
                if (!_aoProperties.ContainsKey(oProperty.Name))
                {
                    _aoProperties.Add(oProperty.Name, oProperty);
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Возвращает true, если проперти с указанным именем разрешено для чтения
        /// </summary>
        /// <param name="name">Имя проперти</param>
        /// <exception cref="QGenericException">QGenericException генерируется, если проперти с заданным именем не существует</exception>
        /// <returns>true, если проперти с заданным именем разрешено для чтения, false в противном случае</returns>
        public bool CanRead(string name)
        {
            CheckForExists(name);
            return _aoProperties[name].CanRead;
        }

        /// <summary>
        /// Возвращает true, если проперти с указанным именем разрешено для записи
        /// </summary>
        /// <param name="name">Имя проперти</param>
        /// <exception cref="QGenericException">QGenericException генерируется, если проперти с заданным именем не существует</exception>
        /// <returns>true, если проперти с заданным именем разрешено для записи, false в противном случае</returns>
        public bool CanWrite(string name)
        {
            CheckForExists(name);
            return _aoProperties[name].CanWrite;
        }

        /// <summary>
        /// Возвращает true, если проперти с указанным именем существует
        /// </summary>
        /// <param name="name">Имя проперти</param>
        /// <returns>true, если проперти с заданным именем существует, false в противном случае</returns>
        public bool ContainsProperty(string name)
        {
            return _aoProperties.ContainsKey(name);
        }

        #region IEnumerable<string> Members
        /// <summary>
        /// Names come back in the order of the dictionary, which for an add-only Dictionary matches
        /// the order that GetProperties returned.
        /// </summary>
        IEnumerator<string> IEnumerable<string>.GetEnumerator()
        {
            foreach (KeyValuePair<string, PropertyInfo> pair in _aoProperties)
            {
                yield return pair.Key;
            }
        }
        #endregion

        #region IEnumerable Members
        /// <summary>
        /// Возвращает интерфейс IEnumerator, который позволяет осуществить обход проперти, доступных в обертке
        /// </summary>
        /// <returns>интерфейс IEnumerator, перечисляющий имена проперти в порядке обнаружения их при парсинге исходного объекта</returns>
        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable<string>)this).GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Возвращает тип проперти
        /// </summary>
        /// <param name="name">Имя проперти</param>
        /// <exception cref="QGenericException">QGenericException генерируется, если проперти с заданным именем не существует</exception>
        /// <returns>Тип проперти</returns>
        public Type GetPropertyType(string name)
        {
            CheckForExists(name);
            return _aoProperties[name].PropertyType;
        }

        /// <summary>
        /// Возвращает значение проперти с предоставление индексов
        /// </summary>
        /// <param name="name">Имя проперти</param>
        /// <param name="index">Индекс значения</param>
        /// <exception cref="QGenericException">QGenericException генерируется, если проперти с заданным именем не существует или запрещено для чтения</exception>
        /// <returns>Значение проперти</returns>
        public T GetValue<T>(string name, object[] index)
        {
            CheckForRead(name);
            // The cast to T unboxes exactly, so a boxed int read as long throws
            // InvalidCastException, not QGenericException. A null value cast to a value-type T
            // also throws.
            return (T)_aoProperties[name].GetValue(_oObject, index);
        }

        /// <summary>
        /// Возвращает значение проперти
        /// </summary>
        /// <param name="name">Имя проперти</param>
        /// <exception cref="QGenericException">QGenericException генерируется, если проперти с заданным именем не существует или запрещено для чтения</exception>
        /// <returns>Значение проперти</returns>
        public T GetValue<T>(string name)
        {
            return GetValue<T>(name, null);
        }

        /// <summary>
        /// Устанавливает значение проперти с указанием индексов
        /// </summary>
        /// <param name="name">Имя проперти</param>
        /// <param name="value">Устанавливаемое значение</param>
        /// <param name="index">Индекс</param>
        /// <exception cref="QGenericException">QGenericException генерируется, если проперти с заданным именем не существует или запрещено для записи</exception>
        public void SetValue(string name, object value, object[] index)
        {
            CheckForWrite(name);
            // index must match the property's indexer parameters; pass null for an ordinary
            // property, as the two-argument overload does.
            _aoProperties[name].SetValue(_oObject, value, index);
        }

        /// <summary>
        /// Устанавливает значение проперти
        /// </summary>
        /// <param name="name">Имя проперти</param>
        /// <param name="value">Устанавливаемое значение</param>
        /// <exception cref="QGenericException">QGenericException генерируется, если проперти с заданным именем не существует или запрещено для записи</exception>
        public void SetValue(string name, object value)
        {
            SetValue(name, value, null);
        }
        #endregion
    }
}
