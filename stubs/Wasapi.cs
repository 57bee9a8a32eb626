// Stand-in for the Windows audio device that NAudio.Wasapi drives, compiled in its place where
// there is none: only the members that src/Audio.cs calls. The default render device keeps its
// mute state and prints each change of it; the loopback capture plays the WAV file named by the
// environment variable LOOPBACK_WAV as what the speakers play.
using NAudio.Wave;
using System;
using System.Threading;

namespace NAudio.CoreAudioApi
{
    public enum DataFlow
    {
        Render
    }

    public enum Role
    {
        Multimedia
    }

    public class MMDeviceEnumerator : IDisposable
    {
        // One device for the whole process, however many enumerators are made.
        private static readonly MMDevice defaultRender = new MMDevice();

        public MMDevice GetDefaultAudioEndpoint( DataFlow dataFlow, Role role )
        {
            return defaultRender;
        }

        public void Dispose()
        {
        }
    }

    public class MMDevice : IDisposable
    {
        private readonly AudioEndpointVolume volume = new AudioEndpointVolume();

        public AudioEndpointVolume AudioEndpointVolume
        {
            get
            {
                return volume;
            }
        }

        /// <summary>
        /// Releases nothing: the one device lives as long as the process, keeping its mute state.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AudioEndpointVolume
    {
        private bool mute;

        public bool Mute
        {
            get
            {
                return mute;
            }
            set
            {
                if( mute != value )
                {
                    Console.WriteLine(value ? "Speakers muted" : "Speakers unmuted");
                }
                mute = value;
            }
        }
    }
}

namespace NAudio.Wave
{
    public class WasapiLoopbackCapture : IDisposable
    {
        private readonly WaveFileReader reader;
        private Thread thread;
        private volatile bool recording;

        public WasapiLoopbackCapture()
        {
            string path = Environment.GetEnvironmentVariable("LOOPBACK_WAV");
            if( path == null )
            {
                WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(48000, 2);
                return;
            }
            reader = new WaveFileReader(path);
            WaveFormat = reader.WaveFormat;
        }

        public WaveFormat WaveFormat { get; private set; }

        public event EventHandler<WaveInEventArgs> DataAvailable;

        public void StartRecording()
        {
            recording = true;
            thread = new Thread(capture);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Hands the file on in 10 ms buffers, at the pace the speakers would play it.
        /// </summary>
        private void capture()
        {
            byte[] buffer = new byte[WaveFormat.SampleRate / 100 * WaveFormat.BlockAlign];
            int read;
            while( recording && reader != null && ( read = reader.Read(buffer, 0, buffer.Length) ) > 0 )
            {
                DataAvailable?.Invoke(this, new WaveInEventArgs(buffer, read));
                Thread.Sleep(10);
            }
        }

        public void StopRecording()
        {
            recording = false;
        }

        public void Dispose()
        {
            StopRecording();
            thread?.Join();
            reader?.Dispose();
        }
    }
}
