/*
 * Decides whether a bound element should show by resolving the in-memory database and the tracking
 * representation view model from the application's Unity container on every conversion; the bound
 * value and parameter are ignored.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;
using Unity;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Converters
{
    public class InMemoryToWorkingVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Get InMemoryDb from Unity container using ApplicationUnityConfig
            // This is a simple value converter, so we need to get the dependency from the container directly
            var inMemoryDb = ApplicationUnityConfig.UnityContainer.Resolve<IInMemoryDb>();
            var trackingRepresentationViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ITrackingRepresentationViewModel>();
            
            if (inMemoryDb != null)
            {
                // True only when no tracking is in progress and the resume options are visible, so
                // paused tracking with resume options shown yields true, while running tracking
                // yields false.
                if (!inMemoryDb.TrackingInProgress && 
                    trackingRepresentationViewModel.AreResumeOptionsVisible)
                {
                    return true;
                }
                return false;
            }
            
            return false;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
