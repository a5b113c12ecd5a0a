/*
 * Plays the quest clear effect when the BattleShowQuestClear event arrives: it makes the canvas
 * group fully visible, then starts a one-shot Spine animation, an Animator state and a sound. When
 * the Spine animation completes, it stops the background music and sends
 * BattleShowQuestClearComplete.
 */
using Spine.Unity;
using UnityEngine;
using MovementEffects;
using System.Collections.Generic;

public class QuestClearUI : MonoBehaviour {
    #region Table Data
    private const string SOUNDFX_QUEST_CLEAR = "questClear";
    private const string ANIM_SPINE_PLAY = "2";
    #endregion

    public SkeletonGraphic skeletonGraphic;
    public Animator blackAnim;

    private CoroutineHandle CoroutineQuestClearAnim;
    private CanvasGroup canvasGroup;

    private readonly int HASH_ANIM_QUEST_CLEAR = Animator.StringToHash("anim_ui_quest_clear");

    private void Awake() {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    private void Start() {
        skeletonGraphic.AnimationState.Complete += OnSpineComplete;
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleShowQuestClear, OnBattleShowQuestClear);
    }

    private void OnDestroy() {
        Timing.KillCoroutines(CoroutineQuestClearAnim);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleShowQuestClear, OnBattleShowQuestClear);
    }

    private void OnBattleShowQuestClear(params object[] args) {
        // A new event kills any running instance first, so the effect restarts from the beginning
        // rather than two runs overlapping.
        if (CoroutineQuestClearAnim.IsValid) {
            Timing.KillCoroutines(CoroutineQuestClearAnim);
        }
        
        CoroutineQuestClearAnim = Timing.RunCoroutine(OnStartQuestClearAnim());
    }

    private IEnumerator<float> OnStartQuestClearAnim() {
        if (canvasGroup.alpha != 1) {
            canvasGroup.alpha = 1;
        }

        skeletonGraphic.AnimationState.SetAnimation(0, ANIM_SPINE_PLAY, false);
        blackAnim.Play(HASH_ANIM_QUEST_CLEAR);
        SoundManager.instance.PlayJungle(SOUNDFX_QUEST_CLEAR);

        yield return Timing.WaitForOneFrame;
    }

    /// <summary>
    /// Subscribed in Start to Complete on the whole AnimationState, so it runs whenever a track
    /// entry finishes a pass; here that is once per clear, since the animation does not loop.
    /// </summary>
    private void OnSpineComplete(Spine.TrackEntry trackEntry) {
        SoundManager.instance.StopBgm(1);
        EventManager.instance.SendEvent(EventManager.EventID.BattleShowQuestClearComplete);
    }
}
