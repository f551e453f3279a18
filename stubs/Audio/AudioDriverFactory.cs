// Stand-in for the platform audio driver (EvnerexWindowsAudio / EvnerexLinuxAudio) that
// JalviLix.AudioManager loads by file name: the factory type AudioManager looks up.
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using EvnerexAudioRecorderCore.Interfaces;

namespace EvnerexWindowsAudio
{
    /// <summary>
    /// Created by AudioManager through Activator.CreateInstance.
    /// </summary>
    public class AudioDriverFactory : IAudioDriverFactory
    {
        /// <summary>
        /// Assembly.LoadFile puts the driver in a load context of its own, and the program does
        /// not list the driver's own dependencies (Concentus), so they are loaded from the
        /// driver's folder, where they are copied with it.
        /// </summary>
        static AudioDriverFactory()
        {
            Assembly driver = typeof(AudioDriverFactory).Assembly;
            string driverFolder = Path.GetDirectoryName(driver.Location);
            AssemblyLoadContext.GetLoadContext(driver).Resolving += (context, name) =>
            {
                string path = Path.Combine(driverFolder, name.Name + ".dll");
                return File.Exists(path) ? context.LoadFromAssemblyPath(path) : null;
            };
        }

        public IAudioDriver CreateAudioDriverObject(IAudioRecorderLogger logger)
        {
            return new AudioDriver(logger);
        }
    }
}
