// Stand-in for the Unity engine's Graphics and SortingLayer statics: nothing is drawn; sorting layers get stable ids by name.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public struct SortingLayer
    {
        static readonly List<string> names = new List<string> { "Default" };
        // The project's layer list is not shipped here: "Default" is id 0 and each other name gets the next id on first use.
        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            int i = names.IndexOf(name);
            if (i < 0) { names.Add(name); i = names.Count - 1; }
            return i;
        }
    }
}
