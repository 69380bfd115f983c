/*
 * Hosts the document reader control and connects it to an aggregate connector that pushes
 * documents in. A received payload is converted to BER if it arrives as XML, then decoded and
 * applied to the control on the control's dispatcher thread. The host also maps three keys to
 * mnemonics and applies a layout transform that divides by the device DPI, optionally multiplied
 * by the host's ScaleX/ScaleY. Clicked links are ignored, opened externally, or written as an XML
 * Response and sent back through the connector.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Talrotro.SmartClient.ClientServices.ApplicationAggregateProperties;
using Talrotro.SmartClient.WpfHost;
using Talrotro.GtkDocumentReader.Schema;
using System.Text;
using System.IO;
using System.Xml;
using System.Diagnostics;

namespace Talrotro.GtkDocumentReader {
	public static class Program {

		/// <summary>
		/// Replaced on every CreateRootElement call, so it refers to the most recently created
		/// wrapper.
		/// </summary>
		public static DocumentReaderWrapper Wrapper;

		public static UIElement CreateRootElement(string[] args) {
			Wrapper = new DocumentReaderWrapper ();
			return Wrapper;
		}
	}

	public class DocumentReaderWrapper : HostingControl {

		/// <summary>
		/// Static, so the static OnTalkBack and ScSendLinkClicked can reach it; each new wrapper
		/// overwrites it with its own connector.
		/// </summary>
		static SCAggregateConnector _connector;
		readonly GtkDocumentReaderControl _docReader;
		bool _scalingIsEnabled = false;
		ScaleTransform _scaler;
		/// <summary>
		/// These stay -1 until GetDpiScaling runs on Loaded, and EnableScale divides by them.
		/// </summary>
		double _dpiX = -1;
		double _dpiY = -1;

		public DocumentReaderWrapper() {
			Stopwatch sw = Stopwatch.StartNew ();
			// The reader control is created before the connector subscribes, so
			// OnAggregateReceived never sees a null _docReader.
			_docReader = new GtkDocumentReaderControl ();
			Content = _docReader;
			InitSmartClientSchemaMode ();

			SizeChanged += DocumentReaderWrapper_SizeChanged;
			TalrotroKeyDown += DocumentReaderWrapper_TalrotroKeyDown;

			Loaded += DocumentReaderWrapper_Loaded;
			Trace.WriteLine ("GtkDocumentReader:: Wrapper creation took " + sw.ElapsedMilliseconds + " ms", "INFO");
		}

		/// <summary>
		/// Each of the three recognised keys runs a mnemonic and sets Cancel; any other key falls
		/// through untouched.
		/// </summary>
		private void DocumentReaderWrapper_TalrotroKeyDown (object sender, BlpKeyDownEventArgs e)
		{
			//No Source KEY
			if (e.Key == BlpKeys.BLP_CANCEL) {
				WinTrv.RunMnemonic("<home><menu>");
				e.Cancel = true;
				return;
			}
			//GO KEY
			if (e.Key == BlpKeys.BLP_GO) {
				WinTrv.RunMnemonic("<home><cancel>");
				e.Cancel = true;
				return;
			}
			//HELP KEY
			if (e.Key == BlpKeys.BLP_HELP) {
				WinTrv.RunMnemonic("<home><help>");
				e.Cancel = true;
				return;
			}

			
		}

		void InitSmartClientSchemaMode() {
			_connector = new SCAggregateConnector ();
			_connector.Subscribe (OnAggregateReceived);
			_connector.AcceptExternalPropertyChanges ();
		}

		void DocumentReaderWrapper_Loaded (object sender, RoutedEventArgs e)
		{
			// DPI is read here, not in the constructor, because PresentationSource.FromVisual
			// returns null until the element is connected to a presentation source.
			GetDpiScaling ();
			EnableScale (_scalingIsEnabled);
		}

		public void GetDpiScaling() {
			// M11 and M22 are the device scale factors; at 144 DPI both are 1.5, so EnableScale
			// later uses 1/1.5 ≈ 0.667.
			var m = PresentationSource.FromVisual  (this).CompositionTarget.TransformToDevice;
			_dpiX = m.M11;
			_dpiY = m.M22;
		}

        public void EnableScale (bool enable)
        {
            _scalingIsEnabled = enable;
            if (enable)
            {
                // Combines the host scale with the inverse DPI. For example, ScaleX 2 on a 1.25
                // device gives 2 × 0.8 = 1.6.
                _scaler = new ScaleTransform (ScaleX * (1/_dpiX), ScaleY * (1/_dpiY));
                LayoutTransform = _scaler;
            }
            else
            {
                _scaler = null;
                // Even when disabled, the inverse DPI transform stays applied; only the
                // ScaleX/ScaleY factor is dropped, and _scaler is cleared so UpdateScale skips it.
                LayoutTransform = new ScaleTransform (1/_dpiX, 1/_dpiY);
			}
		}
		void UpdateScale()
		{
			// _scaler exists only while scaling is enabled, so this guard keeps UpdateScale from
			// touching a null transform.
			if (!_scalingIsEnabled)
				return;
			// Mutates the transform already assigned to LayoutTransform instead of assigning a new
			// one.
			_scaler.ScaleX = ScaleX * (1 / _dpiX);
			_scaler.ScaleY = ScaleY * (1 / _dpiY);
		}

		void DocumentReaderWrapper_SizeChanged (object sender, SizeChangedEventArgs e) {
			UpdateScale ();
		}


		/// <summary>
		/// The schema name and version are not used. The BER bytes are handed to a closure run
		/// asynchronously on the reader control's dispatcher, because the control must be changed
		/// on its own thread.
		/// </summary>
		void OnAggregateReceived(string schemaName, Version version, MessageEncoding encoding, byte[] data) {
			byte[] berData = null;
			// This catch covers the XML conversion and the scheduling; decode errors thrown later
			// on the dispatcher thread are caught inside the action.
			try {
				// Any other encoding leaves berData null, and decoding then fails inside the action.
				switch (encoding) {
				case MessageEncoding.XML:
					berData = GtkDocumentBerDecoder.ConvertXmlEncodedToBer (data);
					break;
				case MessageEncoding.BER:
					berData = data;
					break;
				}
                Action action = () =>
                {
                    Stopwatch sw = Stopwatch.StartNew();
                    GtkDocumentSchema.Properties properties;
                    try {
                        // A decode failure is logged and the update is dropped, leaving the
                        // previously shown document in place.
                        properties = GtkDocumentBerDecoder.DecodeBer(berData);
                    }
                    catch (Exception ex) {
                        Trace.WriteLine (ex.ToString (), "ERROR");
                        return;
                    }
                    _docReader.OnPropertiesChange(properties);
                    Trace.WriteLine("GtkDocumentReaderControl::Decode/process Aggregate took " + sw.ElapsedMilliseconds + " ms", "INFO");
                };
                // BeginInvoke returns at once, so this method finishes before decoding happens,
                // and the outer catch never sees errors from the action.
                _docReader.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,action);
			}
			catch (Exception ex) {
				Trace.WriteLine (ex.ToString (), "ERROR");

			}
		}

		/// <summary>
		/// Adds the namespace only when the root tag is exactly "&lt;Response&gt;", prepends a
		/// UTF-8 declaration if that exact text is absent, then sends the UTF-8 bytes as XML
		/// through the shared connector.
		/// </summary>
		static void OnTalkBack (string schemaName, Version schemaVersion, string talkbackxml) {
			talkbackxml = talkbackxml.Replace ("<Response>", "<Response xmlns='urn:x-talrotro-com:gtkdocument'>");
			if (talkbackxml.IndexOf ("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>") < 0) {
				talkbackxml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" + talkbackxml;
			}
			_connector.Send (schemaName, schemaVersion, MessageEncoding.XML, new UTF8Encoding ().GetBytes(talkbackxml));
		}

        public static void ScSendLinkClicked(string uri)
        {
            if (uri == "internal:error")
            {
                // ignore - links of  the type "error" are those which are not clickable and which should not cause any action!
            }
            else if (uri == "internal:insensitive")
            {
                //do nothing - trying to click on a link of type 'insensitive' shouldn't do any action
            }
            else if (uri.StartsWith("http://"))
            {
                // this is an external URL - open in a browser - no Component Id needed
                SystemUtils.OpenUrl(uri);
            }
            else
            {
                // Builds "<Response><linkClicked><link>uri</link></linkClicked></Response>", with
                // WriteString escaping characters such as & and <. No XML declaration is written
                // here, so OnTalkBack prepends one.
                TextWriter sw = new StringWriter();
                XmlTextWriter wr = new XmlTextWriter(sw);
                wr.WriteStartElement("Response");
                wr.WriteStartElement("linkClicked");
                wr.WriteStartElement("link");
                wr.WriteString(uri);
                wr.WriteEndElement();
                wr.WriteEndElement();
                wr.WriteEndElement();
                // The schema name and version for the reply are fixed here, not taken from the
                // received aggregate.
                OnTalkBack("gtk-document", new Version("1.0"), sw.ToString ());
            }
        }
    }
}
