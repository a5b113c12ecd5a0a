using UnityEngine;

namespace Google
{
namespace Impl
{
/// A simple component to help with handling unity messages.
public class SignInHelperObject : MonoBehaviour {
    /// <summary>
    /// Holds the helper, made on the first read and reused while it lives.
    /// </summary>
    static SignInHelperObject instance;

#region Unity Messaging handling
    public SignInHelperObject() {
    }

    internal static SignInHelperObject Instance {
        get {
            if (instance != null) {
                return instance;
            }
            if (Application.isPlaying) {
                // The helper object is kept across scene loads so its messages keep arriving after
                // a scene change.
                GameObject helperObject = new GameObject("GoogleSignInHelperObject");
                GameObject.DontDestroyOnLoad(helperObject);
                instance = helperObject.AddComponent<SignInHelperObject>();
            } else {
                instance = new SignInHelperObject();
            }
            return instance;
        }
    }
#endregion
}
}
}
