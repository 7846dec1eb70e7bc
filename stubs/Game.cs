// Stand-in for the game's own classes (DateFile, ActorMenu, UIDate, HomeSystem, MakeSystem): plain data
// and steps with simple rules of its own, just enough for the mod's patches to run.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class DateFile
{
    public static DateFile instance;
    public Dictionary<int, Dictionary<int, string>> itemsDate = new Dictionary<int, Dictionary<int, string>>();
    public Dictionary<int, Dictionary<int, int>> actorItemsDate = new Dictionary<int, Dictionary<int, int>>();
    public Dictionary<int, Dictionary<int, int>> actorSkillsDate = new Dictionary<int, Dictionary<int, int>>();
    public Dictionary<int, Dictionary<int, string>> massageDate = new Dictionary<int, Dictionary<int, string>>();
    public Dictionary<int, Dictionary<int, string>> baseSkillDate = new Dictionary<int, Dictionary<int, string>>();
    public Dictionary<int, Dictionary<int, string>> basehomePlaceDate = new Dictionary<int, Dictionary<int, string>>();
    public Dictionary<int, Dictionary<int, string>> makeItemDate = new Dictionary<int, Dictionary<int, string>>();
    public Dictionary<int, Dictionary<int, Dictionary<int, int[]>>> homeBuildingsDate = new Dictionary<int, Dictionary<int, Dictionary<int, int[]>>>();
    public int mianActorId;
    public int mianPartId;
    public int mianPlaceId;
    public bool makePower;

    public int MianActorID()
    {
        return mianActorId;
    }

    /// <summary>An item's field as text; "0" for a field the item lacks.</summary>
    public string GetItemDate(int itemId, int key, bool show)
    {
        return itemsDate.TryGetValue(itemId, out var item) && item.TryGetValue(key, out var value) ? value : "0";
    }

    public string SetColoer(int colorId, string text, bool realColor)
    {
        var rgba = colorId == 10004 || colorId == 20010 ? "E45A5AFF" : colorId == 20008 ? "FFC800FF" : colorId == 20005 ? "7DB9FFFF" : "E1CDAAFF";
        return "<color=#" + rgba + ">" + text + "</color>";
    }

    public void ChangeItemHp(int actorId, int itemId, int value, int injury, bool show)
    {
        itemsDate[itemId][901] = (int.Parse(GetItemDate(itemId, 901, true)) + value).ToString();
    }

    public void LoseItem(int actorId, int itemId, int num, bool removeItem)
    {
        var items = ActorMenu.instance.GetActorItems(actorId, 0);
        if (!items.ContainsKey(itemId)) return;
        items[itemId] -= num;
        if (items[itemId] <= 0) items.Remove(itemId);
    }

    /// <summary>Adds each {itemId, count} to the actor's stock; item id 0 stands for nothing.</summary>
    public void GetItem(int actorId, List<int[]> items, bool newItem, int getTyp, int showTyp)
    {
        var stock = ActorMenu.instance.GetActorItems(actorId, 0);
        foreach (var item in items)
        {
            if (item[0] == 0) continue;
            stock[item[0]] = (stock.TryGetValue(item[0], out var count) ? count : 0) + item[1];
        }
    }

    /// <summary>A new item with its own id, holding a copy of the base item's fields.</summary>
    public int MakeNewItem(int baseId, int temporaryId, int bookObbs, int buffObbs, int sBuffObbs)
    {
        int id = itemsDate.Keys.Max() + 1;
        itemsDate[id] = new Dictionary<int, string>(itemsDate.TryGetValue(baseId, out var item) ? item : new Dictionary<int, string>());
        return id;
    }

    public void SetHomeBuildingValue(int partId, int placeId, int buildingIndex, int key, int value)
    {
        homeBuildingsDate[partId][placeId][buildingIndex][key] = value;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetItemNumber(int actorId, int itemId)
    {
        return actorItemsDate.TryGetValue(actorId, out var items) && items.TryGetValue(itemId, out var count) ? count : 0;
    }
}

public class ActorMenu
{
    public static ActorMenu instance;
    public Dictionary<int, int[]> actorResources = new Dictionary<int, int[]>();

    public Dictionary<int, int> GetActorItems(int actorId, int itemTyp)
    {
        if (!DateFile.instance.actorItemsDate.ContainsKey(actorId)) DateFile.instance.actorItemsDate[actorId] = new Dictionary<int, int>();
        return DateFile.instance.actorItemsDate[actorId];
    }

    public int[] ActorResource(int actorId)
    {
        if (!actorResources.ContainsKey(actorId)) actorResources[actorId] = new int[7];
        return actorResources[actorId];
    }
}

public class UIDate
{
    public static UIDate instance;

    public void ChangeResource(int actorId, int typ, int amount, bool show)
    {
        ActorMenu.instance.ActorResource(actorId)[typ] += amount;
    }
}

public class HomeSystem
{
    public const int mapWidth = 5;
    public static HomeSystem instance;
    public int homeMapPartId;
    public int homeMapPlaceId;
    public int homeMapbuildingIndex;

    /// <summary>The building indices within range of the given one on the home map's grid, itself left out.</summary>
    public List<int> GetBuildingNeighbor(int partId, int placeId, int buildingIndex, int range)
    {
        var neighbors = new List<int>();
        for (int index = 0; index < mapWidth * mapWidth; index++)
        {
            if (index != buildingIndex && System.Math.Abs(index / mapWidth - buildingIndex / mapWidth) <= range && System.Math.Abs(index % mapWidth - buildingIndex % mapWidth) <= range)
            {
                neighbors.Add(index);
            }
        }
        return neighbors;
    }
}

public class MakeSystem : MonoBehaviour
{
    public static MakeSystem instance;
    public Button[] addResourceLevelButton;
    public Button[] removeResourceLevelButton;
    public Text[] useResourceLevelText;
    public Transform[] useResourceLevelHolder;
    public GameObject[] useResource;
    public Text[] useResourceText;
    public Image[] makeStateBack;
    public Text[] makeStateText;
    public Button[] startWorkButton;
    public string buttonMassage;
    public int mianItemId;
    public int secondItemId;
    public int useResourceLevel;
    public int makeItemTyp;
    public int baseMakeTyp;
    public int maxFoodLevel = 1;
    private int makeTyp;
    private int useResourceTyp;
    private int useResourceSize;
    private int usemoney;
    private int useTime;
    private int[] thirdItemId = new int[3];
    private bool itemWindowFix; // read by the mod through reflection
    private readonly Dictionary<int, int> madeItems = new Dictionary<int, int>();

    /// <summary>Builds the make window under this GameObject.</summary>
    private void Awake()
    {
        instance = this;
        addResourceLevelButton = new[] { LevelButton(1), LevelButton(1) };
        removeResourceLevelButton = new[] { LevelButton(-1), LevelButton(-1) };
        useResourceLevelText = new[] { Add<Text>("levelText"), Add<Text>("levelText") };
        useResourceLevelHolder = new[] { Add<Transform>("levelHolder"), Add<Transform>("levelHolder") };
        useResourceText = Enumerable.Range(0, 7).Select(i => Add<Text>("resource" + i)).ToArray();
        useResource = useResourceText.Select(text => text.gameObject).ToArray();
        makeStateBack = Enumerable.Range(0, 4).Select(i => Add<Image>("stateBack" + i)).ToArray();
        makeStateText = makeStateBack.Select(back => back.gameObject.AddComponent<Text>()).ToArray();
        startWorkButton = new[] { Add<Button>("startWork") };
    }

    private T Add<T>(string name) where T : Component, new()
    {
        var go = new GameObject(name);
        go.transform.parent = transform;
        return go.GetComponents<T>().FirstOrDefault() ?? go.AddComponent<T>();
    }

    private Button LevelButton(int step)
    {
        var button = Add<Button>(step > 0 ? "addLevel" : "removeLevel");
        button.onClick.AddPersistentListener(() => SetUseResourceLevel(Mathf.Max(useResourceLevel + step, 0)));
        return button;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowMakeWindow()
    {
        gameObject.SetActive(true);
        UpdateMakeWindow();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMakeWindow(int typ)
    {
        makeTyp = typ;
        mianItemId = 0;
        secondItemId = 0;
        thirdItemId = new int[3];
        useResourceLevel = 0;
        UpdateMakeWindow();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateMakeWindow()
    {
        UpdateUseResource();
    }

    /// <summary>
    /// Per-copy costs from the second material's grade (field 8) and the resource level, none without
    /// a second material; the skill's row (column 13) names the resource used.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateUseResource()
    {
        bool material = secondItemId > 0;
        int grade = int.Parse(DateFile.instance.GetItemDate(secondItemId, 8, true));
        useResourceTyp = material ? int.Parse(DateFile.instance.baseSkillDate[baseMakeTyp - 1][13]) : 0;
        useResourceSize = material ? grade * 10 + useResourceLevel * 5 : 0;
        usemoney = material ? grade * 20 : 0;
        useTime = material ? grade : 0;
        int[] have = ActorMenu.instance.ActorResource(DateFile.instance.MianActorID());
        for (int i = 0; i < useResource.Length; i++)
        {
            int cost = i == 5 ? usemoney : useResourceSize;
            useResource[i].SetActive(material && (i == useResourceTyp || i == 5));
            useResourceText[i].text = DateFile.instance.SetColoer(have[i] < cost ? 10004 : 20004, have[i].ToString(), false) + "/" + cost;
        }
        foreach (var back in makeStateBack) back.gameObject.SetActive(false);
    }

    /// <summary>Sets the level, adds one child a level to each holder and updates the costs.</summary>
    public void SetUseResourceLevel(int level)
    {
        useResourceLevel = level;
        foreach (var holder in useResourceLevelHolder)
        {
            for (int i = 0; i < level; i++) new GameObject("level").transform.parent = holder;
        }
        foreach (var text in useResourceLevelText) text.text = level.ToString();
        UpdateUseResource();
    }

    public int GetSkillLevel(int skillTyp, int actorId, bool addBonus)
    {
        return DateFile.instance.actorSkillsDate[actorId][skillTyp];
    }

    /// <summary>The skill that the building takes off an item's need: ten a building level (its value 1).</summary>
    public int GetItemNeedSkillValue(int itemId, int skillTyp, int partId, int placeId, int buildingIndex, bool show)
    {
        return DateFile.instance.homeBuildingsDate[partId][placeId][buildingIndex][1] * 10;
    }

    /// <summary>The game's own first copy: charges one copy and keeps one item from the make table for the building.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMakeItem()
    {
        var file = DateFile.instance;
        int actorId = file.MianActorID();
        UIDate.instance.ChangeResource(actorId, useResourceTyp, -useResourceSize, false);
        UIDate.instance.ChangeResource(actorId, 5, -usemoney, false);
        file.ChangeItemHp(actorId, mianItemId, -1, 0, true);
        file.LoseItem(ActorMenu.instance.GetActorItems(actorId, 0).ContainsKey(secondItemId) ? actorId : -999, secondItemId, 1, true);
        string[] table = file.makeItemDate[makeItemTyp][int.Parse(file.GetItemDate(secondItemId, 48, true))].Split('|');
        madeItems[HomeSystem.instance.homeMapbuildingIndex] = file.MakeNewItem(int.Parse(table[Random.Range(0, table.Length)]), 0, 0, 50, 20);
    }

    /// <summary>Hands the building's made item to the main actor.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetItem()
    {
        int building = HomeSystem.instance.homeMapbuildingIndex;
        if (!madeItems.ContainsKey(building)) return;
        DateFile.instance.GetItem(DateFile.instance.MianActorID(), new List<int[]> { new[] { madeItems[building], 1 } }, true, 0, 0);
        madeItems.Remove(building);
    }
}
