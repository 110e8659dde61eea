/*
 * Holds the single active save in instance and writes it with BinaryFormatter. SaveToIndex writes
 * synchronously; in online mode, writes can run on a worker thread from a deep-copied snapshot.
 * Every write goes to a staging file that replaces the target only when complete. A shared
 * sequence counter, checked against localCommittedWrites, stops an older write from replacing a
 * newer one. Mail receipt batches defer saves on their opening thread until they are disposed or
 * completed asynchronously. Load, New or EnterOnlineCloud must set instance before Save does
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public class SaveManager
{
    /// <summary>
    /// When set, GetSaveFile returns the per-account file, and the background and batch write paths
    /// are enabled.
    /// </summary>
    internal static bool OnlineMode;                // ZHANDOU: 联网模式（BinaryFormatter 二进制存档）
    internal static long OnlineAccountId;
    /// <summary>
    /// Zero means no owner, so SaveBelongsToCurrentAccount is false and online background writes
    /// and mail batches are refused.
    /// </summary>
    internal static long SaveOwnerAccountId;

    /// <summary>
    /// Example: account 42 gives persistentDataPath + "/DataOnline_42.save".
    /// </summary>
    private static string GetOnlineSaveFile() =>
        Application.persistentDataPath + "/DataOnline_" + OnlineAccountId + ".save";

    internal static void BindOnlineAccount(long accountId)
    {
        // Switching accounts drops the loaded save and its owner, so nothing loaded for the old
        // account is written into the new account's file.
        if (OnlineAccountId == accountId) return;
        OnlineAccountId = accountId;
        SaveOwnerAccountId = 0;
        instance = null;
    }

    internal static bool SaveBelongsToCurrentAccount()
    {
        if (HunterArenaPreview.SkipSave) return false;
        // Both conditions are needed: a bound account and a save taken over for that same account.
        return OnlineAccountId > 0 && SaveOwnerAccountId == OnlineAccountId;
    }
    /// <summary>联网下用服务端云档覆盖当前进度</summary> // ZHANDOU:
    internal static void EnterOnlineCloud(SavePlayer sp)
    {
        // OnlineMode is set before anything else, and the save is clamped and normalized before it
        // becomes current. Ownership is recorded last.
        OnlineMode = true;
        RuntimeTuning.ClampSaveToMaxLevel(sp);
        ActorStrengthRules.NormalizeSave(sp);
        // Index -1 never reaches the slot files because OnlineMode routes GetSaveFile to the
        // online file.
        instance = new SaveManager(-1);
        instance.savePlayer = sp;
        SaveOwnerAccountId = OnlineAccountId;
    }
    public SaveManager(int saveIndex)
    {
        this.saveIndex = saveIndex;
    }

    /// <summary>当前存档数据；尚未加载存档时为 null。</summary>
    internal static SavePlayer GetSavePlayer()
    {
        return instance == null ? null : instance.savePlayer;
    }
    internal int saveIndex;
    private static string GetSaveFile(int saveIndex)
    {
        // Precedence: the local test path applies only offline, then the online file, then slots 0
        // to 2. Any other index, including -1, maps to Data.save.
        if (HunterNet.WorldBoss.WorldBossLocalTest.Active && !OnlineMode)
        {
            Directory.CreateDirectory(HunterNet.WorldBoss.WorldBossLocalTest.DirectoryPath);
            return HunterNet.WorldBoss.WorldBossLocalTest.SavePath(saveIndex);
        }
        if (OnlineMode) return GetOnlineSaveFile(); // ZHANDOU: 联网独立存档文件
        string file = Application.dataPath + "/Data.save";
        string file1 = Application.dataPath + "/Data1.save";
        string file2 = Application.dataPath + "/Data2.save";
        if (saveIndex == 0)
        {
            return file;
        }
        else if (saveIndex == 1)
        {
            return file1;
        }
        else if (saveIndex == 2)
        {
            return file2;
        }
        else
        {
            return file;
        }
    }
    /// <summary>
    /// Each new SaveManager starts with an empty SavePlayer until Load or EnterOnlineCloud replaces
    /// it.
    /// </summary>
    internal SavePlayer savePlayer = new SavePlayer();
    public static SaveManager instance;
    /// <summary>
    /// Incremented for every write attempt across the sync, online and mail paths. Higher numbers
    /// are newer.
    /// </summary>
    private static long localWriteSequence;
    /// <summary>
    /// At most one online background job runs at a time; it is cleared when that job finishes.
    /// </summary>
    private static OnlineLocalWriteJob onlineLocalWrite;
    internal static int LocalPhysicalWrites;
    internal static double LocalPhysicalWriteMs;
    /// <summary>
    /// Maps each path to the highest sequence committed there. Background completions skip the
    /// replace when a newer sequence is already recorded.
    /// </summary>
    private static readonly Dictionary<string, long> localCommittedWrites =
        new Dictionary<string, long>();
    /// <summary>
    /// The innermost open batch; each batch links to the one it was opened inside through previous.
    /// </summary>
    private static MailReceiptWriteBatch mailReceiptWriteBatch;

    // Deep copy of the save graph for background writes. Lists, dictionaries
    // and arrays are copied directly; object.MemberwiseClone is only reached
    // through reflection for the known save types.
    private sealed class LocalWriteSnapshot
    {
        /// <summary>
        /// Keyed by reference identity. An object reachable twice, or through a cycle, is copied
        /// once and stays shared in the copy.
        /// </summary>
        private readonly Dictionary<object, object> copies =
            new Dictionary<object, object>(new ReferenceComparer());
        internal object Copy(object source)
        {
            // Strings are immutable and value types are copied by value, so both are returned as
            // they are.
            if (source == null || source is string || source.GetType().IsValueType) return source;
            object reused;
            // Returning the registered copy is what keeps shared references shared and makes
            // cycles terminate.
            if (copies.TryGetValue(source, out reused)) return reused;
            var type = source.GetType();
            // Lists of save types go through List<T>, which registers the new list before copying
            // elements.
            var items = source as List<ItemInstance>;
            if (items != null) return List(items);
            var actors = source as List<ActorStat>;
            if (actors != null) return List(actors);
            var tanks = source as List<TankStat>;
            if (tanks != null) return List(tanks);
            var skills = source as List<SkillInstance>;
            if (skills != null) return List(skills);
            var tasks = source as List<TaskInstance>;
            if (tasks != null) return List(tasks);
            var taskItems = source as List<TaskItemInstance>;
            if (taskItems != null) return List(taskItems);
            var wanted = source as List<WantedRecord>;
            if (wanted != null) return List(wanted);
            var strings = source as List<string>;
            if (strings != null)
            {
                // Lists of strings or ints need only a shallow copy because their elements cannot
                // be mutated through the copy.
                var copy = new List<string>(strings);
                copies.Add(source, copy);
                return copy;
            }
            var ints = source as List<int>;
            if (ints != null)
            {
                var copy = new List<int>(ints);
                copies.Add(source, copy);
                return copy;
            }
            var stringMap = source as Dictionary<string, string>;
            if (stringMap != null)
            {
                // The source comparer is kept, so key matching in the copy behaves like the
                // original.
                var copy = new Dictionary<string, string>(stringMap, stringMap.Comparer);
                copies.Add(source, copy);
                return copy;
            }
            var intMap = source as Dictionary<string, int>;
            if (intMap != null)
            {
                var copy = new Dictionary<string, int>(intMap, intMap.Comparer);
                copies.Add(source, copy);
                return copy;
            }
            var actorMap = source as Dictionary<string, ActorStat>;
            if (actorMap != null)
            {
                var copy = new Dictionary<string, ActorStat>(actorMap.Count, actorMap.Comparer);
                // Registered before it is filled, so an ActorStat that refers back to this map
                // resolves to the copy.
                copies.Add(source, copy);
                foreach (var pair in actorMap) copy.Add(pair.Key, (ActorStat)Copy(pair.Value));
                return copy;
            }
            var array = source as Array;
            if (array != null)
            {
                // Clone gives a shallow array; elements of reference type other than string are
                // then replaced by their own copies.
                var copy = (Array)array.Clone();
                copies.Add(source, copy);
                if (!type.GetElementType().IsValueType && type.GetElementType() != typeof(string))
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(Copy(array.GetValue(i)), i);
                return copy;
            }
            // Any other type throws. The callers treat that as a failed snapshot: the online path
            // and batch completion fall back to a synchronous write, and the worker loop logs it.
            if (type != typeof(SavePlayer) && type != typeof(ItemInstance) && type != typeof(ActorStat) &&
                type != typeof(TankStat) && type != typeof(SkillInstance) && type != typeof(TaskInstance) &&
                type != typeof(TaskItemInstance) && type != typeof(WantedRecord)) throw new NotSupportedException(type.FullName);
            // MemberwiseClone copies every field; only the reference fields are then overwritten
            // with deep copies.
            var target = shallow.Invoke(source, null);
            copies.Add(source, target);
            FieldInfo[] fields;
            if (!references.TryGetValue(type, out fields))
            {
                // Uses the same serializable members BinaryFormatter writes. Value and string
                // fields are already correct from the shallow clone.
                var members = FormatterServices.GetSerializableMembers(type);
                var referenceFields = new List<FieldInfo>();
                foreach (FieldInfo field in members)
                    if (!field.FieldType.IsValueType && field.FieldType != typeof(string)) referenceFields.Add(field);
                fields = referenceFields.ToArray();
                references.Add(type, fields);
            }
            foreach (var field in fields) field.SetValue(target, Copy(field.GetValue(source)));
            return target;
        }
        private List<T> List<T>(List<T> source) where T : class
        {
            var copy = new List<T>(source.Count);
            copies.Add(source, copy);
            foreach (var item in source) copy.Add((T)Copy(item));
            return copy;
        }
        /// <summary>
        /// Invoked through reflection because MemberwiseClone is protected on object.
        /// </summary>
        private static readonly MethodInfo shallow = typeof(object).GetMethod("MemberwiseClone",
            BindingFlags.Instance | BindingFlags.NonPublic);
        /// <summary>
        /// Per-type cache of reference fields, shared by all snapshots.
        /// </summary>
        private static readonly Dictionary<Type, FieldInfo[]> references =
            new Dictionary<Type, FieldInfo[]>();
        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public bool Equals(object a, object b) { return a == b; }
            /// <summary>
            /// Identity equality and the runtime hash, ignoring any Equals or GetHashCode override
            /// on save types.
            /// </summary>
            public int GetHashCode(object value) { return RuntimeHelpers.GetHashCode(value); }
        }
    }
    /// <summary>
    /// Records, at creation, the save owner, its SavePlayer, slot, account, server, receipt stamp
    /// and opening thread.
    /// </summary>
    private sealed class MailReceiptWriteBatch : IDisposable
    {
        private readonly SaveManager owner;
        internal readonly SavePlayer save;
        internal readonly int index;
        private readonly int zone;
        private readonly long account;
        private readonly long stamp;
        internal readonly MailReceiptWriteBatch previous;
        internal readonly int Thread;
        internal bool pending;
        internal bool disposed;
        internal MailReceiptWriteBatch(SaveManager owner, long stamp,
            MailReceiptWriteBatch previous)
        {
            this.owner = owner;
            save = owner.savePlayer;
            index = owner.saveIndex;
            account = HunterNet.NetSession.AccountId;
            zone = HunterNet.NetSession.ServerId;
            this.stamp = stamp;
            this.previous = previous;
            Thread = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }
        internal bool Owns(int requestedIndex)
        {
            // Every captured value must still match. A new instance, account or server, another
            // thread, a new stamp or lost ownership makes the batch stop deferring.
            return Thread == System.Threading.Thread.CurrentThread.ManagedThreadId &&
                instance == owner && owner.savePlayer == save && requestedIndex == index &&
                owner.saveIndex == index && OnlineMode && account == HunterNet.NetSession.AccountId &&
                zone == HunterNet.NetSession.ServerId &&
                stamp == HunterNet.CloudSaveManager.MailReceiptOperationStamp &&
                SaveBelongsToCurrentAccount();
        }
        internal bool TryDefer(int requestedIndex)
        {
            if (disposed || !Owns(requestedIndex)) return false;
            // The save is recorded as pending instead of written; Dispose or
            // TryCompleteMailReceiptLocalBatch performs it later.
            pending = true;
            return true;
        }
        public void Dispose()
        {
            // Only the innermost batch can be disposed; disposing an outer batch while an inner
            // one is open does nothing.
            if (disposed || mailReceiptWriteBatch != this) return;
            disposed = true;
            mailReceiptWriteBatch = previous;
            // mailReceiptWriteBatch already points at previous, so when an outer batch still owns
            // the save, this write is deferred into it again.
            if (pending && Owns(index)) SaveToIndex(index);
        }
    }

    /// <summary>
    /// original is the live save that later snapshots are taken from. dirty is set when another
    /// save arrives while a write is running.
    /// </summary>
    private sealed class OnlineLocalWriteJob
    {
        internal SavePlayer original;
        internal string path;
        internal long account;
        internal int zone;
        internal bool dirty;
    }
    public static void Save()
    {
        if (HunterArenaPreview.SkipSave) return;
        // Position is applied before the local write so that it lands in the file.
        if (OnlineMode && instance != null && instance.savePlayer != null)
            PositionSync.Apply(instance.savePlayer); // ZHANDOU: 离开时落定位置（DoApplicationQuit 之前）
        if (instance == null) return;
        int index = instance.saveIndex;
        // Falls back to a synchronous write whenever the background path declines.
        if (!TryQueueOnlineLocalWrite(index)) SaveToIndex(index);
        if (OnlineMode && instance != null && instance.savePlayer != null) // ZHANDOU: 联网 → 标脏并节流推云（静音下线也补推）
            HunterNet.CloudSaveManager.MarkDirtyAndPushSoon();
    }

    private static bool OwnsOnlineLocalWrite(OnlineLocalWriteJob job)
    {
        // A job stays valid only while the same live save is current and owned, on the same
        // account and server; otherwise its result is discarded.
        return OnlineMode && instance != null && instance.savePlayer == job.original &&
            SaveBelongsToCurrentAccount() && HunterNet.NetSession.AccountId == job.account &&
            HunterNet.NetSession.ServerId == job.zone;
    }

    // Online saves are serialized and written on a worker thread. While a
    // write for the same account, zone and file is pending, further saves only
    // mark it dirty, and the latest state is written once it completes.
    private static bool TryQueueOnlineLocalWrite(int index)
    {
        // Declines when offline, when the save is not owned, or inside a mail batch, so
        // SaveToIndex can defer into the batch. It also declines without a SynchronizationContext,
        // because the continuations after await would then not return to the calling thread.
        if (!OnlineMode || !SaveBelongsToCurrentAccount() || mailReceiptWriteBatch != null ||
            SynchronizationContext.Current == null) return false;
        var path = GetSaveFile(index);
        if (onlineLocalWrite != null)
        {
            // A running job for another owner or file makes this save go through the synchronous
            // path.
            if (!OwnsOnlineLocalWrite(onlineLocalWrite) || onlineLocalWrite.path != path) return false;
            onlineLocalWrite.dirty = true;
            return true;
        }
        SavePlayer snapshot;
        // The snapshot is taken on the calling thread before returning, so later changes to the
        // live save do not leak into this write.
        try { snapshot = CaptureMailLocalSnapshot(instance.savePlayer); }
        catch { return false; }
        var job = new OnlineLocalWriteJob
        {
            original = instance.savePlayer, path = path,
            account = HunterNet.NetSession.AccountId, zone = HunterNet.NetSession.ServerId
        };
        onlineLocalWrite = job;
        // Fire-and-forget: the async void method returns to this caller at its first await.
        CompleteOnlineLocalWrite(job, snapshot, ++localWriteSequence);
        return true;
    }

    private static async void CompleteOnlineLocalWrite(OnlineLocalWriteJob job,
        SavePlayer snapshot, long sequence)
    {
        try
        {
            while (true)
            {
                // Only serialization runs on the worker; the ownership checks and file replace run
                // after the await.
                var bytes = await Task.Run(() =>
                {
                    using (var stream = new MemoryStream())
                    {
                        new BinaryFormatter().Serialize(stream, snapshot);
                        return stream.ToArray();
                    }
                });
                // If ownership was lost meanwhile, the bytes are dropped and no file is touched.
                if (!OwnsOnlineLocalWrite(job)) return;
                long committed;
                // Example: job sequence 7 is serializing when SaveLocalCheckpoint commits 8. Since
                // 8 is not less than 7, the older bytes are not written.
                if (!localCommittedWrites.TryGetValue(job.path, out committed) || committed < sequence)
                {
                    // The sequence in the staging name keeps concurrent writes to the same path
                    // from sharing a temp file.
                    var temporary = job.path + ".online-" + sequence + ".tmp";
                    try
                    {
                        using (var target = new FileStream(temporary, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            target.Write(bytes, 0, bytes.Length); target.Flush(true);
                        }
                        if (File.Exists(job.path)) File.Replace(temporary, job.path, null);
                        else File.Move(temporary, job.path);
                        localCommittedWrites[job.path] = sequence; ++LocalPhysicalWrites;
                    }
                    finally { if (File.Exists(temporary)) File.Delete(temporary); }
                }
                // Saves that arrived during the write are collapsed into one fresh snapshot with a
                // new sequence.
                if (!job.dirty) return;
                job.dirty = false;
                snapshot = CaptureMailLocalSnapshot(job.original);
                sequence = ++localWriteSequence;
            }
        }
        catch (Exception error)
        {
            // The previous file on disk is left as it was.
            UnityEngine.Debug.LogWarning("[Save] 后台本地存档失败，已保留上次本地文件：" + error.Message);
        }
        finally
        {
            // Cleared only if it is still this job, so a newer job is not dropped.
            if (ReferenceEquals(onlineLocalWrite, job)) onlineLocalWrite = null;
        }
    }

    /// <summary>
    /// Writes the current save synchronously; a pending background write no
    /// longer needs to write again afterwards.
    /// </summary>
    internal static void SaveLocalCheckpoint()
    {
        if (instance != null && instance.savePlayer != null)
        {
            // The synchronous write takes a newer sequence than the running job. Clearing dirty
            // stops the job from writing again.
            SaveToIndex(instance.saveIndex);
            if (onlineLocalWrite != null && OwnsOnlineLocalWrite(onlineLocalWrite))
                onlineLocalWrite.dirty = false;
        }
    }

    private static void SaveToIndex(int saveIndex)
    {
        if (HunterArenaPreview.SkipSave) return;
        // Inside an owning mail batch, the save is only marked pending and nothing is written
        // here.
        if (mailReceiptWriteBatch != null && mailReceiptWriteBatch.TryDefer(saveIndex)) return;
        var physicalWriteStart = Stopwatch.GetTimestamp();
        // The sequence is taken before writing, so a background write started earlier with a lower
        // number will not replace this file.
        long writeSequence = ++localWriteSequence;
        var path = GetSaveFile(saveIndex);
        // Written beside the slot and then swapped in, so a failed write keeps the last good file.
        var temporary = path + ".tmp";
        try
        {
            BinaryFormatter formatter = new BinaryFormatter();
            using (FileStream file = File.Create(temporary))
            {
                // Serializes the live save directly on the calling thread. Exceptions propagate
                // after the temp file is deleted.
                formatter.Serialize(file, instance.savePlayer);
            }
            if (File.Exists(path)) File.Replace(temporary, path, null);
            else File.Move(temporary, path);
            localCommittedWrites[path] = writeSequence;
            ++LocalPhysicalWrites;
        }
        finally
        {
            if (File.Exists(temporary)) File.Delete(temporary);
            // Time is accumulated even when the write fails.
            LocalPhysicalWriteMs += (Stopwatch.GetTimestamp() - physicalWriteStart) *
                1000.0 / Stopwatch.Frequency;
        }
    }

    [UnityEngine.Scripting.Preserve]
    public static IDisposable BeginMailReceiptLocalBatch()
    {
        long stamp = HunterNet.CloudSaveManager.MailReceiptOperationStamp;
        // Returns null with no active receipt stamp, offline, without a save, or without
        // ownership; callers must accept a null scope.
        if (stamp == 0 || !OnlineMode || instance == null || instance.savePlayer == null ||
            !SaveBelongsToCurrentAccount()) return null;
        // Nested batches are only allowed on the thread that opened the outer one.
        if (mailReceiptWriteBatch != null &&
            mailReceiptWriteBatch.Thread != Thread.CurrentThread.ManagedThreadId)
            return null;
        // The new batch becomes the innermost one and remembers the enclosing batch.
        return mailReceiptWriteBatch = new MailReceiptWriteBatch(instance, stamp,
            mailReceiptWriteBatch);
    }

    [UnityEngine.Scripting.Preserve]
    public static bool TryCompleteMailReceiptLocalBatch(IDisposable scope,
        Action complete, Action<string> failed)
    {
        var batch = scope as MailReceiptWriteBatch;
        // Only the outermost batch, still innermost and owned, on a thread with a
        // SynchronizationContext, can complete asynchronously. On false the batch stays open and
        // pending, so disposing it writes synchronously.
        if (batch == null || batch.disposed || batch.previous != null ||
            mailReceiptWriteBatch != batch || !batch.Owns(batch.index) ||
            SynchronizationContext.Current == null)
            return false;
        if (!batch.pending)
        {
            // With no deferred save there is nothing to write, so completion is reported at once.
            batch.Dispose(); complete(); return true;
        }
        SavePlayer snapshot;
        try { snapshot = (SavePlayer)new LocalWriteSnapshot().Copy(batch.save); }
        catch { return false; } // Fall back to the synchronous local commit.
        string path = GetSaveFile(batch.index);
        long sequence = ++localWriteSequence;
        // pending is cleared before Dispose so that Dispose does not also write synchronously.
        batch.pending = false;
        batch.Dispose();
        // Taken after the main-thread snapshot, so the receipt is committed
        // only up to the state that is being written.
        string committedReceipt = HunterNet.CloudSaveManager.TakeCommittedMailReceipt();
        long committedStamp = HunterNet.CloudSaveManager.MailReceiptOperationStamp;
        var original = batch.save;
        // Stamp and revision are captured now and passed on with the receipt once the file is
        // committed.
        long saveRevision = HunterNet.CloudSaveManager.MailReceiptDirtyRevision;
        CompleteMailLocalWrite(snapshot, path, sequence, committedReceipt,
            committedStamp, original, saveRevision, complete, failed);
        return true;
    }

    /// <summary>
    /// Serializes and hashes the snapshot on a worker, hashing only when a receipt was taken, then
    /// replaces the file if no newer sequence is committed. The cloud manager is told about the
    /// committed snapshot even when the replace was skipped. complete runs only on success, while
    /// failed receives the exception message instead.
    /// </summary>
    private static async void CompleteMailLocalWrite(SavePlayer snapshot, string path,
        long sequence, string serverReceipt, long stamp, SavePlayer original, long revision,
        Action complete, Action<string> failed)
    {
        var physicalWriteStart = Stopwatch.GetTimestamp();
        try
        {
            var written = await Task.Run(() =>
            {
                using (var stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, snapshot);
                    return new { Bytes = stream.ToArray(), Hash = serverReceipt == null
                        ? null : HunterNet.CloudSaveManager.MailReceiptSnapshotHash(snapshot) };
                }
            });
            byte[] bytes = written.Bytes;
            long committedSequence;
            if (!localCommittedWrites.TryGetValue(path, out committedSequence) || committedSequence < sequence)
            {
                // Each deferred ACK has a unique staging file. The stale-sequence
                // check before replacing also makes late completions discard a
                // superseded snapshot.
                string tempPath = path + ".mail-" + sequence + ".tmp";
                using (var save = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    save.Write(bytes, 0, bytes.Length); save.Flush(true);
                }
                if (File.Exists(path)) File.Replace(tempPath, path, null);
                else File.Move(tempPath, path);
                localCommittedWrites[path] = sequence;
                ++LocalPhysicalWrites;
            }
            HunterNet.CloudSaveManager.RememberCommittedMailSnapshot(written.Hash,
                serverReceipt, stamp, original, revision, snapshot.gamePastMinutes);
        }
        catch (Exception error) { failed(error.Message); return; }
        finally
        {
            LocalPhysicalWriteMs += (Stopwatch.GetTimestamp() - physicalWriteStart) *
                1000.0 / Stopwatch.Frequency;
        }
        complete();
    }

    /// <summary>
    /// A fresh snapshot object per call keeps the identity map from one copy out of the next. It
    /// throws NotSupportedException for unsupported types.
    /// </summary>
    internal static SavePlayer CaptureMailLocalSnapshot(SavePlayer save)
    {
        return (SavePlayer)new LocalWriteSnapshot().Copy(save);
    }

    /// <summary>
    /// A missing file throws from File.Open. A null renownDic is filled before normalization.
    /// SaveOwnerAccountId is left unchanged.
    /// </summary>
    internal static void Load(int saveIndex)
    {
        BinaryFormatter formatter = new BinaryFormatter();
        using FileStream file = File.Open(GetSaveFile(saveIndex), FileMode.Open);
        var loaded = formatter.Deserialize(file) as SavePlayer;
        if (loaded.renownDic == null)
        {
            loaded.renownDic = new Dictionary<string, int>();
        }
        ActorStrengthRules.NormalizeSave(loaded);
        // The loaded save becomes current before ItemInstanceIdNormalizer runs on it.
        instance = new SaveManager(saveIndex);
        instance.savePlayer = loaded;
        ItemInstanceIdNormalizer.Apply(instance.savePlayer);
        file.Close();
    }

    // Online cloud startup only needs read access. FileShare.ReadWrite keeps
    // this from conflicting with a background save.
    internal static SavePlayer ReadOnlineSaveFile(string path)
    {
        // Returns null for a missing file or non-SavePlayer content and never changes instance, so
        // callers decide whether to adopt the result.
        if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
        using (FileStream file = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            var loaded = new BinaryFormatter().Deserialize(file) as SavePlayer;
            if (loaded == null) return null;
            if (loaded.renownDic == null) loaded.renownDic = new Dictionary<string, int>();
            ActorStrengthRules.NormalizeSave(loaded);
            ItemInstanceIdNormalizer.Apply(loaded);
            return loaded;
        }
    }

    /// <summary>
    /// Lists slots 0 to 2. Example: slot index 1 at level 12 gives ("2." plus a name, "LV:12"), and
    /// an empty slot gives ("2.", "LV:").
    /// </summary>
    internal static List<(string, string)> LoadList()
    {
        BinaryFormatter formatter = new BinaryFormatter();
        List<(string, string)> strList = new List<(string, string)>();
        for (int i = 0; i < 3; i++)
        {
            if (IsSaveFileExist(i))
            {
                using FileStream file = File.Open(GetSaveFile(i), FileMode.Open);
                SavePlayer loaded = formatter.Deserialize(file) as SavePlayer;
                // The name comes from the currently loaded save through ActorNameLookup, not from
                // the slot being read.
                string slotName = (i + 1).ToString() + "." + ActorNameLookup.Of("main1");
                string levelText = "LV:" + loaded.actors[0].level;
                strList.Add((slotName, levelText));
                file.Close();
            }
            else
            {
                string slotName = (i + 1).ToString() + ".";
                string levelText = "LV:";
                strList.Add((slotName, levelText));
            }
        }
        return strList;
    }
    public static bool IsSaveFileExist(int saveIndex)
    {
        if (File.Exists(GetSaveFile(saveIndex))) { return true; }
        return false;
    }

    public static bool IsAllSaveEmpty()
    {
        // Only slots 0 to 2 are checked; online, each of them resolves to the same online file.
        for (int i = 0; i < 3; i++)
        {
            if (IsSaveFileExist(i))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// 新存档
    /// </summary>
    internal static void New(int saveIndex)
    {
        // Replaces the current save with an empty one; nothing is written until Save runs.
        instance = new SaveManager(saveIndex);
        instance.savePlayer.saveVersion = ConstantSet.SAVE_VERSION_LIMIT;
    }
    internal static void DeleteSave(int saveIndex)
    {
        File.Delete(GetSaveFile(saveIndex));
        // Clears the current save as well; Delete below only removes the file.
        instance = null;
    }

    /// <summary>
    /// 获取pp数值
    /// </summary>
    public static int GetPPValue(string id)
    {
        if (PlayerPrefs.HasKey(id))
        {
            return PlayerPrefs.GetInt(id);
        }
        // A missing key reads as 0.
        return 0;
    }
    public static void SetPPValue(string id, int value)
    {
        PlayerPrefs.SetInt(id, value);
    }
    /// <summary>
    /// Keeps the larger score. Example: stored 50 and value 40 leave 50; with no stored key, 40 is
    /// written.
    /// </summary>
    public static void SetScoreValue(string id, int value)
    {
        if (PlayerPrefs.HasKey(id))
        {
            int oldValue = PlayerPrefs.GetInt(id);
            if (value > oldValue)
            {
                PlayerPrefs.SetInt(id, value);
            }
        }
        else
        {
            PlayerPrefs.SetInt(id, value);
        }
    }
    internal static int FindFirstEmptySaveIndex()
    {
        // Stays -1 when all three slots exist.
        int emptyIndex = -1;
        for (int i = 0; i < 3; i++)
        {
            if (!IsSaveFileExist(i))
            {
                emptyIndex = i;
                break;
            }
        }
        return emptyIndex;
    }
    internal static void Delete(int topMenuIndex)
    {
        File.Delete(GetSaveFile(topMenuIndex));
    }
    internal static void Copy(int originIndex, int newIndex)
    {
        // Load makes the origin save current with saveIndex set to originIndex, and SaveToIndex
        // then writes it to newIndex. Afterwards the current save still targets the origin slot.
        Load(originIndex);
        SaveToIndex(newIndex);
    }
}
