using System.Collections.Generic;
using System.Linq;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Mobile.Common;
using Unity;

namespace Welnodex.V16.Mobile.ViewModels
{
    /// <summary>
    /// View model of the template selection page.
    /// </summary>
    public class TemplateSelectionViewModel : BaseViewModel
    {
        #region Block: Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateSelectionViewModel"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="dataService">The data service.</param>
        public TemplateSelectionViewModel(
            IUnityContainer container, 
            IDataService dataService,
            FormParameters parameters)
            : base(container, dataService, parameters)
        {
        }

        #endregion

        #region Block: Properties

        /// <summary>
        /// Gets a value indicating whether the selection for a template was made.
        /// </summary>
         public bool IsTemplateSelected => Template != null;

        /// <summary>
        /// Gets the timer templates.
        /// </summary>
        /// <value>
        /// The timer templates.
        /// </value>
        public List<ITimer> TemplateTimers
        {
            get
            {
                // Solbenex builds are offered the WelnodexGMBH templates. Every other edition sees
                // only templates matching its own OEM version.
                List<ITimer> timers = null;
                
                // The list is rebuilt on every read, so a binding gets a new list instance each
                // time.
                if(ApplicationContext.Instance.OemVersion == OEMVersion.Solbenex)
                    timers = DataService.TemplateTimer.Where(x => x.TimerProperties.OEMVersion == OEMVersion.WelnodexGMBH).ToList();
                else
                    timers = DataService.TemplateTimer.Where(x => x.TimerProperties.OEMVersion == ApplicationContext.Instance.OemVersion).ToList();
                return timers;
            }
        }

        private ITimer _template;

        /// <summary>
        /// Gets or sets the template.
        /// </summary>
        /// <value>
        /// The template.
        /// </value>
        public ITimer Template
        {
            get => _template;
            set
            {
                // Reselecting the same template returns early, which keeps any name the user has
                // typed.
                if (value == _template)
                    return;

                _template = value;
                // Choosing a template overwrites TemplateName with that template's name. Clearing
                // the selection sets it to an empty string.
                TemplateName = _template != null ? _template.Name : string.Empty;

                OnPropertyChanged("Template");
                //because the IsTemplateSelected has no direct update
                //with the set prop
                OnPropertyChanged("IsTemplateSelected");
            }
        }

        private string _templateName;

        /// <summary>
        /// Gets or sets the name of the template.
        /// </summary>
        /// <value>
        /// The name of the template.
        /// </value>
        public string TemplateName
        {
            get => _templateName;
            set
            {
                if (_templateName == value)
                    return;

                _templateName = value;
                OnPropertyChanged("TemplateName");
                // TemplateNameNotEmpty is raised here because it depends on this name.
                OnPropertyChanged("TemplateNameNotEmpty");
            }
        }
        #endregion
    }
}
