/*
 * Draws a rounded-rectangle fill and outline on a UI Graphic through a shader. It clones a source
 * material into a per-instance runtime material, then writes size, centre, scale, thickness,
 * radius, colours and a corner mask into it. It also stores each vertex's position, relative to
 * the rect centre, in uv1. In play mode, LateUpdate reapplies the properties when the rect size,
 * the transform, the on-screen bounds or the Selectable tint changes; in edit mode, only OnEnable,
 * the property setters and scale-factor events push values. Screen-space mode measures the rect's
 * projected pixel bounds snapped to half-pixel edges; otherwise the half-size is the rect size
 * times the canvas scale factor.
 */
using UiUtils;
using UnityEngine;
using UnityEngine.UI;

namespace Shaders
{
    [ExecuteAlways]
    [RequireComponent(typeof(Graphic))]
    public sealed class RoundedOutlineEffect : BaseMeshEffect
    {
        /// <summary>
        /// Shader property IDs are resolved once per type. ApplyMaterialProperties sets these ten
        /// properties, and SyncRoundedPropertiesToRenderingMaterial copies the same ten.
        /// </summary>
        private static readonly int ThicknessId = Shader.PropertyToID("_Thickness");
        private static readonly int RadiusId = Shader.PropertyToID("_Radius");
        private static readonly int OutlineColorId = Shader.PropertyToID("_OutlineColor");
        private static readonly int HalfSizeId = Shader.PropertyToID("_HalfSize");
        private static readonly int CenterPxId = Shader.PropertyToID("_CenterPx");
        private static readonly int ScaleFactorId = Shader.PropertyToID("_ScaleFactor");
        private static readonly int PixelGridOffsetId = Shader.PropertyToID("_PixelGridOffset");
        private static readonly int UseScreenSpaceId = Shader.PropertyToID("_UseScreenSpace");
        private static readonly int FillColorId = Shader.PropertyToID("_FillColor");
        private static readonly int CornerMaskId = Shader.PropertyToID("_CornerMask");

        /// <summary>
        /// Given in rect units. It is multiplied by the canvas scale factor before reaching the
        /// shader, and in screen-space mode it is rounded to at least 1.
        /// </summary>
        [SerializeField]
        private float thickness = 2f;

        /// <summary>
        /// Also scaled by the canvas factor, then clamped to the smaller half-size so the corners
        /// can never exceed the shape.
        /// </summary>
        [SerializeField]
        private float radius = 12f;

        [SerializeField]
        private Color outlineColor = Color.black;

        [SerializeField]
        private Color fillColor = Color.white;

        /// <summary>
        /// When on and a Selectable is present, the canvas renderer colour replaces fillColor and
        /// scales the outline alpha.
        /// </summary>
        [SerializeField]
        private bool useSelectableTintIfPresent = true;

        /// <summary>
        /// On the macOS standalone player, this flag forces the non-screen-space path.
        /// </summary>
        [SerializeField]
        private bool disableScreenSpaceOnMacStandalone = true;

        /// <summary>
        /// When set, this takes priority over the Graphic's own material as the material to clone.
        /// </summary>
        [SerializeField]
        private Material templateMaterial;

        /// <summary>
        /// Fetched only in Awake, so a Selectable added later is not picked up.
        /// </summary>
        private Selectable selectable;
        private Color lastGraphicColor;
        /// <summary>
        /// The clone this component owns. It is created in ApplyMaterialBinding and destroyed in
        /// CleanupRuntimeMaterial.
        /// </summary>
        private Material runtimeMaterial;
        /// <summary>
        /// The material the clone was made from. It is restored onto the Graphic on cleanup and
        /// compared on every bind to detect a source change.
        /// </summary>
        private Material boundSourceMaterial;
        private Vector2 lastRectSize;
        /// <summary>
        /// Set in OnEnable so the first LateUpdate with a valid size always applies properties,
        /// even if nothing else changed.
        /// </summary>
        private bool pendingFirstValidSizeApply;
        /// <summary>
        /// Last screen centre and half-size written to the material. LateUpdate compares against
        /// them to catch moves that keep the rect size unchanged.
        /// </summary>
        private Vector2 lastAppliedCenterPx;
        private Vector2 lastAppliedHalfSizePx;
        private bool hasAppliedScreenMetrics;
        /// <summary>
        /// Zeroes the first two components of the corner mask; squareBottomCorners zeroes the last
        /// two.
        /// </summary>
        [SerializeField]
        public bool squareTopCorners;
        [SerializeField]
        public bool squareBottomCorners;

        private readonly Vector3[] worldCornersBuffer = new Vector3[4];

        /// <summary>
        /// Offset from the pivot to the rect centre. It is recomputed in ApplyMaterialProperties
        /// and subtracted in ModifyMesh, and stays zero until the first application.
        /// </summary>
        private Vector2 CenterOffset { get; set; }
        
        protected override void Awake()
        {
			base.Awake();
            selectable = GetComponent<Selectable>();
        }

        /// <summary>
        /// Each setter in this group writes the new material value at once and then marks vertices
        /// and material dirty for a rebuild.
        /// </summary>
        public float Thickness
        {
            get => thickness;
            set
            {
                thickness = value;
                ApplyMaterialProperties();
                SetDirty();
            }
        }

        public float Radius
        {
            get => radius;
            set
            {
                radius = value;
                ApplyMaterialProperties();
                SetDirty();
            }
        }

        public Color OutlineColor
        {
            get => outlineColor;
            set
            {
                outlineColor = value;
                ApplyMaterialProperties();
                SetDirty();
            }
        }

        public Color FillColor
        {
            get => fillColor;
            set
            {
                fillColor = value;
                ApplyMaterialProperties();
                SetDirty();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Resetting the tracking state makes the next valid LateUpdate reapply everything,
            // even when the rect is unchanged since the component was disabled.
            pendingFirstValidSizeApply = true;
            lastRectSize = Vector2.zero;
            hasAppliedScreenMetrics = false;

            ApplyMaterialBinding();
            // The starting tint is captured only in play mode, matching LateUpdate's
            // play-mode-only tint check.
            if (Application.isPlaying && useSelectableTintIfPresent && selectable != null)
            {
                lastGraphicColor = graphic.canvasRenderer.GetColor();
            }

            var rect = graphic.rectTransform.rect;
            // Skips properties for a zero-sized rect, such as one not yet laid out.
            // pendingFirstValidSizeApply covers it later.
            if (rect.width > 0.01f && rect.height > 0.01f)
            {
                ApplyMaterialProperties();
            }

            SetDirty();
            // Paired with the unsubscribe in OnDisable, so each enable adds exactly one handler.
            GlobalUiScaler.OnScaleFactorChanged += HandleScaleFactorChanged;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Destroys the clone and puts the source material back on the Graphic.
            CleanupRuntimeMaterial();
            GlobalUiScaler.OnScaleFactorChanged -= HandleScaleFactorChanged;
        }

        private void HandleScaleFactorChanged(float newScaleFactor)
        {
            ApplyMaterialProperties();
        }

        /// <summary>
        /// Empty body: nothing runs on a parent change itself. A move under a new parent reaches
        /// the shader only through LateUpdate's transform and screen-bound checks.
        /// </summary>
        protected override void OnTransformParentChanged()
        {
        }

        /// <summary>
        /// Picks the source in this order: templateMaterial, then the Graphic's current material if
        /// it is not our clone, then the previously bound source, then whatever the Graphic holds.
        /// It clones only when there is no clone or the source changed, so calling it every frame
        /// costs a few comparisons. For example, assigning a new material to the Graphic makes it
        /// the source, and the old clone is destroyed and replaced.
        /// </summary>
        private void ApplyMaterialBinding()
        {
            if (graphic == null)
            {
                return;
            }

            var currentMaterial = graphic.material;
            Material sourceMaterial;
            if (templateMaterial != null)
            {
                sourceMaterial = templateMaterial;
            }
            else if (currentMaterial != null && currentMaterial != runtimeMaterial)
            {
                sourceMaterial = currentMaterial;
            }
            else if (boundSourceMaterial != null)
            {
                sourceMaterial = boundSourceMaterial;
            }
            else
            {
                sourceMaterial = currentMaterial;
            }

            if (sourceMaterial == null)
            {
                return;
            }

            if (runtimeMaterial == null || boundSourceMaterial != sourceMaterial)
            {
                CleanupRuntimeMaterial();
                runtimeMaterial = Instantiate(sourceMaterial);
                // In edit mode the clone is hidden and not saved, so it never ends up serialized
                // into a scene or prefab.
                runtimeMaterial.name = sourceMaterial.name + (Application.isPlaying ? " (Runtime)" : " (Editor)");
                if (!Application.isPlaying)
                {
                    runtimeMaterial.hideFlags = HideFlags.HideAndDontSave;
                }

                boundSourceMaterial = sourceMaterial;
            }

            // Reassigns only when needed, because setting Graphic.material marks the Graphic
            // dirty.
            if (graphic.material != runtimeMaterial)
            {
                graphic.material = runtimeMaterial;
            }
        }

        /// <summary>
        /// Puts the source back before destroying the clone so the Graphic never keeps a destroyed
        /// material. Destroy is used in play mode and DestroyImmediate in the editor, where Destroy
        /// is not allowed. Both references are cleared, so the next bind clones afresh.
        /// </summary>
        private void CleanupRuntimeMaterial()
        {
            if (runtimeMaterial == null)
            {
                return;
            }

            if (graphic != null && graphic.material == runtimeMaterial)
            {
                graphic.material = boundSourceMaterial;
            }

            if (Application.isPlaying)
            {
                Destroy(runtimeMaterial);
            }
            else
            {
                DestroyImmediate(runtimeMaterial);
            }

            runtimeMaterial = null;
            boundSourceMaterial = null;
        }

        /// <summary>
        /// Runs only in play mode. It rebinds, then reapplies properties when size, transform or
        /// screen bounds change, and separately when the Selectable tint changes.
        /// </summary>
        private void LateUpdate()
        {
            if (graphic == null)
            {
                return;
            }

            if (!Application.isPlaying)
            {
                return;
            }

            ApplyMaterialBinding();

            var rt = graphic.rectTransform;
            var rect = rt.rect;
            var currentSize = new Vector2(rect.width, rect.height);
            // Read before being cleared below. Clearing it means other code checking hasChanged on
            // this RectTransform will see false afterwards.
            var transformChanged = rt.hasChanged;
            var useScreenSpace = ShouldUseScreenSpaceRuntime();

            // Only process when we have valid dimensions.
            if (currentSize.x > 0.01f && currentSize.y > 0.01f)
            {
                // For screen-space rounded mask, also refresh metrics when anchoredPosition
                // changes while the rect size stays the same (e.g. animated yes/no buttons).
                var screenMetricsChanged = false;
                if (useScreenSpace)
                {
                    GetScreenMetrics(rt, out var centerPx, out var halfSize);
                    // True on the first screen-space application, or when the snapped centre or
                    // half-size differs from what was last written.
                    screenMetricsChanged = !hasAppliedScreenMetrics
                                           || centerPx != lastAppliedCenterPx
                                           || halfSize != lastAppliedHalfSizePx;
                }

                if (transformChanged || pendingFirstValidSizeApply || currentSize != lastRectSize || screenMetricsChanged)
                {
                    pendingFirstValidSizeApply = false;
                    lastRectSize = currentSize;
                    // Resets the flag so an unchanged transform does not retrigger on the next
                    // frame.
                    rt.hasChanged = false;
                    ApplyMaterialProperties();
                    graphic.SetVerticesDirty();
                    graphic.SetMaterialDirty();
                }
            }

            if (!useSelectableTintIfPresent || selectable == null)
            {
                return;
            }

            var tint = graphic.canvasRenderer.GetColor();
            // Catches colour changes on the canvas renderer, such as a Selectable colour-tint
            // transition. Those changes do not touch the mesh, so only the material needs
            // updating.
            if (tint != lastGraphicColor)
            {
                lastGraphicColor = tint;
                ApplyMaterialProperties();
                graphic.SetMaterialDirty();
            }
        }

        /// <summary>
        /// Writes each vertex position minus CenterOffset into uv1, so the shader gets coordinates
        /// centred on the rect whatever the pivot. Example: a pivot of (0,0) on a 100×40 rect gives
        /// CenterOffset (50,20), so the vertex at (0,0) gets uv1 (-50,-20).
        /// </summary>
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive() || vh.currentVertCount == 0)
            {
                return;
            }

            var vertex = new UIVertex();
            for (var i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref vertex, i);
                var centeredPosition = new Vector2(vertex.position.x, vertex.position.y) - CenterOffset;
                vertex.uv1 = centeredPosition;
                vh.SetUIVertex(vertex, i);
            }
        }

        /// <summary>
        /// Rebinds, then computes every shader value from the current rect, canvas scale and
        /// colours. It writes them to the target material and mirrors them to the rendering
        /// material. Setters call this before SetDirty so CenterOffset is current when ModifyMesh
        /// runs.
        /// </summary>
        private void ApplyMaterialProperties()
        {
            if (graphic == null)
            {
                return;
            }

            ApplyMaterialBinding();

            var targetMaterial = GetTargetMaterial();
            if (targetMaterial == null)
            {
                return;
            }

            var rt = graphic.rectTransform;
            var rect = rt.rect;
            var width = rect.width;
            var height = rect.height;
            var scaleFactor = GetCanvasScaleFactor();
            var useScreenSpace = ShouldUseScreenSpaceRuntime();
            Vector2 centerPx;
            Vector2 halfSize;
            var shaderScaleFactor = scaleFactor;
            if (useScreenSpace)
            {
                GetScreenMetrics(rt, out centerPx, out halfSize);
            }
            else
            {
                centerPx = Vector2.zero;
                // Non-screen path: half-size in scaled units, with a minimum of 0.5. A 200×60 rect
                // at scale 2 gives (200,60).
                halfSize = new Vector2(Mathf.Max(0.5f, width * 0.5f * shaderScaleFactor), Mathf.Max(0.5f, height * 0.5f * shaderScaleFactor));
            }

            var pivot = rt.pivot;
            // Example: pivot (0,1) on a 100×40 rect gives (50,-20), pointing from the top-left
            // pivot to the centre.
            CenterOffset = new Vector2((0.5f - pivot.x) * width, (0.5f - pivot.y) * height);

            targetMaterial.SetVector(HalfSizeId, halfSize);
            targetMaterial.SetVector(CenterPxId, centerPx);
            targetMaterial.SetFloat(ScaleFactorId, shaderScaleFactor);
            // Always written as zero.
            targetMaterial.SetVector(PixelGridOffsetId, Vector2.zero);
            targetMaterial.SetFloat(UseScreenSpaceId, useScreenSpace ? 1f : 0f);
            if (useScreenSpace)
            {
                lastAppliedCenterPx = centerPx;
                lastAppliedHalfSizePx = halfSize;
                hasAppliedScreenMetrics = true;
            }
            else
            {
                hasAppliedScreenMetrics = false;
            }

            // Screen space rounds to whole pixels with a minimum of 1; e.g. thickness 2 at scale
            // 1.5 gives 3. Otherwise the value is only kept above zero.
            var shaderThickness = useScreenSpace
                ? Mathf.Max(1f, Mathf.Round(thickness * shaderScaleFactor))
                : Mathf.Max(0.001f, thickness * shaderScaleFactor);
            // The radius is clamped to the smaller half-size: radius 12 at scale 1.5 gives 18, but
            // a half-height of 15 caps it at 15, turning the short sides into full semicircles.
            targetMaterial.SetFloat(ThicknessId, shaderThickness);
            // Clamp to the smaller half dimension.
            var shaderRadius = Mathf.Clamp(
                useScreenSpace ? Mathf.Round(radius * shaderScaleFactor) : radius * shaderScaleFactor, 0f,
                Mathf.Min(halfSize.x, halfSize.y));
            targetMaterial.SetFloat(RadiusId, shaderRadius);
            targetMaterial.SetColor(OutlineColorId, outlineColor);

            var paletteTint = Color.white;
            // With a tint source, the fill takes the renderer colour outright instead of
            // multiplying fillColor. The outline keeps its own RGB and only multiplies in the
            // tint's alpha, so fading the button fades both.
            var useTintFromCanvasRenderer = useSelectableTintIfPresent && selectable != null;
            if (useTintFromCanvasRenderer)
            {
                paletteTint = graphic.canvasRenderer.GetColor();
            }

            var finalFillColor = fillColor;
            if (useTintFromCanvasRenderer)
            {
                finalFillColor = paletteTint;
            }

            var finalOutlineColor = outlineColor;
            if (useTintFromCanvasRenderer)
            {
                finalOutlineColor.a *= paletteTint.a;
            }

            targetMaterial.SetColor(FillColorId, finalFillColor);
            // This second write overrides the untinted outline colour set above.
            targetMaterial.SetColor(OutlineColorId, finalOutlineColor);
            // 1 = free side (no squaring), 0 = squared.
            var cornerMask = new Vector4(
                squareTopCorners ? 0f : 1f,
                squareTopCorners ? 0f : 1f,
                squareBottomCorners ? 0f : 1f,
                squareBottomCorners ? 0f : 1f);
            // Corner mask: each component is 1 for a rounded corner and 0 for a squared one. Which
            // component the shader applies to which corner is up to the shader.
            targetMaterial.SetVector(CornerMaskId, cornerMask);

            // Needed when a material modifier on the Graphic, such as a Mask, renders with a
            // different material instance than the one just written.
            SyncRoundedPropertiesToRenderingMaterial(targetMaterial);
        }

        /// <summary>
        /// Turns the raw screen bounds into a centre and half-size whose edges sit on half-pixel
        /// positions. If the raw measurement fails, it falls back to centre (0,0) with half-size
        /// (1,1).
        /// </summary>
        private void GetScreenMetrics(RectTransform rt, out Vector2 centerPx, out Vector2 halfSize)
        {
            if (!TryGetRawScreenMetrics(rt, out var rawCenterPx, out var rawSizePx))
            {
                centerPx = Vector2.zero;
                halfSize = new Vector2(1f, 1f);
                return;
            }

            var rawLeft = rawCenterPx.x - rawSizePx.x * 0.5f;
            var rawRight = rawCenterPx.x + rawSizePx.x * 0.5f;
            var rawBottom = rawCenterPx.y - rawSizePx.y * 0.5f;
            var rawTop = rawCenterPx.y + rawSizePx.y * 0.5f;

            // Snap edges to half-pixel boundaries using Mathf.Ceil/Floor so the int range
            // [left.5, right.5] gives the exact width in the first iteration.
            var snappedLeft = Mathf.Ceil(rawLeft - 0.5f) + 0.5f;
            // Example: raw left 10.2 and right 60.7 snap to 10.5 and 60.5, giving centre 35.5 and
            // half-width 24.999 after the 0.001 trim below.
            var snappedRight = Mathf.Floor(rawRight - 0.5f) + 0.5f;
            var snappedBottom = Mathf.Ceil(rawBottom - 0.5f) + 0.5f;
            var snappedTop = Mathf.Floor(rawTop - 0.5f) + 0.5f;

            // Happens when the rect spans no pixel centre, e.g. raw left 10.6 and right 10.9 snap
            // to 11.5 and 10.5. The raw bounds are used instead, with half-sizes of at least 0.5.
            if (snappedRight < snappedLeft || snappedTop < snappedBottom)
            {
                centerPx = new Vector2((rawLeft + rawRight) * 0.5f, (rawBottom + rawTop) * 0.5f);
                halfSize = new Vector2(
                    Mathf.Max(0.5f, (rawRight - rawLeft) * 0.5f),
                    Mathf.Max(0.5f, (rawTop - rawBottom) * 0.5f));
                return;
            }

            centerPx = new Vector2((snappedLeft + snappedRight) * 0.5f, (snappedBottom + snappedTop) * 0.5f);
            var snappedHalfWidth = Mathf.Max(0.5f, (snappedRight - snappedLeft) * 0.5f - 0.001f);
            var snappedHalfHeight = Mathf.Max(0.5f, (snappedTop - snappedBottom) * 0.5f - 0.001f);
            halfSize = new Vector2(snappedHalfWidth, snappedHalfHeight);
        }

        /// <summary>
        /// Projects the four world corners to screen and takes their axis-aligned bounding box, so
        /// a rotated rect yields its enclosing box. Returns false for a null transform or
        /// non-finite results. The size is at least 1 pixel on each axis.
        /// </summary>
        private bool TryGetRawScreenMetrics(RectTransform rt, out Vector2 centerPx, out Vector2 sizePx)
        {
            centerPx = Vector2.zero;
            sizePx = Vector2.zero;
            if (rt == null)
            {
                return false;
            }

            var canvas = graphic != null ? graphic.canvas : null;
            Camera renderCamera = null;
            // An overlay canvas projects with a null camera; other render modes use the canvas's
            // worldCamera.
            if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
            {
                renderCamera = canvas.worldCamera;
            }

            rt.GetWorldCorners(worldCornersBuffer);
            var p0 = RectTransformUtility.WorldToScreenPoint(renderCamera, worldCornersBuffer[0]);
            var p1 = RectTransformUtility.WorldToScreenPoint(renderCamera, worldCornersBuffer[1]);
            var p2 = RectTransformUtility.WorldToScreenPoint(renderCamera, worldCornersBuffer[2]);
            var p3 = RectTransformUtility.WorldToScreenPoint(renderCamera, worldCornersBuffer[3]);

            var minX = Mathf.Min(p0.x, p1.x, p2.x, p3.x);
            var maxX = Mathf.Max(p0.x, p1.x, p2.x, p3.x);
            var minY = Mathf.Min(p0.y, p1.y, p2.y, p3.y);
            var maxY = Mathf.Max(p0.y, p1.y, p2.y, p3.y);

            if (float.IsNaN(minX) || float.IsNaN(maxX) || float.IsNaN(minY) || float.IsNaN(maxY)
                || float.IsInfinity(minX) || float.IsInfinity(maxX) || float.IsInfinity(minY) || float.IsInfinity(maxY))
            {
                return false;
            }

            centerPx = new Vector2((minX + maxX) * 0.5f, (minY + maxY) * 0.5f);
            sizePx = new Vector2(Mathf.Max(1f, maxX - minX), Mathf.Max(1f, maxY - minY));
            return true;
        }

        /// <summary>
        /// Uses the Graphic's canvas, then the canvas of whatever CanvasManagerLocator.Get()
        /// returns, and otherwise 1. The 0.0001 floor keeps scaled sizes from collapsing to zero.
        /// </summary>
        private float GetCanvasScaleFactor()
        {
            var canvas = graphic != null ? graphic.canvas : null;
            if (canvas != null)
            {
                return Mathf.Max(0.0001f, canvas.scaleFactor);
            }

            var manager = CanvasManagerLocator.Get();
            if (manager?.canvas != null)
            {
                return Mathf.Max(0.0001f, manager.canvas.scaleFactor);
            }

            return 1f;
        }

        private void SyncRoundedPropertiesToRenderingMaterial(Material source)
        {
            if (source == null || graphic == null)
            {
                return;
            }

            var renderingMaterial = graphic.materialForRendering;
            // Nothing to copy when the rendering material is missing or is the same instance that
            // was just written.
            if (renderingMaterial == null || renderingMaterial == source)
            {
                return;
            }

            // Skipped for a different shader, which may not define these properties.
            if (renderingMaterial.shader != source.shader)
            {
                return;
            }

            renderingMaterial.SetFloat(ThicknessId, source.GetFloat(ThicknessId));
            renderingMaterial.SetFloat(RadiusId, source.GetFloat(RadiusId));
            renderingMaterial.SetVector(HalfSizeId, source.GetVector(HalfSizeId));
            renderingMaterial.SetVector(CenterPxId, source.GetVector(CenterPxId));
            renderingMaterial.SetFloat(ScaleFactorId, source.GetFloat(ScaleFactorId));
            renderingMaterial.SetVector(PixelGridOffsetId, source.GetVector(PixelGridOffsetId));
            renderingMaterial.SetFloat(UseScreenSpaceId, source.GetFloat(UseScreenSpaceId));
            renderingMaterial.SetColor(FillColorId, source.GetColor(FillColorId));
            renderingMaterial.SetColor(OutlineColorId, source.GetColor(OutlineColorId));
            renderingMaterial.SetVector(CornerMaskId, source.GetVector(CornerMaskId));
        }

        /// <summary>
        /// Screen space is used only in play mode, and not on the macOS player while
        /// disableScreenSpaceOnMacStandalone is set.
        /// </summary>
        private bool ShouldUseScreenSpaceRuntime()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            if (disableScreenSpaceOnMacStandalone && Application.platform == RuntimePlatform.OSXPlayer)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Prefers the owned clone, then the Graphic's material, then its rendering material. This
        /// lets properties still be written when no clone could be made.
        /// </summary>
        private Material GetTargetMaterial()
        {
            if (runtimeMaterial != null)
            {
                return runtimeMaterial;
            }

            if (graphic != null && graphic.material != null)
            {
                return graphic.material;
            }

            return graphic != null ? graphic.materialForRendering : null;
        }

        private void SetDirty()
        {
            if (graphic == null)
            {
                return;
            }

            graphic.SetVerticesDirty();
            graphic.SetMaterialDirty();
        }
    }
}
