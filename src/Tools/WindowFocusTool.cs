/*
 * Holds one static, parameterless method with an empty body, so calls change nothing.
 */
using UnityEngine;

namespace Tools {

public static class WindowFocusTool
{
    public static void BringToFront()
    {
    }
}

}
