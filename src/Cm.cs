/*
 * Builds a BepInEx ConfigDescription carrying ConfigurationManagerAttributes: display name,
 * advanced flag, hidden when not browsable or internal-only, and Order set to 1000 minus the given
 * order, so order 1 gives 999 and order 5 gives 995.
 */
using BepInEx.Configuration;

namespace GK2ShoppingList
{
    internal static class Cm
    {
        public static ConfigDescription D(string description, string name, int order, bool advanced = false, AcceptableValueBase range = null, bool browsable = true, bool internalOnly = false)
        {
            ConfigurationManagerAttributes a = new ConfigurationManagerAttributes
            {
                DispName = name,
                Order = 1000 - order,
            };
            if (advanced)
            {
                a.IsAdvanced = true;
            }
            if (!browsable || internalOnly)
            {
                a.Browsable = false;
            }
            return new ConfigDescription(description, range, a);
        }
    }
}
