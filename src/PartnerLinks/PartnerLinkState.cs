namespace Melteria.Integration.PartnerLinks;

/// <summary>Whether a partner link is in use or has been marked removed.</summary>
public enum PartnerLinkState
{
    Active,
    Removed
}
