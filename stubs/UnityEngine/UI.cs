// Stand-in for Unity's UI, TextMeshPro, Tilemaps, Sprites and Events modules (engine not available here): plain storage, no rendering.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveListener(UnityAction call) { calls.Remove(call); }
        public void RemoveAllListeners() { calls.Clear(); }

        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { calls.Remove(call); }
        public void RemoveAllListeners() { calls.Clear(); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public virtual bool raycastTarget { get; set; } = true;
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool fillCenter { get; set; } = true;
    }

    public struct Navigation
    {
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public Graphic targetGraphic { get; set; }
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        /// <summary>
        /// interactable is only stored in this stub: nothing reads it, so it blocks no input,
        /// unlike Unity, where false stops pointer clicks on the selectable.
        /// </summary>
        public bool interactable { get; set; } = true;
    }

    // The host clicks a button with button.onClick.Invoke().
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}

namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        /// <summary>
        /// This stub gives the full 0..1 rectangle for any sprite, unlike Unity, which gives the
        /// sprite's own UV bounds within its texture.
        /// </summary>
        public static Vector4 GetOuterUV(Sprite sprite) { return new Vector4(0f, 0f, 1f, 1f); }
    }
}

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject
    {
    }

    public class Tile : TileBase
    {
        public Sprite sprite { get; set; }
    }

    public sealed class Tilemap : Component
    {
        Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();

        // Cell size 1, origin at the world origin.
        public Vector3Int WorldToCell(Vector3 position)
        {
            return new Vector3Int((int)Math.Floor(position.x), (int)Math.Floor(position.y), 0);
        }

        public bool HasTile(Vector3Int position) { return tiles.ContainsKey(position); }

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) tiles.Remove(position); else tiles[position] = tile;
        }
    }
}

namespace TMPro
{
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Left = 513,
        Center = 514,
        Right = 516
    }

    public class TMP_FontAsset : UnityEngine.Object
    {
    }

    public class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public TMP_FontAsset font { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool richText { get; set; } = true;
        [Obsolete("The enabledWordWrapping property is now obsolete. Please use the textWrappingMode property instead.")]
        public bool enableWordWrapping { get; set; } = true;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
