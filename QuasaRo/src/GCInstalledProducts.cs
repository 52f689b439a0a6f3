namespace QuasaRo
{
    /// <summary>
    /// Installed Studio Product details
    /// </summary>
    internal class GCInstalledProducts
    {
        /// <summary>
        /// Display name of the product
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// Display version of the product
        /// </summary>
        public string DisplayVersion { get; set; }
        /// <summary>
        /// Registry key of the product
        /// </summary>
        public string RegKey { get; set; }
    }
}
