/*
 * On-screen log console registered with UberLogger in Awake. Each log reaches Log, is counted by
 * severity and is appended as a coloured row to a scrolling list. Tapping a row fills the message
 * panel with the message and call stack, which the message button copies to the clipboard. Opening
 * the console through IsOpen swaps the active and inactive views and turns game input off until it
 * is closed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UberLogger;
using TMPro;
using System.Collections.Generic;
using System.Text;

public class DebugLog : MonoBehaviour, UberLogger.ILogger
{
    [Space(20)] public GameObject LogPrefab;

    [Space(20)] public Canvas CurrentCanvas;
    public GameObject ActiveView;
    public GameObject InactiveView;
    public Button ShowButton;
    public Button DebugButton;
    public TextMeshProUGUI ErrorLogCount;
    public TextMeshProUGUI WarningLogCount;
    public TextMeshProUGUI DebugLogCount;
    public Button CloseButton;
    public Button ClearButton;
    public Button CopyButton;
    public GameObject LogViewContentView;
    public TextMeshProUGUI MessageViewText;
    public Button MessageButton;

    public TextMeshProUGUI VersionLabel;
    public TextMeshProUGUI LevelLabel;

    public UnityEngine.UI.ScrollRect LogScrollRect;
    public UnityEngine.UI.ScrollRect MessageScrollRect;

    /// <summary>
    /// Per-severity counters shown by UpdateNumbers; anything that is not an error or a warning
    /// counts as a log.
    /// </summary>
    private int NumErrors;
    private int NumWarnings;
    private int NumLogs;
    /// <summary>
    /// Flipped after every row to alternate the row shading; clearing does not reset it.
    /// </summary>
    private bool CurrentRowColor;

    private List<LogInfo> Logs = new List<LogInfo>();
    private bool CurrentlyEnabled = true;
    private bool _isOpen = false;
    public bool IsOpen {
        get { return _isOpen; }
        // Setting the property rather than the field keeps the views and input state in step;
        // input comes back only when it is set to false.
        set {
            _isOpen = value;
            ActiveView.SetActive(value);
            InactiveView.SetActive(!value);
            Utils.SetInputEnabled(!value);
        }
    }

    void Awake()
    {
        CurrentCanvas.worldCamera = GameManager.MainCamera.nonBlurCamera;
        ActiveView.SetActive(false);
        InactiveView.SetActive(true);

        ShowButton.onClick.AddListener(ShowSelected);
        DebugButton.onClick.AddListener(ShowDebug);
        CloseButton.onClick.AddListener(CloseSelected);
        ClearButton.onClick.AddListener(ClearSelected);
        CopyButton.onClick.AddListener(CopySelected);
        MessageButton.onClick.AddListener(MessageSelected);

        UberLogger.Logger.AddLogger(this, true);
        LevelLabel.text = string.Empty;
        VersionLabel.text = string.Format("v{0} ({1})", Native.VersionName, Native.VersionCode);
    }

    void OnEnable()
    {
        CurrentlyEnabled = true;
    }

    void OnDisable()
    {
        CurrentlyEnabled = false;
    }

    public void Log(LogInfo logInfo)
    {
        // While the component is disabled, incoming logs are dropped: not counted and not queued.
        if (!CurrentlyEnabled)
        {
            return;
        }

        if (logInfo.Severity == LogSeverity.Error)
        {
            NumErrors++;
        }
        else if (logInfo.Severity == LogSeverity.Warning)
        {
            NumWarnings++;
        }
        else
        {
            NumLogs++;
        }

        UpdateNumbers();
        AddLog(logInfo);
    }

    public void StartLevel(int id)
    {
        LevelLabel.text = string.Format("Level {0}", id);
    }

    public void StopLevel()
    {
        LevelLabel.text = string.Empty;
    }

    private void ShowSelected()
    {
        IsOpen = true;
    }

    private void ShowDebug()
    {
        // Returns early if a debug menu popup already exists under the popup manager, so repeated
        // taps don't stack popups.
        if (GameManager.PopupManager.GetComponentInChildren<DebugMenuPopoverContentView>())
        {
            // Debug menu is already open
            return;
        }
        GameManager.MainMenu.PresentDebugMenuPopup();
    }

    private void CloseSelected()
    {
        IsOpen = false;
    }

    private void CopySelected()
    {
        // Copies from the global Log class, not from the rows held here, so Clear does not affect
        // what is copied.
        Native.Clipboard = global::Log.get_all();
    }

    private void ClearSelected()
    {
        NumErrors = 0;
        NumWarnings = 0;
        NumLogs = 0;
        UpdateNumbers();
        ClearLogs();
    }

    private void MessageSelected()
    {
        // Copies whatever ShowLog last built; before any row is tapped the builder is empty.
        Native.Clipboard = callstackString.ToString();
        GameManager.FloatingLabelManager.ShowMessage("Log copied to clipboard", true);
    }

    private Color GetColorForSeverity(LogSeverity severity)
    {
        if (severity == LogSeverity.Error)
        {
            return new Color(1f, 0f, 0f, 1f);
        }
        else if (severity == LogSeverity.Warning)
        {
            return new Color(1f, 0.72f, 0f, 1f);
        }
        else
        {
            return new Color(1f, 1f, 1f, 1f);
        }
    }

    private void AddLog(LogInfo logInfo)
    {
        Logs.Add(logInfo);
        GameObject go = Instantiate(LogPrefab, LogViewContentView.transform);
        DebugLogRow row = go.GetComponent<DebugLogRow>();
        row.Text.text = logInfo.Message;
        row.Text.color = GetColorForSeverity(logInfo.Severity);
        // Rows alternate between 0.3 and 0.15 black alpha.
        row.Background.color = CurrentRowColor ? new Color(0f, 0f, 0f, 0.3f) : new Color(0f, 0f, 0f, 0.15f);
        // Each row's listener captures its own LogInfo, so tapping shows that entry even after
        // later logs arrive.
        row.Button.onClick.AddListener(() => { ShowLog(logInfo); });

        CurrentRowColor = !CurrentRowColor;

        // Scrolls to the bottom (normalized 0), deferred by two frames so the new row can be laid
        // out first.
        Utils.DispatchAfterFrame(this, () => {
            LogScrollRect.verticalNormalizedPosition = 0f;
        }, 2);
    }

    private void ClearLogs()
    {
        Logs.Clear();
        foreach (Transform child in LogViewContentView.transform)
        {
            Destroy(child.gameObject);
        }
    }

    private void UpdateNumbers()
    {
        ErrorLogCount.text = NumErrors.ToString();
        WarningLogCount.text = NumWarnings.ToString();
        DebugLogCount.text = NumLogs.ToString();
    }

    /// <summary>
    /// Reused for every ShowLog call; setting Length to 0 empties it without a new allocation.
    /// </summary>
    private StringBuilder callstackString = new StringBuilder();
    private void ShowLog(LogInfo logInfo)
    {
        callstackString.Length = 0;
        callstackString.Append(logInfo.Message);
        callstackString.Append("\n\n");

        // Builds the message, a blank line, then one formatted method name per stack frame.
        for (int i = 0, n = logInfo.Callstack.Count; i < n; i++)
        {
            LogStackFrame frame = logInfo.Callstack[i];
            callstackString.Append(frame.GetFormattedMethodName());
            callstackString.Append("\n");
        }

        MessageViewText.text = callstackString.ToString();

        // Resets to top-left after two frames so a long call stack opens at the message.
        Utils.DispatchAfterFrame(this, () => {
            MessageScrollRect.verticalNormalizedPosition = 1f;
            MessageScrollRect.horizontalNormalizedPosition = 0f;
        }, 2);
    }
}
