/*
 * Checks that the product's resource dictionaries give a distinct string per culture and that an
 * unknown key raises KeyNotFoundException instead of returning some fallback text.
 */
using System.Collections.Generic;
using System.Globalization;
using RenbeTor.Helpers;
using Telbebex.Framework.Core.Translation;
using Xunit;

namespace RenbeTor.Tests
{
    public class TranslationTests
    {
        [Fact]
        public void EachLanguageHasItsOwnTextAndAMissingKeyThrows()
        {
            // As App.OnStartup and InitializeCultureSettings join them.
            Translator.Current.ProductResourceManager = DictionaryFactory.GetResourceManager();
            try
            {
                var texts = new List<string>();
                foreach (string culture in new[] { "bg-BG", "ru-RU", "en-US" })
                {
                    Translator.Current.Culture = CultureInfo.GetCultureInfo(culture);
                    texts.Add(Translator.GetString("strAttention"));
                }

                Assert.Equal(3, new HashSet<string>(texts).Count);
                // The Bulgarian text is made only of Cyrillic letters, and the English one is the
                // plain word.
                Assert.Matches("^[\u0400-\u04FF]+$", texts[0]);
                Assert.Equal("Attention", texts[2]);
                Assert.Throws<KeyNotFoundException>(() => Translator.GetString("strNoSuchKey"));
            }
            finally
            {
                // Translator.Current is shared state, so the culture is put back to en-US for the
                // tests that follow.
                Translator.Current.Culture = CultureInfo.GetCultureInfo("en-US");
            }
        }
    }
}
