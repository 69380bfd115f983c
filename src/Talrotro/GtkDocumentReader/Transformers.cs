/*
 * Chooses the document transformer from the Type string of a deserialized Document; "help" and
 * "hl" both yield a TransformerHelp.
 */
using System;
using System.Diagnostics;
using Talrotro.GtkDocumentReader;
using GtkDocumentSchema;

namespace Talrotro.GtkDocumentReader {
    class Transformers {
        public static ITransformer Create(Document doc)
        {
            switch (doc.Type)
            {
                case "news":
                    return new TransformerNews();
                case "error":
                    return new TransformerError();
                case "hr":
                    return new TransformerHr();
                case "help":
                    return new TransformerHelp();
                case "hl":
                    return new TransformerHelp();
            }
            // A null or unrecognized type is traced and yields null instead of throwing.
            Trace.WriteLine("Unknown document type: " + doc.Type);
            return null;
        }
    }
}
