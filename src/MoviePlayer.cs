/*
 * Plays a full-screen handheld movie whenever the PlayOpeningMovie event fires, using the
 * serialized path, background colour, control mode and scaling mode. The listener exists only
 * between Start and OnDestroy, so events sent earlier are missed.
 */
using UnityEngine;
using MovementEffects;

public class MoviePlayer : MonoBehaviour {
    public string streamingAssetsVideoPath = "/Video/Eternal_Determination_1minver.mp4";
    public Color bgColor = Color.black;
    /// <summary>
    /// CancelOnInput lets a touch end playback early.
    /// </summary>
    public FullScreenMovieControlMode fullScreenMovieControlMode = FullScreenMovieControlMode.CancelOnInput;
    public FullScreenMovieScalingMode fullScreenMovieScalingMode = FullScreenMovieScalingMode.AspectFit;

    void Start()
    {
        EventManager.instance.RegisterEvent(EventManager.EventID.PlayOpeningMovie, OnPlayOpeningMovie);
    }

    void OnDestroy()
    {
        EventManager.instance.UnRegisterEvent(EventManager.EventID.PlayOpeningMovie, OnPlayOpeningMovie);
    }

    void OnPlayOpeningMovie(params object[] args)
    {
        Handheld.PlayFullScreenMovie(streamingAssetsVideoPath, bgColor, fullScreenMovieControlMode, fullScreenMovieScalingMode);
    }
}
