/*
 * Shuts down the calling thread's WPF dispatcher, creating one first if absent.
 */
using System.Windows.Threading;

namespace valratia.plugin.net.bridge.UI
{
    public class InitUI
    {
        public static void Shutdown()
        {
            Dispatcher.CurrentDispatcher.InvokeShutdown();
        }
    }
}
