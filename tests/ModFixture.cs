using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using makeMore;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityModManagerNet;
using Xunit;

/// <summary>Loads the mod once for the whole process, as the mod manager does, from a folder whose Settings.xml holds skip false.</summary>
public class ModFixture
{
    public readonly UnityModManager.ModEntry Entry;
    public readonly string Log;
    public readonly bool SkipAtLoad;

    public ModFixture()
    {
        string folder = Directory.CreateTempSubdirectory("makeMore").FullName;
        File.WriteAllText(Path.Combine(folder, "Settings.xml"), "<Settings><skip>false</skip></Settings>");
        Entry = new UnityModManager.ModEntry(new UnityModManager.ModInfo { Id = "makeMore" }, folder);
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        Main.Load(Entry);
        Console.SetOut(console);
        Log = log.ToString();
        SkipAtLoad = Main.settings.skip;
        Entry.OnToggle(Entry, true);
    }
}

[CollectionDefinition("mod")]
public class ModCollection : ICollectionFixture<ModFixture>
{
}

/// <summary>Each test starts from the small world, with skip on and nothing queued.</summary>
[Collection("mod")]
public abstract class WorldTest
{
    protected readonly ModFixture mod;

    protected WorldTest(ModFixture mod)
    {
        this.mod = mod;
        World.Start();
        Main.settings.skip = true;
        Main.storeMakeItems.Clear();
        Main.itemNum = 1;
    }

    protected static MakeSystem Window
    {
        get { return MakeSystem.instance; }
    }

    protected static Dictionary<int, int> Items(int actorId)
    {
        return DateFile.instance.actorItemsDate[actorId];
    }

    protected static int[] Resources(int actorId)
    {
        return ActorMenu.instance.ActorResource(actorId);
    }

    /// <summary>Opens the window and chooses the world's main material and the given second material.</summary>
    protected static void Open(int second = World.SecondMaterial)
    {
        Window.ShowMakeWindow();
        Window.mianItemId = World.MainMaterial;
        Window.secondItemId = second;
        Window.UpdateMakeWindow();
    }

    /// <summary>As the event system: every click handler on the clicked GameObject.</summary>
    protected static void Click(Button button)
    {
        foreach (var handler in button.gameObject.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(new PointerEventData());
    }

    /// <summary>The made items among the queued ones (those of skill 2), by grade.</summary>
    protected static List<int> QueuedGrades()
    {
        return Main.storeMakeItems[World.Workshop].Keys.Where(id => DateFile.instance.GetItemDate(id, 41, true) == "2")
            .Select(id => int.Parse(DateFile.instance.GetItemDate(id, 8, true))).ToList();
    }
}
