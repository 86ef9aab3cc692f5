/*
 * A 24-byte native VDB reflection value with a nested 56-byte iterator layout. Its copy and
 * destroy operations use Module1's AssignReflectVar and DisposeReflectVar, not the routines used
 * by hkReflect.Var.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System;

namespace hkVdbReflect
{
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	[NativeCppClass]
	internal struct Var
	{
		[StructLayout(LayoutKind.Sequential, Size = 56)]
		[CLSCompliant(false)]
		[NativeCppClass]
		public struct _Iterator
		{
			/// <summary>
			/// Only 8 bytes are named; the layout size pads the iterator to 56.
			/// </summary>
			private long m_storage;
		}

		long m_storage;

		[SpecialName]
		public static unsafe void CopyFrom(Var* target, Var* source)
		{
			Module1.AssignReflectVar(target, source);
		}

		[SpecialName]
		public static unsafe void Destroy(Var* target)
		{
			Module1.DisposeReflectVar(target);
		}
	}
}
