// The host's part: the Battle scene's objects, built in code as the engine's scene file would hold them.
// Everything hangs under one root "Battle"; the enemy group is the one BattleParam names.
using UnityEngine;
using UnityEngine.UI;

public static class BattleScene
{
    /// <summary>
    /// Everything hangs under the one Battle root and is built top-down, so each piece exists
    /// before anything that refers to it. ExampleScene.Register hooks Build to SceneID.Battle.
    /// </summary>
    public static void Build()
    {
        GameObject root = new GameObject("Battle");

        Camera camera = Child("BattleCamera", root.transform).AddComponent<Camera>();

        // The canvas is created with a RectTransform from the start, so the panels below sit under
        // a UI transform.
        GameObject canvas = new GameObject("BattleCanvas", typeof(RectTransform));
        canvas.transform.SetParent(root.transform);
        canvas.AddComponent<Canvas>();
        // This Image is the one handed to the manager as battleCanvas further down.
        Image canvasImage = canvas.AddComponent<Image>();
        canvas.AddComponent<BattleCanvasManager>();
        // 面板先在激活状态下挂上（Awake 登记单例），再收起来等战斗打开
        Child("BattleMenuPanel", canvas.transform).AddComponent<BattleMenuPanel>().gameObject.SetActive(false);
        Child("BattleTargetPanel", canvas.transform).AddComponent<BattleTargetPanel>().gameObject.SetActive(false);
        Child("BattleMsgPanel", canvas.transform).AddComponent<BattleMsgPanel>().gameObject.SetActive(false);

        GameObject se = Child("BattleSEManager", root.transform);
        se.AddComponent<AudioSource>();
        se.AddComponent<BattleSEManager>();

        GameObject battlers = Child("Battlers", root.transform);
        GameObject playerGroup = Child("PlayerGroup", battlers.transform);
        // Four fixed player slots, Player0 to Player3, each with a sprite and a Battler.
        for (int i = 0; i < 4; i++)
        {
            GameObject slot = Child("Player" + i, playerGroup.transform);
            slot.AddComponent<SpriteRenderer>();
            slot.AddComponent<Battler>();
        }
        Vector3 enemyGroupPos = new Vector3(-3f, 0f, 0f);
        // The enemy group is whatever prefab BattleParam holds when the scene is built, so it must
        // be set before SceneID.Battle is loaded.
        GameObject enemyGroup = Object.Instantiate(BattleParam.enemyGroupPrefab, battlers.transform);
        enemyGroup.name = "EnemyGroup";
        // The same vector goes to the manager as enemyGroupPos, so both agree on where the group
        // stands.
        enemyGroup.transform.localPosition = enemyGroupPos;

        // The empty-hand attack has only a hit animation; atkAnim and atkSE stay unset. The
        // manager gets it as playerEmptyAction.
        Action_Attack emptyHand = Child("EmptyHand", root.transform).AddComponent<Action_Attack>();
        emptyHand.defAnim = Resources.Load<GameObject>("Prefab/Anim/Hit");

        // The manager is added last and wired by hand to the canvas image, camera, battlers root
        // and empty-hand action built above.
        BattleManager manager = Child("BattleManager", root.transform).AddComponent<BattleManager>();
        manager.battleCanvas = canvasImage;
        manager.battleCamera = camera;
        manager.battlerParent = battlers;
        manager.enemyGroupPos = enemyGroupPos;
        manager.playerEmptyAction = emptyHand;
    }

    static GameObject Child(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }
}
