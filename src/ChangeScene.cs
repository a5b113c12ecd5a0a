/*
 * Declares a MonoBehaviour component whose only member is an Awake callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeScene : MonoBehaviour {
    private void Awake() {
    }
}
