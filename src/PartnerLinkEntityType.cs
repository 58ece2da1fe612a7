namespace Melteria.Integration;

/// <summary>The kind of local record a partner link points at.</summary>
public enum PartnerLinkEntityType
{
    Patient,
    Order,
    OrderService
}
