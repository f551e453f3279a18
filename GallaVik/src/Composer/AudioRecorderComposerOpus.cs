using JalviLix;
using EvnerexAudioRecorderCore.Interfaces;
using EvnerexAudioRecorderCore.OggWriter;
using GallaVik.Interfaces;
using System;


namespace GallaVik.Composer
{

    /// <summary>
    /// OggOpus Specific implementation of IAudioRecordingComposer interface for combining multiple
    /// audio sample frames into an ogg opus file
    /// </summary>
    internal class AudioRecorderComposerOpus : IAudioRecordingComposer, IDisposable
    {
        /// <summary>
        /// Encodes interleaved PCM audio into fixed-length Opus frames and writes them to an Ogg
        /// stream on the output pipe.
        /// </summary>
        private IVideoRecordingPipe _outputpipe;
        private IVideoRecordingLogger _logger;

        private int _audioInputSampleRate;
        private int _audioInputChannels;
        private int _audioInputSampleBits;
        private int _audioBytesPerSample;

        private OggOpusFileWriter _oggOpusWriter;

        private IOpusEncoder _opusEncoder;
        private bool disposedValue;

        private byte[] _overflow;
        private int _audioOpusTargetFrameMs;

        /// <summary>
        /// Encoded packets must fit in this many bytes. The length is cast to a byte when it is
        /// passed to the Ogg writer, and 254 fits in one byte.
        /// </summary>
        private const int OpusPacketMaxLength = 254;

        /// <summary>
        /// File name and path to the generated audio file
        /// </summary>
        public string OutputFileName
        {
            get
            {
                if (_outputpipe != null)
                {
                    return _outputpipe.OutputFileName;
                }
                return string.Empty;
            }

        }

        /// <summary>
        /// constructs a new AudioRecorderComposerOpus instance.
        /// </summary>
        /// <param name="OutputPipe">Defines where the Audio Recording data is output to.</param>
        /// <param name="InputSampleRate">The number of input samples per second on the audio file.</param>
        /// <param name="InputSampleChannels">The number of channels on the audio input in the audio file.</param>
        /// <param name="InputSampleBits">The number of bits for each sample in the audio file.</param>
        /// <param name="OpusTargetFrameMs">The number of MS of audio to encode in eacg Opus frame. Valid values are 20, 10 or 5</param>
        /// <param name="logger">The logger class to receieve diagnostic information about progress of audio file capture</param>
        public AudioRecorderComposerOpus(IVideoRecordingPipe OutputPipe, int InputSampleRate, int InputSampleChannels, int InputSampleBits, int OpusTargetFrameMs, IVideoRecordingLogger logger)
        {
            _outputpipe = OutputPipe;
            _logger = logger;
            _audioInputSampleRate = InputSampleRate;
            _audioInputChannels = InputSampleChannels;
            _audioInputSampleBits = InputSampleBits;
            _audioOpusTargetFrameMs = OpusTargetFrameMs;

            // calc bytes per sample;
            if (InputSampleBits == 16)
            {
                _audioBytesPerSample = 2;
            }
            else if (InputSampleBits == 32)
            {
                _audioBytesPerSample = 4;
            }
            else
                throw new ArgumentException("Valid values are 16 or 32", "InputSampleBits");

            //Initialise the audio format to opus

            if (!AudioManager.AudioManagerInstance().IsInitialised)
            {
                throw new NullReferenceException("Audio Manager is not initialised!!");
            }

            // The encoder is created in the constructor, but the Ogg writer is only created in
            // InitialiseRecording. AddPCMSample therefore needs InitialiseRecording to have
            // succeeded first.
            _opusEncoder = AudioManager.AudioManagerInstance().AudioDriver.CreateOpusEncoder(OpusApplicationType.Application_VoIP, _audioInputSampleRate, _audioInputChannels);


        
        }


        public int AudioInputSampleRate
        {
            get => this._audioInputSampleRate;
        }

        
        public int AudioInputChannels
        {
            get => this._audioInputChannels;
        }

        
        public int AudioInputSampleBits 
        { 
            get => this._audioInputSampleBits; 
        }


        public void AddPCMSample(byte[] PCMBuffer, int PCMBufferLength)
        {
            // For example, 16000 Hz, 16 bits, 2 channels and 20 ms give 64 bytes per ms × 20 =
            // 1280 bytes per Opus frame.
            int targetFrameSizeBytes = CalcPCMBytesPerOpusFrameSampleMs();

            if (_overflow != null && _overflow.Length > 0)
            {
                byte[] combined = new byte[_overflow.Length + PCMBufferLength];
                Array.Copy(_overflow, 0, combined, 0, _overflow.Length);
                Array.Copy(PCMBuffer, 0, combined, _overflow.Length, PCMBufferLength);
                PCMBuffer = combined;
                PCMBufferLength = combined.Length;
            }

            // how many frames can we fit in the buffer.
            int frameCount = PCMBufferLength / targetFrameSizeBytes;

            // These buffers are reused for every frame in this call. Each packet is written out
            // before the next Encode overwrites it.
            byte[] frame = new byte[targetFrameSizeBytes];
            byte[] opusPacket = new byte[OpusPacketMaxLength];

            for (int i = 0; i < frameCount; i++)
            {
                // extrract sample
                Array.Copy(PCMBuffer, i * targetFrameSizeBytes, frame, 0, targetFrameSizeBytes);

                int opusFrameSize = _opusEncoder.Encode(frame, targetFrameSizeBytes, opusPacket, OpusPacketMaxLength);

                _oggOpusWriter.AddSingleOpusPacket(opusPacket, (byte) opusFrameSize, _audioOpusTargetFrameMs);
            }

            int remaining = PCMBufferLength - (frameCount * targetFrameSizeBytes);
            _overflow = new byte[remaining];
            Array.Copy(PCMBuffer, frameCount * targetFrameSizeBytes, _overflow, 0, remaining);

        }


        private int CalcInputBytesPerMs()
        {
            // Integer division by 1000 assumes the sample rate is a whole multiple of 1000. For
            // example, 44100 Hz would be counted as 44 samples per ms.
            return ((_audioInputSampleRate / 1000) * (_audioInputSampleBits / 8) * _audioInputChannels);
        }

        private int CalcSampleLengthMs(int PCMBufferLength)
        {
            return PCMBufferLength / ((_audioInputSampleRate / 1000) * (_audioInputSampleBits / 8) * _audioInputChannels);
        }

        private int CalcPCMBytesPerOpusFrameSampleMs()
        {
            return CalcInputBytesPerMs() * _audioOpusTargetFrameMs;
        }



        /// <summary>
        /// Closes the frame writer. This must be called after the last frame
        /// has been captured.
        /// </summary>
        /// <returns></returns>
        public bool FinishRecording()
        {
            if (_outputpipe != null)
            {
                // The Ogg writer is closed before the pipe so that its final data can still reach
                // the open stream.
                _oggOpusWriter.CloseOutput();
                return _outputpipe.ClosePipe();
            }

            return false;
        }


        /// <summary>
        /// Starts the composer operation by opening the output file
        /// </summary>
        /// <returns></returns>
        public bool InitialiseRecording()
        {
            if (_outputpipe != null)
            {
                if ((!_outputpipe.IsOpen))
                {
                    if (_outputpipe.OpenPipe())
                    {
                        // The Ogg writer writes directly to the underlying stream of the pipe's
                        // StreamWriter, bypassing the text writer.
                        _oggOpusWriter = new OggOpusFileWriter(_outputpipe.WriteStream.BaseStream, _audioInputSampleRate, _audioInputChannels);

                        

                        return true;
                    }
                    else
                    {
                        if (_logger != null)
                        {
                            _logger.Error("OpusComposer: Unable to open output pipe", null);

                        }
                    }
                }
            }

            return false;
        }



        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Only the reference to the encoder is dropped here. Nothing else is released
                    // by this method.
                    _opusEncoder = null;
                }
                disposedValue = true;
            }
        }

        
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
