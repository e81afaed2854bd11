/*
 * Signals creation through an argumentless callback, while Take returns a long separately.
 */
using System;

namespace QuareFen.Monetization.Purchases
{
    public interface ICreatedSubscriptions
    {
        IDisposable Subscribe(Action onCreated);

        long Take();
    }
}
