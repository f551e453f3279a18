/*
 * Contract to initialize a splash view, then activate and deactivate it.
 */
namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

public interface ICydaRelSplashScreen
{
    void Initialize();

    void ActivateView();

    void DeactivateView();
}
