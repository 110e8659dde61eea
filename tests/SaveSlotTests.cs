/*
 * Each test points dataPath and persistentDataPath into a fresh temp root, turns online mode off
 * and clears SaveManager.instance before driving offline slot saves. The long test walks the
 * title-menu flow: new game, save, slot list, copy, delete, then load with repair of bad values.
 * It also checks that a failed load leaves both the current save and the damaged file untouched,
 * that WorldBossLocalTest switches the save folder, and how the best-score values behave. Other
 * tests cover writing the slot on application quit, actor-name lookup, and a round trip of a
 * reflection-filled SavePlayer through the write snapshot and BinaryFormatter, compared as JSON.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using HunterNet.WorldBoss;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

// Save slots, the load normalizers, actor names, and the save model against the write snapshot.
public class SaveSlotTests : IDisposable
{
    readonly string root = Path.Combine(Path.GetTempPath(), "slots-" + Guid.NewGuid().ToString("N"));

    public SaveSlotTests()
    {
        EngineLoop.Reset();
        // Offline slot files live under dataPath; the damaged-file step below reads Data.save from
        // there.
        Application.dataPath = Path.Combine(root, "data");
        Application.persistentDataPath = Path.Combine(root, "persistent");
        Directory.CreateDirectory(Application.dataPath);
        SaveManager.OnlineMode = false;
        SaveManager.instance = null;
    }

    public void Dispose()
    {
        WorldBossLocalTest.Active = false;
        SaveManager.instance = null;
        Directory.Delete(root, true);
    }

    [Fact]
    public void TitleMenuSlotsAndLoadNormalizers()
    {
        Assert.True(SaveManager.IsAllSaveEmpty());
        // New(1) uses slot index 1, which LoadList shows as "2." because the labels count from 1.
        SaveManager.New(1);
        var sp = SaveManager.GetSavePlayer();
        var lead = Assert.Single(sp.actors);
        Assert.Equal(("main1", 1, true), (lead.id, lead.level, lead.hp > 0));
        Assert.Equal((GameSetting.START_POS_LOC, GameSetting.START_POS_X, GameSetting.START_POS_Y), (sp.locId, sp.posX, sp.posY));
        // Bad values are planted before saving: negative hp, level 0, one instanceId shared by bag
        // and warehouse, and an item with no instanceId. Loading is expected to repair all of
        // them.
        lead.hp = -4;
        sp.actors.Add(new ActorStat { id = "a2", level = 0, hp = 7 });
        sp.items.Add(new ItemInstance { id = "x", instanceId = "dup" });
        sp.warehouseList.Add(new ItemInstance { id = "y", instanceId = "dup" });
        sp.items.Add(new ItemInstance { id = "z" });
        SaveManager.Save();
        // Empty slots show a bare "n." and "LV:", while slot index 1 shows the lead's id and
        // level.
        Assert.Equal(new[] { ("1.", "LV:"), ("2.main1", "LV:1"), ("3.", "LV:") }, SaveManager.LoadList());
        // Index 0 is still free, so it is the first empty slot.
        Assert.Equal(0, SaveManager.FindFirstEmptySaveIndex());

        SaveManager.Copy(1, 2);
        SaveManager.Delete(1);
        Assert.Equal((false, true), (SaveManager.IsSaveFileExist(1), SaveManager.IsSaveFileExist(2)));
        SaveManager.Load(2);
        sp = SaveManager.GetSavePlayer();
        // After loading, hp -4 becomes 0 and level 0 becomes 1, while hp 7 is kept.
        Assert.Equal((0, 1, 7), (sp.actors[0].hp, sp.actors[1].level, sp.actors[1].hp));
        var ids = new[] { sp.items[0].instanceId, sp.items[1].instanceId, sp.warehouseList[0].instanceId };
        Assert.Equal("dup", ids[0]);
        // The first "dup" keeps its id, while the second "dup" and the missing id each get new
        // ids, leaving three distinct non-empty ids.
        Assert.Equal(3, ids.Distinct().Count(id => !string.IsNullOrEmpty(id)));
        SaveManager.DeleteSave(2);
        // Deleting the slot that is loaded also drops the current save, so the following Save
        // leaves every slot empty.
        Assert.Null(SaveManager.GetSavePlayer());
        SaveManager.Save();
        Assert.True(SaveManager.IsAllSaveEmpty());

        SaveManager.New(1);
        sp = SaveManager.GetSavePlayer();
        string damaged = Path.Combine(Application.dataPath, "Data.save");
        File.WriteAllText(damaged, "damaged");
        // A load that throws must not replace the current SavePlayer, and the next Save must not
        // overwrite the damaged file.
        Assert.ThrowsAny<Exception>(() => SaveManager.Load(0));
        Assert.Same(sp, SaveManager.GetSavePlayer());
        SaveManager.Save();
        Assert.Equal("damaged", File.ReadAllText(damaged));
        SaveManager.DeleteSave(0);

        SaveManager.New(0);
        // While WorldBossLocalTest is active, Save goes to its own path and nothing is written to
        // dataPath's Data.save.
        WorldBossLocalTest.Active = true;   // its own save folder
        SaveManager.Save();
        Assert.True(File.Exists(WorldBossLocalTest.SavePath(0)));
        Assert.False(File.Exists(Path.Combine(Application.dataPath, "Data.save")));

        Assert.Equal(0, SaveManager.GetPPValue("best"));
        // SetScoreValue keeps the larger value, so 5 then 3 leaves 5, and a key never set reads 0.
        SaveManager.SetScoreValue("best", 5);
        SaveManager.SetScoreValue("best", 3);
        Assert.Equal(5, SaveManager.GetPPValue("best"));
    }

    [Fact]
    public void LeavingTheGameWritesTheSlot()
    {
        Host.StartNewGame();
        Assert.False(SaveManager.IsSaveFileExist(0));
        // The quit arrives as an application message through the frame loop; the slot 0 file only
        // exists after it.
        EngineLoop.SendApplicationMessage("OnApplicationQuit");
        Assert.True(SaveManager.IsSaveFileExist(0));
    }

    [Fact]
    public void ActorNameIsTheSavedNameElseTheId()
    {
        SaveManager.New(0);
        SaveManager.GetSavePlayer().nameDic["main1"] = "雷";
        // A name saved in nameDic wins, otherwise the id itself is returned, and null gives an
        // empty string.
        Assert.Equal(("雷", "a2", ""), (ActorNameLookup.Of("main1"), ActorNameLookup.Of("a2"), ActorNameLookup.Of(null)));
    }

    [Fact]
    public void WholeSaveModelPassesTheWriteSnapshotAndBinaryFormatter()
    {
        var sp = (SavePlayer)Fill(typeof(SavePlayer));
        // The snapshot has to be deep, so even nested equipment is a different object.
        var copy = SaveManager.CaptureMailLocalSnapshot(sp);
        Assert.NotSame(sp.actors[0].equiped[0], copy.actors[0].equiped[0]);
        var stream = new MemoryStream();
        new BinaryFormatter().Serialize(stream, copy);
        stream.Position = 0;
        var back = (SavePlayer)new BinaryFormatter().Deserialize(stream);
        // Matching JSON for the original and the deserialized copy shows that every filled field
        // survives both the snapshot and BinaryFormatter.
        Assert.Equal(JsonConvert.SerializeObject(sp), JsonConvert.SerializeObject(back));
    }

    // Every field of every class in the graph set, every list, array and map with one entry.
    static object Fill(Type t)
    {
        // Strings, enums, primitives and one-element arrays are built directly; every other type
        // is made with its parameterless constructor.
        if (t == typeof(string)) return "s";
        // An enum gets its last declared value, and a primitive gets 1 converted to that type.
        if (t.IsEnum) return Enum.GetValues(t).GetValue(Enum.GetValues(t).Length - 1);
        if (t.IsPrimitive) return Convert.ChangeType(1, t);
        if (t.IsArray)
        {
            var a = Array.CreateInstance(t.GetElementType(), 1);
            a.SetValue(Fill(t.GetElementType()), 0);
            return a;
        }
        object o = Activator.CreateInstance(t);
        // Generic arguments give the key and value types of a map or the element type of a list; a
        // non-generic type gets null here.
        var args = t.IsGenericType ? t.GetGenericArguments() : null;
        // Maps and lists receive one filled entry, and any other object has each instance field,
        // public or not, filled recursively.
        if (o is IDictionary map) map.Add(Fill(args[0]), Fill(args[1]));
        else if (o is IList list) list.Add(Fill(args[0]));
        else
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                f.SetValue(o, Fill(f.FieldType));
        return o;
    }
}
