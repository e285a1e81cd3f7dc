/*
 * Adds a drop shadow to a UI Graphic by emitting shifted, recoloured copies of its triangles ahead
 * of the original ones. One copy sits at the offset; when blur is above zero, quality more copies
 * spread around it within a disc of radius blur. Every copy gets the same alpha, chosen so the
 * stacked copies together reach the shadow colour's alpha. The setters and OnValidate mark
 * vertices dirty so the mesh is rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Shaders
{
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Graphic))]
    [AddComponentMenu("UI/Effects/Soft Shadow")]
    public sealed class SoftShadowEffect : BaseMeshEffect
    {
        /// <summary>
        /// The numeric value is used directly as the number of blur copies.
        /// </summary>
        public enum ShadowQuality
        {
            Low = 4,
            Medium = 8,
            High = 16
        }

        [SerializeField] private Color shadowColor = new(0f, 0f, 0f, 0.28f);

        [SerializeField] private Vector2 offset = new(6f, -6f);

        [SerializeField] [Min(0f)]
        private float blur = 6f;

        [SerializeField] private ShadowQuality quality = ShadowQuality.High;

        [SerializeField] private bool useGraphicAlpha = true;

        /// <summary>
        /// Kept as fields and cleared on each rebuild so repeated mesh rebuilds reuse their
        /// storage.
        /// </summary>
        private readonly List<UIVertex> sourceVertices = new();
        private readonly List<UIVertex> outputVertices = new();

        public Color ShadowColor
        {
            get => shadowColor;
            set
            {
                shadowColor = value;
                SetVerticesDirty();
            }
        }

        public Vector2 Offset
        {
            get => offset;
            set
            {
                offset = value;
                SetVerticesDirty();
            }
        }

        public float Blur
        {
            get => blur;
            set
            {
                blur = Mathf.Max(0f, value);
                SetVerticesDirty();
            }
        }

        public ShadowQuality Quality
        {
            get => quality;
            set
            {
                quality = value;
                SetVerticesDirty();
            }
        }

        public bool UseGraphicAlpha
        {
            get => useGraphicAlpha;
            set
            {
                useGraphicAlpha = value;
                SetVerticesDirty();
            }
        }

        public override void ModifyMesh(VertexHelper vertexHelper)
        {
            // A fully transparent shadow leaves the mesh untouched.
            if (!IsActive() || vertexHelper.currentVertCount == 0 || shadowColor.a <= 0f)
                return;

            sourceVertices.Clear();
            vertexHelper.GetUIVertexStream(sourceVertices);

            // Example: High with blur 6 gives 16 blur copies plus the base copy, 17 in all.
            // Capacity is then 18 times the source count, counting the original vertices too.
            var blurCount = blur > 0f ? (int)quality : 0;
            var copyCount = blurCount + 1;
            var outputCapacity = sourceVertices.Count * (copyCount + 1);

            outputVertices.Clear();
            if (outputVertices.Capacity < outputCapacity)
                outputVertices.Capacity = outputCapacity;

            // The same alpha is used for every copy, from GetAlphaPerCopy.
            var alphaPerCopy = GetAlphaPerCopy(shadowColor.a, copyCount);

            AddShadowCopy(offset, alphaPerCopy);

            for (var i = 0; i < blurCount; i++)
            {
                // The square root spreads copies evenly over the disc's area rather than bunching
                // them at the centre. With blur 6 and 16 copies, the first sits about 1.06 from
                // the offset and the last about 5.9. Each copy turns a further 2.39996323 radians.
                var distance = blur * Mathf.Sqrt((i + 0.5f) / blurCount);
                var angle = i * 2.39996323f;
                var blurOffset = offset + new Vector2(
                    Mathf.Cos(angle),
                    Mathf.Sin(angle)) * distance;

                AddShadowCopy(blurOffset, alphaPerCopy);
            }

            // Original vertices go last so they draw over every shadow copy.
            outputVertices.AddRange(sourceVertices);

            vertexHelper.Clear();
            // GetUIVertexStream yields a triangle list, so the combined list is re-added as
            // triangles.
            vertexHelper.AddUIVertexTriangleStream(outputVertices);
        }

        private void OnValidate()
        {
            // Applies the same non-negative clamp as the Blur setter to values typed in the
            // inspector.
            blur = Mathf.Max(0f, blur);
            SetVerticesDirty();
        }

        private void AddShadowCopy(Vector2 positionOffset, float alpha)
        {
            Color32 color = shadowColor;
            // Converts the per-copy alpha to a byte, rounded and clamped to 0–255.
            color.a = (byte)Mathf.Clamp(Mathf.RoundToInt(alpha * 255f), 0, 255);

            for (var i = 0; i < sourceVertices.Count; i++)
            {
                var vertex = sourceVertices[i];
                var position = vertex.position;

                position.x += positionOffset.x;
                position.y += positionOffset.y;

                vertex.position = position;

                var vertexColor = color;

                // Multiplies in the source vertex alpha using integer maths; e.g. copy alpha 20 on
                // a vertex with alpha 128 gives 20×128/255 = 10.
                if (useGraphicAlpha)
                    vertexColor.a = (byte)(vertexColor.a * vertex.color.a / 255);

                vertex.color = vertexColor;

                outputVertices.Add(vertex);
            }
        }

        /// <summary>
        /// Solves 1 − (1 − a)^n = target for a, so n fully overlapping copies blend to the target
        /// alpha. Example: target 0.28 with 17 copies gives about 0.019 each, a byte of 5. Where
        /// fewer copies overlap, the shadow is lighter, which forms the soft edge. With a single
        /// copy, the target is returned unchanged.
        /// </summary>
        private static float GetAlphaPerCopy(float targetAlpha, int copyCount)
        {
            if (copyCount <= 1)
                return targetAlpha;

            return 1f - Mathf.Pow(
                1f - Mathf.Clamp01(targetAlpha),
                1f / copyCount);
        }

        private void SetVerticesDirty()
        {
            if (graphic != null)
                graphic.SetVerticesDirty();
        }
    }
}
