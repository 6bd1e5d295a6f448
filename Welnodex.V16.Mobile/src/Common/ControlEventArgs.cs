/*
 * Carries page navigation data with an event: the page type and function, whether it runs as a
 * wizard, and an optional item.
 */
using System;
using Welnodex.V16.Mobile.Enums;
namespace Welnodex.V16.Mobile.Common
{
    public class ControlEventArgs : EventArgs
    {
        #region constructor

        /// <summary>
        /// Defaults to an Undefined page in View mode without wizard; Item stays null.
        /// </summary>
        public ControlEventArgs()
        {
            Type = PageType.Undefined;
            Function = PageFunction.View;
            Wizard = false;
        }

        #endregion

        #region properties

        public PageType Type { get; set; }
        public PageFunction Function { get; set; }
        public bool Wizard { get; set; }
        public object Item { get; set; }

        #endregion
    }
}
