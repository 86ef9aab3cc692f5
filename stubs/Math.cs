// Stand-in for the engine's native SDK, not the engine itself: its math value types and the
// component access the converters use.
internal struct hkVector4f { internal float m_x, m_y, m_z, m_w; }

/// <summary>A 3x3 rotation stored as three column vectors.</summary>
internal struct hkRotationf { internal hkVector4f m_col0, m_col1, m_col2; }

internal struct hkTransformf { internal hkRotationf m_rotation; internal hkVector4f m_translation; }

internal unsafe partial class Module1
{
    internal static float* ComponentAt(hkVector4f* v, int i) => (float*)v + i;
    internal static float* MutableComponentAt(hkVector4f* v, int i) => (float*)v + i;
    internal static hkRotationf* GetTransformRotation(hkTransformf* t) => &t->m_rotation;
    internal static hkVector4f* GetTransformTranslation(hkTransformf* t) => &t->m_translation;
}
