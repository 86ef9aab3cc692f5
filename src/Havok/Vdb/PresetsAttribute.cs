/*
 * Holds a map from preset name to IProperty, keeping the given map by reference; subclasses may
 * override PresetNameMap.
 */
using System.Collections.Generic;

namespace Havok.Vdb
{
    public class PresetsAttribute
    {
        protected IReadOnlyDictionary<string, IProperty> _PresetNameMap;

        public PresetsAttribute(IReadOnlyDictionary<string, IProperty> presetNameMap)
        {
            _PresetNameMap = presetNameMap;
        }

        public virtual IReadOnlyDictionary<string, IProperty> PresetNameMap { get { return _PresetNameMap; } }
    }
}
