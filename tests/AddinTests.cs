/*
 * Drives the add-in only through EliteAddinInterface and the static GuiEnvironment, ServerFormats
 * and MessageManager state it fills in. Each test calls Initialize, which sets the process working
 * directory to a folder holding Common.xml and Ixvavo.xml and then initializes a new add-in. Later
 * assertions read what that initialization left in the shared statics. Variant configurations are
 * made by string replacement on the shipped Common.xml, so each replaced text must appear in that
 * file verbatim.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using EliteAddinHelper;
using TIProIxvavoAddin;
using TradeIdeas.ServerConnection;
using TradeIdeas.TIProData;
using TradeIdeas.TIProGUI;
using Xunit;
using Addin = TIProIxvavoAddin.TIProIxvavoAddin;

// The add-in keeps static state and reads its working directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AddinTests {
    /// <summary>
    /// The shipped Common.xml and Ixvavo.xml must sit beside the test assembly; if Common.xml is
    /// absent, the read on the next line throws while the class initializes, and every test fails.
    /// </summary>
    static readonly string Shipped = AppDomain.CurrentDomain.BaseDirectory;
    static readonly string ShippedCommon = File.ReadAllText(Path.Combine(Shipped, "Common.xml"));

    /// <summary>
    /// Initializes an add-in in the folder of the shipped files, or, given commonXml, in a new folder where
    /// it stands for Common.xml beside the shipped Ixvavo.xml.
    /// </summary>
    static EliteAddinInterface Initialize(int addinId, string commonXml = null) {
        string folder = Shipped;
        if (null != commonXml) {
            // A random name gives each call an empty folder, so the File.Copy below cannot throw
            // because the target already exists.
            folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(folder, "Common.xml"), commonXml);
            File.Copy(Path.Combine(Shipped, "Ixvavo.xml"), Path.Combine(folder, "Ixvavo.xml"));
        }
        // The add-in finds its files relative to the working directory, so the directory is set
        // before it is created.
        Directory.SetCurrentDirectory(folder);
        EliteAddinInterface addin = new Addin();
        Assert.True(addin.InitializeAddin(addinId, "user", "secret"));
        return addin;
    }

    static WelcomeScreen Welcome(IntPtr handle) {
        return Assert.IsType<WelcomeScreen>(Control.FromHandle(handle));
    }

    static string Page(WelcomeScreen welcome) {
        // Searching recursively finds the label both when it sits on the form and when
        // UseTabInterface has moved it into the tab page.
        return welcome.Controls.Find("Page", true)[0].Text;
    }

    [Fact]
    public void InitializeReadsTheShippedFiles() {
        Initialize(1);
        Assert.Equal("GUI_LIB", GuiEnvironment.XmlConfig.Name);
        Assert.Equal("HH:mm:ss MM/dd/yyyy", GuiEnvironment.AlertDateTimeFormat);
        Assert.Equal(TimeSpan.FromHours(-5), ServerFormats.CurrentTimeZone.BaseUtcOffset);
        // The empty string is the name the add-in's connection master is stored under.
        ConnectionMaster master = GuiEnvironment.ConnectionMasters[""];
        Assert.Equal(("user", "secret"), (master.LoginManager.Username, master.LoginManager.Password));
        TcpIpConnectionFactory factory = Assert.IsType<TcpIpConnectionFactory>(master.ConnectionBase.ConnectionFactory);
        Assert.Equal(("127.0.0.1", 8888), (factory.Host, factory.Port));
    }

    [Fact]
    public void MalformedCommonXmlLeavesIxvavoXmlAndTheDefaults() {
        // "<CONFIG>" is never closed, so Common.xml cannot be parsed. The values asserted below
        // then come from Ixvavo.xml or fallbacks, and the page differs from the one in the next
        // test.
        WelcomeScreen welcome = Welcome(Initialize(1, "<CONFIG>").OpenWindow(IntPtr.Zero));
        Assert.Null(GuiEnvironment.XmlConfig);
        Assert.Equal("hh:mm:ss tt MM/dd/yyyy", GuiEnvironment.AlertDateTimeFormat);
        Assert.Equal("http://www.scanner-server.example", Page(welcome));
        Assert.Equal("127.0.0.1", Assert.IsType<TcpIpConnectionFactory>(welcome.ConnectionMaster.ConnectionBase.ConnectionFactory).Host);
    }

    [Fact]
    public void OpenWindowGivesAnEmbeddableWelcomeScreen() {
        WelcomeScreen welcome = Welcome(Initialize(1).OpenWindow(IntPtr.Zero));
        // Only a non-top-level, borderless, docked form can be added to the host's frame as a
        // child control, as the example host does.
        Assert.Equal((false, FormBorderStyle.None, DockStyle.Fill), (welcome.TopLevel, welcome.FormBorderStyle, welcome.Dock));
        Assert.Equal("http://localhost/welcome.html", Page(welcome));
        Assert.Same(GuiEnvironment.ConnectionMasters[""], welcome.ConnectionMaster);
        Assert.False(welcome.UseTabInterface);

        // If the shipped attribute text differs, Replace changes nothing, and the assertion below
        // fails.
        string debug = ShippedCommon.Replace("<WELCOME_DEBUG VALUE=\"false\"", "<WELCOME_DEBUG VALUE=\"true\"");
        Assert.True(Welcome(Initialize(1, debug).OpenWindow(IntPtr.Zero)).UseTabInterface);
    }

    [Fact]
    public void LayoutIsSavedAndRestored() {
        EliteAddinInterface addin = Initialize(1);
        const string two = "<LAYOUT><WINDOW TYPE=\"AlertForm\" X=\"10\" Y=\"20\" WIDTH=\"300\" HEIGHT=\"200\" />"
            + "<WINDOW TYPE=\"TopListForm\" X=\"50\" Y=\"60\" WIDTH=\"400\" HEIGHT=\"250\" /></LAYOUT>";
        Assert.True(addin.LoadLayoutData(two));
        // A plain string comparison, so the saved text must repeat the loaded one exactly,
        // attributes in the order TYPE, X, Y, WIDTH, HEIGHT.
        Assert.Equal(two, addin.GetLayoutData());

        const string one = "<LAYOUT><WINDOW TYPE=\"WebLink\" X=\"5\" Y=\"15\" WIDTH=\"320\" HEIGHT=\"240\" /></LAYOUT>";
        Assert.True(addin.LoadLayoutData(one));
        // A result listing only WebLink shows that loading replaced the two earlier windows
        // instead of adding to them.
        Assert.Equal(one, addin.GetLayoutData());

        Assert.False(addin.LoadLayoutData("<LAYOUT>"));
    }

    [Fact]
    public void PickedSymbolReachesTheHostOnChannel3() {
        // 42 is an id no other test uses, so the assertion below shows the id given at
        // initialization reaches the host.
        Initialize(42);
        var received = new List<(int, LinkerChannel, string)>();
        Action<int, LinkerChannel, string> host = (addinId, channel, symbol) => received.Add((addinId, channel, symbol));
        // The handler is removed straight after the call so that the static event does not keep
        // feeding this list in later tests.
        MessageManager.LinkerMessage += host;
        GuiEnvironment.SymbolSelected("MSFT", "NASDAQ");
        MessageManager.LinkerMessage -= host;
        Assert.Equal(new[] { (42, LinkerChannel.Channel3, "MSFT") }, received);
    }

    [Fact]
    public void ConnectionHelperChoosesTheSavedThenTheFirstThenTheBuiltInConnection() {
        XmlDocument document = new XmlDocument();
        document.LoadXml("<CONFIG><CONNECTION><SERVER TEXT=\"A\" HOST_NAME=\"127.0.0.1\" PORT=\"9000\" />"
            + "<SERVER TEXT=\"B\" HTTP_TUNNEL=\"true\" URL=\"http://127.0.0.1:8080/\" /></CONNECTION></CONFIG>");
        ConfigSettings settings = new ConfigSettings("ConnectionTest");
        ConnectionHelper helper = new ConnectionHelper(settings, new List<XmlNode> { document.DocumentElement });
        TcpIpConnectionFactory first = Assert.IsType<TcpIpConnectionFactory>(helper.FindSavedConnection());
        Assert.Equal(("127.0.0.1", 9000), (first.Host, first.Port));

        helper.SaveConnection("B");
        Assert.Equal("http://127.0.0.1:8080/", Assert.IsType<HttpConnectionFactory>(helper.FindSavedConnection()).Url);

        helper.SaveConnection("Missing");
        // Same means the fallback for an unknown saved name is the very factory object returned
        // before saving anything.
        Assert.Same(first, helper.FindSavedConnection());

        // With no configured servers, the built-in server is used.
        IConnectionFactory builtIn = new ConnectionHelper(settings, new List<XmlNode>()).FindSavedConnection();
        Assert.Equal("www.scanner-server.example", Assert.IsType<TcpIpConnectionFactory>(builtIn).Host);
    }

    [Fact]
    public void DebugLoggingWritesTheNextInitialization() {
        Initialize(1, ShippedCommon.Replace("ENABLED=\"NO\"", "ENABLED=\"YES\""));
        // Logging turned on by the previous initialization is checked through this second one.
        new Addin().InitializeAddin(2);
        // The log file is named by the local date and lies in the current temporary folder.
        string log = File.ReadAllText("messages" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
        Assert.Matches(@"(?m)^\d\d:\d\d:\d\d\.\d{4}\tLoaded common\.xml file successfully\.\r?$", log);
        Assert.Matches(@"(?m)^\d\d:\d\d:\d\d\.\d{4}\tLoaded Ixvavo\.xml file successfully\.\r?$", log);
    }
}
