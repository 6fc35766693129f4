// Stand-in for the Unity engine (UnityEngine): the base object types. Declarations the other stand-ins build on.
namespace UnityEngine
{
    public partial class Object { }
    public partial class GameObject : Object { }
    public partial class Component : Object { }
    public partial class Behaviour : Component { }
    public partial class MonoBehaviour : Behaviour { }
    public partial class Transform : Component { }
    public partial class ScriptableObject : Object { }
    public partial class Material : Object { }
    public partial class Shader : Object { }
    public partial class Texture : Object { }
    public partial class Texture2D : Texture { }
    public partial class Sprite : Object { }
    public partial class Mesh : Object { }
    public partial class Renderer : Component { }
    public partial class Collider : Component { }
    public partial class Animator : Behaviour { }
    public partial class AssetBundle : Object { }
    public partial struct Vector2 { }
    public partial struct Vector3 { }
    public partial struct Vector4 { }
    public partial struct Quaternion { }
    public partial struct Color { }
    public partial struct Ray { }
    public partial struct RaycastHit { }
}
