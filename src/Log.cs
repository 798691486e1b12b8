/*
 * Provides a static logger on top of UberLogger with printf-like formatting, verbosity filtering,
 * a "game.log" file sink and exception callstack dumps. init must run first: it creates the file
 * logger and subscribes to Unity's log stream, where exceptions are re-logged and, in debug
 * builds, start a bug report. Start must also be called to provide the MonoBehaviour that runs the
 * bug-report coroutines. A report takes a screenshot, asks the user for a note, then posts the
 * screenshot, the log file and the note as a form.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UberLogger;
using UnityEngine;
using UnityEngine.Networking;


public static class Log {
    public static log_verbosity verbosity = log_verbosity.debug;
    public static GameManager MakeMeCrashHard = null;

    private static MonoBehaviour m_MonoBehaviour;
    private static bool m_CurrentlySendingBugReport = false;

    private static LoggerFile loggerFile;
    private static Application.LogCallback callback;
    private static List<LogStackFrame> cachedCallstack = new List<LogStackFrame> ();
    private static StringBuilder callstackString = new StringBuilder ();


    public static void init (log_verbosity verbosity) {
        Log.verbosity = verbosity;
        AndroidJNIHelper.debug = false;

        // Plain logs and warnings carry no stack trace; asserts, errors and exceptions carry
        // script-only traces.
        Application.SetStackTraceLogType (LogType.Log, StackTraceLogType.None);
        Application.SetStackTraceLogType (LogType.Warning, StackTraceLogType.None);
        Application.SetStackTraceLogType (LogType.Assert, StackTraceLogType.ScriptOnly);
        Application.SetStackTraceLogType (LogType.Error, StackTraceLogType.ScriptOnly);
        Application.SetStackTraceLogType (LogType.Exception, StackTraceLogType.ScriptOnly);

        Application.logMessageReceived += LogMessageReceived;
        loggerFile = new LoggerFile ("game.log", false);
        UberLogger.Logger.AddLogger(loggerFile, true);
    }


    private static void LogMessageReceived (string condition, string stackTrace, LogType type) {
        // Only exceptions are re-logged here, as two error lines: the message and the Unity stack
        // trace.
        if (type == LogType.Exception) {
            e ("[EXCEPTION]: %@: %@\n-----------------\n\n", type, condition);
            e ("[CALLSTACK]: %@\n-----------------\n\n", stackTrace);
            if (Debug.isDebugBuild) {
                CaptureBugReport ();
            }
        }
    }


    /// <summary>
    /// Stores the MonoBehaviour that later hosts the bug-report coroutines; CaptureBugReport needs
    /// it to be set.
    /// </summary>
    public static void Start (MonoBehaviour monoBehaviour, string uuid) {
        m_MonoBehaviour = monoBehaviour;
    }


    public static void Stop () {
    }


    public static string TakeScreenshot () {
        ScreenCapture.CaptureScreenshot ("screenshot.png");
        return Application.persistentDataPath + "/screenshot.png";
    }


    public static void CaptureBugReport () {
        // The flag allows one report at a time; SendBugReportRoutine clears it after its request
        // finishes.
        if (m_CurrentlySendingBugReport) {
            return;
        }
        m_CurrentlySendingBugReport = true;
        Log.d ("Capture bug report ...");
        m_MonoBehaviour.StartCoroutine (StartBugReportProcess ());
    }


    public static IEnumerator StartBugReportProcess () {
        yield return m_MonoBehaviour.StartCoroutine (CaptureScreenshot ());

        Log.d ("Asking user for input ...");
        try {
            // The coroutine waits for the user's note. If presenting the popup throws, the report
            // is sent with an empty note.
            GameManager.PopupManager.PresentCrashPopup ((string note) => {
                m_MonoBehaviour.StartCoroutine (SendBugReportRoutine (note));
            });
        } catch (System.Exception) {
            m_MonoBehaviour.StartCoroutine (SendBugReportRoutine (string.Empty));
        }
    }


    public static IEnumerator CaptureScreenshot () {
        Log.d ("Taking screenshot ...");
        string imgPath = Application.persistentDataPath + "/screenshot.png";
        // If the capture throws, an empty file is created at the expected path, so the wait loop
        // below ends and the report still has a screenshot entry.
        try {
            imgPath = TakeScreenshot ();
        } catch (System.Exception) {
            if(File.Exists(imgPath)) {
                File.Delete (imgPath);
            }
            File.Create (imgPath).Close ();
        }

        // Waits 30 frames, then polls each frame until the screenshot file exists.
        for (int i = 0; i < 30; ++i) {
            yield return null; // wait a bit
        }
        Log.d ("Wait for screenshot to appear ...");
        while (!File.Exists (imgPath)) {
            yield return null;
        }
    }


    public static IEnumerator SendBugReportRoutine (string note) {
        Log.d ("Sending bug report ...");
        string imgPath = Application.persistentDataPath + "/screenshot.png";
        byte[] logFile = loggerFile.GetAllBytes ();
        byte[] imgFile = File.ReadAllBytes (imgPath);

        var formData = new WWWForm();
        formData.AddBinaryData ("screenshot", imgFile, "screenshot.png", "application/octet-stream");
        formData.AddBinaryData ("log", logFile, "game.log", "application/octet-stream");
        formData.AddField ("note", note);

        var www = UnityWebRequest.Post (Config.BugReportURL, formData);
        // Chunked transfer is disabled, so the multipart form is sent as one body.
        www.chunkedTransfer = false;
        yield return www.SendWebRequest ();

        if (www.isNetworkError || www.isHttpError) {
            Log.d ("Error sending bug report: %@", www.error);
        } else {
            Log.d ("Success sending bug report!");
        }
        m_CurrentlySendingBugReport = false;
    }


    /// <summary>
    /// Builds a line prefixed with "[local time] " and replaces %@, %d and %s with the next
    /// argument in order; %% gives a literal percent. After a '%', characters that are not
    /// specifiers are skipped up to the next specifier, so "%5d" prints the argument without the 5.
    /// A '%' at the end of the string adds nothing.
    /// </summary>
    public static string sprintf (string fmt, object[] args) {
        StringBuilder s = new StringBuilder ();
        s.Append ("[");
        s.Append (System.DateTime.Now.ToString ("yyyy-MM-ddTHH:mm:ssK"));
        s.Append ("] ");
        int params_count = 0;
        for (int i = 0, l = fmt.Length; i < l; ++i) {
            char c = fmt [i];

            if (c == '%') {
                ++i;
                for (; i < l; ++i) {
                    char c2 = c = fmt [i];
                    bool matched = true;
                    switch (c2) {
                    case '%': // no format specifier; print percentage
                        s.Append ('%');
                        break;
                    case '@':
                        s.Append (args [params_count++]);
                        break;
                    case 'd': // s and d are the same, because we dont want invariant culture format numbers in log
                    case 's':
                        s.Append (args [params_count++]);
                        break;
                    default:
                        matched = false;
                        break;
                    }
                    if (matched) {
                        break;
                    }
                }
            } else {
                s.Append (c);
            }
        }

        return s.ToString ();
    }


    [StackTraceIgnore]
    private static void log (string msg) {
        UberDebug.Log (msg);
    }


    [StackTraceIgnore]
    private static void log_warning (string msg) {
        UberDebug.LogWarning (msg);
    }


    [StackTraceIgnore]
    private static void log_error (string msg) {
        UberDebug.LogError (msg);
    }


    public static string get_all () {
        return loggerFile.GetAll ();
    }


    [StackTraceIgnore]
    public static void d (string fmt, params object[] args) {
        // A message is written only when the configured verbosity is not greater than this
        // method's level in the log_verbosity order; the same check is used by v, i, w and e.
        if (verbosity > log_verbosity.debug)
            return;
        log (sprintf (fmt, args));
    }


    [StackTraceIgnore]
    public static void v (string fmt, params object[] args) {
        if (verbosity > log_verbosity.verbose)
            return;
        log (sprintf (fmt, args));
    }


    [StackTraceIgnore]
    public static void i (string fmt, params object[] args) {
        if (verbosity > log_verbosity.info)
            return;
        log (sprintf (fmt, args));
    }


    [StackTraceIgnore]
    public static void w (string fmt, params object[] args) {
        if (verbosity > log_verbosity.warning)
            return;
        log_warning (sprintf (fmt, args));
    }


    [StackTraceIgnore]
    public static void e (string fmt, params object[] args) {
        if (verbosity > log_verbosity.error)
            return;
        log_error (sprintf (fmt, args));
    }


    public static void Clear () {
    }


    /// <summary>
    /// Frame 1 of the stack trace is the caller of Trace; the full trace is logged after it.
    /// </summary>
    public static void Trace (object obj) {
        string message;
        System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace (true);
        System.Diagnostics.StackFrame sf = st.GetFrame (1);
        message = string.Format ("{0}::{1}", obj.GetType ().Name, sf);
        UberDebug.Log (message);
        UberDebug.Log (string.Format ("{0}", st));
    }


    public static void SetKeyVal (string key, string val) {
    }


    /// <summary>
    /// Prefers UberLogger's own callstack and parses the given Unity callstack string only when
    /// that comes back empty. Both the frame list and the StringBuilder are static and reused on
    /// each call.
    /// </summary>
    [StackTraceIgnore]
    public static void LogCallstack(string unityCallstack = null) {
        // Add our own callstack information
        UberLogger.Logger.GetCallstack(ref cachedCallstack);

        // If no callstack information gotten, fallback to unity
        if (cachedCallstack.Count == 0) {
            GetCallstackFromUnity(unityCallstack, ref cachedCallstack);
        }

        if (cachedCallstack.Count > 0) {
            callstackString.Length = 0;
            for (int i = 0, n = cachedCallstack.Count; i < n; ++i) {
                LogStackFrame stackFrame = cachedCallstack[i];
                callstackString.Append(stackFrame.GetFormattedMethodName());
                callstackString.Append(System.Environment.NewLine);
            }
            Log.e("[CALLSTACK]: " + callstackString);
        }
    }


    [StackTraceIgnore]
    public static void GetCallstackFromUnity(string unityCallstack, ref List<LogStackFrame> callstack) {
        // The list is cleared first, so a null callstack string leaves it empty.
        callstack.Clear();

        if (unityCallstack == null) return;

        // Split method calls
        var stackframes = System.Text.RegularExpressions.Regex.Split(unityCallstack, UberLogger.Logger.UnityInternalNewLine);
        for (int i = 0, n = stackframes.Length; i < n; ++i) {
            var stackframe = new LogStackFrame(stackframes[i]);

            // Skip line if no contents
            if (string.IsNullOrEmpty(stackframe.GetFormattedMethodName())) continue;

            callstack.Add(stackframe);
        }
    }


    [StackTraceIgnore]
    public static void LogException(string name, System.Exception e) {
        // A null exception logs an empty message and no callstack.
        Log.e("[EXCEPTION] %@: %@", name, e != null ? e.Message : string.Empty);
        LogCallstack(e != null ? e.StackTrace : null);
    }


    [StackTraceIgnore]
    public static void LogExceptionAndInners(string name, System.Exception e) {
        LogException(name, e);

        // If there is an inner exception dig through it
        System.Exception innerException = e.InnerException;
        int level = 1;
        while(innerException != null) {
            LogException(name + " (InnerException: " + level + ")", innerException);
            innerException = innerException.InnerException;
            ++level;
        }
    }


    private class Request {
        public string url;
        public string data;


        public Request (string url, string data) {
            this.url = url;
            this.data = data;
        }
    }
}
