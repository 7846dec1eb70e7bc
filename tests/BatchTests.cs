/*
 * Checks batch making end to end in the small world that WorldTest builds. Make resets the queue,
 * stock and window, then calls SetMakeItem, and each test reads back resources, item counts and
 * the workshop's entry in Main.storeMakeItems. GetItem then hands the queued copies out, to a
 * holder chosen by where the main actor is. Later tests check how GetItemNumber and contac combine
 * the main actor's items with the shared holder -999.
 */
using System.Collections.Generic;
using System.Linq;
using makeMore;
using Xunit;

public class BatchTests : WorldTest
{
    public BatchTests(ModFixture mod) : base(mod)
    {
    }

    /// <summary>Makes a batch of count with the given make type, resource level and second material, from a fresh stock and an empty queue.</summary>
    private static void Make(int count, int makeItemTyp = 101, int level = 0, int second = World.SecondMaterial)
    {
        // The queue is cleared first so that the asserts count only this call's copies, not grades
        // left by an earlier Make in the same test.
        Main.storeMakeItems.Clear();
        // Refilling the second material to 2 and setting the main material's field 901 back to 5
        // lets several Make calls in one test start from the same state.
        Items(World.MainActor)[second] = 2;
        DateFile.instance.itemsDate[World.MainMaterial][901] = "5";
        Open(second);
        Window.makeItemTyp = makeItemTyp;
        // This must come after Open, because ShowMakeWindow resets the level to 0.
        Window.useResourceLevel = level;
        // This must also come after Open, because UpdateMakeWindow raises the count to the cap of
        // 4, which would replace this count.
        Main.itemNum = count;
        Window.SetMakeItem();
    }

    /// <summary>How many made items (those of skill 2) the holder has.</summary>
    private static int Made(int actorId)
    {
        // This counts distinct item ids, not quantities, so each made copy is expected to be an
        // item of its own.
        return Items(actorId).Keys.Count(id => DateFile.instance.GetItemDate(id, 41, true) == "2");
    }

    [Fact]
    public void BatchChargesEveryCopyAndQueuesTheExtraOnes()
    {
        Make(3);
        // Each copy costs 20 of resource 1 and 40 of resource 5, so with 3 copies 200 becomes 140
        // and 1000 becomes 880. Field 901 drops from 5 to 2, one per copy.
        Assert.Equal(200 - 3 * 20, Resources(World.MainActor)[1]);
        Assert.Equal(1000 - 3 * 40, Resources(World.MainActor)[5]);
        Assert.Equal("2", DateFile.instance.GetItemDate(World.MainMaterial, 901, true));
        Assert.False(Items(World.MainActor).ContainsKey(World.SecondMaterial));
        // The main actor's 2 second materials are used up, and the third copy takes one of the
        // shared holder's 2.
        Assert.Equal(1, Items(-999)[World.SecondMaterial]);
        // Only the two copies beyond the first are queued, each at grade 1.
        Assert.Equal(new[] { 1, 1 }, QueuedGrades());
    }

    [Fact]
    public void WithSkipOffOnlyTheMainActorsMaterialIsUsed()
    {
        // With skip off, two copies use only the main actor's 2 second materials, and the shared
        // holder keeps its 2.
        Main.settings.skip = false;
        Make(2);
        Assert.False(Items(World.MainActor).ContainsKey(World.SecondMaterial));
        Assert.Equal(2, Items(-999)[World.SecondMaterial]);
    }

    [Fact]
    public void GradeRules()
    {
        // At resource level 20 the grade is 3 while World.Neighbor is listed in
        // homeBuildingsDate[1][2]. Removing it drops the same batch to grade 2.
        Make(2, 101, 20);
        Assert.Equal(new[] { 3 }, QueuedGrades());
        DateFile.instance.homeBuildingsDate[1][2].Remove(World.Neighbor);
        Make(2, 101, 20);
        Assert.Equal(new[] { 2 }, QueuedGrades());

        // With the second material's field 8 at 6, type 101 gives grade 5 and type 901 gives grade
        // 3. At 2, type 1501 gives grade 6.
        DateFile.instance.itemsDate[World.SecondMaterial][8] = "6";
        Make(2, 101);
        Assert.Equal(new[] { 5 }, QueuedGrades());
        Make(2, 901);
        Assert.Equal(new[] { 3 }, QueuedGrades());
        DateFile.instance.itemsDate[World.SecondMaterial][8] = "2";
        Make(2, 1501);
        Assert.Equal(new[] { 6 }, QueuedGrades());
        // Raising the main actor's skill 2 to 30 turns type 101 at level 20 into grade 1.
        DateFile.instance.actorSkillsDate[World.MainActor][2] = 30;
        Make(2, 101, 20);
        Assert.Equal(new[] { 1 }, QueuedGrades());
    }

    [Fact]
    public void SideItems()
    {
        DateFile.instance.itemsDate[World.SideItem][8] = "10";
        DateFile.instance.baseSkillDate[1][16] = "0";
        Make(3);
        // A batch of 3 queues 4 of id 0 beside the made copies.
        Assert.Equal(4, Main.storeMakeItems[World.Workshop][0]);

        DateFile.instance.makePower = true;
        Make(2);
        // With makePower on, 2 copies queue one side item, and the workshop entry holds 3 ids in
        // all.
        Assert.Equal(1, Main.storeMakeItems[World.Workshop][World.SideItem]);
        Assert.Equal(3, Main.storeMakeItems[World.Workshop].Count);

        // 5003 copies the second material's data, so the type 801 batch at level 20 queues one
        // grade-1 copy and 2 of id 0.
        DateFile.instance.itemsDate[5003] = new Dictionary<int, string>(DateFile.instance.itemsDate[World.SecondMaterial]);
        Make(2, 801, 20, 5003);
        Assert.Equal(new[] { 1 }, QueuedGrades());
        Assert.Equal(2, Main.storeMakeItems[World.Workshop][0]);
    }

    [Fact]
    public void OtherMakeTypesMakeOneCopy()
    {
        Open();
        Window.SetMakeWindow(1);
        Open();
        // Type 1 shows a cost of 20, the cost of a single copy, although Open raised the count,
        // and nothing is queued.
        Assert.EndsWith(" / 20", Window.useResourceText[1].text);
        Window.SetMakeItem();
        Assert.Equal(200 - 20, Resources(World.MainActor)[1]);
        Assert.False(Main.storeMakeItems.ContainsKey(World.Workshop));
    }

    [Fact]
    public void CollectingHandsTheQueueToTheMainActor()
    {
        Make(3);
        Window.GetItem();
        // All three copies, the made one and the two queued, reach the main actor, and the
        // workshop entry is removed.
        Assert.Equal(3, Made(World.MainActor));
        Assert.False(Main.storeMakeItems.ContainsKey(World.Workshop));
    }

    [Fact]
    public void CollectingElsewhereGoesToTheSharedHolderAlsoAfterTheCountIsReset()
    {
        Make(3);
        // With mianPlaceId at 9, the two queued copies go to -999 and the directly made copy goes
        // to the main actor.
        DateFile.instance.mianPlaceId = 9;
        Window.GetItem();
        Assert.Equal(2, Made(-999));
        Assert.Equal(1, Made(World.MainActor));

        Make(3);
        // Resetting the count to 1 before collecting still sends both queued copies to -999,
        // raising it to 4.
        Main.itemNum = 1;
        Window.GetItem();
        Assert.Equal(4, Made(-999));
    }

    [Fact]
    public void GetItemNumberAlsoLooksInTheSharedHolder()
    {
        Assert.Equal(2, DateFile.instance.GetItemNumber(World.MainActor, World.SecondMaterial));
        Assert.Equal(3, DateFile.instance.GetItemNumber(World.MainActor, World.PublicItem));
        Assert.Equal(1, DateFile.instance.GetItemNumber(World.MainActor, World.MainMaterial));
        Assert.Equal(1, DateFile.instance.GetItemNumber(World.MainActor, 4242));
    }

    [Fact]
    public void ContacMergesTheMainActorsItemsIntoTheSharedHolder()
    {
        Main.contac();
        // contac adds the main actor's 2 second materials to the shared holder's 2 and brings over
        // the main material.
        Assert.Equal(4, Items(-999)[World.SecondMaterial]);
        Assert.Equal(1, Items(-999)[World.MainMaterial]);

        World.Start();
        Main.settings.skip = false;
        Main.contac();
        Assert.Equal(2, Items(-999).Count);
    }
}
