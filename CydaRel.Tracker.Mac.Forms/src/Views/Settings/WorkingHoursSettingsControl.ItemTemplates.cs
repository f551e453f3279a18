using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;
using Xamarin.Forms;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views.Settings
{
    /// <summary>
    /// What InitializeComponent of WorkingHoursSettingsControl (built in code, no .xaml) uses and no
    /// part declares: the constructor, the named lists and the lists' item templates. Every list
    /// shows the same message cell (CreateMessageCell in .MessageCell).
    /// </summary>
    public partial class WorkingHoursSettingsControl
    {
        private ListView TrackingHoursList;
        private ListView WorkingHoursList;
        private ListView LatesList;
        private ListView BreaksList;
        private ListView ExceptionsMessagesList;

        public WorkingHoursSettingsControl()
        {
            InitializeComponent();
            BindingContext = ApplicationUnityConfig.UnityContainer.Resolve<IWorkingHoursViewModel>();
        }

        /// <summary>
        /// Builds one row of a list; root is the control, parentValues the list and the grids around it.
        /// </summary>
        private class MessageItemTemplate
        {
            public WorkingHoursSettingsControl root;
            public object[] parentValues;

            public object LoadDataTemplate()
            {
                return root.CreateMessageCell();
            }
        }

        private class TrackingHoursItemTemplate : MessageItemTemplate
        {
        }

        private class WorkingHoursItemTemplate : MessageItemTemplate
        {
        }

        private class LatesItemTemplate : MessageItemTemplate
        {
        }

        private class BreaksItemTemplate : MessageItemTemplate
        {
        }

        private class ExceptionsItemTemplate : MessageItemTemplate
        {
        }
    }
}
