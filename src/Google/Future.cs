/*
 * Wraps a pending sign-in operation so its outcome can complete a Task. Pending, Status and Result
 * read straight through to the implementation object.
 */
using System.Threading.Tasks;
using UnityEngine;
using System.Collections;

namespace Google {
public class Future<T> {
    private FutureAPIImpl<T> apiImpl;

    internal Future (FutureAPIImpl<T> impl) {
        this.apiImpl = impl;
    }

    public bool Pending {
        get { return apiImpl.Pending; }
    }

    GoogleSignInStatusCode Status {
        get { return apiImpl.Status; }
    }

    T Result {
        get { return apiImpl.Result; }
    }

    /// <summary>
    /// Unity coroutine that waits until Pending turns false. It then cancels the task, sets Result
    /// on Success or SuccessCached, or fails it with a SignInException carrying any other status.
    /// </summary>
    internal IEnumerator WaitForResult (TaskCompletionSource<T> tcs) {
        yield return new WaitUntil(() => {
                return !this.Pending;
            });
        if (Status == GoogleSignInStatusCode.Canceled) {
            tcs.SetCanceled();
        } else if (Status == GoogleSignInStatusCode.Success ||
                   Status == GoogleSignInStatusCode.SuccessCached) {
            tcs.SetResult(this.Result);
        } else {
            tcs.SetException(new GoogleSignIn.SignInException(Status));
        }
    }
}
}
