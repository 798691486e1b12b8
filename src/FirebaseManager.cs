using System;
using Firebase;
using Firebase.Messaging;

/// <summary>
/// Single instance, created statically with a protected constructor. It forwards Firebase Cloud
/// Messaging tokens and messages to game listeners.
/// </summary>
public class FirebaseManager
{
    public static FirebaseManager Instance { get { return m_instance; } }

    public bool IsReady { get { return m_ready; } }
    public FirebaseApp App { get { return m_app; } }
    public string Token { get { return m_token; } }

    public event EventHandler<TokenReceivedEventArgs> TokenReceived;
    public event EventHandler<MessageReceivedEventArgs> MessageReceived;

    protected static FirebaseManager m_instance = new FirebaseManager();

    protected bool m_initialized;

    protected bool m_ready = false;
    protected FirebaseApp m_app;
    protected string m_token;

    protected FirebaseManager()
    {
        
    }

    public void Init()
    {
        // Later calls do nothing once the dependency check has started.
        if(m_initialized == true)
            return;

        Log.d("[FirebaseManager] Start init");
        
        try{

            // The first task is to resolve dependancies
            // That is to ensure that all required Firebase libraries are loaded in to the game
            // By example if we're going to use Firebase messages we'll always need FirebaseApp
            // So we have to resolve the FirebaseApp lib dependancies through that magic code below

            FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
                // This runs after Init has returned, so the surrounding try does not catch an
                // exception thrown here.
                var status = task.Result;
                if (status == DependencyStatus.Available){
                    Log.d("[FirebaseManager] Async init done");
                    // ContinueWith has no scheduler given, so this and the handlers it attaches
                    // may run off Unity's main thread.
                    AsyncFinalizeInit();
                }else{
                    Log.e(string.Format("[FirebaseManager] Could not resolve all Firebase dependencies: {0}", status));
                }
            });

            // Set when the check starts, not when it succeeds, so a failed check is not retried by
            // calling Init again. Use IsReady for success.
            m_initialized = true;
            
        
        }catch(Exception e){
            Log.LogExceptionAndInners("FirebaseManager.Init()", e);
        }
    }

    protected void AsyncFinalizeInit()
    {
        try{
            m_app = FirebaseApp.DefaultInstance;
            m_ready = true;

            // Assigns FirebaseMessaging events listeners

            FirebaseMessaging.TokenReceived += OnTokenReceived;
            FirebaseMessaging.MessageReceived += OnMessageReceived;

        }catch(Exception e){
            // Cleared again if getting the app or subscribing throws.
            m_ready = false;
            Log.LogExceptionAndInners("Firebase.AsyncFinalizeInit()", e);
        }
    }

    protected void OnTokenReceived(object sender, TokenReceivedEventArgs token)
    {
        // Exceptions from game handlers are logged here and do not reach Firebase.
        try
        {
            // The token is cached so late subscribers can read Token instead of waiting. Null args
            // store an empty string.
            m_token = (token != null ? token.Token : string.Empty);
            Log.d("[FirebaseManager] Forward FirebaseMessaging event - TokenReceived: "+(token != null ? token.Token : string.Empty));

            // Forward token to other components in the game that want to receive it
            if(TokenReceived != null)
                TokenReceived(sender, token);

        }catch(Exception e){
            Log.LogExceptionAndInners("Firebase.OnTokenReceived()", e);
        }
    }

    protected void OnMessageReceived(object sender, MessageReceivedEventArgs msg)
    {
        try
        {
            // Only the title is logged. It is empty when any part of the chain is null.
            Log.d("[FirebaseManager] Forward FirebaseMessaging event - MessageReceived: \"%@\"", 
                (msg != null && msg.Message != null && msg.Message.Notification != null ? msg.Message.Notification.Title : string.Empty));

            // Forward message to other components in the game that want to receive it
            if(MessageReceived != null)
                MessageReceived(sender, msg);
            
        }catch(Exception e){
            Log.LogExceptionAndInners("Firebase.OnMessageReceived()", e);
        }
    }
}
