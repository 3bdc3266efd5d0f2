/*
 * Enumerates the annotation tools, with None meaning no tool is selected.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace GarroNia
{
    internal enum Tool
    {
        None, Pen, Line, Arrow, Rect, Marker, Text, Eraser
    }
}
