/*
 * XAML markup extension that translates its Text key through the embedded resource strings and
 * appends a colon and a space. The culture is fixed when the extension is created, from the
 * selected language or else the default one.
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
    public class TranslateAndAddColonExtension : IMarkupExtension
    {
        private const string ResourceId = "Welnodex.V16.Mobile.Resx.Resource";
        private readonly CultureInfo _cultureInfo;

        public TranslateAndAddColonExtension()
        {
            var language = Languages.Instance.SelectedLanguage ?? Languages.Instance.DefaultLanguage;
            _cultureInfo = new CultureInfo(language.TextInfo.CultureName);
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var text = string.Empty;

            if (!string.IsNullOrEmpty(Text))
            {
                var assembly = typeof(TranslateAndAddColonExtension).GetTypeInfo().Assembly;
                var resourceManager = new ResourceManager(ResourceId, assembly);
                text = resourceManager.GetString(Text, _cultureInfo);
                // A missing translation shows the key in upper case between brackets and is
                // logged; for example, the key save gives [SAVE]: once the suffix is added.
                if (string.IsNullOrEmpty(text))
                {
                    text = "[" + Text.ToUpper() + "]";
                    Core.Interfaces.Utils.Logging.Logger.Write(Level.Info, "Translation missed: " + Text);
                }
            }

            // An empty or null key still yields the suffix alone.
            return text + ": ";
        }
    }
}
