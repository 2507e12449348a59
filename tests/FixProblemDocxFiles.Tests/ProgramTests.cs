using System;
using System.IO;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace FixProblemDocxFiles.Tests {
    public class ProgramTests {
        [Fact]
        public void SavesEachWordDocumentUnderItsOwnName() {
            var folder = Directory.CreateTempSubdirectory().FullName;
            MakeDocument(Path.Combine(folder, "Report.docx"), "Quarterly report");
            MakeDocument(Path.Combine(folder, "Memo.DOCX"), "Staff memo");

            var output = RunProgram(folder);

            Assert.Contains("Saving ./Report.docx", output);
            Assert.Contains("Saving ./Memo.DOCX", output);
            Assert.Equal("Quarterly report", ReadText(Path.Combine(folder, "Report.docx")));
            Assert.Equal("Staff memo", ReadText(Path.Combine(folder, "Memo.DOCX")));
            Assert.DoesNotContain("Error", output);
            Assert.EndsWith("Press ENTER to close." + Environment.NewLine, output);
        }

        [Fact]
        public void PutsBackAFileThatIsNotAWordDocumentAndGoesOn() {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var brokenPath = Path.Combine(folder, "Broken.DOCX");
            File.WriteAllText(brokenPath, "plain text, not a document");
            var brokenBytes = File.ReadAllBytes(brokenPath);
            MakeDocument(Path.Combine(folder, "Good.DOCX"), "Still saved");

            var output = RunProgram(folder);

            Assert.Equal(brokenBytes, File.ReadAllBytes(brokenPath));
            Assert.Contains("Error", output);
            Assert.Contains("Saving ./Good.DOCX", output);
            Assert.Equal("Still saved", ReadText(Path.Combine(folder, "Good.DOCX")));
        }

        private static void MakeDocument(string path, string text) {
            using var document = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
            document.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text(text)))));
        }

        private static string ReadText(string path) {
            using var document = WordprocessingDocument.Open(path, false);
            return document.MainDocumentPart.Document.Body.InnerText;
        }

        // Runs the program's Main in the folder, with ENTER on standard input, and returns what it printed.
        private static string RunProgram(string folder) {
            var currentDirectory = Directory.GetCurrentDirectory();
            var output = new StringWriter();
            var consoleOut = Console.Out;
            var consoleIn = Console.In;
            try
            {
                Directory.SetCurrentDirectory(folder);
                Console.SetOut(output);
                Console.SetIn(new StringReader(Environment.NewLine));
                Assembly.Load("FixProblemDocxFiles").EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetOut(consoleOut);
                Console.SetIn(consoleIn);
                Directory.SetCurrentDirectory(currentDirectory);
            }
            return output.ToString();
        }
    }
}
