using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Entities;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;
using Newtonsoft.Json;
using Unity;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// Signs the user in through the user service. A reply naming several companies offers them to pick from; a
    /// reply with the user's context puts it into the in-memory database, which signs the tracker in (the server
    /// service then fetches the configuration, and the main window leaves the sign-in).
    /// </summary>
    public class LoginViewModel : ViewModelBase, ILoginViewModel
    {
        private readonly IUserService _userService;
        private readonly ILoggingManager _loggingManager;
        private readonly IUnityContainer _unityContainer;
        private string _emailId;
        private string _password;
        private string _loginValidationMessage;
        private string _message;

        public LoginViewModel(IInMemoryDb inMemoryDb, IUserService userService, ILoggingManager loggingManager, IUnityContainer unityContainer)
        {
            InMemoryDb = inMemoryDb;
            _userService = userService;
            _loggingManager = loggingManager;
            _unityContainer = unityContainer;
            LoginCommand = new RelayCommand(() => _ = LoginAsync());
            RefreshCommand = new RelayCommand(() => _ = LoginAsync());
            CompaniesList.CollectionChanged += (_, _) => OnPropertyChanged(nameof(IsLoginVisible));
            InMemoryDb.PropertyChanged += (_, args) =>
            {
                // A sign-out empties the form for the next user.
                if (args.PropertyName == nameof(IInMemoryDb.UserContextAppEntity) && InMemoryDb.UserContextAppEntity == null)
                {
                    Password = null;
                    LoginValidationMessage = null;
                    CompaniesList.Clear();
                    InitializeLogin?.Invoke(this, EventArgs.Empty);
                }
            };
        }

        public event EventHandler InitializeLogin;

        public IInMemoryDb InMemoryDb { get; }

        public RelayCommand LoginCommand { get; }

        public RelayCommand RefreshCommand { get; }

        public bool IsLoginVisible => CompaniesList.Count == 0;

        public string EmailId
        {
            get => _emailId;
            set
            {
                _emailId = value;
                OnPropertyChanged(nameof(EmailId));
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public string LoginValidationMessage
        {
            get => _loginValidationMessage;
            set
            {
                _loginValidationMessage = value;
                OnPropertyChanged(nameof(LoginValidationMessage));
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public ObservableCollection<CompanyUiEntity> CompaniesList { get; } = new ObservableCollection<CompanyUiEntity>();

        public void NavigateToForgotPasswordScreen()
        {
            Utilities.TryCatch("Navigating to forgot password", () =>
            {
                _unityContainer.Resolve<ITrackerInteractiveViewModel>().IsForgotPasswordVisible = true;
            });
        }

        public void CompanyLogin(CompanyUiEntity companyUiEntity)
        {
            _ = SignInAsync(() => _userService.LoginWithSelectedCompany(new CompanyLoginCredentialsUiEntity
            {
                UserName = EmailId,
                Password = Password,
                CompanyId = companyUiEntity.CompanyId
            }));
        }

        private Task LoginAsync()
        {
            if (string.IsNullOrWhiteSpace(EmailId) || string.IsNullOrEmpty(Password))
            {
                LoginValidationMessage = "Please enter the email address and the password.";
                return Task.CompletedTask;
            }

            return SignInAsync(() => _userService.GetLoggedInEntityFromServer(new LoginInputUiEntity { UserName = EmailId.Trim(), Password = Password }));
        }

        private async Task SignInAsync(Func<Task<PrivoNorJsonResult>> signIn)
        {
            try
            {
                _loggingManager.Info("User requested to login.");
                IsBusy = true;
                LoginValidationMessage = null;
                var result = await signIn().ConfigureAwait(false);
                if (result == null || !result.Success || result.Data == null)
                {
                    LoginValidationMessage = result?.ApiResponseMessages?.FirstOrDefault()?.Message ?? "Unable to login. Please check your internet connection and try again.";
                    _loggingManager.Warn("Login failed: " + LoginValidationMessage);
                    return;
                }

                var data = JsonConvert.SerializeObject(result.Data);
                if (data.TrimStart().StartsWith("["))
                {
                    // The user belongs to several companies: the form offers them to pick from.
                    CompaniesList.Clear();
                    foreach (var company in JsonConvert.DeserializeObject<List<CompanyUiEntity>>(data))
                    {
                        CompaniesList.Add(company);
                    }

                    return;
                }

                var userContext = JsonConvert.DeserializeObject<UserContextAppEntity>(data);
                _loggingManager.Info($"User {userContext.UserName} logged in.");
                CompaniesList.Clear();
                InMemoryDb.IsUserLogout = false;
                InMemoryDb.UserContextAppEntity = userContext;
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
                LoginValidationMessage = "Unable to login. Please try again.";
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
