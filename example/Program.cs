// Example host: does the trading platform's part for the add-in and no more. It shows its frame, creates the
// add-in through EliteAddinInterface, restores the add-in's layout from layout.xml in the working directory,
// embeds the add-in's window, prints the linker messages it is handed, and saves the layout when the frame closes.
// Command line: [username [password]].
using System;
using System.IO;
using System.Windows.Forms;
using EliteAddinHelper;

static class Program {
    const string LayoutFile = "layout.xml";

    [STAThread]
    static void Main(string[] args) {
        Form frame = new Form { Text = "Example host", Width = 800, Height = 600 };
        MessageManager.LinkerMessage += (addinId, channel, symbol) => Console.WriteLine("Linker message: add-in " + addinId + ", " + channel + ", " + symbol);

        EliteAddinInterface addin = new TIProIxvavoAddin.TIProIxvavoAddin();
        addin.InitializeAddin(1, args.Length > 0 ? args[0] : null, args.Length > 1 ? args[1] : null);
        if (File.Exists(LayoutFile)) {
            Console.WriteLine("Layout taken: " + addin.LoadLayoutData(File.ReadAllText(LayoutFile)));
        }
        frame.Controls.Add(Control.FromHandle(addin.OpenWindow(frame.Handle)));
        frame.FormClosed += (sender, e) => File.WriteAllText(LayoutFile, addin.GetLayoutData());
        Application.Run(frame);
    }
}
