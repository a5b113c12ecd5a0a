using UnityEngine;

/// <summary>
/// Start and Update have empty bodies, so adding this component changes nothing.
/// </summary>
public class PartnerDragView : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
