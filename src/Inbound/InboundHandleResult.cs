/*
 * Result type that handlers return: an outcome, an error text and a retry flag. The private
 * constructor and three factories allow only three shapes, and only Fail can carry an error or set
 * Retry.
 */
namespace Melteria.Integration.Inbound;

/// <summary>Outcome of handling one inbound message.</summary>
public enum InboundHandleOutcome
{
    /// <summary>The handler acted. Processing is complete.</summary>
    Processed,

    /// <summary>Handling failed; the reason is in <see cref="InboundHandleResult.Error"/>.</summary>
    Failed,

    /// <summary>Handed to a remote system; completes only when its callback arrives.</summary>
    AwaitingRemote
}

/// <summary>Outcome plus the reason, for storing back on the message and for reporting to the remote system.</summary>
public class InboundHandleResult
{
    public InboundHandleOutcome Outcome { get; }
    public string Error { get; }

    /// <summary>
    /// Whether a <see cref="InboundHandleOutcome.Failed"/> carries a transient technical cause (database,
    /// dependency). Business rejections stay false.
    /// </summary>
    public bool Retry { get; }

    private InboundHandleResult(InboundHandleOutcome outcome, string error, bool retry)
    {
        Outcome = outcome;
        Error = error;
        Retry = retry;
    }

    public static InboundHandleResult Processed() => new(InboundHandleOutcome.Processed, null, retry: false);

    /// <summary>
    /// Retry defaults to false; only a call that passes true yields a failure marked as transient.
    /// </summary>
    public static InboundHandleResult Fail(string error, bool retry = false) => new(InboundHandleOutcome.Failed, error, retry);

    public static InboundHandleResult AwaitingRemote() => new(InboundHandleOutcome.AwaitingRemote, null, retry: false);
}
