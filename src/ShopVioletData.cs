/*
 * One violet offer row: its display text, violet amount, ad-skip flag and tag.
 */
using CodeStage.AntiCheat.ObscuredTypes;

public class ShopVioletData
{
	public string id;

	public ObscuredString name;

	public ObscuredString description;

	public ObscuredInt violet;

	public ObscuredBool skipAds;

	public ShopVioletDataTag tag;
}
