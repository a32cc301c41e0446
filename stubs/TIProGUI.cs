// Stand-in for the GUI/data library's windows and environment (namespace TradeIdeas.TIProGUI), which cannot be
// had here. Only the members that the add-in calls, and the one call a window makes when the user picks a symbol.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using TradeIdeas.TIProData;
using TradeIdeas.XML;

namespace TradeIdeas.TIProGUI {
    public static class GuiEnvironment {
        public const string DEFAULT_FONT = "Microsoft Sans Serif";
        public const float DEFAULT_FONTSIZE = 8.25f;

        public static XmlNode XmlConfig { get; set; }
        public static Font FontSettings { get; set; }
        public static string AlertDateTimeFormat { get; set; }
        public static bool SendToExternalLinking { get; set; }
        public static Action<string, string> ExternalLinkingCode { get; set; }
        public static Dictionary<string, ConnectionMaster> ConnectionMasters { get; } = new Dictionary<string, ConnectionMaster>();

        public static void Add(string name, ConnectionMaster connectionMaster) {
            ConnectionMasters[name] = connectionMaster;
        }

        /// <summary>
        /// A window calls this when the user picks a symbol.
        /// </summary>
        public static void SymbolSelected(string symbol, string exchange) {
            if (SendToExternalLinking) {
                ExternalLinkingCode?.Invoke(symbol, exchange);
            }
        }
    }

    /// <summary>
    /// Opens the windows of registered types from a layout, and saves the open ones with their bounds:
    /// &lt;LAYOUT&gt;&lt;WINDOW TYPE="AlertForm" X="10" Y="20" WIDTH="300" HEIGHT="200" /&gt;&lt;/LAYOUT&gt;
    /// </summary>
    public class LayoutManager {
        static readonly LayoutManager _instance = new LayoutManager();
        readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        readonly List<Form> _windows = new List<Form>();

        public static LayoutManager Instance() {
            return _instance;
        }

        public void Register(Type windowType) {
            _types[windowType.Name] = windowType;
        }

        public XmlDocument SaveAll() {
            XmlDocument document = new XmlDocument();
            XmlElement layout = document.CreateElement("LAYOUT");
            document.AppendChild(layout);
            foreach (Form window in _windows.Where(window => !window.IsDisposed)) {
                XmlElement element = document.CreateElement("WINDOW");
                element.SetAttribute("TYPE", window.GetType().Name);
                element.SetAttribute("X", window.Left.ToString());
                element.SetAttribute("Y", window.Top.ToString());
                element.SetAttribute("WIDTH", window.Width.ToString());
                element.SetAttribute("HEIGHT", window.Height.ToString());
                layout.AppendChild(element);
            }
            return document;
        }

        /// <summary>
        /// Opens one window per element; with closeOpenWindows the windows opened before are closed first.
        /// </summary>
        public void Restore(XmlNode layout, bool closeOpenWindows) {
            if (closeOpenWindows) {
                _windows.ForEach(window => window.Close());
                _windows.Clear();
            }
            foreach (XmlNode node in XmlHelper.Enum(layout)) {
                Form window = (Form)Activator.CreateInstance(_types[XmlHelper.Property(node, "TYPE", "")]);
                window.StartPosition = FormStartPosition.Manual;
                window.Bounds = new Rectangle(XmlHelper.Property(node, "X", 0), XmlHelper.Property(node, "Y", 0),
                    XmlHelper.Property(node, "WIDTH", 300), XmlHelper.Property(node, "HEIGHT", 200));
                _windows.Add(window);
                window.Show();
            }
        }
    }

    /// <summary>
    /// Shows the URL it was given as its page; no browser engine runs here.
    /// </summary>
    public class WelcomeScreen : Form {
        readonly Label _page = new Label { Name = "Page", Dock = DockStyle.Fill };
        readonly TabControl _tabs = new TabControl { Dock = DockStyle.Fill };

        public WelcomeScreen(string url) {
            Text = "Welcome";
            _page.Text = url;
            _tabs.TabPages.Add(new TabPage(Text));
            UseTabInterface = false;
        }

        public ConnectionMaster ConnectionMaster { get; set; }

        /// <summary>
        /// Puts the page in a tab.
        /// </summary>
        public bool UseTabInterface {
            get {
                return Controls.Contains(_tabs);
            }
            set {
                Controls.Clear();
                if (value) {
                    _tabs.TabPages[0].Controls.Add(_page);
                    Controls.Add(_tabs);
                }
                else {
                    Controls.Add(_page);
                }
            }
        }
    }

    public class FontManager {
    }

    public class RowData {
    }

    /// <summary>
    /// The shared stand-in of the library's window types: a plain Form whose type the layout manager can open.
    /// </summary>
    public class LayoutWindow<T> : Form where T : LayoutWindow<T> {
        public LayoutWindow() {
            Text = typeof(T).Name;
        }

        public static void RegisterLayout() {
            LayoutManager.Instance().Register(typeof(T));
        }
    }

    public class AlertForm : LayoutWindow<AlertForm> {
    }

    public class TopListForm : LayoutWindow<TopListForm> {
    }

    public class MultiStrategy : LayoutWindow<MultiStrategy> {
    }

    public class OddsMakerResults : LayoutWindow<OddsMakerResults> {
    }

    public class CompareCount : LayoutWindow<CompareCount> {
    }

    public class WebLink : LayoutWindow<WebLink> {
    }
}
