/*
 * Runs an idle helper on the world map that walks the player back and forth between two adjacent
 * tiles and plays through the random battles this triggers. A side button is built in code under a
 * panel found by name and opens a duration dialog. StartWalking then picks a direction in which
 * both the step out and the step back are allowed, and the player's own per-tile movement calls
 * TryStep to take each step. NoteRandomEncounter marks a battle as managed, LateUpdate then
 * presses battle inputs every 0.3 s, and EndEncounter either resumes walking or ends the session.
 * Update and TryStep end the session when the player, area, connection or timer no longer fits.
 */
using HunterNet;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Sprites;
using UnityEngine.UI;

/// <summary>
/// 大地图挂机助手。
/// 沿一条直线在两格之间往返以触发遇敌，并自动推进遇到的战斗。
/// </summary>
internal sealed class WorldAutoWalk : MonoBehaviour
{
    private const string StartLabel = "挂机";
    private const string StopLabel = "停止";
    /// <summary>
    /// The dialog keeps the duration between MinuteStep and MaximumMinutes, which is 15 minutes to
    /// 12 hours, and it starts at 15.
    /// </summary>
    private const int DefaultMinutes = 15;
    private const int MinuteStep = 15;
    private const int MinutesPerHour = 60;
    private const int MaximumMinutes = 720;
    /// <summary>
    /// After a won team battle, walking waits up to this many real seconds for the teammate to
    /// leave the battle, and then the session stops.
    /// </summary>
    private const float WaitForTeammateSeconds = 90f;
    // 顺时针：上、右、下、左；尝试顺序为直行、右转、左转、回头。
    private static readonly Vector3[] Directions =
    {
        Vector3.up, Vector3.right, Vector3.down, Vector3.left
    };
    /// <summary>
    /// Shares its indices with Directions. It is matched against the player's directionRecord to
    /// find the current facing, and the matching entry is written back on each step.
    /// </summary>
    private static readonly string[] Headings = { "Up", "Right", "Down", "Left" };
    /// <summary>
    /// Offsets are added modulo four, so 3 is one turn counter-clockwise, which is a left turn, and
    /// 2 turns back.
    /// </summary>
    private static readonly int[] TurnOrder = { 0, 1, 3, 2 };
    private static readonly Color PanelColor = new Color32(20, 24, 31, 255);
    private static readonly Color ButtonColor = new Color32(47, 48, 42, 255);
    private GameManager game;
    /// <summary>
    /// A non-null walker marks a running session, and Toggle, Update, LateUpdate, TryStep and Stop
    /// all branch on it.
    /// </summary>
    private PlayerContorlNew walker;
    private AreaConfig encounterArea;
    /// <summary>
    /// The session only ever moves between origin and the tile one step along Directions[outbound].
    /// </summary>
    private Vector3 origin;
    private int outbound;
    /// <summary>
    /// Layer mask of tiles that walking must never step onto, built in Awake.
    /// </summary>
    private int specialTiles;
    private Button toggle;
    private TextMeshProUGUI label;
    private HangupUiSkin skin;
    private Sprite panelFrame;
    private Material buttonFrameMaterial;
    private float nextHudRefresh;
    /// <summary>
    /// Measured in real time since startup, so time scaling does not stretch the session.
    /// </summary>
    private float endsAt;
    private int minutes = DefaultMinutes;
    private float nextBattleInput;
    /// <summary>
    /// True only while a battle started during a session is being played automatically.
    /// </summary>
    private bool randomEncounter;
    private long encounterMateId;
    /// <summary>
    /// Passed to the teammate check so that only a return after this battle began counts.
    /// </summary>
    private float encounterStartedAt;
    /// <summary>
    /// A value of zero means no teammate wait is pending. Any other value makes TryStep hold until
    /// the teammate is back or this deadline passes.
    /// </summary>
    private float mateReturnDeadline;
    private float resumeAfterTeamBattle;
    /// <summary>
    /// Set when the attack command opened target selection, so that the next battle tick confirms
    /// the target.
    /// </summary>
    private bool confirmTarget;
    /// <summary>
    /// Holds the screen sleep setting from before the session so that Stop can restore it on
    /// mobile.
    /// </summary>
    private int previousSleepTimeout;
    private Button battleStop;
    private GameObject durationDialog;
    private TextMeshProUGUI durationText;
    /// <summary>
    /// True while the duration dialog is open. The side button is then hidden and the joystick B
    /// button cancels.
    /// </summary>
    internal bool ChoosingDuration => durationDialog != null && durationDialog.activeSelf;

    private void Awake()
    {
        game = GetComponent<GameManager>();
        specialTiles = LayerMask.GetMask("TP_START", "StepEvent", "Platform", "Conveyer", "Event_MovePush");
    }

    /// <summary>
    /// Losing focus or pausing the app cancels both the dialog and any running session.
    /// </summary>
    private void OnApplicationFocus(bool focused)
    {
        if (!focused)
        {
            Cancel();
        }
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            Cancel();
        }
    }

    private void Update()
    {
        // The joystick B button closes the open duration dialog, as the cancel button does.
        if (ChoosingDuration && InputManager.GetInstance()?.myJoystickController?.bBtn?.IsClick() == true)
        {
            Cancel();
        }
        GameObject active = game.player;
        // Ends the session if the controlled player object changed, has no stats, is out of
        // connection or past its end time. Zero hp counts only outside a managed battle, because a
        // fight in progress settles that through EndEncounter.
        if (walker != null && (walker.gameObject != active || walker.actorStat == null
            || !randomEncounter && walker.actorStat.hp <= 0
            || !ConnectionAvailable() || Time.realtimeSinceStartup >= endsAt))
        {
            Stop();
        }

        // 按钮存续与状态检查每 0.2 秒一次，足以让对话与战斗切换及时反映。
        if (Time.unscaledTime < nextHudRefresh) return;
        nextHudRefresh = Time.unscaledTime + 0.2f;
        // Creation is retried on each refresh until the button panel exists in the scene.
        if (toggle == null) CreateButton();
        if (toggle == null) return;
        PlayerContorlNew player = active != null ? active.GetComponent<PlayerContorlNew>() : null;
        // While walking, the encounter check is skipped so that the button stays visible as a way
        // to stop.
        bool show = !ChoosingDuration && player != null && player.isActiveAndEnabled && player.MoveableNow
                 && player.actorStat != null && player.actorStat.hp > 0
                 && !game.WorldInputBlocked && !game.BattleSceneBusy()
                 && !TeamBattleClient.WorldMoveLocked
                 && (walker != null || HasEncounters(game.GetAreaConfigNow()));
        toggle.gameObject.SetActive(show);
    }

    private void Toggle()
    {
        if (walker != null)
        {
            Stop();
            return;
        }
        PlayerContorlNew player = game.player != null ? game.player.GetComponent<PlayerContorlNew>() : null;
        // If the position differs from targetPosition, the player is still between tiles, so the
        // dialog does not open.
        if (player == null || !player.canOperate || player.transform.position != player.targetPosition
            || game.WorldInputBlocked || game.BattleSceneBusy())
        {
            return;
        }
        ShowDurationDialog();
    }

    private void StartWalking()
    {
        // The dialog is hidden first, so it also closes when the checks below refuse to start.
        durationDialog.SetActive(false);
        PlayerContorlNew player = game.player != null ? game.player.GetComponent<PlayerContorlNew>() : null;
        // Everything is checked again because the state may have changed while the dialog was
        // open.
        if (player == null || !player.isActiveAndEnabled || !player.MoveableNow || !player.canOperate
            || player.actorStat == null || player.actorStat.hp <= 0
            || player.transform.position != player.targetPosition
            || game.WorldInputBlocked || game.BattleSceneBusy()
            || TeamBattleClient.WorldMoveLocked || !ConnectionAvailable()) return;
        AreaConfig area = game.GetAreaConfigNow();
        if (!HasEncounters(area) || !game.CheckTankMoveLimit()) return;
        Vector3 origin = player.transform.position;
        // An unrecognised facing gives an IndexOf result of -1, which is clamped to 0, which is
        // Up.
        int heading = Mathf.Max(0, System.Array.IndexOf(Headings, player.directionRecord));
        foreach (int offset in TurnOrder)
        {
            int index = (heading + offset) % Directions.Length;
            Vector3 direction = Directions[index];
            // The step out to the neighbour and the step from the neighbour back to origin must
            // both pass. Otherwise the loop would get stuck after one move.
            if (CanStep(player, area, origin + direction, direction)
             && CanStep(player, area, origin, -direction))
            {
                walker = player;
                encounterArea = area;
                this.origin = origin;
                outbound = index;
                // Minutes times 60 gives seconds, so the default 15 ends 900 real seconds from
                // now. If no direction passes, nothing is set and the label stays as it was.
                endsAt = Time.realtimeSinceStartup + minutes * MinutesPerHour;
                if (Application.isMobilePlatform)
                {
                    previousSleepTimeout = Screen.sleepTimeout;
                    Screen.sleepTimeout = SleepTimeout.NeverSleep;
                }
                SetLabel(StopLabel);
                return;
            }
        }
    }

    internal void Stop()
    {
        // Restores the setting only when a session was running, so a repeated Stop cannot
        // overwrite it with a stale saved value.
        if (walker != null && Application.isMobilePlatform)
        {
            Screen.sleepTimeout = previousSleepTimeout;
        }
        walker = null;
        encounterArea = null;
        randomEncounter = false;
        encounterMateId = 0;
        mateReturnDeadline = 0;
        resumeAfterTeamBattle = 0;
        confirmTarget = false;
        if (battleStop != null)
        {
            battleStop.gameObject.SetActive(false);
        }
        SetLabel(StartLabel);
    }

    private void Cancel()
    {
        if (durationDialog != null)
        {
            durationDialog.SetActive(false);
        }
        Stop();
    }

    /// <summary>
    /// 大地图自走撞牌开战时调用：只有未按停止的自走会话才托管这场战斗。
    /// </summary>
    internal void NoteRandomEncounter()
    {
        // Battles that begin when no session is running are left to the player.
        randomEncounter = walker != null;
        encounterMateId = 0;
        // Marks the start of the battle so that the teammate check can ignore earlier returns.
        encounterStartedAt = Time.realtimeSinceStartup;
        confirmTarget = false;
        // The first input is delayed by 0.3 s, and LateUpdate keeps that same interval between
        // inputs.
        nextBattleInput = Time.unscaledTime + 0.3f;     // 让战斗面板完成进场动画
    }

    /// <summary>
    /// 胜利后保持自走状态；组队战斗胜利后需等队友退出战斗再继续移动。
    /// 失败则停止挂机。
    /// </summary>
    internal void EndEncounter(bool won)
    {
        // encounterMateId is the teammate recorded by LateUpdate during the battle. A solo win
        // leaves it at zero and walking resumes at once.
        if (won && encounterMateId != 0)
        {
            // 先暂停 3 秒，再在限定时间内等待队友返回大地图。
            resumeAfterTeamBattle = Time.unscaledTime + 3f;
            // The pause uses unscaled game time, while the deadline uses real time, just as
            // TryStep compares them.
            mateReturnDeadline = Time.realtimeSinceStartup + WaitForTeammateSeconds;
        }
        randomEncounter = false;
        confirmTarget = false;
        if (battleStop != null)
        {
            battleStop.gameObject.SetActive(false);
        }
        // A loss ends the session, while a win leaves walker set so that TryStep continues.
        if (!won)
        {
            Stop();
        }
    }

    private void LateUpdate()
    {
        if (!randomEncounter || walker == null) return;
        // Re-read each frame until nonzero, so a teammate who becomes known after the battle opens
        // is still recorded.
        if (encounterMateId == 0) encounterMateId = TeamBattleClient.RemoteMateId;
        BattleCanvasManager canvas = BattleCanvasManager.GetInstance();
        BattleMenuPanel menu = BattleMenuPanel.GetInstance();
        if (canvas == null || menu == null) return;
        // Boss, PvP, friendly, arena, viewer, remote-sync and world boss battles are not played
        // automatically, so the whole session stops.
        if (BattleParam.isBoss || BattleRules.PvpMode || BattleRules.Friendly
         || BattleRules.LocalArena || BattleManager.ViewerMode
         || TeamBattleClient.RemoteSyncMode || HunterNet.WorldBoss.WorldBossBattle.Active)
        {
            Stop();
            return;
        }
        // Created once, and only after the side button exists, which means the UI skin has loaded.
        if (battleStop == null && toggle != null)
        {
            battleStop = CreateControl(canvas.transform, "HangupBattleStop", StopLabel, 34);
            PlaceSideButton((RectTransform)battleStop.transform);
            battleStop.onClick.AddListener(Stop);
        }
        // Hidden when the last managed battle ended; shown again for this one.
        if (battleStop != null) battleStop.gameObject.SetActive(true);
        // 战斗面板刚打开时按键会被吞掉，间隔一拍再推进。
        if (Time.unscaledTime < nextBattleInput) return;
        // Each tick performs at most one action. It confirms a pending target, else it chooses
        // attack on the main menu, else it advances a waiting battle message that has finished
        // animating.
        BattleTargetPanel target = BattleTargetPanel.GetInstance();
        if (confirmTarget && target != null && menu.IsUIEnable(target.gameObject))
        {
            confirmTarget = false;
            target.ConfirmTarget();
        }
        else if (menu.IsUIEnable(menu.gameObject))
        {
            // The returned value records whether target selection still has to be confirmed on a
            // later tick.
            confirmTarget = menu.TryConfirmHangupAttack();
        }
        else if (menu.activeUI == null)
        {
            BattleMsgPanel msg = BattleMsgPanel.GetInstance();
            if (msg != null && msg.gameObject.activeInHierarchy && msg.NeedTipNow && !msg.IsAnimatingNow)
            {
                msg.PressEnter();
            }
        }
        nextBattleInput = Time.unscaledTime + 0.3f;
    }

    /// <summary>
    /// 玩家本人的每格移动入口。
    /// 返回 true 表示本格由挂机接管，原按键入口需要中止。
    /// </summary>
    internal bool TryStep(PlayerContorlNew controller)
    {
        // Returning false leaves the step to normal input. This also happens during the
        // post-battle pause and while other UI takes input.
        if (walker != controller || Time.unscaledTime < resumeAfterTeamBattle
         || HotfixBridge.IsUiInputActive()) return false;
        // Both fields are cleared once the teammate is back, so later steps skip this check.
        if (mateReturnDeadline != 0)
        {
            if (!SameScreenAgent.ReturnedFromBattleSince(encounterMateId, encounterStartedAt))
            {
                if (Time.realtimeSinceStartup >= mateReturnDeadline)
                {
                    Stop();
                    HotfixBridge.Tip("队友还没退出上一场战斗，已停止挂机");
                }
                return false;
            }
            mateReturnDeadline = 0;
            encounterMateId = 0;
        }
        Vector3 position = controller.transform.position;
        Vector3 target = origin + Directions[outbound];
        // Being off both tiles, leaving the area or failing the move limit means the loop can no
        // longer hold, so the session ends.
        if ((position != origin && position != target) || !ConnectionAvailable()
         || game.GetAreaConfigNow() != encounterArea || !game.CheckTankMoveLimit())
        {
            Stop();
            return false;
        }
        // At origin the step goes outbound, and anywhere else it goes the opposite way. For
        // example, with outbound 1 (Right) the step from the neighbour uses (1+2)%4 = 3, which is
        // Left.
        int heading = position == origin ? outbound : (outbound + 2) % Directions.Length;
        Vector3 direction = Directions[heading];
        if (CanStep(controller, encounterArea, position + direction, direction))
        {
            controller.directionRecord = Headings[heading];
            controller.Move(direction, false, true);
            // A changed targetPosition shows that Move accepted the step. An unchanged one means
            // the tile refused it, and the session stops.
            if (controller.targetPosition != position)
                return true;
        }
        Stop();
        return false;
    }

    private bool CanStep(PlayerContorlNew controller, AreaConfig area, Vector3 destination, Vector3 direction)
    {
        // 传送点、格子事件、平台、传送带和推动事件格都不走；目标格须在同一区域且可通行。
        return Physics2D.OverlapPoint(destination, specialTiles) == null
            && game.GetAreaConfigAt(destination) == area && controller.CanWalkTo(destination, direction);
    }

    private static bool ConnectionAvailable()
    {
        // Offline play always counts as connected. Online play needs a manager that is connected
        // and not reconnecting.
        return !SaveManager.OnlineMode || HunterNet.NetManager.Instance != null
            && HunterNet.NetManager.Instance.Connected && !HunterNet.NetManager.Instance.IsReconnecting;
    }

    private static bool HasEncounters(AreaConfig area)
    {
        // Returns true as soon as a usable enemy group is found, and false for a null area, a null
        // list or an empty list.
        if (area == null || area.enemyGroupList == null) return false;
        SavePlayer player = SaveManager.GetSavePlayer();
        foreach (AreaEnemyConfig config in area.enemyGroupList)
        {
            // Null entries and groups with zero or negative weight cannot appear, so they are
            // skipped.
            if (config == null || config.enemyGroup == null || config.weight <= 0) continue;
            // 隐藏事件已达到指定值的敌群不计入。
            if (!string.IsNullOrEmpty(config.hideEventId)
             && player?.GetEventStat(config.hideEventId) == config.hideEventValue) continue;
            return true;
        }
        return false;
    }

    private void SetLabel(string value)
    {
        // Skips the assignment when the text already matches, which saves a text rebuild.
        if (label != null && label.text != value) label.text = value;
    }

    private void CreateButton()
    {
        GameObject panel = GameObject.Find("GnBtnPanel");
        // Returns quietly, and Update tries again on its next refresh.
        if (panel == null) return;
        if (skin == null)
        {
            skin = Resources.Load<HangupUiSkin>("Prefab/HangupUiSkin");
        }
        if (skin == null)
        {
            Debug.LogError("缺少挂机界面资源 HangupUiSkin");
            // Disabling the component stops Update, so the error is logged once and no button is
            // built.
            enabled = false;
            return;
        }
        toggle = CreateControl(panel.transform, "WorldAutoWalkButton", StartLabel, 34);
        label = toggle.GetComponentInChildren<TextMeshProUGUI>();
        PlaceSideButton((RectTransform)toggle.transform);
        toggle.onClick.AddListener(Toggle);
    }

    private static void PlaceSideButton(RectTransform rect)
    {
        // Anchors the button to the right edge at mid-height, 16 px in and 190 px up, with a size
        // of 208 by 64.
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(1f, 0.5f);
        rect.anchoredPosition = new Vector2(-16f, 190f);
        rect.sizeDelta = new Vector2(208f, 64f);
    }

    private void ShowDurationDialog()
    {
        if (durationDialog == null)
        {
            Canvas canvas = toggle.GetComponentInParent<Canvas>();
            if (canvas == null) return;
            // The semi-transparent full-screen shade takes raycasts, so clicks cannot reach the UI
            // behind the dialog, and it is drawn above its siblings.
            Image shade = AddImage(canvas.transform, "HangupDuration", new Color32(0, 0, 0, 132));
            durationDialog = shade.gameObject;
            durationDialog.transform.SetAsLastSibling();
            shade.raycastTarget = true;
            Fit(shade.rectTransform);

            Image panel = AddImage(shade.transform, "Panel", PanelColor);
            Center(panel.rectTransform, 0, 0, 616, 354);
            // The sprite is created once, reused, and destroyed in OnDestroy.
            if (panelFrame == null)
            {
                Sprite source = skin.Frame; // 边框以 200px/单位、四边 80px 九宫格切片。
                panelFrame = Sprite.Create(
                    source.texture, source.rect, Vector2.one * 0.5f, 200f,
                    0u, SpriteMeshType.FullRect, new Vector4(80, 80, 80, 80));
            }
            Image border = AddImage(panel.transform, "MetalFrame", Color.white);
            // The frame is 32 px larger than the panel in both axes, so it extends 16 px past each
            // edge, and its centre is left unfilled.
            Center(border.rectTransform, 0, 0, 648, 386);
            border.sprite = panelFrame;
            border.type = Image.Type.Sliced;
            border.fillCenter = false;

            Center(AddText(panel.transform, "Title", "挂机时长", 39).rectTransform, 0, 108, 432, 56);
            Center(AddImage(panel.transform, "Divider", new Color32(73, 76, 83, 255)).rectTransform, 0, 69, 514, 2);
            durationText = AddText(panel.transform, "Minutes", "", 51);
            Center(durationText.rectTransform, 0, 3, 254, 82);

            // 减少/增加：1 小时以内每次 15 分钟，超过 1 小时后每次 1 小时。
            AddDurationButton(panel.transform, "减少", -189, 3, 126, () => ChangeMinutes(false));
            AddDurationButton(panel.transform, "增加", 189, 3, 126, () => ChangeMinutes(true));
            AddDurationButton(panel.transform, "开始", -110, -107, 184, StartWalking);
            AddDurationButton(panel.transform, "取消", 110, -107, 184, Cancel);
        }
        // The dialog is built once and then only shown again, and it keeps the last chosen
        // minutes.
        durationDialog.SetActive(true);
        RefreshDurationText();
    }

    private void ChangeMinutes(bool increase)
    {
        // Below an hour the step is 15 minutes, and from an hour up it is 60. For example,
        // increasing from 60 gives 120, decreasing from 60 gives 45, and decreasing from 120 gives
        // 60.
        int segment = minutes > MinutesPerHour || (increase && minutes == MinutesPerHour)
            ? MinutesPerHour : MinuteStep;
        minutes = Mathf.Clamp(minutes + (increase ? segment : -segment), MinuteStep, MaximumMinutes);
        RefreshDurationText();
    }

    private void RefreshDurationText()
    {
        // Values of 60 or more are always whole hours because of how ChangeMinutes steps, so the
        // integer division loses nothing.
        durationText.text = minutes < MinutesPerHour ? $"{minutes} 分钟" : $"{minutes / MinutesPerHour} 小时";
    }

    private void AddDurationButton(Transform parent, string caption, float x, float y, float width, UnityAction click)
    {
        Button button = CreateControl(parent, caption, caption, 30);
        Center(button.transform as RectTransform, x, y, width, 64);
        button.onClick.AddListener(click);
    }

    private static void Center(RectTransform rect, float x, float y, float width, float height)
    {
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(width, height);
    }

    private static void Fit(RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
    }

    private Button CreateControl(Transform parent, string id, string caption, int fontSize)
    {
        if (buttonFrameMaterial == null)
        {
            // The skin material is copied so that setting the sprite UV rect does not change the
            // shared asset. The outer UV corners are turned into an offset plus a width and
            // height.
            buttonFrameMaterial = new Material(skin.ButtonMaterial);
            Vector4 uv = DataUtility.GetOuterUV(skin.ButtonFrame);
            buttonFrameMaterial.SetVector("_SpriteUVRect", new Vector4(
                uv.x, uv.y, uv.z - uv.x, uv.w - uv.y));
        }
        GameObject shell = new GameObject(id, typeof(RectTransform), typeof(Button));
        shell.layer = parent.gameObject.layer;
        shell.transform.SetParent(parent, false);
        Image face = AddImage(shell.transform, "Face", ButtonColor);
        Fit(face.rectTransform);
        // The face is inset 8 px so that it sits inside the frame border.
        face.rectTransform.offsetMin = new Vector2(8, 8);
        face.rectTransform.offsetMax = new Vector2(-8, -8);
        Image frame = AddImage(shell.transform, "Frame", Color.white);
        Fit(frame.rectTransform);
        frame.sprite = skin.ButtonFrame;
        frame.material = buttonFrameMaterial;
        frame.type = Image.Type.Sliced;
        frame.fillCenter = false;
        // The frame receives clicks while the face carries the button's colour tint.
        frame.raycastTarget = true;
        Button button = shell.GetComponent<Button>();
        button.targetGraphic = face;
        // With navigation turned off, joystick or keyboard navigation cannot select these buttons.
        button.navigation = new Navigation { mode = Navigation.Mode.None };
        TextMeshProUGUI text = AddText(shell.transform, "Label", caption, fontSize);
        Fit(text.rectTransform);
        text.rectTransform.offsetMin = new Vector2(10, 0);
        text.rectTransform.offsetMax = new Vector2(-10, 0);
        return button;
    }

    private static Image AddImage(Transform parent, string id, Color color)
    {
        GameObject shell = new GameObject(id, typeof(RectTransform), typeof(Image))
        {
            layer = parent.gameObject.layer
        };
        shell.transform.SetParent(parent, false);
        Image image = shell.GetComponent<Image>();
        image.color = color;
        // Images ignore raycasts unless a caller turns them on, as the shade and the button frame
        // do.
        image.raycastTarget = false;
        return image;
    }

    private TextMeshProUGUI AddText(Transform parent, string id, string caption, int fontSize)
    {
        GameObject shell = new GameObject(id, typeof(RectTransform), typeof(TextMeshProUGUI))
        {
            layer = parent.gameObject.layer
        };
        shell.transform.SetParent(parent, false);
        TextMeshProUGUI text = shell.GetComponent<TextMeshProUGUI>();
        text.font = skin.Font;
        text.fontSize = fontSize;
        text.fontStyle = FontStyles.Bold;
        text.color = Color.white;
        text.alignment = TextAlignmentOptions.Center;
        text.enableWordWrapping = false;
        // Rich text is off, so captions are shown exactly as given.
        text.richText = false;
        text.text = caption;
        text.raycastTarget = false;
        return text;
    }

    private void OnDestroy()
    {
        // Cancel also restores the screen sleep setting if a session was running.
        Cancel();
        if (toggle != null)
        {
            Destroy(toggle.gameObject);
        }
        if (durationDialog != null)
        {
            Destroy(durationDialog);
        }
        if (battleStop != null)
        {
            Destroy(battleStop.gameObject);
        }
        // The sprite and the material were created in code rather than loaded, so they are
        // destroyed here along with the UI objects.
        if (panelFrame != null)
        {
            Destroy(panelFrame);
        }
        if (buttonFrameMaterial != null)
        {
            Destroy(buttonFrameMaterial);
        }
    }
}
