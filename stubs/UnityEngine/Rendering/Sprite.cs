// Stand-in for the Unity engine's Sprite: a rectangle of a texture; nothing drawn.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        // A blank placeholder sprite (art is not shipped here).
        public Sprite() { }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) return null;
            return new Sprite { rect = rect, name = texture.name };
        }
    }
}
