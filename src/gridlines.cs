using System;
using System.Reflection;
using System.Windows.Forms;

namespace SmartDeviceProject1
{
    /// <summary>
    /// Grid lines and flicker-free drawing for the station list.
    /// </summary>
    public class gridlines
    {
        public static void SetGridLines(ListView listview)
        {
            listview.GridLines = true;
        }

        public static void DoubleBuffering(ListView listview)
        {
            // DoubleBuffered is protected on Control, so it is set through reflection.
            typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(listview, true, null);
        }
    }
}
