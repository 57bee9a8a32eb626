using NAudio.CoreAudioApi;
using NAudio.Wave;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace PIAudioClient.Tests
{
    /// <summary>
    /// Each job through the tray menu of a Main started with --address and --port, capturing a
    /// WAV that the test writes and streaming to a listener on 127.0.0.1.
    /// </summary>
    public class MainTests : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly string wav = Path.GetTempFileName();
        private readonly Main main;

        public MainTests()
        {
            listener.Start();
            // One second of 8 kHz stereo float, repeating these four samples.
            using( var writer = new WaveFileWriter(wav, WaveFormat.CreateIeeeFloatWaveFormat(8000, 2)) )
            {
                for( int i = 0; i < 4000; i++ )
                {
                    writer.WriteSamples(new float[] { 0.5f, -0.25f, 1f, 0f }, 0, 4);
                }
            }
            Environment.SetEnvironmentVariable("LOOPBACK_WAV", wav);
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            main = new Main(new[] { "--address", "127.0.0.1", "--port", port.ToString() });
        }

        public void Dispose()
        {
            if( item("Enabled").Checked )
            {
                item("Enabled").PerformClick();
            }
            main.Dispose();
            listener.Stop();
            File.Delete(wav);
        }

        private MenuItem item( string text )
        {
            var field = typeof(Main).GetField("trayIcon", BindingFlags.NonPublic | BindingFlags.Instance);
            var trayIcon = (NotifyIcon)field.GetValue(main);
            return trayIcon.ContextMenu.MenuItems.Cast<MenuItem>().Single(i => i.Text == text);
        }

        private static bool muted()
        {
            return new MMDeviceEnumerator().GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia).AudioEndpointVolume.Mute;
        }

        private TcpClient accept()
        {
            Task<TcpClient> accepted = listener.AcceptTcpClientAsync();
            Assert.True(accepted.Wait(5000), "no connection");
            accepted.Result.ReceiveTimeout = 5000;
            return accepted.Result;
        }

        private static short[] receive( TcpClient client, int count )
        {
            var reader = new BinaryReader(client.GetStream());
            return Enumerable.Range(0, count).Select(i => reader.ReadInt16()).ToArray();
        }

        [Fact]
        public void EnabledStreamsSamplesAtVolume80AndMutes()
        {
            item("Enabled").PerformClick();

            using( TcpClient client = accept() )
            {
                Assert.Equal(new short[] { 13107, -6553, 26214, 0 }, receive(client, 4));
            }
            Assert.True(muted());
            Assert.True(item("Enabled").Checked);
        }
    }
}
