/*
 * Wraps a native reflected record so that it can be handed out as a Vdb Object. The constructor
 * builds two read-only property sets over the same record pointer: one serves Properties and the
 * other serves RawProperties. Ptr reads the record's pointer through the first set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Diagnostics.CodeAnalysis;
using Havok.Vdb;

namespace Havok.Vdb.Convert.Object
{
    [SuppressUnmanagedCodeSecurity]
    [ComVisible(false)]
    unsafe class NativeObject : Havok.Vdb.Object
    {
        #region Ctor
        public NativeObject(hkReflect.RecordVar* hkobject)
        {
            // Does not save raw values.
            m_nativePropSet = new NativeReadOnlyPropertySet(hkobject, false);
            // Constructed to always save the raw values.
            m_nativeRawPropSet = new NativeReadOnlyPropertySet(hkobject, true);
        }
        #endregion

        #region Object

        /// <summary>
        /// Both sets wrap the same record, so reading the pointer through the non-raw set gives the
        /// same address as the raw set would.
        /// </summary>
        public override IntPtr Ptr
        {
            get
            {
                return new IntPtr(m_nativePropSet.m_hkobject->ptr);
            }
        }

        public override System.Collections.Generic.IReadOnlyDictionary<string, IReadOnlyProperty>
            Properties
        {
            get { return m_nativePropSet; }
        }

        public override System.Collections.Generic.IReadOnlyDictionary<string, IReadOnlyProperty> 
            RawProperties
        {
            get
            {
                return m_nativeRawPropSet;
            }
        }
        #endregion

        #region Fields

        NativeReadOnlyPropertySet m_nativePropSet;
        NativeReadOnlyPropertySet m_nativeRawPropSet;

        #endregion

    }
}
