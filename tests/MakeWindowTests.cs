/*
 * Checks the make window's count controls, cost texts and make states. ShowMakeWindow builds the
 * cloned add and remove buttons and count texts kept in Main. UpdateMakeWindow sets the cap
 * Main.maxNum and the count Main.itemNum. UpdateUseResource multiplies the shown costs by the
 * count and sets the state texts and the start button. SetMakeWindow decides whether the
 * materials, the level and the patch's makeTyp are kept.
 */
using System.Linq;
using System.Reflection;
using makeMore;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MakeWindowTests : WorldTest
{
    public MakeWindowTests(ModFixture mod) : base(mod)
    {
    }

    /// <summary>Redraws the costs and state through the game's step and gives the shown state texts.</summary>
    private static string StateAfterUpdate()
    {
        Window.UpdateUseResource();
        // Only active state backs are read, taking the first Text of each, so the result holds
        // just the states now shown, joined by "|".
        return string.Join("|", Window.makeStateBack.Where(back => back.gameObject.activeSelf).Select(back => back.gameObject.GetComponents<Text>()[0].text));
    }

    [Fact]
    public void ShowMakeWindowResetsTheLevelAndClonesTheCountControls()
    {
        // Setting level 2 beforehand shows that ShowMakeWindow puts the level back to 0 and
        // destroys the old level child.
        Window.SetUseResourceLevel(2);
        var levelChild = Window.useResourceLevelHolder[0].GetChild(0);
        Window.ShowMakeWindow();
        Assert.Equal(0, Window.useResourceLevel);
        // Unity's overloaded == makes a destroyed object compare equal to null, so this checks
        // that the child was destroyed.
        Assert.True(levelChild.gameObject == null);
        Assert.Equal(2, Main.addNumButton.Count);
        Assert.Equal(2, Main.removeNumButton.Count);
        var source = Window.addResourceLevelButton[0];
        var clone = Main.addNumButton[0];
        Assert.False(ReferenceEquals(source, clone));
        Assert.Same(source.transform.parent, clone.transform.parent);
        // Each clone is a new button under the same parent, placed 12 units below its source. The
        // count text sits 4 units below the level text.
        Assert.Equal(source.transform.position.y - 12, clone.transform.position.y);
        // Exactly one click action per clone, so that a click fires a single handler.
        Assert.Single(clone.gameObject.GetComponents<Main.AddClickAction>());
        Assert.Single(Main.removeNumButton[0].gameObject.GetComponents<Main.RemoveClickAction>());
        Assert.Equal(Window.useResourceLevelText[0].transform.position.y - 4, Main.numTexts[1].transform.position.y);
        Assert.Equal("数量×1(max 20)", Main.numTexts[1].text);
    }

    [Fact]
    public void CloneClicksLeaveTheLevelAloneAndDestroyedClonesAreRebuilt()
    {
        Window.ShowMakeWindow();
        // A clone click changes only the count, while the original level button still raises the
        // level.
        Click(Main.addNumButton[0]);
        Assert.Equal(0, Window.useResourceLevel);
        Click(Window.addResourceLevelButton[0]);
        Assert.Equal(1, Window.useResourceLevel);

        // After a clone is destroyed, ShowMakeWindow builds it again, keeping two buttons and two
        // texts.
        Object.Destroy(Main.addNumButton[0].gameObject);
        Window.ShowMakeWindow();
        Assert.True(Main.addNumButton[0] != null);
        Assert.Equal(2, Main.addNumButton.Count);
        Assert.Equal(2, Main.numTexts.Count);
    }

    [Fact]
    public void CountClicksStayWithinOneAndTheCap()
    {
        Open();
        // Open set the count to the cap of 4, so another add stays at 4, and five removes stop at
        // 1.
        Click(Main.addNumButton[0]);
        Assert.Equal(4, Main.itemNum);
        for (int i = 0; i < 5; i++) Click(Main.removeNumButton[1]);
        Assert.Equal(1, Main.itemNum);
        Click(Main.addNumButton[1]);
        Assert.Equal(2, Main.itemNum);
        // Every count text shows 2 of 4, and the costs double: 20 and 40 per copy become 40 and
        // 80.
        Assert.All(Main.numTexts, text => Assert.Equal("数量×2(max 4)", text.text));
        Assert.EndsWith(" / 40", Window.useResourceText[1].text);
        Assert.EndsWith(" / 80", Window.useResourceText[5].text);
    }

    [Fact]
    public void UpdateMakeWindowCapsTheCountByDurabilityAndStock()
    {
        Open();
        Assert.Equal(4, Main.maxNum);
        // The count is raised to the cap, not left at the 1 that WorldTest sets.
        Assert.Equal(4, Main.itemNum);
    }

    [Fact]
    public void CapBranches()
    {
        Open();
        // With skip off, only the main actor's 2 second materials count, so the cap is 2.
        Main.settings.skip = false;
        Window.UpdateMakeWindow();
        Assert.Equal(2, Main.maxNum);
        // With none of the second material held, the cap is -1 and the count falls back to 1.
        Items(World.MainActor).Remove(World.SecondMaterial);
        Window.UpdateMakeWindow();
        Assert.Equal(-1, Main.maxNum);
        Assert.Equal(1, Main.itemNum);
        Items(World.MainActor)[World.SecondMaterial] = 2;

        // The main material's field 901 at 1 caps the count at 1.
        DateFile.instance.itemsDate[World.MainMaterial][901] = "1";
        Window.UpdateMakeWindow();
        Assert.Equal(1, Main.maxNum);

        DateFile.instance.itemsDate[World.MainMaterial][901] = "5";
        // The second material's field 47 at 2 also caps at 1, and the count follows the cap.
        DateFile.instance.itemsDate[World.SecondMaterial][47] = "2";
        Window.UpdateMakeWindow();
        Assert.Equal(1, Main.maxNum);
        Assert.Equal(1, Main.itemNum);

        // With no second material chosen, the cap is -1, the text shows "max - " and the add
        // button leaves the count at 1.
        Window.secondItemId = 0;
        Window.UpdateMakeWindow();
        Assert.Equal(-1, Main.maxNum);
        Assert.Equal("数量×1(max - )", Main.numTexts[0].text);
        Click(Main.addNumButton[0]);
        Assert.Equal(1, Main.itemNum);
    }

    [Fact]
    public void CostTextsShowHaveAgainstCostTimesCount()
    {
        Open();
        // Each text is the colored amount held, then " / " and the cost times the count: 20×4=80
        // and 40×4=160. Color 20004 marks enough.
        Assert.Equal(DateFile.instance.SetColoer(20004, "200", false) + " / 80", Window.useResourceText[1].text);
        Assert.Equal(DateFile.instance.SetColoer(20004, "1000", false) + " / 160", Window.useResourceText[5].text);
        // Holding 79 of 80 switches the color to 10004 and disables the start button.
        Resources(World.MainActor)[1] = 79;
        Window.UpdateUseResource();
        Assert.Equal(DateFile.instance.SetColoer(10004, "79", false) + " / 80", Window.useResourceText[1].text);
        Assert.False(Window.startWorkButton[0].interactable);

        // For make type 1 the count controls are hidden.
        Window.SetMakeWindow(1);
        Assert.False(Main.addNumButton[0].gameObject.activeSelf);
        Assert.False(Main.numTexts[0].gameObject.activeSelf);
    }

    [Fact]
    public void MakeStatesFollowTheMaterialsSkillAndResources()
    {
        // Each step fixes one condition, so the state moves through the checks in order until
        // "Ready to make", which enables the start button that "Cannot be made" left disabled.
        Window.ShowMakeWindow();
        Assert.Contains("No main material", StateAfterUpdate());
        Window.mianItemId = World.MainMaterial;
        DateFile.instance.itemsDate[World.MainMaterial][901] = "0";
        Assert.Contains("Worn out", StateAfterUpdate());
        DateFile.instance.itemsDate[World.MainMaterial][901] = "5";
        Assert.Contains("No second material", StateAfterUpdate());
        Window.secondItemId = World.SecondMaterial;
        // The second material's field 43 at 500 gives "Skill too low", while 40 passes.
        DateFile.instance.itemsDate[World.SecondMaterial][43] = "500";
        Assert.Contains("Skill too low", StateAfterUpdate());
        DateFile.instance.itemsDate[World.SecondMaterial][43] = "40";
        Resources(World.MainActor)[5] = 0;
        Assert.Contains("Resources short", StateAfterUpdate());
        Resources(World.MainActor)[5] = 1000;
        Window.makeItemTyp = 0;
        Assert.Contains("Cannot be made", StateAfterUpdate());
        Assert.False(Window.startWorkButton[0].interactable);
        Window.makeItemTyp = 101;
        Assert.Contains("Ready to make", StateAfterUpdate());
        Assert.True(Window.startWorkButton[0].interactable);
    }

    [Fact]
    public void SwitchingFromTypeZeroClearsTheMaterialsElseTheGameSwitches()
    {
        Open();
        // thirdItemId is private, so it is read by reflection. The array is then cleared in place,
        // which the held reference shows.
        var third = (int[])typeof(MakeSystem).GetField("thirdItemId", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Window);
        third[1] = 9;
        Window.SetUseResourceLevel(3);
        // Leaving type 0, SetMakeWindow(1) clears the main, second and third materials but keeps
        // level 3, and the patch records type 1.
        Window.SetMakeWindow(1);
        Assert.Equal(new[] { 0, 0 }, new[] { Window.mianItemId, Window.secondItemId });
        Assert.Equal(new[] { 0, 0, 0 }, third);
        Assert.Equal(3, Window.useResourceLevel);
        Assert.Equal(1, Main.MakeSystem_UpdateUseResource_Patch.makeTyp);

        // Switching from type 1 to 2 takes the game's path instead, which resets the level to 0.
        Window.SetMakeWindow(2);
        Assert.Equal(0, Window.useResourceLevel);
        Assert.Equal(2, Main.MakeSystem_UpdateUseResource_Patch.makeTyp);
    }
}
