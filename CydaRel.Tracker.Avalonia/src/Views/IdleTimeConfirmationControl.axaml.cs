using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    public partial class IdleTimeConfirmationControl : UserControl, IIdleTimeConfirmationControl
    {
    }
}
