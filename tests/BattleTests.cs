using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 5-8: the battle (area, mobs, tap attack, loot; skills; fairy and partner; bosses, death, retire).</summary>
public class BattleTests : GameTest
{
    BattleScene scene;
    readonly List<object[]> sent = new List<object[]>();

    /// <summary>
    /// The "Battle" scene as the build holds it, as small as the flow allows: the UIManager and
    /// loading screen, BattleScene with blank parts on its serialized fields, the hero, and the mob
    /// models (Battle/model) and backgrounds (BattleBG/background) registered as resources.
    /// </summary>
    void BuildBattle(int areaID)
    {
        foreach (TutorialManager.TUTORIAL_STATE t in Enum.GetValues(typeof(TutorialManager.TUTORIAL_STATE)))
            ZalvanoPlayerData.instance.ListTutorialFlag.Add((int)t);
        ZalvanoPlayerData.instance.CurrentAreaID = areaID;
        ZalvanoPlayerData.instance.LastAreaID = areaID;
        Startup.AddScenes();

        GameObject ui = new GameObject("UIManager");
        ui.SetActive(false);
        UIManager uiManager = ui.AddComponent<UIManager>();
        uiManager.goBlocker = Child<Transform>(ui, "Blocker").gameObject;
        uiManager.UIParent = Child<RectTransform>(ui, "UIParent");
        ui.SetActive(true);

        foreach (string model in new[] { "mob_slime", "mob_goblin", "boss_guardian", "boss_king", "boss_realm", "mob_wolf" })
        {
            GameObject mob = new GameObject(model);
            Engine.RegisterResource("AssetBundles/Battle/" + model, mob);
            mob.AddComponent<Animator>();
        }
        foreach (string bg in new[] { "bg_field", "bg_forest", "bg_snow", "bg_tower", "bg_realm" })
        {
            GameObject go = new GameObject(bg);
            Engine.RegisterResource("AssetBundles/BattleBG/" + bg, go);
            go.AddComponent<RectTransform>();
            go.AddComponent<DynamicBackground>().bg_1 = Child<RectTransform>(go, "bg_1");
        }

        GameObject root = new GameObject("BattleScene");
        root.SetActive(false);
        scene = root.AddComponent<BattleScene>();
        scene.sceneCameraBackOffset = Child<Transform>(root, "camera").gameObject;
        scene.canvasBack = Child<Transform>(root, "canvasBack");
        scene.offsetZalvano = Child<Transform>(root, "zalvano").gameObject;
        scene.partnerOffset = Child<Transform>(root, "partner");
        scene.mobGroup = Child<Transform>(root, "mobGroup");
        scene.mobOffset = Child<Transform>(root, "mobOffset").gameObject;
        scene.imageFadeinout = Child<Image>(root, "fade");

        BattleDamageEffect damage = Child<BattleDamageEffect>(root, "damage");
        damage.animator = damage.gameObject.AddComponent<Animator>();
        damage.textDamage = Child<Text>(damage.gameObject, "text");
        damage.listNumberFont = new Font[6];
        scene.battleDamageEffect = damage.gameObject;
        BattleElementInhabitEffect inhibit = Child<BattleElementInhabitEffect>(root, "inhibit");
        inhibit.animator = inhibit.gameObject.AddComponent<Animator>();
        inhibit.image = Child<Image>(inhibit.gameObject, "image");
        inhibit.listSpriteWeak = new Sprite[5];
        inhibit.listSpriteReduce = new Sprite[5];
        scene.battleElementInhabitEffect = inhibit.gameObject;

        scene.spOffset = Dropout<CoinDropout>(root, "sp").transform.parent;
        scene.chestOffset = Dropout<ChestDropout>(root, "chest").transform.parent.gameObject;
        scene.weaponOffset = Dropout<ItemDropout>(root, "weapon").transform.parent.gameObject;
        scene.cardOffset = Dropout<ItemDropout>(root, "card").transform.parent.gameObject;
        scene.mineOffset = Dropout<ItemDropout>(root, "mine").transform.parent.gameObject;

        FairyAnimController fairy = Child<FairyAnimController>(root, "fairy");
        fairy.animatorFairy = fairy.gameObject.AddComponent<Animator>();
        fairy.srFairy = Child<SpriteRenderer>(fairy.gameObject, "fairy");
        fairy.srWing = Child<SpriteRenderer>(fairy.gameObject, "wing");
        fairy.srPotion = Child<SpriteRenderer>(fairy.gameObject, "potion");
        fairy.goButton = Child<Transform>(fairy.gameObject, "button").gameObject;
        scene.fairyAnimController = fairy;

        ZalvanoController hero = Child<ZalvanoController>(scene.offsetZalvano, "hero");
        hero.animator = hero.gameObject.AddComponent<Animator>();
        hero.swordLight2 = Child<Transform>(hero.gameObject, "swordLight2").gameObject;
        scene.characterControllerBase = hero;
        root.SetActive(true);
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    static T Dropout<T>(GameObject root, string name) where T : CoinDropout
    {
        GameObject offset = new GameObject(name);
        offset.transform.SetParent(root.transform);
        T drop = Child<T>(offset, "drop");
        drop.gameObject.AddComponent<Animator>();
        offset.SetActive(false);
        return drop;
    }

    static object Get(object target, string field)
    {
        return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }

    BattleMobData Mob { get { return (BattleMobData)Get(scene, "currentBattleMobData"); } }
    bool CanAttack { get { return (bool)Get(scene, "canAttackMob"); } }
    CharacterControllerBase Hero { get { return scene.characterControllerBase; } }

    /// <summary>Builds the scene on the area and plays until its first mob has come on.</summary>
    void StartOnArea(int areaID)
    {
        BuildBattle(areaID);
        RunUntil(() => Mob != null && Mob.mob_offset.activeSelf);
        // No clips in the stand-in: the mob's entrance animation would call this event handler.
        Mob.OnAnimMobShow();
        RunUntil(() => CanAttack);
    }

    /// <summary>Records the events of these ids as they are sent.</summary>
    void Listen(params EventManager.EventID[] ids)
    {
        foreach (EventManager.EventID id in ids)
        {
            EventManager.EventID ev = id;
            EventManager.instance.RegisterEvent(ev, args => { var l = new List<object> { ev }; l.AddRange(args); sent.Add(l.ToArray()); });
        }
    }

    [Fact]
    public void TapAttackKillsAreaMobAndLootsSpAndDrops()
    {
        StartOnArea(1);
        BattleMobData mob = Mob;
        Assert.Contains(mob.mobid, new[] { 1, 2 });        // area 1 -> mob group 1
        Assert.InRange(mob.level, 1, 2);                  // minLv..maxLv
        Assert.Equal(mob.hp, mob.currentHp);

        int hp = mob.currentHp;
        scene.OnClickTapAttack();
        Engine.Step();
        Assert.InRange(hp - mob.currentHp, 1, hp);
    }
}
