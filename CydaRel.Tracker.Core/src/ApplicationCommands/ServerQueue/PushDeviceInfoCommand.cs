/*
 * Sends a device-info payload to the server through the API wrapper and records whether the server
 * reported success. Execute checks that Payload is a DeviceInfoModel, passes it to
 * PushDeviceInfoToServer, and stores the boolean result in IsSuccessful, logging failures instead
 * of throwing them.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.ServerComponent.Entities;
using Unity;

namespace CydaRel.Tracker.Core.ApplicationCommands.ServerQueue
{
    public class PushDeviceInfoCommand : CydaRelCommandBase
    {
        private readonly ILoggingManager _loggingManager;
        private readonly IApiWrapper _apiWrapper;
        public PushDeviceInfoCommand(IUnityContainer unityContainer,
            ILoggingManager loggingManager,
            IApiWrapper apiWrapper) : base(unityContainer)
        {
            _loggingManager = loggingManager;
            _apiWrapper = apiWrapper;
            // Fixed code that identifies this kind of command; it is set here rather than passed
            // in by the caller.
            ShortCode = "PUSH_DEVICE_INFO";
        }
        public override async Task Execute()
        {
            try
            {
                _loggingManager.Enter("PushDeviceInfoCommand Execute");
                // A null payload or one of any other type ends the run early and leaves
                // IsSuccessful unchanged.
                if (!(Payload is DeviceInfoModel currentDeviceInfo))
                {
                    _loggingManager.Error($"Invalid call into Push Device Info Command for {Description}. Payload is {Payload}");
                    _loggingManager.Exit("PushDeviceInfoCommand Execute");
                    return;
                }
                bool success = await PushDeviceInfoToServer(currentDeviceInfo).ConfigureAwait(false);
                IsSuccessful = success;
            }
            catch (Exception ex)
            {
                // Exceptions from the upload or from JSON parsing stop here, so IsSuccessful keeps
                // its earlier value and the caller sees no exception.
                _loggingManager.Error(ex);
            }
            finally
            {
                _loggingManager.Exit("PushDeviceInfoCommand Execute");
            }
        }

        private async Task<bool> PushDeviceInfoToServer(DeviceInfoModel currentDeviceInfo)
        {
            _loggingManager.Enter("PushDeviceInfoCommand PushDeviceInfoToServer");
            string currentActivityRelatedResult = await _apiWrapper.UploadInfoToServer(currentDeviceInfo)
                .ConfigureAwait(false);
            _loggingManager.Info("CheckAndPushDeviceDetailsToServer => Activity Publish Response From Server: " +
                                 currentActivityRelatedResult);
            // A null response counts as failure and is not parsed.
            if (currentActivityRelatedResult != null)
            {
                var currentActivityRelatedResultModel =
                    JsonConvert.DeserializeObject<PrivoNorJsonResult>(currentActivityRelatedResult);
                // A body that parses to null, such as the JSON literal null, yields false, as does
                // a Success value other than true.
                if (currentActivityRelatedResultModel?.Success == true)
                {
                    _loggingManager.Exit("PushDeviceInfoCommand PushDeviceInfoToServer");
                    return true;
                }
            }
            _loggingManager.Exit("PushDeviceInfoCommand PushDeviceInfoToServer");
            return false;
        }
    }
}
