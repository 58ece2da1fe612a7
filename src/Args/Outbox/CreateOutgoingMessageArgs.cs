/*
 * Pairs a new outgoing message's id with the enqueue input it copies.
 */
using System;

namespace Melteria.Integration.Args.Outbox;

public class CreateOutgoingMessageArgs
{
    /// <summary>Caller-supplied. The tenant comes from <see cref="Source"/>.</summary>
    public Guid Id { get; set; }

    public EnqueueArgs Source { get; set; }
}
