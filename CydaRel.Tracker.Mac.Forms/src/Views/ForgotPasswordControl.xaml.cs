/*
 * Builds a forgot-password screen in code as three panels (email, one-time password, new password)
 * that share one grid cell, so view-model flags decide which one shows. The constructor builds the
 * whole tree first, then resolves the view model from the Unity container and sets it as
 * BindingContext, which the child bindings inherit. Buttons and the logo bind to view-model
 * commands, while each "Sign in" label calls the view model's sign-in handler directly. Styles and
 * converters come from Application.Current.Resources by key, so those keys must exist before the
 * control is constructed.
 */
using System;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordControl : ContentView, IForgotPasswordControl
    {
        /// <summary>
        /// Set while the panels are built, holding handles to the email and password inputs and
        /// their frames.
        /// </summary>
        private StackLayout EmailAndPasswordStackPanel;
        private Frame EmailBorder;
        private Entry EmailTextBox;
        private Label ExceptionMessage;
        private Frame NewPasswordBorder;
        private Entry NewPasswordBox;
        private Frame ConfirmPasswordBorder;
        private Entry ConfirmPasswordBox;
        /// <summary>
        /// Resolved once in the constructor and then used as both the binding source and the target
        /// of the sign-in tap handler.
        /// </summary>
        private readonly IForgotPasswordViewModel _forgotPasswordViewModel;

        public ForgotPasswordControl()
        {
            InitializeComponent();
            // Resolving after InitializeComponent is fine because the bindings are created with
            // paths only and pick up their source when BindingContext is set on the next line.
            _forgotPasswordViewModel = ApplicationUnityConfig.UnityContainer.Resolve<IForgotPasswordViewModel>();
            BindingContext = _forgotPasswordViewModel;
        }

        /// <summary>
        /// Shared by every label that CreateSignInLabel builds, so a tap on any step's "Sign in"
        /// goes here and calls the view model with no arguments.
        /// </summary>
        private void OnRequestForSigninNavigation(object sender, EventArgs e)
        {
            _forgotPasswordViewModel.UserRequestedToSigninHandler();
        }

        /// <summary>
        /// The grid gets no row or column definitions, so all three panels sit in cell 0,0 on top
        /// of each other, and only their visibility bindings keep them apart.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = Color.Transparent;
            MinimumHeightRequest = 700d;
            MinimumWidthRequest = 700d;

            var rootGrid = new Grid
            {
                Margin = new Thickness(5d),
                BackgroundColor = Color.Transparent
            };

            rootGrid.Children.Add(CreateEmailPanel());
            rootGrid.Children.Add(CreateOtpPanel());
            rootGrid.Children.Add(CreateResetPasswordPanel());

            Content = rootGrid;
        }

        /// <summary>
        /// First step: the user enters an email and requests a code, with input and button locked
        /// while the view model is busy.
        /// </summary>
        private StackLayout CreateEmailPanel()
        {
            var content = new StackLayout { VerticalOptions = LayoutOptions.Center };
            content.Children.Add(CreateLogo());

            EmailAndPasswordStackPanel = new StackLayout { HorizontalOptions = LayoutOptions.Center };
            EmailAndPasswordStackPanel.Children.Add(new Label
            {
                Text = "Enter your email to get OTP",
                Style = GetResource<Style>("PlainLabelInForgotPasswordStyle")
            });

            // The Auto column fits the user icon and the Star column gives the entry the remaining
            // width.
            var emailGrid = new Grid();
            emailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            emailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var userNameImage = new Image
            {
                Source = "UserName.png",
                Style = GetResource<Style>("UserNameImageStyle")
            };
            Grid.SetColumn(userNameImage, 0);
            emailGrid.Children.Add(userNameImage);

            EmailTextBox = new Entry
            {
                Style = GetResource<Style>("EmailEntryStyle"),
                Keyboard = Keyboard.Email
            };
            Grid.SetColumn(EmailTextBox, 1);
            // Entry.Text binds two-way by default in Xamarin.Forms, so typed text is written back
            // to EmailAddress.
            EmailTextBox.SetBinding(Entry.TextProperty, new Binding("EmailAddress"));
            // IsBusy is inverted, so the email box is disabled while a request runs.
            EmailTextBox.SetBinding(VisualElement.IsEnabledProperty, CreateNotBusyBinding());
            emailGrid.Children.Add(EmailTextBox);

            EmailBorder = new Frame
            {
                Style = GetResource<Style>("EmailFrameStyle"),
                Content = emailGrid
            };
            EmailAndPasswordStackPanel.Children.Add(EmailBorder);
            content.Children.Add(EmailAndPasswordStackPanel);

            var generateOtpButton = new Button
            {
                Style = GetResource<Style>("LoginButtonStyle"),
                Text = "Generate OTP"
            };
            generateOtpButton.SetBinding(Button.CommandProperty, new Binding("GenerateOtpCommand"));
            // This button has its own IsBusy-based IsEnabled binding in addition to its command
            // binding.
            generateOtpButton.SetBinding(VisualElement.IsEnabledProperty, CreateNotBusyBinding());
            content.Children.Add(generateOtpButton);

            ExceptionMessage = new Label { Style = GetResource<Style>("LoginValidationLabelStyle") };
            // All three panels show EmailValidationMessage, so one message reports errors for
            // whichever step is visible.
            ExceptionMessage.SetBinding(Label.TextProperty, new Binding("EmailValidationMessage"));
            content.Children.Add(ExceptionMessage);

            content.Children.Add(CreateSignInLabel());

            var panel = CreatePanel(content);
            // The email step shows when IsOtpViewVisible is false, through the inverted
            // converter. It and the OTP panel swap on that one flag, and both hide their content
            // while the reset panel's own flag is set.
            panel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsOtpViewVisible", converter: GetResource<IValueConverter>("InvertedBooleanToVisibilityConverter")));
            // Children[0] is the frame CreatePanel wrapped around the content, so this hides the
            // form while the outer panel's visibility stays tied to IsOtpViewVisible.
            panel.Children[0].SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsResetPasswordVisible", converter: GetResource<IValueConverter>("InvertedBooleanToVisibilityConverter")));
            return panel;
        }

        /// <summary>
        /// Second step: the user types the emailed code and submits it, and the panel is shown
        /// directly by IsOtpViewVisible with no converter.
        /// </summary>
        private StackLayout CreateOtpPanel()
        {
            var content = new StackLayout { VerticalOptions = LayoutOptions.Center };
            content.Children.Add(CreateLogo());

            var otpStackPanel = new StackLayout { HorizontalOptions = LayoutOptions.Center };
            otpStackPanel.Children.Add(new Label
            {
                Text = "OTP sent your email address",
                Style = GetResource<Style>("ForegroudStyledLabelInForgotPasswordStyle")
            });
            otpStackPanel.Children.Add(new Label
            {
                Text = "Enter OTP",
                Style = GetResource<Style>("PlainLabelInForgotPasswordStyle")
            });

            // Unlike the email and password entries, this entry has no IsBusy binding and uses the
            // default keyboard.
            var otpEntry = new Entry
            {
                Style = GetResource<Style>("EmailEntryStyle"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            otpEntry.SetBinding(Entry.TextProperty, new Binding("OneTimePassword"));

            otpStackPanel.Children.Add(new Frame
            {
                Style = GetResource<Style>("EmailFrameStyle"),
                Content = otpEntry
            });
            content.Children.Add(otpStackPanel);

            var submitOtpButton = new Button
            {
                Style = GetResource<Style>("LoginButtonStyle"),
                Text = "Submit OTP"
            };
            submitOtpButton.SetBinding(Button.CommandProperty, new Binding("SubmitOtpCommand"));
            content.Children.Add(submitOtpButton);

            var validationLabel = new Label { Style = GetResource<Style>("LoginValidationLabelStyle") };
            validationLabel.SetBinding(Label.TextProperty, new Binding("EmailValidationMessage"));
            content.Children.Add(validationLabel);

            content.Children.Add(CreateSignInLabel());

            var panel = CreatePanel(content);
            // Example: with IsOtpViewVisible true and IsResetPasswordVisible false, this panel and
            // its frame show and the email panel is hidden.
            panel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOtpViewVisible"));
            panel.Children[0].SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsResetPasswordVisible", converter: GetResource<IValueConverter>("InvertedBooleanToVisibilityConverter")));
            return panel;
        }

        /// <summary>
        /// Last step: the user enters and confirms a new password, and the panel's visibility
        /// depends only on IsResetPasswordVisible.
        /// </summary>
        private StackLayout CreateResetPasswordPanel()
        {
            var content = new StackLayout { VerticalOptions = LayoutOptions.Center };
            content.Children.Add(CreateLogo());

            var passwordStackPanel = new StackLayout { HorizontalOptions = LayoutOptions.Center };

            passwordStackPanel.Children.Add(new Label
            {
                Text = "New Password",
                Style = GetResource<Style>("PasswordLabel")
            });
            // The string names the view-model property the entry writes to, so each box stays in
            // sync with the NewPassword or ConfirmPassword property.
            NewPasswordBox = CreatePasswordEntry("NewPassword");
            NewPasswordBorder = CreatePasswordFrame(NewPasswordBox);
            passwordStackPanel.Children.Add(NewPasswordBorder);

            passwordStackPanel.Children.Add(new Label
            {
                Text = "Confirm Password",
                Style = GetResource<Style>("PasswordLabel")
            });
            ConfirmPasswordBox = CreatePasswordEntry("ConfirmPassword");
            ConfirmPasswordBorder = CreatePasswordFrame(ConfirmPasswordBox);
            passwordStackPanel.Children.Add(ConfirmPasswordBorder);

            content.Children.Add(passwordStackPanel);

            var resetPasswordButton = new Button
            {
                Style = GetResource<Style>("LoginButtonStyle"),
                Text = "Reset Password"
            };
            resetPasswordButton.SetBinding(Button.CommandProperty, new Binding("ResetPasswordCommand"));
            content.Children.Add(resetPasswordButton);

            var validationLabel = new Label
            {
                Margin = new Thickness(10d),
                Style = GetResource<Style>("LoginValidationLabelStyle")
            };
            validationLabel.SetBinding(Label.TextProperty, new Binding("EmailValidationMessage"));
            content.Children.Add(validationLabel);

            var signInLabel = CreateSignInLabel();
            // Only this step's sign-in label is disabled while busy, so navigation away is blocked
            // while a reset is running.
            signInLabel.SetBinding(VisualElement.IsEnabledProperty, CreateNotBusyBinding());
            content.Children.Add(signInLabel);

            var panel = CreatePanel(content);
            // This flag works on its own, apart from IsOtpViewVisible. Example: with both flags
            // true, the OTP panel stays visible but its frame is hidden, so only the reset form
            // shows.
            panel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsResetPasswordVisible"));
            return panel;
        }

        /// <summary>
        /// Wraps content in a styled frame inside a styled stack. The callers depend on that frame
        /// being Children[0] when they bind its visibility.
        /// </summary>
        private StackLayout CreatePanel(View content)
        {
            var panel = new StackLayout { Style = GetResource<Style>("LoginStackPanelStyle") };
            Grid.SetColumn(panel, 0);
            panel.Children.Add(new Frame
            {
                Style = GetResource<Style>("LoginStackPanelFrameStyle"),
                Content = content
            });
            return panel;
        }

        /// <summary>
        /// Builds a new logo on each call because one view can have only one parent, and each panel
        /// needs its own.
        /// </summary>
        private StackLayout CreateLogo()
        {
            var logoImage = new Image
            {
                Source = "btrakicon.png",
                Style = GetResource<Style>("CydaRelLogoImageStyle")
            };
            var logoTap = new TapGestureRecognizer();
            // Tapping the logo runs GoToCydaRelCommand on each step, because every panel builds
            // its own logo.
            logoTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("GoToCydaRelCommand"));
            logoImage.GestureRecognizers.Add(logoTap);

            var logoStackLayout = new StackLayout { Style = GetResource<Style>("CydaRelLogoStackLayoutStyle") };
            logoStackLayout.Children.Add(logoImage);
            return logoStackLayout;
        }

        /// <summary>
        /// Each call creates a new label and a new one-tap recognizer wired to
        /// OnRequestForSigninNavigation.
        /// </summary>
        private Label CreateSignInLabel()
        {
            var signInLabel = new Label
            {
                Text = "Sign in",
                Style = GetResource<Style>("ForgotPasswordToSigninTextBlockStyle")
            };
            var signInTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            signInTap.Tapped += OnRequestForSigninNavigation;
            signInLabel.GestureRecognizers.Add(signInTap);
            return signInLabel;
        }

        /// <summary>
        /// The entry is placed in column 1 so that it lands in the Star column of the grid from
        /// CreatePasswordFrame. IsPassword masks the typed text.
        /// </summary>
        private Entry CreatePasswordEntry(string path)
        {
            var passwordEntry = new Entry
            {
                Style = GetResource<Style>("EmailEntryStyle"),
                Keyboard = Keyboard.Default,
                IsPassword = true
            };
            Grid.SetColumn(passwordEntry, 1);
            passwordEntry.SetBinding(Entry.TextProperty, new Binding(path));
            passwordEntry.SetBinding(VisualElement.IsEnabledProperty, CreateNotBusyBinding());
            return passwordEntry;
        }

        /// <summary>
        /// Three columns: the Auto column holds the lock icon, the Star column holds the entry, and
        /// the last Auto column stays empty here.
        /// </summary>
        private Frame CreatePasswordFrame(Entry passwordEntry)
        {
            var passwordGrid = new Grid();
            passwordGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            passwordGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            passwordGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var passwordImage = new Image
            {
                Source = "Password.png",
                Style = GetResource<Style>("PasswordImageStyle")
            };
            Grid.SetColumn(passwordImage, 0);
            passwordGrid.Children.Add(passwordImage);
            passwordGrid.Children.Add(passwordEntry);

            return new Frame
            {
                Style = GetResource<Style>("EmailFrameStyle"),
                Content = passwordGrid
            };
        }

        /// <summary>
        /// Returns a new Binding on each call so each target gets its own instance. The inverted
        /// IsBusy value gives true, and so enabled, when the view model is idle.
        /// </summary>
        private Binding CreateNotBusyBinding()
        {
            return new Binding("IsBusy", converter: GetResource<IValueConverter>("InvertedBooleanConverter"));
        }

        /// <summary>
        /// Looks up keys only in the application-wide dictionary. If the stored value is not of
        /// type T, the cast throws and construction fails.
        /// </summary>
        private static T GetResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }
    }
}
