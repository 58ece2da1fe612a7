/*
 * Maps one local record, per tenant and partner, to the key the partner uses for it, along with a
 * parent link, a state, a fingerprint and a sequence. Create validates the input and copies the
 * identifying fields once. Refresh and MarkRemoved change only the remaining fields, so a link's
 * identity stays fixed after creation.
 */
using System;
using Melteria.Integration.Args.PartnerLinks;
using Volo.Abp;
using Volo.Abp.Auditing;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Melteria.Integration.PartnerLinks;

/// <summary>
/// Record of which local entity a partner refers to and the key the partner uses for it
/// (for inbound routing). Scoped by tenant + partner.
/// </summary>
public class PartnerLinkEntity : Entity<Guid>, IMultiTenant, IHasCreationTime, IHasModificationTime
{
    public Guid? TenantId { get; internal set; }
    public string Partner { get; internal set; }
    public PartnerLinkEntityType EntityType { get; internal set; }
    public Guid EntityId { get; internal set; }
    public string ExternalKey { get; internal set; }
    public Guid? ParentId { get; internal set; }
    public PartnerLinkState State { get; internal set; }
    public string Fingerprint { get; internal set; }
    public long? LastSequence { get; internal set; }

    public DateTime CreationTime { get; internal set; }
    public DateTime? LastModificationTime { get; set; }

    private PartnerLinkEntity()
    {
    }

    /// <summary>
    /// Identity fields are set only here; Apply then fills the mutable ones, so a new link starts
    /// Active.
    /// </summary>
    private PartnerLinkEntity(CreatePartnerLinkArgs args) : base(args.Id)
    {
        var source = args.Source;
        TenantId = source.TenantId;
        Partner = source.Partner;
        EntityType = source.EntityType;
        EntityId = source.EntityId;
        Apply(source);
    }

    public static PartnerLinkEntity Create(CreatePartnerLinkArgs args)
    {
        Check.NotNull(args, nameof(args));
        Check.NotNull(args.Source, nameof(args.Source));
        Check.NotNullOrWhiteSpace(args.Source.Partner, nameof(args.Source.Partner));
        return new PartnerLinkEntity(args);
    }

    /// <summary>Refresh the mutable link fields (the partner's key, parent, state and last version metadata).</summary>
    public void Refresh(UpsertPartnerLinkArgs args) => Apply(args);

    /// <summary>
    /// Only the state changes; the external key, fingerprint and sequence stay as they were.
    /// </summary>
    public void MarkRemoved() => State = PartnerLinkState.Removed;

    /// <summary>
    /// Always sets State to Active, so refreshing a link that was marked removed brings it back.
    /// </summary>
    private void Apply(UpsertPartnerLinkArgs args)
    {
        ExternalKey = args.ExternalKey;
        ParentId = args.ParentId;
        State = PartnerLinkState.Active;
        Fingerprint = args.Fingerprint;
        LastSequence = args.LastSequence;
    }
}
