/*
 * Gives the launcher the product name, read from CustomisationHelper on each access.
 */
using RapidRedact;

namespace CommandLineLauncher
{
    internal static class ProductInfo
    {
        public static string Product => CustomisationHelper.ProductName;
    }
}
