// Stand-in for the maker's activation check, which this project cannot have: it refuses every
// code, never valid and never expired, so the connector runs in demonstration mode.
namespace Activation
{
    public static class ActivationCheck
    {
        public static bool IsValid(string productId, string expressId, int licenseLevel, string activationCode, out bool expired)
        {
            expired = false;
            return false;
        }
    }
}
