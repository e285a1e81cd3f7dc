/*
 * Captures the padding, alignment, spacing and child sizing flags of a horizontal or vertical
 * layout group as an immutable value, and writes them back onto a group later. From takes the
 * snapshot through the private constructor, and ApplyTo copies every captured property onto the
 * target group. A layout can therefore be saved before it is changed and restored afterwards.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public readonly struct ButtonsLayoutSettings
    {
        RectOffset Padding { get; }
        TextAnchor ChildAlignment { get; }
        float Spacing { get; }
        bool ChildForceExpandWidth { get; }
        bool ChildForceExpandHeight { get; }
        bool ChildControlWidth { get; }
        bool ChildControlHeight { get; }
        bool ChildScaleWidth { get; }
        bool ChildScaleHeight { get; }
        bool ReverseArrangement { get; }

        ButtonsLayoutSettings(HorizontalOrVerticalLayoutGroup layoutGroup)
        {
            // Padding is copied into a new RectOffset instead of being kept by reference, so later
            // edits to the source group's padding object do not change the snapshot.
            Padding = new RectOffset(layoutGroup.padding.left, layoutGroup.padding.right, layoutGroup.padding.top, layoutGroup.padding.bottom);
            ChildAlignment = layoutGroup.childAlignment;
            Spacing = layoutGroup.spacing;
            ChildForceExpandWidth = layoutGroup.childForceExpandWidth;
            ChildForceExpandHeight = layoutGroup.childForceExpandHeight;
            ChildControlWidth = layoutGroup.childControlWidth;
            ChildControlHeight = layoutGroup.childControlHeight;
            ChildScaleWidth = layoutGroup.childScaleWidth;
            ChildScaleHeight = layoutGroup.childScaleHeight;
            ReverseArrangement = layoutGroup.reverseArrangement;
        }

        /// <summary>
        /// Code outside the struct can only build a value through this method, because the
        /// constructor is private.
        /// </summary>
        public static ButtonsLayoutSettings From(HorizontalOrVerticalLayoutGroup layoutGroup)
        {
            return new ButtonsLayoutSettings(layoutGroup);
        }

        public void ApplyTo(HorizontalOrVerticalLayoutGroup layoutGroup)
        {
            layoutGroup.padding = Padding;
            layoutGroup.childAlignment = ChildAlignment;
            layoutGroup.spacing = Spacing;
            layoutGroup.childForceExpandWidth = ChildForceExpandWidth;
            layoutGroup.childForceExpandHeight = ChildForceExpandHeight;
            layoutGroup.childControlWidth = ChildControlWidth;
            layoutGroup.childControlHeight = ChildControlHeight;
            layoutGroup.childScaleWidth = ChildScaleWidth;
            layoutGroup.childScaleHeight = ChildScaleHeight;
            layoutGroup.reverseArrangement = ReverseArrangement;
        }
    }
}
