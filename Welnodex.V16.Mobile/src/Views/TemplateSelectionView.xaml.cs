/*
 * Page bound to a TemplateSelectionViewModel that supplies localized label strings for its layout.
 * When a list row is tapped, it asks the base page to open the template editor for the model's
 * timer after this page closes, then clears the row selection.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Welnodex.V16.Mobile.ViewModels;
using Welnodex.V16.Mobile.Enums;


namespace Welnodex.V16.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TemplateSelectionView : BaseContentPage
    {
        public TemplateSelectionView(TemplateSelectionViewModel model)
        {
            InitializeComponent();

            // The same instance is stored in Model so the tap handler can read it without casting
            // BindingContext.
            BindingContext = model;
            Model = model;

            // Falls back to an empty title if no translation is found.
            PageName = Common.Localisation.Translate("addTemplate") ?? "";

        }

        private TemplateSelectionViewModel Model { get; }

        public string FunctionsText
        {
            // Each label ends with its own separator, such as ":\n " or ",\n ".
            get { return Common.Localisation.Translate("functions")+":\n "; }
        }

        public string OnOffText
        {
            get { return Common.Localisation.Translate("on") + "/" + Common.Localisation.Translate("off") + ",\n "; }
        }

        public string ImpulseCycleText
        {
            get { return Common.Localisation.Translate("impulse") + "/" + Common.Localisation.Translate("cycle") + ",\n "; }
        }

        public string RandomText
        {
            get { return Common.Localisation.Translate("random") + ", "; }
        }

        public string AstroText
        {
            // Only this label substitutes an empty string for a null translation.
            get { return Common.Localisation.Translate("astro") ?? ""; }
        }



        protected override void OnDisappearing()
        {

        }

        void TemplateTimerClicked(object sender, ItemTappedEventArgs e)
        {
            // The ID is read from the model's Template, not from the tapped item e.Item.
            var templateTimerID = Model.Template.TimerID;
            
            EventOpenNewPageAfterClosingCurrentPage(PageType.Template, PageFunction.Edit, templateTimerID, false);
            ((ListView)sender).SelectedItem = null;  //deselect the row after the rowclicked event

        }



    }
}
