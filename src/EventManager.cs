/*
 * Runs a process-wide publish/subscribe hub. A lazily created single instance maps each EventID to
 * a list of callbacks, and RegisterEvent and UnRegisterEvent edit those lists. SendEvent calls
 * every listed callback with the sender's arguments, in the order they were registered, and prunes
 * callbacks whose target is a destroyed Unity object. ClearAllEvent drops every registration at
 * once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventManager
{
	/// <summary>
	/// Only None and UpdateLocalizationText carry explicit values; the rest number upward from 1 in
	/// declaration order, so inserting a member shifts the value of every member after it.
	/// </summary>
	public enum EventID
	{
		None = 0,
		UpdateLocalizationText = 1,

		SetControllerTarget,
		SetControllerColor,
		ShowEmotion,
		ShowAction,

		BattleMobHit,
        BattleMobDie,
        BattleMobBlockCheckDie,
        BattleCharacterDie,
        BattleCharacterContinue,
        BattleCharAnimEvent,
        BattleMobAnimEvent,
        MenuUiUpdateSp,
        MenuUiStopUpdateSp,
        BattlePauseEvent,
        BattleCameraBlur,
        BattleShakeCameraEvent,
        BattleGetExp,
        BattleTapAttack,
        BattleSkillStart,
        BattleSkillEnd,
        BattleBossAtk,
        BattleJumpToBossArea,
		RetireUiBossBtn,
		ContinueUiBossBtn,
		BattleFairyAttack,
		BattleFairyRecoverHp,
		BattleMobFleeTime,
		BattleMobFlee,
		BattleDropOutAdsSp,
		StartCountdownAdsChest,
		CharacterDodgeAtk,
		CharacterAutoRevrtTp,

		PartnerRankup,
		SetCurrentPartner,
		SetSkillRuneLock,
		UpdateSkillRune,
		UpdateSkillUnlock,
		MenuUiUpdateSkillCooldown,
		UpdateMaxTp,
		MenuUiUpdateTp,
		UpdateHpSlider,
		UpdateMobHpSlider,
		MenuUiUpdateMap,
		MenuUiClickSkillBtn, 
		MenuUiEnableGroupSkillButton,
		MenuUiCriSubCooldownTime,
		MenuUiEnableJumpToBossBtn,
		MenuUiEnableEventTouchUI,
		MenuUiClickEventTouchUI,
		LogUISetMessage,
		MenuUiEnableRetireBossBtn,
		MenuUiClickRetireBossBtn,
		MenuUiFadeinoutWhite,
		MenuUiFadeinoutBlack,
		MenuUiPartnerSkillBtn,
		MenuUiOpenEquipUI,
		MenuUiSetGroupCrystalUIManager,
		MenuUiCloseBlackBlock,
		MenuUiUpdateMapBtn,
        MenuUiOpenShop,
		MenuUiEnableAdsBtn,
		MenuUiEnableOfflineRewardBtn,
		MenuUiClickEscape,
		MenuUiCloseAllSub,
		MenuUiLockCloseState,
		MenuUiHomeTopOfflineRewardUpdateSp,

		GestureInput, 

        BattleClickPartner, 
        BattlePartnerAttackStart, 
        BattlePartnerAttackEnd, 
        BattleFadeInOutEffect,
        BattleCameraFocusNone, 
        BattleCameraFocusIn, 
        BattleCameraFocusOut,

        CharacterLevelup,

        UpdatePartnerSkillBuff,

        ChangeWeapon, 
        EnhanceWeapon, 
        EvoWeapon, 
        UpdateCharacterData, 
        ActiveWeaponUIInfoWindow,
        UI_OpenMissionUI,
        UI_StoryChapterTitleBar, 
        UI_CharacterDragView, 
        UI_StoryDragView,
        UI_Character_UpdateUI, 
        UI_Character_AddPoint,

		PlayParticle,
		StopParticle,
		InstantiateParticle,
		DestroyParticle,

		ChangeTimeScale,

		UIManagerEnableBlocker,

        RealmCounter, 
        RealmUIOpen, 
        RealmUIClose, 
        RealmClearTimeOver,
		BattleJumpToRealmArea, 
        OnEnableRealmBtn,

		PlayOpeningMovie,
		EquipUiDragingStop,

		ShopUiPurchasing,
		ShopUiOpenThankYouUI,

		UpdateVioletAmountWindow,
		UpdateVioletAmount,

		SettingsVolume,
		SettingsEnableMoonMoon,
		SettingsGesture,

		CanvasMenuHomeTopVer,
		HomeTopChangeSetting,
		HomeTopRevertSetting,
		HomeTopUpdateBp,

		CloseBossSkillEffectUI, 

		TutorialEvent,

		TipCharacter,
		TipPartner,
		TipWeapon,
		TipAds,
		TipRealm,
		TipHomeSetting,

		UpdateBag,
		AddSpace,

		BattleShowQuestClear,
		BattleShowQuestClearComplete,
	}

    static EventManager m_instance = null;
    Dictionary<EventID, List<EventCallBack>> m_dicEvent = new Dictionary<EventID, List<EventCallBack>>();
    static public EventManager instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new EventManager();
            }
            return m_instance;
        }
    }

    public void RegisterEvent(EventID eventID, EventCallBack eventCB)
    {
        if (!m_dicEvent.ContainsKey (eventID))
        {
            m_dicEvent[eventID] = new List<EventCallBack>();
        }
        // Inserting at index 0 puts the newest callback first; registering the same delegate twice
        // stores it twice, and it then runs twice per event.
        m_dicEvent[eventID].Insert(0, eventCB);
    }

    public void UnRegisterEvent(EventID eventID, EventCallBack eventCB)
    {
        if (!m_dicEvent.ContainsKey (eventID))
        {
            return;
        }

        // Delegates compare equal by target and method, so every stored copy matching eventCB is
        // removed; an unknown event or unmatched callback changes nothing.
        m_dicEvent[eventID].RemoveAll(x => x == eventCB);
    }

    public void SendEvent(EventID eventID, params object[] param)
    {
        List<EventCallBack> lstCallBack = null;
        m_dicEvent.TryGetValue(eventID, out lstCallBack);

        if (null == lstCallBack || lstCallBack.Count == 0)
        {
            return;
        }
        // Walking backwards lets RemoveAt drop the current entry without skipping the next one,
        // and with front insertion it runs the oldest registration first: register A then B gives
        // the list [B, A], so A runs, then B.
        for (int i = lstCallBack.Count - 1; i >= 0; --i)
        {
            EventCallBack callback = lstCallBack[i];

            // A Target that is non-null yet Equals(null) is a destroyed UnityEngine.Object, which
            // Unity's overloaded equality reports as null; its callback is dropped with an error
            // instead of being invoked, while static-method callbacks have a null Target and are
            // kept.
            if (callback.Target != null && callback.Target.Equals(null))
            {
                Debug.LogError("SendEvent: target is null, eventID=" + eventID);
                lstCallBack.RemoveAt(i);
                continue;
            }
            callback(param);
        }
    }

    public void ClearAllEvent()
    {
        Debug.Log("ClearAllEvent");
        // Also removes lists belonging to objects still alive, so they must register again to
        // receive events.
        m_dicEvent.Clear();
    }
   

    public delegate void EventCallBack(params object[] param);
}
