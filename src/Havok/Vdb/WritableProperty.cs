/*
 * Named property whose Value setter stores a new value and raises PropertyChanged with the
 * property's name only when the value actually differs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Havok.Vdb;


namespace Havok.Vdb
{
    public class WritableProperty : IWritableProperty
    {
        protected string _Name;
        protected object _Value;

        public virtual event PropertyChangedEventHandler PropertyChanged;

        protected virtual void raise_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        public WritableProperty(string name, object value)
        {
            _Name = name;
            _Value = value;
        }

        public virtual string Name { get { return _Name; } }

        public virtual object Value
        {
            get { return _Value; }
            set
            {
                object oldValue = _Value;
                // The value counts as changed when exactly one side is null or Equals reports a
                // difference; two nulls, or equal boxed values such as 3 and 3, raise nothing.
                if ((oldValue == null) != (value == null) || (oldValue != null && !oldValue.Equals(value)))
                {
                    _Value = value;
                    raise_PropertyChanged(this, new PropertyChangedEventArgs(_Name));
                }
            }
        }

        /// <summary>
        /// This base class returns null here, so callers must handle a null attribute map.
        /// </summary>
        public virtual IReadOnlyDictionary<string, IProperty> Attributes { get { return null; } }
    }
}
