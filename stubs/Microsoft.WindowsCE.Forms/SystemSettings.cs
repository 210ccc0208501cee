// Stand-in for the Windows Mobile device's assembly Microsoft.WindowsCE.Forms: only what MM reads.
// There is no rotating device here, so the screen always stands at its natural orientation.
namespace Microsoft.WindowsCE.Forms
{
    public enum ScreenOrientation
    {
        Angle0 = 0,
        Angle90 = 90,
        Angle180 = 180,
        Angle270 = 270
    }

    public static class SystemSettings
    {
        public static ScreenOrientation ScreenOrientation
        {
            get { return ScreenOrientation.Angle0; }
        }
    }
}
