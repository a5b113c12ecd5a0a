// Stand-in for the Firebase Unity SDK core (Firebase.FirebaseApp): always available, no network.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableDisabled,
        UnavailableInvalid,
        UnavailableMissing,
        UnavailablePermission,
        UnavailableUpdaterequired,
        UnavailableUpdating,
        UnavailableOther
    }

    public sealed class AppOptions
    {
        public Uri DatabaseUrl { get; set; }
    }

    public sealed class FirebaseApp
    {
        private static FirebaseApp m_defaultInstance;

        private FirebaseApp()
        {
            Options = new AppOptions();
        }

        public static FirebaseApp DefaultInstance
        {
            get
            {
                if (m_defaultInstance == null)
                {
                    m_defaultInstance = new FirebaseApp();
                }
                return m_defaultInstance;
            }
        }

        public AppOptions Options { get; private set; }

        public static DependencyStatus CheckDependencies()
        {
            return DependencyStatus.Available;
        }

        public static Task FixDependenciesAsync()
        {
            return Task.CompletedTask;
        }
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string databaseUrl)
        {
            app.Options.DatabaseUrl = databaseUrl == null ? null : new Uri(databaseUrl);
        }

        public static void SetEditorDatabaseUrl(this FirebaseApp app, Uri databaseUrl)
        {
            app.Options.DatabaseUrl = databaseUrl;
        }
    }
}
