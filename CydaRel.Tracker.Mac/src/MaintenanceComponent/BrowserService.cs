/*
 * Answers browser-version queries on macOS without reading any browser: each method logs that the
 * lookup is skipped and returns an empty string. If that log call throws, the exception is logged
 * under the method's name and the method falls back to returning "Not found".
 */
using System;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

namespace CydaRel.Tracker.Mac.MaintenanceComponent
{
    public class BrowserService: IBrowserService
    {
        private readonly ILoggingManager _loggingManager;

        /// <summary>
        /// The logging manager is this class's only dependency, and every method uses it.
        /// </summary>
        public BrowserService(ILoggingManager loggingManager)
        {
            _loggingManager = loggingManager;
        }
        public string GetChromeVersion()
        {
            try
            {
                _loggingManager.Info("Not getting Chrome version because of mac");
                return string.Empty;              
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, "GetChromeVersion", "Utilities");
            }
            // Reached only when the Info call in the try block throws; callers then get "Not
            // found" instead of an empty string.
            _loggingManager.Info("chrome version - Not found");
            return "Not found";
        }

        public string GetFirefoxVersion()
        {
            try
            {
                _loggingManager.Info("Not getting Firefox version because of mac");
                return string.Empty;                
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, "GetFirefoxVersion", "Utilities");
            }
            _loggingManager.Info("firefox version - Not found");
            return "Not found";
        }

        public string GetEdgeVersion()
        {
            try
            {
                _loggingManager.Info("Not getting Edge version because of mac");
                return string.Empty;
                
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, "GetEdgeVersion", "Utilities");
            }
            _loggingManager.Info("edge version - Not found");
            return "Not found";
        }
    }
}
