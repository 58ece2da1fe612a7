/*
 * Input shared by link creation and refresh: the first four fields pick out the link and are fixed
 * at creation, and the rest are copied onto it each time.
 */
using System;

namespace Melteria.Integration.Args.PartnerLinks;

/// <summary>
/// What a partner link carries. Used both to create one and to refresh its mutable fields.
/// </summary>
public class UpsertPartnerLinkArgs
{
    public Guid? TenantId { get; set; }
    public string Partner { get; set; }
    public PartnerLinkEntityType EntityType { get; set; }
    public Guid EntityId { get; set; }
    public string ExternalKey { get; set; }

    /// <summary>The local parent entity, if any.</summary>
    public Guid? ParentId { get; set; }

    public string Fingerprint { get; set; }
    public long? LastSequence { get; set; }
}
