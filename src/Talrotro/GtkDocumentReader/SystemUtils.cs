/*
 * Opens an absolute http or https URL through Process.Start, and shows an error message box for
 * any other input or when starting fails.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Media.Effects;
using Microsoft.Win32;

namespace Talrotro.GtkDocumentReader
{
    class SystemUtils
    {
        public static void OpenUrl(string url)
        {
            try
            {
                Uri uri;
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri) ||
                    (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                    throw new ArgumentException("Unsupported url", "url");

                var process = new Process { StartInfo = { FileName = uri.AbsoluteUri } };
                process.Start();
            }
            catch (Exception)
            {
                MessageBox.Show("Unable to run default WebBrowser to navigate to\n" + url, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
