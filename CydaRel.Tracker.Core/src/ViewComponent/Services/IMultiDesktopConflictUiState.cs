/*
 * Declares observable state for a prompt about another device, shown through an awaitable
 * ShowAsync and ended via Complete.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.ViewComponent.Services
{
    public interface IMultiDesktopConflictUiState : INotifyPropertyChanged
    {
        bool IsVisible { get; }
        string OtherDeviceName { get; }
        Task<bool> ShowAsync(string otherDeviceName);
        void Complete(bool result);
    }
}
