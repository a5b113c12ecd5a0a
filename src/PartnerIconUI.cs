/*
 * Builds a partner icon. Element and star sprites are picked by index, then the portrait loads
 * asynchronously and is placed behind them. It can optionally become a button's target graphic,
 * and it is greyed out together with the badges when locked.
 */
using UnityEngine;
using UnityEngine.UI;

public class PartnerIconUI : MonoBehaviour {
	public Sprite[] listElement;
	public Sprite[] listStar;
	public Image iamgeElement;
	public Image iamgeStar;

	public void Setup(PartnerData partnerData, Button parentButton = null, bool isLocked = false)
	{
		iamgeElement.sprite = listElement[(int)partnerData.element];
		// Star counts are 1-based, so star 1 uses listStar[0].
		iamgeStar.sprite = listStar[partnerData.star - 1];
		ResourceManager.instance.LoadGameObject<Transform>("PartnerIcon/" + partnerData.icon, delegate (Transform icon) {
			// The load can finish after this component has been destroyed. In that case the loaded
			// icon is destroyed instead of being parented.
			if(ZalvanoUtility.IsNullOrDestroyed(this)){
				Destroy(icon.gameObject);
				return;
			}
			icon.SetParent(transform, false);
			icon.SetAsFirstSibling();
			Image image = icon.GetComponent<Image>();
			image.raycastTarget = true; 
			if (parentButton != null)
			{
				parentButton.targetGraphic = image;
			}
			if (isLocked == true)
			{
				icon.GetComponent<Image>().color = Color.gray;
				iamgeElement.color = Color.gray;
				iamgeStar.color = Color.gray;
			}
		}, null);
	}
}
