/*
 * Runs Main end to end through its tray menu. The constructor writes a one-second WAV and points
 * LOOPBACK_WAV at it before Main is built, so the loopback capture plays that file. Each test
 * clicks menu items, accepts Main's connection on the listener and reads little-endian 16-bit
 * samples. Mute is checked on the process-wide default render device, whose state outlives each
 * test, so Dispose switches streaming off first.
 */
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
                // 4000 passes of two stereo frames each give 8000 frames, one second at 8 kHz.
                for( int i = 0; i < 4000; i++ )
                {
                    writer.WriteSamples(new float[] { 0.5f, -0.25f, 1f, 0f }, 0, 4);
                }
            }
            // Set before Main is constructed, since the capture reads the variable in its
            // constructor.
            Environment.SetEnvironmentVariable("LOOPBACK_WAV", wav);
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            main = new Main(new[] { "--address", "127.0.0.1", "--port", port.ToString() });
        }

        public void Dispose()
        {
            // Ends any stream still running so the shared device is unmuted before the next test.
            if( item("Enabled").Checked )
            {
                item("Enabled").PerformClick();
            }
            main.Dispose();
            listener.Stop();
            File.Delete(wav);
        }

        /// <summary>
        /// Reads Main's private trayIcon field by reflection. Single throws unless exactly one menu
        /// item has this text.
        /// </summary>
        private MenuItem item( string text )
        {
            var field = typeof(Main).GetField("trayIcon", BindingFlags.NonPublic | BindingFlags.Instance);
            var trayIcon = (NotifyIcon)field.GetValue(main);
            return trayIcon.ContextMenu.MenuItems.Cast<MenuItem>().Single(i => i.Text == text);
        }

        private static bool muted()
        {
            // MMDeviceEnumerator returns one static device, so this sees the mute state Main set
            // through its own enumerator.
            return new MMDeviceEnumerator().GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia).AudioEndpointVolume.Mute;
        }

        private TcpClient accept()
        {
            Task<TcpClient> accepted = listener.AcceptTcpClientAsync();
            // Fails after five seconds instead of hanging when Main never connects.
            Assert.True(accepted.Wait(5000), "no connection");
            // Makes later reads fail after five seconds instead of blocking forever.
            accepted.Result.ReceiveTimeout = 5000;
            return accepted.Result;
        }

        private static short[] receive( TcpClient client, int count )
        {
            var reader = new BinaryReader(client.GetStream());
            // ReadInt16 reads two little-endian bytes per sample, so count samples use 2 × count
            // bytes.
            return Enumerable.Range(0, count).Select(i => reader.ReadInt16()).ToArray();
        }

        [Fact]
        public void EnabledStreamsSamplesAtVolume80AndMutes()
        {
            item("Enabled").PerformClick();

            using( TcpClient client = accept() )
            {
                // At volume 80 the values equal sample × 0.8 × 32768, truncated toward zero: 0.5
                // gives 13107.2 → 13107, -0.25 gives -6553.6 → -6553, 1 gives 26214.4 → 26214.
                Assert.Equal(new short[] { 13107, -6553, 26214, 0 }, receive(client, 4));
                Assert.True(muted());
            }
            Assert.True(item("Enabled").Checked);
        }

        [Fact]
        public void EnabledAgainEndsTheStreamAndUnmutesThenAThirdTimeStreams()
        {
            item("Enabled").PerformClick();
            using( TcpClient client = accept() )
            {
                receive(client, 4);
                item("Enabled").PerformClick();
                // Drains until Read returns 0, meaning Main has closed the connection, before mute
                // is checked.
                while( client.GetStream().Read(new byte[4096], 0, 4096) > 0 )
                {
                }
            }
            Assert.False(muted());
            Assert.False(item("Enabled").Checked);

            item("Enabled").PerformClick();
            using( TcpClient client = accept() )
            {
                // The new connection starts again with the file's first frame.
                Assert.Equal(new short[] { 13107, -6553 }, receive(client, 2));
                Assert.True(muted());
            }
        }

        [Fact]
        public void VolumeOpensThePopupAboveTheCursorAndItsSliderScalesTheSamples()
        {
            Cursor.Position = new Point(400, 400);
            item("Volume").PerformClick();

            Assert.True(main.Visible);
            // The popup is centred on the cursor horizontally and its bottom edge sits 10 pixels
            // above it.
            Assert.Equal(new Point(400 - main.Width / 2, 400 - main.Height - 10), main.Location);
            TrackBar slider = main.Controls.OfType<TrackBar>().Single();
            Label label = main.Controls.OfType<Label>().Single();
            Assert.Equal(80, slider.Value);
            Assert.Equal("80%", label.Text);

            slider.Value = 50;
            // Setting Value raises no Scroll event, so OnScroll is called to act as a user drag
            // would.
            typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(slider, new object[] { EventArgs.Empty });
            Assert.Equal("50%", label.Text);
            item("Enabled").PerformClick();
            using( TcpClient client = accept() )
            {
                // At 50: 0.5 × 0.5 × 32768 = 8192, -0.25 → -4096, 1 → 16384.
                Assert.Equal(new short[] { 8192, -4096, 16384, 0 }, receive(client, 4));
                item("Enabled").PerformClick();
            }

            // At 100 a full-scale sample is clipped to the largest 16-bit value, not wrapped.
            slider.Value = 100;
            typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(slider, new object[] { EventArgs.Empty });
            item("Enabled").PerformClick();
            using( TcpClient client = accept() )
            {
                // 1 × 32768 is one past short.MaxValue, so 32767 shows clipping.
                Assert.Equal(new short[] { 16384, -8192, 32767, 0 }, receive(client, 4));
            }
        }

        [Fact]
        public void ReceiverDroppingTheConnectionGetsTheStreamAgainFromItsStart()
        {
            item("Enabled").PerformClick();
            using( TcpClient client = accept() )
            {
                receive(client, 4);
            }

            // After the receiver closes, Main connects again and resends from the start while the
            // speakers stay muted.
            using( TcpClient client = accept() )
            {
                Assert.Equal(new short[] { 13107, -6553, 26214, 0 }, receive(client, 4));
                Assert.True(muted());
            }
        }

        [Fact]
        public void EnabledWithNoReceiverLeavesTheSpeakersUnmuted()
        {
            // With the listener stopped the connection is refused, so Enabled must stay unchecked
            // and mute unchanged.
            listener.Stop();

            item("Enabled").PerformClick();

            Assert.False(muted());
            Assert.False(item("Enabled").Checked);
        }

        [Fact]
        public void ExitWhileStreamingUnmutes()
        {
            item("Enabled").PerformClick();
            using( accept() )
            {
                // Exit is clicked while the connection is still open.
                item("Exit").PerformClick();
            }

            Assert.False(muted());
        }
    }
}
