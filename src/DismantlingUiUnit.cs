using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reward row of the dismantling result: either the SP returned or an item with its count.
/// </summary>
public class DismantlingUiUnit : MonoBehaviour
{
    private const string UI_ITEMICON = "ItemIcon/ui_itemicon";

    public GameObject imageSp;
    public Transform itemPos;
    public Text textName;
    public Text textCount;

    public void SetupSp(int sp)
    {
        imageSp.SetActive(true);
        textName.text = "SP";
        textCount.text = "x" + sp;
    }

    public void Setup(ItemData itemData, int count)
    {
        imageSp.SetActive(false);
        textName.text = itemData.name;
        textCount.text = "x" + count;

        ResourceManager.instance.LoadGameObject<ItemIconUI>(UI_ITEMICON, (icon) => {
            if (icon == null)
            {
                return;
            }
            icon.transform.SetParent(itemPos, false);
            icon.Setup(itemData);
        });
    }
}
