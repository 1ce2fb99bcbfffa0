/*
 * Exposes one static AppResources instance through an instance property, so every LocalizedStrings
 * object returns the same resources.
 */
namespace Cytedex
{
    public class LocalizedStrings
    {
        private static AppResources localizedResources = new AppResources();

        public AppResources LocalizedResources { get { return localizedResources; } }
    }
}
