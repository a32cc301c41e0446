// Stand-in for the host trading platform's add-in SDK (namespace EliteAddinHelper), which cannot be had here.
// Only the members that the add-in and the example host call.
using System;

namespace EliteAddinHelper {
    /// <summary>
    /// What the host calls on an add-in it loads.
    /// </summary>
    public interface EliteAddinInterface {
        bool InitializeAddin(int addinId, string username = null, string password = null);
        IntPtr OpenWindow(IntPtr frameHandle, string windowType = null);
        bool LoadLayoutData(string data);
        string GetLayoutData();
        void ReceiveLinkerMessage(LinkerChannel channel, string symbol);
    }

    public enum LinkerChannel {
        Channel3
    }

    /// <summary>
    /// Hands an add-in's linker messages on to the host, which subscribes to LinkerMessage.
    /// </summary>
    public static class MessageManager {
        public static event Action<int, LinkerChannel, string> LinkerMessage;

        public static void SendLinkerMessage(int addinId, LinkerChannel channel, string symbol) {
            LinkerMessage?.Invoke(addinId, channel, symbol);
        }
    }
}
