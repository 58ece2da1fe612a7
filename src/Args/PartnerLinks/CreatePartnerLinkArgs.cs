/*
 * Pairs a new link's id with the fields it is built from.
 */
using System;

namespace Melteria.Integration.Args.PartnerLinks;

public class CreatePartnerLinkArgs
{
    /// <summary>Caller-supplied. The tenant comes from <see cref="Source"/>.</summary>
    public Guid Id { get; set; }

    public UpsertPartnerLinkArgs Source { get; set; }
}
