/*
 * Keeps named WritableProperty objects in insertion order, with a dictionary from name to list
 * index so that lookups by name skip a scan. Adding, removing, getting and setting by name all go
 * through that dictionary and keep it in step with the list. GetInterface hands out a read-only
 * view, and the static FindProperty searches such a view by name.
 */
using System.Collections.Generic;
using System.ComponentModel;


namespace Havok.Vdb
{
    class PropertyBag: List<WritableProperty>
    {
        public PropertyBag()
        {

        }

        public IReadOnlyCollection<WritableProperty> GetInterface()
        {
            return this.AsReadOnly();
        }

        public static WritableProperty FindProperty(IReadOnlyCollection<WritableProperty> propertyBag, string valueName)
        {
            foreach (WritableProperty property in propertyBag)
            {
                // Scans linearly with case-sensitive string equality. The first match wins, and a
                // missing name gives null.
                if (property.Name.Equals(valueName))
                    return property;
            }
            return null;
        }

        public void AddProperty(string propName, object value)
        {
            AddProperty(propName, value, null);
        }

        public void AddProperty(string propName, object value, PropertyChangedEventHandler onChangedHandler)
        {
            // A name that is already present is ignored: the existing value stays, and
            // onChangedHandler is not attached.
            if (_PropertyNameToIdxMap.ContainsKey(propName) == false)
            {
                WritableProperty newProperty = new WritableProperty(propName, value);
                if (onChangedHandler != null)
                    newProperty.PropertyChanged += onChangedHandler;

                _PropertyNameToIdxMap.Add(newProperty.Name, this.Count);
                this.Add(newProperty);
            }
        }

        public bool RemoveProperty(string propName)
        {
            int idx = _PropertyNameToIdxMap.ContainsKey(propName) ? _PropertyNameToIdxMap[propName] : -1;
            _PropertyNameToIdxMap.Remove(propName);
            if (idx != -1)
            {
                this.RemoveAt(idx);
                // Indices above the removed slot shift down by one. For example, with a, b and c
                // at 0, 1 and 2, removing b leaves c mapped to 1. The keys are copied first
                // because the loop writes into the dictionary.
                foreach (string key in new List<string>(_PropertyNameToIdxMap.Keys))
                {
                    if (_PropertyNameToIdxMap[key] > idx)
                        _PropertyNameToIdxMap[key] = _PropertyNameToIdxMap[key] - 1;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null result means either that the name is unknown or that the stored value is null.
        /// </summary>
        public object GetPropertyValue(string propName)
        {
            if (_PropertyNameToIdxMap.ContainsKey(propName))
            { 
                int idx = _PropertyNameToIdxMap[propName];
                if (idx != -1)
                    return this[idx].Value;
            }
            return null;
        }

        public void SetPropertyValue(string propName, object value)
        {
            // Unknown names are ignored, so this never adds a property.
            if (_PropertyNameToIdxMap.ContainsKey(propName))
            {
                int idx = _PropertyNameToIdxMap[propName];
                if (idx != -1)
                    this[idx].Value = value;
            }
        }



        //
        // Members
        //
        Dictionary<string, int> _PropertyNameToIdxMap = new Dictionary<string, int>();
    }
}
