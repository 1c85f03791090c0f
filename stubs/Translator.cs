// Stand-in for the maker's translation framework (Telbebex.Framework.Core.Translation), which no
// package registry serves. It holds only what the program calls: the current culture, the
// product's name and its resource manager, and GetString, which reads a key from that resource
// manager for the current culture.
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace Telbebex.Framework.Core.Translation
{
    public class Translator
    {
        static readonly Translator current = new Translator();

        public static Translator Current
        {
            get { return current; }
        }

        public CultureInfo Culture { get; set; }

        public string ProductName { get; set; }

        public ResourceManager ProductResourceManager { get; set; }

        /// <summary>
        /// Gets the text of a key in the current culture; throws KeyNotFoundException when no
        /// table holds the key or no resource manager is set.
        /// </summary>
        public static string GetString(string key)
        {
            string text = current.ProductResourceManager == null ? null
                : current.ProductResourceManager.GetString(key, current.Culture);
            if (text == null)
            {
                throw new KeyNotFoundException(key);
            }
            return text;
        }
    }
}
