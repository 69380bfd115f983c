// The host's part, for trying the control: a window that hosts it and hands it the request
// file named on the command line, as the host application would.
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Talrotro.GtkDocumentReader;
using Talrotro.SmartClient.ClientServices;
using Talrotro.SmartClient.ClientServices.ApplicationAggregateProperties;

namespace ExampleHost {
    static class HostProgram {
        [STAThread]
        static void Main(string[] args) {
            Trace.Listeners.Add(new ConsoleTraceListener());
            string requestFile = Path.GetFullPath(args[0]);
            ImageSource.PictureFolder = Path.Combine(Path.GetDirectoryName(requestFile), "pictures");

            Application application = new Application();
            Window window = new Window { Title = "GtkDocumentReader", Width = 900, Height = 700, Content = Program.CreateRootElement(args) };
            window.Loaded += delegate {
                SCAggregateConnector.Publish("gtk-document", new Version("1.0"), MessageEncoding.XML, File.ReadAllBytes(requestFile));
            };
            application.Run(window);
        }
    }
}
