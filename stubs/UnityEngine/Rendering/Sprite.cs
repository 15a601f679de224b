// Stand-in for the Unity engine's Sprite: a rectangle of a texture with a pivot; nothing drawn.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        // A blank placeholder sprite (art is not shipped here).
        public Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        // The pivot is given relative to the rect (0..1) and kept in pixels, as the engine does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) return null;
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture.name };
        }
    }
}
