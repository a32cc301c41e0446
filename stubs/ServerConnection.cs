// Stand-in for the GUI/data library's server connection types (namespace TradeIdeas.ServerConnection), which
// cannot be had here. No server is reached: a factory only keeps where it would connect.
namespace TradeIdeas.ServerConnection {
    public interface IConnectionFactory {
    }

    public class TcpIpConnectionFactory : IConnectionFactory {
        public TcpIpConnectionFactory(string host, int port) {
            Host = host;
            Port = port;
        }

        public string Host { get; }
        public int Port { get; }
    }

    public class HttpConnectionFactory : IConnectionFactory {
        public HttpConnectionFactory(string url) {
            Url = url;
        }

        public string Url { get; }
    }
}
