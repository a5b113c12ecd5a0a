using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MovementEffects;

public class StoryReviewUiUnit : MonoBehaviour 
{
	public Transform bannerPos;
	public Text textMapName;
	public Text textLevel;
	public Text textLocker;
	public GameObject objLock;
	public GameObject objunLock;
	public Image imgTop;
	public Image imgTag;
	public Material greyMaterial;


	private bool isLock = true;
	private SectionData[] arrSectionData;


	Color fontColor_grey = new Color(25f/255f, 25f/255f, 25f/255f);
	

	public void setup(ChapterData p_chapterData, PartnerData p_partnerData, List<SectionData> p_listSectionData)
	{
		// Copies the sections now so the episode list opened on tap uses this snapshot.
		arrSectionData = p_listSectionData.ToArray ();
		Timing.RunCoroutine(StartSetUnit(p_chapterData, p_partnerData, p_listSectionData));
	}

	private IEnumerator<float> StartSetUnit(ChapterData p_chapterData, PartnerData p_partnerData, List<SectionData> p_listSectionData)
	{		
		textMapName.text = p_chapterData.title;
		textLevel.text = p_chapterData.name;

		ResourceManager.instance.LoadGameObject<Transform>(p_chapterData.banner, (banner) => {
			if(null != banner)
			{
				banner.SetParent(bannerPos, false);

				long clearMap = ZalvanoPlayerData.instance.ClearMap;
				// A chapter is locked only when it has a partner whose reqMapId bit is not set in
				// ClearMap. No partner, or reqMapId -1, means it is open.
				if (p_partnerData != null && p_partnerData.reqMapId != -1) {
					long tMapTmp = 1;	
					tMapTmp <<= p_partnerData.reqMapId;						

					if ((clearMap & tMapTmp) == tMapTmp) {
						isLock = false;
					} 
				} else {
					isLock = false;
				}
				if (isLock) {
					imgTop.enabled = false;
					imgTag.material = greyMaterial;

					banner.GetComponent<Image>().material = greyMaterial;
					textMapName.GetComponent<Outline>().effectColor = fontColor_grey;



					//lock
					if (p_listSectionData.Count > 0 && !string.IsNullOrEmpty(p_listSectionData[0].unlockText) ) {

						textLocker.text = p_listSectionData[0].unlockText;
					} else {
						textLocker.text = string.Empty;					
					}

					objLock.SetActive (true);
					objunLock.SetActive (false);

				}
			} else {
				Debug.LogErrorFormat ("banner {0} is null", p_chapterData.banner);
			}
		});





		yield return Timing.WaitForOneFrame;
	}


	/// <summary>
	/// Opens the episode list even for locked chapters.
	/// </summary>
	public void OnClickBanner()
	{
		UIManager.instance.OpenUI<StoryReviewEpisodeUI>("UI/ui_storyReviewEpisode", (ui)=>{
			ui.Setup(arrSectionData);
		});
	}


}
