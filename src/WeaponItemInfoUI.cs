using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Details of one bag item (an evolution material or a partner card): icon, name, description
/// and the count owned.
/// </summary>
public class WeaponItemInfoUI : ZalvanoUIBase
{
    private const string UI_ITEMICON = "ItemIcon/ui_itemicon";

    public Text textName;
    public Text textDesc;
    public Text textCount;
    public Transform iconPos;

    private GameObject tmpIcon;

    public void Setup(int itemID)
    {
        ItemData itemData = TableManager.instance.GetLoadedTable<ItemTable>("item").dicTableData[itemID];
        int itemCount = ZalvanoPlayerData.instance.GetItemCount(itemID);

        textName.text = itemData.name;
        // Table text stores line breaks as the two characters \n.
        textDesc.text = itemData.des == null ? null : itemData.des.Replace(@"\n", "\n");
        textCount.text = itemCount.ToString();

        Destroy(tmpIcon);
        LoadGameObject<ItemIconUI>(UI_ITEMICON, (icon) => {
            if (icon == null)
            {
                return;
            }
            tmpIcon = icon.gameObject;
            icon.transform.SetParent(iconPos, false);
            icon.Setup(itemData);
        });
    }

    public override void OnClickCloseBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        base.OnClickCloseBtn();
    }
}
