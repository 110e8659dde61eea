/*
 * Moves a player avatar one grid cell at a time on a 2D map, reading on-screen joystick arrows for
 * steps and its A, L and R buttons for actions. FixedUpdate treats the player as standing once the
 * position equals targetPosition; there it picks a direction (arrows, then auto-walk) and calls
 * Move, which checks floor and collisions and sets a new targetPosition. Otherwise it slides
 * toward that target and cycles walk frames. SwithStep turns the stop of each slide into one
 * OnStepFinish call, which counts steps and acts on the trigger objects gathered by the 2D trigger
 * callbacks. Nothing moves until SwitchMoveable(true) is called, and the walk sprites must be set
 * through Init, InitWithNoPos or UpdateWalkImage first, because UpdateSprite indexes them.
 */
using System;
using System.Collections.Generic;
using Hunter.Utility;
using Model;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Tilemaps;

public class PlayerContorlNew : MonoBehaviour
{

    /// <summary>
    /// Walk cycles per heading. UpdateSprite indexes them with 0 to 3, so each array needs at least
    /// four sprites.
    /// </summary>
    internal Sprite[] spriteArrUp;
    internal Sprite[] spriteArrDown;
    internal Sprite[] spriteArrLeft;
    internal Sprite[] spriteArrRight;
    /// <summary>
    /// Cell size of one step in world units. Together with SnapCellCenter, which puts positions at
    /// n.5, a step of 1 keeps the player on cell centers.
    /// </summary>
    private int gridSize = 1;
    internal float moveSpeedOrigin = 5;
    /// <summary>
    /// Current slide speed. SetMoveSpeed derives it from moveSpeedOrigin.
    /// </summary>
    internal float moveSpeed = 5;
    /// <summary>
    /// Cell the player is sliding toward. The player counts as standing only while
    /// transform.position equals it exactly.
    /// </summary>
    internal Vector3 targetPosition;

    /// <summary>
    /// Facing, one of "Up", "Down", "Left" or "Right". It picks the sprite set and the cell that
    /// OnPressKeyA inspects.
    /// </summary>
    internal string directionRecord = "Down";
    private SpriteRenderer spriteRender;
    private int currentSpriteIndex;
    private float spriteSwitchTime = 0.1f;

    /// <summary>
    /// Completed steps since the last OnTriggerZhongsuan. OnStepFinish resets it to 0 when it
    /// reaches 4.
    /// </summary>
    internal int zhongsuanStep = 0;
    /// <summary>
    /// Gates both Update and FixedUpdate. It starts false and changes only through SwitchMoveable.
    /// </summary>
    private bool moveable;
    internal bool canOperate = true;

    /// <summary>
    /// Objects whose trigger colliders the player overlaps. Entries can be destroyed while still
    /// listed, which is why OnStepFinish skips nulls.
    /// </summary>
    internal List<GameObject> stayTriggerObj = new List<GameObject>();

    internal bool iceEndFlag = false;

    internal ActorStat actorStat;

    internal AreaConfig nowAreaConfig;
    /// <summary>
    /// Encounter progress. It grows by a random amount on each step in an enemy area and fires an
    /// encounter at 1.
    /// </summary>
    private float stepForEnemy = 0;
    private GameSceneControl gameSceneConfig;

    /// <summary>
    /// Makes sure LiveButton logs its failure warning only once for this component.
    /// </summary>
    private bool _joyWarned;

    private MyJoystickController _joy;
    /// <summary>
    /// Uses Unity's overloaded == so a destroyed controller counts as null, then fetches it again
    /// from InputManager. It may return null, and every caller checks for that.
    /// </summary>
    private MyJoystickController Joy() {
        if (_joy == null || _joy.gameObject == null) {
            var im = InputManager.GetInstance();
            _joy = im != null ? im.myJoystickController : null;
            // 找回来的也可能是个壳（活对象被销毁后，旧引用才真正失效）
            if (_joy != null && _joy.gameObject == null) _joy = null;
        }
        return _joy;
    }
    /// <summary>
    /// Cached arrow buttons. The Arrow*Btn accessors refresh them through LiveButton.
    /// </summary>
    private ButtonExtension _joyArrowUp, _joyArrowDown, _joyArrowLeft, _joyArrowRight;

    /// <summary>
    /// Returns the cached button if its object is alive. Otherwise it walks the path below the
    /// joystick one Find per segment, so "Dire/Up" means Find("Dire") and then Find("Up"), and
    /// returns that ButtonExtension. It returns null if the joystick is missing, a segment is
    /// absent or an exception occurs.
    /// </summary>
    private ButtonExtension LiveButton(ButtonExtension cached, string path, string label) {
        if (cached != null && cached.gameObject != null) return cached;
        var m = Joy();
        if (m == null || m.transform == null) return null;
        try {
            var t = m.transform;
            // A missing segment makes t null, and the next iteration returns. A null after the
            // last segment is handled on the next line.
            foreach (var part in path.Split('/')) { if (t == null) return null; t = t.Find(part); }
            var btn = t != null ? t.GetComponent<ButtonExtension>() : null;
            if (btn != null) { Debug.Log("[Joystick] 摇杆按钮已失效（世界重建）→ 自愈重新取到：" + label); return btn; }
        } catch (Exception e) { Debug.LogWarning("[Joystick] 自愈取按钮失败 " + label + "：" + e.Message); }
        // The flag is never reset, so a button that stays broken does not log a warning every
        // frame.
        if (!_joyWarned) { _joyWarned = true; Debug.LogWarning("[Joystick] 摇杆按钮已失效且取不回来（" + label + "）→ 本帧跳过输入；若一直如此请检查场景里 MyJoystick 是否被移除"); }
        return null;
    }
    /// <summary>
    /// Each accessor writes a live button back into its cache, so the path search runs only after
    /// the cached button has been destroyed.
    /// </summary>
    private ButtonExtension ArrowUpBtn()    { var b = LiveButton(_joyArrowUp, "Dire/Up", "Dire/Up"); if (b != null) _joyArrowUp = b; return b; }
    private ButtonExtension ArrowDownBtn()  { var b = LiveButton(_joyArrowDown, "Dire/Down", "Dire/Down"); if (b != null) _joyArrowDown = b; return b; }
    private ButtonExtension ArrowLeftBtn()  { var b = LiveButton(_joyArrowLeft, "Dire/Left", "Dire/Left"); if (b != null) _joyArrowLeft = b; return b; }
    private ButtonExtension ArrowRightBtn() { var b = LiveButton(_joyArrowRight, "Dire/Right", "Dire/Right"); if (b != null) _joyArrowRight = b; return b; }
    /// <summary>
    /// True only when the matching button exists and is held. An unknown dir string gives false.
    /// </summary>
    private bool ArrowPress(string dir) {
        ButtonExtension b = null;
        switch (dir) {
            case "Up": b = ArrowUpBtn(); break;
            case "Down": b = ArrowDownBtn(); break;
            case "Left": b = ArrowLeftBtn(); break;
            case "Right": b = ArrowRightBtn(); break;
        }
        return b != null && b.IsPressing();
    }

    void Awake() {
        // Assumes the first child carries the SpriteRenderer. Every sprite change in this
        // component goes through it.
        spriteRender = transform.GetChild(0).GetComponent<SpriteRenderer>();
    }

    // Use this for initialization
    void Start() { }

    /// <summary>
    /// Unlike Init, it leaves targetPosition as it is. If that differs from the current position,
    /// FixedUpdate starts sliding toward it.
    /// </summary>
    public void InitWithNoPos(ActorStat actorStat) {
        this.actorStat = actorStat;
        UpdateWalkImage();
    }

    public void Init(ActorStat actorStat) {
        this.actorStat = actorStat;
        // Aligns the target with the current position so FixedUpdate sees the player standing and
        // does not slide.
        targetPosition = transform.position;
        UpdateWalkImage();
    }

    internal bool isMovingFlag = false;
    private float timer = 0f;
    /// <summary>
    /// Acts only on a change of state. FixedUpdate calls it with false on every standing frame, so
    /// without the early return OnStepFinish would run every physics frame. Because isMovingFlag
    /// starts false, the first standing frame counts no step.
    /// </summary>
    private void SwithStep(bool isMoving) {
        if (isMoving == isMovingFlag) return;

        if (isMoving) isMovingFlag = true;
        else {
            zhongsuanStep++;
            OnStepFinish();
            isMovingFlag = false;
        }
    }

    /// <summary>
    /// Handles button clicks only while the player is idle and input is allowed. The else-if chain
    /// allows one action per frame, in the order A, L, R.
    /// </summary>
    private void Update() {
        if (!moveable) {
            return;
        }
        if (actorStat == null || actorStat.hp <= 0) {
            return;
        }
        if (!canOperate) {
            return;
        }
        // 剧情播报 / 内存数据还原时不允许挖沙 / 翻垃圾（否则会污染正在回放的剧情状态）
        if (GameManager.GetInstance().WorldInputBlocked) {
            return;
        }
        if (TeamBattleClient.WorldMoveLocked) {
            return;
        }
        // True during a slide, so button clicks wait until the step has finished.
        if (isMovingFlag) {
            return;
        }
        if (TeleportPanel.GetInstance().gameObject.activeInHierarchy) {
            return;
        }
        // 摇杆的事件按钮：取自愈版
        var joy = Joy();
        if (joy == null) {
            return;
        }
        if (joy.aBtn != null && joy.aBtn.IsClick()) {
            OnPressKeyA();
        }
        else if (joy.lBtn != null && joy.lBtn.IsClick()) {
            OnPressKeyL();
        }
        else if (joy.rBtn != null && joy.rBtn.IsClick()) {
            OnPressKeyR();
        }
    }

    /// <summary>
    /// Time.deltaTime inside FixedUpdate returns the fixed timestep, so speeds and timer here
    /// advance per physics step.
    /// </summary>
    private void FixedUpdate() {
        if (!moveable) {
            return;
        }
        if (actorStat == null || actorStat.hp <= 0) {
            return;
        }
        GameManager game = GameManager.GetInstance();
        if (game.WorldInputBlocked) {
            return;
        }
        if (TeamBattleClient.WorldMoveLocked) {
            return;
        }
        timer += Time.deltaTime; // 更新计时器

        // Exact equality works because MoveTowards lands exactly on the target once the remaining
        // distance is within one frame's travel.
        if (transform.position == targetPosition) {
            game.SwitchPlayerMove(false);
            // Closes the step before new input is read, so any teleport, event or encounter from
            // OnStepFinish runs before the next step is chosen.
            SwithStep(false);
            // OnStepFinish has just called into GameManager in this frame, so the block state is
            // read again here instead of relying on the check at the top.
            if (game.WorldInputBlocked || game.BattleSceneBusy()) {
                return;
            }
            // Fixed priority Up, Down, Left, Right: when several arrows are held, only the first
            // one takes effect.
            if (canOperate && ArrowPress("Up")) {
                MoveByInput(game, "Up", Vector3.up);
                return;
            }
            if (canOperate && ArrowPress("Down")) {
                MoveByInput(game, "Down", Vector3.down);
                return;
            }
            if (canOperate && ArrowPress("Left")) {
                MoveByInput(game, "Left", Vector3.left);
                return;
            }
            if (canOperate && ArrowPress("Right")) {
                MoveByInput(game, "Right", Vector3.right);
                return;
            }
            // 自动行走：没按方向时才生效
            if (canOperate && game.AutoWalk.TryStep(this)) {
                return;
            }
            // Idle pose: frame 0 of the facing. currentSpriteIndex is not reset, so the next walk
            // cycle continues from where it stopped.
            switch (directionRecord) {
                case "Up":
                    spriteRender.sprite = spriteArrUp[0];
                    break;
                case "Left":
                    spriteRender.sprite = spriteArrLeft[0];
                    break;
                case "Down":
                    spriteRender.sprite = spriteArrDown[0];
                    break;
                case "Right":
                    spriteRender.sprite = spriteArrRight[0];
                    break;
            }

            // Runs on every standing frame in which nothing started a new step.
            game.OnPlayerMoveEnd();
        }
        else {
            game.SwitchPlayerMove(true);
            SwithStep(true);
            // MoveTowards never overshoots. At speed 5 with a fixed step of 0.02 s, the player
            // moves 0.1 units per frame, so a 1-unit step takes 10 frames.
            transform.position = Vector3.MoveTowards(
                transform.position,
                targetPosition,
                moveSpeed * Time.deltaTime
            );

            // timer also runs while standing, so the first moving frame can switch the frame at
            // once. After that the frame advances every 0.1 s, cycling 0 to 3.
            if (timer >= spriteSwitchTime) {
                timer = 0f;
                currentSpriteIndex = (currentSpriteIndex + 1) % 4; // 切换到下一个动画帧
                UpdateSprite(); // 更新精灵
            }
        }
    }

    private void MoveByInput(GameManager game, string heading, Vector3 direction) {
        // 玩家手动操作了摇杆 → 自动行走让位
        game.AutoWalk.Stop();
        if (!game.CheckTankMoveLimit()) {
            return;
        }
        // Set only after the limit check passes, so a refused step keeps the old facing.
        directionRecord = heading;
        // checkIceEnd is true, so an accepted manual step clears iceEndFlag.
        Move(direction, false, true);
    }

    private void OnPressKeyR() {
        // Pause is set first. Each failure path clears it only in its panel's close callback, and
        // the success path leaves it set.
        GameManager.GetInstance().isPause = true;
        #region 是否需要切换该功能
        // Needs at least one human riding a tank.
        if (SaveManager.GetSavePlayer().GetOnTankHumanNum() <= 0) {
            AsidePanel.GetInstance().Open("没有乘坐战车,\n无法使用传真！",
                () => { }, () => {
                    AsidePanel.GetInstance().Close();
                    GameManager.GetInstance().isPause = false;
                }, true
            );
            return;
        }

        #endregion

        #region 是否有携带传真
        bool hasChaunZhen = false;
        // Searches the tank of every actor that has a tankId for item "tt_0001" and stops at the
        // first hit. The qianyinTankId tank is checked only if none is found.
        foreach (ActorStat actor in SaveManager.GetSavePlayer().actors) {
            if (hasChaunZhen) {
                break;
            }
            if (string.IsNullOrEmpty(actor.tankId)) {
                continue;
            }
            TankStat tankStat = SaveManager.GetSavePlayer().GetTankStatById(actor.tankId);
            foreach (ItemInstance itemInstance in tankStat.items) {
                if (itemInstance.id.Equals("tt_0001")) {
                    hasChaunZhen = true;
                    break;
                }
            }
        }
        if (!hasChaunZhen && !string.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId)) {
            TankStat tankStat = SaveManager.GetSavePlayer().GetTankStatById(SaveManager.GetSavePlayer().qianyinTankId);
            foreach (ItemInstance itemInstance in tankStat.items) {
                if (itemInstance.id.Equals("tt_0001")) {
                    hasChaunZhen = true;
                    break;
                }
            }
        }

        if (!hasChaunZhen) {
            AsidePanel.GetInstance().Open("没有战车携带传真",
                () => { }, () => {
                    AsidePanel.GetInstance().Close();
                    GameManager.GetInstance().isPause = false;
                }, true
            );
            return;
        }
        #endregion

        #region 打开传送界面
        GameManager.GetInstance().OnUseTankTeleport();
        #endregion
    }

    private void OnPressKeyL() {
        // Opens the menu and jumps straight to the fixed UI position (1, 3).
        MenuPanel.GetInstance().Open(new Vector2Int(1, 3));
        MenuPanel.GetInstance().OnDirectlyToUI(new Vector2Int(1, 3));
    }


    /// <summary>
    /// Looks first at the object under the player's feet, and only if there is none, at the cell
    /// the player faces. The object's layer decides what runs. With an unknown directionRecord,
    /// faceVec stays zero and the face lookup targets the player's own cell.
    /// </summary>
    private void OnPressKeyA() {
        Vector3 faceVec = Vector3.zero;
        switch (directionRecord) {
            case "Up":
                faceVec = Vector3.up;
                break;
            case "Left":
                faceVec = Vector3.left;
                break;
            case "Down":
                faceVec = Vector3.down;
                break;
            case "Right":
                faceVec = Vector3.right;
                break;
        }
        //当前脚下的物体是否有
        GameObject stepObj = TransformUtil.GetKeyAStepObj(this.transform.position);
        if (stepObj != null) {
            //操作图层，脚下
            if (stepObj.layer == 13) {
                //还原，停车位置，与行动贴图
                GameManager.GetInstance().OnPressAOnStopTank(stepObj);
            }
            else if (stepObj.layer == 17) {
                // The event under the feet runs only when not paused, while the event in front
                // (the branch at 342) runs regardless.
                if (!GameManager.GetInstance().isPause) {
                    stepObj.GetComponent<I_Event>().ExcuteEvent(() => { });
                }
            }
        }
        else {
            GameObject faceObj = TransformUtil.GetKeyAFaceObj(transform.position + faceVec);
            //操作图层，面前
            if (faceObj != null) {
                if (faceObj.layer == 7) {
                    faceObj.GetComponent<NpcControl>().OnStartTalk();
                }
                else if (faceObj.layer == 12) {
                    faceObj.GetComponent<I_Event>().ExcuteEvent(() => { });
                }
                else if (faceObj.layer == 20) {
                    //柜台
                    GameObject beyondCounterObj = TransformUtil.GetKeyAFaceObj(
                        transform.position + faceVec + faceVec
                    );
                    // Across the counter, only an object two cells ahead that has the same layer
                    // as direct talk targets is spoken to.
                    if (beyondCounterObj != null) {
                        if (beyondCounterObj.layer == 7) {
                            beyondCounterObj.GetComponent<NpcControl>().OnStartTalk();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 更新行走精灵
    /// </summary>
    internal void UpdateSprite() {
        // A frozen step forces frame 0 and also resets the index, so the animation restarts from
        // 0.
        if (GameManager.GetInstance().isFrozenStep) {
            currentSpriteIndex = 0;
        }
        switch (directionRecord) {
            case "Up":
                spriteRender.sprite = spriteArrUp[currentSpriteIndex];

                break;
            case "Left":
                spriteRender.sprite = spriteArrLeft[currentSpriteIndex];
                break;
            case "Down":
                spriteRender.sprite = spriteArrDown[currentSpriteIndex];
                break;
            case "Right":
                spriteRender.sprite = spriteArrRight[currentSpriteIndex];
                break;
            // Unknown facings fall back to the Down set.
            default:
                spriteRender.sprite = spriteArrDown[currentSpriteIndex];
                break;
        }
    }

    /// <summary>
    /// Accepts only a straight move of 1 or 2 cells. A move on both axes, or a distance more than
    /// 0.02 from a whole number, is ignored. For example, (3.5,2.5) to (3.5,4.5) gives delta (0,2),
    /// 2 steps and step (0,1), and checks (3.5,3.5) and (3.5,4.5) before setting the target. The
    /// player then slides there in one step, and the facing is not changed.
    /// </summary>
    internal void MoveToPos(Vector3 pos) {
        Vector3 delta = pos - transform.position;
        float distance = Mathf.Abs(delta.x) + Mathf.Abs(delta.y);
        if (Mathf.Abs(delta.x) > 0.02f && Mathf.Abs(delta.y) > 0.02f) {
            return;
        }

        int steps = Mathf.RoundToInt(distance);
        if (steps < 1 || steps > 2 || Mathf.Abs(distance - steps) > 0.02f) {
            return;
        }

        Vector3 step = delta / steps;
        for (int i = 1; i <= steps; i++) {
            Vector3 cell = transform.position + step * i;
            // Uses IsAuthoredFloor rather than IsWalkableMapFloor, so a town map's own walkability
            // is not consulted here.
            if (!IsAuthoredFloor(cell) || !TransformUtil.CanMove(cell, step, WalkIgnoredLayers)) {
                return;
            }
        }

        targetPosition = pos;
        GameManager.GetInstance().OnPlayerMove(transform.position);
    }

    /// <summary>
    /// Authored floor plus, when the scene root contains a YierTownMap, that map's walkability.
    /// Without one, the floor check alone decides.
    /// </summary>
    static bool IsWalkableMapFloor(Vector3 position) {
        GameObject map = GameManager.GetInstance().gameSceneRoot;
        YierTownMap townMap = map != null ? map.GetComponentInChildren<YierTownMap>() : null;
        return IsAuthoredFloor(position) && (townMap == null || townMap.IsWalkableWorld(position));
    }

    /// <summary>
    /// Layers passed to TransformUtil.CanMove by every walk check in this class.
    /// </summary>
    static readonly int[] WalkIgnoredLayers = {
        3,
        5,
    };

    /// <summary>
    /// Same test that Move applies to a normal step, without the door dismount check.
    /// </summary>
    internal bool CanWalkTo(Vector3 position, Vector3 direction) {
        return IsWalkableMapFloor(position) && TransformUtil.CanMove(position, direction, WalkIgnoredLayers);
    }

    /// <summary>
    /// Unrestricted (true) when there is no GameManager or scene root, and for every scene except
    /// the one named below. In that scene a cell is walkable only if the first Tilemap named
    /// "Floor" has a tile there. With no such tilemap, every cell is blocked.
    /// </summary>
    internal static bool IsAuthoredFloor(Vector3 position) {
        GameManager game = GameManager.GetInstance();
        if (game == null || game.gameSceneRoot == null) {
            return true;
        }
        // 该地图只用手画地板网格作为可行走区；未手画的网格（建筑）一律不可走。
        // 其它地图：保持原行为（只靠 Collision）。
        if (game.activeGameSceneId != "琉球村") {
            return true;
        }
        Tilemap[] tilemaps = game.gameSceneRoot.GetComponentsInChildren<Tilemap>();
        foreach (Tilemap candidate in tilemaps) {
            if (candidate.name == "Floor") {
                Vector3Int cell = candidate.WorldToCell(position);
                // Drops the player's depth so the lookup hits the tile layer at z 0.
                cell.z = 0;
                return candidate.HasTile(cell);
            }
        }
        return false;
    }

    /// <summary>
    /// Sets the adjacent cell as the target when it is walkable. ignoreCollider skips every check,
    /// including the floor. When blocked, it may dismount at a town tank wall or just redraw the
    /// facing, and then tries to push an object in front.
    /// </summary>
    internal void Move(Vector3 direction, bool ignoreCollider = false, bool checkIceEnd = false) {
        Vector3 walkTarget = new Vector3(
            transform.position.x + direction.x * gridSize,
            transform.position.y + direction.y * gridSize,
            transform.position.z
        );
        bool floorWalkable = IsWalkableMapFloor(walkTarget);
        // A true result cancels the step entirely, and no push is attempted.
        if (!ignoreCollider && floorWalkable
            && SoluChapterRuntime.DismountBeforeHumanDoor(walkTarget)) {
            return;
        }
        if (ignoreCollider || (floorWalkable && TransformUtil.CanMove(walkTarget, direction, WalkIgnoredLayers))) {
            if (checkIceEnd) {
                iceEndFlag = false;
            }
            targetPosition = walkTarget;
            GameManager.GetInstance().OnPlayerMove(transform.position);
        }
        else {
            // gameSceneConfig is set only by InitOnNewGameSceneLoad. Until then, the tank wall
            // branch is skipped.
            if (gameSceneConfig != null && !string.IsNullOrEmpty(gameSceneConfig.townId) && TransformUtil.IsMoveToTankWall(transform.position + direction)) {
                if (SaveManager.GetSavePlayer().GetOnTankHumanNum() > 0) {
                    GameManager.GetInstance().DoAllActorDownTank();
                }
                else {
                    UpdateSprite();
                }
            }
            else {
                UpdateSprite();
            }
            //是货物被移走？
            GameObject push = TransformUtil.GetMovePushEvent(transform.position + direction);
            
            if (push != null) {
                // One cell beyond the pushed object in the same direction. The leading + signs are
                // unary.
                Vector3 pushMoveTo = new Vector3(
                    +push.transform.position.x+ direction.x * gridSize,
                    +push.transform.position.y+ direction.y * gridSize,
                    push.transform.position.z
                );
                // Needs the cell beyond the object to be free. The player then moves into the
                // object's cell without a floor check, and both move together.
                if (ignoreCollider || TransformUtil.CanMove(push.transform.position + direction, direction, WalkIgnoredLayers)) {
                    targetPosition = walkTarget;
                    GameManager.GetInstance().OnPlayerMove(transform.position);
                    GameManager.GetInstance().OnObjMove(push, pushMoveTo);
                }
            }
        }
    }

    /// <summary>
    /// Runs once per finished step. Every fourth step calls OnTriggerZhongsuan. Then it runs at
    /// most one trigger action, by priority: teleport, then auto event, then enemy area. Among
    /// several objects on the same layer, the last one listed wins.
    /// </summary>
    private void OnStepFinish() {
        if (zhongsuanStep >= 4) {
            zhongsuanStep = 0;
            GameManager.GetInstance().OnTriggerZhongsuan();
        }
        GameObject tp = null;
        GameObject enemy = null;
        GameObject autoEvent = null;
        foreach (var item in stayTriggerObj) {
            if (item == null) {
                continue;
            }
            if (item.layer == 10) {
                tp = item;
            }
            else if (item.layer == 15) {
                enemy = item;
            }
            else if (item.layer == 21) {
                autoEvent = item;
            }
        }
        if (tp != null) {
            // Clears the frozen step before teleporting.
            GameManager.GetInstance().isFrozenStep = false;
            GameManager.GetInstance().OnTP(tp.GetComponent<TpsiteControl>());
        }
        else if (autoEvent != null) {
            autoEvent.GetComponent<I_Event>().ExcuteEvent(() => { });
        }
        else if (enemy != null) {
            nowAreaConfig = GameManager.GetInstance().GetAreaConfigNow();
            // Random progress for this step. Each enemy-area step spends one charge of the active
            // penwuId item, which halves or doubles the progress by its id. For example, with 0.3
            // halved to 0.15, a stored 0.9 reaches 1.05 and fires an encounter.
            float sfe = UnityEngine.Random.Range(GameSetting.STEP_ENEMY_M, GameSetting.STEP_ENEMY_N);
            string penwuId = null;
            SavePlayer save = SaveManager.GetSavePlayer();
            if (!string.IsNullOrEmpty(save.penwuId)) {
                if (PropConstant.bidi.Equals(save.penwuId)) {
                    sfe = sfe / 2;
                }
                else if (PropConstant.suodi.Equals(save.penwuId)) {
                    sfe = sfe * 2;
                }
                save.penwuNum--;
                if (save.penwuNum <= 0) {
                    save.penwuNum = 0;
                    penwuId = save.penwuId;
                    save.penwuId = null;
                }
            }
            // When the last charge runs out, input is disabled and this step's progress is applied
            // only after the notice panel closes.
            if (!string.IsNullOrEmpty(penwuId)) {
                canOperate = false;
                AsidePanel.GetInstance().Open(
                    StringUtil.GetNameById(penwuId) + "的效果结束了！",
                    () => { }, () => {
                        AsidePanel.GetInstance().Close();
                        HandleStepForEnemyCommon(sfe);
                        canOperate = true;
                    }, true
                );
            }
            else {
                HandleStepForEnemyCommon(sfe);
            }
        }
        else {
            // A step outside every trigger resets progress. Steps that fire a teleport or an auto
            // event leave it as it is.
            nowAreaConfig = null;
            stepForEnemy = 0;
        }


    }

    private void HandleStepForEnemyCommon(float sfe) {
        // At 1 or more, progress drops back to 0 and any excess is lost. The area config captured
        // in OnStepFinish is passed on.
        stepForEnemy += sfe;
        if (stepForEnemy >= 1) {
            stepForEnemy = 0;
            GameManager.GetInstance().OnStepForEnemy(nowAreaConfig);
        }
    }

    /// <summary>
    /// 应该用Enter2d
    /// </summary>
    /// <param name="collision"></param>
    public void OnTriggerEnter2D(Collider2D collision) {
        if (collision == null) {
            return;
        }
        // Each enter adds an entry, so an object with two trigger colliders is listed twice. Each
        // exit removes one occurrence.
        stayTriggerObj.Add(collision.gameObject);
    }
    public void OnTriggerExit2D(Collider2D collision) {
        // Objects destroyed without an exit callback stay listed, which is why readers skip null
        // entries.
        stayTriggerObj.Remove(collision.gameObject);
    }




    public void OnNewScene(Vector3 pos) {
        // Sets the target and the position together so the player stands still at the new spot
        // instead of sliding there.
        targetPosition = pos;
        transform.position = targetPosition;
    }

    internal void SwitchMoveable(bool v) {
        moveable = v;
    }

    internal bool MoveableNow {
        get { return moveable; }
    }

    /// <summary>
    /// Clears encounter progress.
    /// </summary>
    public void InitStepForEnemy() {
        stepForEnemy = 0;
    }

    /// <summary>
    /// Chooses sprites from the actor's skin when it has no tank and from the chassis config of its
    /// tank when it does, and requires actorStat to be set. A dead actor gets four copies of its
    /// dead sprite per heading, so indices 0 to 3 stay valid.
    /// </summary>
    internal void UpdateWalkImage() {
        if (actorStat.hp > 0) {
            string t = actorStat.tankId;
            if (string.IsNullOrEmpty(t)) {
                ActorAppearance look = ActorSkinResolver.Of(actorStat.id);
                spriteArrUp = look.Up;
                spriteArrDown = look.Down;
                spriteArrLeft = look.Left;
                spriteArrRight = look.Right;
            }
            else {
                TankConfig tankConfig = DataUtil.tankConfigDic[StringUtil.GetDipanIdByTankId(t)];
                spriteArrUp = tankConfig.spriteArrUp;
                spriteArrDown = tankConfig.spriteArrDown;
                spriteArrLeft = tankConfig.spriteArrLeft;
                spriteArrRight = tankConfig.spriteArrRight;
            }
        }
        else {
            Sprite dead = ActorSkinResolver.Of(actorStat.id).DeadWalk;
            spriteArrUp = new Sprite[] { dead, dead, dead, dead };
            spriteArrDown = new Sprite[] { dead, dead, dead, dead };
            spriteArrLeft = new Sprite[] { dead, dead, dead, dead };
            spriteArrRight = new Sprite[] { dead, dead, dead, dead };
        }
        UpdateSprite();
    }

    internal List<UnityEngine.GameObject> GetStayTriggerObj() {
        // Returns a new list of the overlapping objects that are active in the hierarchy. The
        // stored list is not changed.
        List<GameObject> res = new List<GameObject>();
        foreach (var item in stayTriggerObj) {
            if (item.activeInHierarchy) {
                res.Add(item);
            }
        }
        return res;
    }

    /// <summary>
    /// Snaps the target to its cell center. If that cell is floor and free, the player is placed
    /// there at once and the slide ends without counting a step. The snapped coordinates are always
    /// recorded in BattleParam.
    /// </summary>
    internal void UpdateBattleParam(string activeGameSceneId) {
        float snappedX = SnapCellCenter(targetPosition.x);
        float snappedY = SnapCellCenter(targetPosition.y);
        targetPosition = new Vector3(snappedX, snappedY, targetPosition.z);

        // 落点是可走地面且未被挡住时，直接把玩家放到格子中心
        Vector3 candidate = new Vector3(snappedX, snappedY, transform.position.z);
        if (IsAuthoredFloor(candidate) && TransformUtil.CanMove(candidate, Vector2.zero, WalkIgnoredLayers)) {
            transform.position = candidate;
            targetPosition = candidate;
            // With the flag cleared here, the next SwithStep(false) does nothing, so the
            // interrupted step never reaches OnStepFinish.
            isMovingFlag = false;
        }

        BattleParam.UpdatePos(activeGameSceneId, snappedX, snappedY);
    }

    /// <summary>
    /// Cell center below v: 3.7 gives 3.5, and -0.2 gives -1 + 0.5 = -0.5.
    /// </summary>
    internal static float SnapCellCenter(float v) {
        float floor = Mathf.Floor(v);
        return floor + 0.5f;
    }

    internal void InitOnNewGameSceneLoad(GameObject sceneobj) {
        // May be null. Move then skips the tank wall branch.
        gameSceneConfig = sceneobj.GetComponent<GameSceneControl>();
    }


    /// <summary>
    /// Moves without ignoreCollider or checkIceEnd, so iceEndFlag is unchanged. An unknown
    /// direction changes the facing but does not move.
    /// </summary>
    internal void MoveWithConveyer(string moveDire) {
        directionRecord = moveDire;
        switch (directionRecord) {
            case "Up":
                Move(Vector3.up);
                break;
            case "Left":
                Move(Vector3.left);
                break;
            case "Down":
                Move(Vector3.down);
                break;
            case "Right":
                Move(Vector3.right);
                break;
        }
    }
    /// <summary>
    /// Same direction gives 1.5 times the base speed, the opposite direction half, and any other
    /// case the base. With a base of 5 that is 7.5, 2.5 or 5. Every path passes the result to the
    /// followers through UpdateTeamFollowMoveSpeed.
    /// </summary>
    internal void SetMoveSpeed(
        string moveDire,
        string pressDire
    ) {
        if (string.IsNullOrEmpty(moveDire)) {
            moveSpeed = moveSpeedOrigin;
            GameManager.GetInstance().UpdateTeamFollowMoveSpeed(moveSpeed);
            return;
        }
        if (moveDire.Equals(pressDire)) {
            moveSpeed = moveSpeedOrigin * 1.5f;
            GameManager.GetInstance().UpdateTeamFollowMoveSpeed(moveSpeed);
            return;
        }
        if (moveDire.Equals("Up") && pressDire.Equals("Down")) {
            moveSpeed = moveSpeedOrigin * 0.5f;
            GameManager.GetInstance().UpdateTeamFollowMoveSpeed(moveSpeed);
            return;
        }
        if (moveDire.Equals("Down") && pressDire.Equals("Up")) {
            moveSpeed = moveSpeedOrigin * 0.5f;
            GameManager.GetInstance().UpdateTeamFollowMoveSpeed(moveSpeed);
            return;
        }
        if (moveDire.Equals("Left") && pressDire.Equals("Right")) {
            moveSpeed = moveSpeedOrigin * 0.5f;
            GameManager.GetInstance().UpdateTeamFollowMoveSpeed(moveSpeed);
            return;
        }
        if (moveDire.Equals("Right") && pressDire.Equals("Left")) {
            moveSpeed = moveSpeedOrigin * 0.5f;
            GameManager.GetInstance().UpdateTeamFollowMoveSpeed(moveSpeed);
            return;
        }
        moveSpeed = moveSpeedOrigin;
        GameManager.GetInstance().UpdateTeamFollowMoveSpeed(moveSpeed);
    }
}
