using System;

namespace GallaVik.Interfaces
{
    /// <summary>
    /// Defined the interface for recordign composer classes that handle
    /// combining multiple audio samples into a single audio output.
    /// </summary>
    internal interface IAudioRecordingComposer
    {
        /// <summary>
        /// File name and path to the generated audio file
        /// </summary>
        string OutputFileName { get; }



        /// <summary>
        /// The input sampling rate in samples per second
        /// </summary>
        int AudioInputSampleRate { get; }

        /// <summary>
        /// The number of channels on the input audio sample.
        /// </summary>
        int AudioInputChannels { get; }

        /// <summary>
        /// The number of bits in an sample.
        /// </summary>
        int AudioInputSampleBits { get; }


        /// <summary>
        /// Starts the capture operation by opening the output file
        /// </summary>
        /// <returns></returns>
        bool InitialiseRecording();

        /// <summary>
        /// Closes the capture operation by closing the output file
        /// </summary>
        /// <returns></returns>
        bool FinishRecording();

        /// <summary>
        /// Called when the audio handler class gets new pcm samples. It is up to the 
        /// implementing composer to do what it wants to the audio samples.
        /// </summary>
        /// <param name="PCMBuffer">The PCM audio samples</param>
        /// <param name="PCMBufferLength">The number of bytes in the PCM Buffer to read</param>
        void AddPCMSample(byte[] PCMBuffer, int PCMBufferLength);

    }
}
