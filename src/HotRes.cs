/*
 * Loads prefabs, sprites and enemy configs by id, trying the hot-update AssetService first. When
 * AssetService returns null, it falls back to Resources.Load at builtinFolder + "/" + id.
 * keepAlive chooses LoadAssetPersistent over LoadAssetSync. LoadComponent and LoadSprite default
 * to persistent loading, while LoadPrefab defaults to sync. LoadEnemyConfig puts a cache in
 * DataUtil.enemyConfigDic in front of LoadComponent.
 */
using HunterRes;
using UnityEngine;

/// <summary>
/// 游戏侧「热更资源优先」统一入口。
///
/// 查找顺序：
/// 1. HunterRes 索引中的资源 ID；
/// 2. Resources.Load（兼容未打进索引的 ID）。
///
/// 玩法层应一律使用以下接口加载资源，避免直接写死
/// Resources.Load 从而错过热更覆盖。
/// </summary>
public static class HotRes
{
    public static bool HotReady => AssetService.Ready;

    /// <summary>加载预制（GameObject）。</summary>
    public static GameObject LoadPrefab(string builtinFolder, string id, bool keepAlive = false)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        GameObject go = keepAlive
            ? AssetService.LoadAssetPersistent<GameObject>(id)
            : AssetService.LoadAssetSync<GameObject>(id);
        if (go != null)
        {
            return go;
        }

        // Example: folder "Prefab/EnemyConfig" with id "e1", missing from the hot index, falls
        // back to loading "Prefab/EnemyConfig/e1".
        return Resources.Load<GameObject>(builtinFolder + "/" + id);
    }

    /// <summary>加载预制上的某个组件。</summary>
    public static T LoadComponent<T>(string builtinFolder, string id, bool keepAlive = true)
        where T : Component
    {
        GameObject prefab = LoadPrefab(builtinFolder, id, keepAlive);
        // Returns null both when no prefab is found and when the prefab has no T component.
        return prefab == null ? null : prefab.GetComponent<T>();
    }

    /// <summary>加载 Sprite 资源。</summary>
    public static Sprite LoadSprite(string builtinFolder, string id, bool keepAlive = true)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        Sprite sprite = keepAlive
            ? AssetService.LoadAssetPersistent<Sprite>(id)
            : AssetService.LoadAssetSync<Sprite>(id);
        if (sprite != null)
        {
            return sprite;
        }

        return Resources.Load<Sprite>(builtinFolder + "/" + id);
    }

    /// <summary>加载敌人配置（DataUtil 缓存中没有时）。</summary>
    public static EnemyConfig LoadEnemyConfig(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        EnemyConfig config;
        // A cached null entry is treated as a miss and loaded again.
        if (DataUtil.enemyConfigDic.TryGetValue(id, out config) && config != null)
        {
            return config;
        }

        config = LoadComponent<EnemyConfig>("Prefab/EnemyConfig", id);
        // Only successful loads are cached, so a missing id is searched for again on every call.
        if (config != null)
        {
            DataUtil.enemyConfigDic[id] = config;
        }
        return config;
    }

    /// <summary>热更资源中是否包含某个资源。</summary>
    public static bool ExistsInHot(string id)
    {
        // Short-circuits: the location check runs only for a non-empty id once AssetService is
        // ready.
        return !string.IsNullOrEmpty(id)
               && HotReady
               && AssetService.IsLocationValidSafe(id);
    }
}
