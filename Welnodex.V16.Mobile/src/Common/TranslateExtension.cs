/*
 * XAML markup extension that returns the resource-string translation of its Text key, for the
 * language chosen when it is created: the selected one, or else the default. A new resource
 * manager is built on every lookup.
 */
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welnodex.V16.Mobile.Common
{
    [ContentPropertyAttribute("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        private const string ResourceId = "Welnodex.V16.Mobile.Resx.Resource";
        private readonly CultureInfo _cultureInfo;

        public TranslateExtension()
        {
            var language = Languages.Instance.SelectedLanguage ?? Languages.Instance.DefaultLanguage;
            _cultureInfo = new CultureInfo(language.TextInfo.CultureName);
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var text = string.Empty;

            // An empty or null key returns an empty string without any lookup.
            if (!string.IsNullOrEmpty(Text))
            {
                var assembly = typeof(TranslateExtension).GetTypeInfo().Assembly;
                var resourceManager = new ResourceManager(ResourceId, assembly);
                text = resourceManager.GetString(Text, _cultureInfo);
                // A missing translation falls back to the key in upper case between brackets and
                // is logged at info level; for example, save gives [SAVE].
                if (string.IsNullOrEmpty(text))
                {
                    text = "[" + Text.ToUpper() + "]";
                    Core.Interfaces.Utils.Logging.Logger.Write(Level.Info, "Translation missed: " + Text);
                }
            }

            return text;
        }
    }
}
