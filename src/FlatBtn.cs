/*
 * A borderless, flat, dark-blue button with white text and a hand cursor that cannot be selected
 * and is never a tab stop.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GarroNia
{
    internal class FlatBtn : Button
    {
        public static readonly Color Bg = Color.FromArgb(10, 31, 61);

        public FlatBtn()
        {
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            FlatAppearance.MouseOverBackColor = Color.FromArgb(30, 60, 105);
            ForeColor = Color.White;
            BackColor = Bg;
            // Ampersands in the caption show as written instead of marking an access key.
            UseMnemonic = false;
            Cursor = Cursors.Hand;
        }
    }
}
