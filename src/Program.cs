/*
 * Re-saves every .docx file in the working directory through one hidden Word instance, opening
 * each with Word's repair option on. Each file is moved to a temporary path, opened from there and
 * saved back under its original path, so the original path holds only Word's re-saved output. If
 * opening or saving fails, the temporary copy is moved back and the loop goes on to the next file.
 * The shared Word application is quit in a finally block once the loop ends or is cut short.
 */
using System;
using System.IO;
using Microsoft.Office.Interop.Word;

namespace FixProblemDocxFiles {
    internal class Program {
        static void Main(string[] args) {
            try
            {
                var wordApp = new Microsoft.Office.Interop.Word.Application();
                wordApp.Visible = false;
                try
                {
                    // Matching ignores case, so both .docx and .DOCX are picked up; only the top
                    // level of the working directory is searched.
                    foreach (string fileName in Directory.GetFiles(".", "*.DOCX", new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive }))
                    {
                        Console.WriteLine($"Saving {fileName}");
                        var fullSourcePath = Path.GetFullPath(fileName);
                        // The original extension is appended to the random name (for example
                        // "x1y2z3a4.b5c" becomes "x1y2z3a4.b5c.docx"), so Word sees a .docx file.
                        var tempName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.GetExtension(fullSourcePath);
                        // Moving frees the original path for SaveAs2 and keeps the source for a
                        // restore. An exception here falls outside the per-file catch, so it ends
                        // the loop.
                        File.Move(fullSourcePath, tempName);
                        // OpenNoRepairDialog takes every argument by ref as object, hence these
                        // boxed locals.
                        object oFileName = tempName;
                        object oConfirmConversions = false;
                        object oReadOnly = false;
                        object oAddToRecentFiles = false;
                        object oPasswordDocument = "";
                        object oPasswordTemplate = "";
                        object oRevert = true;
                        object oWritePasswordDocument = "";
                        object oWritePasswordTemplate = "";
                        object oFormat = 0;
                        object oEncoding = Microsoft.Office.Core.MsoEncoding.msoEncodingAutoDetect;
                        object oVisible = false;
                        object oOpenAndRepair = true;
                        object oDocumentDirection = 0;
                        object oNoEncodingDialog = true;
                        object oXMLTransform = "";
                        // Stays null unless the open succeeds, which tells the catch whether there
                        // is a document to close.
                        Document document = null;
                        try
                        {
                            document = wordApp.Documents
                                .OpenNoRepairDialog(ref oFileName
                                    , ref oConfirmConversions
                                    , ref oReadOnly
                                    , ref oAddToRecentFiles
                                    , ref oPasswordDocument
                                    , ref oPasswordTemplate
                                    , ref oRevert
                                    , ref oWritePasswordDocument
                                    , ref oWritePasswordTemplate
                                    , ref oFormat
                                    , ref oEncoding
                                    , ref oVisible
                                    , ref oOpenAndRepair
                                    , ref oDocumentDirection
                                    , ref oNoEncodingDialog
                                    , ref oXMLTransform
                                    );
                            document.SaveAs2(fullSourcePath);
                            document.Close(Microsoft.Office.Interop.Word.WdSaveOptions.wdDoNotSaveChanges);
                            document = null;
                        } catch (Exception exception) {
                            // Return the source back to what it was, over any partial file that
                            // SaveAs2 left, once Word lets go of it.
                            document?.Close(Microsoft.Office.Interop.Word.WdSaveOptions.wdDoNotSaveChanges);
                            File.Move(tempName, fullSourcePath, true);
                            Console.WriteLine($"Error {exception}");
                        }
                    }
                }
                finally
                {
                    // Runs even when enumeration or a move throws, so the hidden Word process is
                    // asked to exit.
                    wordApp.Quit(Microsoft.Office.Interop.Word.WdSaveOptions.wdDoNotSaveChanges);
                    wordApp = null;
                }
            } catch (Exception allError) {
                Console.WriteLine($"Error {allError}");
            }
            // Keeps the console window open until the user has read the output.
            Console.WriteLine("Press ENTER to close.");
            Console.ReadLine();
        }
    }
}
