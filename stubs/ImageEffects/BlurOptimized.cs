// Stand-in for Unity Standard Assets image effects (UnityStandardAssets.ImageEffects): BlurOptimized holds its settings and draws nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BlurOptimized : MonoBehaviour
    {
        [Range(0.0f, 10.0f)]
        public float blurSize = 3.0f;
    }
}
