// Stand-in for the Unity engine: the class hierarchy of the object model. Members live in the
// partial declarations of the other files (Object.cs, GameObject.cs, Transform.cs, MonoBehaviour.cs ...).
namespace UnityEngine
{
    public partial class Object { }
    public partial class Component : Object { }
    public partial class Behaviour : Component { }
    public partial class MonoBehaviour : Behaviour { }
    public sealed partial class GameObject : Object { }
    public partial class Transform : Component { }
    public partial class ScriptableObject : Object { }
}
