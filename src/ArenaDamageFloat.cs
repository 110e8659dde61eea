/*
 * Floats damage and miss numbers over battlers on the battle canvas. Show lazily attaches one
 * overlay to the canvas and passes each hit to Add, which fills a pooled text slot. LateUpdate
 * ages the active slots and calls Place, which projects the battler through the battle camera,
 * sizes the text to world scale and fades it. Slots are hidden and never destroyed, so the pool
 * grows to at most 32.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DefaultExecutionOrder(200)]
internal sealed class ArenaDamageFloat : MonoBehaviour
{
    private const int Capacity = 32;

    internal static void Show(Battler target, int amount, int kind, bool critical,
        bool superCritical, float size)
    {
        var manager = BattleManager.GetInstance();
        if (manager == null || manager.battleCanvas == null ||
            manager.battleCamera == null)
            return;
        var host = manager.battleCanvas.gameObject;
        var overlay = host.GetComponent<ArenaDamageFloat>();
        // The camera, canvas rect and template are captured only when the overlay is first added,
        // and later calls reuse them.
        if (overlay == null)
        {
            overlay = host.AddComponent<ArenaDamageFloat>();
            overlay.camera = manager.battleCamera;
            overlay.surface = manager.battleCanvas.rectTransform;
            overlay.template = HunterArenaPreview.LoadEditorAsset<GameObject>
                ("Assets/HotfixRes/Panels/number.prefab");
        }
        overlay.Add(target, amount, kind, critical, superCritical, size);
    }

    void Add(Battler target, int amount, int kind, bool critical,
        bool superCritical, float size)
    {
        // A slot is chosen in this order: the first inactive slot, then a new one while fewer than
        // 32 exist, then the slot at next, which is overwritten. For example, with 32 active and
        // next at 0, slot 0 is reused and next becomes 1.
        Number number = numbers.Find(slot => !slot.Active);
        if (number == null && numbers.Count < Capacity)
        {
            var gameObject = Instantiate(template, surface, false);
            gameObject.name = "ArenaDamageNumber";
            var text = gameObject.GetComponent<TextMeshProUGUI>();
            text.enableWordWrapping = false;
            text.raycastTarget = false;
            number = new Number { Text = text };
            numbers.Add(number);
        }
        if (number == null)
        {
            number = numbers[next];
            // next only advances once the pool is full, so numbers[next] is always in range.
            next = (next + 1) % Capacity;
        }

        bool missed = kind == BattleFloatEvent.Kind.Miss;
        number.Active = true;
        number.Age = 0f;
        number.Target = target;
        // A miss lasts 0.85 s, and other hits last BattleTuning.FloatDur but never less than 0.75
        // s.
        number.Duration = Mathf.Max(0.75f, missed ? 0.85f 
            : BattleTuning.FloatDur);
        number.Size = size * (critical ?
            Mathf.Max(1f, BattleTuning.FloatCritScale)
            : 1f);
        number.Color = ColorFor(kind, critical, superCritical);
        number.Text.text = missed ? "MISS" : amount.ToString();
        number.Text.gameObject.SetActive(true);
        // The text is placed at once so it never shows a frame at its previous slot's position.
        Place(number, 0f);
        HunterArenaPreview.CheckDamageNumber(target, amount, number.Text);
    }

    void LateUpdate()
    {
        foreach (var number in numbers)
        {
            if (!number.Active)
                continue;
            // Unscaled time keeps numbers moving and expiring even when Time.timeScale is slowed
            // or zero.
            number.Age += Time.unscaledDeltaTime;
            if (number.Age >= number.Duration)
            {
                number.Active = false;
                number.Text.gameObject.SetActive(false);
                continue;
            }
            Place(number, number.Age / number.Duration);
        }
    }

    void Place(Number number, float progress)
    {
        // While the target is null the last anchor is kept, so the number finishes where the
        // target was.
        if (number.Target != null)
            number.Anchor = number.Target.transform.position
                + Vector3.up * 0.72f
                + DiamondTankPresentation
                .BattleModelOffset(number.Target);
        // This is a quadratic ease-out: progress 0.5 gives 0.75 of the full rise.
        float eased = 1f - (1f - progress) * (1f - progress);
        Vector3 world = number.Anchor + Vector3.up * (eased
            * BattleTuning.FloatRise);
        Vector3 viewport = camera.WorldToViewportPoint(world);
        Rect area = surface.rect;
        RectTransform transform = number.Text.rectTransform;
        // worldHeight is the number of canvas units one world unit covers at this depth, so text
        // of fontSize height spans Size × 10 world units. For example, Size 0.1, 50 units per
        // metre and font 36 give a scale of 1.39.
        float worldHeight = Mathf.Abs(camera.WorldToViewportPoint(world + Vector3.up).y
            - viewport.y) * area.height;
        transform.localScale = Vector3.one * Mathf.Max(0.05f,
            number.Size * 10f * worldHeight / number.Text.fontSize);
        // This caps y so that the text, fontSize times its scale tall, stays below the top edge.
        // The offsets are from the canvas centre, which is where viewport (0.5, 0.5) lands.
        float screenLimit = Mathf.Max(0f, area.height * 0.5f
            - number.Text.fontSize * transform.localScale.y);
        transform.anchoredPosition = new Vector2(
            (viewport.x - 0.5f) * area.width, Mathf.Min(
                (viewport.y - 0.5f) * area.height, screenLimit));
        Color color = number.Color;
        // The text stays opaque until progress 0.58 and then fades linearly, so progress 0.79
        // gives alpha 0.5.
        color.a = 1f - Mathf.InverseLerp(0.58f, 1f, progress);
        number.Text.color = color;
    }

    /// <summary>
    /// superCritical takes priority over critical, which takes priority over the kind's colour.
    /// </summary>
    static Color ColorFor(int kind, bool critical, bool superCritical)
    {
        if (superCritical)
            return new Color(0.247f, 0.663f, 1f);
        if (critical)
            return new Color(1f, 0.88f, 0.28f);
        switch (kind)
        {
            case BattleFloatEvent.Kind.TankArmor:
                return new Color(0.72f, 0.94f, 1f);
            case BattleFloatEvent.Kind.TankPart:
                return new Color(1f, 0.68f, 0.22f);
            case BattleFloatEvent.Kind.ActorHp:
                return new Color(1f, 0.42f, 0.42f);
            case BattleFloatEvent.Kind.Miss:
                return new Color(0.78f, 0.93f, 1f);
            default:
                return Color.white;
        }
    }

    readonly List<Number> numbers = new List<Number>(Capacity);
    /// <summary>
    /// new hides the inherited Component member of the same name.
    /// </summary>
    new Camera camera;
    RectTransform surface;
    GameObject template;
    int next;

    sealed class Number
    {
        internal TextMeshProUGUI Text;
        internal Battler Target;
        internal Vector3 Anchor;
        internal Color Color;
        internal float Size;
        internal float Age;
        internal float Duration;
        internal bool Active;
    }
}
