/*
 * Runs the home screen's startup sequence and keeps the partners' total attack current for offline
 * rewards. On start, a coroutine rebuilds the top menu, sets up the UI, checks offline rewards,
 * closes the loading screen or shows the end popup, and then starts at most one tutorial. Event
 * handlers registered in Start and removed in OnDestroy recompute the attack total, open a quit
 * prompt, and add ad-reward SP. The pause and quit callbacks record the leave time and save the
 * player data so offline rewards can be calculated on return.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MovementEffects;

public class HomeTopController : MonoBehaviour
{
	public HomeTopUI homeTopUI;
	/// <summary>
	/// Integer sum of all owned partners' attack, passed to every offline reward calculation and
	/// check.
	/// </summary>
	private int currentParnerTotalAtk;
	CoroutineHandle CoroutineUpdatePartnerTotalAtk;

	/// <summary>
	/// Stays set in PlayerPrefs after the end popup opens, so that popup is shown only once.
	/// </summary>
	public string KEY_END_POP_NEW = "zalvano_end_pop_new";

	private void Start()
	{
		Timing.RunCoroutine(StartCheckPlayerProgress());
		EventManager.instance.RegisterEvent(EventManager.EventID.UpdatePartnerSkillBuff, OnUpdatePartnerTotalAtk);
		EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiClickEscape, OnClickEscape);
		EventManager.instance.RegisterEvent(EventManager.EventID.BattleDropOutAdsSp, OnBattleDropOutAdsSp);	
	}

	void OnDestroy()
	{
		EventManager.instance.UnRegisterEvent(EventManager.EventID.UpdatePartnerSkillBuff, OnUpdatePartnerTotalAtk);
		EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiClickEscape, OnClickEscape);
		EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleDropOutAdsSp, OnBattleDropOutAdsSp);		
	}

	IEnumerator<float> StartCheckPlayerProgress()
	{
		if (SceneManager.instance.CurrentLoadingScene != null)
		{
			// homepage로 첫 진입
			yield return Timing.WaitForOneFrame;
		}

		// 건물버튼 생성하러 가야함
		EventManager.instance.SendEvent(EventManager.EventID.CanvasMenuHomeTopVer);
		// The extra frame lets the handlers of CanvasMenuHomeTopVer build the building buttons
		// before homeTopUI.Setup runs.
		yield return Timing.WaitForOneFrame;

		homeTopUI.Setup();

		// Waits a single frame here, not a loop, so later steps can run before loading has
		// finished.
		if (!homeTopUI.isLoadingComplete)
		{
			yield return Timing.WaitForOneFrame;
		}

		// Recomputes the attack total that the offline reward checks below read.
		OnUpdatePartnerTotalAtk();

		// 오프라인 보상 체크
		if (ZalvanoPlayerData.instance.CalculateOfflineReward(currentParnerTotalAtk) ||
			ZalvanoPlayerData.instance.CheckOfflineReward(currentParnerTotalAtk)
		)
		{
			// Because of the short-circuit ||, CheckOfflineReward runs only when
			// CalculateOfflineReward returns false.
			EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableOfflineRewardBtn);
		}

		// tip
		yield return Timing.WaitUntilDone(Timing.RunCoroutine(TipManager.instance.Init()));
	
		bool isEnd = SceneManager.instance.IsEdLoading;
		if (isEnd) //구공면 end감지 로직
		{
			SceneManager.instance.CloseEdLoadingUI();

			//end UI는 가장 늦게 나와야함, 다른 UI 없게됨.
			yield return Timing.WaitForSeconds(5.5f);

			//못봤으면 엔드 ui 노출
			if (!PlayerPrefs.HasKey(KEY_END_POP_NEW))
			{
				// 극한의 feature, end 는 제일 뒤에 나옴. 
				UIManager.instance.OpenUI<EndPopupUI>("UI/ui_EndPopup",
					(ui) =>
					{
						// The flag is written when the popup opens, not when it closes.
						PlayerPrefs.SetInt(KEY_END_POP_NEW, 1);
						ui.Setup(EndPopupUI.Type.CLEAR_STAGE);
					},
					UIManager.TransferEffect.NONE,
					false
				);
			}
		}
		else //구공면 end감지 로직
		{
			// 하면, homepage에 최초 진입 끝 로딩 ui 필요없음.
			SceneManager.instance.CloseLoadingUI();
		}
		homeTopUI.isClick = false;

		yield return Timing.WaitForOneFrame;
		
		// Only the first matching branch runs, so at most one tutorial starts per visit to the
		// home screen.
		if (ZalvanoPlayerData.instance.isClearPrologue && ZalvanoPlayerData.instance.CurrentAreaID == 11)
		{
			Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.HOME_TOP_QUEST));
		}
		else if (ZalvanoPlayerData.instance.CurrentAreaID == ZalvanoDefineScriptableObject.instance.Tutiroal_FreeGhara_AreaID)
		{
			Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.FREE_CHEST));
		}
		else if (TutorialManager.instance.IsCompleteTutorial(TutorialManager.TUTORIAL_STATE.WEAPON_LV_UP))
		{
			// 업그레이드 튜토리얼이 끝났다면
			if (!TutorialManager.instance.IsCompleteTutorial(TutorialManager.TUTORIAL_STATE.RETURN_BATTLE))
			{
				// 첫 귀환이 끝나지 않았다면
				Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.RETURN_BATTLE));
			}
			else if (TutorialManager.instance.IsCompleteTutorial(TutorialManager.TUTORIAL_STATE.FREE_MOON_MOON))
			{
				// 첫 귀환이 끝났고,
				// 종료 시간이 지났음에도 불구하고 달달달 튜토리얼을 하지 않았다면

				var nowUnixTime = ZalvanoPlayerData.ToUnixTime(System.DateTime.UtcNow);

				// FREE_MOON_MOON2 starts only after FREE_MOON_MOON is complete and the current
				// time has reached tutorialMoonMoonEndingTime.
				if ( nowUnixTime >= ZalvanoPlayerData.instance.tutorialMoonMoonEndingTime
					&& !TutorialManager.instance.IsCompleteTutorial(TutorialManager.TUTORIAL_STATE.FREE_MOON_MOON2)
				)
				{
					yield return Timing.WaitUntilDone(Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.FREE_MOON_MOON2)));
				}
			}
		}
	}

	private void Update()
	{
		// Pressing the Z key sends BattleShowQuestClear on the frame the key goes down.
		if (Input.GetKeyDown(KeyCode.Z))
		{
			EventManager.instance.SendEvent(EventManager.EventID.BattleShowQuestClear);
		}
	}

	void OnUpdatePartnerTotalAtk(params object[] args)
	{
		// Stops any recalculation still running, so only the latest one writes the total.
		Timing.KillCoroutines(CoroutineUpdatePartnerTotalAtk);
		CoroutineUpdatePartnerTotalAtk = Timing.RunCoroutine(OnStartUpdatePartnerTotalAtk());
	}

	IEnumerator<float> OnStartUpdatePartnerTotalAtk()
	{
		var partnerTable = TableManager.instance.GetLoadedTable<PartnerTable>("partner").dicTableData;
		var partnerRankupTable = TableManager.instance.GetLoadedTable<PartnerRankupTable>("partner_rankup");

		currentParnerTotalAtk = 0;
		var tmpTotalAtk = 0f;
		for (int i = 0; i < ZalvanoPlayerData.instance.ListPartnerData.Count; i++)
		{
			ZalvanoPartnerData zalvanoPartnerData = ZalvanoPlayerData.instance.ListPartnerData[i];
			PartnerData partnerData = partnerTable[zalvanoPartnerData.id];
			// Each partner adds rank-up attack for its rank and star times atkmod. For example,
			// partners giving 120 × 1.5 and 75.5 × 2 sum to 331.
			var partnerAtk = (partnerRankupTable.GetPartnerAtk(zalvanoPartnerData.rank, partnerData.star)) * partnerData.atkmod;

			tmpTotalAtk += partnerAtk;
		}
		// The float sum is truncated only once, at the end, so 331.9 would become 331.
		currentParnerTotalAtk = (int)tmpTotalAtk;

		yield return Timing.WaitForOneFrame;
	}

	void OnClickEscape(params object[] args)
	{
		// A confirm button quits the application, and the cancel callback does nothing.
		UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo",
			(ui) =>
			{
				ui.Setup(
					LocalizationManager.instance.GetString("COMMONUI_QUIT", false),
					null,
					() =>
					{
						Application.Quit();
					},
					() =>
					{
						return;
					}
				);
			},
			UIManager.TransferEffect.FADE,
			false
		);
	}

	void OnBattleDropOutAdsSp(params object[] args)
	{
		// The event's first argument must be a boxed int, or this cast throws.
		var rewardSp = (int)args[0];
		ZalvanoPlayerData.instance.SP += rewardSp;
		TipManager.instance.CheckCharacterLvTip();
		// Passes the same SP amount on so the home top display can show it.
		EventManager.instance.SendEvent(EventManager.EventID.MenuUiHomeTopOfflineRewardUpdateSp, rewardSp);
	}

	void OnApplicationQuit()
	{
		// The leave time is stored before saving so the save includes it.
		ZalvanoPlayerData.instance.leaveUnixTime = ZalvanoPlayerData.GetUnixTimeNow;
		// 이건 무조건 유저가 동의했다고 접근하는 코드
		ZalvanoPlayerData.SaveToPlayerPrefs(false);
	}

	void OnApplicationPause(bool pauseStatus)
	{
		//true - puase
		if (pauseStatus)
		{
			// 현재 앱 나갈때 보상 획득까지의 시간을 저장
			ZalvanoPlayerData.instance.SetLastOfflineRewardTime(currentParnerTotalAtk);
			// The leave time is later compared on resume to detect a clock that has moved
			// backwards.
			ZalvanoPlayerData.instance.leaveUnixTime = ZalvanoPlayerData.GetUnixTimeNow;
		}
		else
		{
			// 앱 재시작하면 오프라인 보상 체크
			if (ZalvanoPlayerData.instance.CalculateOfflineReward(currentParnerTotalAtk))
			{
				EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableOfflineRewardBtn);
			}

			// A current time earlier than the saved leave time means the device clock went back.
			// The player is flagged, and the BP display is told to update.
			if (ZalvanoPlayerData.GetUnixTimeNow < ZalvanoPlayerData.instance.leaveUnixTime)
			{	//캐시로 인지함
				ZalvanoPlayerData.instance.IsCheater = true;
				EventManager.instance.SendEvent(EventManager.EventID.HomeTopUpdateBp);
			}
		}

		if (pauseStatus)
		{
			// 무조건 이 조건이라 일단은 같이 수행중
			ZalvanoPlayerData.SaveToPlayerPrefs(false);
		}
	}
}
