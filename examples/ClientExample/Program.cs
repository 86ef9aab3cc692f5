// A WPF window that connects a Client to a game (or opens a capture file given as the first
// argument) and shows the connection events and the received text log. Compiled by CI; it needs
// WPF, so it is not run here.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Havok.Vdb;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        // The Application comes first: the client's text handler listens for its exit.
        var app = new Application();
        var log = new TextBox { IsReadOnly = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        var window = new Window { Title = "Visual debugger client", Width = 640, Height = 480, Content = log };

        var client = new Client();
        client.Connected.Event += (sender, info) => log.AppendText("Connected: " + Describe(info) + "\n");
        client.Disconnected.Event += (sender, info) => log.AppendText("Disconnected: " + Describe(info) + "\n");
        client.TextHandler.TextCmdReceived.Event += (handler, text) => log.AppendText(text.Text + "\n");

        if (args.Length > 0)
            client.ConnectToFile(args[0]);
        else
            client.ConnectToNetwork("localhost", Client.CONNECT_DEFAULT_SERVER_PORT);

        // The client does its work when pumped: once per tick on the UI thread.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
        timer.Tick += (sender, e) => client.Process();
        timer.Start();

        window.Closed += (sender, e) => { timer.Stop(); client.Dispose(); };
        app.Run(window);
    }

    static string Describe(ConnectionInfo info)
    {
        return info.ConnectionType == ConnectionType.File ? info.FilePath : info.MachineName + ":" + info.MachinePort;
    }
}
