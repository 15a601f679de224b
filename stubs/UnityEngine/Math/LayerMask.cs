// Stand-in for the Unity engine's LayerMask: a 32-bit layer mask and the fixed table of the game's layer names.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        [SerializeField] int m_Bits;
        // Built-in layers 0-5 and the game's own layers from 8 on (names the game asks for).
        static readonly string[] names = new string[32];
        static LayerMask()
        {
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
            string[] game = { "TerrainPlane", "Player", "Enemy", "ColliderPlayerOnly", "InvisibleCollider", "RobotFriend", "PathfinderIgnore" };
            for (int i = 0; i < game.Length; i++) names[8 + i] = game[i];
        }
        public static implicit operator int(LayerMask m) => m.m_Bits;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Bits = i };
        public static int NameToLayer(string layerName) { for (int i = 0; i < 32; i++) if (names[i] == layerName) return i; return -1; }
    }
}
