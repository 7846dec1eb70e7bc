// Stand-in for a saved game: one small world that the example and the tests start from. Its numbers and
// texts are the stand-in's own.
using System.Collections.Generic;
using UnityEngine;

public static class World
{
    public const int MainActor = 10001;
    public const int MainMaterial = 2001;
    public const int SecondMaterial = 5001;
    public const int SideItem = 6001;
    public const int PublicItem = 5002;
    public const int MadeItems = 3001;
    public const int SideMadeItems = 7001;
    public const int Workshop = 7;
    public const int Neighbor = 8;

    /// <summary>Starts the world anew; as a scene load does, it destroys the make window of the last one.</summary>
    public static void Start()
    {
        if (!ReferenceEquals(MakeSystem.instance, null)) Object.Destroy(MakeSystem.instance.gameObject);
        var file = DateFile.instance = new DateFile { mianActorId = MainActor, mianPartId = 1, mianPlaceId = 2 };
        ActorMenu.instance = new ActorMenu();
        UIDate.instance = new UIDate();
        HomeSystem.instance = new HomeSystem { homeMapPartId = 1, homeMapPlaceId = 2, homeMapbuildingIndex = Workshop };

        // Fields: 6 stacks, 8 grade, 41 skill, 42 skill bonus, 43 skill need, 47 time level, 48 make table column,
        // 52 side item, 901 durability.
        file.itemsDate[MainMaterial] = Fields(6, 0, 8, 1, 42, 10, 901, 5);
        file.itemsDate[SecondMaterial] = Fields(6, 1, 8, 2, 43, 40, 47, 1, 48, 1, 52, SideItem);
        file.itemsDate[PublicItem] = Fields(6, 1, 8, 1, 47, 2, 48, 1);
        file.itemsDate[SideItem] = Fields(6, 1, 8, 7);
        for (int grade = 1; grade <= 9; grade++)
        {
            file.itemsDate[MadeItems + grade - 1] = Fields(6, 0, 8, grade, 41, 2);
            file.itemsDate[SideMadeItems + grade - 1] = Fields(6, 1, 8, grade);
        }
        file.actorItemsDate[MainActor] = new Dictionary<int, int> { { MainMaterial, 1 }, { SecondMaterial, 2 } };
        file.actorItemsDate[-999] = new Dictionary<int, int> { { SecondMaterial, 2 }, { PublicItem, 3 } };
        file.actorSkillsDate[MainActor] = new Dictionary<int, int> { { 2, 100 } };
        ActorMenu.instance.actorResources[MainActor] = new[] { 100, 200, 300, 400, 500, 1000, 600 };
        ActorMenu.instance.actorResources[-999] = new[] { 10, 20, 30, 40, 50, 100, 60 };

        // Skill row (skill 2 at index 1): 13 resource slot, 14 level step, 15 side made items, 16 their chance.
        file.baseSkillDate[1] = Texts(13, "1", 14, "1", 15, SideMadeItems.ToString(), 16, "50");
        file.basehomePlaceDate[20] = Texts(79, "2");
        foreach (int makeTyp in new[] { 101, 801, 901, 1501, 1502 })
        {
            file.makeItemDate[makeTyp] = Texts(0, MadeItems.ToString(), 1, MadeItems.ToString());
        }
        // Building values: 0 base place, 1 level, 9 make type.
        file.homeBuildingsDate[1] = new Dictionary<int, Dictionary<int, int[]>>
        {
            { 2, new Dictionary<int, int[]> { { Workshop, new[] { 20, 1, 0, 0, 0, 0, 0, 0, 0, 0 } }, { Neighbor, new[] { 20, 1, 0, 0, 0, 0, 0, 0, 0, 0 } } } }
        };
        file.massageDate[658] = Texts(2, "Choose a main material|Choose a second material|The main material is worn out|The skill is too low|Resources are short|This cannot be made");
        file.massageDate[7012] = Texts(0, "No main material|", 1, "No second material|", 2, "Resources short|Skill too low|Worn out", 3, "Cannot be made", 4, "Ready to make");
        file.massageDate[7013] = Texts(1, "max ");

        var window = new GameObject("MakeWindow").AddComponent<MakeSystem>();
        window.baseMakeTyp = 2;
        window.makeItemTyp = 101;
        window.maxFoodLevel = 10;
    }

    private static Dictionary<int, string> Fields(params int[] pairs)
    {
        var fields = new Dictionary<int, string>();
        for (int i = 0; i < pairs.Length; i += 2) fields[pairs[i]] = pairs[i + 1].ToString();
        return fields;
    }

    private static Dictionary<int, string> Texts(params object[] pairs)
    {
        var texts = new Dictionary<int, string>();
        for (int i = 0; i < pairs.Length; i += 2) texts[(int)pairs[i]] = (string)pairs[i + 1];
        return texts;
    }
}
