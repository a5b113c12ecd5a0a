/*
 * Replaces the story selection screen with the main story or sub-story screen. Each handler closes
 * the current UI first, then opens the chosen prefab with an empty callback.
 */
using UnityEngine;

public class SelectStoryMenuUI : ZalvanoUIBase
{
    public void OnClickMainStory()
    {
        UIManager.instance.CloseCurrentUI(null, UIManager.TransferEffect.FADE);
        UIManager.instance.OpenUI<StoryUI>("UI/ui_story", delegate (StoryUI comp) {
        }, UIManager.TransferEffect.FADE);
    }

    public void OnClickSubStory()
    {
        UIManager.instance.CloseCurrentUI(null, UIManager.TransferEffect.FADE);
        UIManager.instance.OpenUI<SubStoryUI>("UI/ui_sub_story", delegate (SubStoryUI comp) {
        }, UIManager.TransferEffect.FADE);
    }
}
