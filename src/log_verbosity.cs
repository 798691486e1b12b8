/// <summary>
/// Ascending: Log drops a message when the set verbosity is above the message's level.
/// </summary>
public enum log_verbosity
{
    verbose,
    debug,
    info,
    warning,
    error
}
