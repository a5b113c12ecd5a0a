/*
 * Edits the background music and sound volumes. Start reads both from PlayerPrefs, with defaults
 * of 1 and 0.5, into the sliders and percentage labels. Each slider change updates its label and
 * sends both values in a SettingsVolume event, and OnDestroy writes both back.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsVolumeUI : ZalvanoUIBase {
    public Text textBgmVolume;
    public Slider sliderBgmVolume;
    public Text textSoundVolume;
    public Slider sliderSoundVolume;

    private float currentBgmVolume;
    private float currentSoundVolume;

    private void Start() {
        currentBgmVolume = PlayerPrefs.GetFloat("zalvano_settings_volume_bgm", 1f);
        currentSoundVolume = PlayerPrefs.GetFloat("zalvano_settings_volume_sound", 0.5f);

        sliderBgmVolume.value = currentBgmVolume;
        // The percentage truncates, so 0.555 shows as 55% and 1 shows as 100%.
        textBgmVolume.text = (int)(currentBgmVolume * 100) + "%";

        sliderSoundVolume.value = currentSoundVolume;
        textSoundVolume.text = (int)(currentSoundVolume * 100) + "%";
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        // PlayerPrefs are written only when this screen is destroyed, not on each slider move.
        PlayerPrefs.SetFloat("zalvano_settings_volume_bgm", currentBgmVolume);
        PlayerPrefs.SetFloat("zalvano_settings_volume_sound", currentSoundVolume);
    }

    //bgm
    public void OnSliderChangeBgmVolume() {
        currentBgmVolume = sliderBgmVolume.value;
        textBgmVolume.text = (int)(currentBgmVolume * 100) + "%";
        // Both volumes are sent on every change, so listeners always get the full pair.
        EventManager.instance.SendEvent(EventManager.EventID.SettingsVolume, currentBgmVolume, currentSoundVolume);
    }

    //sound
    public void OnSliderChangeSoundVolume() {
        currentSoundVolume = sliderSoundVolume.value;
        textSoundVolume.text = (int)(currentSoundVolume * 100) + "%";
        EventManager.instance.SendEvent(EventManager.EventID.SettingsVolume, currentBgmVolume, currentSoundVolume);
    }

    public override void OnClickCloseBtn() {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        base.OnClickCloseBtn();
    }
}
