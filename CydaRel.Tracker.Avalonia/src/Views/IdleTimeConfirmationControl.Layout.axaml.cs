/*
 * Builds the idle-time confirmation view in code: a title, a YES/NO choice, a details area with
 * break reason, description, break questions with navigation, submit buttons and a split-sessions
 * link, plus an embedded IdleTimeSplittingControl. Nearly every dynamic part is driven by bindings
 * to DataContext paths, with visibility switched through converters looked up by key. Named
 * controls go into a NameScope that is attached and completed only at the end of
 * InitializeComponent, so lookups by name work only after it has run. CreateBinding and
 * StaticResource resolve converters and brushes, checking local resources before application
 * resources.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views;

public partial class IdleTimeConfirmationControl : UserControl,IIdleTimeConfirmationControl
{
    /// <summary>
    /// Resource keys for the converters. If a key is not found, the `as` cast in CreateBinding
    /// yields null and the binding runs without a converter.
    /// </summary>
    private const string InvertedConverterKey = "InvertedBooleanToVisibilityConverter";
    private const string GreaterThanZeroConverterKey = "GreaterThanZeroToVisibilityConverter";

    /// <summary>
    /// Assigned in InitializeComponent and null until it runs.
    /// </summary>
    internal TextBox SearchTextBox;
    internal ComboBox BreakReason;
    internal TextBox CompleteWorkingTimeDescription;
    internal Button AddCompleteTimeAsWorking;
    /// <summary>
    /// Second submit button, placed under the question navigation; it calls the same handler as
    /// AddCompleteTimeAsWorking but is enabled only while CanSubmit is true.
    /// </summary>
    internal Button AddCompleteTimeAsWorking1;

    /// <summary>
    /// Several elements share a grid cell and rely on opposite bindings to show one at a time:
    /// confirmationPanel and splittingPanel both sit in row 2 of contentGrid, toggled by
    /// IsIdleSplitScreenEnabled directly and inverted; SearchTextBox and BreakReason share column
    /// 1, with BreakReason starting hidden.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        Foreground = StaticResource("WhiteColor") as IBrush;
        Background = StaticResource("TransparentColor") as IBrush;
        MinHeight = 650;
        MinWidth = 650;

        var rootBorder = new Border { Background = new ImmutableSolidColorBrush(0x00FFFFFF) };
        rootBorder.Classes.Add("WindowBorderStyle");
        Content = rootBorder;

        var rootGrid = new Grid
        {
            Margin = new Thickness(5),
            Background = new ImmutableSolidColorBrush(0x00FFFFFF)
        };
        rootBorder.Child = rootGrid;

        var loginPanel = new StackPanel();
        Grid.SetColumn(loginPanel, 0);
        loginPanel.Classes.Add("LoginStackPanelStyle");
        rootGrid.Children.Add(loginPanel);

        var statusBorder = new Border();
        statusBorder.Classes.Add("StatusRepresentationBorderStyle");
        statusBorder.Bind(Border.BorderBrushProperty, CreateBinding("InMemoryDb.CurrentStatusCheckingColor"));
        loginPanel.Children.Add(statusBorder);

        var statusPanel = new StackPanel();
        Grid.SetColumn(statusPanel, 0);
        statusBorder.Child = statusPanel;

        var contentGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto") };
        statusPanel.Children.Add(contentGrid);

        var titleGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("100,*") };
        Grid.SetRow(titleGrid, 0);
        titleGrid.Classes.Add("IdleConfirmationGridStyle");
        contentGrid.Children.Add(titleGrid);

        var titleText = new TextBlock { Text = "Idle Time Alert" };
        Grid.SetColumn(titleText, 0);
        Grid.SetColumnSpan(titleText, 2);
        titleText.Classes.Add("IdleConfirmationQuestionStyle");
        titleGrid.Children.Add(titleText);

        var separator = new Separator();
        Grid.SetRow(separator, 1);
        separator.Classes.Add("IdleConfirmationSeparatorStyle");
        contentGrid.Children.Add(separator);

        var confirmationPanel = new StackPanel();
        Grid.SetRow(confirmationPanel, 2);
        confirmationPanel.Bind(Visual.IsVisibleProperty, CreateBinding("IsIdleSplitScreenEnabled", InvertedConverterKey));
        contentGrid.Children.Add(confirmationPanel);

        var confirmationGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto") };
        confirmationPanel.Children.Add(confirmationGrid);

        var idleTimeGrid = new Grid { RowDefinitions = new RowDefinitions("Auto") };
        Grid.SetRow(idleTimeGrid, 0);
        idleTimeGrid.Classes.Add("IdleConfirmationOptionsGridStyle");
        confirmationGrid.Children.Add(idleTimeGrid);

        var idleTimeText = new TextBlock
        {
            Margin = new Thickness(0, 20, 0, 0),
            FontSize = 20
        };
        Grid.SetRow(idleTimeText, 0);
        Grid.SetColumnSpan(idleTimeText, 2);
        idleTimeText.Classes.Add("IdleTimeTextBlockStyle");
        idleTimeText.Bind(TextBlock.TextProperty, CreateBinding("InMemoryDb.IdleConstructionIdleLogEntity.IdleLogDescription", mode: BindingMode.OneWay));
        idleTimeGrid.Children.Add(idleTimeText);

        var optionsGrid = new Grid { RowDefinitions = new RowDefinitions("60,180") };
        Grid.SetRow(optionsGrid, 1);
        optionsGrid.Classes.Add("WorkingAndNonWorkingOptionsOverallGridStyle");
        optionsGrid.Bind(Visual.IsVisibleProperty, CreateBinding("IsWorkDescriptionVisible", InvertedConverterKey));
        confirmationGrid.Children.Add(optionsGrid);

        var choiceGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
        Grid.SetRow(choiceGrid, 1);
        choiceGrid.Classes.Add("WorkingAndNonWorkingOptionsGridStyle");
        optionsGrid.Children.Add(choiceGrid);

        choiceGrid.Children.Add(CreateChoice(0, "PrimaryHueDarkBrush", WorkingCommandTapped, "YES", "I was working"));
        choiceGrid.Children.Add(CreateChoice(1, "BorderBrushColor", NotWorkingCommandTapped, "NO", "I took a break"));

        var detailsGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto") };
        Grid.SetRow(detailsGrid, 2);
        detailsGrid.Bind(Visual.IsVisibleProperty, CreateBinding("IsWorkDescriptionVisible"));
        detailsGrid.Classes.Add("WorkingAndNonWorkingOptionsOverallGridStyle");
        confirmationGrid.Children.Add(detailsGrid);

        var breakPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 8, 15, 0),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        Grid.SetRow(breakPanel, 0);
        breakPanel.Bind(Visual.IsVisibleProperty, CreateBinding("IsBreakSelected"));
        detailsGrid.Children.Add(breakPanel);

        var breakGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto") };
        breakPanel.Children.Add(breakGrid);

        var awayLabel = new Label { Content = "I was away for  " };
        Grid.SetColumn(awayLabel, 0);
        awayLabel.Classes.Add("BreakOptionsControlLabelStyle");
        breakGrid.Children.Add(awayLabel);

        SearchTextBox = new TextBox
        {
            Name = "SearchTextBox",
            Cursor = new Cursor(StandardCursorType.Hand),
            BorderThickness = new Thickness(1),
            Background = new SolidColorBrush { Color = Color.FromUInt32(0xFFF8F8F8) }
        };
        nameScope.Register("SearchTextBox", SearchTextBox);
        Grid.SetColumn(SearchTextBox, 1);
        SearchTextBox.Classes.Add("BreakOptionDropDownSearch");
        SearchTextBox.AddHandler(InputElement.TappedEvent, new EventHandler<RoutedEventArgs>(TextBox_GotFocus));
        breakGrid.Children.Add(SearchTextBox);

        BreakReason = new ComboBox
        {
            Name = "BreakReason",
            Height = 25,
            FontSize = 12,
            Margin = new Thickness(0),
            Width = 150,
            Cursor = new Cursor(StandardCursorType.Hand),
            IsTextSearchEnabled = false,
            ItemTemplate = CreateIconItemTemplate()
        };
        nameScope.Register("BreakReason", BreakReason);
        Grid.SetColumn(BreakReason, 1);
        BreakReason.AddHandler(Control.LoadedEvent, OnComboBoxLoaded);
        BreakReason.DropDownClosed += OnDropDownClosed;
        BreakReason.DropDownOpened += OnComboBoxOpened;
        BreakReason.AddHandler(InputElement.GotFocusEvent, OnMouseCapturedComboBox);
        BreakReason.AddHandler(SelectingItemsControl.SelectionChangedEvent, OnBreakOptionsSelectionChanged);
        BreakReason.Bind(ItemsControl.ItemsSourceProperty, CreateBinding("BreakReasonsCollection"));
        BreakReason.IsVisible = false;
        breakGrid.Children.Add(BreakReason);

        var describeText = new TextBlock { Text = "Describe your activity in detail:" };
        Grid.SetRow(describeText, 1);
        Grid.SetColumnSpan(describeText, 2);
        describeText.Classes.Add("WorkDescriptionTextBlockStyle");
        detailsGrid.Children.Add(describeText);

        CompleteWorkingTimeDescription = new TextBox { Name = "CompleteWorkingTimeDescription" };
        Grid.SetRow(CompleteWorkingTimeDescription, 2);
        Grid.SetColumnSpan(CompleteWorkingTimeDescription, 2);
        nameScope.Register("CompleteWorkingTimeDescription", CompleteWorkingTimeDescription);
        CompleteWorkingTimeDescription.Classes.Add("WorkDescriptionTextboxStyle");
        CompleteWorkingTimeDescription.AddHandler(TextBox.TextChangedEvent, OnDescriptionChanged);
        CompleteWorkingTimeDescription.Bind(Visual.IsVisibleProperty, CreateBinding("ShowWorkDescription"));
        detailsGrid.Children.Add(CompleteWorkingTimeDescription);

        var questionsGrid = new Grid
        {
            Margin = new Thickness(12, 5, 12, 5),
            RowDefinitions = new RowDefinitions("Auto,Auto")
        };
        Grid.SetRow(questionsGrid, 2);
        questionsGrid.Bind(Visual.IsVisibleProperty, CreateBinding("CurrentBreakQuestions.Count", GreaterThanZeroConverterKey));
        detailsGrid.Children.Add(questionsGrid);

        var optionQuestionGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,160") };
        Grid.SetRow(optionQuestionGrid, 0);
        optionQuestionGrid.Bind(Visual.IsVisibleProperty, CreateBinding("CurrentBreakQuestion.IsDescriptive", InvertedConverterKey));
        questionsGrid.Children.Add(optionQuestionGrid);

        optionQuestionGrid.Children.Add(CreateQuestionText());

        var questionOptions = new ComboBox
        {
            Height = 25,
            Width = 150,
            Cursor = new Cursor(StandardCursorType.Hand),
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            ItemTemplate = CreateTextItemTemplate()
        };
        Grid.SetColumn(questionOptions, 1);
        questionOptions.Bind(SelectingItemsControl.SelectedItemProperty, CreateBinding("CurrentBreakQuestion.SelectedOption", mode: BindingMode.TwoWay));
        questionOptions.Bind(ItemsControl.ItemsSourceProperty, CreateBinding("CurrentBreakQuestion.Options"));
        questionOptions.DropDownClosed += OnDropDownClosed;
        questionOptions.DropDownOpened += OnComboBoxOpened;
        questionOptions.AddHandler(Control.LoadedEvent, OnComboBoxLoaded);
        questionOptions.AddHandler(InputElement.GotFocusEvent, OnMouseCapturedComboBox);
        questionOptions.AddHandler(SelectingItemsControl.SelectionChangedEvent, OnBreakOptionsSelectionChanged);
        optionQuestionGrid.Children.Add(questionOptions);

        var descriptiveQuestionPanel = new StackPanel();
        Grid.SetRow(descriptiveQuestionPanel, 1);
        descriptiveQuestionPanel.Bind(Visual.IsVisibleProperty, CreateBinding("CurrentBreakQuestion.IsDescriptive"));
        questionsGrid.Children.Add(descriptiveQuestionPanel);

        var descriptiveQuestionText = CreateQuestionText();
        descriptiveQuestionText.Margin = new Thickness(5);
        descriptiveQuestionPanel.Children.Add(descriptiveQuestionText);

        var answerBox = new TextBox();
        answerBox.Bind(TextBox.TextProperty, new Binding("CurrentBreakQuestion.Answer")
        {
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        });
        answerBox.Classes.Add("WorkDescriptionTextboxStyleForBreakQuestions");
        descriptiveQuestionPanel.Children.Add(answerBox);

        var validationText = new TextBlock();
        Grid.SetRow(validationText, 3);
        validationText.Bind(TextBlock.TextProperty, CreateBinding("CompleteWorkingValidationMessage", mode: BindingMode.TwoWay));
        validationText.Bind(Visual.IsVisibleProperty, CreateBinding("ShowWorkDescription"));
        validationText.Classes.Add("IdleConfirmationValidationTextBlockStyle");
        detailsGrid.Children.Add(validationText);

        var submitGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,180") };
        Grid.SetRow(submitGrid, 4);
        submitGrid.Bind(Visual.IsVisibleProperty, CreateBinding("ShowWorkDescription"));
        detailsGrid.Children.Add(submitGrid);

        submitGrid.Children.Add(CreateSwitchOptionsPanel());

        AddCompleteTimeAsWorking = new Button
        {
            Name = "AddCompleteTimeAsWorking",
            Content = "Submit"
        };
        Grid.SetColumn(AddCompleteTimeAsWorking, 1);
        nameScope.Register("AddCompleteTimeAsWorking", AddCompleteTimeAsWorking);
        AddCompleteTimeAsWorking.Classes.Add("IdleTimeConfirmationSubmissionButtonStyle");
        AddCompleteTimeAsWorking.AddHandler(InputElement.TappedEvent, OnSubmitAwayTimeTimeCommand);
        AddCompleteTimeAsWorking.Bind(Visual.IsVisibleProperty, CreateBinding("ShowWorkDescription"));
        submitGrid.Children.Add(AddCompleteTimeAsWorking);

        var navigationPanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(5)
        };
        Grid.SetRow(navigationPanel, 4);
        detailsGrid.Children.Add(navigationPanel);

        var navigationGrid = new Grid
        {
            Margin = new Thickness(5),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto")
        };
        navigationGrid.Bind(Visual.IsVisibleProperty, CreateBinding("CurrentBreakQuestions.Count", GreaterThanZeroConverterKey));
        navigationPanel.Children.Add(navigationGrid);

        var navigationButtonsGrid = new Grid
        {
            Margin = new Thickness(0, 10, 0, 10),
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
        };
        Grid.SetRow(navigationButtonsGrid, 0);
        navigationGrid.Children.Add(navigationButtonsGrid);

        navigationButtonsGrid.Children.Add(CreateNavigationButton("Previous", 0, "PreviousQuestionCommand", "IsFirstQuestion"));

        var nextButton = CreateNavigationButton("Next", 2, "NextQuestionCommand", "IsLastQuestion");
        nextButton.Bind(InputElement.IsEnabledProperty, new Binding());
        navigationButtonsGrid.Children.Add(nextButton);

        var questionSubmitGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        Grid.SetRow(questionSubmitGrid, 1);
        navigationGrid.Children.Add(questionSubmitGrid);

        var questionSwitchPanel = CreateSwitchOptionsPanel();
        Grid.SetColumnSpan(questionSwitchPanel, 1);
        questionSubmitGrid.Children.Add(questionSwitchPanel);

        AddCompleteTimeAsWorking1 = new Button
        {
            Name = "AddCompleteTimeAsWorking1",
            Content = "Submit"
        };
        Grid.SetColumn(AddCompleteTimeAsWorking1, 2);
        AddCompleteTimeAsWorking1.Bind(InputElement.IsEnabledProperty, CreateBinding("CanSubmit"));
        nameScope.Register("AddCompleteTimeAsWorking1", AddCompleteTimeAsWorking1);
        AddCompleteTimeAsWorking1.AddHandler(InputElement.TappedEvent, OnSubmitAwayTimeTimeCommand);
        AddCompleteTimeAsWorking1.Classes.Add("IdleTimeConfirmationSubmissionButtonStyle");
        questionSubmitGrid.Children.Add(AddCompleteTimeAsWorking1);

        var questionValidationPanel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
        Grid.SetRow(questionValidationPanel, 2);
        navigationGrid.Children.Add(questionValidationPanel);

        var questionValidationText = new TextBlock();
        questionValidationText.Bind(TextBlock.TextProperty, CreateBinding("CompleteWorkingValidationMessage", mode: BindingMode.TwoWay));
        questionValidationText.Classes.Add("IdleConfirmationValidationTextBlockStyle");
        questionValidationPanel.Children.Add(questionValidationText);

        var splitPanel = new StackPanel { Margin = new Thickness(0, 0, 10, 0) };
        Grid.SetRow(splitPanel, 5);
        detailsGrid.Children.Add(splitPanel);

        var splitGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
        splitPanel.Children.Add(splitGrid);

        var splitText = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Cursor = new Cursor(StandardCursorType.Hand),
            Text = "Split Idle Sessions >"
        };
        Grid.SetColumn(splitText, 1);
        Grid.SetColumnSpan(splitText, 2);
        splitText.Bind(Visual.IsVisibleProperty, CreateBinding("CanSplitIdleTime"));
        splitText.Classes.Add("SyncNowTextBlockStyle");
        splitText.AddHandler(InputElement.TappedEvent, OnEnableIdleSplitScreenCommand);
        splitGrid.Children.Add(splitText);

        var splittingPanel = new StackPanel();
        Grid.SetRow(splittingPanel, 2);
        splittingPanel.Bind(Visual.IsVisibleProperty, CreateBinding("IsIdleSplitScreenEnabled"));
        contentGrid.Children.Add(splittingPanel);

        splittingPanel.Children.Add(new IdleTimeSplittingControl());

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Builds one tappable answer card; column 0 or 1 places it left or right in choiceGrid.
    /// </summary>
    private Border CreateChoice(int column, string backgroundKey, EventHandler<TappedEventArgs> tapped, string answer, string description)
    {
        var border = new Border();
        Grid.SetColumn(border, column);
        border.Classes.Add("WorkingAndNonWorkingBorderStyle");

        var grid = new Grid
        {
            Cursor = new Cursor(StandardCursorType.Hand),
            Background = StaticResource(backgroundKey) as IBrush,
            RowDefinitions = new RowDefinitions("110,*")
        };
        // The handler is on the grid so that a tap anywhere on the card counts, not just on the
        // text.
        grid.AddHandler(InputElement.TappedEvent, tapped);

        // Resets the margin to 0 so the card has a resting state to return to when the pointer
        // leaves.
        grid.Styles.Add(new Style(x => x.OfType<Grid>())
        {
            Setters = { new Setter(Layoutable.MarginProperty, new Thickness(0)) }
        });

        // On hover the margin animates from 0 to -5 over 250 ms, growing the card 5 px outward on
        // each side.
        var hoverStyle = new Style(x => x.OfType<Grid>().Class(":pointerover"));
        hoverStyle.Animations.Add(new Animation
        {
            Duration = TimeSpan.FromMilliseconds(250),
            Easing = Easing.Parse("0,0,0.1,1"),
            Children =
            {
                new KeyFrame
                {
                    Cue = new Cue(0d),
                    Setters = { new Setter(Layoutable.MarginProperty, new Thickness(0)) }
                },
                new KeyFrame
                {
                    Cue = new Cue(1d),
                    Setters = { new Setter(Layoutable.MarginProperty, new Thickness(-5)) }
                }
            }
        });
        // Holds the -5 margin after the animation ends, for as long as the pointer stays over the
        // card.
        hoverStyle.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(-5)));
        grid.Styles.Add(hoverStyle);

        border.Child = grid;

        var answerText = new TextBlock
        {
            Text = answer,
            Margin = new Thickness(0, 15, 0, 0),
            FontSize = 70,
            FontWeight = FontWeight.SemiBold
        };
        Grid.SetRow(answerText, 0);
        answerText.Classes.Add("WorkingAndNonWorkingTextBlockStyle");
        grid.Children.Add(answerText);

        var descriptionText = new TextBlock
        {
            FontSize = 20,
            Text = description
        };
        Grid.SetRow(descriptionText, 1);
        Grid.SetColumnSpan(descriptionText, 2);
        descriptionText.Classes.Add("WorkingAndNonWorkingTextBlockStyle");
        grid.Children.Add(descriptionText);

        return border;
    }

    /// <summary>
    /// The MultiBinding formats number and question, e.g. 3 and "Where?" give "Q3. Where?". Called
    /// twice, once for option questions and once for descriptive ones.
    /// </summary>
    private TextBlock CreateQuestionText()
    {
        var questionText = new TextBlock
        {
            Foreground = new ImmutableSolidColorBrush(0xFF000000),
            FontSize = 15,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        };
        Grid.SetColumn(questionText, 0);
        questionText.Bind(TextBlock.TextProperty, new MultiBinding
        {
            StringFormat = "Q{0}. {1}",
            Bindings =
            {
                new Binding("CurrentQuestionNumber"),
                new Binding("CurrentBreakQuestion.Question")
            }
        });
        return questionText;
    }

    /// <summary>
    /// It is built twice for the same reason. Only one link shows at a time, the opposite of the
    /// current IsUserClickedYes choice.
    /// </summary>
    private StackPanel CreateSwitchOptionsPanel()
    {
        // The whole panel is hidden while HideSwitchOptions is true.
        var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Left };
        Grid.SetColumn(panel, 0);
        panel.Bind(Visual.IsVisibleProperty, CreateBinding("HideSwitchOptions", InvertedConverterKey));

        var notWorkingText = new TextBlock
        {
            Cursor = new Cursor(StandardCursorType.Hand),
            Text = "No, I was not working"
        };
        // Shown after YES, so the user can switch to NO; workingText below is the mirror case.
        notWorkingText.Bind(Visual.IsVisibleProperty, CreateBinding("IsUserClickedYes"));
        notWorkingText.Classes.Add("SyncNowTextBlockStyle");
        notWorkingText.AddHandler(InputElement.TappedEvent, NotWorkingCommandTapped);
        panel.Children.Add(notWorkingText);

        var workingText = new TextBlock
        {
            Cursor = new Cursor(StandardCursorType.Hand),
            Text = "Yes, I was working"
        };
        workingText.Bind(Visual.IsVisibleProperty, CreateBinding("IsUserClickedYes", InvertedConverterKey));
        workingText.Classes.Add("SyncNowTextBlockStyle");
        workingText.AddHandler(InputElement.TappedEvent, WorkingCommandTapped);
        panel.Children.Add(workingText);

        return panel;
    }

    /// <summary>
    /// The button runs the command at commandPath and hides while hiddenWhenPath is true, e.g.
    /// Previous on the first question.
    /// </summary>
    private Button CreateNavigationButton(string content, int column, string commandPath, string hiddenWhenPath)
    {
        var button = new Button
        {
            Content = content,
            Margin = new Thickness(5, 0, 5, 0),
            Background = new ImmutableSolidColorBrush(0xFF4CB2B2),
            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        Grid.SetColumn(button, column);
        button.Bind(Button.CommandProperty, CreateBinding(commandPath));
        button.Bind(Visual.IsVisibleProperty, CreateBinding(hiddenWhenPath, InvertedConverterKey));
        button.Classes.Add("WorkMatrixViolationButtonStyle");
        return button;
    }

    /// <summary>
    /// BindingMode.Default leaves the target property's own default mode in effect.
    /// </summary>
    private Binding CreateBinding(string path, string? converterKey = null, BindingMode mode = BindingMode.Default)
    {
        var binding = new Binding(path) { Mode = mode };
        if (converterKey != null)
        {
            binding.Converter = StaticResource(converterKey) as IValueConverter;
        }
        return binding;
    }

    /// <summary>
    /// Searches this control's resource lookup first, then the application; returns null when
    /// neither holds the key or no Application exists, and callers turn a wrongly typed value into
    /// null with `as`.
    /// </summary>
    private object? StaticResource(string key)
    {
        if (this.TryFindResource(key, out var value))
        {
            return value;
        }
        return Application.Current?.FindResource(key);
    }
}
