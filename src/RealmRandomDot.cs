using UnityEngine;

/// <summary>
/// A decorative dot of the realm finder. OnMove sends it from the centre to a point on the
/// circle, each dot taking its own random time so they spread unevenly.
/// </summary>
public class RealmRandomDot : MonoBehaviour
{
    [SerializeField]
    private float minMoveTime = 0.3f;

    [SerializeField]
    private float maxMoveTime = 0.8f;

    public void OnMove(float x, float y)
    {
        LeanTween.cancel(gameObject);
        transform.localPosition = Vector3.zero;
        LeanTween.moveLocal(gameObject, new Vector3(x, y, 0f), Random.Range(minMoveTime, maxMoveTime)).setEase(LeanTweenType.easeInOutSine);
    }
}
