/*
 * Runs the chest draw screen. Setup checks the Violet cost and starts a draw, which loads the
 * tables once, picks a weighted row from the group, grants and saves it, then shows the chest
 * creature. Every third tap either levels the creature up one rank or, at the drawn rank, kills it
 * and shows the reward layout. Animation events from ShopChestMob and ShopChestUIAnimEvent drive
 * the steps in between, and canTouch gates taps, the draw-again button and closing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using MovementEffects;

public class ShopChestUI : ZalvanoUIBase
{
    private readonly int HASH_IS_HIT = Animator.StringToHash("isHit");
    private readonly int HASH_IS_DIE = Animator.StringToHash("isDie");
    private readonly int HASH_IS_HIDE = Animator.StringToHash("isHide");
    private readonly int HASH_UI_CHEST_LAYOUT1 = Animator.StringToHash("anim_ui_chest_layout1");
    private readonly int HASH_UI_CHEST_LAYOUT2 = Animator.StringToHash("anim_ui_chest_layout2");
    private readonly int HASH_ANIM_PT_IDLE = Animator.StringToHash("anim_pt_idle");
    private readonly int HASH_TRIGGER_IMAGE_LVUP = Animator.StringToHash("triggerImageLvup");
    /// <summary>
    /// Show clips are indexed by chestNowRank, so stages 0 to 4 map to LV1 to LV5; the level-up
    /// array uses the same indexing.
    /// </summary>
    private readonly int[] HASH_CHEST_MOB_SHOW = new int[] { Animator.StringToHash("anim_chestShop_LV1_show"), Animator.StringToHash("anim_chestShop_LV2_show"), Animator.StringToHash("anim_chestShop_LV3_show"), Animator.StringToHash("anim_chestShop_LV4_show"), Animator.StringToHash("anim_chestShop_LV5_show") };
    private readonly int[] HASH_CHEST_MOB_LV_UP = new int[] { Animator.StringToHash("anim_chestShop_LV1_lvup"), Animator.StringToHash("anim_chestShop_LV2_lvup"), Animator.StringToHash("anim_chestShop_LV3_lvup"), Animator.StringToHash("anim_chestShop_LV4_lvup"), Animator.StringToHash("anim_chestShop_LV5_lvup") };

	private UIManager.CloseComplete closeCb;

	/// <summary>
	/// Taps needed at each stage before the creature levels up or dies.
	/// </summary>
	private const int chestHitCountMax = 3;
	private const string UI_WEAPONICON = "WeaponIcon/";
	private const string UI_BATTLE_PARTNER = "BattlePartner/";

	public Animator chestMobAnimator;
	public Animator chest_layout1;
	public Animator chest_layout2;
	public Animator animatorImageLvup;

	int chestHitCountNow = 0;
	int groupId = 0;
	int chestNowRank = 0;

	/// <summary>
	/// Gate shared by taps, the draw-again button and closing. Coroutines and animation events turn
	/// it on and off.
	/// </summary>
	bool canTouch;

	ChestData targetChestData;

	public Sprite[] auras;
	public GameObject[] stars;
	public GameObject touch;

	public Image aura1;
	public Image aura2;
	public Image RewardCopyBg_weapon;
	public Text rewardName;
	public Button gharaAgainBtn;
	public SpriteRenderer RewardCopyBg_partner;
	public Transform rewardPos;
	public Button btnSkip;

	private ChestTable chestTable;
	private WeaponTable weaponTable;
	private ItemTable itemTable;
	private GameObject reward;
	private bool isTutorial;
	/// <summary>
	/// Set after a tutorial draw. It locks the draw-again button and starts the rating tutorial
	/// when the screen closes.
	/// </summary>
	private bool OpenRating;
	public bool CanTouch
	{
		set
		{
			canTouch = value;
		}
	}
	public int ChestHitCountNow
	{
		get
		{
			return chestHitCountNow;
		}
	}

	/// <summary>
	/// Stores the group and close callback that every later draw on this screen uses, and hides the
	/// skip button during the tutorial.
	/// </summary>
	public void Setup(bool p_isTutorial, int p_groupId,UIManager.CloseComplete p_cb)
	{
		this.transferEffect = UIManager.TransferEffect.FADE;

        isTutorial = p_isTutorial;
        btnSkip.gameObject.SetActive(!isTutorial);

        this.groupId = p_groupId;
		this.closeCb = p_cb;

        // A tutorial draw is free. Any other draw needs at least gachaCost Violet, or the screen closes.
        if (!isTutorial && ZalvanoPlayerData.instance.Violet < ZalvanoDefineScriptableObject.instance.gachaCost) { canTouch = true; OnClickCloseBtn(); return; }

		// Reached only when the draw is free or affordable. The early return above sets canTouch
		// first because OnClickCloseBtn ignores the call while canTouch is false.
		Timing.RunCoroutine(OnStartSetupChestData());
	}

	private IEnumerator<float> OnStartSetupChestData()
	{
		animatorImageLvup.gameObject.SetActive(false);

		// Each table is loaded once per screen instance and reused on later draws.
		if(chestTable == null)
		{
			yield return Timing.WaitUntilDone (Timing.RunCoroutine (TableManager.instance.StartLoadTable<ChestTable>(ChestTable.TABLE_NAME)));
			chestTable = TableManager.instance.GetLoadedTable<ChestTable>(ChestTable.TABLE_NAME);
		}

		if(weaponTable == null)
		{
			yield return Timing.WaitUntilDone (Timing.RunCoroutine (TableManager.instance.StartLoadTable<WeaponTable>("weapon")));
			weaponTable = TableManager.instance.GetLoadedTable<WeaponTable>("weapon");
		}
		if(itemTable == null)
		{
			yield return Timing.WaitUntilDone (Timing.RunCoroutine (TableManager.instance.StartLoadTable<ItemTable>("item")));
			itemTable = TableManager.instance.GetLoadedTable<ItemTable>("item");
		}

		List<ChestData> chestList = null;

		bool protectReset = false;

        // Tutorial draws always use protected rows. Otherwise chestCount acts as a pity counter:
        // with chestCountProtect 10 and chestCount 9, 9 + 1 >= 10 draws from protected rows, and
        // the count is reset to 0 below.
        if (isTutorial)
        {
            chestList = chestTable.GetChestGroupProtectList(groupId);
        }
        else if (ZalvanoPlayerData.instance.chestCount + 1 >= ZalvanoDefineScriptableObject.instance.chestCountProtect)
        {
            chestList = chestTable.GetChestGroupProtectList(groupId);
            protectReset = true;
        } else
        {
            chestList = chestTable.GetChestGroupList(groupId);
            protectReset = false;
        }

		int i = 0;
		int nowWeight = 0;
		int totalWeight = 0;

		for(i = 0; i < chestList.Count; i++)
		{
			totalWeight += chestList[i].weight;
		}

		// Integer Random.Range excludes its max, so randNum runs from 1 to totalWeight. With
		// weights 5, 3, 2 and randNum 7, the running sum goes 5 then 8, so the second row is
		// picked.
		int randNum = UnityEngine.Random.Range(1, totalWeight + 1);

		for(i = 0; i < chestList.Count; i++)
		{
			nowWeight += chestList[i].weight;

			if(nowWeight >= randNum)
			{
				targetChestData = chestList[i];

				break;
			}
		}

        ZalvanoAnalyticsManager.LogGetChest (targetChestData.itemId.ToString());

        // The tutorial draw is used up here, so the next draw on this screen pays the cost.
        if (isTutorial)
        {
            isTutorial = false;
            OpenRating = true;
        }
        else
        {
            ZalvanoPlayerData.instance.Violet -= ZalvanoDefineScriptableObject.instance.gachaCost;
        }

        if (targetChestData.type == DropgroupType.weapon)
        {
            ZalvanoPlayerData.instance.AddWeapon(targetChestData.itemId);
        }
        else
        {
            ZalvanoPlayerData.instance.AddItemCount(targetChestData.itemId, targetChestData.count);
            TipManager.instance.CheckPartnerCardState();
        }

        if (protectReset)
        {
            ZalvanoPlayerData.instance.chestCount = 0;
        }
        else
        {
            ZalvanoPlayerData.instance.chestCount++;
        }

        // The grant, the counter change and the cost are saved before any reveal animation plays.
        ZalvanoPlayerData.SaveToPlayerPrefs (true);

        ActiveUI();

		yield return Timing.WaitForSeconds(0.1f);

		Timing.RunCoroutine(OnStartLoadRewardLayout());
	}

	/// <summary>
	/// Prepares the view for a new draw at chestNowRank, which is 0 on a fresh screen or after
	/// draw-again.
	/// </summary>
	private void ActiveUI()
	{
		canTouch = true;
		aura1.sprite = auras[chestNowRank];
		aura2.sprite = auras[chestNowRank];

		if(targetChestData.type == DropgroupType.weapon)
		{
			if(targetChestData.count > 1)
			{
				rewardName.text = string.Format("{0} X {1}", weaponTable.dicTableData[targetChestData.itemId].name, targetChestData.count); 
			}
			else
			{
				rewardName.text = weaponTable.dicTableData[targetChestData.itemId].name;
			}
		}
		else
		{
			if(targetChestData.count > 1)
			{
				rewardName.text = string.Format("{0} X {1}", itemTable.dicTableData[targetChestData.itemId].name, targetChestData.count); 
			}
			else
			{
				rewardName.text = itemTable.dicTableData[targetChestData.itemId].name;
			}
		}

		// Shows as many stars as the drawn rank: rank 3 turns on stars 0 to 2 and hides the rest.
		for(int i = 0; i < this.stars.Length; i++)
		{
			if(targetChestData.rank - 1 < i)
			{
				this.stars[i].SetActive(false);
			}
			else
			{
				this.stars[i].SetActive(true);
			}
		}

		// Checked after the cost has been taken, so the button locks when the player can't pay for
		// another draw.
		if(OpenRating || ZalvanoPlayerData.instance.Violet < ZalvanoDefineScriptableObject.instance.gachaCost) gharaAgainBtn.interactable = false;

		chest_layout1.gameObject.SetActive(true);
		chestMobAnimator.Play(HASH_CHEST_MOB_SHOW[chestNowRank]);
		touch.SetActive(true);
	}

	/// <summary>
	/// Called from ShopChestMob when the level-up clip ends. It moves to the next rank's aura and
	/// show clip, plays the level-up image and reopens tapping.
	/// </summary>
	public void ChestLevelUP()
	{
		chestNowRank++;
		aura1.sprite = auras[chestNowRank];
		aura2.sprite = auras[chestNowRank];
		chestMobAnimator.Play(HASH_CHEST_MOB_SHOW[chestNowRank]);

		if(chestNowRank > 0)
		{
			animatorImageLvup.gameObject.SetActive(true);
			animatorImageLvup.SetTrigger(HASH_TRIGGER_IMAGE_LVUP);
		}

		touch.SetActive(true);
		canTouch = true;
	}

	/// <summary>
	/// Destroys the previous reward and loads the drawn row's prefab: item rows come from
	/// BattlePartner/ and all other types from WeaponIcon/.
	/// </summary>
	private IEnumerator<float> OnStartLoadRewardLayout()
	{
		RewardCopyBg_partner.sprite = null;
		RewardCopyBg_weapon.sprite = null;

		string loadPath = string.Empty;

		if(reward != null)
		{
			GameObject.Destroy(reward);
		}

		if(targetChestData.type == DropgroupType.item)
		{
			loadPath = UI_BATTLE_PARTNER;
		}
		else
		{
			loadPath = UI_WEAPONICON;
		}

		LoadGameObject<Transform>(loadPath + targetChestData.prefab, delegate(Transform icon)
			{
				if(targetChestData.type == DropgroupType.item)
				{
					SpriteRenderer iconSprite = icon.GetComponent<SpriteRenderer>();
					// The partner icon starts behind the layout; StartActiveReward raises it to 2
					// once the reward is revealed.
					iconSprite.sortingOrder = -1;
					icon.SetParent(rewardPos, false);
					ZalvanoUtility.SetAllGameObjectLayer(icon.gameObject, rewardPos.gameObject.layer);

					var partnerAnimController = icon.GetComponent<PartnerAnimController>();
					// rewardPos is scaled by the inverse of the icon's scale to cancel it. An icon
					// at 2 by 0.5 gives rewardPos 0.5 by 2, and the position uses the same factors
					// plus the partner's shopChestUiOffset.
					float[] rewardPosScale = new float[]
					{
						1 / icon.localScale.x,
						1 / icon.localScale.y
					};

					rewardPos.localScale = new Vector3(rewardPosScale[0], rewardPosScale[1], 1);
					rewardPos.localPosition = new Vector3(partnerAnimController.transform.localPosition.x * -rewardPosScale[0], partnerAnimController.transform.localPosition.y * -rewardPosScale[1], 1) + partnerAnimController.shopChestUiOffset;

					this.RewardCopyBg_weapon.enabled = false;
					this.RewardCopyBg_partner.enabled = true;
					this.RewardCopyBg_partner.transform.localScale = iconSprite.transform.localScale;
					this.RewardCopyBg_partner.transform.localPosition = icon.localPosition;
					this.RewardCopyBg_partner.transform.localRotation = icon.localRotation;
					this.RewardCopyBg_partner.sprite = iconSprite.sprite;
					this.RewardCopyBg_partner.flipX = iconSprite.flipX;
				}
				else
				{
					Image icon_img = icon.GetComponent<Image>();
					icon.SetParent(rewardPos, false);
					// Weapon icons are set to 350 by 350, and the shared transforms are reset
					// because an earlier partner reward may have changed them.
					icon_img.rectTransform.sizeDelta = new Vector2(350, 350);
					this.RewardCopyBg_partner.enabled = false;
					this.RewardCopyBg_weapon.enabled = true;
					this.rewardPos.localScale = new Vector3(1, 1, 1);
					this.rewardPos.localPosition = new Vector3(0, 0, 0);
					this.RewardCopyBg_partner.transform.localScale = new Vector3(1, 1, 1);
					this.RewardCopyBg_partner.transform.localPosition = new Vector3(0, 0, 0);
					this.RewardCopyBg_weapon.sprite = icon_img.sprite;
					this.RewardCopyBg_weapon.rectTransform.sizeDelta = icon_img.rectTransform.sizeDelta;
				}

				// Kept so the next load can destroy it and ActiveReward can reveal it.
				reward = icon.gameObject;
				reward.SetActive(true);
			});

		yield return Timing.WaitForSeconds(0.1f);
	}

	/// <summary>
	/// Called when the death clip ends or on skip. Taps stay off until
	/// ShopChestUIAnimEvent.OnAnimationEnd sets CanTouch.
	/// </summary>
	public void ShowLayout2()
	{
		this.canTouch = false;
		chest_layout1.gameObject.SetActive(false);
		chest_layout2.gameObject.SetActive(true);
		chest_layout2.Play(HASH_UI_CHEST_LAYOUT2);
	}

	/// <summary>
	/// Called from an animation event, and does nothing if the reward prefab hasn't loaded yet.
	/// </summary>
	public void ActiveReward()
	{
		if(reward != null)
		{
			Timing.RunCoroutine(StartActiveReward());
		}
	}

	private IEnumerator<float> StartActiveReward()
	{
		// Only partner rewards have a SpriteRenderer; weapon rewards go straight to showing the
		// copy object.
		SpriteRenderer iconSprite = reward.GetComponent<SpriteRenderer>();

		if(iconSprite != null)
		{
			if(reward.GetComponent<Animator>())
			{
				//그림 기본 보이기.
				reward.GetComponent<Animator>().Play(HASH_ANIM_PT_IDLE);
			}

			yield return Timing.WaitForSeconds(0.2f);

			//앞으로 나오게 수정
			iconSprite.sortingOrder = 2;
		}

		RewardCopyBg_partner.gameObject.SetActive(true);

		yield return Timing.WaitForOneFrame;
	}

	/// <summary>
	/// Clearing canTouch blocks further taps until CheckHitCount decides, 0.2 seconds later.
	/// </summary>
	public void OnClickTouch()
	{
		if(!canTouch) return;
		canTouch = false;
		chestHitCountNow++;

		chestMobAnimator.SetTrigger(HASH_IS_HIT);

		Timing.RunCoroutine(CheckHitCount());
	}

	private IEnumerator<float> CheckHitCount()
	{
		yield return Timing.WaitForSeconds(0.2f);

		if(chestHitCountNow >= chestHitCountMax)
		{
			this.canTouch = false;
			chestHitCountNow = 0;
			// rank - 1 is the last stage index. With rank 3 the creature levels up at stages 0 and
			// 1 and dies at stage 2, so the reveal takes nine taps.
			if(targetChestData.rank - 1 > chestNowRank)
			{
				chestMobAnimator.Play(HASH_CHEST_MOB_LV_UP[chestNowRank]);
			}
			else
			{
				chestMobAnimator.SetTrigger(HASH_IS_DIE);
			}

			// The touch area stays hidden until ChestLevelUP or the next draw shows it again.
			touch.SetActive(false);
		}
		else
		{
			canTouch = true;
		}
	}

	/// <summary>
	/// Resets the rank and plays the hide clip. That clip's event calls HideLayout2AnimDone, which
	/// starts the next draw.
	/// </summary>
	public void OnClickGharaAgainBtn()
	{
		if(!canTouch) return;

		SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

		chestNowRank = 0;

		chest_layout2.SetTrigger(HASH_IS_HIDE);
	}

    /// <summary>
    /// Skips the hit stages and jumps to the drawn rank's final aura; rank 3 uses auras[2].
    /// </summary>
    public void OnClickSkipBtn()
    {
        chestHitCountNow = 0;
        aura1.sprite = auras[targetChestData.rank - 1];
        aura2.sprite = auras[targetChestData.rank - 1];
        ShowLayout2();
    }

    /// <summary>
    /// The cost is checked again because the last draw spent Violet. When the player is short,
    /// canTouch is forced on so the close goes through.
    /// </summary>
    public void HideLayout2AnimDone()
	{
		if(ZalvanoPlayerData.instance.Violet < ZalvanoDefineScriptableObject.instance.gachaCost)
		{
			canTouch = true;
			OnClickCloseBtn();
			return;
		}

		chest_layout2.gameObject.SetActive(false);

		Timing.RunCoroutine(OnStartSetupChestData());
	}

	/// <summary>
	/// Does nothing while canTouch is false, which is why the forced-close paths set canTouch
	/// first.
	/// </summary>
	public override void OnClickCloseBtn()
	{
		if(canTouch)
		{
			EventManager.instance.SendEvent(EventManager.EventID.BattlePauseEvent, new object[] { true });

			SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

			if(reward != null)
			{
			    reward.SetActive(false);
			}

			// The rating tutorial starts only when a close callback exists and a tutorial draw
			// happened.
			if(closeCb != null)
			{
				closeCb();

				if (OpenRating)
				{
					Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.RATING));
				}
			}

			base.OnClickCloseBtn();
		}
	}

	/// <summary>
	/// True when idx is at most the drawn rank: with rank 3, idx 3 plays and idx 4 doesn't.
	/// </summary>
	public bool  CanPlayStarSound(int idx)
	{
		if(this.targetChestData.rank >= idx)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
}
