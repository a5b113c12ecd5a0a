/*
 * Checks the battle's number rules as xunit facts: BattleFormula's element table, the tap and
 * skill damage ranges, drop-group rolls, and four boss classes that gate the damage they take.
 * Each fact builds its own hero through Hero and its mobs through Mob, which reads the shipped mob
 * and mob_stats tables through GameTest's LoadTable. Boss facts call BossUI first, so the banner
 * prefab resolves and the boss's attacks are collected in a list. They then drive CalculateDamage
 * hit by hit and check the running HP and animator state. Damage checks are ranges because the
 * formula spreads each hit by 0.9 to 1.1, so each bound is roughly the product of the factors
 * times 0.9 or 1.1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules the battle rests on: BattleFormula's element and crit rules, drop categories, boss rules.</summary>
public class BattleFormulaTests : GameTest
{
    static CharacterControllerBase Hero(int atk, ZalvanoElement element)
    {
        // battleHP starts above zero because a hero at 0 HP deals no damage, as the tap fact
        // shows. Both element buffs are set to 1 so they leave the product unchanged until a fact
        // raises one.
        CharacterControllerBase hero = new GameObject("hero").AddComponent<CharacterControllerBase>();
        hero.battleAtk = atk;
        hero.battleHP = 100;
        hero.element = element;
        hero.battleWeaponElementBuff = 1f;
        hero.battlePartnerElementBuff = 1f;
        return hero;
    }

    /// <summary>A mob set up from the shipped mob and mob_stats rows, as BattleScene does.</summary>
    static T Mob<T>(int mobID, int level) where T : BattleMobData
    {
        MobData mobData = LoadTable<MobTable>("mob").dicTableData[mobID];
        MobStatsData stats = LoadTable<MobStatsTable>("mob_stats").dicTableData[level];
        GameObject go = new GameObject("mob");
        T mob = go.AddComponent<T>();
        // Boss facts read animator.currentState and triggers later, so each mob is given its own
        // Animator before Setup runs.
        mob.animator = go.AddComponent<Animator>();
        mob.Setup(mobData, stats);
        return mob;
    }

    /// <summary>
    /// The three-element cycle is fire over wind, wind over ice and ice over fire, each at 1.5, and
    /// the reverse match gives 0.5. Holy and dark each take 1.5 from the other. A same-element
    /// match, none, or holy against a cycle element gives 1.
    /// </summary>
    [Fact]
    public void ElementInhibitFollowsTheCycleAndHolyDark()
    {
        Assert.Equal(1.5f, BattleFormula.ElementInhibit(ZalvanoElement.fire, ZalvanoElement.wind));
        Assert.Equal(1.5f, BattleFormula.ElementInhibit(ZalvanoElement.wind, ZalvanoElement.ice));
        Assert.Equal(1.5f, BattleFormula.ElementInhibit(ZalvanoElement.ice, ZalvanoElement.fire));
        Assert.Equal(0.5f, BattleFormula.ElementInhibit(ZalvanoElement.wind, ZalvanoElement.fire));
        Assert.Equal(0.5f, BattleFormula.ElementInhibit(ZalvanoElement.ice, ZalvanoElement.wind));
        Assert.Equal(0.5f, BattleFormula.ElementInhibit(ZalvanoElement.fire, ZalvanoElement.ice));
        Assert.Equal(1.5f, BattleFormula.ElementInhibit(ZalvanoElement.holy, ZalvanoElement.dark));
        Assert.Equal(1.5f, BattleFormula.ElementInhibit(ZalvanoElement.dark, ZalvanoElement.holy));
        Assert.Equal(1f, BattleFormula.ElementInhibit(ZalvanoElement.fire, ZalvanoElement.fire));
        Assert.Equal(1f, BattleFormula.ElementInhibit(ZalvanoElement.none, ZalvanoElement.wind));
        Assert.Equal(1f, BattleFormula.ElementInhibit(ZalvanoElement.holy, ZalvanoElement.fire));
    }

    [Fact]
    public void TapDamageAppliesElementDefenseCritAndDeadHero()
    {
        // The product on a normal hit is 100 x 0.8 x 1.5 = 120, which the spread turns into
        // 108..132.
        BattleMobData guardian = Mob<BattleMobData>(3, 4);            // wind, defMod 0.8
        CharacterControllerBase hero = Hero(100, ZalvanoElement.fire);
        Assert.InRange(BattleFormula.CalculateAtkDamage(hero, guardian), 107, 132);        // 100 x 0.8 x 1.5 x 0.9..1.1
        // A crit makes it 180, so the range is 162..198.
        Assert.InRange(BattleFormula.CalculateAtkDamage(hero, guardian, true), 161, 198);  // x1.5 on crit
        ZalvanoPlayerData.instance.fairySkillCriMultiplier = 2f;
        // The fairy multiplier of 2 scales the crit factor to 1.5 x 2 = 3, which gives 360, or
        // 324..396. The multiplier stays set for the rest of the fact, but the calls after this
        // one are not crits.
        Assert.InRange(BattleFormula.CalculateAtkDamage(hero, guardian, true), 323, 396);  // fairy crit multiplier
        hero.battleWeaponElementBuff = 2f;
        // With the weapon buff at 2 the hit is 240, or 216..264.
        Assert.InRange(BattleFormula.CalculateAtkDamage(hero, guardian), 215, 264);        // weapon element buff
        hero.battleHP = 0;
        // At 0 HP the result is exactly 0, with no spread applied.
        Assert.Equal(0, BattleFormula.CalculateAtkDamage(hero, guardian));
    }

    [Fact]
    public void SkillDamageRuneAddsOnlyOnCritAndTrialUsesRuneValue()
    {
        SkillTable skills = LoadTable<SkillTable>("skill");
        SkillData critRune = skills.GetSkillData(3);                  // power 3, add_cri_damage 0.5
        BattleMobData slime = Mob<BattleMobData>(1, 1);               // none, sdefMod 1
        CharacterControllerBase hero = Hero(100, ZalvanoElement.none);
        // The skill hit is 100 x 3 x 1 = 300, or 270..330.
        Assert.InRange(BattleFormula.CalculateSkillDamage(hero, critRune, slime, false), 269, 331);
        // A crit with this rune applies 1.5 twice: 675, or about 607..742.
        Assert.InRange(BattleFormula.CalculateSkillDamage(hero, critRune, slime, true), 606, 743);  // x1.5 x1.5
        // The same crit with skill 1, whose rune adds nothing, stays at 450, or 405..495.
        Assert.InRange(BattleFormula.CalculateSkillDamage(hero, skills.GetSkillData(1), slime, true), 404, 496);
        // The trial overload: atk x rune_value, no spread, no crit.
        Assert.Equal(200, BattleFormula.CalculateSkillDamage(hero, skills.GetSkillData(8), slime));
    }

    [Fact]
    public void DropCategoriesWeightChancesAndCardChances()
    {
        DropgroupTable drops = LoadTable<DropgroupTable>("dropgroup");
        // A fixed seed makes the 2000 rolls repeatable under the engine's Random, so the count
        // bounds hold from run to run.
        Random.InitState(7);
        int item2 = 0, chance = 0, card = 0;
        for (int i = 0; i < 2000; i++)
        {
            // Group 4 always yields exactly one row. Item 2 holds the 70 share, so about 1400 of
            // 2000 rolls are expected, and the test allows plus or minus 100.
            DropgroupData weighted = Assert.Single(drops.GetDropgroupDataListByDropGroupId(new[] { 4 }));  // weight 70/30
            item2 += weighted.itemId == 2 ? 1 : 0;
            chance += drops.GetDropgroupDataListByDropGroupId(new[] { 1 }).Count;   // chances 3000 = 30%
            card += drops.GetDropgroupDataListByDropGroupId(new[] { 3 }).Count;     // cardChances 500 = 5%
        }
        // The expected counts are 2000 x 0.7 = 1400, 2000 x 0.3 = 600 and 2000 x 0.05 = 100.
        Assert.InRange(item2, 1300, 1500);
        Assert.InRange(chance, 500, 700);
        Assert.InRange(card, 60, 140);
        // The partner card-drop multiplier scales card chances only: 5% x 20 always drops.
        Assert.Equal(new[] { 3, 7 }, drops.GetDropgroupDataListByDropGroupId(new[] { 3, 6 }, 20f).Select(d => d.id));
        // An unknown group gives an empty list rather than an exception.
        Assert.Empty(drops.GetDropgroupDataListByDropGroupId(new[] { 99 }));
    }

    [Fact]
    public void FixedHpBossLosesOneHpPerHit()
    {
        // The king's HP is 10 whatever its level-7 stats say, and a hit of 9999 removes only 1.
        BattleBoss_04 king = Mob<BattleBoss_04>(4, 7);
        Assert.Equal(10, king.currentHp);
        Assert.Equal(1, king.CalculateDamage(9999));
        Assert.Equal(9, king.currentHp);
    }

    /// <summary>
    /// The UIManager and the boss banner prefab (UI/ui_boss_skill_effect); records the damage the
    /// boss deals (BattleBossAtk) in the returned list.
    /// </summary>
    static List<float> BossUI()
    {
        BuildUIManager();
        GameObject banner = new GameObject("ui_boss_skill_effect");
        Engine.RegisterResource("AssetBundles/UI/ui_boss_skill_effect", banner);
        banner.AddComponent<RectTransform>();
        banner.AddComponent<CanvasGroup>();
        banner.AddComponent<Animator>();
        banner.AddComponent<BossSkillEffectUI>().textSkillName = banner.AddComponent<UnityEngine.UI.Text>();
        List<float> bossAtk = new List<float>();
        // The handler casts args[0] to float, so the BattleBossAtk event must carry the damage as
        // its first argument.
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleBossAtk, args => bossAtk.Add((float)args[0]));
        return bossAtk;
    }

    /// <summary>
    /// The defense starts once HP falls under 80%. The hit that crosses the line still lands in
    /// full; 600 - 200 = 400 is 66.7%.
    /// </summary>
    [Fact]
    public void DefenseBossTakesATenthUntilSkillZeroBreaksItThenDouble()
    {
        BossUI();
        ZalvanoPlayerData.instance.ListTutorialFlag.Add((int)TutorialManager.TUTORIAL_STATE.SKILL_BREAK);
        BattleBoss_02 boss = Mob<BattleBoss_02>(3, 4);                // hp 120 x 5 = 600
        Engine.Step();

        Assert.Equal(200, boss.CalculateDamage(200));                 // to 400, under 80%: defense
        // While the boss defends, each hit is cut to a tenth: 100 becomes 10.
        Assert.Equal(10, boss.CalculateDamage(100));
        EventManager.instance.SendEvent(EventManager.EventID.BattleSkillStart, 1);
        Assert.Equal(10, boss.CalculateDamage(100));                  // only skill 0 breaks it
        EventManager.instance.SendEvent(EventManager.EventID.BattleSkillStart, 0);
        Assert.Equal(100, boss.CalculateDamage(100));                 // the breaking hit lands in full
        // Once the defense is broken, damage is doubled: 50 becomes 100.
        Assert.Equal(100, boss.CalculateDamage(50));                  // BREAK doubles
    }

    /// <summary>
    /// The trace is 600, then 500 (83%), then 400 (66.7%, below 75%), where the boss starts its
    /// skill.
    /// </summary>
    [Fact]
    public void CounterBossDefendsAfterItsSkillCountersEveryTenthHitAndSkillZeroInterrupts()
    {
        List<float> bossAtk = BossUI();
        BattleBoss_Counter01 boss = Mob<BattleBoss_Counter01>(3, 4);  // hp 600, atk 24
        Engine.Step();

        Assert.Equal(100, boss.CalculateDamage(100));
        Assert.Equal(100, boss.CalculateDamage(100));                 // to 400, under 75%: skill
        Assert.Equal("skill", boss.animator.currentState);
        // The hand call stands in for the skill clip's event; the defense starts from there.
        boss.OnAnimSkillEnd();                                        // as the skill animation ends: defense
        // Nine defended hits take 90, leaving 310, and bring no counter.
        for (int hit = 1; hit < 10; hit++)
            Assert.Equal(10, boss.CalculateDamage(100));
        Assert.Empty(bossAtk);
        boss.CalculateDamage(100);                                    // the 10th hit is countered
        // The counter attack lands in a later frame, so the fact waits for it rather than reading
        // the list at once.
        RunUntil(() => bossAtk.Count == 1);
        // The boss atk is 24, so its hit ranges over 21.6..26.4.
        Assert.InRange(bossAtk[0], 21.6f, 26.4f);                     // atk x 0.9..1.1
        boss.OnAnimAtk2End();

        EventManager.instance.SendEvent(EventManager.EventID.BattleSkillStart, 1);
        // The tenth hit brought HP to 300, and this one brings it to 290.
        Assert.Equal(10, boss.CalculateDamage(100));                  // only skill 0 interrupts
        EventManager.instance.SendEvent(EventManager.EventID.BattleSkillStart, 0);
        Assert.Equal(100, boss.CalculateDamage(100));                 // to 190
        Assert.Equal("interrupt", boss.animator.currentState);
        // 190 - 100 = 90, which is 15%, below 30%.
        boss.CalculateDamage(100);                                    // under 30%: skill again
        Assert.Equal("skill", boss.animator.currentState);
    }

    /// <summary>
    /// The spell time is checked in frames at 30 per second.
    /// </summary>
    [Fact]
    public void ShieldBossBlocksUntilItsPointsAreHitAwayAndHealsAnUnbrokenShield()
    {
        BossUI();
        GameObject go = new GameObject("ui_breakShield");
        Engine.RegisterResource("AssetBundles/UI/ui_breakShield", go);
        go.AddComponent<RectTransform>();
        BreakShieldUI prefab = go.AddComponent<BreakShieldUI>();
        prefab.canvasGroup = go.AddComponent<CanvasGroup>();
        prefab.activeObj = new GameObject("active");
        prefab.activeObj.transform.SetParent(go.transform);
        prefab.slider_shield = prefab.activeObj.AddComponent<UnityEngine.UI.Slider>();
        prefab.slider_shieldBg = new GameObject("bg").AddComponent<UnityEngine.UI.Slider>();
        prefab.slider_shieldBg.transform.SetParent(go.transform);
        prefab.slider_time = new GameObject("time").AddComponent<UnityEngine.UI.Slider>();
        prefab.slider_time.transform.SetParent(go.transform);
        prefab.timeText = prefab.slider_time.gameObject.AddComponent<UnityEngine.UI.Text>();
        BattleBoss_Shield01 boss = Mob<BattleBoss_Shield01>(3, 4);    // hp 600: shields at 540, 360, 180
        // The boss makes its own BreakShieldUI from the registered prefab, so the fact waits for
        // an instance that is not the prefab itself.
        RunUntil(() => Object.FindObjectOfType<BreakShieldUI>() != null && Object.FindObjectOfType<BreakShieldUI>() != prefab);
        BreakShieldUI ui = Object.FindObjectsOfType<BreakShieldUI>().First(u => u != prefab);

        Assert.Equal(100, boss.CalculateDamage(100));                 // to 500, under 90%: 20 points
        Assert.Equal("skill", boss.animator.currentState);
        // Nineteen hits each take 0 damage and use up one shield point each, while the shield
        // display stays up.
        for (int hit = 1; hit < 20; hit++)
            Assert.Equal(0, boss.CalculateDamage(100));
        Assert.True(ui.activeObj.activeSelf);
        Assert.Equal(0, boss.CalculateDamage(100));                   // the 20th breaks it
        Assert.Equal("interrupt", boss.animator.currentState);
        Assert.False(ui.activeObj.activeSelf);

        // 500 - 200 = 300, which is 50% of 600.
        Assert.Equal(200, boss.CalculateDamage(200));                 // to 300, under 60%: 30 points
        // 160 frames at 30 per second is about 5.3 s, just past the 5 s spell time, so the shield
        // runs out unbroken.
        Engine.Run(() => false, 160);                                 // not broken in spellTime 5 s
        // The heal is 10% of 600, so 300 + 60 = 360.
        Assert.Equal(360, boss.currentHp);                            // healed 10% of hp
        Assert.Equal(0, boss.CalculateDamage(100));                   // and shielded again
    }

    /// <summary>
    /// Times are in frames at 30 per second, so 2 s equals 60 frames.
    /// </summary>
    [Fact]
    public void SmashBossChargesAfterThreeAttacksAndSkillZeroInterruptsTheCharge()
    {
        List<float> bossAtk = BossUI();
        BattleBoss_Smash01 boss = Mob<BattleBoss_Smash01>(3, 4);      // atk 24, aspd 2
        Engine.Step();
        boss.OnAnimMobShow();                                         // as the entrance ends: attacks start

        // Three 2 s attacks and 2 s more make about 8 s, or 240 frames, within the 300-frame
        // limit.
        RunUntil(() => boss.animator.GetBool("isSkill"), 300);        // 3 attacks of 2 s, then 2 s
        Assert.Empty(bossAtk);                                        // plain attacks hit through their animation
        // The 5 s charge is 150 frames, within the 200-frame limit.
        RunUntil(() => bossAtk.Count == 1, 200);                      // ChargeTime 5 s, then the smash
        // 24 x 3 = 72, which the spread turns into 64.8..79.2.
        Assert.InRange(bossAtk[0], 64.8f, 79.2f);                     // atk x 0.9..1.1 x MagnifyingPower 3

        RunUntil(() => boss.animator.GetBool("isSkill"), 300);
        // Skill 0 has to start and end while the charge runs for the interrupt trigger to be set.
        EventManager.instance.SendEvent(EventManager.EventID.BattleSkillStart, 0);
        EventManager.instance.SendEvent(EventManager.EventID.BattleSkillEnd);
        Assert.Contains("isInterrupt", boss.animator.triggers);
        // 200 frames outlast the 150-frame charge, so any smash would have landed within them.
        Engine.Run(() => false, 200);
        Assert.Single(bossAtk);                                       // no smash after the interrupt
    }
}
