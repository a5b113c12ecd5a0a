/*
 * Drives the battle skill button for the player's current partner. Awake subscribes to
 * partner-change and partner-attack-end events and builds the button once. Each partner change
 * reloads the partner's table row, rune sprite and icon. The attack-end event starts a cooldown
 * that disables the button and drains a fill mask. A click forwards the table row through an event
 * only while a partner is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MovementEffects;


public class BtnPartnerSkill : MonoBehaviour {
	public Button button;
	public Image imgCooldownMask;
	/// <summary>
	/// Cooldown length in seconds, and also the divisor of the per-frame fill step. With zero or
	/// less, the loop never runs and the button is enabled again at once.
	/// </summary>
	public int m_CD = 60;
	public Image m_rune;
	public Sprite[] runeSprites;

	private PartnerData m_partnerData;
	private GameObject m_iconObj;
	private CoroutineHandle coroutineCooldown;

	void Awake()
	{
		EventManager.instance.RegisterEvent(EventManager.EventID.SetCurrentPartner, OnSetCurrentPartner);
		EventManager.instance.RegisterEvent(EventManager.EventID.BattlePartnerAttackEnd, OnStartCooldown);

		// Called directly so the button shows the current partner without waiting for the first
		// change event.
		OnSetCurrentPartner();
	}

	void OnDestroy() {
		Timing.KillCoroutines(coroutineCooldown);
		EventManager.instance.UnRegisterEvent(EventManager.EventID.SetCurrentPartner, OnSetCurrentPartner);
		EventManager.instance.UnRegisterEvent(EventManager.EventID.BattlePartnerAttackEnd, OnStartCooldown);
	}

	private void OnSetCurrentPartner(params object[] args)
	{
		// A partner ID of 0 means no partner. Setup(null) then removes the icon, clears the cached
		// row and hides the rune.
		if (ZalvanoPlayerData.instance.CurrentPartnerID == 0)
		{
			Setup(null);
			return;
		}
		ZalvanoPartnerData partnerData = ZalvanoPlayerData.instance.ListPartnerData.Find(x => x.id == ZalvanoPlayerData.instance.CurrentPartnerID);
		Setup(partnerData);
	}

	private void Setup(ZalvanoPartnerData p_partnerData)
	{
		if (p_partnerData == null)
		{
			if(m_iconObj!=null){
				GameObject.Destroy(m_iconObj);
			}
			m_partnerData = null;
			m_rune.gameObject.SetActive(false);
			return;
		}
		m_rune.gameObject.SetActive(true);
		// The row is looked up by id, so an id missing from the table throws KeyNotFoundException.
		// The rank is then written onto that same row object.
		m_partnerData = TableManager.instance.GetLoadedTable<PartnerTable>("partner").dicTableData[p_partnerData.id];

		m_partnerData.battleRank = p_partnerData.rank;
		// The element value indexes runeSprites, so every element must have a sprite at its index.
		m_rune.sprite = runeSprites[(int)m_partnerData.element];
		if(m_iconObj!=null){
			GameObject.Destroy(m_iconObj);
		}
		ResourceManager.instance.LoadGameObject<Transform>("PartnerIcon/" + m_partnerData.icon, delegate(Transform icon) {
			icon.SetParent(transform, false);
			icon.SetAsFirstSibling();
			Image image = icon.GetComponent<Image>();
			image.raycastTarget = true;
			// The loaded icon becomes the button's target graphic and gives its sprite to the
			// cooldown mask, so the mask covers the same shape.
			transform.GetComponent<Button>().targetGraphic = image;
			m_iconObj = icon.gameObject;
			imgCooldownMask.sprite = image.sprite;
		},null);
	}

	public void OnClickSkillBtn()
	{
		
		if(m_partnerData!=null)
		{


			EventManager.instance.SendEvent(EventManager.EventID.BattleClickPartner,   new object[] {m_partnerData});
		}
	}

	public void OnStartCooldown(params object[] args)
	{
		// The handle is kept so OnDestroy can stop the running countdown.
		coroutineCooldown = Timing.RunCoroutine(StartCooldown());
	}

	private IEnumerator<float> StartCooldown()
	{
		button.interactable = false;
		imgCooldownMask.fillAmount = 1f;
		float waitTime = m_CD;
		while(waitTime > 0f) {
			// With m_CD 60 and a frame of 0.016 s, the fill drops by about 0.00027 per frame and
			// reaches roughly 0 after 60 s.
			imgCooldownMask.fillAmount -= Time.deltaTime/m_CD;
			waitTime -= Time.deltaTime;
			yield return Timing.WaitForOneFrame;
		}
		// This snaps the fill to exactly 0, because the last frame can overshoot below it.
		imgCooldownMask.fillAmount = 0f;
		button.interactable = true;
	}
}
