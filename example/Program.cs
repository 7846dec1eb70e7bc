// The host's part: loads the mod as Unity Mod Manager does, then drives the make window as the game does.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityModManagerNet;

public static class Program
{
    public static void Main()
    {
        // As the mod manager: the mod's folder holds Info.json beside makeMore.dll.
        string folder = AppContext.BaseDirectory;
        // Info.json supplies the Id, the assembly file name and the entry method as strings;
        // GetProperty throws if any of them is missing.
        var info = JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "Info.json"))).RootElement;
        var entry = new UnityModManager.ModEntry(new UnityModManager.ModInfo { Id = info.GetProperty("Id").GetString() }, folder);
        var assembly = Assembly.LoadFrom(Path.Combine(folder, info.GetProperty("AssemblyName").GetString()));
        string entryMethod = info.GetProperty("EntryMethod").GetString();
        int dot = entryMethod.LastIndexOf('.');
        // The entry method is split at its last dot, so "A.B.M" gives type "A.B" and method "M";
        // it is invoked with no target, so it must be static and take the entry as its only
        // argument.
        assembly.GetType(entryMethod.Substring(0, dot)).GetMethod(entryMethod.Substring(dot + 1)).Invoke(null, new object[] { entry });
        // Each of the three delegates is called directly, so the entry method must have set all of
        // them.
        Console.WriteLine("mod on: " + entry.OnToggle(entry, true));
        entry.OnGUI(entry);
        entry.OnSaveGUI(entry);
        // This is true only if saving wrote Settings.xml into the mod's folder.
        Console.WriteLine("settings saved: " + File.Exists(Path.Combine(folder, "Settings.xml")));

        // As the game.
        World.Start();
        // World.Start adds the MakeSystem component, and its Awake sets instance, so instance is
        // read only after Start.
        var window = MakeSystem.instance;
        window.ShowMakeWindow();
        Print("window opened");
        window.mianItemId = World.MainMaterial;
        window.secondItemId = World.SecondMaterial;
        // Setting the material fields alone changes no costs; UpdateMakeWindow recomputes them
        // from the second material.
        window.UpdateMakeWindow();
        Print("materials chosen");
        for (int i = 0; i < 3; i++) Click(makeMore.Main.addNumButton[0]);
        Print("+ clicked 3 times");
        for (int i = 0; i < 6; i++) Click(makeMore.Main.removeNumButton[0]);
        Print("- clicked 6 times");
        Click(makeMore.Main.addNumButton[1]);
        Click(makeMore.Main.addNumButton[1]);
        Print("+ clicked twice");

        PrintStock("before making " + makeMore.Main.itemNum);
        // SetMakeItem records one made item for the current building, and GetItem hands it over
        // only if one is recorded, so this order is needed.
        window.SetMakeItem();
        PrintStock("made");
        window.GetItem();
        PrintStock("collected");
        // GetItemDate gives "0" for a missing field, so this keeps only items that have field 41;
        // in World, those are the made items and the copies made from them.
        Console.WriteLine("  made items held by " + World.MainActor + ": " + string.Join(", ", ActorMenu.instance.GetActorItems(World.MainActor, 0).Keys
            .Where(id => DateFile.instance.GetItemDate(id, 41, true) != "0").Select(id => id + " (grade " + DateFile.instance.GetItemDate(id, 8, true) + ")")));
        // In World only -999 holds PublicItem, and the stub reads only the given actor's stock, so
        // any result above 0 comes from a patch on this call.
        Console.WriteLine("GetItemNumber(main actor, item only -999 holds): " + DateFile.instance.GetItemNumber(World.MainActor, World.PublicItem));
        makeMore.Main.contac();
        Console.WriteLine("-999 after contac: " + Items(-999));

        // In the stub, SetMakeWindow clears both material ids, so the next line shows what they
        // hold afterwards.
        window.SetMakeWindow(1);
        Print("type switched to 1");
        Console.WriteLine("  main material " + window.mianItemId + ", second material " + window.secondItemId);
    }

    private static string Items(int actorId)
    {
        return string.Join(", ", ActorMenu.instance.GetActorItems(actorId, 0).Select(item => item.Key + "×" + item.Value));
    }

    private static void PrintStock(string step)
    {
        Console.WriteLine("-- " + step);
        // SetMakeItem takes the second material from -999 when the main actor holds none.
        foreach (int actorId in new[] { World.MainActor, -999 })
        {
            Console.WriteLine("  " + actorId + " items: " + Items(actorId) + "; resources: " + string.Join(" ", ActorMenu.instance.ActorResource(actorId)));
        }
        // Field 901 is durability, and each SetMakeItem lowers it by one.
        Console.WriteLine("  main material durability: " + DateFile.instance.GetItemDate(World.MainMaterial, 901, true));
    }

    /// <summary>As the event system: every click handler on the clicked GameObject.</summary>
    private static void Click(Button button)
    {
        foreach (var handler in button.gameObject.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(new PointerEventData());
    }

    private static void Print(string step)
    {
        var window = MakeSystem.instance;
        Console.WriteLine("-- " + step);
        Console.WriteLine("  count labels: " + string.Join(" | ", makeMore.Main.numTexts.Select(text => text.gameObject.activeSelf ? text.text : "(hidden)")));
        // Only the slots that UpdateUseResource left active are listed: the skill's resource slot
        // and slot 5, the money cost.
        Console.WriteLine("  costs: " + string.Join(" | ", Enumerable.Range(0, 7).Where(i => window.useResource[i].activeSelf).Select(i => "slot " + i + ": " + window.useResourceText[i].text)));
        // Awake gives each state background a Text, so index 0 always exists.
        Console.WriteLine("  state: " + string.Join(" | ", window.makeStateBack.Where(back => back.gameObject.activeSelf).Select(back => back.gameObject.GetComponents<Text>()[0].text)));
        Console.WriteLine("  start button: " + (window.startWorkButton[0].interactable ? "on" : "off"));
    }
}
