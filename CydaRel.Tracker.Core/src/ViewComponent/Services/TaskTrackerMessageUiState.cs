using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CydaRel.Tracker.Core.ViewComponent.Services
{
	/// <summary>
	/// Holds whether a task tracker message is shown and the text of that message.
	/// </summary>
	public sealed class TaskTrackerMessageUiState : INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance, so every view bound to it sees the same notice.
		/// </summary>
		public static readonly TaskTrackerMessageUiState Singleton = new TaskTrackerMessageUiState();

		private bool _isVisible;
		private string _message;

		public event PropertyChangedEventHandler PropertyChanged;

		public bool IsVisible
		{
			get => _isVisible;
			private set
			{
				// Equal values raise no PropertyChanged, so bindings do not refresh for nothing.
				if (_isVisible == value)
				{
					return;
				}

				_isVisible = value;
				OnPropertyChanged();
			}
		}

		public string Message
		{
			get => _message;
			private set
			{
				if (_message == value)
				{
					return;
				}

				_message = value;
				OnPropertyChanged();
			}
		}

		public void Show(string message)
		{
			// A null message is stored as empty text, so bound views never read null while the
			// notice is visible.
			Message = message ?? string.Empty;
			IsVisible = true;
		}

		public void Dismiss()
		{
			// The message text is kept after dismissal and is replaced on the next Show.
			IsVisible = false;
		}

		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
