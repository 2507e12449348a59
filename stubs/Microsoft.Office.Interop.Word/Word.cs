// Stands in for Word's interop assembly, which no registry here serves and which needs Word
// itself. It opens and saves .docx files through DocumentFormat.OpenXml and does not repair them.
using System.Collections.Generic;
using DocumentFormat.OpenXml.Packaging;

namespace Microsoft.Office.Core {
    public enum MsoEncoding {
        msoEncodingAutoDetect
    }
}

namespace Microsoft.Office.Interop.Word {
    public enum WdSaveOptions {
        wdDoNotSaveChanges
    }

    public class Application {
        public bool Visible { get; set; }

        public Documents Documents { get; } = new Documents();

        // Closes every document still open, without saving.
        public void Quit(WdSaveOptions SaveChanges) {
            foreach (var document in Documents.OpenDocuments.ToArray())
            {
                document.Close(SaveChanges);
            }
        }
    }

    public class Documents {
        internal readonly List<Document> OpenDocuments = new List<Document>();

        // Opens the file read-only; the package throws when it is not a Word document. The other
        // arguments are taken as Word takes them and not used.
        public Document OpenNoRepairDialog(ref object FileName, ref object ConfirmConversions
            , ref object ReadOnly, ref object AddToRecentFiles, ref object PasswordDocument
            , ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument
            , ref object WritePasswordTemplate, ref object Format, ref object Encoding
            , ref object Visible, ref object OpenAndRepair, ref object DocumentDirection
            , ref object NoEncodingDialog, ref object XMLTransform) {
            var document = new Document(this, WordprocessingDocument.Open((string)FileName, false));
            OpenDocuments.Add(document);
            return document;
        }
    }

    public class Document {
        private readonly Documents Owner;
        private readonly WordprocessingDocument Package;

        internal Document(Documents owner, WordprocessingDocument package) {
            Owner = owner;
            Package = package;
        }

        // Writes the open document to FileName as a new .docx.
        public void SaveAs2(object FileName) {
            Package.Clone((string)FileName).Dispose();
        }

        public void Close(WdSaveOptions SaveChanges) {
            Package.Dispose();
            Owner.OpenDocuments.Remove(this);
        }
    }
}
