// Stand-in for Firebase Authentication (Firebase.Auth): a Google credential becomes a local user whose id is derived from the token.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Firebase.Auth
{
    public interface IUserInfo
    {
        string DisplayName { get; }
        string Email { get; }
        string ProviderId { get; }
        string UserId { get; }
    }

    public class Credential
    {
        internal Credential(string provider, string idToken, string accessToken)
        {
            Provider = provider;
            IdToken = idToken;
            AccessToken = accessToken;
        }

        public string Provider { get; private set; }

        internal string IdToken { get; private set; }

        internal string AccessToken { get; private set; }
    }

    public static class GoogleAuthProvider
    {
        public const string ProviderId = "google.com";

        public static Credential GetCredential(string idToken, string accessToken)
        {
            return new Credential(ProviderId, idToken, accessToken);
        }
    }

    internal class ProviderUserInfo : IUserInfo
    {
        public string DisplayName { get; internal set; }
        public string Email { get; internal set; }
        public string ProviderId { get; internal set; }
        public string UserId { get; internal set; }
    }

    public class FirebaseUser : IUserInfo
    {
        private readonly List<IUserInfo> m_providerData = new List<IUserInfo>();

        internal FirebaseUser(string userId, IUserInfo provider)
        {
            UserId = userId;
            DisplayName = provider.DisplayName;
            Email = provider.Email;
            m_providerData.Add(provider);
        }

        public string DisplayName { get; private set; }
        public string Email { get; private set; }
        public string ProviderId { get { return "firebase"; } }
        public string UserId { get; private set; }
        public bool IsAnonymous { get { return false; } }
        /// <summary>
        /// True whenever an email is set. Firebase reports the verification state it holds for the
        /// account instead.
        /// </summary>
        public bool IsEmailVerified { get { return Email != null; } }

        public IEnumerable<IUserInfo> ProviderData
        {
            get { return m_providerData; }
        }
    }

    public sealed class FirebaseAuth : IDisposable
    {
        private static FirebaseAuth m_defaultInstance;
        /// <summary>
        /// The signed-in user is kept only in memory, so each run starts signed out. Firebase Auth
        /// keeps the signed-in user across restarts.
        /// </summary>
        private static FirebaseUser m_currentUser;

        public event EventHandler StateChanged;

        public static FirebaseAuth DefaultInstance
        {
            get
            {
                if (m_defaultInstance == null)
                {
                    m_defaultInstance = new FirebaseAuth();
                }
                return m_defaultInstance;
            }
        }

        public FirebaseUser CurrentUser
        {
            get { return m_currentUser; }
        }

        /// <summary>
        /// Completes at once. A Google credential without a token is refused; otherwise the user id
        /// is derived from the token, so the same account always gets the same id.
        /// </summary>
        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            // No server is contacted and the task is finished before it is returned. Firebase
            // sends the token to its servers for checking and completes the task later.
            TaskCompletionSource<FirebaseUser> tcs = new TaskCompletionSource<FirebaseUser>();
            if (credential == null || string.IsNullOrEmpty(credential.IdToken))
            {
                tcs.SetException(new FirebaseException("The supplied auth credential is malformed."));
                return tcs.Task;
            }
            // The id is computed locally from the provider and token text alone. Firebase assigns
            // the user's id itself after verifying the token.
            string uid = MakeUserId(credential.Provider + ":" + credential.IdToken);
            if (m_currentUser == null || m_currentUser.UserId != uid)
            {
                // The provider entry gets no name or email, so the user's DisplayName and Email
                // stay null. Firebase fills them from the Google account.
                ProviderUserInfo info = new ProviderUserInfo
                {
                    ProviderId = credential.Provider,
                    UserId = uid
                };
                m_currentUser = new FirebaseUser(uid, info);
                RaiseStateChanged();
            }
            tcs.SetResult(m_currentUser);
            return tcs.Task;
        }

        public void SignOut()
        {
            if (m_currentUser != null)
            {
                m_currentUser = null;
                RaiseStateChanged();
            }
        }

        public void Dispose()
        {
            StateChanged = null;
            if (m_defaultInstance == this)
            {
                m_defaultInstance = null;
            }
        }

        private void RaiseStateChanged()
        {
            EventHandler handler = StateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private static string MakeUserId(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
                string id = Convert.ToBase64String(hash).Replace('+', 'A').Replace('/', 'B').TrimEnd('=');
                return id.Substring(0, 28);
            }
        }
    }
}

namespace Firebase
{
    public class FirebaseException : Exception
    {
        public FirebaseException(string message) : base(message)
        {
        }
    }
}
