/*
 * Builds the tracker window's entire visual tree in code: it sets the window chrome and bindings,
 * then stacks every view into one root grid wrapped by two borders. PopulateLayout is the single
 * entry point, and the static helpers below it create small pre-styled pieces that it composes:
 * visibility hosts, bitmaps, bullet lines, action links and exit menus. Nearly every element's
 * visibility is a binding resolved against the DataContext it inherits from the window, so boolean
 * flags on that context decide which views show, and the InvertedBooleanToVisibilityConverter
 * resource supplies the negated cases. Pointer and menu handlers are wired to instance methods of
 * the window passed in. Names are registered into a NameScope that is attached to the window and
 * completed as the last step.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    public partial class TrackerInteractiveControl : Window, ITrackerInteractiveControl, IDisposable
    {
        /// <summary>
        /// Prefix for avares asset URIs. LoadImage appends a bare file name, so "exit.png" resolves
        /// to this folder inside the application assembly's resources.
        /// </summary>
        private const string ImageBasePath = "avares://CydaRel.Tracker.Avalonia/ViewComponent/Resources/Images/";
        /// <summary>
        /// Handlers added with these routes run when the event is raised on the element itself or
        /// bubbles up from a child, but not during tunnelling. AddHandler is called without
        /// handledEventsToo, so events a child has already marked handled never reach them.
        /// </summary>
        private const RoutingStrategies HandlerRoutes = RoutingStrategies.Direct | RoutingStrategies.Bubble;

        /// <summary>
        /// Intended to run once per window. A second call would subscribe Activated, Closing and
        /// every pointer handler again and replace Content with a fresh tree.
        /// </summary>
        private static void PopulateLayout(IServiceProvider serviceProvider, TrackerInteractiveControl window)
        {
            var nameScope = new NameScope();
            // Shared by every negated binding below. The as cast leaves it null when the resource
            // is missing or is not an IValueConverter, and those bindings would then pass the raw
            // flag through uninverted.
            var invertedConverter = window.FindResource("InvertedBooleanToVisibilityConverter") as IValueConverter;

            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.CanResize = false;
            window.Bind(TitleProperty, new Binding("Title"));
            window.SystemDecorations = SystemDecorations.BorderOnly;
            window.Bind(TopmostProperty, new Binding("IsWindowShouldBeDisplayedOnTop") { Mode = BindingMode.OneWay });
            // Requests a transparent window surface, so areas not covered by the bordered content
            // are not painted with an opaque fill. The platform may fall back to a lower level if
            // it cannot provide transparency.
            window.TransparencyLevelHint = new[] { WindowTransparencyLevel.Transparent };
            window.Activated += window.OnWindowActivated;
            // Registered on the window with Bubble, so it sees presses anywhere inside the window
            // that no child handled first.
            window.AddHandler(PointerPressedEvent, window.TrackerInteractiveControl_OnMouseDown, HandlerRoutes);
            window.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
            window.Closing += window.OnWindowClosing;
            // Both the window and MainBorder follow IsAnyViewVisible. With SizeToContent, the
            // window's size tracks only whichever children are currently visible, because hidden
            // elements take no space in layout.
            window.Bind(IsVisibleProperty, new Binding("IsAnyViewVisible") { Mode = BindingMode.OneWay });
            window.SizeToContent = SizeToContent.WidthAndHeight;

            var mainBorder = new Border { Name = "MainBorder" };
            mainBorder.Bind(IsVisibleProperty, new Binding("IsAnyViewVisible"));
            mainBorder.Classes.Add("WindowBorderStyle");
            nameScope.Register("MainBorder", mainBorder);
            window.Content = mainBorder;

            var innerBorder = new Border
            {
                Name = "InnerBorder",
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top
            };
            innerBorder.Classes.Add("WindowBorderStyle");
            nameScope.Register("InnerBorder", innerBorder);
            // Hiding InnerBorder on IsHidden removes all content while the window and MainBorder
            // stay shown as long as IsAnyViewVisible is true.
            innerBorder.Bind(IsVisibleProperty, new Binding("IsHidden") { Converter = invertedConverter });
            mainBorder.Child = innerBorder;

            // No rows or columns are defined, so every child added below shares one cell and
            // overlaps the others. Later children draw above earlier ones and receive hit tests
            // first where they overlap.
            var rootGrid = new Grid();
            innerBorder.Child = rootGrid;

            // The pause-or-resume and read-only hosts hold separate instances of the same control,
            // so each keeps its own state. Which one shows depends only on its own flag; both can show at
            // once if both flags are true.
            rootGrid.Children.Add(CreateHost(new PauseOrResumeControl(), new Binding("IsPauseOrResumeViewVisible")));
            rootGrid.Children.Add(CreateHost(new PauseOrResumeControl(), new Binding("IsReadOnlyViewVisible")));
            rootGrid.Children.Add(CreateHost(new HalfIdleTimeControl(), new Binding("IsHalfIdleTimeVisible")));
            rootGrid.Children.Add(CreateHost(new IdleTimeConfirmationControl(), new Binding("IsIdleFullConfirmationVisible")));
            rootGrid.Children.Add(CreateHost(new SplashControl(), new Binding("IsSplashScreenVisible")));

            var trackerOptionsGrid = new Grid();
            trackerOptionsGrid.Classes.Add("TrackerOptionsGridStyle");
            trackerOptionsGrid.Bind(IsVisibleProperty, new Binding("IsTrackerOptionsVisible"));
            trackerOptionsGrid.Children.Add(new TrackerOptionsControl());
            rootGrid.Children.Add(trackerOptionsGrid);

            rootGrid.Children.Add(CreateHost(new LoginView(), new Binding("IsLoginViewVisible")));
            rootGrid.Children.Add(CreateHost(new BlockAutoUserCreationControl(), new Binding("IsBlockAutoUserCreationVisible")));
            rootGrid.Children.Add(CreateHost(new ForgotPasswordControl(), new Binding("IsForgotPasswordVisible")));

            var internetAlert = new InternetAlertControl();
            // The host's binding is resolved on the host grid, which still inherits the outer
            // DataContext, so it needs the full InternetAlert path. The alert itself is given
            // InternetAlert as its own DataContext on the next line. The alert shows while
            // IsInternetAvailable is false.
            var internetAlertGrid = CreateHost(internetAlert, new Binding("InternetAlert.IsInternetAvailable") { Converter = invertedConverter });
            internetAlert.Bind(DataContextProperty, new Binding("InternetAlert"));
            rootGrid.Children.Add(internetAlertGrid);

            rootGrid.Children.Add(CreateHost(new WorkTimeMatrixControl(), new Binding("IsWorkTimeMatrixVisible")));
            rootGrid.Children.Add(CreateHost(new SubscriptionEnded(), new Binding("IsSubscriptionEnded")));

            var screenShotSettingsPanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(10, 0, 0, 85)
            };
            screenShotSettingsPanel.Bind(IsVisibleProperty, new Binding("IsSyncVisible"));
            screenShotSettingsPanel.Classes.Add("ScreenShotSettingsControlStackPanelStyle");
            rootGrid.Children.Add(screenShotSettingsPanel);

            var minimizeGrid = new Grid();
            // Minimize reacts to pointer release rather than press. It is shown only while
            // IsWindowShouldBeDisplayedOnTop is false, the inverse of the flag that drives
            // Topmost.
            minimizeGrid.AddHandler(PointerReleasedEvent, window.OnMinimizeClicked, HandlerRoutes);
            minimizeGrid.Classes.Add("CloseOptionGridStyle");
            minimizeGrid.Bind(IsVisibleProperty, new Binding("IsWindowShouldBeDisplayedOnTop") { Converter = invertedConverter });
            var minimizeTip = CreateToolTipTextBlock();
            minimizeTip.Text = "Minimize";
            ToolTip.SetTip(minimizeGrid, minimizeTip);
            var closeImage = new Image();
            closeImage.Classes.Add("CloseImageStyle");
            minimizeGrid.Children.Add(closeImage);
            rootGrid.Children.Add(minimizeGrid);

            var logoPanel = new StackPanel
            {
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top
            };
            var logoImage = new Image { Source = LoadImage("btrakicon.png"), Height = 80, Width = 300 };
            logoImage.Classes.Add("CydaRelLogoImageStyle");
            var logoTip = CreateToolTipTextBlock();
            // The logo tooltip's text is bound to AppVersion, so it changes when that property
            // changes.
            logoTip.Bind(TextBlock.TextProperty, new Binding("AppVersion"));
            ToolTip.SetTip(logoImage, logoTip);
            logoPanel.Children.Add(logoImage);
            rootGrid.Children.Add(logoPanel);

            var storePanel = new StackPanel { Orientation = Orientation.Horizontal };
            storePanel.Classes.Add("PlayStoreStackStyle");
            var playStoreText = CreateStoreLinkTextBlock("Google Play");
            // Each store link has its own press handler. The matching popups are added after the
            // link panel, so when their flags are on they draw above the links.
            playStoreText.AddHandler(PointerPressedEvent, window.OnPlayStoreClicked, HandlerRoutes);
            storePanel.Children.Add(playStoreText);
            var appStoreText = CreateStoreLinkTextBlock("App Store");
            appStoreText.Margin = new Thickness(10, 0, 0, 0);
            appStoreText.AddHandler(PointerPressedEvent, window.OnAppStoreClicked, HandlerRoutes);
            storePanel.Children.Add(appStoreText);
            rootGrid.Children.Add(storePanel);

            rootGrid.Children.Add(CreateHost(new PlayStoreLinkPopupControl(), new Binding("IsPlayStorePopupVisible")));
            rootGrid.Children.Add(CreateHost(new AppStoreLinkPopupControl(), new Binding("IsAppStorePopupVisible")));

            var dashboardPanel = new StackPanel();
            // The whole dashboard row disappears while the login view is visible. Each link inside
            // it also has its own flag.
            dashboardPanel.Bind(IsVisibleProperty, new Binding("IsLoginViewVisible") { Converter = invertedConverter });
            dashboardPanel.Classes.Add("MyDashboardStackStyleOld");

            var myDashboardText = new TextBlock { Text = "My Dashboard", Cursor = new Cursor(StandardCursorType.Hand) };
            myDashboardText.Bind(IsVisibleProperty, new Binding("AbilityToViewMyDashBoard"));
            myDashboardText.AddHandler(PointerPressedEvent, window.NavigateToMyDashBoard, HandlerRoutes);
            myDashboardText.Classes.Add("ScreenShotSettingsControlTextBlockStyleOld");
            dashboardPanel.Children.Add(myDashboardText);

            var separatorLabel = new Label();
            // The separator shares AbilityToViewEditTime with the edit-time text, not with the
            // dashboard link, so it appears only when the edit-time link can.
            separatorLabel.Bind(IsVisibleProperty, new Binding("AbilityToViewEditTime"));
            // ToBrush accepts either a brush or a Color resource. For anything else, including a
            // missing key, it returns null and Foreground is set to null.
            separatorLabel.Foreground = ToBrush(window.FindResource("BlackColor"));
            separatorLabel.Content = " | ";
            separatorLabel.Classes.Add("ScreenShotSettingsControlLabelStyleOld");
            dashboardPanel.Children.Add(separatorLabel);

            var editTimeBorder = new Border();
            // The edit-time link is hidden while the read-only view is visible, in addition to its
            // own AbilityToViewEditTime flag.
            editTimeBorder.Bind(IsVisibleProperty, new Binding("IsReadOnlyViewVisible") { Converter = invertedConverter });
            editTimeBorder.Classes.Add("ScreenShotSettingsControlBorderStyleOld");
            var editTimeText = new TextBlock { Text = "Go to edit time", Cursor = new Cursor(StandardCursorType.Hand) };
            editTimeText.Bind(IsVisibleProperty, new Binding("AbilityToViewEditTime"));
            editTimeText.AddHandler(PointerPressedEvent, window.NavigateToEditTime, HandlerRoutes);
            editTimeText.Classes.Add("ScreenShotSettingsControlTextBlockStyleOld");
            editTimeBorder.Child = editTimeText;
            dashboardPanel.Children.Add(editTimeBorder);
            rootGrid.Children.Add(dashboardPanel);

            // The troubleshooting card depends only on IsTroubleshootMessageVisible and sits 120
            // down from the top of the shared cell.
            var troubleshootGrid = new Grid { Margin = new Thickness(0, 120, 0, 0) };
            troubleshootGrid.Bind(IsVisibleProperty, new Binding("IsTroubleshootMessageVisible"));
            var troubleshootBorder = new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(0xFFC0C0C0u),
                Background = new ImmutableSolidColorBrush(0xFFFFFFFFu),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(5),
                MaxWidth = 300,
                MinHeight = 120,
                MaxHeight = 180,
                Padding = new Thickness(10, 10, 0, 10),
                BoxShadow = BoxShadows.Parse("2.12 2.12 15 #4DC0C0C0"),
                Effect = new DropShadowEffect
                {
                    Color = Color.FromUInt32(0xFFC0C0C0u),
                    OffsetX = 2.1,
                    OffsetY = 2.1,
                    Opacity = 0.3,
                    BlurRadius = 15
                }
            };
            troubleshootGrid.Children.Add(troubleshootBorder);

            var troubleshootPanel = new StackPanel();
            troubleshootBorder.Child = troubleshootPanel;

            var attentionPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 18, 7)
            };
            attentionPanel.Children.Add(new Image { Source = LoadImage("Warningicon.png") });
            attentionPanel.Children.Add(new TextBlock
            {
                Text = "Attention",
                Foreground = new ImmutableSolidColorBrush(0xFFFFA500u),
                FontWeight = FontWeight.SemiBold,
                FontSize = 14
            });
            troubleshootPanel.Children.Add(attentionPanel);

            // The margin shifts the close icon 262 to the right and 48 upward from its stacked
            // slot under the attention row, which places it over the top of the card.
            var closePopUpImage = new Image { Height = 18, Margin = new Thickness(262, -48, 0, 0) };
            closePopUpImage.AddHandler(PointerPressedEvent, window.OnCloseTroubleshootMessagePopUp, HandlerRoutes);
            closePopUpImage.Classes.Add("ClosePopUpImageStyle");
            troubleshootPanel.Children.Add(closePopUpImage);

            // CreateBulletLine gives these three rows a bullet sized 10 by 10 and vertically
            // centred beside its text.
            troubleshootPanel.Children.Add(CreateBulletLine("Ensure there is good internet connection"));
            troubleshootPanel.Children.Add(CreateBulletLine("Restart CydaRel and wait for some time"));
            troubleshootPanel.Children.Add(CreateBulletLine("Speak to the administrator"));

            // The email and phone rows are built by hand because each mixes a hint-styled text
            // with a contact-styled text. Their bullets keep the style's own size rather than the
            // 10 by 10 used in CreateBulletLine.
            var emailLine = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
            emailLine.Children.Add(CreateBullet());
            var emailText = new StackPanel { Orientation = Orientation.Horizontal };
            emailText.Children.Add(CreateHintText("Send email to"));
            emailText.Children.Add(CreateContactText("support@helpdesk.example"));
            emailLine.Children.Add(emailText);
            troubleshootPanel.Children.Add(emailLine);

            var phoneLine = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
            phoneLine.Children.Add(CreateBullet());
            var phoneColumn = new StackPanel();
            var phoneText = new StackPanel { Orientation = Orientation.Horizontal };
            phoneText.Children.Add(CreateHintText("Contact phone lines from"));
            phoneText.Children.Add(CreateContactText("helpdesk.example"));
            phoneColumn.Children.Add(phoneText);
            phoneLine.Children.Add(phoneColumn);
            troubleshootPanel.Children.Add(phoneLine);

            // This closing phrase is a separate child of the card, not of the phone row, and is
            // indented 6 from the card's left edge.
            var requestHelpText = CreateHintText("and request for help.");
            requestHelpText.Margin = new Thickness(6, 0, 0, 0);
            troubleshootPanel.Children.Add(requestHelpText);
            rootGrid.Children.Add(troubleshootGrid);

            // Paired with the SubscriptionEnded host: one uses the flag directly and this one uses
            // it inverted, so exactly one of the two shows when the converter resource is present.
            rootGrid.Children.Add(CreateHost(new UserNotificationControl(), new Binding("IsSubscriptionEnded") { Converter = invertedConverter }));

            // Both exit grids share one auto-width column and overlap. The logout variant is keyed
            // to IsExitVisible and the exit-only variant to IsLoginViewVisible; the area shows
            // while either does, so the flags decide which menu is reachable.
            var exitArea = new Grid { VerticalAlignment = VerticalAlignment.Bottom };
            // BoolConverters.Or makes the exit area visible while either flag is true. When both
            // are false, the area collapses regardless of its children.
            exitArea.Bind(IsVisibleProperty, new MultiBinding { Converter = BoolConverters.Or, Bindings = { new Binding("IsExitVisible"), new Binding("IsLoginViewVisible") } });
            exitArea.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            // The logout variant's menu holds Logout then Exit. The variant built after it holds
            // only Exit.
            var exitWithLogoutGrid = CreateExitGrid(window, true);
            exitWithLogoutGrid.Bind(IsVisibleProperty, new Binding("IsExitVisible"));
            exitArea.Children.Add(exitWithLogoutGrid);
            var exitOnlyGrid = CreateExitGrid(window, false);
            exitOnlyGrid.Bind(IsVisibleProperty, new Binding("IsLoginViewVisible"));
            exitArea.Children.Add(exitOnlyGrid);
            rootGrid.Children.Add(exitArea);

            // The label's fixed size and margin place it within the shared cell. Its text comes
            // from a three-level path, so a null anywhere along InMemoryDb.TimeSummaryAppEntity
            // leaves it without a value.
            var usageLabel = new Label
            {
                Height = 15,
                Width = 170,
                FontSize = 12,
                Foreground = new ImmutableSolidColorBrush(0xFF000000u),
                Padding = new Thickness(0),
                Margin = new Thickness(370, -415, 66, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            usageLabel.Classes.Add("UsageTimeHeadingStyle");
            usageLabel.Bind(ContentProperty, new Binding("InMemoryDb.TimeSummaryAppEntity.DisplayTimeSheetDateDisplay"));
            // Hosting it under the inverted IsSubscriptionEnded flag hides the date heading
            // whenever the subscription-ended view is up.
            rootGrid.Children.Add(CreateHost(usageLabel, new Binding("IsSubscriptionEnded") { Converter = invertedConverter }));

            // Added last among the root children, so the sync alert draws above every overlapping
            // element before it.
            var syncAlertBorder = new Border();
            syncAlertBorder.Bind(IsVisibleProperty, new Binding("IsSyncAlertVisible"));
            syncAlertBorder.Classes.Add("SyncMessageAlertBorderStyle");

            var syncMessageGrid = new Grid { Name = "SyncMessageGrid" };
            nameScope.Register("SyncMessageGrid", syncMessageGrid);
            syncAlertBorder.Child = syncMessageGrid;

            var syncMessagePanel = new StackPanel { Orientation = Orientation.Horizontal };
            syncMessageGrid.Children.Add(syncMessagePanel);
            syncMessagePanel.Children.Add(new Image
            {
                Source = LoadImage("alertimage.png"),
                Width = 14,
                Margin = new Thickness(0, 0, 2, 4)
            });

            var syncProblemPanel = new StackPanel { Orientation = Orientation.Horizontal };
            // Each problem row has its own flag. Both rows sit in one horizontal panel, so they
            // can appear side by side.
            syncProblemPanel.Bind(IsVisibleProperty, new Binding("IsSyncProblemVisible"));
            var syncProblemText = new TextBlock { FontSize = 11, Text = "Problem with syncing the information to server." };
            syncProblemText.Classes.Add("SyncMessageAlertTextBlockStyle");
            syncProblemPanel.Children.Add(syncProblemText);
            // The clickable text reads "Fixing...", the same text as the non-clickable twin below
            // it. The two are told apart only by the inverted and direct
            // IsFixingSyncProblem bindings, so exactly one is visible at a time.
            var popUpTextBlock = CreateActionText("Fixing...");
            popUpTextBlock.Name = "popUpTextBlock";
            // The name is registered so the text block can be found by name once the scope is
            // attached to the window.
            nameScope.Register("popUpTextBlock", popUpTextBlock);
            popUpTextBlock.AddHandler(PointerPressedEvent, window.TryToTroubleShootSyncProblem, HandlerRoutes);
            syncProblemPanel.Children.Add(CreateActionBorder(popUpTextBlock, new Binding("IsFixingSyncProblem") { Converter = invertedConverter }));
            syncProblemPanel.Children.Add(CreateActionBorder(CreateActionText("Fixing..."), new Binding("IsFixingSyncProblem")));
            syncMessagePanel.Children.Add(syncProblemPanel);

            var trackingProblemPanel = new StackPanel { Orientation = Orientation.Horizontal };
            trackingProblemPanel.Bind(IsVisibleProperty, new Binding("IsTrackingProblemVisible"));
            var trackingProblemText = new TextBlock { Text = "Problem detected with tracking" };
            trackingProblemText.Classes.Add("SyncMessageAlertTextBlockStyle");
            trackingProblemPanel.Children.Add(trackingProblemText);
            var fixTrackingText = CreateActionText("Fix it");
            fixTrackingText.AddHandler(PointerPressedEvent, window.TryToTroubleShootNotStartedProblem, HandlerRoutes);
            // Same pair pattern as the sync row: the clickable "Fix it" shows while
            // IsFixingTrackingProblem is false, and the passive "Fixing..." shows while it is
            // true.
            trackingProblemPanel.Children.Add(CreateActionBorder(fixTrackingText, new Binding("IsFixingTrackingProblem") { Converter = invertedConverter }));
            trackingProblemPanel.Children.Add(CreateActionBorder(CreateActionText("Fixing..."), new Binding("IsFixingTrackingProblem")));
            syncMessagePanel.Children.Add(trackingProblemPanel);

            rootGrid.Children.Add(syncAlertBorder);

            // Attaching the scope makes every registered name resolvable from the window. Complete
            // is called last, after all Register calls, which marks the scope as finished.
            NameScope.SetNameScope(window, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// Wraps content in a grid whose IsVisible carries the binding. The content's own IsVisible
        /// is left alone, and a hidden host takes the content out of both layout and hit testing.
        /// </summary>
        private static Grid CreateHost(Control content, IBinding isVisible)
        {
            var grid = new Grid();
            grid.Bind(IsVisibleProperty, isVisible);
            grid.Children.Add(content);
            return grid;
        }

        /// <summary>
        /// Builds the avares URI by plain concatenation and decodes a new Bitmap on every call, so
        /// the two exit grids each load exit.png separately. An asset that isn't found makes
        /// AssetLoader.Open throw.
        /// </summary>
        private static Bitmap LoadImage(string fileName)
        {
            return new Bitmap(AssetLoader.Open(new Uri(ImageBasePath + fileName)));
        }

        /// <summary>
        /// Normalises a looked-up resource into a brush. A brush is returned as is, a Color is
        /// wrapped in a new solid brush, and any other value or null yields null.
        /// </summary>
        private static IBrush? ToBrush(object? resource)
        {
            return resource switch
            {
                IBrush brush => brush,
                Color color => new ImmutableSolidColorBrush(color),
                _ => null
            };
        }

        /// <summary>
        /// Shared tooltip look: a fixed 300 maximum width with wrapping, so long text such as a
        /// version string breaks onto more lines instead of widening the tip.
        /// </summary>
        private static TextBlock CreateToolTipTextBlock()
        {
            return new TextBlock
            {
                MaxWidth = 300,
                Foreground = new ImmutableSolidColorBrush(0xFF000000u),
                Background = new ImmutableSolidColorBrush(0xFFFFFFFFu),
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12
            };
        }

        /// <summary>
        /// Each call creates its own Style instance in the text block's local Styles, so the two
        /// store links share no style object. The OfType selector matches the block itself and sets
        /// its normal foreground.
        /// </summary>
        private static TextBlock CreateStoreLinkTextBlock(string text)
        {
            var textBlock = new TextBlock { FontWeight = FontWeight.SemiBold, FontSize = 14, Text = text };

            var style = new Style(x => x.OfType<TextBlock>());
            style.Setters.Add(new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(0xFF2E8B57u)));

            // The nested :pointerover style applies only while the pointer is over the block. It
            // swaps the foreground and shows a hand cursor, then reverts when the pointer leaves.
            var hoverStyle = new Style(x => x.Nesting().Class(":pointerover"));
            hoverStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(0xFF8B0000u)));
            hoverStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold));
            hoverStyle.Setters.Add(new Setter(CursorProperty, new Cursor(StandardCursorType.Hand)));
            style.Children.Add(hoverStyle);

            textBlock.Styles.Add(style);
            return textBlock;
        }

        /// <summary>
        /// Bullet size and fill come entirely from the SyncMessagePopupBulletStyle class unless a
        /// caller overrides them, as CreateBulletLine does.
        /// </summary>
        private static Ellipse CreateBullet()
        {
            var bullet = new Ellipse();
            bullet.Classes.Add("SyncMessagePopupBulletStyle");
            return bullet;
        }

        /// <summary>
        /// Used for every plain line of the troubleshooting card and the sync alert's help text, so
        /// all of them share one style class.
        /// </summary>
        private static TextBlock CreateHintText(string text)
        {
            var textBlock = new TextBlock { Text = text };
            textBlock.Classes.Add("SyncMessageAlertTextBlockTooltipStyle");
            return textBlock;
        }

        /// <summary>
        /// Gives contact details a separate style class from the surrounding hint text so they
        /// render differently within the same row.
        /// </summary>
        private static TextBlock CreateContactText(string text)
        {
            var textBlock = new TextBlock { Text = text };
            textBlock.Classes.Add("SyncMessagePopUpLinksStyle");
            return textBlock;
        }

        /// <summary>
        /// Builds a horizontal row with a spacing of 5. Both the 10 by 10 bullet and the text are
        /// vertically centred, so a taller text keeps the bullet level with it.
        /// </summary>
        private static StackPanel CreateBulletLine(string text)
        {
            var line = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };

            var bullet = CreateBullet();
            bullet.Width = 10;
            bullet.Height = 10;
            bullet.VerticalAlignment = VerticalAlignment.Center;
            line.Children.Add(bullet);

            var textBlock = CreateHintText(text);
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            line.Children.Add(textBlock);

            return line;
        }

        /// <summary>
        /// Every action text in the sync alert uses this one style class, whether or not it has a
        /// press handler attached.
        /// </summary>
        private static TextBlock CreateActionText(string text)
        {
            var textBlock = new TextBlock { Text = text };
            textBlock.Classes.Add("SyncMessageAlertTextBlockLinkStyle");
            return textBlock;
        }

        /// <summary>
        /// Binds visibility on the wrapping border rather than on the child. For each action pair,
        /// the two borders carry the direct and inverted forms of the same flag, so only one child
        /// of each pair shows.
        /// </summary>
        private static Border CreateActionBorder(Control child, IBinding isVisible)
        {
            var border = new Border();
            border.Classes.Add("TroubleshootAlertActionButtonBorderStyle");
            border.Bind(IsVisibleProperty, isVisible);
            border.Child = child;
            return border;
        }

        /// <summary>
        /// Each exit grid gets its own ContextMenu and handler subscription. Only the includeLogout
        /// flag decides whether Logout comes before Exit in the menu.
        /// </summary>
        private static Grid CreateExitGrid(TrackerInteractiveControl window, bool includeLogout)
        {
            var grid = new Grid { HorizontalAlignment = HorizontalAlignment.Left };
            grid.Classes.Add("ExitOptionGridStyle");
            grid.AddHandler(PointerPressedEvent, window.ExitGrid_OnPointerPressed, HandlerRoutes);

            var contextMenu = new ContextMenu { VerticalAlignment = VerticalAlignment.Top };
            if (includeLogout)
            {
                contextMenu.Items.Add(CreateMenuItem("Logout", window.OnLogoutClicked));
            }
            contextMenu.Items.Add(CreateMenuItem("Exit", window.OnExitFromCydaRel));
            grid.ContextMenu = contextMenu;

            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            var exitImage = new Image { Source = LoadImage("exit.png") };
            exitImage.Classes.Add("ExitImageStyle");
            panel.Children.Add(exitImage);
            var exitText = new TextBlock { Text = "Exit" };
            exitText.Classes.Add("ForgotPasswordTextBlockStyle");
            panel.Children.Add(exitText);
            grid.Children.Add(panel);

            return grid;
        }

        /// <summary>
        /// The click handler is attached with the shared Direct and Bubble routes, so it runs when
        /// a menu item raises Click.
        /// </summary>
        private static MenuItem CreateMenuItem(string header, EventHandler<RoutedEventArgs> onClick)
        {
            var menuItem = new MenuItem { Header = header };
            menuItem.AddHandler(MenuItem.ClickEvent, onClick, HandlerRoutes);
            return menuItem;
        }
    }
}
