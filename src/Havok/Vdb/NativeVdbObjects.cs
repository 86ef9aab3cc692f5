namespace Havok.Vdb
{
	internal partial class NativeVdbReadOnlyObject
	{
		internal unsafe NativeVdbReadOnlyObject(ulong id, hkReflect.RecordVar* hkobject, ObjectFlags flags) : base(hkobject)
		{
			m_id = id;
			m_flags = flags;
		}
	}

	internal partial class NativeVdbLiveObject
	{
		/// <summary>
		/// Every member reads the tweakable object made for the id.
		/// </summary>
		internal unsafe NativeVdbLiveObject(ulong id, hkVdbTweaker* nativeTweaker)
		{
			m_tweakable = Module1.CreateTweakableObject(id, nativeTweaker);
		}
	}
}
