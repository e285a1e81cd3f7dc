/*
 * Keeps one horizontal or vertical LayoutGroup on its GameObject that matches the device
 * orientation, or a fixed desktop choice, and copies the matching child, spacing and padding
 * options onto it. Enable, validate, per-frame update and rect size changes all go through
 * RequestApply, which calls ApplyNow only when a switch is needed or forced. When the existing
 * group has the wrong type, it is removed and, in play mode, the replacement is added from a
 * NextFrameRunner callback. Every new schedule and every disable increments SwitchToken, so only
 * the latest callback acts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Tools;

namespace UiUtils
{
    /// <summary>
    /// ExecuteAlways makes the switching run in edit mode too, where ApplyNow takes the immediate
    /// DestroyImmediate path instead of deferring.
    /// </summary>
    [ExecuteAlways]
    public sealed class OrientationLayoutSwitcher : MonoBehaviour
    {
        public enum LayoutKind
        {
            Horizontal,
            Vertical
        }
        
        [Header("Layout selection")]
        [SerializeField] private LayoutKind landscapeLayout = LayoutKind.Horizontal;
        [SerializeField] private bool useDesktopLayout;
        [SerializeField] private LayoutKind desktopLayout = LayoutKind.Horizontal;
        
        /// <summary>
        /// This is null until a layout has been applied, and null again after OnDisable; in that
        /// state the next RequestApply calls ApplyNow even without force.
        /// </summary>
        private LayoutKind? CurrentLayout { get; set; }
        private bool ApplyQueued { get; set; }
        /// <summary>
        /// Generation counter for deferred callbacks: each callback captures the value when it is
        /// scheduled and exits if the value has changed. Example: OnEnable schedules with 5, then
        /// ApplyNow schedules a swap with 6, so the OnEnable callback sees 5 != 6 and does nothing.
        /// </summary>
        private int SwitchToken { get; set; }

        [Header("Options (Landscape)")]
        [SerializeField] private LayoutOptions landscapeOptions = new LayoutOptions();

        [Header("Options (Portrait)")]
        [SerializeField] private LayoutOptions portraitOptions = new LayoutOptions();
        
        [Header("Options (Desktop)")]
        [SerializeField] private LayoutOptions desktopOptions = new LayoutOptions();
        /// <summary>
        /// Without this flag, the desktop layout still uses the landscape or portrait options,
        /// chosen by DeviceTool.IsLandscape.
        /// </summary>
        [SerializeField] private bool useCustomDesktopOptions;

        /// <summary>
        /// The defaults describe a group that controls and expands children on both axes, anchored
        /// upper left, with no spacing or padding.
        /// </summary>
        [Serializable]
        public sealed class LayoutOptions
        {
            public bool childControlWidth = true;
            public bool childControlHeight = true;
            public bool childForceExpandWidth = true;
            public bool childForceExpandHeight = true;
            public TextAnchor childAlignment = TextAnchor.UpperLeft;
            public float spacing;
            public RectOffset padding = new RectOffset();
        }
        
        private void OnValidate()
        {
            RequestApply(true);
        }

        private void Update()
        {
            // Runs every frame but does little while RequestApply finds the wanted layout equal to
            // CurrentLayout.
            RequestApply();
        }

        private void OnRectTransformDimensionsChange()
        {
            RequestApply();
        }

        private void OnEnable()
        {
            // The forced apply here uses the enable frame's sizes. A second forced apply is queued
            // for the runner, and it is skipped if the component was destroyed or disabled, or if
            // another callback was scheduled since.
            RequestApply(true);
            
            // Android safety: first frame after enable can be wrong
            // In particular, can return a Height of 0
            if (Application.isPlaying)
            {
                SwitchToken++;
                int token = SwitchToken;

                NextFrameRunner.RunNextFrame(() =>
                {
                    // Unity's overloaded == makes this true for a destroyed component, so the
                    // closure never touches a dead object.
                    if (this == null || gameObject == null)
                    {
                        return;
                    }

                    if (!isActiveAndEnabled)
                    {
                        return;
                    }

                    if (token != SwitchToken)
                    {
                        return;
                    }

                    RequestApply(true);
                });
            }
        }
        
        private void OnDisable()
        {
            ApplyQueued = false;
            SwitchToken++; // invalide les callbacks
            CurrentLayout = null;
        }

        private void RequestApply(bool force = false)
        {
            LayoutKind wanted = GetWantedLayout();
            // force skips the equality check; OnEnable and OnValidate use it to reapply options
            // even when the layout kind is unchanged.
            if (!force && CurrentLayout.HasValue && CurrentLayout.Value == wanted)
            {
                return;
            }

            ApplyNow();
        }

        private void ApplyNow()
        {
            int token;
            LayoutKind wanted = GetWantedLayout();
            LayoutOptions opts = GetWantedOptions();

            LayoutGroup existing = GetComponent<LayoutGroup>();
            // A missing group counts as the wrong type, so the add path below also creates the
            // first group.
            bool wrongType = existing == null
                             || (wanted == LayoutKind.Horizontal && !(existing is HorizontalLayoutGroup))
                             || (wanted == LayoutKind.Vertical && !(existing is VerticalLayoutGroup));

            if (!wrongType)
            {
                existing.enabled = true;
                CurrentLayout = wanted;
                ApplyOptions(existing, opts);
                ForceLayoutRefresh();
                return;
            }

            // Wrong type: disable + schedule destroy + re-enable at NextFrame
            if (existing != null)
            {
                existing.enabled = false;

                if (Application.isPlaying)
                {
                    // In play mode, the new group is not added in this call; the callback below
                    // adds it once the removal has had a frame to take effect.
                    LayoutTool.SafeDestroy(existing);

                    SwitchToken++;
                    token = SwitchToken;

                    NextFrameRunner.RunNextFrame(() =>
                    {
                        if (this == null || gameObject == null)
                        {
                            return;
                        }

                        if (!isActiveAndEnabled)
                        {
                            return;
                        }

                        if (token != SwitchToken)
                        {
                            return;
                        }

                        // Layout and options are read again inside the callback, because
                        // orientation or settings may have changed since it was scheduled.
                        LayoutKind wantedNow = GetWantedLayout();
                        LayoutOptions optsNow = GetWantedOptions();

                        LayoutGroup current = GetComponent<LayoutGroup>();
                        if (current != null
                            && ((wantedNow == LayoutKind.Horizontal && current is HorizontalLayoutGroup)
                                || (wantedNow == LayoutKind.Vertical && current is VerticalLayoutGroup)))
                        {
                            current.enabled = true;
                            CurrentLayout = wantedNow;
                            ApplyOptions(current, optsNow);
                            ForceLayoutRefresh();
                            return;
                        }

                        // maybe incorrect type still present -> force destruction
                        if (current != null)
                        {
                            // A wrong-type group that is still present gets one more disable,
                            // removal and deferred attempt under a fresh token.
                            current.enabled = false;
                            LayoutTool.SafeDestroy(current);

                            SwitchToken++;
                            int token2 = SwitchToken;

                            NextFrameRunner.RunNextFrame(() =>
                            {
                                if (this == null || gameObject == null)
                                {
                                    return;
                                }

                                if (!isActiveAndEnabled)
                                {
                                    return;
                                }

                                if (token2 != SwitchToken)
                                {
                                    return;
                                }

                                LayoutKind wantedNow2 = GetWantedLayout();
                                LayoutOptions optsNow2 = GetWantedOptions();

                                LayoutGroup realLayout = GetComponent<LayoutGroup>();
                                // At this stage, any remaining LayoutGroup is reused as it is,
                                // without a type check; a new one is added only when none is left.
                                if (realLayout != null)
                                {
                                    realLayout.enabled = true;
                                    CurrentLayout = wantedNow2;
                                    ApplyOptions(realLayout, optsNow2);
                                    ForceLayoutRefresh();
                                    return;
                                }

                                LayoutGroup added2 = AddLayoutImmediate(wantedNow2);
                                CurrentLayout = wantedNow2;
                                ApplyOptions(added2, optsNow2);
                                ForceLayoutRefresh();
                            });

                            return;
                        }

                        LayoutGroup added = AddLayoutImmediate(wantedNow);
                        CurrentLayout = wantedNow;
                        ApplyOptions(added, optsNow);
                        ForceLayoutRefresh();
                    });

                    return;
                }

                // Outside play mode, the old group is destroyed at once and the new one is added
                // in the same call below.
                DestroyImmediate(existing);
            }

            // Not playing mode or nothing to destroy: add immediately
            LayoutGroup createdNow = AddLayoutImmediate(wanted);
            CurrentLayout = wanted;
            ApplyOptions(createdNow, opts);
            ForceLayoutRefresh();
        }

        private LayoutGroup AddLayoutImmediate(LayoutKind wanted)
        {
            return wanted == LayoutKind.Horizontal
                ? (LayoutGroup)gameObject.AddComponent<HorizontalLayoutGroup>()
                : gameObject.AddComponent<VerticalLayoutGroup>();
        }

        private void ApplyOptions(LayoutGroup group, LayoutOptions opts)
        {
            if (group is not HorizontalOrVerticalLayoutGroup hv)
            {
                return;
            }

            hv.childControlWidth = opts.childControlWidth;
            hv.childControlHeight = opts.childControlHeight;
            hv.childForceExpandWidth = opts.childForceExpandWidth;
            hv.childForceExpandHeight = opts.childForceExpandHeight;
            hv.childAlignment = opts.childAlignment;
            hv.spacing = opts.spacing;

            // Padding is copied field by field onto the group's own RectOffset, so the group and
            // the options object never share an instance.
            hv.padding.left = opts.padding.left;
            hv.padding.right = opts.padding.right;
            hv.padding.top = opts.padding.top;
            hv.padding.bottom = opts.padding.bottom;
        }

        private void ForceLayoutRefresh()
        {
            if (transform is not RectTransform rect)
            {
                return;
            }

            // Marking the layout for rebuild and then forcing a canvas update applies the new
            // layout within the current frame.
            LayoutRebuilder.MarkLayoutForRebuild(rect);
            Canvas.ForceUpdateCanvases();
        }
        
        private LayoutKind GetOpposite(LayoutKind layout)
        {
            return layout == LayoutKind.Horizontal ? LayoutKind.Vertical : LayoutKind.Horizontal;
        }
        
        private LayoutKind GetWantedLayout()
        {
            // The desktop layout applies only when running on desktop with useDesktopLayout set.
            // Otherwise orientation decides; for example, a landscapeLayout of Horizontal gives
            // Vertical in portrait.
            if (PlatformTool.IsDesktop && useDesktopLayout)
            {
                return desktopLayout;
            }
            
            return DeviceTool.IsLandscape ? landscapeLayout : GetOpposite(landscapeLayout);
        }
        
        private LayoutOptions GetWantedOptions()
        {
            // If desktophas dedicated options, this is what will be used
            if (PlatformTool.IsDesktop && useDesktopLayout && useCustomDesktopOptions)
            {
                return desktopOptions;
            }
            
            // Desktop without custom options falls back to these, picked by orientation as on
            // mobile.
            return DeviceTool.IsLandscape ? landscapeOptions : portraitOptions;
        }
    }
}
