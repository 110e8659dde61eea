// Stand-in for the YooAsset package (not available here): the members AssetService calls; behaviour bodies come with a later issue.
using System;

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
        public static FileSystemParameters CreateDefaultBuildinFileSystemParameters(IDecryptionServices decryptionServices = null, string packageRoot = null)
        {
            throw new NotImplementedException();
        }

        public static FileSystemParameters CreateDefaultCacheFileSystemParameters(IRemoteServices remoteServices, IDecryptionServices decryptionServices = null, string packageRoot = null)
        {
            throw new NotImplementedException();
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

    public abstract class AsyncOperationBase
    {
        public EOperationStatus Status { get; protected set; }
        public string Error { get; protected set; }
    }

    public sealed class InitializationOperation : AsyncOperationBase
    {
    }

    public sealed class RequestPackageVersionOperation : AsyncOperationBase
    {
        public string PackageVersion { get; internal set; }
    }

    public sealed class UpdatePackageManifestOperation : AsyncOperationBase
    {
    }

    public sealed class DestroyOperation : AsyncOperationBase
    {
    }

    public abstract class DownloaderOperation : AsyncOperationBase
    {
        public int TotalDownloadCount { get; protected set; }
        public long TotalDownloadBytes { get; protected set; }
        public long CurrentDownloadBytes { get; protected set; }

        public void BeginDownload()
        {
            throw new NotImplementedException();
        }
    }

    public sealed class ResourceDownloaderOperation : DownloaderOperation
    {
    }

    public abstract class HandleBase
    {
        public EOperationStatus Status { get; internal set; }
        public string LastError { get; internal set; }

        public void Release()
        {
            throw new NotImplementedException();
        }
    }

    public sealed class AssetHandle : HandleBase
    {
        public UnityEngine.Object AssetObject { get; internal set; }

        public event Action<AssetHandle> Completed;
    }

    public class ResourcePackage
    {
        public EOperationStatus InitializeStatus { get; internal set; }

        public InitializationOperation InitializeAsync(InitializeParameters parameters)
        {
            throw new NotImplementedException();
        }

        public RequestPackageVersionOperation RequestPackageVersionAsync(bool appendTimeTicks = true, int timeout = 60)
        {
            throw new NotImplementedException();
        }

        public UpdatePackageManifestOperation UpdatePackageManifestAsync(string packageVersion, int timeout = 60)
        {
            throw new NotImplementedException();
        }

        public ResourceDownloaderOperation CreateResourceDownloader(int downloadingMaxNumber, int failedTryAgain)
        {
            throw new NotImplementedException();
        }

        public DestroyOperation DestroyAsync()
        {
            throw new NotImplementedException();
        }

        public bool CheckLocationValid(string location)
        {
            throw new NotImplementedException();
        }

        public AssetHandle LoadAssetSync<TObject>(string location) where TObject : UnityEngine.Object
        {
            throw new NotImplementedException();
        }

        public AssetHandle LoadAssetAsync<TObject>(string location, uint priority = 0) where TObject : UnityEngine.Object
        {
            throw new NotImplementedException();
        }
    }

    public static class YooAssets
    {
        public static bool Initialized { get; private set; }

        public static void Initialize(ILogger logger = null)
        {
            throw new NotImplementedException();
        }

        public static ResourcePackage TryGetPackage(string packageName)
        {
            throw new NotImplementedException();
        }

        public static ResourcePackage CreatePackage(string packageName)
        {
            throw new NotImplementedException();
        }

        public static bool RemovePackage(ResourcePackage package)
        {
            throw new NotImplementedException();
        }
    }
}
