/*
 * A drop-down style picker built from image buttons: one main button shows the chosen icon, and
 * clicking it swaps it for a grid with one button per icon. Picking a grid button stores its
 * position as SelectedIndex and swaps the grid back for the main button. A PropertyChanged
 * listener rebuilds the grid when the inactive icon list is replaced, and repaints the icons
 * whenever either list or the selection changes. Both icon lists are indexed in parallel by
 * position, so they need matching lengths. Icon rendering waits until both lists are set.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Views.Controls
{
    public partial class ImageComboBox : ContentView
    {
        /// <summary>
        /// Two-way, so a pick made by tapping a grid button flows back to the bound source.
        /// </summary>
        public static BindableProperty SelectedIndexProperty =
            BindableProperty.Create<ImageComboBox, int>(
                ctrl => ctrl.SelectedIndex,
                0,
                BindingMode.TwoWay,
                propertyChanging: (bindable, oldValue, newValue) => ((ImageComboBox)bindable).SelectedIndex = newValue);

        public static BindableProperty IconPathListActiveProperty =
            BindableProperty.Create<ImageComboBox, List<string>>(
                ctrl => ctrl.IconPathListActive,
                null,
                BindingMode.OneWay,
                propertyChanging: (bindable, oldValue, newValue) => ((ImageComboBox)bindable).IconPathListActive = newValue);

        public static BindableProperty IconPathListInactiveProperty =
            BindableProperty.Create<ImageComboBox, List<string>>(
                ctrl => ctrl.IconPathListInactive,
                null,
                BindingMode.OneWay,
                propertyChanging: (bindable, oldValue, newValue) => ((ImageComboBox)bindable).IconPathListInactive = newValue);

        public static BindableProperty ButtonStyleActiveProperty =
            BindableProperty.Create<ImageComboBox, Style>(
                ctrl => ctrl.ButtonStyleActive,
                null,
                BindingMode.OneWay,
                propertyChanging: (bindable, oldValue, newValue) => ((ImageComboBox)bindable).ButtonStyleActive = newValue);

        public static BindableProperty ButtonStyleInactiveProperty =
            BindableProperty.Create<ImageComboBox, Style>(
                ctrl => ctrl.ButtonStyleInactive,
                null,
                BindingMode.OneWay,
                propertyChanging: (bindable, oldValue, newValue) => ((ImageComboBox)bindable).ButtonStyleInactive = newValue);

        public static readonly BindableProperty IsEnabledProperty =
            BindableProperty.Create<ImageComboBox, bool>(
                ctrl => ctrl.IsEnabled,
                true,
                BindingMode.OneWay,
                propertyChanging: (bindable, oldValue, newValue) => ((ImageComboBox)bindable).IsEnabled = newValue);

        public ImageComboBox()
        {
            // InitializeComponent must run first, because the other two steps touch BtnMainItem,
            // which only exists after it.
            InitializeComponent();
            InitLayout();
            InitListeners();
        }

        private void ImageClickedEvent(object sender, System.EventArgs eventArgs)
        {
            // CommandParameter holds the button's grid position, set in InitHiddenIcons. Setting
            // SelectedIndex repaints the icons through the listener before the grid is collapsed.
            SelectedIndex = (int)((CustomIconButton)sender).CommandParameter;
            InvertVisibility();
        }

        private void ComboBoxClickedEvent(object sender, System.EventArgs eventArgs)
        {
            // A disabled control never opens its grid.
            if (!IsEnabled)
                return;
            InvertVisibility();
        }

        /// <summary>
        /// Swaps the two views, leaving exactly one of BtnMainItem and GrdHiddenItems visible, e.g.
        /// main visible becomes main hidden with the grid shown.
        /// </summary>
        private void InvertVisibility()
        {
            var isVisible = BtnMainItem.IsVisible;
            BtnMainItem.IsVisible = !isVisible;
            GrdHiddenItems.IsVisible = isVisible;
        }

        private void InitLayout()
        {
            // Applies whatever active style is set at construction time. Later changes go through
            // the ButtonStyleActive setter.
            BtnMainItem.Style = ButtonStyleActive;
        }

        private void InitListeners()
        {
            BtnMainItem.Clicked += ComboBoxClickedEvent;
            PropertyChanged += (sender, args) =>
            {
                switch (args.PropertyName)
                {
                    case nameof(IconPathListActive):
                        UpdateIconVisibility(SelectedIndex);
                        break;
                    case nameof(IconPathListInactive):
                        // The grid must be rebuilt before the repaint, because
                        // UpdateIconVisibility walks the existing grid children.
                        InitHiddenIcons();
                        UpdateIconVisibility(SelectedIndex);
                        break;
                    case nameof(SelectedIndex):
                        UpdateIconVisibility(SelectedIndex);
                        break;
                }
            };
        }

        /// <summary>
        /// Discards all previous buttons and rows, then adds one button per inactive path in its
        /// own row. The loop index becomes both the row and the CommandParameter. A null list
        /// leaves the grid empty.
        /// </summary>
        private void InitHiddenIcons()
        {
            GrdHiddenItems.Children.Clear();
            GrdHiddenItems.RowDefinitions.Clear();
            if (IconPathListInactive == null)
                return;
            for (var i = 0; i < IconPathListInactive.Count; i++)
            {
                var customIconButton = new CustomIconButton
                {
                    Source = IconPathListInactive[i],
                    Style = ButtonStyleInactive,
                    Orientation = XLabs.Enums.ImageOrientation.ImageToLeft,
                    CommandParameter = i
                };
                customIconButton.Clicked += ImageClickedEvent;
                GrdHiddenItems.Children.Add(customIconButton);
                GrdHiddenItems.RowDefinitions.Add(new RowDefinition());
                Grid.SetRow(customIconButton, i);
            }
        }

        private void UpdateButtonStyleActive(Style style)
        {
            BtnMainItem.Style = style;
        }

        private void UpdateButtonStyleInactive(Style style)
        {
            // Restyles every grid button, the selected one included, until the next repaint gives
            // it the active style again.
            if (GrdHiddenItems.Children == null) return;
            foreach (var child in GrdHiddenItems.Children)
            {
                child.Style = style;
            }
        }

        /// <summary>
        /// For three buttons with selectedIndex 1, buttons 0 and 2 get the inactive path and style,
        /// and button 1 gets the active ones. IconPathListActive must have at least as many entries
        /// as the grid has buttons.
        /// </summary>
        private void UpdateIconVisibility(int selectedIndex)
        {
            if (IconPathListActive == null || IconPathListInactive == null)
                return;
            UpdateBtnMainStatus(selectedIndex);
            for (var i = 0; i < GrdHiddenItems.Children.Count; i++)
            {
                var customIconButton = (CustomIconButton)GrdHiddenItems.Children[i];
                customIconButton.Source = i == selectedIndex ? IconPathListActive[i] : IconPathListInactive[i];
                customIconButton.Style = i == selectedIndex ? ButtonStyleActive : ButtonStyleInactive;
            }
        }

        private void UpdateBtnMainStatus(int selectedIndex)
        {
            // An enabled control shows the active icon and style on the main button. A disabled
            // one shows the inactive pair.
            var iconPathList = IsEnabled ? IconPathListActive : IconPathListInactive;
            var buttonStyle = IsEnabled ? ButtonStyleActive : ButtonStyleInactive;
            if (iconPathList == null)
                return;
            // selectedIndex must lie inside the chosen list.
            BtnMainItem.Source = iconPathList[selectedIndex];
            // The method name aside, this only sets the main button's style.
            UpdateButtonStyleActive(buttonStyle);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            // No equality check here, so assigning the current index still raises a change and a
            // repaint.
            set
            {
                SetValue(SelectedIndexProperty, value);
                OnPropertyChanged();
            }
        }

        public List<string> IconPathListActive
        {
            get => (List<string>)GetValue(IconPathListActiveProperty);
            set
            {
                // Compared by reference, so assigning the same list instance after editing its
                // contents is ignored. A new list is needed to trigger a repaint.
                if (value == IconPathListActive)
                    return;
                SetValue(IconPathListActiveProperty, value);
                OnPropertyChanged();
            }
        }

        public List<string> IconPathListInactive
        {
            get => (List<string>)GetValue(IconPathListInactiveProperty);
            set
            {
                // Same reference rule as the active list. Only a new instance rebuilds the grid.
                if (value == IconPathListInactive)
                    return;
                SetValue(IconPathListInactiveProperty, value);
                OnPropertyChanged();
            }
        }

        public Style ButtonStyleActive
        {
            get => (Style)GetValue(ButtonStyleActiveProperty);
            set
            {
                if (value == ButtonStyleActive)
                    return;
                SetValue(ButtonStyleActiveProperty, value);
                OnPropertyChanged();
                // Applied to the main button directly, since the listener does not react to style
                // changes.
                UpdateButtonStyleActive(value);
            }
        }

        public Style ButtonStyleInactive
        {
            get => (Style)GetValue(ButtonStyleInactiveProperty);
            set
            {
                if (value == ButtonStyleInactive)
                    return;
                SetValue(ButtonStyleInactiveProperty, value);
                OnPropertyChanged();
                // Pushes the new style to every existing grid button.
                UpdateButtonStyleInactive(value);
            }
        }

        /// <summary>
        /// Hides the base IsEnabled so the flag also reaches the inner grids and the main button.
        /// </summary>
        public new bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set
            {
                SetValue(IsEnabledProperty, value);
                base.IsEnabled = value;
                GrdContent.IsEnabled = value;
                GrdHiddenItems.IsEnabled = value;
                BtnMainItem.IsEnabled = value;
                OnPropertyChanged();
                // Repaints the main button so that disabling it switches it to the inactive icon
                // and style.
                UpdateBtnMainStatus(SelectedIndex);
            }
        }
    }
}
