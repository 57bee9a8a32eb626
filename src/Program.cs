using System;
using System.Windows.Forms;

namespace PIAudioClient
{
    static class Program
    {
        [STAThread]
        static void Main( string[] args )
        {
            // The form is only the volume pop-up, so the loop runs without showing it.
            new Main(args);
            Application.Run();
        }
    }
}
