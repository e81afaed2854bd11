using OfficeSuite.BrivoVia.Data;
using QuareFen.BrivoVia.EventArguments;
using QuareFen.BrivoVia.Login;

namespace QuareFen.BrivoVia;

/// <summary>
/// The signed-in user and the account server's API.
/// </summary>
public interface IBrivoViaService
{
    User User { get; }

    IBrivoVia Api { get; }

    event EventHandler<UserInfoArgs> UserInfoChanged;

    /// <summary>
    /// Applies the features and products that a purchase or an activation granted.
    /// </summary>
    Task HandlePurchaseData(ExtendedFeaturesResult features, List<ChannelProductActivation> products);
}
