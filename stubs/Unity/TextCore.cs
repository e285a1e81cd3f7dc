// Stand-in for UnityEngine.TextCore.LowLevel: GlyphRenderMode and OTL_FeatureTag (the font-feature tags TMP_Text.fontFeatures holds).
namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode
    {
        SMOOTH_HINTED = 4121,
        SMOOTH = 4117,
        COLOR = 69632,
    }

    /// <summary>OpenType feature tags, each the four ASCII letters of its name packed big-endian.</summary>
    public enum OTL_FeatureTag : uint
    {
        kern = 'k' << 24 | 'e' << 16 | 'r' << 8 | 'n',
        liga = 'l' << 24 | 'i' << 16 | 'g' << 8 | 'a',
        mark = 'm' << 24 | 'a' << 16 | 'r' << 8 | 'k',
        mkmk = 'm' << 24 | 'k' << 16 | 'm' << 8 | 'k',
    }
}
