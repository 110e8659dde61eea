// Stand-in for UnityEngine's assets and built-in components (engine not available here): blank placeholders, no rendering or sound.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            return so;
        }
    }

    public class Texture2D : Object
    {
        public int width { get; }
        public int height { get; }

        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            return new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
        }

        // Blank placeholder (no pixels), as loaded for art.
        internal static Sprite Placeholder(string name)
        {
            Texture2D tex = new Texture2D(1, 1) { name = name };
            return new Sprite { texture = tex, rect = new Rect(0f, 0f, 1f, 1f), name = name };
        }
    }

    public enum SpriteMeshType
    {
        FullRect,
        Tight
    }

    public class Material : Object
    {
        public Material(Material source) { name = source != null ? source.name : ""; }

        internal Material() { }

        /// <summary>
        /// The value is ignored in this stub, unlike Unity, which stores it on the material for its
        /// shader.
        /// </summary>
        public void SetVector(string name, Vector4 value) { }
    }

    public sealed class AudioClip : Object
    {
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        /// <summary>
        /// Nothing plays in this stub, whereas Unity starts playing the assigned clip.
        /// </summary>
        public void Play() { }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get; set; } = 16f / 9f;

        // Orthographic mapping around the camera position: the view spans 2*size high and 2*size*aspect wide.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 d = position - transform.position;
            return new Vector3(d.x / (2f * orthographicSize * aspect) + 0.5f, d.y / (2f * orthographicSize) + 0.5f, d.z);
        }
    }

    public sealed class Canvas : Behaviour
    {
    }
}
