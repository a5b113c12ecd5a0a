/*
 * Signs the player in with Google, exchanges the Google ID token for a Firebase credential, and
 * then reads and writes the player's save under users/<Firebase user id> in the Realtime Database.
 * Login runs as a chain: LoginFirebaseWithGoogle or the silent CheckGoogleIsLogin starts Google
 * sign-in, OnGoogleAuthenticationFinished keeps the token, InitFirebaseAndLogin makes sure
 * Firebase dependencies are available, SignInFirebaseWithGoogleToken signs in and
 * InitializeFirebaseDatabase sets the database references and IsLogined. Every branch of that
 * chain ends in OnLoginResult. SaveData, SaveLastLoadTime and LoadData rely on those references,
 * so they belong after a successful login.
 */
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Extensions;
using Firebase.Unity.Editor;
using Google;
using System;
using System.Threading.Tasks;
using UnityEngine;

public class ZalvanoLoginManager : MonoBehaviour
{
	/// <summary>
	/// Reason passed to the login callback; only Success accompanies a true result.
	/// </summary>
	public enum ReturnCode
	{
		Success,
		User_Cancel,
		Facebook_Error,
		Google_Error,
		Firebase_Error
	}

	public const string KEY_LAST_SAVE_TIME = "zalvano_last_save_time";

	/// <summary>
	/// Caller's login callback; cleared after one call and null during silent login, when results
	/// are only logged.
	/// </summary>
	private Action<bool, string, ReturnCode> onLoginResultCallback;

	private const string WEB_CLIENT_ID = "YOUR_WEB_CLIENT_ID.apps.googleusercontent.com";

	private string currentGoogleToken;

	private bool isGoogleInitialized;

	/// <summary>
	/// Set after a successful Firebase sign-in and removed on Logout; its presence alone enables
	/// silent sign-in.
	/// </summary>
	private const string KEY_AUTO_LOGIN = "zalvano_enable_auto_login";

	private Firebase.Auth.FirebaseAuth auth;

	private FirebaseUser user;

	private const string FIREBASE_DATABASE_URL = "https://game-database.example/";

	private DatabaseReference userDatabaseRef;

	private DatabaseReference lastLoadTimeDatabaseRef;

	private DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;

	private static ZalvanoLoginManager m_instance = null;

	/// <summary>
	/// Returns the existing manager or creates one on a new GameObject; AddComponent runs Awake,
	/// which registers it and keeps it across scenes.
	/// </summary>
	public static ZalvanoLoginManager instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new GameObject("ZalvanoLoginManager").AddComponent<ZalvanoLoginManager>();
			}
			return m_instance;
		}
	}

	public bool IsLogined
	{
		get;
		private set;
	}

	private void Awake()
	{
		// A second copy destroys itself so only the first registered instance stays.
		if (m_instance != null && m_instance != this)
		{
			UnityEngine.Debug.LogWarning("ZalvanoLoginManager has been instantiated.");
			UnityEngine.Object.Destroy(base.gameObject);
		}
		else
		{
			UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
			m_instance = this;
			base.gameObject.name = "ZalvanoLoginManager";
		}
	}

	public void LoginFirebaseWithGoogle(Action<bool, string, ReturnCode> callback)
	{
		// State is reset before signing in, so IsLogined stays false until
		// InitializeFirebaseDatabase runs.
		IsLogined = false;
		currentGoogleToken = null;
		onLoginResultCallback = callback;
		InitGoogleSignIn();
		GoogleSignIn.DefaultInstance.SignIn().ContinueWithOnMainThread(OnGoogleAuthenticationFinished);
	}

	public void CheckGoogleIsLogin()
	{
		if (PlayerPrefs.HasKey(KEY_AUTO_LOGIN))
		{
			UnityEngine.Debug.Log("CheckGoogleIsLogin");
			IsLogined = false;
			currentGoogleToken = null;
			onLoginResultCallback = null;
			InitGoogleSignIn();
			GoogleSignIn.DefaultInstance.SignInSilently().ContinueWithOnMainThread(OnGoogleAuthenticationFinished);
		}
	}

	public void Logout()
	{
		if (IsLogined)
		{
			IsLogined = false;
			if (auth != null)
			{
				auth.SignOut();
			}
			GoogleSignIn.DefaultInstance.SignOut();
			PlayerPrefs.DeleteKey(KEY_AUTO_LOGIN);
		}
	}

	/// <summary>
	/// Replaces the whole node at users/&lt;id&gt; with the given JSON; on success the local
	/// last-save time is stored as UTC ticks, readable through GetLastSaveTime.
	/// </summary>
	public void SaveData(string jsonData, Action<bool, string> callback = null)
	{
		userDatabaseRef.SetRawJsonValueAsync(jsonData).ContinueWithOnMainThread(delegate(Task task)
		{
			if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
			{
				string saveTime = DateTime.UtcNow.Ticks.ToString();
				PlayerPrefs.SetString(KEY_LAST_SAVE_TIME, saveTime);
				if (!ZalvanoUtility.IsNullOrDestroyed(callback))
				{
					callback(true, saveTime);
				}
			}
			else if (!ZalvanoUtility.IsNullOrDestroyed(callback))
			{
				callback(false, null);
			}
		});
	}

	public void SaveLastLoadTime(long tick, Action<bool> callback)
	{
		lastLoadTimeDatabaseRef.SetValueAsync(tick).ContinueWithOnMainThread(delegate(Task task)
		{
			if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
			{
				callback(true);
			}
			else
			{
				callback(false);
			}
		});
	}

	public void LoadData(Action<bool, string> callback)
	{
		// Calls back with the raw JSON when the user node exists, (false, null) when it doesn't,
		// and false with the task's string form when the read fails.
		userDatabaseRef.GetValueAsync().ContinueWithOnMainThread(delegate(Task<DataSnapshot> task)
		{
			if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
			{
				DataSnapshot snapshot = task.Result;
				if (snapshot.Exists)
				{
					callback(true, snapshot.GetRawJsonValue());
				}
				else
				{
					callback(false, null);
				}
			}
			else
			{
				callback(false, task.ToString());
			}
		});
	}

	/// <summary>
	/// Returns the time SaveData last recorded, or default(DateTime) when the key is missing or not
	/// a number.
	/// </summary>
	public static DateTime GetLastSaveTime()
	{
		long ticks = 0L;
		if (long.TryParse(PlayerPrefs.GetString(KEY_LAST_SAVE_TIME, null), out ticks))
		{
			return new DateTime(ticks, DateTimeKind.Utc);
		}
		return default(DateTime);
	}

	private void OnLoginResult(bool isSuccess, string msg, ReturnCode returnCode)
	{
		if (isSuccess)
		{
			UnityEngine.Debug.Log(msg);
		}
		else
		{
			UnityEngine.Debug.LogError(msg);
		}
		if (ZalvanoUtility.IsNullOrDestroyed(onLoginResultCallback))
		{
			UnityEngine.Debug.LogWarning("OnLoginResult: 沒有註冊onLoginResultCallback");
			return;
		}
		onLoginResultCallback(isSuccess, msg, returnCode);
		onLoginResultCallback = null;
	}

	private void InitGoogleSignIn()
	{
		// Configures Google Sign-In once per manager; later logins reuse that configuration.
		if (!isGoogleInitialized)
		{
			isGoogleInitialized = true;
			GoogleSignIn.Configuration = new GoogleSignInConfiguration
			{
				WebClientId = WEB_CLIENT_ID,
				RequestIdToken = true
			};
			GoogleSignIn.Configuration.UseGameSignIn = false;
			GoogleSignIn.Configuration.RequestIdToken = true;
		}
	}

	private void OnGoogleAuthenticationFinished(Task<GoogleSignInUser> task)
	{
		if (task.IsCanceled)
		{
			OnLoginResult(false, "OnGoogleAuthenticationFinished: Canceled", ReturnCode.User_Cancel);
		}
		else if (task.IsFaulted)
		{
			// Only the first inner exception is reported, read as a sign-in exception for its
			// status and message.
			using (System.Collections.Generic.IEnumerator<Exception> enumerator = task.Exception.InnerExceptions.GetEnumerator())
			{
				string msg = null;
				if (enumerator.MoveNext())
				{
					GoogleSignIn.SignInException ex = (GoogleSignIn.SignInException)enumerator.Current;
					msg = "OnGoogleAuthenticationFinished: " + ex.Status + " " + ex.Message;
				}
				else
				{
					msg = "OnGoogleAuthenticationFinished: Exception=" + task.Exception;
				}
				OnLoginResult(false, msg, ReturnCode.Google_Error);
			}
		}
		else
		{
			// The ID token is kept in a field because SignInFirebaseWithGoogleToken may run later,
			// after the dependency fix below completes.
			currentGoogleToken = task.Result.IdToken;
			InitFirebaseAndLogin();
		}
	}

	private void InitFirebaseAndLogin()
	{
		dependencyStatus = FirebaseApp.CheckDependencies();
		UnityEngine.Debug.Log("InitFirebaseAndLogin: dependencyStatus=" + dependencyStatus);
		if (dependencyStatus != DependencyStatus.Available)
		{
			// Unavailable dependencies get one repair attempt, then are checked again before
			// continuing.
			FirebaseApp.FixDependenciesAsync().ContinueWithOnMainThread(delegate(Task task)
			{
				if (task.IsCompleted)
				{
					dependencyStatus = FirebaseApp.CheckDependencies();
					if (dependencyStatus == DependencyStatus.Available)
					{
						InitializeFirebaseAuth();
						SignInFirebaseWithGoogleToken();
					}
					else
					{
						OnLoginResult(false, "Could not resolve all Firebase dependencies: " + dependencyStatus, ReturnCode.Firebase_Error);
					}
				}
				else
				{
					OnLoginResult(false, $"FixDependenciesAsync failed: IsCanceled={task.IsCanceled}, IsFaulted={task.IsFaulted}, Exception={task.Exception}", ReturnCode.Firebase_Error);
				}
			});
		}
		else
		{
			InitializeFirebaseAuth();
			SignInFirebaseWithGoogleToken();
		}
	}

	private void InitializeFirebaseAuth()
	{
		// A repeat login swaps the old auth object for DefaultInstance again, moving the
		// StateChanged handler across so it isn't attached twice.
		if (auth == null)
		{
			auth = Firebase.Auth.FirebaseAuth.DefaultInstance;
			auth.StateChanged += OnFirebaseAuthStateChanged;
		}
		else
		{
			UnityEngine.Debug.LogWarning("re InitializeFirebaseAuth");
			auth.StateChanged -= OnFirebaseAuthStateChanged;
			auth.Dispose();
			auth = Firebase.Auth.FirebaseAuth.DefaultInstance;
			auth.StateChanged += OnFirebaseAuthStateChanged;
		}
		// Runs the handler once by hand so user matches auth.CurrentUser without waiting for an
		// event.
		OnFirebaseAuthStateChanged(this, null);
	}

	private void InitializeFirebaseDatabase()
	{
		// The signed-in user is read from auth: its StateChanged may not have updated user yet.
		UnityEngine.Debug.Log("InitializeFirebaseDatabase: user.UserId=" + auth.CurrentUser.UserId);
		FirebaseApp defaultInstance = FirebaseApp.DefaultInstance;
		// The fixed URL is set first, then replaced by the URL in the app options when one exists.
		FirebaseEditorExtensions.SetEditorDatabaseUrl(defaultInstance, FIREBASE_DATABASE_URL);
		if (defaultInstance.Options.DatabaseUrl != null)
		{
			FirebaseEditorExtensions.SetEditorDatabaseUrl(defaultInstance, defaultInstance.Options.DatabaseUrl);
		}
		// Both references sit under the signed-in user's id; LastLoadTime is a child of the node
		// SaveData writes.
		userDatabaseRef = FirebaseDatabase.DefaultInstance.RootReference.Child("users").Child(auth.CurrentUser.UserId);
		lastLoadTimeDatabaseRef = FirebaseDatabase.DefaultInstance.RootReference.Child("users").Child(auth.CurrentUser.UserId).Child("LastLoadTime");
		IsLogined = true;
	}

	private void OnDestroy()
	{
		if (auth != null)
		{
			auth.StateChanged -= OnFirebaseAuthStateChanged;
			auth = null;
		}
	}

	private void OnFirebaseAuthStateChanged(object sender, EventArgs eventArgs)
	{
		// Only a change of user is handled: a new non-null user copies its id into PlayerID and
		// logs its details, while a null one after a user counts as a sign-out.
		if (auth.CurrentUser != user)
		{
			bool signedIn = user != auth.CurrentUser && auth.CurrentUser != null;
			if (!signedIn && user != null)
			{
				UnityEngine.Debug.Log("Signed out " + user.UserId);
			}
			user = auth.CurrentUser;
			if (signedIn)
			{
				ZalvanoPlayerData.instance.PlayerID = user.UserId;
				DisplayFirebaseUserInfo(user);
				UnityEngine.Debug.Log("  Anonymous: " + user.IsAnonymous);
				UnityEngine.Debug.Log("  Email Verified: " + user.IsEmailVerified);
				foreach (Firebase.Auth.IUserInfo item in user.ProviderData)
				{
					DisplayFirebaseUserInfo(item);
				}
			}
		}
		else
		{
			UnityEngine.Debug.LogWarning("OnFirebaseAuthStateChanged: repeat auth");
		}
	}

	private void DisplayFirebaseUserInfo(Firebase.Auth.IUserInfo userInfo)
	{
		UnityEngine.Debug.Log("\nDisplay Name: " + userInfo.DisplayName + "\nEmail: " + userInfo.Email + "\nProvider ID: " + userInfo.ProviderId + "\nUser ID: " + userInfo.UserId);
	}

	private void SignInFirebaseWithGoogleToken()
	{
		// Builds the credential from the Google ID token alone; the access token argument is null.
		Firebase.Auth.Credential credential = GoogleAuthProvider.GetCredential(currentGoogleToken, null);
		auth.SignInWithCredentialAsync(credential).ContinueWithOnMainThread(delegate(Task<FirebaseUser> task)
		{
			if (task.IsCanceled)
			{
				OnLoginResult(false, "SignInWithCredentialAsync was canceled.", ReturnCode.User_Cancel);
			}
			else if (task.IsFaulted)
			{
				OnLoginResult(false, "SignInWithCredentialAsync encountered an error: " + task.Exception, ReturnCode.Firebase_Error);
			}
			else
			{
				// Database references and IsLogined are set before the callback runs, so the
				// callback can save or load at once; the auto-login key is written only after it
				// returns.
				InitializeFirebaseDatabase();
				FirebaseUser firebaseUser = task.Result;
				OnLoginResult(true, "Google signed in successfully: UserId=" + firebaseUser.UserId, ReturnCode.Success);
				PlayerPrefs.SetInt(KEY_AUTO_LOGIN, 1);
			}
		});
	}
}
