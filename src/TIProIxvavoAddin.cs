using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Configuration;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

using TradeIdeas.XML;
using TradeIdeas.TIProGUI;
using TradeIdeas.ServerConnection;
using TradeIdeas.TIProData;

using EliteAddinHelper;

namespace TIProIxvavoAddin {
    /// <summary>
    /// This class is given its own namespace in order to avoid conflicts with the namespace at class level
    /// </summary>
    public class TIProIxvavoAddin : EliteAddinInterface {
        const float DEFAULT_FONT_SIZE = 9.75f; // Default font setting if the user does not specify it

        int _addinId; // Internal to scan manager 

        // TI library variables
        static ConnectionMaster _connectionMaster;
        static List<XmlNode> _appConfig;           // configuration, both unified masters, plus application master
        static string _appNameInternal;          // Keys the user settings (APP_NAME INTERNAL)
        static ConfigSettings _userConfigSettings;// Any overrides at the user level    
        static ConnectionHelper _connectionHelper;

        static FontManager _fontManager; // Easily manage "global" fonts

        LayoutManager _layoutManager = LayoutManager.Instance();

        static HashSet<string> _tempList = null;

        static bool _debugLogging = false;
        static RowData _lastSelectedRowData;
        static IntPtr _lastWindowUsed = IntPtr.Zero;

        public TIProIxvavoAddin() {
        }

        /// <summary>
        /// Must run before OpenWindow, LoadLayoutData and GetLayoutData, because configuration,
        /// layout registration and the connection are all set up in InitializeTI. Always returns
        /// true, even when parts of the setup failed.
        /// </summary>
        public bool InitializeAddin(int addinId, string username = null, string password = null) {
            _addinId = addinId;

            InitializeTI();

            // Login
            if (null != username) {
                _connectionMaster.LoginManager.Username = username;
            }
            if (null != password) {
                _connectionMaster.LoginManager.Password = password;
            }

            return (true);
        }

        public IntPtr OpenWindow(IntPtr frameHandle, string windowType = null) {
            // Launch welcome screen system started successfully
            string welcomeScreenURL = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "IXVAVO_DLL"), "WELCOME_URL"), "TEXT", "http://www.scanner-server.example");
            WelcomeScreen w = new WelcomeScreen(welcomeScreenURL);
            // TopLevel must be false for the form to be hosted as a child of the platform's frame;
            // it fills that frame with no border of its own.
            w.TopLevel = false;
            w.FormBorderStyle = FormBorderStyle.None;
            w.Dock = DockStyle.Fill;

            w.ConnectionMaster = _connectionMaster;

            if (XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "IXVAVO_DLL"), "WELCOME_DEBUG"), "VALUE", false)) {
                w.UseTabInterface = true;
            }

            w.Show();
            // The platform embeds the window through this handle; reading Handle after Show
            // ensures the native window exists.
            return w.Handle;
        }

        /// <summary>
        /// Returns false for malformed XML or any exception thrown while restoring; the exception
        /// text is not passed on.
        /// </summary>
        public bool LoadLayoutData(string data) {
            XmlDocument document = new XmlDocument();
            try {
                document.LoadXml(data);
                _layoutManager.Restore(document.DocumentElement, true);
            }
            catch {
                return false;
            }

            return true;
        }

        public string GetLayoutData() {
            return _layoutManager.SaveAll().InnerXml;
        }

        /// <summary>
        /// We don't need to do anything here because this addin doesn't receive linking messages.
        /// But in the future we could easily add this support.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="symbol"></param>
        public void ReceiveLinkerMessage(LinkerChannel channel, string symbol) {

        }

        #region Initialization code - copy of Main.cs
        /// <summary>
        /// Read TI configuration information and initialize TI running environment.
        /// Restore template to get the user's last setting
        /// 
        /// Code copied from Main.cs in the GUIlib library
        /// </summary>
        private void InitializeTI() {
            //Get Branded XML 
            _appConfig = new List<XmlNode>(3);

            // Each file is loaded in its own try, so a missing or malformed Common.xml does not
            // stop Ixvavo.xml from loading; either may be absent and _appConfig may end up empty.
            try {
                XmlDocument documentCommon = new XmlDocument();
                documentCommon.Load("Common.xml");

                // Common.xml is added before Ixvavo.xml, so _appConfig keeps that order for the
                // lookups below.
                XmlNode common = XmlHelper.Node(documentCommon, 0);
                if (null != common) {
                    _appConfig.Add(common);
                }

                // logMessage writes only when _debugLogging is true, which this method sets
                // further down.
                logMessage("Loaded common.xml file successfully.");
            }
            catch {
                logMessage("Error loading common.xml file.");
            }

            try {
                XmlDocument documentApplication = new XmlDocument();
                documentApplication.Load("Ixvavo.xml");

                XmlNode application = XmlHelper.Node(documentApplication, 0);
                if (null != application) {
                    _appConfig.Add(application);
                }

                logMessage("Loaded Ixvavo.xml file successfully.");
            }
            catch {
                logMessage("Error loading Ixvavo.xml file.");
            }
            // GuiEnvironment.XmlConfig must be set here, before OpenWindow reads IXVAVO_DLL
            // settings from it.
            GuiEnvironment.XmlConfig = XmlHelper.Node(_appConfig, "GUI_LIB");

            _appNameInternal = XmlHelper.Property(XmlHelper.Node(_appConfig, "APP_NAME"), "INTERNAL", "TIProGUIDLL");
            _userConfigSettings = new ConfigSettings(_appNameInternal);
            _userConfigSettings.TimeZone = "Eastern Standard Time";
            // FindSystemTimeZoneById throws if the id is not found on the machine; this call sits
            // outside any try, so the exception reaches InitializeAddin's caller.
            ServerFormats.CurrentTimeZone = TimeZoneInfo.FindSystemTimeZoneById(_userConfigSettings.TimeZone);

            // Initialize stuff from the restored settings
            RegisterLayouts();

            // Set up before the connection is made, so selections forwarded through GuiEnvironment
            // reach HandleSymbolLink from the start.
            SetupSymbolLinking();

            // If anything in this block throws, _connectionMaster may stay null or be left from an
            // earlier call, and InitializeAddin and OpenWindow then use that value.
            try {
                _connectionMaster = new ConnectionMaster();
                _connectionHelper = new ConnectionHelper(_userConfigSettings, _appConfig);
                // Picks the connection saved in the user settings, or a fallback; see
                // FindSavedConnection.
                _connectionMaster.ConnectionBase.ConnectionFactory = _connectionHelper.FindSavedConnection();

                // Initialize globals per configuration
                GuiEnvironment.FontSettings = new Font(GuiEnvironment.DEFAULT_FONT, GuiEnvironment.DEFAULT_FONTSIZE, FontStyle.Regular, GraphicsUnit.Point);
                GuiEnvironment.AlertDateTimeFormat = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(_appConfig, "GUI_LIB"), "DATETIME_FORMAT"), "TEXT", "hh:mm:ss tt MM/dd/yyyy");
                // Determine saved font
                _userConfigSettings.Fonts = GuiEnvironment.FontSettings;
                // The debug flag is set only here, after both config files were loaded, so the
                // load messages above are written only if the static flag was already true from an
                // earlier call.
                if (XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "IXVAVO_DLL"), "DEBUG_LOGGING"), "ENABLED", "NO") == "YES") {
                    _debugLogging = true;
                }

                GuiEnvironment.Add("", _connectionMaster);
            }
            catch (Exception ex) {
                logMessage("There was an exception in creating ConnectionMaster: " + ex.Message + ", st=" + ex.StackTrace);
            }
        }

        private void SetupSymbolLinking() {
            // Routes symbol selections made in the GUI to ExternalLinkingCode instead of handling
            // them only inside the library.
            GuiEnvironment.SendToExternalLinking = true;

            GuiEnvironment.ExternalLinkingCode = HandleSymbolLink;
        }

        /// <summary>
        /// The exchange argument is not used; only the symbol is sent, always on Channel3, tagged
        /// with this add-in's id.
        /// </summary>
        private void HandleSymbolLink(string symbol, string exchange) {
            //We need to link. 
            MessageManager.SendLinkerMessage(_addinId, LinkerChannel.Channel3, symbol);
        }

        /// <summary>
        /// Layout types are registered only here, so LoadLayoutData depends on InitializeAddin
        /// having run first.
        /// </summary>
        public void RegisterLayouts() {
            AlertForm.RegisterLayout();
            TopListForm.RegisterLayout();
            MultiStrategy.RegisterLayout();
            OddsMakerResults.RegisterLayout();
            CompareCount.RegisterLayout();
            WebLink.RegisterLayout();
        }

        #endregion

        #region Write message to file

        /// <summary>
        /// Exceptions are swallowed so logging can never break the caller. One file per day, named
        /// messagesyyyyMMdd.txt, is opened in append mode in the current working directory.
        /// FileShare.None means a write fails, and is silently dropped, while another writer holds
        /// the file.
        /// </summary>
        private static void logMessage(string message) {
            try {
                if (_debugLogging == true) {
                    string datestamp = DateTime.Now.ToString("yyyyMMdd");
                    string filestamp = "messages" + datestamp + ".txt";
                    using (FileStream stream = new FileStream(filestamp, FileMode.Append, FileAccess.Write, FileShare.None)) {
                        using (StreamWriter writer = new StreamWriter(stream)) {
                            writer.WriteLine(now + "\t" + message);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Time of day with four fractional digits, for example 14:05:09.1234, used as the prefix
        /// of each log line.
        /// </summary>
        static string now {
            get {
                return DateTime.Now.ToString("HH:mm:ss.ffff");
            }
        }
        #endregion
    }

    /// <summary>
    /// Manages how connections are made to the server.  
    /// Connections are saved as XML blocks in the CONNECTION tag of the application XML file.
    /// They will be displayed as pick list items in the Options menu
    /// </summary>
    public class ConnectionHelper {
        // The class that will save and restore the connection used from one instance to the next
        ConfigSettings _userSettings;
        Dictionary<string, IConnectionFactory> _connections = new Dictionary<string, IConnectionFactory>();

        public ConnectionHelper(ConfigSettings userSettings, List<XmlNode> applicationSettings) {
            _userSettings = userSettings;

            IConnectionFactory factory;
            string name;
            // Each CONNECTION child becomes one named factory. A later entry with the same TEXT
            // replaces an earlier one, and entries without TEXT are all keyed as "Primary".
            foreach (XmlElement node in XmlHelper.Enum(XmlHelper.Node(applicationSettings, "CONNECTION"))) {
                // HTTP_TUNNEL entries use URL, which defaults to null; other entries use HOST_NAME
                // and PORT, which default to the built-in server on port 8888.
                if (XmlHelper.Property(node, "HTTP_TUNNEL", false)) {
                    factory = new HttpConnectionFactory(XmlHelper.Property(node, "URL", (string)null));
                }
                else {
                    factory = new TcpIpConnectionFactory(XmlHelper.Property(node, "HOST_NAME", "www.scanner-server.example"), XmlHelper.Property(node, "PORT", 8888));
                }

                // Map it
                name = XmlHelper.Property(node, "TEXT", "Primary");
                _connections[name] = factory;
            }
        }

        /// <summary>
        /// Connects to the database saved in the user settings.  If name is not stored there
        /// then it will attempt to connect to the first one in the list.  If that is not there
        /// then attempts to connect to the default (www.scanner-server.example:8888).
        /// </summary>
        /// <returns></returns>
        public IConnectionFactory FindSavedConnection() {
            string name = _userSettings.ConnectionName;

            if (_connections.ContainsKey(name)) {
                return _connections[name];
            }
            else {
                // Doesn't contain first one then return first one saved in the collection
                // Originally this wanted to return the first one in the collection but 
                // this seems to return the last one added.  We decided that the last one in
                // the xml list should be the primary so it is hard coded here just the same.
                foreach (var pair in _connections) {
                    // Returns whichever entry the dictionary enumerates first; the loop never runs
                    // more than once.
                    return pair.Value;
                }

                // Reached only when no CONNECTION entries were configured.
                return new TcpIpConnectionFactory("www.scanner-server.example", 8888);
            }
        }

        public Dictionary<string, IConnectionFactory> Connections {
            get {
                return _connections;
            }
        }

        /// <summary>
        /// Only updates the in-memory setting; nothing here calls Save, so the value persists only
        /// if the settings are saved elsewhere.
        /// </summary>
        public void SaveConnection(string name) {
            _userSettings.ConnectionName = name;
        }
    }

    /// <summary>
    /// Manages all of the user variable interaction.  Connects to the XML file.
    /// </summary>
    public sealed class ConfigSettings : ApplicationSettingsBase {

        /// <summary>
        /// The key separates stored values per application name, so add-ins built with different
        /// APP_NAME values do not share user settings.
        /// </summary>
        public ConfigSettings(string settingsKey)
            : base(settingsKey) {
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSetting()]
        public string Username {
            get {
                return ((string)(this["Username"]));
            }
            set {
                this["Username"] = value;
            }
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSetting()]
        public string Password {
            get {
                return ((string)(this["Password"]));
            }
            set {
                this["Password"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValueAttribute("TRUE")]
        public bool SavePassword {
            get {
                return ((bool)(this["SavePassword"]));
            }
            set {
                this["SavePassword"] = value;
            }
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSetting()]
        public string SocksHost {
            get {
                return ((string)(this["SocksHost"]));
            }
            set {
                this["SocksHost"] = value;
            }
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSetting()]
        public string SocksPort {
            get {
                return ((string)(this["SocksPort"]));
            }
            set {
                this["SocksPort"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValueAttribute("")]
        public string SocksUserName {
            get {
                return ((string)(this["SocksUserName"]));
            }
            set {
                this["SocksUserName"] = value;
            }
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSetting()]
        public string SocksPassword {
            get {
                return ((string)(this["SocksPassword"]));
            }
            set {
                this["SocksPassword"] = value;
            }
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSetting()]
        public string SocksVersion {
            get {
                return ((string)(this["SocksVersion"]));
            }
            set {
                this["SocksVersion"] = value;
            }
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSetting()]
        public string ConnectionName {
            get {
                return ((string)(this["ConnectionName"]));
            }
            set {
                this["ConnectionName"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValueAttribute("")]
        public int HttpTimeout {
            get {
                return ((int)(this["HttpTimeout"]));
            }
            set {
                this["HttpTimeout"] = value;
            }
        }

        /// <summary>
        /// Defaults to 2 when no value has been stored.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValueAttribute("2")]
        public int Layouts {
            get {
                return ((int)(this["Layouts"]));
            }
            set {
                this["Layouts"] = value;
            }
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSetting()]
        public string TimeZone {
            get {
                return ((string)(this["TimeZone"]));
            }
            set {
                this["TimeZone"] = value;
            }
        }

        [DefaultSettingValueAttribute("TRUE")]
        [UserScopedSetting()]
        public bool GridLines {
            get {
                return ((bool)(this["GridLines"]));
            }
            set {
                this["GridLines"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValueAttribute("TRUE")]
        public bool RowHighLight {
            get {
                return ((bool)(this["RowHighLight"]));
            }
            set {
                this["RowHighLight"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValueAttribute("TRUE")]
        public bool ContextHelp {
            get {
                return ((bool)(this["ContextHelp"]));
            }
            set {
                this["ContextHelp"] = value;
            }
        }

        [DefaultSettingValueAttribute("FALSE")]
        [UserScopedSetting()]
        public bool IntegrationSupport {
            get {
                return ((bool)(this["IntegrationSupport"]));
            }
            set {
                this["IntegrationSupport"] = value;
            }
        }

        [DefaultSettingValueAttribute("Microsoft Sans Serif")]
        [UserScopedSetting()]
        public Font Fonts {
            get {
                return ((Font)(this["Fonts"]));
            }
            set {
                this["Fonts"] = value;
            }
        }

        [DefaultSettingValueAttribute("en")]
        [UserScopedSetting()]
        public string SavedLanguage {
            get {
                return ((string)(this["SavedLanguage"]));
            }
            set {
                this["SavedLanguage"] = value;
            }
        }


    }
}
