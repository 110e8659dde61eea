/*
 * Builds a fake remote package under a temp root: a version file, a manifest listing two bundles
 * with their byte sizes and asset names, and the bundle files themselves. It also points the
 * streaming, persistent and patch-root paths there. RunUpdate starts AssetService.RunUpdate as a
 * coroutine on a throwaway component and pumps EngineLoop until the finish event fires, which
 * exercises the built-in catalog, the CDN-only fallback, manifest failures and later loads.
 * Construction and Dispose both destroy the asset package and clear AssetService's Ready and
 * Package, so each test starts from a fresh launch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HunterRes;
using UnityEngine;
using YooAsset;
using Xunit;

// The resource update from a local remote root and the loads after it, driven by the frame loop.
public class HotResTests : IDisposable
{
    /// <summary>
    /// An empty component that only hosts the update coroutine.
    /// </summary>
    class Host : MonoBehaviour
    {
    }

    readonly string root = Path.Combine(Path.GetTempPath(), "hotres-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The original roots are kept so Dispose can restore them for later tests.
    /// </summary>
    readonly string resourcesRoot = Resources.Root;
    readonly string streaming = Application.streamingAssetsPath;
    readonly string persistent = Application.persistentDataPath;
    readonly List<string> logs = new List<string>();
    readonly List<long> progress = new List<long>();
    /// <summary>
    /// The remote folder mirrors the layout the updater fetches from: remote, then HunterGame, then
    /// the platform folder.
    /// </summary>
    string Remote => Path.Combine(root, "remote", "HunterGame", AssetService.PlatformFolder);
    string Persistent => Path.Combine(root, "persistent");

    public HotResTests()
    {
        ResetAssets();
        EngineLoop.Reset();
        Application.streamingAssetsPath = Path.Combine(root, "streaming");
        Application.persistentDataPath = Persistent;
        HunterNet.HotfixUpdater.PatchRoot = Path.Combine(root, "remote");
        Directory.CreateDirectory(Remote);
        File.WriteAllText(Path.Combine(Remote, "HunterGame.version"), "1.0.0\n");
        File.WriteAllText(Path.Combine(Remote, "HunterGame_1.0.0.json"),
            "{\"files\":[{\"name\":\"hero.bundle\",\"size\":9,\"assets\":[\"Hero\",\"HeroIcon\"]},{\"name\":\"boss.bundle\",\"size\":4,\"assets\":[\"Boss\"]}]}");
        File.WriteAllText(Path.Combine(Remote, "hero.bundle"), "hero-data");
        File.WriteAllText(Path.Combine(Remote, "boss.bundle"), "boss");
        Application.logMessageReceived += Watch;
    }

    public void Dispose()
    {
        Application.logMessageReceived -= Watch;
        ResetAssets();
        HunterNet.HotfixUpdater.PatchRoot = null;
        Resources.Root = resourcesRoot;
        Application.streamingAssetsPath = streaming;
        Application.persistentDataPath = persistent;
        // Removes the configs the HotRes test puts into the shared dictionary.
        DataUtil.enemyConfigDic.Remove("Slime");
        DataUtil.enemyConfigDic.Remove("Boss");
        if (Directory.Exists(root)) Directory.Delete(root, true);
    }

    void Watch(string text, string stack, LogType type) { logs.Add(text); }

    // The package is destroyed and unregistered, and AssetService forgets it, as at a fresh start.
    static void ResetAssets()
    {
        ResourcePackage package = YooAssets.TryGetPackage(AssetService.PackageName);
        if (package != null)
        {
            DestroyOperation destroy = package.DestroyAsync();
            // Destroying the package is asynchronous, so frames are pumped up to 10 times before
            // the package is removed from YooAssets.
            EngineLoop.RunUntil(() => destroy.Status == EOperationStatus.Succeed, 10);
            YooAssets.RemovePackage(package);
        }
        // Reflection resets the two static properties directly, because they are not set this way
        // through the service's normal calls.
        typeof(AssetService).GetProperty("Ready").SetValue(null, false);
        typeof(AssetService).GetProperty("Package").SetValue(null, null);
    }

    void WriteCatalog(string text)
    {
        // The built-in catalog sits under streaming/HunterGame and names the bundles that ship
        // with the build, which therefore are not downloaded.
        string folder = Path.Combine(Application.streamingAssetsPath, "HunterGame");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "BuildinCatalog.bytes"), text);
    }

    string[] CachedFiles()
    {
        // Only the file names are compared, sorted, so the checks do not depend on the cache's
        // folder layout or listing order.
        return Directory.GetFiles(Persistent, "*.bundle", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(n => n).ToArray();
    }

    (bool ok, string message) RunUpdate()
    {
        // A null value means the update has not reported yet.
        bool? ok = null;
        string message = null;
        Action<bool, string> finished = (o, m) => { ok = o; message = m; };
        Action<long, long> downloaded = (current, total) => progress.Add(current);
        AssetService.OnUpdateFinished += finished;
        AssetService.OnDownloadProgress += downloaded;
        try
        {
            new GameObject("host").AddComponent<Host>().StartCoroutine(AssetService.RunUpdate());
            // Pumps up to 600 frames; a run that never finishes fails here instead of hanging.
            Assert.True(EngineLoop.RunUntil(() => ok != null, 600));
        }
        finally
        {
            AssetService.OnUpdateFinished -= finished;
            AssetService.OnDownloadProgress -= downloaded;
        }
        return (ok.Value, message);
    }

    [Fact]
    public void FirstUpdateDownloadsWhatIsMissingAndSecondDownloadsNothing()
    {
        // The catalog lists boss.bundle as built in, so only hero.bundle should be fetched.
        WriteCatalog("{\"files\":[\"boss.bundle\"]}");
        var first = RunUpdate();
        Assert.Equal((true, "资源已就绪 v1.0.0"), first);
        Assert.True(AssetService.Ready);
        Assert.Equal("1.0.0", AssetService.PackageVersion);
        Assert.Equal(new[] { "hero.bundle" }, CachedFiles());   // boss.bundle ships in the build
        // Its 9 bytes round down to 0KB in the log.
        Assert.Contains("[Res] 发现 1 个更新包，0KB 开始下载...", logs);
        // The final progress value equals hero.bundle's 9 bytes.
        Assert.Equal(9L, progress.Last());

        progress.Clear();
        Assert.Equal((true, "资源已就绪 v1.0.0"), RunUpdate());
        // The second run finds everything cached and never raises a progress event.
        Assert.Empty(progress);
    }

    [Fact]
    public void BadBuildinCatalogFallsBackToCdnOnly()
    {
        // An unreadable catalog makes the update retry in CDN-only mode, which downloads both
        // bundles.
        WriteCatalog("not a catalog");
        Assert.Equal((true, "资源已就绪 v1.0.0"), RunUpdate());
        Assert.Contains(logs, l => l.Contains("内置资源初始化失败") && l.Contains("退回纯 CDN 模式重试"));
        Assert.Equal(new[] { "boss.bundle", "hero.bundle" }, CachedFiles());
    }

    [Fact]
    public void FailedManifestUpdateEndsWithTheFailure()
    {
        WriteCatalog("{\"files\":[]}");
        // Without the manifest, the update fails after one CDN-only retry; the message names the
        // missing file and loads return null.
        File.Delete(Path.Combine(Remote, "HunterGame_1.0.0.json"));
        var result = RunUpdate();
        Assert.False(result.ok);
        Assert.StartsWith("更新资源清单失败：", result.message);
        Assert.Contains("HunterGame_1.0.0.json", result.message);
        Assert.Contains(logs, l => l.Contains("纯 CDN 重试一次"));
        Assert.False(AssetService.Ready);
        Assert.Null(AssetService.LoadAssetSync<GameObject>("Hero"));
    }

    [Fact]
    public void FailedRetryAfterAnUpdateLeavesThePackageToBeInitializedAgain()
    {
        WriteCatalog("{\"files\":[]}");
        RunUpdate();
        string manifest = Path.Combine(Remote, "HunterGame_1.0.0.json");
        string cache = Path.Combine(Persistent, "yoo", "HunterGame");
        File.Move(manifest, manifest + ".away");
        Directory.Delete(cache, true);
        // Replacing the cache folder with a plain file blocks the cache from being created, so the
        // retry's initialization fails too.
        File.WriteAllText(cache, "");                  // the cache folder cannot be made: the CDN-only init fails
        Assert.False(RunUpdate().ok);
        Assert.False(AssetService.Ready);

        File.Delete(cache);
        // With both obstacles removed, a third run initializes the package again and succeeds.
        File.Move(manifest + ".away", manifest);
        Assert.Equal((true, "资源已就绪 v1.0.0"), RunUpdate());
    }

    [Fact]
    public void AbsentLocationLoadsNullAndIsReportedMissing()
    {
        RunUpdate();
        Assert.Null(AssetService.LoadAssetSync<GameObject>("Nope"));
        string error = null;
        AssetService.LoadAssetAsync<GameObject>("Nope", go => { }, e => error = e);
        // The error callback runs before LoadAssetAsync returns, so the error is already set here.
        Assert.Equal("资源不存在：Nope", error);

        Sprite icon = null;
        AssetService.LoadAssetAsync<Sprite>("HeroIcon", s => icon = s, e => error = e);
        Assert.Null(icon);   // completes on a later frame
        EngineLoop.Run(2);
        // A found asset arrives a couple of frames later, named after its location.
        Assert.Equal("HeroIcon", icon.name);
    }

    [Fact]
    public void HotResLooksInHotResourcesFirstThenInResources()
    {
        // Built-in Resources are redirected to a temp folder holding Slime's config and a Hero
        // prefab named BuiltinHero.
        Resources.Root = Path.Combine(root, "Resources");
        Directory.CreateDirectory(Path.Combine(Resources.Root, "Prefab", "EnemyConfig"));
        File.WriteAllText(Path.Combine(Resources.Root, "Prefab", "EnemyConfig", "Slime.json"),
            "{\"name\":\"Slime\",\"components\":[{\"type\":\"EnemyConfig\",\"fields\":{\"id\":\"Slime\",\"hpMax\":30}}]}");
        File.WriteAllText(Path.Combine(Resources.Root, "Prefab", "EnemyConfig", "Hero.json"), "{\"name\":\"BuiltinHero\"}");
        string boss = "{\"Boss\":{\"components\":[{\"type\":\"EnemyConfig\",\"fields\":{\"id\":\"Boss\",\"hpMax\":99}}]}}";
        File.WriteAllText(Path.Combine(Remote, "boss.bundle"), boss);   // a hot enemy config: its prefab JSON in the bundle
        string manifest = Path.Combine(Remote, "HunterGame_1.0.0.json");
        // The manifest's recorded size for boss.bundle is changed to the new content's length so
        // the download matches it.
        File.WriteAllText(manifest, File.ReadAllText(manifest).Replace("\"size\":4", "\"size\":" + boss.Length));
        RunUpdate();

        // The name Hero, not BuiltinHero, shows the hot bundle is searched before Resources.
        Assert.Equal("Hero", HotRes.LoadPrefab("Prefab/EnemyConfig", "Hero").name);
        Assert.True(HotRes.ExistsInHot("Hero"));
        Assert.False(HotRes.ExistsInHot("Slime"));
        EnemyConfig slime = HotRes.LoadEnemyConfig("Slime");
        Assert.Equal(30, slime.hpMax);
        // The config loaded from Resources is cached in the shared dictionary, and the same object
        // is returned.
        Assert.Same(slime, DataUtil.enemyConfigDic["Slime"]);
        Assert.Equal(99, HotRes.LoadEnemyConfig("Boss").hpMax);
    }
}
