/*
 * Tests the partner screen: summoning and ranking up partners with item cards, list order, tip
 * markers, the shared highlight and the collection reward. PartnerScreen builds the closed screen
 * from GearKit parts, with a hidden item cell and three hidden Violet coin objects. OpenPartners
 * opens that screen, waits for three cells and runs a few more steps for the icons. Items and
 * CardId read the screen's private list and each cell's partner data through Get, so the asserts
 * can check order by card id. Player data set before opening decides what each cell shows.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Job 14: partner list, summon and rank-up with cards, current partner, collection reward.</summary>
public class PartnerTests : GameTest
{
    /// <summary>
    /// Shortcut to the player data singleton, which each test fills before opening the screen.
    /// </summary>
    static ZalvanoPlayerData Player { get { return ZalvanoPlayerData.instance; } }

    /// <summary>The menu's PartnerUI with its cell prefab and three Violet coins, opened and listed.</summary>
    internal static PartnerUI OpenPartners()
    {
        GearKit.Menu();
        PartnerUI ui = PartnerScreen();
        ui.Open();
        // Waits for three cells, as many partners as these tests use (701, 702 and 713).
        RunUntil(() => Items(ui).Count == 3);
        // Three extra steps with a never-true condition give the partner icons time to load.
        Engine.Run(() => false, 3);   // partner icons
        return ui;
    }

    /// <summary>The closed PartnerUI with its cell prefab and coins, the partner window and skill-unlock prefabs.</summary>
    internal static PartnerUI PartnerScreen()
    {
        GearKit.SkillUnlockPrefab();
        GearKit.Screen<PartnerInfoUI>("UI/ui_partner_info");
        PartnerUI ui = GearKit.Screen<PartnerUI>();
        // The cell prefab is inactive with both tips off, so any tip seen later was set by the
        // list itself.
        ui.partnerItemUI = GearKit.Fill(Child<PartnerItemUI>(ui.gameObject, "partnerItemUI"));
        ui.partnerItemUI.gameObject.SetActive(false);
        ui.partnerItemUI.imageTip_red.SetActive(false);
        ui.partnerItemUI.imageTip_green.SetActive(false);
        ui.violetObj = new GameObject[3];
        for (int i = 0; i < ui.violetObj.Length; i++)
        {
            VioletDropout coin = Child<VioletDropout>(ui.gameObject, "violet" + i);
            coin.gameObject.AddComponent<Animator>();
            // Each coin flies toward the screen's own transform.
            coin.coinFlyTarget = ui.transform;
            ui.violetObj[i] = coin.gameObject;
            coin.gameObject.SetActive(false);
        }
        return ui;
    }

    internal static List<PartnerItemUI> Items(PartnerUI ui)
    {
        // Reads the screen's private field listPartnerItemUI by reflection through Get.
        return (List<PartnerItemUI>)Get(ui, "listPartnerItemUI");
    }

    internal static int CardId(PartnerItemUI item)
    {
        return ((PartnerData)Get(item, "tmpPartnerData")).cardid;
    }

    internal static PartnerInfoUI OpenInfo(PartnerItemUI item)
    {
        // Clicking a cell's icon opens the partner info window; the method waits until that window
        // is on top.
        item.OnClickIcon();
        RunUntil(() => Top<PartnerInfoUI>() != null);
        return Top<PartnerInfoUI>();
    }

    [Fact]
    public void CardsSummonAndRankUpAPartnerThatBecomesCurrent()
    {
        Player.AddItemCount(701, 5);   // star 1: summon 2 cards, rank 1 -> 2 another 2
        PartnerUI ui = OpenPartners();
        PartnerItemUI aria = Items(ui)[0];
        Assert.Equal(701, CardId(aria));
        // Shows cards held over the next cost: five held, two needed to summon.
        Assert.Equal("5/2", aria.textCardCount.text);

        PartnerInfoUI info = OpenInfo(aria);
        // The summon takes 2 cards (5 -> 3), and the rank-up takes 2 more (3 -> 1) and raises the
        // rank to 2. The skill-unlock window it opens is awaited before the partner is set as
        // current.
        info.OnClickSummonBtn();
        info.OnClickRankupBtn();
        RunUntil(() => UIManager.instance.unlockUiList.Count == 1);   // skill 1 comes with rank 1
        info.OnClickSetCurrentBtn();

        ZalvanoPartnerData owned = Assert.Single(Player.ListPartnerData);
        Assert.Equal(701, owned.id);
        Assert.Equal(2, owned.rank);
        Assert.Equal(1, Player.GetItemCount(701));
        Assert.Equal(701, Player.CurrentPartnerID);
        Assert.Equal("20", ui.textTotalAtk.text);   // rank 2, star 1 atk 20 x atkmod 1
        // Setting the partner as current also closes the info window.
        Assert.Null(Top<PartnerInfoUI>());
    }

    [Fact]
    public void ListShowsOwnedThenCardHoldersThenTheRest()
    {
        Player.UnlockPartner(713);
        Player.AddItemCount(702, 1);
        PartnerUI ui = OpenPartners();

        // 713 is owned, 702 has only a card and 701 has neither, which gives this order.
        Assert.Equal(new[] { 713, 702, 701 }, Items(ui).Select(CardId));
    }

    [Fact]
    public void SummonNeedsTheCardCostAndMaxRankTakesNoCards()
    {
        Player.AddItemCount(713, 4);   // star 3 summon costs 5
        // 702 is added directly at rank 5; its 30 cards do not raise it further.
        Player.ListPartnerData.Add(new ZalvanoPartnerData(702, 5));
        Player.AddItemCount(702, 30);
        PartnerUI ui = OpenPartners();

        PartnerInfoUI justina = OpenInfo(Items(ui).First(i => CardId(i) == 713));
        // Four cards against a cost of five: the button is disabled, and a direct click still
        // unlocks nothing and takes no cards.
        Assert.False(justina.btnSummon.interactable);
        justina.OnClickSummonBtn();
        Assert.Null(Player.GetUnlockPartnerData(713));
        Assert.Equal(4, Player.GetItemCount(713));
        justina.OnClickCloseBtn();

        PartnerInfoUI moon = OpenInfo(Items(ui).First(i => CardId(i) == 702));
        Assert.Equal("Max Rank", moon.textCardCount.text);
        moon.OnClickRankupBtn();
        Assert.Equal(5, Player.GetUnlockPartnerData(702).rank);
        Assert.Equal(30, Player.GetItemCount(702));
    }

    [Fact]
    public void ReopenedListMovesEachTipWithItsPartner()
    {
        Player.ListPartnerData.Add(new ZalvanoPartnerData(702, 1));
        Player.AddItemCount(702, 4);   // rank 1 costs 3: green
        Player.AddItemCount(713, 5);   // summon costs 5: red
        PartnerUI ui = OpenPartners();
        Assert.Equal(new[] { 702, 713, 701 }, Items(ui).Select(CardId));
        ui.Close();
        // Calls Close and then the close animation's end callback, so the next Open rebuilds the
        // list.
        ui.OnAnimClose();

        Player.UnlockPartner(701);     // gained outside the list, e.g. in battle
        ui.Open();
        // Owning 701 moves it to the front, and each tip must follow its partner rather than stay
        // at its old cell position.
        RunUntil(() => Items(ui).Select(CardId).SequenceEqual(new[] { 701, 702, 713 }));
        Engine.Run(() => false, 3);

        // In the new order 701, 702, 713, only 702 can rank up (green) and only 713 can be
        // summoned (red).
        Assert.Equal(new[] { false, true, false }, Items(ui).Select(i => i.imageTip_green.activeSelf));
        Assert.Equal(new[] { false, false, true }, Items(ui).Select(i => i.imageTip_red.activeSelf));
    }

    [Fact]
    public void EmptiedCellKeepsTheSharedHighlight()
    {
        Player.UnlockPartner(701);
        PartnerUI ui = OpenPartners();
        PartnerItemUI aria = Items(ui)[0];
        OpenInfo(aria);   // the highlight moves under the cell's icon

        // Emptying the cell that holds the highlight must leave the highlight alive and parented
        // back to the screen itself.
        aria.Setup((ZalvanoPartnerData)null, false);
        Engine.Step();

        Assert.NotNull(ui.imageHighlight);
        Assert.Same(ui.transform, ui.imageHighlight.transform.parent);
    }

    [Fact]
    public void CollectionGoalPaysItsVioletOnceAndMovesToTheNextGoal()
    {
        Player.UnlockPartner(701);   // goal 1: one partner of rank 1, 50 Violet
        // Starting from zero makes the paid amount exact.
        Player.Violet = 0;
        PartnerUI ui = OpenPartners();
        Assert.True(ui.btnPartnerReward.activeSelf);

        ui.OnClickPartnerReward();
        // Each coin's fly step is triggered by hand, in place of the animation event.
        foreach (GameObject coin in ui.violetObj)
            coin.GetComponent<VioletDropout>().FlyToTarget();   // the coin animation's event
        RunUntil(() => ui.violetObj.All(c => !c.activeSelf));
        // The second click comes after the payout; the total of 50 shows the goal paid only once.
        ui.OnClickPartnerReward();

        Assert.Equal(50, (long)Player.Violet);
        Assert.Equal(2, Player.CurrentPartnerCollectID);
        Assert.False(ui.btnPartnerReward.activeSelf);   // goal 2 needs rank 2
        // The new goal id is also written to the save file.
        Assert.Contains("\"CurrentPartnerCollectID\":2", File.ReadAllText(ZalvanoPlayerData.PATH_SAVEFILE));
    }
}
