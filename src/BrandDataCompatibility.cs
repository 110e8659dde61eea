/*
 * At subsystem registration, before the first scene loads, this copies save files and report
 * folders from a sibling folder named after the legacy product into
 * Application.persistentDataPath. It then writes a marker file so the import runs only once. Any
 * exception leaves no marker, so the next launch tries again. Files that already exist at the
 * destination are never overwritten. This means a partial earlier import can resume without
 * clobbering newer data.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Copies profile files written by builds before the game rename into the
/// current data folder, once.
/// </summary>
internal static class BrandDataCompatibility
{
    /// <summary>
    /// Folder name looked up next to the current persistent data folder, under the same parent
    /// directory.
    /// </summary>
    private const string LegacyProduct = "重装机兵•猎萌";

    /// <summary>
    /// SubsystemRegistration is the earliest runtime hook, so the import finishes before any save
    /// is loaded.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ImportLegacyProfile()
    {
        try
        {
            string root = Application.persistentDataPath;
            string marker = Path.Combine(root, ".brand-profile-imported-v1");
            if (File.Exists(marker)) return;
            // Example: a root of ".../Parent/Current" gives a legacy path of ".../Parent/" plus
            // LegacyProduct.
            string old = Path.Combine(Directory.GetParent(root).FullName, LegacyProduct);
            // When both paths are the same folder, ignoring case, there is nothing to import, and
            // no marker is written either.
            if (string.Equals(old, root, StringComparison.OrdinalIgnoreCase)) return;
            CopyOwnedFiles(old, root);
            // CopyOwnedFiles returns early without creating the root when the legacy folder is
            // absent, so the root is created here before the marker is written.
            Directory.CreateDirectory(root);
            File.WriteAllText(marker, "1");
        }
        catch (Exception error)
        {
            // Only the exception type name is logged.
            Debug.LogWarning("[Profile] Legacy data retained; import will retry: " + error.GetType().Name);
        }
    }

    /// <summary>
    /// Top-level patterns match only files directly in oldRoot. The named folders are copied
    /// recursively and keep their relative paths.
    /// </summary>
    internal static void CopyOwnedFiles(string oldRoot, string newRoot)
    {
        if (!Directory.Exists(oldRoot)) return;
        Directory.CreateDirectory(newRoot);
        foreach (var pattern in new[] { "Data*.save", "equipment-operations-*.json", "server*.ini" })
            foreach (var source in Directory.GetFiles(oldRoot, pattern)) Copy(source, Path.Combine(newRoot, Path.GetFileName(source)));
        foreach (var folder in new[] { "verified-income", "income-reports", "BattleSettlements", "WorldBossRequests" })
        {
            string source = Path.Combine(oldRoot, folder);
            if (!Directory.Exists(source)) continue;
            // Substring strips the folder path plus its separator. For example,
            // "old/income-reports/a/b.json" becomes "new/income-reports/a/b.json".
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                Copy(file, Path.Combine(newRoot, folder, file.Substring(source.Length + 1)));
        }
    }

    static void Copy(string source, string target)
    {
        // An existing target is kept as is. This is what makes re-running after a partial import
        // harmless.
        if (File.Exists(target)) return;
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        string staging = target + ".brand-import.tmp";
        // Overwrite is true, so a staging file left behind by an interrupted run is replaced.
        File.Copy(source, staging, true);
        // Flush(true) pushes the staged bytes to disk before the rename. This way a file under the
        // final name is always complete.
        using (var stream = new FileStream(staging, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            stream.Flush(true);
        File.Move(staging, target);
    }
}
