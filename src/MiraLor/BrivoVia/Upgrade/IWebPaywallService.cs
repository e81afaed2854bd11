/*
 * Declares a single asynchronous operation that opens a paywall, given the click source and GA4
 * flow data.
 */
using MiraLor.Utils.Analytics;
using System.Threading.Tasks;


namespace MiraLor.BrivoVia.Upgrade;

public interface IWebPaywallService
{
    Task Open(string clickedBy, GA4UserFlowData userFlowData);
}
