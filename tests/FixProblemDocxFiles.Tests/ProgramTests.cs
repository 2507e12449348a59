/*
 * Runs the program's entry point in temporary folders of .docx files and checks what it prints and
 * leaves on disk. Each test builds files with MakeDocument, runs Main through RunProgram inside
 * the folder, then reads them back with ReadText or compares raw bytes. Good documents must keep
 * their text, and a bad file must come back byte for byte while later files are still saved.
 */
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
            // A fresh empty folder, so the program sees only the files made here.
            var folder = Directory.CreateTempSubdirectory().FullName;
            MakeDocument(Path.Combine(folder, "Report.docx"), "Quarterly report");
            // The upper-case extension checks that such names are picked up too.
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
            // A damaged document opens, but saving it fails after the new file is begun.
            var damagedPath = Path.Combine(folder, "Damaged.DOCX");
            MakeDocument(damagedPath, "Damaged text");
            var damagedBytes = File.ReadAllBytes(damagedPath);
            // The part's compressed data follows its name and extra field in the local zip header.
            var nameStart = damagedBytes.AsSpan().IndexOf("word/document.xml"u8);
            // In the local zip header the extra-field length is the two bytes just before the
            // name, so with no extra field the data starts 17 bytes after the name.
            var dataStart = nameStart + "word/document.xml".Length + BitConverter.ToUInt16(damagedBytes, nameStart - 2);
            // Overwrites eight bytes of the compressed part, so opening succeeds but reading the
            // part during the save fails.
            Array.Fill(damagedBytes, (byte)0xFF, dataStart + 2, 8);
            File.WriteAllBytes(damagedPath, damagedBytes);
            MakeDocument(Path.Combine(folder, "Good.DOCX"), "Still saved");

            var output = RunProgram(folder);

            Assert.Equal(brokenBytes, File.ReadAllBytes(brokenPath));
            // Both bad files must end up exactly as they were before the run.
            Assert.Equal(damagedBytes, File.ReadAllBytes(damagedPath));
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
                // The program is run from inside the folder, which is why the expected output
                // shows "./" paths.
                Directory.SetCurrentDirectory(folder);
                Console.SetOut(output);
                // A single line of input answers the closing ENTER prompt, so the run does not
                // wait on input.
                Console.SetIn(new StringReader(Environment.NewLine));
                Assembly.Load("FixProblemDocxFiles").EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                // The console and directory are restored in the finally block, so a throwing Main
                // does not leave them redirected for later tests.
                Console.SetOut(consoleOut);
                Console.SetIn(consoleIn);
                Directory.SetCurrentDirectory(currentDirectory);
            }
            return output.ToString();
        }
    }
}
