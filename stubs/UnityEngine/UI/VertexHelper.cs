// Stand-in for the Unity engine's VertexHelper: the mesh builder handed to a Graphic; nothing is drawn here, so it keeps no vertices.
namespace UnityEngine.UI
{
    public class VertexHelper
    {
        public void Clear() { }
    }
}
