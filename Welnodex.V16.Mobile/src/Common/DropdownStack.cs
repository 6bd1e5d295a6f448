/*
 * Builds a collapsible Xamarin.Forms panel: a vertical StackLayout whose child 0 is a header bar
 * and child 1 is a content layout that callers supply through SetContent. VisibleStatus controls
 * whether the container, header and content are visible. UpdateHeader throws away the header grid
 * and rebuilds it from the current properties: icons, headline text, status images and a drop-down
 * arrow. Tapping the arrow toggles the content and rebuilds the header again. HeaderType picks one
 * of two header layouts, each with its own column map given by the column enums. BarIcons,
 * IconOrder, HeaderText and the online flags are read only when UpdateHeader runs, so set them
 * before calling it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Xamarin.Forms;
using XLabs.Platform.Device;
using XLabs.Platform.Services;

namespace Welnodex.V16.Mobile.Common
{
    /// <summary>
    /// Positions in Container.Children are the contract: Header, HeaderGrid and Content read
    /// indexes 0 and 1 directly, so nothing may be inserted ahead of them.
    /// </summary>
    public class DropdownStack
    {
        /// <summary>
        /// Complete shows header and content, HeaderOnly shows the header with the content hidden,
        /// and Nothing hides everything; see UpdateVisibleStatus.
        /// </summary>
        public enum Visible
        {
            Complete,
            HeaderOnly,
            Nothing,

            // Other names of the states above, as the callers write them.
            Closed = HeaderOnly,
            InvisibleRight = HeaderOnly,
            VisibleUp = Complete
        }

        /// <summary>
        /// Selects the header layout in GetBarGrid, SetBarHeaderText and UpdateHeader. LanGateway
        /// uses fixed columns and a four-row title block; SwitchingProgram uses a variable number
        /// of icon columns.
        /// </summary>
        public enum Headers
        {
            SwitchingProgram,
            LanGateway
        }
        /// <summary>
        /// Grid column indexes for the SwitchingProgram header; the columns after Placeholder hold
        /// the bar icons, one per BarIcons entry.
        /// </summary>
        public enum SwitchingProgramColumn
        {
            DropDownUp = 0,
            HeadlineText = 1,
            Placeholder = 2,
        }

        /// <summary>
        /// Grid column indexes for the LanGateway header, matching the five columns built by
        /// GetBarGrid.
        /// </summary>
        public enum LanGatewayColumn
        {
            DropDownUp = 0,
            LanImage = 1,
            HeadlineText = 2,
            Placeholder = 3,
            DeleteImage = 4
        }

        private readonly StackLayout _container;
        private readonly IDevice _device;
        private Visible _visibleStatus;
        public Headers HeaderType { get; set; }
        public bool IsAwsOnline { get; set; }
        public bool IsLanOnline { get; set; }

        public bool IsOnline { get; set; }

        public bool IsPinProtected { get; set; }

        /// <summary>
        /// Only decides whether the lock status image shows as locked or unlocked.
        /// </summary>
        public string Pin { get; set; }
        public Guid LanGatewayId { get; set; }
        public Type ParentType { get; set; }
        public Guid ParentId { get; set; }
        /// <summary>
        /// Item types for the arrow image, chosen by UpdateDropDownIcon from the content state.
        /// </summary>
        private readonly ItemType ArrowDown;
        private readonly ItemType ArrowUp;
        /// <summary>
        /// Overwritten by the constructor; used as the background of the drop-down arrow image.
        /// </summary>
        private readonly Color TitleBarBackgroundColor = Color.Yellow;
        /// <summary>
        /// Item types whose icons stay in the header while the content is collapsed.
        /// </summary>
        private List<ItemType> _alwaysVisibleTypes = new List<ItemType>();
        private List<View> _barIcons = new List<View>();

        /// <summary>
        /// Builds the container with an empty header layout at index 0 and an empty placeholder
        /// content layout at index 1; the header grid is not created until UpdateHeader or
        /// UpdateHeaderIcons runs. Setting VisibleStatus already applies visibility, so both child
        /// layouts must exist before it.
        /// </summary>
        public DropdownStack(IDevice device, Color containerBackgroundColor, Color titleBarBackgroundColor, int headerFontSize = 14, int subHeaderFontSize = 14, ItemType arrowUp = ItemType.TableArrowUp, ItemType arrowDown = ItemType.TableArrowDown)
        {
            HeaderFontSize = headerFontSize;
            SubHeaderFontSize = subHeaderFontSize;
            TitleBarBackgroundColor = titleBarBackgroundColor;
            ArrowDown = arrowDown;
            ArrowUp = arrowUp;
            _container = GetDefaultStackLayout();
            _container.BackgroundColor = containerBackgroundColor;
            var header = GetDefaultStackLayout();
            header.BackgroundColor = titleBarBackgroundColor;
            _container.Children.Add(header);
            _container.Children.Add(GetDefaultStackLayout());
            _device = device;
            VisibleStatus = Visible.Complete;
            HeaderText = string.Empty;
            SubHeaderText = string.Empty;
        }

        public StackLayout Container
        {
            get { return _container; }
        }

        public bool IsContentVisible
        {
            get { return VisibleStatus == Visible.Complete; }
        }

        public string HeaderText { get; set; }
        public string SubHeaderText { get; set; }
        public double HeaderFontSize { get; set; }
        public double SubHeaderFontSize { get; set; }
        public Color HeaderTextColor { get; set; }
        public Color SubHeaderTextColor { get; set; }
        public Color HeaderBackgroundColor
        {
            // Falls back to white when the container has no children; in that case the setter does
            // nothing.
            get { return Header?.BackgroundColor ?? Color.White; }
            set
            {
                if (Header != null)
                {
                    Header.BackgroundColor = value;
                }
            }
        }

        public Color ContentBackgroundColor
        {
            get { return Content.BackgroundColor; }
            set { Content.BackgroundColor = value; }
        }

        public Color ContentTextColor { get; set; }

        public Thickness Padding
        {
            get { return Container.Padding; }
            set { Container.Padding = value; }
        }

        /// <summary>
        /// Every assignment reapplies visibility to the container, header and content, even when
        /// the value is unchanged. It does not rebuild the header, so the arrow and icons change
        /// only on the next UpdateHeader.
        /// </summary>
        public Visible VisibleStatus
        {
            get { return _visibleStatus; }
            set
            {
                _visibleStatus = value;
                UpdateVisibleStatus();
            }
        }

        /// <summary>
        /// Read by GetBarGrid to size the SwitchingProgram grid, so a change needs UpdateHeader
        /// before the columns match. Null leaves only the three fixed columns and no icons.
        /// </summary>
        public List<View> BarIcons
        {
            get { return _barIcons; }
            set { _barIcons = value; }
        }

        public List<ItemType> AlwaysVisibleTypes
        {
            get { return _alwaysVisibleTypes; }
            set { _alwaysVisibleTypes = value; }
        }

        public StackLayout Header
        {
            // Null when the container is empty; child 0 is cast, so a non-StackLayout there also
            // gives null.
            get { return Container.Children.Count >= 1 ? Container.Children[0] as StackLayout : null; }
            protected set { Container.Children[0] = value; }
        }

        private Grid HeaderGrid
        {
            // Null until UpdateHeader first runs, because the header starts with no children.
            // After that, child 0 is the grid and the separator line follows it.
            get { return ((Header.Children.Count < 1 ? null : Header.Children[0])) as Grid; }
            set
            {
                // Clearing also removes the previous separator, so repeated UpdateHeader calls do
                // not stack up headers.
                Header?.Children.Clear();
                Header?.Children.Add(value);
            }
        }

        public StackLayout Content
        {
            get { return Container.Children[1] as StackLayout; }
            protected set { Container.Children[1] = value; }
        }

        /// <summary>
        /// When set, FillBarImages places only icons whose types appear here, in this order. When
        /// null, icons go in list order.
        /// </summary>
        public List<ItemType> IconOrder { get; set; }

        public void SetContent(StackLayout content)
        {
            // Replaces the layout at index 1, which Content, ContentBackgroundColor and
            // UpdateVisibleStatus read afterwards.
            Content = content;
        }

        #region "ReInit"

        private void UpdateVisibleStatus()
        {
            // Example: HeaderOnly keeps the container and header visible and hides only the
            // content; Nothing hides all three.
            _container.IsVisible = !(VisibleStatus == Visible.Nothing);
            if (Header != null)
                Header.IsVisible = !(VisibleStatus == Visible.Nothing);
            if (Content != null)
                Content.IsVisible = VisibleStatus == Visible.Complete;
        }

        /// <summary>
        /// Rebuilds the header from scratch in a fixed order: a new grid replaces the old one, then
        /// come the icons, the headline text, the arrow in column 0, and last a separator line
        /// added below the grid. showAllButtons puts every BarIcons entry in the bar even while
        /// collapsed; it has no effect for LanGateway headers.
        /// </summary>
        public void UpdateHeader(bool showAllButtons = false)
        {
            Core.Interfaces.Utils.Logging.Logger.Write(Level.Info, $"{nameof(DropdownStack)}->{nameof(UpdateHeader)}: Show all buttons: {showAllButtons}");
            // Must come first: every later step adds to HeaderGrid, and GetBarGrid sizes the icon
            // columns from the current BarIcons.
            HeaderGrid = GetBarGrid();
            if (HeaderType == Headers.LanGateway)
            {
                // LanGateway headers ignore showAllButtons and the collapse state. They show only
                // the LAN image and the delete icon taken from BarIcons.
                SetBarImages();
                // StyleId carries the gateway id on the header layout.
                Header.StyleId = LanGatewayId.ToString();
            }
            else if (showAllButtons)
            {
                FillBarImages(BarIcons);
            }
            else
            {
                // Chooses between all icons and the AlwaysVisibleTypes subset, based on the
                // current VisibleStatus.
                UpdateBarImages();
            }
            Core.Interfaces.Utils.Logging.Logger.Write(Level.Info, $"{nameof(DropdownStack)}->{nameof(UpdateHeader)}: isonline: {IsOnline}");
            // IsOnline feeds the online/offline text, and the LAN, AWS and pin values feed the
            // status icons. Both appear only for LanGateway headers with a non-empty
            // SubHeaderText.
            SetBarHeaderText(HeaderText, SubHeaderText, IsOnline, IsLanOnline, IsAwsOnline, IsPinProtected, Pin);
            UpdateDropDownIcon();
            Header?.Children.Add(LayoutHelper.GetSeparatorLine());
        }

        #endregion

        private void SetBarImages()
        {
            SetLanImage();
            SetDeleteIcon();
        }

        private void SetLanImage()
        {
            var image = new Image
            {
                HeightRequest = 73,
                HorizontalOptions = LayoutOptions.Start,
                IsVisible = true,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 45,
                Source = ImageHelper.SOURCE_LAN_GATEWAY
            };
            // Goes in column 1 of the LanGateway grid, between the arrow and the headline.
            HeaderGrid.Children.Add(image, (int)LanGatewayColumn.LanImage, 0);
            Grid.SetRowSpan(image, 2);
        }

        /// <summary>
        /// Returns a horizontal strip of LAN and AWS status images, followed by a lock image only
        /// when isPinProtected is set.
        /// </summary>
        private StackLayout GetStatusImagesStackLayout(bool isLanOnline, bool isAwsOnline, bool isPinProtected = false,
            string pin = "")
        {
            var container = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                MinimumHeightRequest = 30,
                Margin = new Thickness(-10, -5),
                Spacing = 0,
                Padding = new Thickness(0)
            };
            // The pin only chooses the picture: null or empty shows the locked image, any other
            // value the unlocked one. The image is built even when it is not added.
            var pinImage = new Image() { Source = string.IsNullOrEmpty(pin) ? ImageHelper.SOURCE_LOCKED : ImageHelper.SOURCE_UNLOCKED, WidthRequest = 35 };
            var lanImage = new Image() { Source = isLanOnline ? ImageHelper.SOURCE_NETWORK_ONLINE : ImageHelper.SOURCE_NETWORK_OFFLINE, WidthRequest = 40 };
            var awsImage = new Image() { Source = isAwsOnline ? ImageHelper.SOURCE_AWS_ACTIVE : ImageHelper.SOURCE_AWS_INACTIVE, WidthRequest = 40 };
            container.Children.Add(lanImage);
            container.Children.Add(awsImage);

            if (isPinProtected)
                container.Children.Add(pinImage);
            return container;
        }

        private void SetDeleteIcon()
        {
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // Takes the first BarIcons view of type Delete and wraps it in a one-cell grid placed
            // in the DeleteImage column. A Delete icon must be present: otherwise FirstOrDefault
            // gives null and the size assignment throws.
            var image = BarIcons.Where(x => ImageHelper.IsImageFromType(x, ItemType.Delete)).FirstOrDefault();
            image.WidthRequest = 60;
            image.HeightRequest = 50;
            grid.Children.Add(image, 0, 0);
            HeaderGrid.Children.Add(grid, (int)LanGatewayColumn.DeleteImage, 0);
        }

        /// <summary>
        /// Shows the edit and delete images only while an element is selected, without rebuilding
        /// the header. The one exception is a header that was never built, which is built first
        /// with UpdateHeader's defaults.
        /// </summary>
        public void UpdateHeaderIcons(bool isElementSelected = false)
        {
            Core.Interfaces.Utils.Logging.Logger.Write(Level.Info, $"{nameof(DropdownStack)}->{nameof(UpdateHeaderIcons)}: Element selected: {isElementSelected}");
            if (HeaderGrid == null)
            {
                UpdateHeader();
            }
            // Only direct children whose type is exactly Image are checked, so images nested in
            // wrapper grids, such as the LanGateway delete icon, are not reached. Each checked
            // image is expected to have a FileImageSource, since source.File is read directly.
            foreach (var img in HeaderGrid.Children.Where(x => x.GetType() == typeof(Image)))
            {
                var source = ((Image)img).Source as FileImageSource;
                if (source.File.Equals(ImageHelper.GetSource(ItemType.TableEdit)))
                {
                    img.IsVisible = isElementSelected;
                }
                else if (source.File.Equals(ImageHelper.GetSource(ItemType.Delete)))
                {
                    img.IsVisible = isElementSelected;
                }
            }
        }

        /// <summary>
        /// Places the headline in the headline column for the current HeaderType. With an empty
        /// subText, only the bold title is added. Otherwise a small grid stacks the title over the
        /// sub text, and for LanGateway also adds the online state and the status icons.
        /// </summary>
        private void SetBarHeaderText(string text, string subText, bool onlineState = false, bool isLanOnline = false,
            bool isAwsOnline = false, bool isPinProtected = false, string pin = "")
        {
            var label = new Label
            {
                Text = text,
                FontAttributes = FontAttributes.Bold,
                FontSize = HeaderFontSize,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = HeaderTextColor
            };

            if (!string.IsNullOrEmpty(subText))
            {
                if (HeaderType == Headers.SwitchingProgram)
                {
                    var grid = new Grid
                    {
                        RowDefinitions = new RowDefinitionCollection
                        {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto }
                        },
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    // The negative top margin pulls the sub line up toward the title. This line
                    // uses HeaderTextColor, while the LanGateway sub line uses SubHeaderTextColor.
                    var subLabel = new Label
                    {
                        Text = subText,
                        FontAttributes = FontAttributes.None,
                        FontSize = SubHeaderFontSize,
                        HorizontalOptions = LayoutOptions.Start,
                        TextColor = HeaderTextColor,
                        Margin = new Thickness(10, -10, 0, 0),
                    };
                    grid.Children.Add(label, 0, 0);
                    grid.Children.Add(subLabel, 0, 1);
                    HeaderGrid.Children.Add(grid, (int)SwitchingProgramColumn.HeadlineText, 0);
                }
                else
                {
                    // Four rows, in order: title, online or offline text, sub text, and the status
                    // icon strip.
                    var grid = new Grid
                    {
                        RowDefinitions = new RowDefinitionCollection
                        {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto }
                        },
                        RowSpacing = 0,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Margin = new Thickness(10, 0, 0, 0)
                    };
                    // Example: onlineState true gives the translated "online" text in
                    // LanGatewayOnlineColor; false gives "offline" in LanGatewayOfflineColor.
                    var onlineOfflineText = onlineState
                        ? Localisation.Translate("online")
                        : Localisation.Translate("offline");
                    var color = onlineState
                        ? Design.LanGatewayOnlineColor
                        : Design.LanGatewayOfflineColor;
                    var onlineState_label = new Label
                    {
                        Text = onlineOfflineText,
                        FontAttributes = FontAttributes.None,
                        FontSize = SubHeaderFontSize,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        TextColor = color
                    };
                    var subLabel = new Label
                    {
                        Text = subText,
                        FontAttributes = FontAttributes.None,
                        FontSize = SubHeaderFontSize,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        TextColor = SubHeaderTextColor
                    };
                    var container = GetStatusImagesStackLayout(isLanOnline, isAwsOnline, isPinProtected, pin);
                    grid.Children.Add(label, 0, 0);
                    grid.Children.Add(onlineState_label, 0, 1);
                    grid.Children.Add(subLabel, 0, 2);
                    grid.Children.Add(container, 0, 3);
                    HeaderGrid.Children.Add(grid, (int)LanGatewayColumn.HeadlineText, 0);
                }
            }
            else
            {
                // Without sub text there is no status information, even for LanGateway; the title
                // goes straight into the grid.
                if (HeaderType == Headers.SwitchingProgram)
                {
                    HeaderGrid.Children.Add(label, (int)SwitchingProgramColumn.HeadlineText, 0);
                }
                else
                {
                    HeaderGrid.Children.Add(label, (int)LanGatewayColumn.HeadlineText, 0);
                }
            }
        }

        #region "Bar"

        /// <summary>
        /// Null icons leave the bar empty; a non-null IconOrder switches to ordered placement.
        /// </summary>
        public void FillBarImages(List<View> icons)
        {
            if (icons != null)
            {
                if (IconOrder != null)
                {
                    FillBarImagesWithOrder(icons);
                }
                else
                {
                    FillBarImagesWithoutOrder(icons);
                }
            }
        }

        private void FillBarImagesWithOrder(List<View> icons)
        {
            // Fills columns from the last one leftward while walking IconOrder backwards, so the
            // icons stay right-aligned in IconOrder's order. Example: with six columns (three
            // fixed, three for icons) and IconOrder [A, B, C], C goes to 5, B to 4 and A to 3. If
            // no icon matches B, C goes to 5 and A to 4, leaving column 3 empty. Types missing
            // from IconOrder are not shown, and only the first matching icon per type is used.
            var gridIndex = HeaderGrid.ColumnDefinitions.Count - 1;
            for (var i = IconOrder.Count - 1; i >= 0; i--)
            {
                var image = icons.Where(x => ImageHelper.IsImageFromType(x, IconOrder[i])).FirstOrDefault();
                if (image != null)
                {
                    // Unlike the unordered path, the view is added as it is, without
                    // ImageHelper.GetFormatedIcon.
                    HeaderGrid.Children.Add(image, gridIndex--, 0);
                }
            }
        }

        /// <summary>
        /// The icons are reversed in a copy, so the list passed in keeps its stored order, even
        /// when it is BarIcons itself.
        /// </summary>
        private void FillBarImagesWithoutOrder(List<View> icons)
        {
            icons = Enumerable.Reverse(icons).ToList();
            // Same right-to-left filling; after the reversal, the list's first icon lands
            // leftmost. Example: [X, Y] with icon columns 3 and 4 puts Y in 4 and X in 3. Extra
            // icons beyond the icon columns continue into column 2 and below.
            var gridIndex = HeaderGrid.ColumnDefinitions.Count - 1;
            foreach (var icon in icons)
            {
                HeaderGrid.Children.Add(ImageHelper.GetFormatedIcon(icon), gridIndex--, 0);
            }
        }

        /// <summary>
        /// Expanded content shows every BarIcons entry. Collapsed content shows only icons matching
        /// AlwaysVisibleTypes, gathered in the order of that list. Example: collapsed, with
        /// BarIcons [edit, delete] and AlwaysVisibleTypes [Delete], this yields [delete]; without
        /// IconOrder it lands in the rightmost column and the other icon column stays empty. A null
        /// AlwaysVisibleTypes while collapsed leaves icons null, so no icons are shown.
        /// </summary>
        private void UpdateBarImages()
        {
            if (BarIcons == null)
                return;
            List<View> icons = null;
            if (IsContentVisible)
            {
                icons = BarIcons;
            }
            else
            {
                if (AlwaysVisibleTypes != null)
                {
                    icons = new List<View>();
                    // A type listed twice adds its icons twice.
                    foreach (var type in AlwaysVisibleTypes)
                    {
                        var typeIcons =
                            BarIcons.Where(x => ImageHelper.IsImageFromType(x, type))?.ToList();
                        icons.AddRange(typeIcons);
                    }
                }
            }
            FillBarImages(icons);
        }

        #endregion

        #region "Grid"

        /// <summary>
        /// Shared by the container, the header and the initial content layout.
        /// </summary>
        private StackLayout GetDefaultStackLayout()
        {
            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                MinimumHeightRequest = 40,
                Spacing = 0
            };
        }

        /// <summary>
        /// LanGateway gets a fixed five-column grid. SwitchingProgram gets the arrow, the headline
        /// and a star placeholder that takes the free width and pushes the icon columns to the
        /// right edge, plus one Auto column per BarIcons entry.
        /// </summary>
        private Grid GetBarGrid()
        {
            if (HeaderType == Headers.LanGateway)
            {
                return new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = GridLength.Auto },
                    },
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    MinimumHeightRequest = LayoutHelper.GetHeightByDevice(_device, Const.HEADLINE_HEIGHT_LARGE)
                };
            }
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MinimumHeightRequest = LayoutHelper.GetHeightByDevice(_device, Const.HEADLINE_HEIGHT_LARGE)
            };
            // The icon column count comes from BarIcons even when UpdateBarImages later shows only
            // a subset, so collapsed bars keep empty columns.
            if (BarIcons != null)
            {
                foreach (var icon in BarIcons)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                }
            }
            return grid;
        }

        #endregion

        /// <summary>
        /// Tap handler on the arrow. It decides from VisibleStatus, not from Content.IsVisible:
        /// from Complete the content is hidden and the status becomes HeaderOnly, and from
        /// HeaderOnly it returns to Complete. Setting VisibleStatus reapplies visibility, and
        /// UpdateHeader then redraws the arrow and the icon subset for the new state.
        /// </summary>
        private void OpenOrCloseContent(object sender, EventArgs eventArgs)
        {
            Content.IsVisible = !IsContentVisible;
            VisibleStatus = Content.IsVisible ? Visible.Complete : Visible.HeaderOnly;
            UpdateHeader();
        }

        private void UpdateDropDownIcon()
        {
            // Arrow up while the content is shown, arrow down while collapsed. Each rebuild
            // creates a new image with a new tap recognizer, and the old one leaves the header
            // along with the old grid.
            var image = ImageHelper.GetImageWithClickEvent(IsContentVisible ? ArrowUp : ArrowDown, GetDropDownClickEvent());
            image.BackgroundColor = TitleBarBackgroundColor;
            HeaderGrid.Children.Add(ImageHelper.GetFormatedIcon(image), 0, 0);
            if (HeaderType == Headers.LanGateway)
            {
                Grid.SetRowSpan(ImageHelper.GetFormatedIcon(image), 2);
            }
        }

        /// <summary>
        /// Each call returns a new recognizer wired to OpenOrCloseContent.
        /// </summary>
        private TapGestureRecognizer GetDropDownClickEvent()
        {
            var tapEvent = new TapGestureRecognizer();
            tapEvent.Tapped += OpenOrCloseContent;
            return tapEvent;
        }
    }
}
