/*
 * Lists story chapters for the main or sub tab. A coroutine destroys the old units and builds one
 * unit per visible chapter of the tab. Each unit gets its sections and, when found, the partner
 * named by the first section's reqId. Tag buttons restyle the tabs and rebuild, and destroying the
 * UI stops a build that is still running.
 */
using System.Collections;
using System.Collections.Generic;
using MovementEffects;
using UnityEngine;
using UnityEngine.UI;

public class StoryReviewUI : ZalvanoUIBase 
{
	private const string L10N_UI_MAIN_STORY_LOCK_MSG		= "UI_MAIN_STORY_LOCK_MSG";

	public StoryReviewUiUnit unit;
	public Transform content;
	public GameObject[] tags_active;
	public Text[] tags_name;


	private ChapterTable.Tab tab;

	/// <summary>
	/// Kept so OnDestroy can stop the build, and each Setup overwrites it with the newest run.
	/// </summary>
	private CoroutineHandle coroutineStartSetUI;

	const int fontSize_big = 32;
	const int fontSize_small = 30;

	private List<StoryReviewUiUnit> units = new List<StoryReviewUiUnit>();

	public void Setup(ChapterTable.Tab p_tab)
	{
		tab = p_tab;
		coroutineStartSetUI = Timing.RunCoroutine(StartSetUI());
	}

	private IEnumerator<float> StartSetUI()
	{
		//reset
		int i = 0;
		if (units.Count > 0) {
			for (i = 0; i < units.Count; ++i) {
				Destroy (units [i].gameObject);
			}
			units.Clear ();
		}


		//tabel
		ChapterTable chapterTable = TableManager.instance.GetLoadedTable<ChapterTable>(ChapterTable.TABLE_NAME);
		SectionTable sectionTable = TableManager.instance.GetLoadedTable<SectionTable>(SectionTable.TABLE_NAME);
		PartnerTable partnerTable = TableManager.instance.GetLoadedTable<PartnerTable>(PartnerTable.TABLE_NAME);

		List<ChapterData> chapterDataList 	= chapterTable.GetChapterDataList (tab);

		for (i = 0; i < chapterDataList.Count; i++) {


			StoryReviewUiUnit newUnit = Instantiate (unit);
			newUnit.gameObject.SetActive (true);
			newUnit.transform.SetParent (content, false);
			units.Add (newUnit);

			ChapterData chapterData = chapterDataList [i];
			List<SectionData> sectionDataList = new List<SectionData>();
			sectionDataList = sectionTable.GetSectionDataList (chapterData.id);
			PartnerData partnerData = null;
			// Only the first section's reqId is looked up, so with no sections or an unknown id
			// partnerData stays null.
			if (sectionDataList.Count > 0 && partnerTable.dicTableData.ContainsKey (sectionDataList [0].reqId)) {
				partnerData = partnerTable.dicTableData [sectionDataList [0].reqId];
			} 

			newUnit.setup (chapterData, partnerData, sectionDataList);
		}

		yield return Timing.WaitForOneFrame;
	}

	public void OnClickTagBtn(int p_tab)
	{
		SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

		// Tab indexes follow the Tab enum, 0 for main and 1 for sub, and the active tab gets the
		// larger best-fit maximum font size.
		for (int i = 0; i < tags_active.Length; i++) {
			bool isActive = (p_tab == i) ? true : false;
			tags_active[i].SetActive(isActive);
			tags_name [i].resizeTextMaxSize = (isActive)? fontSize_big : fontSize_small;
		}
		Setup((ChapterTable.Tab)p_tab);
	}

	public override void OnClickCloseBtn()
	{
		SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

		base.OnClickCloseBtn();
	}

	#region Destroy
	protected override void OnDestroy()
	{
		// Kills the build coroutine if it is still valid, before the base cleanup runs.
		if (coroutineStartSetUI.IsValid) {
			MovementEffects.Timing.KillCoroutines (coroutineStartSetUI);
		}

		base.OnDestroy();
	}
	#endregion
}
