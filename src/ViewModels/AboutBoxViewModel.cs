/*
 * Supplies the about box with a site address chosen from the configured language and with the
 * product release date.
 */
namespace RenbeTor.ViewModels
{
    using System;
    using Helpers;
    using Helpers.Common;
    using Services;

    internal class AboutBoxViewModel
    {
        private Settings config;

        public AboutBoxViewModel(Settings config)
        {
            this.config = config;            
        }

        public string Site
        {
            get
            {
                // Russian and English each have their own address. Every other language falls
                // through the switch to the general address below.
                switch (this.config.Language.Index)
                {
                    case Language.Russian:
                        return "http://ru.vendor.example/";

                    case Language.English:
                        return "http://en.vendor.example/";
                }

                return "http://www.vendor.example/";
            }
        }

        public DateTime ReleaseDate
        {
            get
            {
                // Read from ProductIdentifiers on each access, not stored in this view model.
                return ProductIdentifiers.ReleaseDate;
            }
        }
    }
}
