/*
 * Runs the client as a tray icon whose menu opens the volume popup, toggles streaming and exits;
 * the form itself is only that popup. The constructor reads --address and --port before building
 * the Audio, so these values fix the receiver for the whole run. Enabled calls Audio.start() or
 * stop(). It changes the check mark, the local flag and the icon only when the change took effect.
 * Moving the slider passes its value straight to Audio.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PIAudioClient
{
    public partial class Main : Form
    {
        private NotifyIcon trayIcon;
        private MenuItem buttonEnabled;
        private bool isRunning = false;

        private Audio audio;

        private int PORT = 10000;
        private String ADDRESS = "127.0.0.1";
        public Main(String[] args)
        {
            InitializeComponent();
            // Stops one short of the end so each flag has a value after it. A flag in last place
            // is ignored, a later repeat wins, and a port that isn't a number makes
            // Convert.ToInt32 throw.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i].CompareTo("--address") == 0)
                {
                    ADDRESS = args[i + 1];
                }
                else if (args[i].CompareTo("--port") == 0)
                {
                    PORT = Convert.ToInt32(args[i + 1]);
                }
            }
            audio = new Audio(ADDRESS, PORT);
            ContextMenu main = new ContextMenu();
            main.MenuItems.Add("Volume", new EventHandler(openVolume));
            buttonEnabled = main.MenuItems.Add("Enabled", new EventHandler(toggleRunning));
            main.MenuItems.Add("Exit", new EventHandler(this.OnExit));

            trayIcon = new NotifyIcon();
            trayIcon.Text = "PIAudioClient";
            trayIcon.Icon = Properties.Resources.icon2;
            trayIcon.DoubleClick += new System.EventHandler(openVolume);
            trayIcon.ContextMenu = main;

            trayIcon.Visible = true;
        }

        private void hide(object sender, EventArgs e)
        {
            Visible = false;
        }
        private void openVolume(object sender, EventArgs e)
        {
            Point pos = Cursor.Position;
            this.StartPosition = FormStartPosition.Manual;
            // Centers the popup on the cursor with its bottom 10 pixels above it: cursor (500,
            // 800) and a 76×190 form give (462, 600).
            this.Location = new Point(pos.X - this.Width / 2, pos.Y - this.Height - 10);
            this.Visible = true;
            this.Activate();
            volume.Focus();
        }

        private void toggleRunning(object sender, EventArgs e)
        {
            if( isRunning )
            {
                audio.stop();
                buttonEnabled.Checked = false;
                isRunning = false;
                trayIcon.Icon = Properties.Resources.icon2;
            }
            else if( audio.start() )
            {
                // Reached only when start() connected; on failure the item stays unchecked and the
                // icon unchanged.
                buttonEnabled.Checked = true;
                isRunning = true;
                trayIcon.Icon = Properties.Resources.icon1;
            }
        }


        protected override void OnLoad(EventArgs e)
        {
            Visible = false;
            ShowInTaskbar = false;
            // Shows Audio's starting volume of 80 on the slider.
            volume.Value = audio.getVolume();
            base.OnLoad(e);
        }

        private void OnExit(object sender, EventArgs e)
        {
            // Unmutes the output device before the process ends.
            audio.stop();
            Application.Exit();
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                trayIcon.Dispose();
            }

            if (isDisposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(isDisposing);
        }
        private void volume_Scroll(object sender, EventArgs e)
        {
            audio.setVolume(volume.Value);
            this.volumeLabel.Text = volume.Value + "%";
        }
    }
}
