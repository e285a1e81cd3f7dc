/*
 * Instantiates prefabs under a parent with their local transform reset, and can return one
 * component of the new object. Every instance passes through MobileButtonHoverDisabler.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace Tools
{
    public static class InstantiateTool
    {
        public static T InstantiatePrefab<T>(GameObject prefab, GameObject parent)
        {
            return InstantiatePrefab(prefab, parent.transform).GetComponent<T>();
        }

        public static T InstantiatePrefab<T>(GameObject prefab, Transform parentTransform)
        {
            return InstantiatePrefab(prefab, parentTransform).GetComponent<T>();
        }

        /// <summary>
        /// Passes false so the prefab keeps local values relative to the parent. It then forces
        /// unit scale, no rotation and zero position, plus a zero anchoredPosition3D for UI
        /// objects.
        /// </summary>
        public static GameObject InstantiatePrefab(GameObject prefab, Transform parentRectTransform)
        {
            GameObject instantiatedPrefab = Object.Instantiate(prefab, parentRectTransform, false);
            instantiatedPrefab.transform.localScale = Vector3.one;
            instantiatedPrefab.transform.localRotation = Quaternion.identity;
            instantiatedPrefab.transform.localPosition = Vector3.zero;
            RectTransform rectTransform = instantiatedPrefab.GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                rectTransform.anchoredPosition3D = Vector3.zero;
            }

            MobileButtonHoverDisabler.ApplyToButtonsIn(instantiatedPrefab);

            return instantiatedPrefab;
        }
    }
}
