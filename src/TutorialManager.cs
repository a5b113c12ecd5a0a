/*
 * Runs scripted lessons as Timing coroutines. StartTutorial skips lessons that are ignored or
 * already flagged, sets tutorialStep to the lesson's first step, does lesson-specific setup, opens
 * a TutorialUI overlay and then runs UpdateStep. UpdateStep is a per-frame loop that moves between
 * steps when isClear, tap counts or timers allow, then closes the overlay. Event handlers
 * registered with EventManager, and the overlay's callback, write the shared fields count, isClear
 * and isTargetDead that the loop polls. GoNextTutoStep advances the step number and reloads the
 * overlay text from the table row keyed by that number.
 */
using UnityEngine;
using System.Collections.Generic;
using MovementEffects;
using Zalvano;

/// <summary>
/// Singleton that runs one tutorial lesson at a time. It steps hint overlays forward through the
/// numbered entries of the "tutorial" table and records finished lessons in
/// ZalvanoPlayerData.ListTutorialFlag.
/// </summary>
public class TutorialManager : MonoBehaviour
{    
  /// <summary>
  /// Lesson IDs. Each value equals the number of that lesson's first TUTORIAL_STEP, so
  /// StartTutorial can cast one to the other; for example SKILL_RUNE 12001 starts at
  /// STEP_SKILL_RUNE_1. The int value is what ListTutorialFlag stores.
  /// </summary>
  public enum TUTORIAL_STATE
  {
    ATTACK             = 1001,
    PROGRESS           = 2001,
    CHARACTER_LV_UP    = 3001,
    SKILL_BTN          = 4001,
    BOSS_BATTLE        = 5001,
    SKILL_BREAK        = 6001,
    HOME_TOP_QUEST     = 7001,
    GOD_REALM          = 8001,
    WEAPON_LV_UP       = 9001,
    RETURN_BATTLE      = 10001,
    SUMMON_PARTNER     = 11001,
    SKILL_RUNE         = 12001,
    FREE_MOON_MOON     = 13001,
    FREE_MOON_MOON2    = 13101,
    FREE_CHEST         = 14001,
    RATING             = 15001,
    REALM              = 16001,
    LV20_SHOP_BUNDLE   = 17001,
    LV40_SHOP_BUNDLE   = 18001,
  }
  /// <summary>
  /// Step numbers double as keys into tutorialTable.dicTableData. Within a lesson they are
  /// consecutive integers because steps advance with tutorialStep++, so inserting a step means
  /// renumbering here and adding the row in the table.
  /// </summary>
  public enum TUTORIAL_STEP
  {
    /// <summary>
    /// NONE marks that no lesson is running; StartTutorial resets to it when finishing, and
    /// UpdateStep's default branch ends the loop on it.
    /// </summary>
    NONE                       = 0,
    STEP_ATTACK_1              = 1001,
    STEP_ATTACK_2              = 1002,
    STEP_PROGRESS              = 2001,
    STEP_CHARACTER_LV_UP_1     = 3001,
    STEP_CHARACTER_LV_UP_2     = 3002,
    STEP_SKILL_BTN_1           = 4001,
    STEP_SKILL_BTN_2           = 4002,
    STEP_BOSS_BATTLE_1         = 5001,
    STEP_BOSS_BATTLE_2         = 5002,
    STEP_SKILL_BREAK_1         = 6001,
    STEP_SKILL_BREAK_2         = 6002,
    STEP_HOME_TOP_QUEST_1      = 7001,
    STEP_HOME_TOP_QUEST_2      = 7002,
    STEP_HOME_TOP_QUEST_3      = 7003,
    STEP_HOME_TOP_QUEST_4      = 7004,
    STEP_HOME_TOP_QUEST_5      = 7005,
    STEP_HOME_TOP_QUEST_6      = 7006,
    STEP_HOME_TOP_QUEST_7      = 7007,
    STEP_GOD_REALM_1           = 8001,
    STEP_GOD_REALM_2           = 8002,
    STEP_GOD_REALM_3           = 8003,
    STEP_GOD_REALM_4           = 8004,
    STEP_WEAPON_LV_UP_1        = 9001,
    STEP_WEAPON_LV_UP_2        = 9002,
    STEP_WEAPON_LV_UP_3        = 9003,
    STEP_WEAPON_LV_UP_4        = 9004,
    STEP_WEAPON_LV_UP_5        = 9005,
    STEP_WEAPON_LV_UP_6        = 9006,
    STEP_RETURN_BATTLE         = 10001,
    STEP_SUMMON_PARTNER_1      = 11001,
    STEP_SUMMON_PARTNER_2      = 11002,
    STEP_SUMMON_PARTNER_3      = 11003,
    STEP_SUMMON_PARTNER_4      = 11004,
    STEP_SUMMON_PARTNER_5      = 11005,
    STEP_SUMMON_PARTNER_6      = 11006,
    STEP_SKILL_RUNE_1          = 12001,
    STEP_SKILL_RUNE_2          = 12002,
    STEP_SKILL_RUNE_3          = 12003,
    STEP_FREE_MOON_MOON_1      = 13001,
    STEP_FREE_MOON_MOON_2      = 13002,
    STEP_FREE_MOON_MOON_3      = 13003,
    STEP_FREE_MOON_MOON_4      = 13004,
    /// <summary>
    /// Jumps to 13101 so it equals TUTORIAL_STATE.FREE_MOON_MOON2; the FREE_MOON_MOON lesson leaves
    /// the loop at _4 and never increments into this one.
    /// </summary>
    STEP_FREE_MOON_MOON_5      = 13101,
    STEP_FREE_MOON_MOON_6      = 13102,
    STEP_FREE_CHEST_1          = 14001,
    STEP_FREE_CHEST_2          = 14002,
    STEP_FREE_CHEST_3          = 14003,
    /// <summary>
    /// STEP_RATING has no case in UpdateStep, so the rating lesson leaves the loop after one frame
    /// and is flagged right after its dialog is opened.
    /// </summary>
    STEP_RATING                = 15001,
    STEP_REALM                 = 16001,
    STEP_LV20_SHOP_BUNDLE      = 17001,
    STEP_LV40_SHOP_BUNDLE      = 18001,
  }

  /// <summary>
  /// Localization key for the text of the rating dialog opened by the RATING lesson.
  /// </summary>
  const string L10N_TUTO_END_RATING = "TUTO_END_RATING";
  /// <summary>
  /// Format string whose {0} OnClickRating replaces with Application.identifier.
  /// </summary>
  const string AndroidRatingURI = "http://play.google.com/store/apps/details?id={0}";
  const string iOSRatingURL = "itms://itunes.apple.com/tw/app/apple-store/APP_ID?mt=8";

  /// <summary>
  /// Current step, shared by StartTutorial, UpdateStep and GoNextTutoStep. It is used as a table
  /// key whenever an overlay is set up, so it must name a row that exists.
  /// </summary>
  public TUTORIAL_STEP tutorialStep;
  /// <summary>
  /// GoNextTutoStep sets this false and, when asked to wait, polls until code outside this class
  /// sets it true.
  /// </summary>
  public bool TargetUIloadingComplete = false;

  /// <summary>
  /// Overlay opened by StartOpenTutorialUI and cleared by OnCloseTutorialUI; while it is non-null,
  /// StartTutorial refuses to begin another lesson.
  /// </summary>
  TutorialUI currentTutorialUI;
  /// <summary>
  /// Loaded on the first StartTutorial call that gets past the guards, then reused.
  /// </summary>
  TutorialTable tutorialTable;

  /// <summary>
  /// Shared counter: taps in the attack lesson, counted by OnBattleTapAttack, and roughly elapsed
  /// seconds in the shop-bundle steps.
  /// </summary>
  int count;
  /// <summary>
  /// Set by the overlay callback and by event handlers to mark the current step done;
  /// GoNextTutoStep clears it before each new step.
  /// </summary>
  bool isClear;
  /// <summary>
  /// Set by OnBattleMobAnimEvent when a MobDie event arrives; lets SKILL_BREAK end without its
  /// second step.
  /// </summary>
  bool isTargetDead;
  /// <summary>
  /// Seconds left before STEP_SKILL_BTN_1 clears itself; StartTutorial sets it to 10 and each loop
  /// pass subtracts Time.deltaTime.
  /// </summary>
  float autoClearTime;

  /// <summary>
  /// True while StartWaitPlayerCloseUI waits for menus to close; StartTutorial refuses to start
  /// during that wait.
  /// </summary>
  bool isWaitingPlayerCloseUI = false;

  static TutorialManager m_instance = null;
  /// <summary>
  /// Creates a GameObject with this component on first access if none exists yet; AddComponent runs
  /// Awake, which keeps the object across scene loads and names it.
  /// </summary>
  public static TutorialManager instance
  {
    get
    {
      if (m_instance == null)
      {
        m_instance = new GameObject("TutorialManager").AddComponent<TutorialManager>();
      }
      return m_instance;
    }
  }

  void Awake()
  {
    // A second instance, such as one placed in a later scene, destroys its own GameObject so the
    // first stays registered.
    if (m_instance != null && m_instance != this)
    {
      Debug.LogWarning("TutorialManager has been instantiated.");
      Destroy(gameObject);
    }
    else
    {
      DontDestroyOnLoad(gameObject);
      m_instance = this;
      gameObject.name = "TutorialManager";
    }
  }

  public bool IsDoingTutorial()
  {
    // STEP_RATING is treated as not in a tutorial, so the rating lesson reports false even though
    // a step is set.
    if (tutorialStep == TUTORIAL_STEP.NONE || tutorialStep == TUTORIAL_STEP.STEP_RATING)
      return false;
    else
      return true;
  }

  public bool IsCompleteTutorial(TUTORIAL_STATE state)
  {
    // Completion is tracked per lesson by its TUTORIAL_STATE int, not per step.
    if (ZalvanoPlayerData.instance.ListTutorialFlag.Contains((int)state))
      return true;
    else
      return false;
  }

  /// <summary>
  /// Entry point, run via Timing.RunCoroutine. After the guards it sets the first step, does that
  /// lesson's setup, runs UpdateStep to the end, saves the flag and resets the step to NONE. An
  /// exit at the guards leaves tutorialStep as it was; some later branches reset it to NONE before
  /// leaving.
  /// </summary>
  public IEnumerator<float> StartTutorial(TUTORIAL_STATE state)
  {
    if (ZalvanoDefineScriptableObject.instance.IgnoreTutorial)
      yield break;

    if (ZalvanoPlayerData.instance.ListTutorialFlag.Contains((int)state))
      yield break;

    // Blocks a second lesson while one has an overlay open or is still waiting for menus to close.
    if (isWaitingPlayerCloseUI || currentTutorialUI != null)
      yield break;

    if (tutorialTable == null)
      tutorialTable = TableManager.instance.GetLoadedTable<TutorialTable>("tutorial");

    // Valid because each state value equals its first step; UpdateStep and the overlay's table
    // lookup both read this.
    tutorialStep = (TUTORIAL_STEP)state;
    switch (state)
    {
      case TUTORIAL_STATE.ATTACK:
        {
          // TutorialEvent goes out with false before the overlay opens and with true once it is
          // open.
          EventManager.instance.SendEvent(EventManager.EventID.TutorialEvent, TUTORIAL_STATE.ATTACK, false);
          // Each tap raises count; STEP_ATTACK_2 unregisters this handler after its ten taps.
          EventManager.instance.RegisterEvent(EventManager.EventID.BattleTapAttack, OnBattleTapAttack);
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartOpenTutorialUI(disableBtn: false)));
          EventManager.instance.SendEvent(EventManager.EventID.TutorialEvent, TUTORIAL_STATE.ATTACK, true);
        }
        break;
      case TUTORIAL_STATE.PROGRESS:
        {
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartOpenTutorialUI(disableBtn: false)));
        }
        break;
      case TUTORIAL_STATE.CHARACTER_LV_UP:
        {
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartWaitPlayerCloseUI()));
          // Passing UpdateTutoCompleteFlag lets the overlay set isClear through its callback; the
          // lessons opened with it wait on isClear in UpdateStep.
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartOpenTutorialUI(true, UpdateTutoCompleteFlag)));
        }
        break;
      case TUTORIAL_STATE.SKILL_BTN:
        {
          // Fallback for STEP_SKILL_BTN_1: if no General skill starts within about 10 seconds of
          // loop time, the step clears itself.
          autoClearTime = 10.0f;

          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartWaitPlayerCloseUI()));
          // A General skill start sets isClear; STEP_SKILL_BTN_1 unregisters the handler once it
          // clears.
          EventManager.instance.RegisterEvent(EventManager.EventID.BattleSkillStart, OnBattleSkillStart);
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartOpenTutorialUI(true, UpdateTutoCompleteFlag)));
        }
        break;
      case TUTORIAL_STATE.BOSS_BATTLE:
        {
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartOpenTutorialUI(disableBtn: false)));
        }
        break;
      case TUTORIAL_STATE.SKILL_BREAK:
        {
          // Either a General skill start (isClear) or a mob death (isTargetDead) ends
          // STEP_SKILL_BREAK_1, and both handlers are removed in either branch.
          EventManager.instance.RegisterEvent(EventManager.EventID.BattleMobAnimEvent, OnBattleMobAnimEvent);
          EventManager.instance.RegisterEvent(EventManager.EventID.BattleSkillStart, OnBattleSkillStart);
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartOpenTutorialUI(disableBtn: false)));
        }
        break;
      case TUTORIAL_STATE.HOME_TOP_QUEST:
        {
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartOpenTutorialUI(true, UpdateTutoCompleteFlag)));
        }
        break;
      case TUTORIAL_STATE.GOD_REALM:
        {
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartOpenTutorialUI(true, UpdateTutoCompleteFlag)));
        }
        break;
      case TUTORIAL_STATE.WEAPON_LV_UP:
        {
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartWaitPlayerCloseUI()));

          // Checked again after the menu wait, because the flag can change while waiting; if set,
          // the lesson ends with the step reset and no overlay.
          if (ZalvanoPlayerData.instance.ListTutorialFlag.Contains((int)state))
          {
            tutorialStep = TUTORIAL_STEP.NONE;
            yield break;
          }

          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartOpenTutorialUI(true, UpdateTutoCompleteFlag)));
        }
        break;
      case TUTORIAL_STATE.RETURN_BATTLE:
        {
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartWaitPlayerCloseUI()));
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartOpenTutorialUI(true, UpdateTutoCompleteFlag)));
        }
        break;
      case TUTORIAL_STATE.SUMMON_PARTNER:
        {
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartWaitPlayerCloseUI()));

          // A player who already has a partner gets the lesson flagged as done without seeing it.
          if (ZalvanoPlayerData.instance.CurrentPartnerID != 0)
          {
            SaveTutorial(state);
            tutorialStep = TUTORIAL_STEP.NONE;
            yield break;
          }

          if (ZalvanoPlayerData.instance.ListTutorialFlag.Contains((int)state))
          {
            tutorialStep = TUTORIAL_STEP.NONE;
            yield break;
          }

          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartOpenTutorialUI(true, UpdateTutoCompleteFlag)));
        }
        break;
      case TUTORIAL_STATE.SKILL_RUNE:
        {
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartWaitPlayerCloseUI()));

          if (ZalvanoPlayerData.instance.ListTutorialFlag.Contains((int)state))
          {
            tutorialStep = TUTORIAL_STEP.NONE;
            yield break;
          }

          // Sends MenuUiLockCloseState true for the rune steps; STEP_SKILL_RUNE_2 sends false once
          // it clears.
          EventManager.instance.SendEvent(EventManager.EventID.MenuUiLockCloseState, true);
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartOpenTutorialUI(true, UpdateTutoCompleteFlag)));
        }
        break;
      case TUTORIAL_STATE.FREE_MOON_MOON:
        {
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartOpenTutorialUI(disableBtn: false)));
        }
        break;
      case TUTORIAL_STATE.FREE_MOON_MOON2:
        {
          // Sends SettingsEnableMoonMoon false before the menu wait; STEP_FREE_MOON_MOON_4 of the
          // earlier lesson sends true.
          EventManager.instance.SendEvent(EventManager.EventID.SettingsEnableMoonMoon, false, true);
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartWaitPlayerCloseUI()));
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartOpenTutorialUI(true, UpdateTutoCompleteFlag)));
        }
        break;
      case TUTORIAL_STATE.FREE_CHEST:
        {
          // Closes sub-menus directly instead of waiting for the player to close them.
          EventManager.instance.SendEvent(EventManager.EventID.MenuUiCloseAllSub);
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartOpenTutorialUI(true, UpdateTutoCompleteFlag)));
        }
        break;
      case TUTORIAL_STATE.RATING:
        {
          // Opens a dialog instead of the overlay, so currentTutorialUI stays null. UpdateStep has
          // no STEP_RATING case and exits after a frame, so the flag is saved whether or not the
          // player answers. Confirm opens the store page; cancel only logs.
          UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", (ui) =>
          {
            string msg = LocalizationManager.instance.GetString(L10N_TUTO_END_RATING, true);
            ui.Setup(msg, null, OnClickRating, () =>
            {
              Debug.Log("OnClickBtnCancel: cancel");
            });
          }, UIManager.TransferEffect.FADE);
        }
        break;
      case TUTORIAL_STATE.REALM:
        {
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartOpenTutorialUI(false, UpdateTutoCompleteFlag)));
        }
        break;
      case TUTORIAL_STATE.LV20_SHOP_BUNDLE:
        {
          // Waits one second before checking for open menus, then opens the overlay with buttons
          // enabled. STEP_LV20_SHOP_BUNDLE clears itself after about five seconds if the callback
          // does not fire.
          yield return Timing.WaitForSeconds(1.0f);
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartWaitPlayerCloseUI()));
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartOpenTutorialUI(false, UpdateTutoCompleteFlag)));
        }
        break;
      case TUTORIAL_STATE.LV40_SHOP_BUNDLE:
        {
          yield return Timing.WaitForSeconds(1.0f);
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartWaitPlayerCloseUI()));
          yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartOpenTutorialUI(false, UpdateTutoCompleteFlag)));
        }
        break;
      // A value outside the listed states runs no setup; UpdateStep finds no case for it, exits,
      // and the value is still saved as a flag.
      default:
        break;
    }  

    // Resets shared fields after setup so nothing from the setup phase carries into the first
    // step; for example, attack taps made while the overlay was fading in are discarded.
    count = 0;
    isClear = false;
    isTargetDead = false;
    TargetUIloadingComplete = false;
    ZalvanoAnalyticsManager.LogTutorial("begin", ((int)tutorialStep).ToString());
    // Blocks until the lesson's last step ends; UpdateStep closes the overlay before returning.
    yield return Timing.WaitUntilDone(Timing.RunCoroutine(UpdateStep()));

    // Reached only after UpdateStep returns, so a coroutine stopped mid-lesson leaves the lesson
    // unflagged and it can run again.
    SaveTutorial(state);
    // tutorialStep holds the last step here, so the final "complete" entry carries that number,
    // for example 1002 for the attack lesson. GoNextTutoStep logs the earlier steps.
    ZalvanoAnalyticsManager.LogTutorial("complete", ((int)tutorialStep).ToString());
    tutorialStep = TUTORIAL_STEP.NONE;
  }

  /// <summary>
  /// Adds the lesson to ListTutorialFlag once; calling it again for a flagged lesson changes
  /// nothing.
  /// </summary>
  public void SaveTutorial(TUTORIAL_STATE state)
  {
    if (!ZalvanoPlayerData.instance.ListTutorialFlag.Contains((int)state))
    {
      Debug.Log("==Tutorial [" + state.ToString() + "] Complete==");
      ZalvanoPlayerData.instance.ListTutorialFlag.Add((int)state);
    }
  }
 
  /// <summary>
  /// One pass per frame: the current step's case polls isClear, a counter or a timer, then either
  /// calls GoNextTutoStep or sets leave. A step with no case ends the loop. The overlay is closed
  /// after the loop.
  /// </summary>
  public IEnumerator<float> UpdateStep()
  {
    var leave = false;
    while (!leave)
    {
      switch (tutorialStep)
      {
        case TUTORIAL_STEP.STEP_ATTACK_1:
          {
            // Ten taps move from step 1 to step 2. The step is advanced here without
            // GoNextTutoStep, so isClear is not reset and no per-step analytics are logged; count
            // restarts at 0 for the next ten taps.
            if (count >= 10)
            {
              count = 0;

              // Relies on STEP_ATTACK_2 (1002) directly following STEP_ATTACK_1 (1001).
              tutorialStep++;
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(currentTutorialUI.UnactiveTutorialStep(false)));
              TutorialData tutoData = tutorialTable.dicTableData[(int)tutorialStep];
              currentTutorialUI.Setup(tutoData, false, null);
            }
          }
          break;
        case TUTORIAL_STEP.STEP_ATTACK_2:
          {
            if (count >= 10)
            {
              EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleTapAttack, OnBattleTapAttack);
              leave = true;
            }
          }
          break;
        case TUTORIAL_STEP.STEP_PROGRESS:
          {
            // The progress hint stays for three seconds, then the lesson ends with no player
            // input.
            yield return Timing.WaitForSeconds(3.0f);
            leave = true;
          }
          break;
        case TUTORIAL_STEP.STEP_CHARACTER_LV_UP_1:
          {
            if (isClear)
            {
              // Registered only once step 1 clears, so a later level-up clears
              // STEP_CHARACTER_LV_UP_2. GoNextTutoStep resets isClear first, so step 1's clear
              // does not carry over.
              EventManager.instance.RegisterEvent(EventManager.EventID.CharacterLevelup, OnTargetEventClear);
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(false, true, true)));
            }
          }
          break;
        case TUTORIAL_STEP.STEP_CHARACTER_LV_UP_2:
          {
            if (isClear)
            {
              EventManager.instance.UnRegisterEvent(EventManager.EventID.CharacterLevelup, OnTargetEventClear);
              leave = true;
            }
          }
          break;
        case TUTORIAL_STEP.STEP_SKILL_BTN_1:
          {
            // Runs once per frame, so at 60 fps about 600 passes bring 10 seconds to zero.
            autoClearTime -= Time.deltaTime;
            if (autoClearTime <= 0.0f)
              isClear = true;

            if (isClear)
            {
              EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleSkillStart, OnBattleSkillStart);
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(false, false, false)));
            }
          }
          break;
        case TUTORIAL_STEP.STEP_SKILL_BTN_2:
          {
            yield return Timing.WaitForSeconds(5.0f);
            leave = true;
          }
          break;
        case TUTORIAL_STEP.STEP_BOSS_BATTLE_1:
          {
            // Boss lesson: each step shows for five seconds and needs no player input.
            yield return Timing.WaitForSeconds(5.0f);
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(false, false, false)));
          }
          break;
        case TUTORIAL_STEP.STEP_BOSS_BATTLE_2:
          {
            yield return Timing.WaitForSeconds(5.0f);
            leave = true;
          }
          break;
        case TUTORIAL_STEP.STEP_SKILL_BREAK_1:
          {
            if (isClear)
            {
              EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleMobAnimEvent, OnBattleMobAnimEvent);
              EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleSkillStart, OnBattleSkillStart);
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(false, false, false)));
            }
            else if (isTargetDead)
            {
              EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleMobAnimEvent, OnBattleMobAnimEvent);
              EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleSkillStart, OnBattleSkillStart);
              leave = true;
            }
          }
          break;
        case TUTORIAL_STEP.STEP_SKILL_BREAK_2:
          {
            yield return Timing.WaitForSeconds(5.0f);
            leave = true;
          }
          break;
        case TUTORIAL_STEP.STEP_HOME_TOP_QUEST_1:
        case TUTORIAL_STEP.STEP_HOME_TOP_QUEST_2:
        case TUTORIAL_STEP.STEP_HOME_TOP_QUEST_3:
        case TUTORIAL_STEP.STEP_HOME_TOP_QUEST_4:
        case TUTORIAL_STEP.STEP_HOME_TOP_QUEST_5:
          {
            // Steps 1 to 5 move on without waiting for target UI; step 6 waits for it.
            if (isClear)
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(false, true, true)));
          }
          break;
        case TUTORIAL_STEP.STEP_HOME_TOP_QUEST_6:
          {
            if (isClear)
            {
              // Waits for TargetUIloadingComplete before showing step 7.
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(true, true, true)));
            }
          }
          break;
        case TUTORIAL_STEP.STEP_HOME_TOP_QUEST_7:
          {
            if (isClear)
            {
              // Last step: hides the step's overlay content, pauses 0.2 s and leaves;
              // OnCloseTutorialUI after the loop closes the overlay itself.
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(currentTutorialUI.UnactiveTutorialStep(false)));
              yield return Timing.WaitForSeconds(0.2f);
              leave = true;
            }
          }
          break;
        case TUTORIAL_STEP.STEP_FREE_CHEST_1:
          {
            if (isClear)
            {
              // With MoonMoon on, sets uiPosAdd to 170 on the y axis before GoNextTutoStep sets up
              // step 2.
              if (ZalvanoPlayerData.instance.MoonMoon)
                currentTutorialUI.uiPosAdd = new Vector3(0.0f, 170.0f, 0.0f);

              yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(true, true, true)));
            }
          }
          break;
        case TUTORIAL_STEP.STEP_FREE_CHEST_2:
          {
            if (isClear)
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(false, true, true)));
          }
          break;
        case TUTORIAL_STEP.STEP_FREE_CHEST_3:
          {
            if (isClear)
            {
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(currentTutorialUI.UnactiveTutorialStep(false)));
              yield return Timing.WaitForSeconds(0.2f);
              leave = true;
            }
          }
          break;
        case TUTORIAL_STEP.STEP_GOD_REALM_1:
        case TUTORIAL_STEP.STEP_GOD_REALM_2:
        case TUTORIAL_STEP.STEP_GOD_REALM_3:
          {
            // Each of the first three god-realm steps waits for its target UI before the next
            // overlay is set up.
            if (isClear)
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(true, true, true)));
          }
          break;
        case TUTORIAL_STEP.STEP_GOD_REALM_4:
          {
            if (isClear)
            {
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(currentTutorialUI.UnactiveTutorialStep(false)));
              yield return Timing.WaitForSeconds(0.2f);
              leave = true;
            }
          }
          break;
        case TUTORIAL_STEP.STEP_WEAPON_LV_UP_1:
        case TUTORIAL_STEP.STEP_WEAPON_LV_UP_2:
          {
            if (isClear)
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(true, true, true)));
          }
          break;
        case TUTORIAL_STEP.STEP_WEAPON_LV_UP_3:
          {
            if (isClear)
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(true, true, true)));
          }
          break;
        case TUTORIAL_STEP.STEP_WEAPON_LV_UP_4:
          {
            if (isClear)
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(false, true, true)));
          }
          break;
        case TUTORIAL_STEP.STEP_WEAPON_LV_UP_5:
          {            
            // Step 5 advances on a five-second timer instead of isClear, with buttons left enabled
            // for step 6.
            yield return Timing.WaitForSeconds(5.0f);

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(false, false, false)));
          }
          break;
        case TUTORIAL_STEP.STEP_WEAPON_LV_UP_6:
          {
            // Step 6 also ends on the timer alone.
            yield return Timing.WaitForSeconds(5.0f);
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(currentTutorialUI.UnactiveTutorialStep(false)));
            yield return Timing.WaitForSeconds(0.2f);
            leave = true;
          }
          break;
        case TUTORIAL_STEP.STEP_RETURN_BATTLE:
          {
            if (isClear)
            {
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(currentTutorialUI.UnactiveTutorialStep(false)));
              yield return Timing.WaitForSeconds(0.2f);
              leave = true;
            }
          }
          break;
        case TUTORIAL_STEP.STEP_SUMMON_PARTNER_1:
        case TUTORIAL_STEP.STEP_SUMMON_PARTNER_2:
        case TUTORIAL_STEP.STEP_SUMMON_PARTNER_3:
          {
            if (isClear)
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(true, true, true)));
          }
          break;
        case TUTORIAL_STEP.STEP_SUMMON_PARTNER_4:
          {
            if (isClear)
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(false, true, true)));
          }
          break;
        case TUTORIAL_STEP.STEP_SUMMON_PARTNER_5:
          {
            if (isClear)
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(false, false, false)));
          }
          break;
        case TUTORIAL_STEP.STEP_SUMMON_PARTNER_6:
          {
            if (isClear)
            {
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(currentTutorialUI.UnactiveTutorialStep(false)));
              yield return Timing.WaitForSeconds(0.2f);
              leave = true;
            }
          }
          break;
        case TUTORIAL_STEP.STEP_SKILL_RUNE_1:
          {
            if (isClear)
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(false, true, true)));
          }
          break;
        case TUTORIAL_STEP.STEP_SKILL_RUNE_2:
          {
            if (isClear)
            {
              // The menu close lock from StartTutorial is released only after step 3's overlay is
              // set up.
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(false, false, false)));
              EventManager.instance.SendEvent(EventManager.EventID.MenuUiLockCloseState, false);
            }
          }
          break;
        case TUTORIAL_STEP.STEP_SKILL_RUNE_3:
          {
            // Final rune step: shown for five seconds, then hidden.
            yield return Timing.WaitForSeconds(5.0f);
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(currentTutorialUI.UnactiveTutorialStep(false)));
            yield return Timing.WaitForSeconds(0.2f);
            leave = true;
          }
          break;
        case TUTORIAL_STEP.STEP_FREE_MOON_MOON_1:
        case TUTORIAL_STEP.STEP_FREE_MOON_MOON_2:
        case TUTORIAL_STEP.STEP_FREE_MOON_MOON_3:
          {     
            // The first three moon-moon steps each show for five seconds and need no input.
            yield return Timing.WaitForSeconds(5.0f);

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(false, false, false)));
          }
          break;
        case TUTORIAL_STEP.STEP_FREE_MOON_MOON_4:
          {
            // Sends SettingsEnableMoonMoon true and stores, through ZalvanoPlayerData.ToUnixTime,
            // the UTC time ten minutes after now as tutorialMoonMoonEndingTime.
            EventManager.instance.SendEvent(EventManager.EventID.SettingsEnableMoonMoon, true, true);
            long unixTime = ZalvanoPlayerData.ToUnixTime(System.DateTime.UtcNow.AddMinutes(10));
            ZalvanoPlayerData.instance.tutorialMoonMoonEndingTime = unixTime;
            yield return Timing.WaitForSeconds(5.0f);
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(currentTutorialUI.UnactiveTutorialStep(false)));
            yield return Timing.WaitForSeconds(0.2f);
            leave = true;
          }
          break;
        case TUTORIAL_STEP.STEP_FREE_MOON_MOON_5:
          {
            // Waits for the target UI, then sets up step 6 with buttons enabled.
            if (isClear)
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(GoNextTutoStep(true, false, false)));
          }
          break;
        case TUTORIAL_STEP.STEP_FREE_MOON_MOON_6:
          {
            yield return Timing.WaitForSeconds(5.0f);
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(currentTutorialUI.UnactiveTutorialStep(false)));
            yield return Timing.WaitForSeconds(0.2f);
            leave = true;
          }
          break;
        case TUTORIAL_STEP.STEP_REALM:
          {
            if (isClear)
            {
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(currentTutorialUI.UnactiveTutorialStep(false)));
              yield return Timing.WaitForSeconds(0.2f);
              leave = true;
            }
          }
          break;
        case TUTORIAL_STEP.STEP_LV20_SHOP_BUNDLE:
        case TUTORIAL_STEP.STEP_LV40_SHOP_BUNDLE:
          {
            if (isClear)
            {
              yield return Timing.WaitUntilDone(Timing.RunCoroutine(currentTutorialUI.UnactiveTutorialStep(false)));
              yield return Timing.WaitForSeconds(0.2f);
              leave = true;
            }
            else
            {
              yield return Timing.WaitForSeconds(1.0f);

              count++;
              if (count >= 5)
              {
                isClear = true;
              }
            }
          }
          break;
        default:
          {
            // NONE, STEP_RATING and any step number without a case end the loop at once.
            leave = true;
          }
          break;
      }

      // Every pass waits at least one frame, so polling steps check once per frame.
      yield return Timing.WaitForOneFrame;
    }

    // end tutorial
    OnCloseTutorialUI();
  }

  /// <summary>
  /// Advances one step: sets raycastTarget on imgBlock, clears isClear and TargetUIloadingComplete,
  /// logs analytics for both steps, increments the step and lets the overlay hide the old step. It
  /// can then wait for the target UI before setting up the new step from the table with
  /// UpdateTutoCompleteFlag as callback. onlyUpdateCanvas goes to UnactiveTutorialStep and
  /// disableBtns goes to Setup.
  /// </summary>
  public IEnumerator<float> GoNextTutoStep(bool waitNextUI, bool onlyUpdateCanvas, bool disableBtns)
  {
    currentTutorialUI.imgBlock.raycastTarget = true;

    TargetUIloadingComplete = false;
    isClear = false;
    ZalvanoAnalyticsManager.LogTutorial("complete", ((int)tutorialStep).ToString());

    // The next integer must be a step of the same lesson and a key in dicTableData.
    tutorialStep++;
    ZalvanoAnalyticsManager.LogTutorial("begin", ((int)tutorialStep).ToString());

    yield return Timing.WaitUntilDone(Timing.RunCoroutine(currentTutorialUI.UnactiveTutorialStep(onlyUpdateCanvas)));
    if (waitNextUI)
    {
      // Polls once per frame with no time limit; only code outside this class sets the flag true.
      while (!TargetUIloadingComplete)
        yield return Timing.WaitForOneFrame;
    }

    TutorialData tutoData = tutorialTable.dicTableData[(int)tutorialStep];
    currentTutorialUI.Setup(tutoData, disableBtns, UpdateTutoCompleteFlag);
    // Brief pause after setup before control returns to UpdateStep.
    yield return Timing.WaitForSeconds(0.2f);
  }

  void OnBattleTapAttack(params object[] args)
  {
    // Reset to 0 in StartTutorial and again after the first ten taps.
    ++count;
  }

  void UpdateTutoCompleteFlag()
  {
    isClear = true;
  }

  void OnTargetEventClear(params object[] args)
  {
    // Ignores its arguments; any CharacterLevelup event clears the current step.
    isClear = true;
  }

  void OnBattleSkillStart(params object[] args)
  {
    // args[0] must be a BattleSkillType; only General skills set isClear.
    BattleSkillType type = (BattleSkillType)args[0];
    if (type == BattleSkillType.General)
      isClear = true;
  }

  void OnBattleMobAnimEvent(params object[] args)
  {
    // args[0] must be a BattleAnimEvent; only MobDie sets isTargetDead.
    BattleAnimEvent type = (BattleAnimEvent)args[0];
    if (type == BattleAnimEvent.MobDie)
      isTargetDead = true;
  }

  static void OnClickRating()
  {
    // Fills the placeholder with the app identifier and opens the result; there is no platform
    // check.
    string url = AndroidRatingURI.Replace("{0}", Application.identifier);
    if (!string.IsNullOrEmpty(url))
      Application.OpenURL(url);
    else
      Debug.LogWarning("Unable to open URL, invalid OS");
  }

  /// <summary>
  /// Sets isWaitingPlayerCloseUI for the whole wait, checks once per frame until UIManager's
  /// UiDataList is empty, then sends MenuUiCloseAllSub.
  /// </summary>
  IEnumerator<float> StartWaitPlayerCloseUI()
  {
    isWaitingPlayerCloseUI = true;
    while (UIManager.instance.UiDataList.Count > 0)
    {
      yield return Timing.WaitForOneFrame;
    }
    EventManager.instance.SendEvent(EventManager.EventID.MenuUiCloseAllSub);
    isWaitingPlayerCloseUI = false;
  }
  
  IEnumerator<float> StartOpenTutorialUI(bool disableBtn =true, UnityEngine.Events.UnityAction cb = null)
  {
    UIManager.instance.OpenUI<TutorialUI>("UI/ui_tutorial", (ui) =>
    {
      // Reads tutorialStep when the UI finishes loading, so the step must already be set before
      // this coroutine starts.
      TutorialData tutoData = tutorialTable.dicTableData[(int)tutorialStep];

      currentTutorialUI = ui;
      ui.Setup(tutoData, disableBtn, cb);
    }, UIManager.TransferEffect.FADE);

    // No timeout: the loop ends only once the load callback has set currentTutorialUI.
    while (null == currentTutorialUI)
      yield return Timing.WaitForOneFrame;
  }

  void OnCloseTutorialUI()
  {
    // Returns early when no overlay was opened, as in the rating lesson, so UpdateStep can call
    // this at the end of every lesson.
    if (currentTutorialUI == null)
      return;

    currentTutorialUI.OnCloseTutorialUI();
    // Clearing the field lets StartTutorial accept the next lesson.
    currentTutorialUI = null;
  }
}
