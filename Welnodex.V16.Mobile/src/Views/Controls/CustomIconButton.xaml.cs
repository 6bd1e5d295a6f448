/*
 * Builds a button from a label, an icon image and a shaped inner button, placed in a grid whose
 * cell positions depend on the chosen ImageOrientation. Most appearance settings are bindable
 * properties whose setters both store the value and push it onto the matching inner view; the
 * others are plain pass-through properties. A tap on the grid or a click on the inner button runs
 * Command with CommandParameter and then raises Clicked. The inner button is kept square at the
 * size of the icon's larger side, recomputed each time the icon is resized.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Enums;

namespace Welnodex.V16.Mobile.Views.Controls
{
    public partial class CustomIconButton : ContentView
    {
        /// <summary>
        /// Each bindable property below uses a propertyChanging callback that reassigns the new
        /// value through its CLR setter, so a value set by a binding or style also reaches the
        /// inner label, image or button; the setters do the real work.
        /// </summary>
        public static BindableProperty TextColorProperty =
        BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(CustomIconButton), Color.Black, BindingMode.OneWay, propertyChanging: (bindable, oldValue, newValue) =>
        {
            ((CustomIconButton)bindable).TextColor = (Color)newValue;
        });

        public static BindableProperty IconBackgroundColorProperty =
        BindableProperty.Create(nameof(IconBackgroundColor), typeof(Color), typeof(CustomIconButton), Color.Gray, BindingMode.OneWay, propertyChanging: (bindable, oldValue, newValue) =>
        {
            ((CustomIconButton)bindable).IconBackgroundColor = (Color)newValue;
        });

        public static BindableProperty BorderColorProperty =
        BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CustomIconButton), Color.Gray, BindingMode.OneWay, propertyChanging: (bindable, oldValue, newValue) =>
        {
            ((CustomIconButton)bindable).BorderColor = (Color)newValue;
        });

        public static BindableProperty SourceProperty =
        BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CustomIconButton), null, BindingMode.OneWay, propertyChanging: (bindable, oldValue, newValue) =>
        {
            ((CustomIconButton)bindable).Source = (ImageSource)newValue;
        });

        /// <summary>
        /// Defaults to ImageToRight; a default value runs no callback, so the constructor applies
        /// this layout itself.
        /// </summary>
        public static BindableProperty OrientationProperty =
        BindableProperty.Create(nameof(Orientation), typeof(ImageOrientation), typeof(CustomIconButton), ImageOrientation.ImageToRight, BindingMode.OneWay, propertyChanging: (bindable, oldValue, newValue) =>
        {
            ((CustomIconButton)bindable).Orientation = (ImageOrientation)newValue;
        });

        public static BindableProperty FontAttributesProperty =
        BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(CustomIconButton), FontAttributes.None, BindingMode.OneWay, propertyChanging: (bindable, oldValue, newValue) =>
        {
            ((CustomIconButton)bindable).FontAttributes = (FontAttributes)newValue;
        });

        /// <summary>
        /// Default font size is 16; the setter copies any new value to lblText.
        /// </summary>
        public static BindableProperty FontSizeProperty =
        BindableProperty.Create(nameof(FontSize), typeof(double), typeof(CustomIconButton), 16D, BindingMode.OneWay, propertyChanging: (bindable, oldValue, newValue) =>
        {
            ((CustomIconButton)bindable).FontSize = (double)newValue;
        });

        public static BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CustomIconButton), null, BindingMode.OneWay, propertyChanging: (bindable, oldValue, newValue) =>
        {
            ((CustomIconButton)bindable).Command = (ICommand)newValue;
        });

        public static BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(CustomIconButton), null, BindingMode.OneWay, propertyChanging: (bindable, oldValue, newValue) =>
        {
            ((CustomIconButton)bindable).CommandParameter = (object)newValue;
        });

        /// <summary>
        /// Shares its name with the inherited IsEnabled property; the IsEnabled setter below also
        /// forwards the value to the base property and to each inner view.
        /// </summary>
        public static BindableProperty IsEnabledProperty =
        BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(CustomIconButton), true, BindingMode.OneWay, propertyChanging: (bindable, oldValue, newValue) =>
        {
            ((CustomIconButton)bindable).IsEnabled = (bool)newValue;
        });

        /// <summary>
        /// One recognizer, attached to grdOrientation in InitControl, carries every tap on the
        /// grid.
        /// </summary>
        readonly TapGestureRecognizer _tgr = new TapGestureRecognizer();

        /// <summary>
        /// Raised after Command runs, from either a grid tap or the inner button's click; the
        /// sender is this control, not the inner view.
        /// </summary>
        public event EventHandler Clicked;

        public CustomIconButton()
        {
            // InitializeComponent must run first: InitControl and the orientation layout both
            // touch the named inner views it creates.
            InitializeComponent();
            InitControl();
            UpdateComponentOrientation(Orientation);
        }

        void InitControl()
        {
            _tgr.Tapped += (s, e) =>
            {
                // Command is optional, so a button with only a Clicked handler still works; the
                // args passed on are the gesture's event args.
                Command?.Execute(CommandParameter);
                Clicked?.Invoke(this, e);
            };
            grdOrientation.GestureRecognizers.Add(_tgr);
            // The inner button gets the same Command-then-Clicked sequence, so taps on it have the
            // same effect as taps elsewhere on the grid.
            btnShape.Clicked += (s, e) =>
            {
                Command?.Execute(CommandParameter);
                Clicked?.Invoke(this, e);
            };

            imgIcon.SizeChanged += (sender, args) =>
            {
                // The cast truncates: an icon measured at 40.6 by 32 gives 40, so btnShape becomes
                // a 40 by 40 square. This runs on every icon size change and overwrites any
                // ButtonWidth or ButtonHeight set earlier.
                var size = (int)Math.Max(imgIcon.Width, imgIcon.Height);
                UpdateBorderSize(size);
            };
        }

        /// <summary>
        /// Setting both the requested and the minimum size to one value asks the layout to keep the
        /// shape square at exactly that size.
        /// </summary>
        void UpdateBorderSize(int size)
        {
            btnShape.WidthRequest = size;
            btnShape.HeightRequest = size;
            btnShape.MinimumWidthRequest = size;
            btnShape.MinimumHeightRequest = size;
        }

        /// <summary>
        /// Places lblText and grdIcon in what the spans imply is a two-by-two grid: side-by-side
        /// cases give them separate columns spanning both rows, stacked cases give them separate
        /// rows spanning both columns. Each case sets every span, row and column, so moving from
        /// any orientation to another leaves no stale placement. Alignments push label and icon
        /// toward each other, e.g. with ImageToRight the label text hugs the end of column 0 and
        /// the icon hugs the start of column 1. Any other value leaves the layout as it was.
        /// </summary>
        void UpdateComponentOrientation(ImageOrientation value)
        {
            switch (value)
            {
                case ImageOrientation.ImageToRight:
                    lblText.HorizontalTextAlignment = TextAlignment.End;
                    lblText.VerticalTextAlignment = TextAlignment.Center;

                    grdIcon.HorizontalOptions = LayoutOptions.Start;
                    grdIcon.VerticalOptions = LayoutOptions.Center;

                    Grid.SetRowSpan(lblText, 2);
                    Grid.SetRowSpan(grdIcon, 2);

                    Grid.SetColumnSpan(lblText, 1);
                    Grid.SetColumnSpan(grdIcon, 1);

                    Grid.SetRow(lblText, 0);
                    Grid.SetColumn(lblText, 0);

                    Grid.SetRow(grdIcon, 0);
                    Grid.SetColumn(grdIcon, 1);
                    break;
                case ImageOrientation.ImageToLeft:
                    lblText.HorizontalTextAlignment = TextAlignment.Start;
                    lblText.VerticalTextAlignment = TextAlignment.Center;

                    grdIcon.HorizontalOptions = LayoutOptions.End;
                    grdIcon.VerticalOptions = LayoutOptions.Center;

                    Grid.SetRowSpan(lblText, 2);
                    Grid.SetRowSpan(grdIcon, 2);

                    Grid.SetColumnSpan(lblText, 1);
                    Grid.SetColumnSpan(grdIcon, 1);

                    Grid.SetRow(lblText, 0);
                    Grid.SetColumn(lblText, 1);

                    Grid.SetRow(grdIcon, 0);
                    Grid.SetColumn(grdIcon, 0);

                    break;
                case ImageOrientation.ImageOnBottom:
                    lblText.HorizontalTextAlignment = TextAlignment.Center;
                    lblText.VerticalTextAlignment = TextAlignment.End;

                    grdIcon.HorizontalOptions = LayoutOptions.Center;
                    grdIcon.VerticalOptions = LayoutOptions.Start;

                    Grid.SetRowSpan(lblText, 1);
                    Grid.SetRowSpan(grdIcon, 1);

                    Grid.SetColumnSpan(lblText, 2);
                    Grid.SetColumnSpan(grdIcon, 2);

                    Grid.SetRow(lblText, 0);
                    Grid.SetColumn(lblText, 0);

                    Grid.SetRow(grdIcon, 1);
                    Grid.SetColumn(grdIcon, 0);

                    break;
                case ImageOrientation.ImageOnTop:
                    lblText.HorizontalTextAlignment = TextAlignment.Center;
                    lblText.VerticalTextAlignment = TextAlignment.Start;

                    grdIcon.HorizontalOptions = LayoutOptions.Center;
                    grdIcon.VerticalOptions = LayoutOptions.End;

                    Grid.SetRowSpan(lblText, 1);
                    Grid.SetRowSpan(grdIcon, 1);

                    Grid.SetColumnSpan(lblText, 2);
                    Grid.SetColumnSpan(grdIcon, 2);

                    Grid.SetRow(lblText, 1);
                    Grid.SetColumn(lblText, 0);

                    Grid.SetRow(grdIcon, 0);
                    Grid.SetColumn(grdIcon, 0);
                    break;
            }
        }

        /// <summary>
        /// Plain CLR property, not bindable: it reads and writes lblText directly, so it cannot be
        /// the target of a binding.
        /// </summary>
        public string Text
        {
            get => lblText.Text;
            set { lblText.Text = value; }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set
            {
                SetValue(TextColorProperty, value);
                lblText.TextColor = value;
            }
        }

        /// <summary>
        /// Reads and writes grdOrientation's background rather than the control's own, and is not
        /// bindable.
        /// </summary>
        public Color BackgroundColor
        {
            get { return grdOrientation.BackgroundColor; }
            set
            {
                grdOrientation.BackgroundColor = value;
            }
        }

        /// <summary>
        /// Colors only the label area, separate from the grid background and the icon shape.
        /// </summary>
        public Color LabelBackgroundColor
        {
            get { return lblText.BackgroundColor; }
            set
            {
                lblText.BackgroundColor = value;
            }
        }

        public Color IconBackgroundColor
        {
            get { return (Color)GetValue(IconBackgroundColorProperty); }
            set
            {
                // Returns early when btnShape already has a color with the same hash code, so
                // neither the inner button nor the stored property is written again.
                if (btnShape.BackgroundColor.GetHashCode() == value.GetHashCode())
                    return;
                btnShape.BackgroundColor = value;
                SetValue(IconBackgroundColorProperty, value);
            }
        }
        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set
            {
                SetValue(BorderColorProperty, value);
                btnShape.BorderColor = value;
            }
        }
        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set
            {
                SetValue(SourceProperty, value);
                imgIcon.Source = value;
            }
        }
        /// <summary>
        /// Writes btnShape's requested width directly; the icon's SizeChanged handler replaces it
        /// with the icon size whenever the icon is resized.
        /// </summary>
        public double ButtonWidth
        {
            get { return btnShape.WidthRequest; }
            set { btnShape.WidthRequest = value; }
        }
        public double ButtonHeight
        {
            get { return btnShape.HeightRequest; }
            set { btnShape.HeightRequest = value; }
        }

        /// <summary>
        /// Sizes the outer grid, independent of the inner shape.
        /// </summary>
        public double FrameWidth
        {
            get { return grdOrientation.WidthRequest; }
            set { grdOrientation.WidthRequest = value; }
        }
        public double FrameHeight
        {
            get { return grdOrientation.HeightRequest; }
            set { grdOrientation.HeightRequest = value; }
        }
        public ImageOrientation Orientation
        {
            get { return (ImageOrientation)GetValue(OrientationProperty); }
            set
            {
                SetValue(OrientationProperty, value);
                // Re-lays out label and icon at once, so orientation can change while the control
                // is shown.
                UpdateComponentOrientation(value);
            }
        }
        public FontAttributes FontAttributes
        {
            get { return (FontAttributes)GetValue(FontAttributesProperty); }
            set
            {
                SetValue(FontAttributesProperty, value);
                lblText.FontAttributes = value;
            }
        }
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set
            {
                SetValue(FontSizeProperty, value);
                lblText.FontSize = value;
            }
        }

        /// <summary>
        /// Unlike the other bindable setters this only stores the value; it is read when a tap or
        /// click happens.
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// Hides the inherited IsEnabled so the value also reaches the inner label, button and
        /// image; base.IsEnabled is set too so the control itself follows it.
        /// </summary>
        public new bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set
            {
                SetValue(IsEnabledProperty, value);
                base.IsEnabled = value;
                lblText.IsEnabled = value;
                btnShape.IsEnabled = value;
                imgIcon.IsEnabled = value;

                // Raises change notification under the name IsEnabled for listeners bound to this
                // property.
                OnPropertyChanged("IsEnabled");
            }
        }
    }
}
