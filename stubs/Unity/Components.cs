// Stand-in for UnityEngine components: Canvas, CanvasGroup, CanvasRenderer, Camera, AudioSource. Stored values, nothing drawn or played.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; }

        /// <summary>There is no layout pass to force here.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class CanvasRenderer : Component
    {
        public Color GetColor() => Color.white;
    }

    public sealed class Camera : Behaviour { }

    public sealed class AudioSource : Behaviour
    {
        /// <summary>There is no audio device here: nothing is played.</summary>
        public void Play() { }
    }
}
