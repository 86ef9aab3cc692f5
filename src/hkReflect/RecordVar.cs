/*
 * A 24-byte native reflection record value whose copy and destroy operations are passed to
 * Module1's CopyReflectVar and DestroyReflectVar.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace hkReflect
{
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	[NativeCppClass]
	internal struct RecordVar
	{
		/// <summary>
		/// Only the first 8 bytes are named; the layout size pads the struct to 24.
		/// </summary>
		long m_storage;

		[SpecialName]
		public static unsafe void CopyFrom(RecordVar* target, RecordVar* source)
		{
			Module1.CopyReflectVar(target, source);
		}

		[SpecialName]
		public static unsafe void Destroy(RecordVar* target)
		{
			Module1.DestroyReflectVar(target);
		}
	}
}
