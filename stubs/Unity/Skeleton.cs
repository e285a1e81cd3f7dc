// Stand-in for UnityEngine: the core types' declarations (members live in the other files).
namespace UnityEngine
{
    public partial class Object { }
    public partial class Component : Object { }
    public partial class Behaviour : Component { }
    public partial class MonoBehaviour : Behaviour { }
    public sealed partial class GameObject : Object { }
    public partial class Transform : Component { }
    public sealed partial class RectTransform : Transform { }
    public partial struct Vector2 { }
    public partial struct Vector3 { }
    public partial struct Vector4 { }
    public partial struct Color { }
    public partial struct Rect { }
    public partial struct Quaternion { }
}

namespace UnityEngine
{
    public static partial class Debug { }
}
