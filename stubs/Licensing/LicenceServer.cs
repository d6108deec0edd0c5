// STAND-IN for the vendor's licence server (the online activation service of the product).
// The real server cannot be reached from this workplace, so this stand-in REFUSES EVERY KEY:
// it makes no key, stores nothing and reads no setting, date or environment variable.
// Util.ActivateProduct sends the key typed by the user here; IsFullVersion therefore stays false.

namespace PrinoVex.Gadgets.Licensing
{
    internal static class LicenceServer
    {
        /// <summary>
        /// Asks the licence server to validate a key for a product.
        /// </summary>
        /// <returns>Always false: the stand-in refuses every key.</returns>
        internal static bool Validate(string productName, string key, out string reason)
        {
            reason = "The licence server refused the key.";
            return false;
        }
    }
}
