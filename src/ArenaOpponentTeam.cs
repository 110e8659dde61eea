/*
 * Turns the arena opponent JSON into a scene hierarchy of enemy units. Build deserializes the
 * actor and vehicle lists with Json.NET and creates one child object per actor, stacked downward.
 * It links each actor to the vehicle whose id matches its tankId. Units with a matching vehicle
 * also get a child vehicle object.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// 竞技场的对手队伍：BattleRules.PvpOppTeamJson 里的角色和战车（字段同存档的 ActorStat / TankStat），
/// 如 {"actors":[{"id":"sub1","level":3,"hp":100,"tankId":"t9"}],"tanks":[{"id":"t9","dipanId":"tank_ltcj","sp":50}]}。
/// </summary>
internal static class ArenaOpponentTeam
{
    class Team
    {
        public List<ActorStat> actors = new List<ActorStat>();
        public List<TankStat> tanks = new List<TankStat>();
    }

    /// <summary>
    /// 搭成一个敌群（同 EnemyGroup 预制：每个子物体挂 Battler，竖着排一列）。对手带着自己的角色数据，按角色规则打；
    /// 乘车的带战车模型 TankInstance，雷暴战车的模型贴视框。
    /// </summary>
    internal static GameObject Build(string json)
    {
        // A null or empty string yields an empty team, so the group has no children; absent JSON
        // keys leave the lists at their empty initial values.
        Team team = string.IsNullOrEmpty(json) ? new Team() : JsonConvert.DeserializeObject<Team>(json);
        var group = new GameObject("ArenaOpponents");
        for (int i = 0; i < team.actors.Count; i++)
        {
            ActorStat actor = team.actors[i];
            var go = new GameObject(actor.id, typeof(SpriteRenderer));
            go.transform.SetParent(group.transform);
            // Units are spaced 1.2 apart going down from 1.8; e.g. the third actor (i = 2) sits at
            // y = -0.6.
            go.transform.localPosition = new Vector3(0f, 1.8f - i * 1.2f, 0f);
            var battler = go.AddComponent<Battler>();
            battler.id = actor.id;
            battler.battlerTeam = BattlerTeam.Enemy;
            battler.actorStat = actor;
            // When no vehicle id matches, tankStat stays null and the actor fights on foot with no
            // vehicle child.
            battler.tankStat = team.tanks.Find(t => t.id == actor.tankId);
            if (battler.tankStat == null) continue;
            var tank = new GameObject("TankInstance");
            tank.transform.SetParent(go.transform);
            tank.transform.localPosition = Vector3.zero;
            // Only the tank_ltcj chassis gets a ThunderBattleFrame; every other vehicle gets a
            // bare child object.
            if (battler.tankStat.dipanId == "tank_ltcj") tank.AddComponent<ThunderBattleFrame>();
        }
        return group;
    }
}
