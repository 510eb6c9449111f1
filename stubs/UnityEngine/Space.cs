// Stand-in for UnityEngine.Space: coordinate space for Transform operations.
namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }
}
