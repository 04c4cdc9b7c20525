/*
 * Gives the program a single ResourceManager for the TangoUI.Properties.Resources set embedded in
 * this assembly, created on first access.
 */
namespace TangoUI.Properties
{
    /// <summary>
    /// Looks up the program's images and layout strings in TangoUI.Properties.Resources.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Built once and kept in resourceMan, so every later call returns the same
                // manager.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("TangoUI.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
