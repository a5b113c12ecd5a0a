#pragma warning disable 1591

namespace Google
{
    /// <summary>
    /// Result of a sign-in. The setters are internal, so only this assembly fills these values.
    /// </summary>
    public class GoogleSignInUser
    {
        public string AuthCode { get; internal set; }

        public string Email { get; internal set; }

        public string IdToken { get; internal set; }

        public string DisplayName { get; internal set; }

        public string GivenName { get; internal set; }

        public string FamilyName { get; internal set; }

        public System.Uri ImageUrl { get; internal set; }

        public string UserId { get; internal set; }
    }

    /// <summary>
    /// Options read when sign-in is requested. Plain fields: bools start false, strings and scopes
    /// start null.
    /// </summary>
    public class GoogleSignInConfiguration
    {
        public bool UseGameSignIn;
        public string WebClientId;
        public bool RequestAuthCode;
        public bool ForceTokenRefresh;
        public bool RequestEmail;
        public bool RequestIdToken;
        public bool RequestProfile;
        public bool HidePopups;
        public string AccountName;
        public System.Collections.Generic.IEnumerable<string> AdditionalScopes;
    }
}
#pragma warning restore 1591
