/*
 * Shared base for board overlays: Show and Hide only toggle the layer GameObject, and subclasses
 * override them to reset their own state.
 */
using UnityEngine;
using Tools;
using UiUtils;

namespace Board.BoardLayers
{
    public class BaseLayer : MonoBehaviour
    {
        public GameObject layer;
        public BoardLayout boardLayout;
        public virtual void Show() => Display(true);
        public virtual void Hide() => Display(false);

        private void Display(bool display) => layer.SetActive(display);
    }
}
