/*
 * A 24-byte native reflection value whose copy and destroy operations are passed to Module1's
 * CopyReflectVar and DestroyReflectVar.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace hkReflect
{
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	[NativeCppClass]
	internal struct Var
	{
		/// <summary>
		/// Only 8 bytes are named; the layout size pads the struct to 24.
		/// </summary>
		long m_storage;

		[SpecialName]
		public static unsafe void CopyFrom(Var* target, Var* source)
		{
			Module1.CopyReflectVar(target, source);
		}

		[SpecialName]
		public static unsafe void Destroy(Var* target)
		{
			Module1.DestroyReflectVar(target);
		}
	}
}
