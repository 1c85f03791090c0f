using System.Resources;

namespace RenbeTor.Helpers
{
    /// <summary>
    /// Hands the program's own string tables (Properties/Resources*.resx) to the translator.
    /// </summary>
    public static class DictionaryFactory
    {
        public static ResourceManager GetResourceManager()
        {
            return Properties.Resources.ResourceManager;
        }
    }
}
