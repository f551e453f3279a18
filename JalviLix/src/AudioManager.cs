using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using EvnerexAudioRecorderCore.Interfaces;

namespace JalviLix
{
    /// <summary>
    /// Singleton class that manages access to the AudioDriver.
    /// The platform audio driver is not a dependency of this library,
    /// so it is loaded dynamically
    /// </summary>
    public class AudioManager : IAudioManager
    {
        private const string WINDOWS_AUDIO_DRIVER_32 = "EvnerexWindowsAudio_x86r.dll";
        private const string WINDOWS_AUDIO_DRIVER_64 = "EvnerexWindowsAudio_x64r.dll";
        private const string MAC_AUDIO_DRIVER = "EvnerexMacAudio.dylib";
        private const string LINUX_AUDIO_DRIVER = "EvnerexLinuxAudio.o";

        /// <summary>
        /// Static instance that can be used through out the library
        /// </summary>
        private static readonly AudioManager _Instance = new AudioManager();

        // Is the AutoManager object Initialised
        private bool _Initialised = false;
        public IAudioDriver AudioDriver => _AudioDriver;
        public bool IsInitialised => _Initialised;
        // Reference to _AudioDriver We have to be raw to avoid dependency on interop dlls
        private IAudioDriver _AudioDriver = null;
        // Reference to _AudioDriverFactory We have to be raw to avoid dependency on interop dlls
        private IAudioDriverFactory _AudioDriverFactory = null;
        public IAudioRecorderLogger Logger { get => _logger; }

        // Reference to AudioLoggerProxy
        private readonly IAudioRecorderLogger _logger;

        /// <summary>
        /// Private constructor as this is only meant to be instantiated via its 
        /// AudioManagerInstance Factory method
        /// </summary>
        private AudioManager()
        {
            // Created once here and never replaced, so the driver and callers always hold the same
            // proxy instance.
            _logger = new AudioLoggerProxy();
        }

        /// <summary>
        /// Initialise the AutoManager instance
        /// </summary>
        /// <param name="logger">Logging Interface (To provide Logging)</param>
        /// <returns>True if successfully intialised, else False</returns>
        public bool Initialise(IAudioRecorderLogger logger)
        {
            ((AudioLoggerProxy)_logger).Logger = logger;

            // Loading happens at most once; later calls only replace the log target and report the
            // stored result, but after a failure the next call tries loading again.
            if (!_Initialised)
            {
                try
                {
                    _logger.Info("Initialising Audio Manager");
                    // Load Platform Capture library
                    if (LoadPlatformAudioLibrary())
                        _Initialised = true;
                }
                catch (Exception ex)
                {
                    // This uses the caller's logger directly, so a null logger here raises a
                    // second exception from inside the catch.
                    logger.Error("Exception occured initialising AutoManager", ex);
                    _Initialised = false;
                }
            }
            return _Initialised;
        }

        private string GetPlatformBasePath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        private bool LoadPlatformAudioLibrary()
        {
            string platformDll = string.Empty;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Did this so that mistakes in build scripts are immediately obvious
                if (!Environment.Is64BitProcess)
                {
                    platformDll = WINDOWS_AUDIO_DRIVER_32;
                }
                else
                {
                    platformDll = WINDOWS_AUDIO_DRIVER_64;
                }
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                platformDll = MAC_AUDIO_DRIVER;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                platformDll = LINUX_AUDIO_DRIVER;
            }
            // An empty name means the operating system is not Windows, macOS or Linux, so nothing
            // is loaded and false is returned.
            if (!string.IsNullOrEmpty(platformDll))
            {
                string dllName = Path.Combine(GetPlatformBasePath(), platformDll);
                try
                {
                    _logger.Info("Loading Audio Driver " + dllName);
                    // LoadFile needs an absolute path, which is why the file name is combined with
                    // the application base directory first.
                    Assembly obj = Assembly.LoadFile(dllName);
                    if (obj != null)
                    {
                        // The type name is the same for every platform, so the Mac and Linux
                        // driver files must also expose this Windows-named factory type or loading
                        // returns false.
                        var audiofactoryType = obj.GetType("EvnerexWindowsAudio.AudioDriverFactory", false);
                        if (audiofactoryType != null)
                        {
                            _AudioDriverFactory = (IAudioDriverFactory)Activator.CreateInstance(audiofactoryType);
                            if (_AudioDriverFactory != null)
                            {
                                // The driver receives the proxy rather than the caller's logger,
                                // so later Initialise calls that swap the target still reach the
                                // driver.
                                _AudioDriver = _AudioDriverFactory.CreateAudioDriverObject(Logger);
                                return true;
                            }
                        }
                        else
                        {
                            // A missing factory type is logged, but a file that fails to load ends
                            // up in the catch below.
                            _logger.Error("Failed to get reference to Audio Driver", null);
                        }
                    }

                }
                catch (Exception ex)
                {
                    _logger.Error("Error loading AudioDriver " + platformDll, ex);
                }
            }
            else
            {
                _logger.Info("Unable to load AudioDriver for platform " + RuntimeInformation.OSDescription);
            }

            // Reached on every failure path, leaving AudioDriver null.
            return false;
        }

        /// <summary>
        /// Static instance that can be used through out the library
        /// </summary>
        /// <returns>AutoManager Instance started</returns>
        public static IAudioManager AudioManagerInstance()
        {
            return _Instance;
        }
    }
}
