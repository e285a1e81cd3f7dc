/*
 * Empty base type for pooled list rows, so the list view base can return rows of any concrete row
 * type.
 */
using UnityEngine;

namespace UiUtils
{
    public abstract class ListViewRow : MonoBehaviour
    {

    }
}
