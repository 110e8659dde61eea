/*
 * Keeps one shared YooAsset resource package for the game, run in host mode against the CDN root
 * shared with the patch updater. RunUpdate is the coroutine that must finish before any load. It
 * initialises the package with the built-in catalog plus CDN cache, and retries once CDN-only if
 * that fails. It then asks for the remote version, updates the manifest and downloads missing
 * files before setting Ready. Loaders return null or report an error while Ready is false or the
 * manifest rejects the location.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using YooAsset;

namespace HunterRes
{
    /// <summary>
    /// 【YooAsset 资源服务层】
    ///
    /// 客户端从资源服按版本增量下载资源（不打进安装包，包体小）。
    /// Host 模式：远端资源(下载目录) + 该包随包资源(StreamingAssets 内置，可免下载) + YooAsset 缓存(离线可用)。
    ///
    /// 资源地址 = <CdnRoot>/HunterGame/<平台目录>/...
    /// </summary>
    public static class AssetService
    {
        #region 配置（按游戏改这两处）
        /// <summary>
        /// Used as the YooAsset package name, as a path segment on the CDN and as the folder under
        /// StreamingAssets, so changing it moves all three.
        /// </summary>
        public const string PackageName = "HunterGame";
        /// <summary>资源根目录，Host 模式下作为远端下载端点</summary>
        public static string CdnRoot => HunterNet.HotfixUpdater.PatchRoot;  // 与热更同源，在根下自拼 /<pkg>/<平台>
        #endregion

        /// <summary>最近一次完成更新的清单版本号</summary>
        public static string PackageVersion { get; private set; } = "";

        /// <summary>
        /// Null until RunUpdate first runs, and null again after ReleaseResourcePackage succeeds,
        /// until the retry creates a new package.
        /// </summary>
        public static ResourcePackage Package { get; private set; }   // ResourcePackage 是类，引用类型
        /// <summary>
        /// Set true only at the end of a fully successful RunUpdate and cleared by
        /// ReleaseResourcePackage; every loader refuses to run while it is false.
        /// </summary>
        public static bool Ready { get; private set; }

        /// <summary>永久句柄：常驻引用的资源必须让句柄活到游戏结束；不释放就不会被卸载</summary>
        private static readonly List<object> KeepAliveHandles = new List<object>();

        /// <summary>
        /// Raised once per frame while files download and once more after the downloader stops, so
        /// listeners see the final byte counts; not raised when nothing needs downloading.
        /// </summary>
        public static event Action<long, long> OnDownloadProgress;   // (已下载字节, 总字节)
        /// <summary>
        /// Each exit of RunUpdate goes through Finish, so this is raised once per run, with true
        /// only on full success.
        /// </summary>
        public static event Action<bool, string> OnUpdateFinished;

        /// <summary>首包内置资源是否可用（StreamingAssets/HunterGame/BuildinCatalog.bytes 存在）</summary>
        public static bool BuildinAvailable
        {
            get
            {
                try
                {
                    // Any exception while building or checking the path counts as having no
                    // built-in assets. On Android the folder is inside the APK, where no file check
                    // reaches: its catalog is tried, and a failed init falls back to CDN only.
                    return Application.platform == RuntimePlatform.Android || File.Exists(Path.Combine(BuiltinPackagePath, "BuildinCatalog.bytes"));
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>内置资源包目录：StreamingAssets/HunterGame</summary>
        private static string BuiltinPackagePath => Path.Combine(Application.streamingAssetsPath, PackageName);

        #region 一键更新：初始化 → 拉清单 → 下载差异包（Host 模式，PC/本地可用）

        /// <summary>一键完成：初始化资源包 + 请求版本 + 更新清单 + 下载差异</summary>
        public static IEnumerator RunUpdate()
        {
            // Waits for the server address configuration before any URL below is built.
            yield return HunterNet.ServerAddressConfig.Prepare();

            InitializationOperation initOp;
            // Skipped when a previous run already succeeded; then only the version, manifest and
            // download steps repeat, against the existing package.
            if (!Ready)
            {
                if (!YooAssets.Initialized) YooAssets.Initialize();
                // Reuses a package already registered under this name, such as one left by an
                // earlier failed run; only a package that has not finished initialising goes
                // through init again.
                Package = YooAssets.TryGetPackage(PackageName);
                if (Package == null) Package = YooAssets.CreatePackage(PackageName);
                if (Package.InitializeStatus != EOperationStatus.Succeed)
                {
                    // 【双模式·内置优先】首包内置可用(StreamingAssets 下有构建产物) → 用 YooAsset
                    // 「内置 + CDN」双模式：内置目录命中直接加载；没内置的 → CDN 远端下载 + 本地缓存。
                    // 不可用 → 退回纯 CDN 模式(全部远端下载 + 缓存)。
                    FileSystemParameters buildinParams = BuildinAvailable
                        ? FileSystemParameters.CreateDefaultBuildinFileSystemParameters(null, BuiltinPackagePath) : null;
                    Debug.Log("[Res] 首包内置资源" + (BuildinAvailable ? "已启用（StreamingAssets/HunterGame/BuildinCatalog.bytes 命中）" : "未启用（全部走 CDN 下载 + 本地缓存）"));
                    Debug.Log("[Res] CDN 资源地址：" + CdnRoot + "/HunterGame/" + PlatformFolder + "（运行平台 " + Application.platform + "）");
                    var host = new HostPlayModeParameters
                    {
                        BuildinFileSystemParameters = buildinParams,
                        CacheFileSystemParameters = FileSystemParameters.CreateDefaultCacheFileSystemParameters(
                            new CdnServices(CdnRoot, PackageName), null)
                    };
                    initOp = Package.InitializeAsync(host);
                    while (IsRunning(initOp)) yield return null;
                    // The CDN-only retry happens only when the first attempt included the built-in
                    // directory; a CDN-only failure goes straight to the error check below.
                    if (initOp.Status != EOperationStatus.Succeed && buildinParams != null)
                    {
                        // 内置目录初始化失败 → 整包退回纯 CDN 模式再试一次
                        Debug.LogWarning("[Res] 内置资源初始化失败（" + initOp.Error + "）→ 自动退回纯 CDN 模式重试");
                        // 先销毁已经坏掉的包并把它从 YooAssets 登记里摘掉 —— 不摘的话 CreatePackage 会因为同名包已注册而失败
                        yield return ReleaseResourcePackage();
                        // A non-null Package here means the destroy or the unregister failed, so a
                        // same-name CreatePackage would fail; the run ends instead.
                        if (Package != null) { Finish(false, "资源包初始化失败：" + initOp.Error); yield break; }
                        Package = YooAssets.CreatePackage(PackageName);
                        var fallback = new HostPlayModeParameters
                        {
                            BuildinFileSystemParameters = null,
                            CacheFileSystemParameters = FileSystemParameters.CreateDefaultCacheFileSystemParameters(
                                new CdnServices(CdnRoot, PackageName), null)
                        };
                        initOp = Package.InitializeAsync(fallback);
                        while (IsRunning(initOp)) yield return null;
                    }
                    if (initOp.Status != EOperationStatus.Succeed)
                    {
                        Finish(false, "资源包初始化失败：" + initOp.Error);
                        yield break;
                    }
                }
            }

            // 2) 请求远端版本号（失败则结束本次更新）
            var verOp = Package.RequestPackageVersionAsync(false, 8);
            while (IsRunning(verOp)) yield return null;
            if (verOp.Status != EOperationStatus.Succeed)
            {
                Finish(false, "请求资源版本失败：" + verOp.Error);
                yield break;
            }
            // This version feeds the manifest update and is stored in PackageVersion only after
            // the downloads succeed.
            string remoteVersion = verOp.PackageVersion;

            // 3) 拉服务器清单并更新本地 Manifest
            var updOp = Package.UpdatePackageManifestAsync(remoteVersion, 8);
            while (IsRunning(updOp)) yield return null;

            // 清单更新失败且带有内置目录 → 去掉内置目录，纯 CDN 重试一次
            if (updOp.Status != EOperationStatus.Succeed && BuildinAvailable)
            {
                // The condition re-reads BuildinAvailable rather than reusing what init used. It
                // is true on Android, and true after a previous successful run with the catalog
                // present, so the retry can happen even when init had no built-in directory.
                Debug.LogWarning("[Res] 资源清单更新失败（" + updOp.Error + "）→ 去掉内置目录，纯 CDN 重试一次");
                yield return ReleaseResourcePackage(); // 不摘登记的话 CreatePackage 会因同名已登记而失败
                if (Package != null) { Finish(false, "更新资源清单失败：" + updOp.Error); yield break; }
                Package = YooAssets.CreatePackage(PackageName);
                var hostRetry = new HostPlayModeParameters
                {
                    BuildinFileSystemParameters = null,
                    CacheFileSystemParameters = FileSystemParameters.CreateDefaultCacheFileSystemParameters(
                        new CdnServices(CdnRoot, PackageName), null)
                };
                initOp = Package.InitializeAsync(hostRetry);
                while (IsRunning(initOp)) yield return null;
                // If the re-init or the new version request fails, updOp still holds the first
                // failed operation, so the check below reports the original manifest error.
                if (initOp.Status == EOperationStatus.Succeed)
                {
                    var verOp2 = Package.RequestPackageVersionAsync(false, 8);
                    while (IsRunning(verOp2)) yield return null;
                    if (verOp2.Status == EOperationStatus.Succeed)
                    {
                        remoteVersion = verOp2.PackageVersion;
                        updOp = Package.UpdatePackageManifestAsync(remoteVersion, 8);
                        while (IsRunning(updOp)) yield return null;
                    }
                }
            }

            if (updOp.Status != EOperationStatus.Succeed)
            {
                Finish(false, "更新资源清单失败：" + updOp.Error);
                yield break;
            }

            // 4) 创建下载器：只下载有更新/本地缺失的文件
            var downloader = Package.CreateResourceDownloader(4, 3);
            // Counts only files the manifest needs that are not already available locally; the
            // downloader was created with 4 concurrent downloads and 3 retries per failed file.
            int count = downloader.TotalDownloadCount;
            if (count > 0)
            {
                // Size is logged in whole kilobytes by integer division: 5,242,880 bytes shows as
                // 5120KB, and anything under 1024 bytes as 0KB.
                Debug.Log("[Res] 发现 " + count + " 个更新包，" + (downloader.TotalDownloadBytes / 1024) + "KB 开始下载...");
                downloader.BeginDownload();
                while (IsRunning(downloader))
                {
                    OnDownloadProgress?.Invoke(downloader.CurrentDownloadBytes, downloader.TotalDownloadBytes);
                    yield return null;
                }
                OnDownloadProgress?.Invoke(downloader.CurrentDownloadBytes, downloader.TotalDownloadBytes);
                if (downloader.Status != EOperationStatus.Succeed)
                {
                    Finish(false, "资源下载失败：" + downloader.Error);
                    yield break;
                }
            }

            // Version and Ready are set only here, after both the manifest and the downloads
            // succeeded, so a failed run leaves the previous PackageVersion in place.
            PackageVersion = remoteVersion;
            Ready = true;
            Finish(true, Ready ? "资源已就绪 v" + remoteVersion : "");
        }

        /// <summary>销毁并解绑当前资源包，给重建留一条干净的路</summary>
        private static IEnumerator ReleaseResourcePackage()
        {
            // Package must be non-null here. Package is set to null only when both the destroy and
            // the unregister succeed. The package is no longer ready until an update succeeds.
            Ready = false;
            // Called only after a failed init or manifest update; callers check Package afterwards
            // to learn whether the release went through.
            var destroy = Package.DestroyAsync();
            while (IsRunning(destroy)) yield return null;
            // 销毁成功才能摘登记 —— 不然同名包仍在 YooAssets 里，紧接着的 CreatePackage 会失败
            if (destroy.Status == EOperationStatus.Succeed && YooAssets.RemovePackage(Package))
                Package = null;
        }

        private static bool IsRunning(AsyncOperationBase op)
        {
            // None counts as running, so an operation YooAsset has not started yet is still
            // awaited instead of being read as finished.
            return op.Status == EOperationStatus.None || op.Status == EOperationStatus.Processing;
        }

        /// <summary>清单就绪后再问"这个地址在不在"。清单未就绪时 YooAsset 会抛异常，
        /// 这里返回 false 等同"资源包还没准备好，先按没有处理"。</summary>
        public static bool IsLocationValidSafe(string location)
        {
            // Also catches the NullReferenceException thrown when Package is null, which this
            // method does not check itself.
            try { return Package.CheckLocationValid(location); }
            catch (System.Exception ex)
            {
                Debug.LogWarning("[Res] 资源清单尚未就绪（" + location + "）：" + ex.GetType().Name + " → 按'暂时没有'处理（初始化/更新完成后会自动重试）");
                return false;
            }
        }

        /// <summary>
        /// Logs at info level even on failure, then raises OnUpdateFinished with the same text; on
        /// success that text ends with the version, e.g. "v1.2".
        /// </summary>
        private static void Finish(bool ok, string msg)
        {
            Debug.Log("[Res] " + msg);
            OnUpdateFinished?.Invoke(ok, msg);
        }

        // 远端文件服务（差异下载 + 缓存缺失时的运行时补下）。
        // 远端根 = <CdnRoot>/<pkg>/<平台目录>。
        private class CdnServices : IRemoteServices
        {
            private readonly string _baseUrl;
            public CdnServices(string cdnRoot, string packageName)
            {
                // With a root R on Android this yields R/HunterGame/Android; PlatformFolder is
                // read once, when the service is built.
                _baseUrl = cdnRoot + "/" + packageName + "/" + PlatformFolder; // CDN(同源于补丁域名)
            }
            // 主地址优先走首选公网地址；备用地址走另一组公网地址，没有则与主地址相同。
            public string GetRemoteMainURL(string fileName)
            {
                // Each file URL is whatever PreferredPublicUrl returns for the base, plus "/" and
                // the file name.
                return HunterNet.ServerConfig.PreferredPublicUrl(_baseUrl) + "/" + fileName;
            }
            public string GetRemoteFallbackURL(string fileName)
            {
                string main = GetRemoteMainURL(fileName);
                // When AlternatePublicUrl returns null the fallback equals the main URL, so
                // YooAsset's retry hits the same address.
                return HunterNet.ServerConfig.AlternatePublicUrl(main) ?? main;
            }
        }

        /// <summary>资源平台目录名：StandaloneWindows64/Android/iOS/StandaloneOSX</summary>
        public static string PlatformFolder
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.OSXPlayer:
                    case RuntimePlatform.OSXEditor:
                        return "StandaloneOSX";
                    case RuntimePlatform.WindowsPlayer:
                    case RuntimePlatform.WindowsEditor:
                        return "StandaloneWindows64";
                    case RuntimePlatform.Android:
                        return "Android";
                    case RuntimePlatform.IPhonePlayer:
                        return "iOS";
                    default:
                        // Any other platform, such as Linux, reads from the StandaloneWindows64
                        // folder.
                        return "StandaloneWindows64";
                }
            }
        }
        #endregion

        #region 读取
        /// <summary>同步读资源（小资源，加载走 YooAsset）；内部先经 IsLocationValidSafe() 校验存在性</summary>
        public static T LoadAssetSync<T>(string location) where T : UnityEngine.Object
        {
            // Returns null for every failure: not ready, unknown location, load exception, empty
            // asset or an asset that is not a T.
            if (!Ready || Package == null) return null;
            if (!IsLocationValidSafe(location)) return null;
            try
            {
                var h = Package.LoadAssetSync<T>(location);
                if (h != null && h.AssetObject != null)
                {
                    var r = h.AssetObject as T;
                    // The handle is released at once, so the returned object is not pinned;
                    // references that must outlive unloading should use LoadAssetPersistent.
                    h.Release();
                    return r;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("[Res] LoadAssetSync 失败 " + location + ": " + e.Message);
            }
            return null;
        }

        /// <summary>同步读资源且句柄永久保留（给常驻引用用：句柄不释放才不会被卸载）</summary>
        public static T LoadAssetPersistent<T>(string location) where T : UnityEngine.Object
        {
            if (!Ready || Package == null) return null;
            if (!IsLocationValidSafe(location)) return null;
            try
            {
                var h = Package.LoadAssetSync<T>(location);
                if (h != null && h.AssetObject != null)
                {
                    // Each call adds a new handle, even for a location already loaded, and this
                    // class never removes entries from the list.
                    KeepAliveHandles.Add(h);   // 进 list 永不释放，持有者拿到资源就一直活着
                    return h.AssetObject as T;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("[Res] LoadAssetPersistent 失败 " + location + ": " + e.Message);
            }
            return null;
        }

        /// <summary>异步读资源（加载走 YooAsset）：加载完成后释放句柄并回调资源对象</summary>
        public static void LoadAssetAsync<T>(string location, Action<T> onLoaded, Action<string> onError = null) where T : UnityEngine.Object
        {
            // Both early exits call onError synchronously, before this method returns, while a
            // real load reports later through Completed.
            if (!Ready || Package == null) { onError?.Invoke("资源系统未就绪（正在初始化/更新资源，稍后重试）"); return; }
            if (!IsLocationValidSafe(location)) { onError?.Invoke("资源不存在：" + location); return; }
            var h = Package.LoadAssetAsync<T>(location);
            // Completed runs on success and failure alike; each branch releases the handle before
            // calling back, so callers get the object and never a handle to manage.
            h.Completed += (AssetHandle handle) =>
            {
                if (handle.Status == EOperationStatus.Succeed && handle.AssetObject != null)
                {
                    var asset = handle.AssetObject as T;
                    handle.Release();
                    onLoaded?.Invoke(asset);
                }
                else
                {
                    // Falls back to a not-found message when YooAsset gives no error text.
                    string err = string.IsNullOrEmpty(handle.LastError) ? "资源不存在：" + location : handle.LastError;
                    handle.Release();
                    onError?.Invoke(err);
                }
            };
        }

        /// <summary>异步读 prefab 并实例化（有父节点则挂到父节点下，否则放到指定位置）</summary>
        public static void SpawnPrefabAsync(string location, Vector3 position, Transform parent, Action<GameObject> onDone, Action<string> onError = null)
        {
            LoadAssetAsync<GameObject>(location, (GameObject prefab) =>
            {
                // The prefab can still be null here when the loaded object is not a GameObject and
                // the cast yields null.
                if (prefab == null) { onError?.Invoke("资源为空：" + location); return; }
                GameObject go = UnityEngine.Object.Instantiate(prefab);
                // SetParent with worldPositionStays false keeps the prefab's local transform under
                // the parent and ignores position; without a parent the object is placed at
                // position in world space.
                if (parent != null) go.transform.SetParent(parent, false); else go.transform.position = position;
                onDone?.Invoke(go);
            }, onError);
        }
        #endregion
    }
}
