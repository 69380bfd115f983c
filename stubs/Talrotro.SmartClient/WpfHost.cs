// Stand-in for the host application's WPF hosting layer, which is not part of this project.
// It holds only what the control uses: the base control with the host's scale and keys, and
// the host mnemonics, which are written to Trace here.
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Input;

namespace Talrotro.SmartClient.WpfHost {
    public enum BlpKeys {
        BLP_CANCEL,
        BLP_GO,
        BLP_HELP
    }

    public class BlpKeyDownEventArgs : EventArgs {
        public BlpKeys Key { get; set; }
        public bool Cancel { get; set; }
    }

    public class HostingControl : UserControl {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;

        public event EventHandler<BlpKeyDownEventArgs> TalrotroKeyDown;

        /// <summary>
        /// The host's Cancel, Go and Help keys come from Escape, Enter and F1 here.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            base.OnPreviewKeyDown(e);
            BlpKeys key;
            switch (e.Key) {
                case Key.Escape: key = BlpKeys.BLP_CANCEL; break;
                case Key.Enter: key = BlpKeys.BLP_GO; break;
                case Key.F1: key = BlpKeys.BLP_HELP; break;
                default: return;
            }
            var args = new BlpKeyDownEventArgs { Key = key };
            TalrotroKeyDown?.Invoke(this, args);
            e.Handled = args.Cancel;
        }
    }

    public static class WinTrv {
        public static void RunMnemonic(string mnemonic) {
            Trace.WriteLine("RunMnemonic " + mnemonic, "HOST");
        }
    }
}
