/*
 * An 8-byte native string pointer whose copy and destroy operations are passed to Module1's
 * CopyStringPtr and DestroyStringPtr.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct hkStringPtr
{
	long m_storage;

	[SpecialName]
	public static unsafe void CopyFrom(hkStringPtr* target, hkStringPtr* source)
	{
		Module1.CopyStringPtr(target, source);
	}

	[SpecialName]
	public static unsafe void Destroy(hkStringPtr* target)
	{
		Module1.DestroyStringPtr(target);
	}
}
