/*
 * Two context-menu commands log a warning, with the object attached, for each RectTransform whose
 * local z is not approximately zero. One checks this object's hierarchy and the other checks every
 * loaded RectTransform; both include inactive objects and log a message when done.
 */
using UnityEngine;

namespace Tools {

public class ZChecker : MonoBehaviour
{
    [ContextMenu("Check Z != 0")]
    public void CheckZ()
    {
        var children = GetComponentsInChildren<RectTransform>(true);

        foreach (var child in children)
        {
            float z = child.localPosition.z;

            // Approximately tolerates floating-point noise, so negligible drift is not reported.
            if (!Mathf.Approximately(z, 0f))
            {
                Debug.LogWarning(
                    $"Z != 0 : {child.name} | z = {z}",
                    child
                );
            }
        }

        Debug.Log("Check terminé.");
    }

    [ContextMenu("Check All Scene Z != 0")]
    public void CheckAllSceneZ()
    {
        var allRects = FindObjectsByType<RectTransform>(FindObjectsInactive.Include, FindObjectsSortMode.None);

        foreach (var rect in allRects)
        {
            if (!Mathf.Approximately(rect.localPosition.z, 0f))
            {
                Debug.LogWarning(
                    $"Z != 0 : {rect.name} | z = {rect.localPosition.z}",
                    rect
                );
            }
        }

        Debug.Log("Check scène terminé.");
    }
}

}
