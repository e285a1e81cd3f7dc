/*
 * Static entry points for excluding a board's left screen edge from system gestures and for
 * clearing that exclusion; both method bodies are empty.
 */
using UnityEngine;
using Utils;

namespace Platforms
{
    public static class AndroidSystemGestureExclusion
    {
        private const float MaxExclusionHeightDp = 200f;
        private const float FallbackGestureInsetDp = 32f;

        public static void SetLeftEdgeExclusion(RectTransform boardTransform, Canvas canvas)
        {
        }

        public static void Clear()
        {
        }
    }
}
