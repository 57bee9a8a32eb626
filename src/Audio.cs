/*
 * Streams the sound the default output device is playing to a TCP receiver as 16-bit little-endian
 * PCM, and mutes the default playback device while it streams. start() connects and then hooks
 * DataAvailable to a WASAPI loopback capture. Each capture callback scales the float samples by
 * the volume and packs them into the shared packet buffer. It hands each full packet, and the
 * final partial one, to send(). A failed write in send() tears down and rebuilds the connection
 * and capture on a separate thread, guarded by reconnecting and isRunning. stop() and every
 * failure go through _stop(), which unmutes and releases what was created.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using System;
using System.Net.Sockets;
using System.Threading;

namespace PIAudioClient
{
    class Audio
    {
        /// <summary>
        /// One packet holds 9600 16-bit samples; the socket's send buffer is sized to match.
        /// </summary>
        private const int PACKET_SIZE = 19200;
        private string address;
        private int port;
        private TcpClient client;
        private NetworkStream stream;
        private WasapiLoopbackCapture sourceStream;
        private bool isRunning;
        /// <summary>
        /// Percent, read on the capture thread for each sample; at 100 a full-scale float maps to
        /// the full 16-bit range.
        /// </summary>
        private int volume = 80;
        /// <summary>
        /// Reused across callbacks; DataAvailable empties it before returning, so no samples carry
        /// over to the next callback.
        /// </summary>
        private byte[] packet = new byte[PACKET_SIZE];
        /// <summary>
        /// 1 while a reconnect runs, so the writes that fail meanwhile start no other.
        /// </summary>
        private int reconnecting;

        public Audio( string address, int port )
        {
            this.address = address;
            this.port = port;
        }

        /// <summary>
        /// Returns false when the receiver can't be reached, so nothing streams.
        /// </summary>
        public bool start()
        {
            isRunning = true;
            return _start();
        }

        private bool _start()
        {
            try
            {
                // Muting comes before Connect; if any later step throws, _stop() unmutes again.
                setMute(true);
                client = new TcpClient();
                client.SendBufferSize = PACKET_SIZE;
                client.Connect(address, port);
                stream = client.GetStream();
                sourceStream = new WasapiLoopbackCapture();
                sourceStream.DataAvailable += new EventHandler<WaveInEventArgs>(DataAvailable);
                sourceStream.StartRecording();
                return true;
            }
            catch( Exception )
            {
                // Releases whatever was created before the failure.
                _stop();
                return false;
            }
        }
        public void stop()
        {
            isRunning = false;
            _stop();
        }

        private void _stop()
        {
            // An exception at any step skips every step after it.
            try
            {
                setMute(false);
                // Null until a first start gets past Connect.
                sourceStream?.StopRecording();
                sourceStream?.Dispose();
                stream?.Close();
                stream?.Dispose();
                client.Close();
            }
            catch( Exception )
            {
                return;
            }
            
        }

        private static void setMute( bool value )
        {
            using( var enumerator = new MMDeviceEnumerator() )
            using( var device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia) )
            {
                device.AudioEndpointVolume.Mute = value;
            }
        }

        public void setVolume( int volume )
        {
            this.volume = volume;
        }
        public int getVolume()
        {
            return volume;
        }

        private void DataAvailable(object sender, WaveInEventArgs e)
        {
            // Samples that arrive while the socket is down are dropped.
            if( !client.Connected )
            {
                return;
            }
            // Bytes per sample of one channel. For 32-bit float stereo, BlockAlign 8 / 2 channels
            // = 4, so each channel's sample is converted in turn and the output stays interleaved.
            int step = sourceStream.WaveFormat.BlockAlign / sourceStream.WaveFormat.Channels;
            int packetPos = 0;
            int bytes = 0;
            while( bytes < e.BytesRecorded )
            {

                float floatSample = BitConverter.ToSingle(e.Buffer, bytes);
                // At volume 80 the scale is 26214.4, so a sample of 0.5 becomes 13107. Beyond the
                // 16-bit range a sample is clipped to its end, not wrapped.
                short shortSample = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, floatSample * (32768f * (volume / 100.0f))));

                // The packet is flushed before a write rather than after, so the 9601st sample of
                // a callback is what sends the first full packet.
                if ( packetPos == packet.Length )
                {
                    send(packet, 0, packetPos);
                    packetPos = 0;
                }
                // Low byte first, so the stream is little-endian.
                packet[packetPos] = (byte)(shortSample & 0xFF);
                packet[packetPos + 1] = (byte)(shortSample >> 8);
                packetPos += 2;

                bytes += step;

            }
            // Sends the remainder so the buffer is empty for the next callback.
            if (packetPos != 0)
            {
                send(packet, 0, packetPos);
            }
        }

        public void send( byte[] packet, int offset, int length )
        {
            try
            {
                stream.Write(packet, offset, length);
            } 
            catch (Exception )
            {
                // The reconnect runs off the thread that raised the write error, one at a time. If
                // stop() has cleared isRunning first, no restart happens.
                if( Interlocked.Exchange(ref reconnecting, 1) == 1 )
                {
                    return;
                }
                new Thread(() =>
                {
                    if( !isRunning )
                    {
                        reconnecting = 0;
                        return;
                    }
                    // _start() mutes again and builds a new client, stream and capture.
                    _stop();
                    _start();
                    reconnecting = 0;
                }).Start();
            }
        }
    }
}
