using Avalonia.Controls;
using Avalonia.Data;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    /// <summary>
    /// The splitting of one idle period into parts, shown when the idle alert's split is enabled. Split cuts the part
    /// the alert asks about at the time given and returns to the alert, which then asks about each part in turn (its
    /// Submit records the part as its stretch); Back returns to the alert unsplit. It shares the alert's view model.
    /// </summary>
    public class IdleTimeSplittingControl : UserControl
    {
        public IdleTimeSplittingControl()
        {
            var idleText = new TextBlock { FontSize = 20 };
            idleText.Classes.Add("IdleTimeTextBlockStyle");
            idleText.Bind(TextBlock.TextProperty, new Binding("InMemoryDb.IdleConstructionIdleLogEntity.IdleLogDescription") { Mode = BindingMode.OneWay });

            var splitLabel = new TextBlock { Text = "Split the idle time at (hh:mm):" };
            splitLabel.Classes.Add("WorkDescriptionTextBlockStyle");

            var splitTime = new TextBox { Name = "SplitTimeTextBox", Watermark = "hh:mm" };
            splitTime.Classes.Add("WorkDescriptionTextboxStyle");

            var split = new Button { Content = "Split" };
            split.Classes.Add("IdleTimeConfirmationSubmissionButtonStyle");
            split.Click += (_, _) => ((IdleTimeConfirmationViewModel)DataContext!).SplitIdleTime(splitTime.Text);

            var back = new Button { Content = "< Back" };
            back.Classes.Add("IdleTimeConfirmationSubmissionButtonStyle");
            back.Click += (_, _) =>
            {
                var viewModel = (IdleTimeConfirmationViewModel)DataContext!;
                viewModel.CompleteWorkingValidationMessage = null;
                viewModel.IsIdleSplitScreenEnabled = false;
            };

            var validation = new TextBlock();
            validation.Classes.Add("IdleConfirmationValidationTextBlockStyle");
            validation.Bind(TextBlock.TextProperty, new Binding("CompleteWorkingValidationMessage"));

            Content = new StackPanel { Children = { idleText, splitLabel, splitTime, validation, split, back } };
        }
    }
}
