namespace PluginInterface.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The library's strings and images (Properties/Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal Resources()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("PluginInterface.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string Nol => ResourceManager.GetString("Nol", Culture);

        internal static string Satu => ResourceManager.GetString("Satu", Culture);

        internal static string SRatus => ResourceManager.GetString("SRatus", Culture);

        internal static string Peringatan => ResourceManager.GetString("Peringatan", Culture);

        internal static string Tidak_bisa_mengambil_type_maintenance => ResourceManager.GetString("Tidak_bisa_mengambil_type_maintenance", Culture);
    }
}
