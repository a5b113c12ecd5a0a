/*
 * Fills a weapon icon widget. It loads the weapon's icon prefab asynchronously, using a small or
 * large path, and inserts the result as the first child in place of the previous imageIcon. The
 * star, level and element parts are set synchronously, so they are already updated before the
 * loaded icon arrives.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponIconUI : MonoBehaviour {
    public bool isSmallIcon;
    public GameObject imageStar1;
    public GameObject imageStar2;
    public GameObject imageStar3;
    public GameObject imageStar4;
    public GameObject imageStar5;
    public GameObject imageLv;
    public Text textLv;
    public Image imageElement;
    public Sprite spriteFire;
    public Sprite spriteIce;
    public Sprite spriteWind;
    public Sprite spriteHoly;
    public Sprite spriteDark;

    // Auto set up.
    public Image imageIcon;

    /// <summary>
    /// 使用ResourceManager讀取，讀到後設定icon的位置。
    /// 最後設定星星數量。
    /// </summary>
    public void Setup(WeaponData weaponData, int level = 0, bool setIconRaycastTarget = false, bool ignoreStar = false, bool ignoreElement = false, bool checkGameObject = true) {
        if (isSmallIcon) {
            // For example icon "sword" loads "WeaponIcon_S/sword_S" in small mode and
            // "WeaponIcon/sword" otherwise.
            ResourceManager.instance.LoadGameObject<Transform>("WeaponIcon_S/" + weaponData.icon + "_S", (icon) => {
                icon.transform.SetParent(this.transform, false);
                // Making the icon the first sibling draws it beneath the stars, level and element,
                // because uGUI draws earlier children first.
                icon.transform.SetAsFirstSibling();

                if (null != imageIcon) {
                    Destroy(imageIcon.gameObject);
                }
                imageIcon = icon.GetComponent<Image>();

                if (setIconRaycastTarget) {
                    imageIcon.raycastTarget = true;
                    // This requires a Button on the parent. The new image then becomes the
                    // button's target graphic and receives its pointer events.
                    transform.parent.GetComponent<Button>().targetGraphic = imageIcon;
                }
            }, checkGameObject ? this.gameObject : null);
        } else {
            ResourceManager.instance.LoadGameObject<Transform>("WeaponIcon/" + weaponData.icon, (icon) => {
                icon.transform.SetParent(this.transform, false);
                icon.transform.SetAsFirstSibling();

                if (null != imageIcon) {
                    Destroy(imageIcon.gameObject);
                }
                imageIcon = icon.GetComponent<Image>();

                if (setIconRaycastTarget) {
                    imageIcon.raycastTarget = true;
                    transform.parent.GetComponent<Button>().targetGraphic = imageIcon;
                }
            }, checkGameObject ? this.gameObject : null);
        }

        // All stars are hidden first, then only the one matching the star value is shown. A value
        // outside 1–5 logs an error and leaves none visible.
        imageStar1.SetActive(false);
        imageStar2.SetActive(false);
        imageStar3.SetActive(false);
        imageStar4.SetActive(false);
        imageStar5.SetActive(false);

        if (!ignoreStar) {
            switch (weaponData.star) {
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
                    Debug.LogError("weaponData.star error");
                    break;
            }
        }

        // The level is shown whenever imageLv is assigned, including the default level 0.
        if (imageLv != null) {
            textLv.text = level.ToString();
            imageLv.SetActive(true);
        }

        if (!ignoreElement && imageElement != null) {
            // With ignoreElement the badge keeps whatever state it had before. Otherwise it is
            // hidden, and shown only when the weapon has an element.
            imageElement.gameObject.SetActive(false);
            if (weaponData.element != ZalvanoElement.none) {
                switch (weaponData.element) {
                    case ZalvanoElement.fire:
                        imageElement.sprite = spriteFire;
                        break;
                    case ZalvanoElement.ice:
                        imageElement.sprite = spriteIce;
                        break;
                    case ZalvanoElement.wind:
                        imageElement.sprite = spriteWind;
                        break;
                    case ZalvanoElement.holy:
                        imageElement.sprite = spriteHoly;
                        break;
                    case ZalvanoElement.dark:
                        imageElement.sprite = spriteDark;
                        break;
                    default:
                        break;
                }
                imageElement.gameObject.SetActive(true);
            }
        }
    }
}
