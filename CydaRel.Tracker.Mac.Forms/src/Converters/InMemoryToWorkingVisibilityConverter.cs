/*
 * Decides visibility from application state and ignores the bound value. It resolves the in-memory
 * database and the tracking view model from the Unity container. The element shows only when
 * tracking is stopped and resume options are visible.
 */
using System;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;
using Xamarin.Forms;
namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Converters
{
    public class InMemoryToWorkingVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            var inMemDb = ApplicationUnityConfig.UnityContainer
                .Resolve<IInMemoryDb>();
            var trackingVm = ApplicationUnityConfig.UnityContainer
                .Resolve<ITrackingRepresentationViewModel>();

            // When the database resolves to null, the result is false and the view model is never
            // read.
            if (inMemDb != null)
            {
                // The result is true only when both hold: no tracking is in progress and resume
                // options are shown. Either condition alone gives false.
                if (!inMemDb.TrackingInProgress && trackingVm.AreResumeOptionsVisible)
                    return true;
                else
                    return false;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
