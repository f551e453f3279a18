using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Common;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

/// <summary>
/// The sign-in form (and the company choice when the user belongs to several).
/// </summary>
public interface ILoginViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Raised when the sign-in form starts again empty (after a sign-out).
    /// </summary>
    event EventHandler InitializeLogin;

    IInMemoryDb InMemoryDb { get; }

    /// <summary>
    /// True while the form is shown, false while the user picks one of CompaniesList.
    /// </summary>
    bool IsLoginVisible { get; }

    bool IsBusy { get; set; }

    string EmailId { get; set; }

    string Password { get; set; }

    string LoginValidationMessage { get; set; }

    /// <summary>
    /// The server's message while the automatic creation of the user's account is blocked.
    /// </summary>
    string Message { get; set; }

    ObservableCollection<CompanyUiEntity> CompaniesList { get; }

    RelayCommand LoginCommand { get; }

    RelayCommand RefreshCommand { get; }

    RelayCommand GoToCydaRelCommand { get; set; }

    void NavigateToForgotPasswordScreen();

    void CompanyLogin(CompanyUiEntity companyUiEntity);
}
