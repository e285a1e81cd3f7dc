/*
 * Adds colour emoji rendering to a TextMeshPro text. On first use, a dynamic font asset is built
 * from a font in Resources and cached in EmojiFont. It is then registered as the top global emoji
 * fallback and as a fallback of the text's font asset, and ligatures are enabled on the text.
 * Contains checks let repeated calls on the same text or font add nothing twice.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.TextCore.LowLevel;

namespace UiUtils
{
    public static class EmojiTextHelper
    {
        private static TMP_FontAsset EmojiFont { get; set; }

        public static void EnableEmojiFallback(TMP_Text text)
        {
            if (text == null || text.font == null)
            {
                return;
            }

            // If loading or creation fails, nothing is cached and the text is left unchanged, so
            // the next call tries again.
            if (EmojiFont == null)
            {
                Font emojiFont = Resources.Load<Font>("Fonts/Emoji/NotoColorEmoji");
                if (emojiFont == null)
                {
                    Debug.LogError("The chat emoji font could not be loaded.");
                    return;
                }

                // Renders colour glyphs sampled at size 90 with no padding into a 1024 by 1024
                // atlas, filled on demand, with more atlases allowed.
                EmojiFont = TMP_FontAsset.CreateFontAsset(
                    emojiFont,
                    90,
                    0,
                    GlyphRenderMode.COLOR,
                    1024,
                    1024,
                    AtlasPopulationMode.Dynamic,
                    true);

                if (EmojiFont == null)
                {
                    Debug.LogError("The chat color emoji font could not be created.");
                    return;
                }

                EmojiFont.name = "Chat Color Emoji Fallback";
                EmojiFont.getFontFeatures = true;
            }

            TMP_Settings.emojiFallbackTextAssets ??= new List<TMP_Asset>();
            if (!TMP_Settings.emojiFallbackTextAssets.Contains(EmojiFont))
            {
                // Inserting at index 0 gives this font priority over emoji fallbacks already
                // registered.
                TMP_Settings.emojiFallbackTextAssets.Insert(0, EmojiFont);
            }

            TMP_FontAsset fontAsset = text.font;
            // The fallback is added to the shared font asset, so every text using that asset gains
            // it.
            fontAsset.fallbackFontAssetTable ??= new List<TMP_FontAsset>();
            if (!fontAsset.fallbackFontAssetTable.Contains(EmojiFont))
            {
                fontAsset.fallbackFontAssetTable.Add(EmojiFont);
            }

            text.emojiFallbackSupport = true;
            // The feature list is copied, and it is assigned back only when liga was missing.
            List<OTL_FeatureTag> featureTags = new(text.fontFeatures ?? new List<OTL_FeatureTag>());
            if (!featureTags.Contains(OTL_FeatureTag.liga))
            {
                featureTags.Add(OTL_FeatureTag.liga);
                text.fontFeatures = featureTags;
            }
        }
    }
}
