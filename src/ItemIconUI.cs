/*
 * Fills an item slot: shows a count label, switches on one star object chosen by the item's star
 * value, and asks the resource manager to load the icon prefab, which arrives later in a callback.
 * The loaded icon is placed under this object and becomes imageIcon. Star objects are only
 * activated here.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemIconUI : MonoBehaviour
{
    public Text textCount;
    public GameObject imageStar1;
    public GameObject imageStar2;
    public GameObject imageStar3;
    public GameObject imageStar4;
    public GameObject imageStar5;
    public Image imageIcon;

    public void Setup(ItemData itemData, int count = -1, bool setIconRaycastTarget = false, bool checkGameObject = true)
    {
        // A negative count, including the default -1, hides the label; zero still shows, as "x0".
        if(count >= 0)
        {
            textCount.text = "x" + count;
        }
        else
        {
            textCount.enabled = false;
        }
        switch (itemData.star)
        {
            case 1:
                imageStar1.SetActive(true);
                break;
            case 2:
                imageStar2.SetActive(true);
                break;
            case 3:
                imageStar3.SetActive(true);
                break;
            case 4:
                imageStar4.SetActive(true);
                break;
            case 5:
                imageStar5.SetActive(true);
                break;
            default:
                Debug.LogError("Item's star error");
                break;
        }
        // The icon arrives later through a callback, so the null check on this guards against this
        // UI object having been destroyed before loading finished; the icon is then destroyed too.
        ResourceManager.instance.LoadGameObject<Transform>("ItemIcon/" + itemData.icon, delegate (Transform icon)
        {
            if (this != null)
            {
                icon.SetParent(transform, false);
                // Moving the icon to the first sibling draws it behind the count and star objects.
                icon.SetAsFirstSibling();
                imageIcon = icon.GetComponent<Image>();
                if (setIconRaycastTarget)
                {
                    imageIcon.raycastTarget = true;
                    // This needs a Button on the parent object, or the lookup returns null and the
                    // assignment throws.
                    transform.parent.GetComponent<Button>().targetGraphic = imageIcon;
                }
            }
            else if (icon != null)
            {
                Destroy(icon.gameObject);
            }
        }, checkGameObject ? gameObject : null);
    }

}
