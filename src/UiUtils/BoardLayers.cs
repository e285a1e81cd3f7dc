/*
 * Groups references to six board layer components (countdown, word score, highlight word, pause,
 * flash and arrow) so they can be reached from one component.
 */
namespace UiUtils
{
    public class BoardLayers : UnityEngine.MonoBehaviour
    {
        public Board.BoardLayers.CountdownLayer countdownLayer;
        public Board.BoardLayers.WordScoreLayer wordScoreLayer;
        public Board.BoardLayers.HighlightWordLayer highlightWordLayer;
        public Board.BoardLayers.PauseLayer pauseLayer;
        public Board.BoardLayers.FlashLayer flashLayer;
        public Board.BoardLayers.ArrowLayer arrowLayer;
    }
}
