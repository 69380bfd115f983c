// Stand-in for the host application's client services, which are not part of this project:
// the aggregate connector that carries requests and answers between host and control, and the
// image service that hands pictures out by id, here from a folder of files named by id.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Talrotro.SmartClient.ClientServices.ApplicationAggregateProperties {
    public enum MessageEncoding {
        XML,
        BER
    }

    public class SCAggregateConnector {
        static readonly List<SCAggregateConnector> _accepting = new List<SCAggregateConnector>();
        Action<string, Version, MessageEncoding, byte[]> _handlers;

        public void Subscribe(Action<string, Version, MessageEncoding, byte[]> handler) {
            _handlers += handler;
        }

        public void AcceptExternalPropertyChanges() {
            _accepting.Add(this);
        }

        /// <summary>
        /// The host's side: hands a message to every connector that accepts external changes.
        /// </summary>
        public static void Publish(string schemaName, Version version, MessageEncoding encoding, byte[] data) {
            foreach (SCAggregateConnector connector in _accepting.ToArray()) {
                connector._handlers?.Invoke(schemaName, version, encoding, data);
            }
        }

        public void Send(string schemaName, Version version, MessageEncoding encoding, byte[] data) {
            Trace.WriteLine(schemaName + " " + version + " " + encoding + ": " + Encoding.UTF8.GetString(data), "HOST");
        }
    }
}

namespace Talrotro.SmartClient.ClientServices {
    public class ScGetImageResult {
        public bool IsCompleted { get; set; }
        public string ImagePath { get; set; }
    }

    public delegate void ScGetImageEventHandler(uint imageId, Guid cookie, ScGetImageResult result);

    public static class ImageSource {
        /// <summary>
        /// The folder that holds the pictures, each named by its id (for example 1001.png).
        /// </summary>
        public static string PictureFolder { get; set; }

        public static void GetImageById(uint id, Guid cookie, ScGetImageEventHandler handler) {
            string path = null;
            if (PictureFolder != null && Directory.Exists(PictureFolder)) {
                path = Directory.GetFiles(PictureFolder, id + ".*").FirstOrDefault();
            }
            handler(id, cookie, new ScGetImageResult { IsCompleted = path != null, ImagePath = path == null ? null : Path.GetFullPath(path) });
        }
    }
}
