/*
 * Shows the opening movie as the top-most UI. Setup parents it under the UI manager and starts a
 * timed sequence that forces landscape-left, waits 4 seconds, sends the movie event, waits 3
 * seconds, restores the saved orientation, runs the callback and fades the UI closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MoviePlayerUI : ZalvanoUIBase {

	Action onFinishedCallback;
    
	ScreenOrientation currentScreenOrientation;
    ScreenOrientation movieScreenOrientation = ScreenOrientation.LandscapeLeft;

    public void Setup( Action onFinished )
	{
		onFinishedCallback = onFinished;

		transform.SetParent( UIManager.instance.transform , false );
		transform.SetAsLastSibling();

		StartCoroutine( StartPlayMovie() );
	}

	IEnumerator StartPlayMovie()
	{
        currentScreenOrientation = Screen.orientation;

        Screen.orientation = movieScreenOrientation;

        yield return new WaitForSeconds(4);

		EventManager.instance.SendEvent( EventManager.EventID.PlayOpeningMovie );

		yield return new WaitForSeconds(3);
		
        Screen.orientation = currentScreenOrientation;

		if (onFinishedCallback != null)
			onFinishedCallback();

		UIManager.instance.CloseUI( gameObject , null , UIManager.TransferEffect.FADE );
	}

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Restores the orientation saved at the start of the sequence even when the object is
        // destroyed partway through it.
        Screen.orientation = currentScreenOrientation;
    }
}
