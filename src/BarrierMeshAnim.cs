/*
 * Plays a 4 by 4 sprite-sheet flipbook on this object's material by moving its texture offset and
 * scale every frame, after a half-second delay.
 */
using UnityEngine;

public class BarrierMeshAnim : MonoBehaviour
{
	private Material thisMaterial;

	private ParticleSystem thisPS;

	private float timer;

	private float delay = 0.5f;

	private int uvX = 4;

	private int uvY = 4;

	private int animSpeed = 16;

	private void OnEnable()
	{
		timer = 0f;
		thisMaterial = base.GetComponent<Renderer>().material;
		thisPS = base.GetComponent<ParticleSystem>();
	}

	private void Update()
	{
		if (delay <= 0f)
		{
			timer += Time.deltaTime;
		}
		else
		{
			delay -= Time.deltaTime;
		}
		// At 16 frames per second, a timer of 0.3 gives frame 4, which is column 0, row 1, with
		// offset y = 1 - 0.25 - 0.25 = 0.5; rows count down from the top of the texture.
		int frame = (int)(timer * animSpeed);
		frame %= uvX * uvY;
		Vector2 frameSize = new Vector2(1f / uvX, 1f / uvY);
		int column = frame % uvX;
		int row = frame / uvX;
		thisMaterial.mainTextureOffset = new Vector2(column * frameSize.x, 1f - frameSize.y - row * frameSize.y);
		thisMaterial.mainTextureScale = frameSize;
	}
}
