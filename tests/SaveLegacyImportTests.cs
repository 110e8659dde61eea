/*
 * Builds a temp root holding a folder named after BrandDataCompatibility's LegacyProduct constant
 * next to a "current" folder used as persistentDataPath, boots the engine, and checks what
 * arrives. Files the import owns are copied, a file already present in the current folder is kept,
 * unrelated files are skipped, and a marker file is written. A second boot with the marker present
 * copies nothing.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The game's start imports the old product's profile from the folder beside persistentDataPath, once.
public class SaveLegacyImportTests : IDisposable
{
    readonly string root = Path.Combine(Path.GetTempPath(), "legacy-" + Guid.NewGuid().ToString("N"));

    public void Dispose() { Directory.Delete(root, true); }

    // Boot runs the [RuntimeInitializeOnLoadMethod] methods once per process; each call here is a new start.
    static void StartGame()
    {
        // Clearing the private booted flag by reflection lets Boot run its startup methods again
        // in the same process.
        typeof(EngineLoop).GetField("booted", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        EngineLoop.Boot();
    }

    [Fact]
    public void OwnedFilesAreCopiedOnceWithoutOverwriting()
    {
        // The folder name is read from the constant itself, so the old folder matches the name the
        // import looks for.
        string product = (string)typeof(BrandDataCompatibility)
            .GetField("LegacyProduct", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
        string old = Path.Combine(root, product);
        string now = Path.Combine(root, "current");
        Directory.CreateDirectory(Path.Combine(old, "BattleSettlements"));
        Directory.CreateDirectory(now);
        File.WriteAllText(Path.Combine(old, "Data1.save"), "old slot");
        File.WriteAllText(Path.Combine(old, "Data.save"), "old slot 0");
        File.WriteAllText(Path.Combine(old, "BattleSettlements", "3_1001.json"), "{}");
        File.WriteAllText(Path.Combine(old, "notes.txt"), "not owned");
        File.WriteAllText(Path.Combine(now, "Data.save"), "new slot 0");
        Application.persistentDataPath = now;

        StartGame();
        Assert.Equal("old slot", File.ReadAllText(Path.Combine(now, "Data1.save")));
        Assert.Equal("new slot 0", File.ReadAllText(Path.Combine(now, "Data.save")));
        Assert.True(File.Exists(Path.Combine(now, "BattleSettlements", "3_1001.json")));
        Assert.False(File.Exists(Path.Combine(now, "notes.txt")));
        Assert.True(File.Exists(Path.Combine(now, ".brand-profile-imported-v1")));

        // Deleting a copied file and booting again shows that the marker, and not the file's
        // presence, is what stops a second import.
        File.Delete(Path.Combine(now, "Data1.save"));
        StartGame();
        Assert.False(File.Exists(Path.Combine(now, "Data1.save")));
    }
}
