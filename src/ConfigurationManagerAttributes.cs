namespace GK2ShoppingList
{
    // Read by the configuration manager plugin, when one is installed, through the Tags of a
    // setting's ConfigDescription. Unset members leave the manager's defaults.
    internal sealed class ConfigurationManagerAttributes
    {
        public string DispName;
        public int? Order;
        public bool? IsAdvanced;
        public bool? Browsable;
    }
}
