using System.Windows;
using SimpleWifi;
using System.Windows.Interop;

namespace WpfApp2.ALSViewer
{
    /// <summary>
    /// Four int edges in the order left, top, right, bottom.
    /// </summary>
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
