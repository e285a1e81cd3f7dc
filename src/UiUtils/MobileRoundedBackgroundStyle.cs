/*
 * Gives an Image or a Button a rounded, sliced white background on mobile, with an optional colour
 * and soft shadow. As a component, it applies the style once in Awake and does nothing off mobile.
 * It uses the Button path when a Button is present and the Image path otherwise. The static
 * overloads can also be called directly from other code, as MatchRow does.
 */
using Shaders;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Image))]
    public sealed class MobileRoundedBackgroundStyle : MonoBehaviour
    {
        private const int DefaultPixelsPerUnitMultiplier = 3;
        private const bool DefaultAddShadow = false;

        [SerializeField]
        private float pixelsPerUnitMultiplier = 3f;
        [SerializeField]
        private bool addSoftShadowEffect;

        private void Awake()
        {
            Apply();
        }

        private void Apply() 
        {
            if (!PlatformTool.IsMobile)
            {
                return;
            }

            var button = GetComponent<Button>();
            if (button != null)
            {
                // No background colour is passed, so the Button path leaves the button colours
                // alone but still sets the image to white. The Image path leaves the image colour
                // unchanged.
                ApplyMobileRoundedBackgroundStyle(button, null, this.addSoftShadowEffect, this.pixelsPerUnitMultiplier);
            }
            else
            {
                ApplyMobileRoundedBackgroundStyle(GetComponent<Image>(), null, this.addSoftShadowEffect, this.pixelsPerUnitMultiplier);
            }
        }

        /// <summary>
        /// A null pixelsPerUnitMultiplier clears the sprite and skips slicing. Any value loads the
        /// rounded sprite and slices it at that multiplier.
        /// </summary>
        public static void ApplyMobileRoundedBackgroundStyle(
            Image image,
            Color? backgroundColor,
            bool addSoftShadowEffect = false,
            float? pixelsPerUnitMultiplier = 3f)
        {
            var outlineEffect = image.GetComponent<RoundedOutlineEffect>();
            if (outlineEffect != null)
            {
                // Removes any existing outline effect and its material so it does not draw over the
                // rounded sprite.
                Destroy(outlineEffect);
                image.material = null;
            }

            var addRoundedShape = pixelsPerUnitMultiplier.HasValue;
            image.sprite = addRoundedShape ? Resources.Load<Sprite>(UiTool.GetBackgroundFilepath("white_rounded_background")) : null;

            if (addRoundedShape)
            {
                image.pixelsPerUnitMultiplier = pixelsPerUnitMultiplier.Value;
                image.type = Image.Type.Sliced;
            }

            if (backgroundColor.HasValue)
            {
                UiTool.UpdateViewImageColor(image, backgroundColor.Value);
            }

            // The shadow is added only if none is present, so repeated calls do not stack shadow
            // components.
            if (addSoftShadowEffect && image.GetComponent<SoftShadowEffect>() == null)
            {
                image.gameObject.AddComponent<SoftShadowEffect>();
            }
            
            image.material = null;
            // Marks layout, vertices and material dirty so the sprite, type and material changes
            // are redrawn.
            image.SetAllDirty();
        }

        /// <summary>
        /// The multiplier here cannot be null, so this path always applies the rounded shape. The
        /// image itself is set to white after any button colours are applied.
        /// </summary>
        public static void ApplyMobileRoundedBackgroundStyle(Button button, Color? backgroundColor, bool addSoftShadowEffect = false, float pixelsPerUnitMultiplier = 3f)
        {
            if (backgroundColor.HasValue)
            {
                UiTool.ApplyButtonColors(button, backgroundColor.Value);
            }

            ApplyMobileRoundedBackgroundStyle(button.GetComponent<Image>(), Color.white, addSoftShadowEffect, pixelsPerUnitMultiplier);
        }
    }
}
