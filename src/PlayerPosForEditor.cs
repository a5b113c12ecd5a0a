/*
 * Draws a sphere of DrawSize and DrawColor at this object's position in the Scene view.
 */
using UnityEngine;

public class PlayerPosForEditor : MonoBehaviour {
    public Color DrawColor = Color.red;
    public float DrawSize = 0.5f;

    private void OnDrawGizmos() {
        //畫出落腳點
        Gizmos.color = DrawColor;
        Gizmos.DrawSphere(transform.position, DrawSize);
    }
}
