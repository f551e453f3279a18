/*
 * Contract turning a value plus a parameter, both untyped objects, into a string.
 */
namespace CydaRel.Tracker.Core.ViewComponent.Interfaces;

public interface ICoreValueConverter
{
    string Convert(object value, object parameter);
}
