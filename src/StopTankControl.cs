/*
 * Holds only state: an actor list and a tank-id list, as fixed references whose contents can
 * change.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>停在地图上的战车（13 层，站上去按 A 上车）：记着谁下了哪辆车。</summary>
internal class StopTankControl : MonoBehaviour
{
    internal readonly List<ActorStat> riders = new List<ActorStat>();
    internal readonly List<string> tankIds = new List<string>();
}
