/*
 * Sets up enemies for the networked team battle, plays their staged entrance, applies each hit or
 * heal, and adds up kill rewards and drops. One static pair of fields holds the enemy count fixed
 * ahead of time by whoever starts the battle: the Force methods set it, the Peek/Ready accessors
 * read it, and ConsumeDecidedEnemyPick takes it once. Enemy lists travel between machines as two
 * pipe-separated strings, "id@level@hpMax@name" records and "x,y" local positions matched by
 * index. The host side writes them and the joining side either patches its live enemies in place
 * or summons missing ones. The hit path always ends in the caller's completion callback, usually
 * after one or more message boxes, so the battle can move on.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using RandUtil;
using System.Collections.Generic;
using HunterNet.WorldBoss;
using System.Linq;

public partial class BattleManager : MonoBehaviour
{
    /// <summary>本场只数由发起方提前定案（host/lab 带着到达，或本地发起前手选），强制 consumer 按这个值卡人。</summary>
    internal static void ForceEnemyPickForNextBattle(int count)
    {
        // A zero or negative count is ignored, so any decision already stored is left alone.
        if (count <= 0) return;
        // With no group bound, ConsumeDecidedEnemyPick hands this count to whichever enemy group
        // asks first.
        _pickDecidedGroup = null; // 任意敌组都用这同一个值
        _pickDecidedCount = count;
        Debug.Log("[TeamBattle] ★本场只数**按发起方定案强制指定**：" + count + " 只（服务端/受邀方照它编队）");
    }

    /// <summary>受邀方在自己那局既不是大层也不是 8×8 区域：不定案只数，就在本机用敌群**全部**单位搭本战；
    /// 到达只数到了才裁掉多余的（服务端按最终名单发射数量）。每只开演次序之间有时长。</summary>
    internal static void ForceAllEnemiesForNextBattle()
    {
        _pickDecidedGroup = null;
        // 9999 works as "every unit": BuildTentativeEnemiesInfo takes Math.Min with the group's
        // child count, so a group of 5 children yields 5.
        _pickDecidedCount = 9999;
        Debug.Log("[TeamBattle] ★受邀方：先按**敌群全部**搭建本机战斗（服务端只数到了再裁）✓");
    }

    /// <summary>敌人没有 Instantiate 之前（YieldForEnemyArrival）用来推敌群单位数量的窥视接口：本局将定案的只数（未定案给 -1）。</summary>
    internal static int PeekDecidedEnemyPickCount() => _pickDecidedCount;

    /// <summary>★ 此刻由发起方提前定案的本场只数，已经是能用的值了吗（≥ 1）？
    /// Mirror 跨棋盘受邀方用它当"该亲自搭战场了"的信号 —— 服务端的短命"**预选**"广播已落地 ⇒ 定案真是只数。</summary>
    internal static bool ReadyForEnemyPick() => _pickDecidedCount > 0;

    /// <summary>当前定案的只数（不消费）。</summary>
    internal static int DecidedEnemyCount => _pickDecidedCount;

    /// <summary>取走本场定案的只数（只取一次）：未定案或敌组对不上 ⇒ -1。</summary>
    static int ConsumeDecidedEnemyPick(GameObject enemyGroup)
    {
        // A negative count is the "nothing decided" state; it is returned without touching either
        // field.
        if (_pickDecidedCount < 0) return -1;
        // A decision not tied to a group is handed out to any caller, then reset to -1 so it can
        // be taken only once.
        if (_pickDecidedGroup == null)
        {
            int anyGroupCount = _pickDecidedCount;
            _pickDecidedCount = -1;
            return anyGroupCount;
        }
        // A group-bound decision needs a group to compare against; a null group gets -1 and the
        // decision stays stored.
        if (enemyGroup == null) return -1;
        // A match is the same object or just the same name, so a copy named like the decided group
        // still takes the count; a mismatch leaves the decision in place for the right group.
        if (!ReferenceEquals(enemyGroup, _pickDecidedGroup) && enemyGroup.name != _pickDecidedGroup.name) return -1;
        int decided = _pickDecidedCount;
        _pickDecidedGroup = null;
        _pickDecidedCount = -1;
        return decided;
    }

    /// <summary>★★ 达成「白数」的最后一公里（仅料头相同之后才到这里）：我们各自的 BattleParam.enemies 敌组此刻该是什么——
    /// 若此刻已有「预选只数」的定案 ⇒ 按「敌群前 k 只」喂进去；否则取敌群全部。
    /// ★ 决不在这里清 — 消费权留给 ConsumeDecidedEnemyPick。</summary>
    internal static (string ids, string spots) BuildTentativeEnemiesInfo()
    {
        // Both strings are declared outside the try, so an exception partway through returns
        // whatever entries were built so far instead of nothing.
        string ids = "", spots = "";
        try
        {
            // Without an encounter group there is nothing to describe, and both strings come back
            // empty.
            var eg = BattleParam.encounterEnemyGroup; // 这时 BattleParam.enemies 的敌群 = 到达提示约定的
            if (eg == null) return ("", "");
            // 算本场只数的候选：定案>敌群的**总数**（别再被自己挡住！）
            int take = _pickDecidedCount >= 0
                ? Math.Min(_pickDecidedCount, eg.transform.childCount)
                : eg.transform.childCount;
            // take counts children, not valid entries: with a decided count of 3 over 5 children,
            // only children 0–2 are read. Any child with no Battler or an empty id is skipped, so
            // the strings may hold fewer than 3 entries.
            for (int i = 0; i < take; i++)
            {
                var c = eg.transform.GetChild(i); if (c == null) continue;
                var bat = c.GetComponent<Battler>();
                if (bat == null || string.IsNullOrEmpty(bat.id)) continue;
                // 血上限与正式那份 setup **同一步算出来**（DataUtil.GetEnemyConfigForBattle 只读：自定义敌人无状态变更的那条路）。
                int hpMax = 0;
                // If the config lookup throws or returns null, hpMax stays 0 and the record is the
                // bare id. Otherwise it is "id@0@hpMax", for example "X@0@120", with the level
                // field always written as 0.
                try
                {
                    var ecf = DataUtil.GetEnemyConfigForBattle(bat.id);
                    if (ecf != null) hpMax = ecf.hpMax;
                }
                catch { }
                // 字段约定：`id@<星级>@<血上限>`。
                ids += (ids.Length > 0 ? "|" : "") + bat.id + (hpMax > 0 ? "@0@" + hpMax.ToString() : "");
                // ★ 本机**既有**布局直写（零重建・零迁移）。
                var lp = c.localPosition;
                // Positions are written as the child's current local x,y with two decimals, e.g.
                // (1.5, -0.25) becomes "1.50,-0.25", in the same order as the ids.
                spots += (spots.Length > 0 ? "|" : "") + lp.x.ToString("F2") + "," + lp.y.ToString("F2");
            }
        }
        catch (Exception e) { Debug.LogWarning("[TeamBattle] 早期敌情推算失败（交给正式那份 setup 兜）：" + e.Message); }
        return (ids, spots);
    }

    /// <summary>★★ 名单与发起方**一致**时的就地刷新：敌方**该是谁**（主机这条通道带了）⇒ 原来的就地**刷新**。
    /// 返回是否**真的刷新过**（= 不必再跨机重建）。
    /// 绝不重建 ⇒ `EnemyGroup` 的**子数**不动 ⇒ 布局**不必**再填；
    /// 换个地图/换了敌人 ⇒ **敌人的名称/星级/HP 上限刷新**。
    /// 还没打过的敌人（血是满的）⇒ 血上限同步时 `enemyHp` 一起顶满；已经打过的 ⇒ 本地的血不动。</summary>
    internal bool RefreshMirrorEnemyMeta(string enemies)
    {
        // An empty list returns false, which sends the caller down the rebuild path.
        if (string.IsNullOrEmpty(enemies)) return false;
        try
        {
            var rec = enemies.Split('|');
            var wantIds = new string[rec.Length]; var wantLvl = new string[rec.Length];
            var wantHpMax = new string[rec.Length]; var wantName = new string[rec.Length];
            for (int i = 0; i < rec.Length; i++)
            {
                // The limit of 4 keeps any '@' inside a name in the fourth field. Missing fields
                // become "" and are skipped below, so "X@2@300@Name" gives level 2, max HP 300 and
                // a name, while a bare "X" only checks the id.
                var f = rec[i].Split('@', 4);
                wantIds[i] = f.Length > 0 ? f[0] : "";
                wantLvl[i] = f.Length > 1 ? f[1] : "";
                wantHpMax[i] = f.Length > 2 ? f[2] : "";
                wantName[i] = f.Length > 3 ? f[3] : "";
            }
            // 本机这边【确实活着】的敌人【按创建次序】
            var enemyUs = new List<Battler>();
            // Live enemies are taken in battlers-list order and matched index by index against the
            // incoming records, so both sides must list enemies in the same order.
            foreach (var b in battlers) if (b != null && b.battlerTeam == BattlerTeam.Enemy) enemyUs.Add(b);
            // A different enemy count cannot be patched in place; false tells the caller to
            // rebuild.
            if (enemyUs.Count != wantIds.Length)
            {
                // 连名单都对不上 ⇒ 交给**重建那条路**（彻底补正）
                Debug.Log("[TeamBattle] 名单就地刷新跳过：本机敌数=" + enemyUs.Count + " ≠ 主机=" + wantIds.Length + "（交给重建那条路）"); return false;
            }
            int changed = 0;
            for (int i = 0; i < enemyUs.Count; i++)
            {
                var b = enemyUs[i];
                // The check runs inside the update loop, so when index 2 mismatches, indices 0 and
                // 1 have already been updated before false is returned.
                if (b == null || b.id != wantIds[i])
                {
                    Debug.Log("[TeamBattle] 名单就地刷新跳过：第 " + i + " 只对不上（本机=" + (b == null ? "(空)" : b.id) + " 主机=" + wantIds[i] + "）⇒ 交给重建那条路");
                    return false;
                }
                // Freshness is read before max HP changes. At 80/80 with a new max of 120, HP
                // rises to 120. At 50/80, max becomes 120 and HP stays 50.
                bool fresh = b.enemyHp >= b.enemyHpMax; // 「刚创建、没打过」——只认「满」这一个判据
                // 星级
                if (!string.IsNullOrEmpty(wantLvl[i]) && int.TryParse(wantLvl[i], out int lv) && b.legendLevel != lv) { b.legendLevel = lv; changed++; }
                // 显示名（最终名）
                if (!string.IsNullOrEmpty(wantName[i]) && b.battlerName != wantName[i]) { b.battlerName = wantName[i]; changed++; }
                // 血上限 —— **只在没打过的口径下**（还满着）连带抬到新的满血值。
                if (!string.IsNullOrEmpty(wantHpMax[i]) && int.TryParse(wantHpMax[i], out int hm) && hm > 0 && b.enemyHpMax != hm)
                {
                    b.enemyHpMax = hm;
                    if (fresh) b.enemyHp = hm; // 没打过 ⇒ 满血跟随
                    changed++;
                }
            }
            Debug.Log("[TeamBattle] ★名单一致 ⇒ 敌人**就地刷新元数据**（不重建、不重播入场）：改 " + changed + " 处（星级/最终名/血上限；打过的不回血）");
            // Returns true even when nothing changed, because the lists matched and no rebuild is
            // needed.
            return true;
        }
        catch (Exception e) { Debug.LogWarning("[TeamBattle] 名单就地刷新异常（交给重建那条路）：" + e.Message); return false; }
    }

    // ★★ 「怪**逐个**出现」在战斗画面**就位以后**开演（最多等 1 秒，超时照常开演）。
    // 演出本身零状态（只有 SE/消息框）；结束或被打断时，没出现的敌人一律强制显示。

    void StartMirrorEnemyAppear()
    {
        // With no groups queued there is nothing to stage, and no coroutine is started.
        if (_mirrorAppearGroups.Count == 0) return;
        // A second start stops the running entrance first and force-shows any enemies it left
        // hidden, so no enemy stays invisible when the new run begins.
        if (_mirrorAppearCo != null)
        {
            try { StopCoroutine(_mirrorAppearCo); } catch { }
            _mirrorAppearCo = null;
            ForceShowPendingMirrorEnemies("重开一次逐个入场");
        }
        _mirrorAppearCo = StartCoroutine(MirrorEnemyAppearCoroutine());
    }

    System.Collections.IEnumerator MirrorEnemyAppearCoroutine()
    {
        try
        {
            // Unscaled time keeps the 1-second wait for the battle screen from stretching or
            // shrinking with Time.timeScale.
            float uiAt = Time.unscaledTime;
            while (Time.unscaledTime - uiAt < 1f)
            {
                if (BattleScreenInPlace()) break;
                yield return null;
            }
            // After a timeout the entrance still runs, so enemies are never left unrevealed just
            // because the screen was late.
            if (!BattleScreenInPlace())
                Debug.LogWarning("[TeamBattle] 逐个入场：等界面就位超时（1s）→ 照常开演（不赌这一把，怪必须先出来）");
            // This and the per-enemy step waits use WaitForSeconds, so unlike the screen wait they
            // follow scaled time.
            yield return new WaitForSeconds(MirrorAppearCurtainSec);
            bool first = true;
            for (int gi = 0; gi < _mirrorAppearGroups.Count; gi++)
            {
                var group = _mirrorAppearGroups[gi];
                if (group == null) continue;
                // If the id list is shorter than the group list, the group gets an empty id and
                // falls back to the fixed-boss name or an empty name.
                string id = gi < _mirrorAppearGroupIds.Count ? _mirrorAppearGroupIds[gi] : "";
                bool shown = false;
                foreach (var b in group)
                {
                    // Enemies that EnsureMirrorEnemyAppeared rejects get no sound and no step
                    // delay.
                    if (b == null || !EnsureMirrorEnemyAppeared(b)) continue;
                    shown = true;
                    try
                    {
                        var se = AudioSEManager.GetInstance();
                        if (se != null) se.OnEnemyShow();
                    }
                    catch { }
                    yield return new WaitForSeconds(_mirrorAppearStep);
                }
                // A group where no enemy newly appeared gets no "appeared" message.
                if (!shown) continue;
                // If any member is the fixed world boss, the group is announced under the boss
                // display name. Otherwise the name is looked up from the group id, falling back to
                // the raw id.
                string groupName = group.Any(HunterNet.WorldBoss.WorldBossBattle.IsFixed)
                    ? HunterNet.WorldBoss.WorldBossBattle.DisplayName
                    : StringUtil.GetNameById(id);
                if (string.IsNullOrEmpty(groupName)) groupName = id;
                var msgPanel = BattleMsgPanel.GetInstance();
                // Only the first announcement gets first = true; every later group is passed
                // false.
                if (msgPanel != null) msgPanel.OpenAuto(groupName + "出现了！", first, () => { }, MirrorAppearMsgSec, false);
                first = false;
            }
            Debug.Log("[TeamBattle] 逐个入场演完（" + _mirrorAppearGroups.Count + " 组）");
        }
        finally
        {
            // The finally block runs on normal end or on an exception. It clears both queues and
            // reveals any enemy still hidden, so nothing queued carries over.
            _mirrorAppearGroups.Clear();
            _mirrorAppearGroupIds.Clear();
            ForceShowPendingMirrorEnemies("逐个入场结束");
            _mirrorAppearCo = null;
        }
    }

    // 对方进房是空房间建战斗 ⇒ 没有 EnemyGroup 时当场建一个，名单到了再灌，策略与常规接力一致。
    internal bool EnsureRemoteEnemy(string id, float px = 0f, float py = 0f, string finalName = null)
    {
        // Returns false, with nothing spawned, for an empty id, a missing battler parent, or a
        // missing Battler prefab.
        if (string.IsNullOrEmpty(id)) return false;
        var pg = battlerParent != null ? battlerParent.transform : null;
        if (pg == null) return false;
        Transform enemyGroup = pg.Find("EnemyGroup");
        // When a joiner starts from an empty room, the EnemyGroup container is created under
        // battlerParent so later summons have a parent.
        if (enemyGroup == null) { var go = new GameObject("EnemyGroup"); go.transform.SetParent(pg); enemyGroup = go.transform; }
        var prefab = Resources.Load<GameObject>("Prefab/Battler");
        if (prefab == null) return false;
        var cObj = GameObject.Instantiate(prefab, enemyGroup);
        cObj.name = id; cObj.transform.localPosition = new Vector3(px, py, 0f);
        Battler battler = cObj.GetComponent<Battler>();
        // A prefab instance without a Battler component is destroyed right away, so no orphan
        // object is left in the group.
        if (battler == null) { GameObject.Destroy(cObj); return false; }
        battler.id = id; battler.battlerTeam = BattlerTeam.Enemy;
        // Arrival order starts at 100; with 5 entries already in battlers the new enemy gets 105.
        // BuildEnemiesInfo renumbers battleSeq from 0 when called.
        battler.battleSeq = 100 + battlers.Count; // 回落到达序
        battler.InitForEnemy(true);
        GoldBattleFacts.NewLife(battler.GetInstanceID());
        // Counts repeats of each id: the first copy gets 0, the second 1, and so on. That number
        // feeds GetSortName when no final name is given.
        if (enemyNameDic.ContainsKey(id)) enemyNameDic[id]++; else enemyNameDic[id] = 0;
        // ★ 敌名跨机对齐：有权威命名（final）就直接用，不在这里再拼一遍。
        // 没有 final（单机路径等）⇒ 仍按本机口径拼。
        if (!string.IsNullOrEmpty(finalName)) battler.battlerName = finalName;
        else battler.battlerName = (string.IsNullOrEmpty(battler.battlerName) ? id : battler.battlerName) + StringUtil.GetSortName(enemyNameDic[id]);
        var srm = battler.GetComponent<SpriteRenderer>();
        if (srm != null)
        {
            // The sprite comes from the enemy's config prefab; if that has no sprite, the Battler
            // prefab's default stays.
            var enemyConfig = HotRes.LoadEnemyConfig(id);
            var cs = enemyConfig != null ? enemyConfig.GetComponent<SpriteRenderer>() : null;
            if (cs != null && cs.sprite != null) srm.sprite = cs.sprite;
        }
        battler.gameObject.SetActive(true);
        battlers.Add(battler); // 用途：谁写升天、谁被找到 PlaceAsPreviewMirror
        Debug.Log("[TeamBattle] 参战端召唤单位 " + id + " 名=" + battler.battlerName);
        return true;
    }

    private int GetEnemyCount()
    {
        // Counts only non-null enemy entries in battlers, the same filter BuildEnemiesInfo uses.
        int c = 0;
        foreach (var b in battlers) if (b != null && b.battlerTeam == BattlerTeam.Enemy) c++;
        return c;
    }

    // ★★ Ready 接力：留一份房主的敌人名单给受邀方，(量,位)都对得上。
    internal (string ids, string spots) BuildEnemiesInfo()
    {
        // Produces the full record format that RefreshMirrorEnemyMeta splits on '|' and then on
        // '@' into at most four fields.
        string ids = "", spots = "";
        int seq = 0;
        foreach (var b in battlers)
        {
            if (b == null || b.battlerTeam != BattlerTeam.Enemy) continue;
            // Writing has a side effect: every listed enemy's battleSeq is renumbered 0, 1, 2… in
            // battlers order.
            b.battleSeq = seq++; // ★ 写回权威排位
            ids += (ids.Length > 0 ? "|" : "") + b.id + "@" + b.legendLevel.ToString() + "@" + b.enemyHpMax.ToString()
                + "@" + (string.IsNullOrEmpty(b.battlerName) ? b.id : b.battlerName); // ★ 自带：星级 + 血上限 + 名
            var lp = b.transform.localPosition; // ★ 直写·局部座标
            spots += (spots.Length > 0 ? "|" : "") + lp.x.ToString("F2") + "," + lp.y.ToString("F2");
        }
        return (ids, spots);
    }

    public Vector2 GetRemoteEnemyInitPos(int index, int remoteCount)
    {
        // index and count are clamped, so out-of-range input lands on the first or last slot.
        if (remoteCount < 1) remoteCount = 1;
        if (index < 0) index = 0;
        if (index > remoteCount - 1) index = remoteCount - 1;
        float p0 = GetPlayerInitPos(0).y;
        float pN = GetPlayerInitPos(Mathf.Max(0, playerInitCount - 1)).y;
        float middle = (p0 + pN) * 0.5f;
        // The column is centred on the midpoint of the local player rows. For 3 units with gap G
        // around midpoint m, index 0 sits at m+G, index 1 at m, and index 2 at m−G.
        float y = middle + (remoteCount - 1) * 0.5f * RemoteUnitGap - index * RemoteUnitGap;
        // x is the enemy group's x plus a column offset that depends on how many remote units
        // there are.
        return new Vector2(enemyGroupPos.x + RuntimeEnemyGroup.LeftColumnLocalX(remoteCount), y);
    }

    /// <summary>对方端玩家的「逻辑初始座标」：以本地玩家行的中点为中心，稳定地压入一列。</summary>
    public Vector2 GetRemotePlayerInitPos(int index, int remoteCount)
    {
        if (remoteCount < 1) remoteCount = 1;
        if (index < 0) index = 0;
        if (index > remoteCount - 1) index = remoteCount - 1;
        float p0 = GetPlayerInitPos(0).y;
        float pN = GetPlayerInitPos(Mathf.Max(0, playerInitCount - 1)).y;
        float middle = (p0 + pN) * 0.5f;
        float y = middle + (remoteCount - 1) * 0.5f * RemoteUnitGap - index * RemoteUnitGap;
        // Same vertical spacing as the remote enemy column, but at the fixed remote-player x.
        return new Vector2(RemoteColumnX, y);
    }

    //战斗开始的初始化
    void InitBattlerPlayer()
    {
        // Expects a PlayerGroup with at least four child slots, because the loop below reads
        // children 0–3.
        var playerGroup = battlerParent.transform.Find("PlayerGroup");
        SavePlayer savePlayer = SaveManager.GetSavePlayer();
        var realPlayers = savePlayer.actors;
        // ★ 主线独斗 ⇒ 本场只有一个角色上场（BattleParam.storySoloActorId）。位置仍按下标 i 摆。
        if (!string.IsNullOrEmpty(BattleParam.storySoloActorId))
            realPlayers = savePlayer.actors.Find((ActorStat a) => a.id == BattleParam.storySoloActorId) is ActorStat sa && sa != null ? new List<ActorStat>() { sa } : new List<ActorStat>();
        // playerInitCount counts every selected actor, including ones at 0 HP. The remote columns
        // centre on this many rows.
        playerInitCount = realPlayers.Count;
        for (int i = 0; i < 4; i++)
        {
            if (i < realPlayers.Count)
            {
                var actorStat = realPlayers[i];
                playerGroup.GetChild(i).gameObject.transform.position = GetPlayerInitPos(i);
                playerGroup.GetChild(i).gameObject.SetActive(true);
                var battler = playerGroup.GetChild(i).GetComponent<Battler>();
                battler.battlerTeam = BattlerTeam.Player;
                battler.InitForPlayer(actorStat, i);
                // An actor at 0 HP is still placed and shown, but is left out of battlers, so
                // nothing in that list targets or counts it.
                if (actorStat.hp > 0) battlers.Add(battler); //hp>0 才添加到 battlers
                //载具的hp应当独立
                if (!string.IsNullOrEmpty(actorStat.tankId))
                    SaveManager.GetSavePlayer().GetTankStatById(actorStat.tankId).InitOnBattleStart(actorStat); //载具独立的bp初始化
            }
            else
            {
                // Slots beyond the selected actors are hidden.
                playerGroup.GetChild(i).gameObject.SetActive(false);//不上场位
            }
        }
    }

    public void PlayAtkAnim(GameObject animObjAtk,Battler atker, AudioClip audio, Action onFinishAction)
    {

        // With no effect prefab, the callback runs at once in the same call.
        if (animObjAtk == null)
        {
            onFinishAction();
            return;
        }
        //生成特效AnimObj_atk
        var animObjInstane = Instantiate(animObjAtk);
        // The effect follows the attacker at its origin and needs an I_Anim component. It is
        // destroyed when its animation ends, just before onFinishAction runs.
        animObjInstane.transform.SetParent(atker.transform);
        animObjInstane.transform.localPosition = Vector3.zero;
        atker.PlaySE(audio);
        animObjInstane.GetComponent<I_Anim>().AnimStart(() => {
                animObjInstane.SetActive(false);
                Destroy(animObjInstane);
                onFinishAction();
            });

    }
    public void PlayDefAnim(GameObject animObj, Battler defer, Action onFinishAction)
    {

        if (animObj == null)
        {
            onFinishAction();
            return;
        }
        // Same pattern as the attack effect, placed on the defender and with no sound.
        var animObjInstaneDef = Instantiate(animObj);
        animObjInstaneDef.transform.SetParent(defer.transform);
        animObjInstaneDef.transform.localPosition = Vector3.zero;
        animObjInstaneDef.GetComponent<I_Anim>().AnimStart(() => {
                animObjInstaneDef.SetActive(false);
                Destroy(animObjInstaneDef);
                onFinishAction();
            });
    }
    /// <summary>
    /// 受击者受击动画（变红闪烁）
    /// </summary>
    public System.Collections.IEnumerator TakeDamageAnimCoroutine(Battler defer)
    {
        var sRender = defer.transform.GetComponent<SpriteRenderer>();
        // The sprite turns red for 0.1 s of scaled time and is then set to white, not back to any
        // earlier tint.
        sRender.color = Color.red;
        yield return new WaitForSeconds(0.1f);
        sRender.color = Color.white;

    }


    internal void TakeDamageAnim(int hpLeft, Battler defer)
    {//受击的闪烁闪红
        // The enumerator comes from the singleton but runs as a coroutine on this component.
        this.StartCoroutine(GetInstance().TakeDamageAnimCoroutine(defer));
    }

    /// <summary>
    /// 攻击后是否需要刷新面板（msgIndex 为 0 时为 true）
    /// </summary>
    bool GetApplyDamageNeedRefresh(int msgIndex, ref bool needRefresh)
    {
        // needRefresh is not changed. The result is true only for index 0, and the shown callers
        // pre-increment the index first, so they always get false.
        return msgIndex == 0;
    }

    /// <summary>
    /// 伤害的应用，面板刷新
    /// 只有一定要更改顺序的话，把原来Update中的结束条件判定提前执行
    /// </summary>
    public void ApplyDamageCommon(DamageInput damageInput, Action onFinishAction, bool needRefresh)//对该目标完成处理并移动到下一个目标
    {
        // ★ 竞技场回放 / 仅回放 ⇒ 不演伤害，直接收尾。
        if (_replayOnly || (damageInput.bc?.arenaReplay ?? false)) { onFinishAction?.Invoke(); return; }
        // 装备吞噬连携：成立时把收尾动作包一层。
        if (EquipmentDevourCombat.TryCombo(damageInput)) { var df = onFinishAction; onFinishAction = () => { _ = TryEquipmentDevourCombo(damageInput, df); }; }
        // The Devour wrap above is applied first, so a world boss or remnant handler that takes
        // the hit receives the wrapped callback and becomes responsible for calling it.
        if (HunterNet.WorldBoss.WorldBossBattle.HandleHit(damageInput, onFinishAction)) return; // 世界 Boss 战：吸收/血条/换相用
        if (HunterNet.WorldBoss.WorldBossRemnant.HandleHit(damageInput, onFinishAction)) return; // 世界残影：存读伤害记录（血量不动）
        // Starts at 0 or 1; every message below increments it before asking
        // GetApplyDamageNeedRefresh.
        var msgIndex = needRefresh ? 0 : 1;

        // 源泉类词条的吸血在飘字文案中显示（治疗发生在伤害之前，发事件须先于伤害飘）。
        // 经世界/残影吸收路径的伤害 healTargetPending==0，不吸血。
        if (damageInput.healTargetPending > 0)
        {
            // A pending heal replaces the damage path entirely; no damage is applied on this call.
            ApplyDamageAffixHeal(damageInput, onFinishAction, needRefresh);
            return;
        }

        // Three outcomes follow: damage above 0, zero damage with or without a shield break, and a
        // miss. Each ends in TryApplyDamageOnKill.
        if (!damageInput.isMiss)
        {
            if (damageInput.damage > 0)
            {
                // Hit reaction is committed before TakeDamage changes HP, so it sees the state
                // before the hit.
                BattleHitReaction.Commit(damageInput); // 受击反应先于本击入账
                // Item1 is broadcast as the HP left; Item2 above 0 marks a tank part hit for the
                // float text.
                var hpLeft = damageInput.defer.TakeDamage(damageInput.damage, damageInput.atker);
                TeamBattleClient.BroadcastDamage(damageInput.defer, damageInput.atker, damageInput.damage, hpLeft.Item1, false, damageInput.isBaoji, damageInput.isSuperCritical);
                BattleDamageTally.Add(TeamBattleClient.WhoOf(damageInput.atker), damageInput.damage);
                if (BattleRules.LocalArena)
                    HunterArenaPreview.RecordHit(damageInput.defer, damageInput.damage);
                // ★ 预演探针开着 ⇒ 本机记一条伤害事件
                if (HunterArenaPreview.UsesEngineProbe)
                    BattleEventLog.Add(new BattleEvent { kind = BattleEventKind.Damage, turn = this.turnNum,
                        fromUnit = BattleUnitId.KeyOf(damageInput.atker), toUnit = BattleUnitId.KeyOf(damageInput.defer),
                        value = damageInput.damage, hpAfter = damageInput.defer.GetHp(),
                        armorAfter = damageInput.defer.tankStat?.sp,
                        isCrit = damageInput.isBaoji, isShieldBroken = damageInput.isShieldBroken, isPartBreak = damageInput.forcePartBreak });
                // Tanks show part or armor text. Players, and arena enemies using actor rules,
                // show actor HP. All other enemies show enemy damage text.
                var dKind = damageInput.defer.tankStat != null ? (hpLeft.Item2 > 0 ? BattleFloatEvent.Kind.TankPart : BattleFloatEvent.Kind.TankArmor)
                          : damageInput.defer.battlerTeam == BattlerTeam.Player ? BattleFloatEvent.Kind.ActorHp
                          : (BattleRules.LocalArena && damageInput.defer.UsesActorBattleRules) ? BattleFloatEvent.Kind.ActorHp // 混队：角色身份打靶，载具前方敌人仍是 PvE 目标
                          : BattleFloatEvent.Kind.Enemy;
                BattleFloatEvent.Commit(damageInput, dKind);
                if (damageInput.defer.battlerTeam == BattlerTeam.Player)
                {
                    BattleMenuPanel.GetInstance().RefreshBottom();
                }


                // On a crit the crit message is shown first, and the kill check runs when it
                // closes; otherwise the kill check runs at once.
                ApplyDamageOnShowBaoji(damageInput, ref msgIndex, ref needRefresh, () =>
                {
                    _ = TryApplyDamageOnKill(damageInput, onFinishAction);
                });

            }
            else
            {
                // Zero damage with a shield break shows the weakened-defense message; plain zero
                // damage shows the no-damage message.
                if (damageInput.isShieldBroken)
                {
                    BattleMsgPanel.GetInstance().Open(string.Format("{0}的防御减弱了！", damageInput.defer.GetBattlerName()), GetApplyDamageNeedRefresh(++msgIndex, ref needRefresh),
                         () => _ = TryApplyDamageOnKill(damageInput, onFinishAction), false);


                    // Only the shield-break branch calls AfterApplyDamage here, right after the
                    // message is opened.
                    damageInput.AfterApplyDamage();
                    if (damageInput.defer.battlerTeam == BattlerTeam.Player)
                    {
                        BattleMenuPanel.GetInstance().RefreshBottom();
                    }

                }
                else
                {
                    BattleMsgPanel.GetInstance().Open(string.Format("{0}没有受到损伤！", damageInput.defer.GetBattlerName()), GetApplyDamageNeedRefresh(++msgIndex, ref needRefresh),
                         () => _ = TryApplyDamageOnKill(damageInput, onFinishAction), false);
                }
            }
        }
        else
        {
            // 没命中 = 统一的 miss 处理：绕过伤害入账的全部后段，队友可见 ⇒ 广播 0 伤。
            ++msgIndex;
            // A miss is still broadcast to teammates, as 0 damage at the defender's current HP
            // with the miss flag set.
            TeamBattleClient.BroadcastDamage(damageInput.defer, damageInput.atker, 0, damageInput.defer.GetHp(), true);
            if (HunterArenaPreview.UsesEngineProbe) // miss 也记一条预演事件
                BattleEventLog.Add(new BattleEvent { kind = BattleEventKind.Miss, turn = this.turnNum,
                    fromUnit = BattleUnitId.KeyOf(damageInput.atker), toUnit = BattleUnitId.KeyOf(damageInput.defer),
                    hpAfter = damageInput.defer.GetHp() });
            BattleFloatEvent.CommitMiss(damageInput); // 没命中 · 闪
            BattleMsgPanel.GetInstance().Open(string.Format("{0}躲开了攻击！", damageInput.defer.GetBattlerName()), GetApplyDamageNeedRefresh(msgIndex, ref needRefresh), 
                () => _ = TryApplyDamageOnKill(damageInput, onFinishAction), false);

        }

    }

    /// <summary>治疗性词条：先把治疗结算（HpMax 封顶）再播消息，
    /// 消息框内容：[X 恢复了 N 点生命！] 或 [X 没有受到损伤！]。</summary>
    void ApplyDamageAffixHeal(DamageInput damageInput, Action onFinishAction, bool needRefresh)
    {
        int msgIndex = needRefresh ? 0 : 1;
        var defer = damageInput.defer;
        int heal = damageInput.healTargetPending;
        int before = defer.GetHp();
        // Enemies on enemy rules heal enemyHp and actors heal actorStat.hp. A target with neither
        // changes nothing, applied comes out 0, and the no-damage message is shown.
        if (defer.battlerTeam == BattlerTeam.Enemy && !defer.UsesActorBattleRules)
        {
            defer.enemyHp += heal;
            int hpMax = defer.GetHpMax();
            if (defer.enemyHp > hpMax) defer.enemyHp = hpMax; // HpMax 封顶
        }
        else if (defer.actorStat != null)
        {
            defer.actorStat.hp += heal;
            int hpMax = defer.GetHpMax();
            if (defer.actorStat.hp > hpMax) defer.actorStat.hp = hpMax;
        }
        // applied is the real gain after the cap: at 90/100 HP a heal of 30 gives 100 HP and
        // applied = 10.
        int applied = defer.GetHp() - before;
        TeamBattleClient.BroadcastHeal(defer, defer.GetHp(), applied); // 本机结算之后立刻广播
        if (HunterArenaPreview.UsesEngineProbe) BattleEventLog.AddHeal(defer, defer.GetHp(), applied, damageInput.bc?.originId); // ★ 预演探针开着 ⇒ 治疗也记一条
        if (defer.battlerTeam == BattlerTeam.Player)
            BattleMenuPanel.GetInstance().RefreshBottom();

        msgIndex += 1;
        string msg = applied > 0
            ? string.Format("{0} 恢复了 {1} 点生命！", defer.GetBattlerName(), applied)
            : string.Format("{0} 没有受到损伤！", defer.GetBattlerName());
        // GetApplyDamageNeedRefresh(msgIndex, …) = msgIndex==0 → false（治疗消息不刷新面板）。
        BattleMsgPanel.GetInstance().Open(msg, GetApplyDamageNeedRefresh(msgIndex, ref needRefresh),
            () => this.StartCoroutine(WaitCoroutine(0.2f, () => onFinishAction())), false);
    }



    /// <summary>
    /// 攻击后是否暴击
    /// </summary>
    void ApplyDamageOnShowBaoji(DamageInput damageInput, ref int msgIndex, ref bool needRefresh, UnityAction onfinish)
    {
        // A crit adds a message box before onfinish; a non-crit calls onfinish immediately.
        if (damageInput.isBaoji)
        {
            BattleMsgPanel.GetInstance().Open("间不容发！", GetApplyDamageNeedRefresh(++msgIndex, ref needRefresh), () => onfinish(), false);
        }
        else
        {
            onfinish();
        }

    }
    /// <summary>
    /// 击败敌人的金币/经验按 (legendLevel + 1) 倍计入
    /// </summary>
    void HandleEnemyExpGold(Battler atker, EnemyConfig enemyConfig, int legendLevel)
    {
        // NoDrop battles add no experience or gold.
        if (BattleRules.NoDrop) return;
        // Legend level 2 triples the reward: a config value of 10 exp gives 30.
        int exp = enemyConfig.exp * (legendLevel + 1);
        BattleParam.exp += exp;
        int gold = enemyConfig.gold * (legendLevel + 1);
        BattleParam.gold += gold;
    }

    /// <summary>
    /// 掉落物结算：
    /// - enemyConfig.getItemList 为 null 时跳过。
    /// </summary>
    internal void HandleEnemyDrop(int legendLevel, EnemyConfig enemyConfig, string legendItemId = null, int legendLvel = 0)
    {
        if (BattleRules.NoDrop) return;
        // The defeat is reported to the drop client before any early return, so it is recorded
        // even when no local item drops.
        if (enemyConfig != null) ServerBattleDropClient.NoteEnemyDefeated(enemyConfig.id, legendLevel, enemyConfig.hpMax);
        // 地下城类掉落 = 非 Boss 战只落一把（金币/经验照记）。
        bool dungeonLoot = BattleTuning.DungeonLootStarMax > 0 || BattleParam.locId == "琉球村";
        bool dungeonSingleDrop = dungeonLoot && !BattleParam.isBoss;
        // In a non-boss dungeon battle, once any item is in the list, later kills add nothing
        // here.
        if (dungeonSingleDrop && BattleParam.getItems != null && BattleParam.getItems.Count >= 1) return;
        // 地下城类装备的星级上限：DungeonLootStarMax（默认 3，钳在 1～10），怪物每 20 级减 1，最低 0。
        int dungeonEquipCap = 0;
        if (dungeonLoot)
        {
            // An unset tuning value means 3, clamped to 1–10. At level 45 the band is 2, so the
            // cap is 1; at level 70 the band is 3, so the cap is 0.
            int nMax = Mathf.Clamp(BattleTuning.DungeonLootStarMax > 0 ? BattleTuning.DungeonLootStarMax : 3, 1, 10);
            int bandLv = enemyConfig != null ? enemyConfig.level / 20 : 0;
            dungeonEquipCap = Mathf.Max(0, nMax - bandLv);
        }
        // The legend roll happens only for legend enemies outside dungeon loot and outside the
        // exclusive-equipment rule, with chance LegendDropRateScale.
        if (legendLevel > 0 && !dungeonLoot && !YierEquipmentDrops.AppliesTo(enemyConfig) && BattleTuning.LegendDropRateScale > 0f && UnityEngine.Random.Range(0f, 1f) < BattleTuning.LegendDropRateScale)
        {
            // BattleTuning.LegendDropItemId 有值 ⇒ 只落那一号装备；否则用 legendItemId，再否则按等级随机。
            string lgId = !string.IsNullOrEmpty(BattleTuning.LegendDropItemId) ? BattleTuning.LegendDropItemId : (!string.IsNullOrEmpty(legendItemId) ? legendItemId : DataUtil.GetRandomLegendItemId(enemyConfig.level, legendLvel));
            // This if has no braces and guards the whole add-or-increment block below; an empty,
            // exclusive, or server-owned id adds nothing.
            if (!string.IsNullOrEmpty(lgId) && !YierEquipmentDrops.IsExclusiveItem(lgId) && !ServerBattleDropClient.BlockLocalEquipment(lgId)) // 装备全权交服务端，本机不再代碰
            if (BattleParam.getItems.ContainsKey(lgId))
            {
                BattleParam.getItems[lgId].num++;
                BattleParam.getItems[lgId].isLegend = BattleParam.getItems[lgId].isLegend || legendLevel > 0;
            }
            else
            {
                // A new legend entry counts 1, is marked legend, and records the enemy level and
                // legendLvel.
                BattleParam.getItems.Add(lgId, new BattleParamGetItem(1, true, enemyConfig.level, legendLvel));
            }
        }

        if (enemyConfig.getItemList != null)
            foreach (var eg in enemyConfig.getItemList)
            {
                // In single-drop dungeons the loop stops as soon as one item is in the list,
                // including an item from an earlier kill.
                if (dungeonSingleDrop && BattleParam.getItems.Count >= 1) break;           // 同场不再掉
                // The table rate is multiplied by the player's drop fix and the tuning scale, then
                // capped at 1: 0.2 × 1.5 × 2 = 0.6.
                float finalRate = eg.rate * SaveManager.GetSavePlayer().GetDropRateFix() * BattleTuning.EnemyDropRateScale;
                if (finalRate > 1.0f) finalRate = 1.0f;
                if (UnityEngine.Random.Range(0f, 1f) < finalRate)
                {
                    string iid = eg.id;
                    if (!YierEquipmentDrops.IsExclusiveItem(iid) && !ServerBattleDropClient.BlockLocalEquipment(iid)) // 装备全权交服务端，本机 getItemList 不再代掷
                    {
                        // Dungeon loot and legend kills both mark the item as legend. In dungeons
                        // the recorded level is the star cap computed above instead of legendLvel.
                        bool markLeg = dungeonLoot || legendLevel > 0;
                        // 地下城：记录用的 legendLvel = dungeonEquipCap。
                        int lvlForRecord = dungeonLoot ? dungeonEquipCap : legendLvel;
                        if (BattleParam.getItems.ContainsKey(iid))
                        {
                            // A repeat drop only raises the count; the legend flag can be turned
                            // on but never off.
                            BattleParam.getItems[iid].num++;
                            BattleParam.getItems[iid].isLegend = BattleParam.getItems[iid].isLegend | markLeg;
                        }
                        else
                        {
                            BattleParam.getItems.Add(iid, new BattleParamGetItem(1, markLeg, enemyConfig.level, lvlForRecord));
                        }
                    }
                }
            }

        // 专属装备掉落：只落一把的地下城里，已经有掉落就不再加
        if (!dungeonSingleDrop || BattleParam.getItems.Count == 0)
            YierEquipmentDrops.AddDrop(enemyConfig, dungeonLoot, dungeonEquipCap);
    }
}
