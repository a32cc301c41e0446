// Stand-in for the GUI/data library's data layer (namespace TradeIdeas.TIProData), which cannot be had here.
// A connection master only keeps its login and its connection factory; it never connects.
using System;
using TradeIdeas.ServerConnection;

namespace TradeIdeas.TIProData {
    public class ConnectionMaster {
        public LoginManager LoginManager { get; } = new LoginManager();
        public ConnectionBase ConnectionBase { get; } = new ConnectionBase();
    }

    public class LoginManager {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class ConnectionBase {
        public IConnectionFactory ConnectionFactory { get; set; }
    }

    public static class ServerFormats {
        public static TimeZoneInfo CurrentTimeZone { get; set; }
    }
}
