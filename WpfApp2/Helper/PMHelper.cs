/*
 * Passes zero for both arguments of the native SetClipTimer export, ignoring its result.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfApp2.Helper
{
    public class PMHelper
    {
        public static void StopClipTime()
        {
            Win32Helper.SetClipTimer(0 ,0);
        }
    }
}
