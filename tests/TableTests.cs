/*
 * Checks table loading through LoadTable and TableManager. Each named table loads into its typed
 * class, and loading a table again hands back the same cached object. Decimals in the table files
 * read the same under a comma-decimal culture. A name with no file calls back with null and leaves
 * nothing cached.
 */
using System.Globalization;
using System.Linq;
using Xunit;

/// <summary>Job 2: every table the code loads comes from the shipped files through TableManager.</summary>
public class TableTests : GameTest
{
    [Fact]
    public void EveryTableLoadsTypedRowsAndIsCached()
    {
        // Most tables only need to load, but a few spot values prove the rows are typed: the area
        // list for 1 has entries, and total attack 250 maps to offline level 2.
        Assert.NotEmpty(LoadTable<AreaTable>("area").GetAreaList(1));
        Assert.NotNull(LoadTable<QuestTable>("quest"));
        Assert.NotNull(LoadTable<MobGroupTable>("mob_group"));
        Assert.NotNull(LoadTable<MobTable>("mob"));
        Assert.NotNull(LoadTable<MobStatsTable>("mob_stats"));
        Assert.NotNull(LoadTable<CharacterTable>("character"));
        Assert.NotNull(LoadTable<SkillTable>("skill"));
        Assert.NotNull(LoadTable<ItemTable>("item"));
        Assert.NotNull(LoadTable<WeaponTable>("weapon"));
        Assert.NotNull(LoadTable<WeaponStatTable>("weapon_stat"));
        Assert.NotNull(LoadTable<DropgroupTable>("dropgroup"));
        Assert.NotNull(LoadTable<PartnerTable>("partner"));
        Assert.NotNull(LoadTable<PartnerRankupTable>("partner_rankup"));
        Assert.NotNull(LoadTable<PartnerCollectTable>("partner_collect"));
        Assert.Equal(2, LoadTable<OfflineRewardTable>("offline_reward").GetOfflineRewardDataByPartnerTotalAtk(250).offlineSpLv);
        Assert.NotNull(LoadTable<IndexSetTable>("indexSet"));
        Assert.NotNull(LoadTable<TutorialTable>("tutorial"));
        Assert.NotEmpty(LoadTable<LocalizationTable>("localization").dicTableData);
        Assert.NotNull(LoadTable<IntervalTable>("interval"));
        Assert.NotNull(LoadTable<RealmTable>("realm"));
        Assert.NotNull(LoadTable<MapTable>("map"));
        Assert.NotNull(LoadTable<GodRealmTable>("godRealm"));
        Assert.NotNull(LoadTable<IndexDialogTable>("indexDialog"));
        Assert.NotNull(LoadTable<ChapterTable>("chapter"));
        Assert.NotNull(LoadTable<SectionTable>("section"));
        Assert.NotNull(LoadTable<ChestTable>("chest"));
        Assert.NotNull(LoadTable<ShopTable>("shop"));
        Assert.NotNull(LoadTable<ShopVioletTable>("shop_violet"));
        Assert.NotNull(LoadTable<DialogTable>("dialog"));

        AreaTable cached = null;
        // The table is already loaded, and the test expects its callback to run before LoadTable
        // returns; the cached object is then the very instance GetLoadedTable holds.
        TableManager.instance.LoadTable<AreaTable>("area", (n, t) => cached = t);
        Assert.Same(TableManager.instance.GetLoadedTable<AreaTable>("area"), cached);
    }

    /// <summary>On a device whose locale writes decimals with a comma, the point decimals of the tables read the same.</summary>
    [Fact]
    public void DecimalsReadTheSameUnderACommaDecimalLocale()
    {
        // In de-DE a comma separates decimals, so parsing "1.2" with the current culture would
        // yield 12 rather than 1.2.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            MobData mob = LoadTable<MobTable>("mob").dicTableData[2];
            Assert.Equal(new[] { 1.2f, 2.5f }, new[] { mob.hpMod, mob.aspd });
            SkillTable skills = LoadTable<SkillTable>("skill");
            Assert.Equal(new[] { 0.3f, 1.5f }, new[] { skills.dicTableData[11].power, skills.dicTableData[5].rune_value });
            Assert.Equal(2.5f, LoadTable<PartnerTable>("partner").dicTableData[702].atkpen);
            Assert.Equal(1.5f, LoadTable<WeaponTable>("weapon").dicTableData[2001].atkMod);
            Assert.Equal(60d, LoadTable<RealmTable>("realm").listTableData.Min(x => x.time));
            Assert.Equal(1f, LoadTable<CharacterTable>("character").listTableData[0].aspd);
        }
        finally
        {
            // The culture is set back to invariant even if an assertion fails, so later tests do
            // not run under de-DE.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }
    }

    [Fact]
    public void MissingTableCallsBackNull()
    {
        bool called = false;
        // The table starts out non-null, so Assert.Null proves that the callback replaced it with
        // null.
        AreaTable table = new AreaTable();
        TableManager.instance.LoadTable<AreaTable>("no_such_table", (n, t) => { called = true; table = t; });
        // The callback for a missing table may arrive on a later frame, so frames are pumped until
        // it has run.
        RunUntil(() => called);
        Assert.Null(table);
        Assert.Null(TableManager.instance.GetLoadedTable<AreaTable>("no_such_table"));
    }
}
