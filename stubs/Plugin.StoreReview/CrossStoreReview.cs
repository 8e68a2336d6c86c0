// Stand-in for Plugin.StoreReview: there is no app store here, so asking for a review prints that
// it was asked for.
using System;
using System.Threading.Tasks;

namespace Plugin.StoreReview
{
    public class CrossStoreReview
    {
        public static CrossStoreReview Current { get; } = new CrossStoreReview();

        public Task RequestReview(bool testMode)
        {
            Console.WriteLine($"[store] review requested{(testMode ? " (test mode)" : "")}");
            return Task.CompletedTask;
        }
    }
}
