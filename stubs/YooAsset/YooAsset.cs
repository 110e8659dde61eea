// Stand-in for the YooAsset package (not available here): a small working replacement of the members AssetService calls.
// Remote root, read through the package's IRemoteServices (main URL, then fallback; a file:// URL or a plain path reads that file):
//   <package>.version              the version text
//   <package>_<version>.json       manifest: {"files":[{"name":"hero.bundle","size":123,"assets":["Hero","HeroIcon"]}]}
//   the files the manifest lists
// Built-in folder (default StreamingAssets/yoo/<package>): BuildinCatalog.bytes = {"files":["hero.bundle"]}, the files shipped in the build.
// Cache (default persistentDataPath/yoo/<package>): the downloaded files.
// Operations advance once a frame from a driver object, from the frame after they are asked; a remote read waits up to its timeout.
// Assets of listed locations load as blank placeholders named by the location (a GameObject one is an empty scene object),
// except a GameObject whose bundle (built in, else cached) is a JSON object {"<asset>":{prefab JSON},..}: with the prefab JSON
// in the form Resources reads (stubs/UnityEngine/Resources.cs) it is built from that as an inert prefab (art stays blank).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace YooAsset
{
    public enum EOperationStatus
    {
        None,
        Processing,
        Succeed,
        Failed
    }

    public interface ILogger
    {
        void Log(string message);
        void Warning(string message);
        void Error(string message);
        void Exception(Exception exception);
    }

    public interface IRemoteServices
    {
        string GetRemoteMainURL(string fileName);
        string GetRemoteFallbackURL(string fileName);
    }

    public interface IDecryptionServices
    {
    }

    public class FileSystemParameters
    {
        internal string PackageRoot;
        internal IRemoteServices RemoteServices;

        /// <summary>
        /// Both factories drop the decryption services argument, unlike YooAsset, which keeps it to
        /// decrypt bundles as they load.
        /// </summary>
        public static FileSystemParameters CreateDefaultBuildinFileSystemParameters(IDecryptionServices decryptionServices = null, string packageRoot = null)
        {
            return new FileSystemParameters { PackageRoot = packageRoot };
        }

        public static FileSystemParameters CreateDefaultCacheFileSystemParameters(IRemoteServices remoteServices, IDecryptionServices decryptionServices = null, string packageRoot = null)
        {
            return new FileSystemParameters { PackageRoot = packageRoot, RemoteServices = remoteServices };
        }
    }

    public abstract class InitializeParameters
    {
    }

    public class HostPlayModeParameters : InitializeParameters
    {
        public FileSystemParameters BuildinFileSystemParameters;
        public FileSystemParameters CacheFileSystemParameters;
    }

    // JSON names match these case-insensitively ("files", "name", "size", "assets").
    internal sealed class PackageManifest
    {
        public List<ManifestFile> Files { get; set; }
    }

    internal sealed class ManifestFile
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public List<string> Assets { get; set; }
    }

    internal sealed class BuildinCatalog
    {
        public List<string> Files { get; set; }
    }

    public abstract class AsyncOperationBase
    {
        public EOperationStatus Status { get; protected set; }
        public string Error { get; protected set; }

        // Called once a frame while Processing.
        internal abstract void Update();

        internal void Start()
        {
            Status = EOperationStatus.Processing;
            YooAssets.AddOperation(this);
        }

        internal void Finish(string error)
        {
            Error = error;
            Status = error == null ? EOperationStatus.Succeed : EOperationStatus.Failed;
        }

        // A remote file's text, waited for up to timeout seconds; null once a failure or the timeout finished the operation.
        internal string ReadRemoteText(ResourcePackage package, string fileName, int timeout)
        {
            // The wait blocks the calling frame until the read ends or the timeout passes, unlike
            // YooAsset, whose request runs in the background across frames.
            Task<string> read = Task.Run(() => new StreamReader(new MemoryStream(package.ReadRemote(fileName))).ReadToEnd());
            try
            {
                if (read.Wait(TimeSpan.FromSeconds(timeout))) return read.Result;
                Finish("Request timeout : " + fileName);
            }
            catch (AggregateException e)
            {
                Finish(e.GetBaseException().Message);
            }
            return null;
        }
    }

    public sealed class InitializationOperation : AsyncOperationBase
    {
        readonly ResourcePackage package;
        readonly HostPlayModeParameters parameters;

        internal InitializationOperation(ResourcePackage package, HostPlayModeParameters parameters)
        {
            this.package = package;
            this.parameters = parameters;
            Start();
        }

        internal override void Update()
        {
            try
            {
                package.Initialize(parameters);
                Finish(null);
            }
            catch (Exception e)
            {
                Finish(e.Message);
            }
            package.InitializeStatus = Status;
        }
    }

    public sealed class RequestPackageVersionOperation : AsyncOperationBase
    {
        readonly ResourcePackage package;
        readonly int timeout;

        public string PackageVersion { get; internal set; }

        internal RequestPackageVersionOperation(ResourcePackage package, int timeout)
        {
            this.package = package;
            this.timeout = timeout;
            Start();
        }

        internal override void Update()
        {
            string fileName = package.PackageName + ".version";
            string text = ReadRemoteText(package, fileName, timeout);
            if (text == null) return;
            PackageVersion = text.Trim();
            Finish(PackageVersion.Length > 0 ? null : "Package version is empty : " + fileName);
        }
    }

    public sealed class UpdatePackageManifestOperation : AsyncOperationBase
    {
        readonly ResourcePackage package;
        readonly string packageVersion;
        readonly int timeout;

        internal UpdatePackageManifestOperation(ResourcePackage package, string packageVersion, int timeout)
        {
            this.package = package;
            this.packageVersion = packageVersion;
            this.timeout = timeout;
            Start();
        }

        internal override void Update()
        {
            string fileName = package.PackageName + "_" + packageVersion + ".json";
            string text = ReadRemoteText(package, fileName, timeout);
            if (text == null) return;
            PackageManifest manifest = JsonConvert.DeserializeObject<PackageManifest>(text);
            if (manifest?.Files == null) throw new InvalidDataException("Invalid package manifest : " + fileName);
            package.SetManifest(manifest);
            Finish(null);
        }
    }

    public sealed class DestroyOperation : AsyncOperationBase
    {
        readonly ResourcePackage package;

        internal DestroyOperation(ResourcePackage package)
        {
            this.package = package;
            Start();
        }

        /// <summary>
        /// Destroying here only clears the manifest and the status, and placeholders already loaded
        /// stay alive, unlike YooAsset, whose destroy also unloads the package's loaded assets.
        /// </summary>
        internal override void Update()
        {
            package.SetManifest(null);
            package.InitializeStatus = EOperationStatus.None;
            Finish(null);
        }
    }

    public abstract class DownloaderOperation : AsyncOperationBase
    {
        readonly ResourcePackage package;
        readonly List<ManifestFile> files;
        readonly int downloadingMaxNumber;
        readonly int failedTryAgain;
        int triesLeft;
        int next;

        public int TotalDownloadCount { get; protected set; }
        public long TotalDownloadBytes { get; protected set; }
        public long CurrentDownloadBytes { get; protected set; }

        internal DownloaderOperation(ResourcePackage package, List<ManifestFile> files, int downloadingMaxNumber, int failedTryAgain)
        {
            this.package = package;
            this.files = files;
            this.downloadingMaxNumber = downloadingMaxNumber;
            this.failedTryAgain = triesLeft = failedTryAgain;
            TotalDownloadCount = files.Count;
            TotalDownloadBytes = files.Sum(f => f.Size);
        }

        public void BeginDownload()
        {
            if (Status == EOperationStatus.None) Start();
        }

        // Up to downloadingMaxNumber files a frame into the cache; a failed file is tried again next frame, failedTryAgain times.
        internal override void Update()
        {
            for (int i = 0; i < downloadingMaxNumber && next < files.Count; i++)
            {
                ManifestFile file = files[next];
                try
                {
                    // Each file is read whole within the frame and checked only by its size,
                    // unlike YooAsset, which downloads in the background and also verifies each
                    // file's hash.
                    byte[] data = package.ReadRemote(file.Name);
                    if (data.Length != file.Size) throw new InvalidDataException(file.Name + " has " + data.Length + " bytes, the manifest says " + file.Size);
                    File.WriteAllBytes(package.CachePath(file.Name), data);
                }
                catch (Exception e)
                {
                    if (triesLeft-- <= 0) Finish("Download failed : " + e.Message);
                    return;
                }
                triesLeft = failedTryAgain;
                CurrentDownloadBytes += file.Size;
                next++;
            }
            if (next == files.Count) Finish(null);
        }
    }

    public sealed class ResourceDownloaderOperation : DownloaderOperation
    {
        internal ResourceDownloaderOperation(ResourcePackage package, List<ManifestFile> files, int downloadingMaxNumber, int failedTryAgain)
            : base(package, files, downloadingMaxNumber, failedTryAgain)
        {
        }
    }

    // Completes an async load on the frame after it was asked.
    internal sealed class LoadAssetOperation : AsyncOperationBase
    {
        readonly ResourcePackage package;
        readonly AssetHandle handle;
        readonly string location;
        readonly Type type;

        internal LoadAssetOperation(ResourcePackage package, AssetHandle handle, string location, Type type)
        {
            this.package = package;
            this.handle = handle;
            this.location = location;
            this.type = type;
            Start();
        }

        internal override void Update()
        {
            Finish(null);
            package.Load(handle, location, type);
            handle.InvokeCompleted();
        }
    }

    public abstract class HandleBase
    {
        internal UnityEngine.Object asset;

        public EOperationStatus Status { get; internal set; }
        public string LastError { get; internal set; }

        // The handle lets go of its object; the object itself stays.
        public void Release()
        {
            asset = null;
        }
    }

    public sealed class AssetHandle : HandleBase
    {
        public UnityEngine.Object AssetObject { get { return asset; } }

        /// <summary>
        /// A handler added after the load has finished is never called in this stub, and a handle
        /// from LoadAssetSync never raises Completed, unlike YooAsset, which calls the handler at
        /// once for a finished handle.
        /// </summary>
        public event Action<AssetHandle> Completed;

        internal void InvokeCompleted()
        {
            Completed?.Invoke(this);
        }
    }

    public class ResourcePackage
    {
        internal readonly string PackageName;
        IRemoteServices remote;
        string cacheRoot;
        string buildinRoot;
        HashSet<string> buildinFiles;
        PackageManifest manifest;
        HashSet<string> locations;
        readonly Dictionary<string, UnityEngine.Object> placeholders = new Dictionary<string, UnityEngine.Object>();

        public EOperationStatus InitializeStatus { get; internal set; }

        internal ResourcePackage(string packageName)
        {
            PackageName = packageName;
        }

        public InitializationOperation InitializeAsync(InitializeParameters parameters)
        {
            // Any parameters other than HostPlayModeParameters throw InvalidCastException in this
            // stub, unlike YooAsset, which also accepts its offline, web and editor simulation
            // modes.
            return new InitializationOperation(this, (HostPlayModeParameters)parameters);
        }

        // appendTimeTicks only defeats web caches; a file read has none.
        public RequestPackageVersionOperation RequestPackageVersionAsync(bool appendTimeTicks = true, int timeout = 60)
        {
            return new RequestPackageVersionOperation(this, timeout);
        }

        public UpdatePackageManifestOperation UpdatePackageManifestAsync(string packageVersion, int timeout = 60)
        {
            return new UpdatePackageManifestOperation(this, packageVersion, timeout);
        }

        // The manifest's files that neither the cache (same size) nor the built-in folder holds.
        public ResourceDownloaderOperation CreateResourceDownloader(int downloadingMaxNumber, int failedTryAgain)
        {
            List<ManifestFile> missing = manifest.Files.Where(f =>
            {
                FileInfo cached = new FileInfo(CachePath(f.Name));
                return !buildinFiles.Contains(f.Name) && !(cached.Exists && cached.Length == f.Size);
            }).ToList();
            return new ResourceDownloaderOperation(this, missing, downloadingMaxNumber, failedTryAgain);
        }

        public DestroyOperation DestroyAsync()
        {
            return new DestroyOperation(this);
        }

        public bool CheckLocationValid(string location)
        {
            if (locations == null) throw new InvalidOperationException("Package " + PackageName + " has no active manifest");
            return location != null && locations.Contains(location);
        }

        public AssetHandle LoadAssetSync<TObject>(string location) where TObject : UnityEngine.Object
        {
            AssetHandle handle = new AssetHandle();
            Load(handle, location, typeof(TObject));
            return handle;
        }

        /// <summary>
        /// The priority argument is ignored in this stub, unlike YooAsset, which uses it to order
        /// pending loads.
        /// </summary>
        public AssetHandle LoadAssetAsync<TObject>(string location, uint priority = 0) where TObject : UnityEngine.Object
        {
            AssetHandle handle = new AssetHandle { Status = EOperationStatus.Processing };
            new LoadAssetOperation(this, handle, location, typeof(TObject));
            return handle;
        }

        internal void Initialize(HostPlayModeParameters parameters)
        {
            FileSystemParameters cache = parameters.CacheFileSystemParameters;
            remote = cache.RemoteServices;
            cacheRoot = cache.PackageRoot ?? Path.Combine(Application.persistentDataPath, "yoo", PackageName);
            Directory.CreateDirectory(cacheRoot);
            buildinFiles = new HashSet<string>();
            if (parameters.BuildinFileSystemParameters == null) return;
            buildinRoot = parameters.BuildinFileSystemParameters.PackageRoot ?? Path.Combine(Application.streamingAssetsPath, "yoo", PackageName);
            string catalogFile = Path.Combine(buildinRoot, "BuildinCatalog.bytes");
            BuildinCatalog catalog;
            try
            {
                catalog = JsonConvert.DeserializeObject<BuildinCatalog>(File.ReadAllText(catalogFile));
            }
            catch (Exception e)
            {
                throw new InvalidDataException("Invalid buildin catalog " + catalogFile + " : " + e.Message);
            }
            if (catalog?.Files == null) throw new InvalidDataException("Invalid buildin catalog " + catalogFile + " : no file list");
            buildinFiles.UnionWith(catalog.Files);
        }

        internal void SetManifest(PackageManifest value)
        {
            manifest = value;
            locations = value == null ? null : new HashSet<string>(value.Files.Where(f => f.Assets != null).SelectMany(f => f.Assets));
        }

        internal string CachePath(string fileName)
        {
            return Path.Combine(cacheRoot, fileName);
        }

        // Main URL, then the fallback URL.
        internal byte[] ReadRemote(string fileName)
        {
            try
            {
                return ReadUrl(remote.GetRemoteMainURL(fileName));
            }
            catch (Exception)
            {
                return ReadUrl(remote.GetRemoteFallbackURL(fileName));
            }
        }

        static byte[] ReadUrl(string url)
        {
            return File.ReadAllBytes(url.StartsWith("file://") ? new Uri(url).LocalPath : url);
        }

        internal void Load(AssetHandle handle, string location, Type type)
        {
            if (locations == null || location == null || !locations.Contains(location))
            {
                handle.LastError = "Not found location : " + location;
                handle.Status = EOperationStatus.Failed;
                return;
            }
            handle.asset = Placeholder(location, type);
            handle.Status = EOperationStatus.Succeed;
        }

        // A blank object of the asked type named by the location; the same one while it lives.
        UnityEngine.Object Placeholder(string location, Type type)
        {
            string key = type.FullName + ":" + location;
            UnityEngine.Object asset;
            if (placeholders.TryGetValue(key, out asset) && asset != null) return asset;
            if (type == typeof(GameObject)) asset = Prefab(location) ?? new GameObject(location);
            else if (type == typeof(Sprite)) asset = Sprite.Create(new Texture2D(1, 1) { name = location }, new Rect(0f, 0f, 1f, 1f), Vector2.zero, 100f, 0, SpriteMeshType.FullRect, new Vector4());
            else asset = (UnityEngine.Object)Activator.CreateInstance(type, true);
            asset.name = location;
            placeholders[key] = asset;
            return asset;
        }

        // The location's prefab from its bundle's JSON; null when the bundle is not JSON or does not hold it.
        GameObject Prefab(string location)
        {
            string file = manifest.Files.First(f => f.Assets != null && f.Assets.Contains(location)).Name;
            string path = buildinFiles.Contains(file) ? Path.Combine(buildinRoot, file) : CachePath(file);
            JObject bundle;
            try
            {
                bundle = JObject.Parse(File.ReadAllText(path));
            }
            catch (JsonReaderException)
            {
                return null;
            }
            return bundle[location] is JObject prefab ? Resources.BuildPrefab(prefab, location) : null;
        }
    }

    public static class YooAssets
    {
        static readonly Dictionary<string, ResourcePackage> packages = new Dictionary<string, ResourcePackage>();
        static readonly List<AsyncOperationBase> operations = new List<AsyncOperationBase>();
        static OperationDriver driver;

        public static bool Initialized { get; private set; }

        /// <summary>
        /// The logger is ignored in this stub, unlike YooAsset, which sends its log output through
        /// the logger it is given.
        /// </summary>
        public static void Initialize(ILogger logger = null)
        {
            Initialized = true;
        }

        public static ResourcePackage TryGetPackage(string packageName)
        {
            ResourcePackage package;
            return packages.TryGetValue(packageName, out package) ? package : null;
        }

        public static ResourcePackage CreatePackage(string packageName)
        {
            if (packages.ContainsKey(packageName)) throw new InvalidOperationException("Package " + packageName + " already existed");
            return packages[packageName] = new ResourcePackage(packageName);
        }

        // As YooAsset: only a package that is not initialized (or was destroyed) can be removed.
        public static bool RemovePackage(ResourcePackage package)
        {
            return package.InitializeStatus == EOperationStatus.None && packages.Remove(package.PackageName);
        }

        internal static void AddOperation(AsyncOperationBase operation)
        {
            if (driver == null) driver = new GameObject("[YooAssets]").AddComponent<OperationDriver>();
            operations.Add(operation);
        }

        internal static void UpdateOperations()
        {
            foreach (AsyncOperationBase operation in operations.ToList())
            {
                try
                {
                    operation.Update();
                }
                catch (Exception e)
                {
                    operation.Finish(e.Message);
                }
            }
            operations.RemoveAll(o => o.Status != EOperationStatus.Processing);
        }
    }

    // Advances the running operations once a frame, as YooAsset's own driver object does.
    internal sealed class OperationDriver : MonoBehaviour
    {
        void Update()
        {
            YooAssets.UpdateOperations();
        }
    }
}
