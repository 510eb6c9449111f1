// Stand-in for the Unity engine: declares the engine namespaces that scripts import.
namespace UnityEngine { }
namespace UnityEngine.UI { }
namespace UnityEngine.EventSystems { }
namespace UnityEngine.SceneManagement { }
namespace UnityEngine.Networking { }
namespace UnityEngine.AI { }
namespace UnityEngine.XR { }
namespace UnityEngine.Events { }
namespace UnityEditor { }
