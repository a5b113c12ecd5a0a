/*
 * Handles the retire-or-continue choice. Retiring closes this UI and then signals the retire.
 * Continuing asks the player to confirm a Violet cost and, on yes, closes the UI, deducts the cost
 * and signals the continue.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class RetireUI : ZalvanoUIBase
{
    [SerializeField]
    public Button costBtn;
    [SerializeField]
    public Text textCost;

    bool isClick = false;

    public int violetCost
    {
        get
        {
            // Read from the define asset on each access, so the shown and deducted costs both
            // follow its current value.
            return ZalvanoDefineScriptableObject.instance.continueCost;
        }
    }

    public void OnClickRetireBtn()
    {
        EventManager.instance.SendEvent( EventManager.EventID.UpdateVioletAmountWindow , false );

        UIManager.instance.CloseCurrentUI( () =>
        {
            EventManager.instance.SendEvent( EventManager.EventID.RetireUiBossBtn );

        }, UIManager.TransferEffect.ANIMATION );
    }

    public void OnClickContinueBtn()
    {
        UIManager.instance.OpenUI<CommonCostInfoUI>("UI/ui_commonCostInfo", ( CommonCostInfoUI comp ) =>
        {
            // Yes stays disabled unless the balance covers the cost.
            comp.YesBtn.interactable = ZalvanoPlayerData.instance.Violet >= violetCost ? true : false;

            string message = string.Format( LocalizationManager.instance.GetString("UI_RETIRE_COST_CONFIRM", true) , violetCost );
            
            comp.Setup( message, null,()=> ContinueBtnCB(),() =>
            {
                Debug.Log( "OnClickBtnCancel: cancel" );
            });
        }, UIManager.TransferEffect.FADE, false );
    }

    // 點回復體力按鈕
    void ContinueBtnCB()
    {
        // Guards against a second confirmation spending Violet twice. The flag is never reset on
        // this instance.
        if ( isClick == true )
            return;

        isClick = true;
        EventManager.instance.SendEvent( EventManager.EventID.UpdateVioletAmountWindow , false );
        OnClickCloseBtn();
        ZalvanoPlayerData.instance.Violet -= violetCost;
        EventManager.instance.SendEvent( EventManager.EventID.ContinueUiBossBtn );
    }
}
