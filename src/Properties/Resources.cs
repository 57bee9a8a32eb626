using System.Drawing;

namespace PIAudioClient.Properties
{
    /// <summary>
    /// The tray icons, embedded from this folder: icon1 while streaming, icon2 while not.
    /// </summary>
    static class Resources
    {
        public static Icon icon1
        {
            get
            {
                return new Icon(typeof(Resources), "icon1.ico");
            }
        }

        public static Icon icon2
        {
            get
            {
                return new Icon(typeof(Resources), "icon2.ico");
            }
        }
    }
}
