/*
 * Keeps a serialized startup language and passes it to SetupLanguage when the component wakes.
 */
using UnityEngine;

public class Config : MonoBehaviour {
	// 開機語言預設
	[SerializeField]
	private Language language = Language.Default;

	void Awake(){
		// 手動設定語言
		SetupLanguage (language);
	}

	public static void SetupLanguage(Language uselanguage){
	}
}
