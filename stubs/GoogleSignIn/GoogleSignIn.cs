// Stand-in for the Google Sign-In Unity plug-in (namespace Google): sign-in completes with one local account, through the plug-in's own Future and SignInHelperObject in src/Google.
using System;
using System.Threading.Tasks;
using Google.Impl;

namespace Google
{
    public enum GoogleSignInStatusCode
    {
        SuccessCached = -1,
        Success = 0,
        ApiNotConnected = 1,
        Canceled = 2,
        Interrupted = 3,
        InvalidAccount = 4,
        Timeout = 5,
        DeveloperError = 6,
        InternalError = 7,
        NetworkError = 8,
        Error = 9
    }

    internal interface FutureAPIImpl<T>
    {
        bool Pending { get; }
        GoogleSignInStatusCode Status { get; }
        T Result { get; }
    }

    /// <summary>
    /// An answered request of the local account.
    /// </summary>
    internal class LocalSignInRequest : FutureAPIImpl<GoogleSignInUser>
    {
        public LocalSignInRequest(GoogleSignInStatusCode status, GoogleSignInUser result)
        {
            Status = status;
            Result = result;
        }

        public bool Pending
        {
            get { return false; }
        }

        public GoogleSignInStatusCode Status { get; private set; }

        public GoogleSignInUser Result { get; private set; }
    }

    public class GoogleSignIn
    {
        public class SignInException : Exception
        {
            internal SignInException(GoogleSignInStatusCode status) : base("Sign-in failed: " + status)
            {
                Status = status;
            }

            public GoogleSignInStatusCode Status { get; internal set; }
        }

        private const string LOCAL_ACCOUNT_ID = "100000000000000000001";
        private const string LOCAL_ACCOUNT_EMAIL = "player@localhost";

        private static GoogleSignIn m_defaultInstance;
        private bool m_signedOut;

        public static GoogleSignInConfiguration Configuration { get; set; }

        public static GoogleSignIn DefaultInstance
        {
            get
            {
                if (m_defaultInstance == null)
                {
                    m_defaultInstance = new GoogleSignIn();
                }
                return m_defaultInstance;
            }
        }

        public Task<GoogleSignInUser> SignIn()
        {
            return Run(LocalSignIn(GoogleSignInStatusCode.Success));
        }

        /// <summary>
        /// Succeeds with the local account unless it was signed out since its last sign-in.
        /// </summary>
        public Task<GoogleSignInUser> SignInSilently()
        {
            // This succeeds even when the account has never signed in during this run. The real
            // silent sign-in fails unless the device already has a signed-in account.
            if (m_signedOut)
            {
                return Run(new LocalSignInRequest(GoogleSignInStatusCode.InvalidAccount, null));
            }
            return Run(LocalSignIn(GoogleSignInStatusCode.SuccessCached));
        }

        public void SignOut()
        {
            m_signedOut = true;
        }

        private FutureAPIImpl<GoogleSignInUser> LocalSignIn(GoogleSignInStatusCode success)
        {
            GoogleSignInConfiguration config = Configuration;
            if (config == null || (config.RequestIdToken && string.IsNullOrEmpty(config.WebClientId)))
            {
                return new LocalSignInRequest(GoogleSignInStatusCode.DeveloperError, null);
            }
            m_signedOut = false;
            // No consent screen is shown. The tokens are plain strings built here, where Google
            // returns a signed ID token and a server auth code.
            GoogleSignInUser user = new GoogleSignInUser
            {
                UserId = LOCAL_ACCOUNT_ID,
                Email = config.RequestEmail ? LOCAL_ACCOUNT_EMAIL : null,
                DisplayName = config.RequestProfile ? "Local Player" : null,
                IdToken = config.RequestIdToken ? "local-id-token." + LOCAL_ACCOUNT_ID + "." + config.WebClientId : null,
                AuthCode = config.RequestAuthCode ? "local-auth-code." + LOCAL_ACCOUNT_ID : null
            };
            return new LocalSignInRequest(success, user);
        }

        private static Task<GoogleSignInUser> Run(FutureAPIImpl<GoogleSignInUser> request)
        {
            TaskCompletionSource<GoogleSignInUser> tcs = new TaskCompletionSource<GoogleSignInUser>();
            SignInHelperObject.Instance.StartCoroutine(new Future<GoogleSignInUser>(request).WaitForResult(tcs));
            return tcs.Task;
        }
    }
}
