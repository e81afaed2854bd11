namespace OfficeSuite.BrivoVia.Data;

/// <summary>
/// A product activated through a sales channel, as the account server lists it.
/// </summary>
public sealed class ChannelProductActivation
{
}
