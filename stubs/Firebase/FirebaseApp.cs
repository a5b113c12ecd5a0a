// Stand-in for the Firebase Unity SDK core (Firebase.FirebaseApp): always available, no network; ContinueWithOnMainThread runs on the engine's run loop.
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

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
            // This always reports Available. The real check looks at Google Play services on
            // Android and can return any of the other statuses.
            return DependencyStatus.Available;
        }

        public static Task FixDependenciesAsync()
        {
            // This does nothing and is already complete. The real call tries to install or update
            // missing dependencies such as Google Play services.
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

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        /// <summary>Runs the continuation on the main thread in the frame after the task ends; the
        /// returned task ends when it has run, faulted (and the exception logged) if it throws.</summary>
        public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation)
        {
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            task.ContinueWith(t => Engine.RunOnMainThread(() =>
            {
                try
                {
                    continuation(t);
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done.SetException(e);
                }
            }), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            return done.Task;
        }

        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            return ContinueWithOnMainThread((Task)task, t => continuation((Task<T>)t));
        }
    }
}
