/*
 * Moves the main camera by MotionVector at Speed units per second once Enable is called. When the
 * camera reaches the target, it stops and invokes the given callback.
 */
using UnityEngine;


public class CameraMotion : MonoBehaviour
{
	public Vector3 MotionVector;
	public float Speed = 8f;

	public delegate void Callback();

	private bool m_Enable;
	private Vector3 m_MotionTarget;
	private event Callback m_MotionComplete;

	void Update()
	{
		if (m_Enable)
		{
			if (Camera.main.transform.position == this.m_MotionTarget)
			{
				m_Enable = false;
				m_MotionComplete();
			}
			else
			{
				Camera.main.transform.position = Vector3.MoveTowards(Camera.main.transform.position, m_MotionTarget, this.Speed * Time.deltaTime);
			}
		}
	}

	public void Enable(Callback callbackFunc)
	{
		m_Enable = true;
		// The target is fixed when Enable is called, from the camera's position at that moment.
		m_MotionTarget = Camera.main.transform.position + MotionVector;
		m_MotionComplete = callbackFunc;
	}
}
