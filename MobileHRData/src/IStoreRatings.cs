/*
 * A single call that launches the app market and returns a boolean.
 */
namespace MobileHR.Data
{
    public interface IStoreRatings
    {
        bool LaunchMarket();
    }
}
