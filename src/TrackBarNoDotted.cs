/*
 * A TrackBar that never draws the dotted focus rectangle, even when focused.
 */
using System.Windows.Forms;

namespace PIAudioClient
{
    class TrackBarNoDotted : TrackBar
    {
        protected override bool ShowFocusCues
        {
            get
            {
                return false;
            }
        }
    }
}
