/*
 * Drives Form1 through its real buttons and modal dialogs and checks the files it writes in a
 * temporary folder made for each test. The constructor creates the folder, and Dispose deletes it
 * along with any outputs. Press clicks a button while a timer answers each dialog that opens,
 * either by typing a path into the open dialog or by pressing OK or Cancel. AllControls walks a
 * dialog's control tree to find those boxes and buttons. The assertions check output bytes, the
 * form's title and label1's text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MailConv.Tests
{
    public class Form1Tests : IDisposable
    {
        // No folder of the path has a dot: Form1 cuts the name at the first dot it finds.
        private readonly string dir = Path.Combine(Path.GetTempPath(), "mailconv" + Guid.NewGuid().ToString("N"));

        public Form1Tests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Presses one of Form1's buttons and answers the modal dialogs it opens, in turn: a path
        /// goes into the open dialog's file-name box, "OK" or "Cancel" presses that button.
        /// </summary>
        private static void Press(Form1 form, string button, params string[] answers)
        {
            var queue = new Queue<string>(answers);
            // Dialogs already answered are skipped, so one that is still visible while closing is
            // not answered twice and a later tick waits for the next dialog.
            var answered = new List<Form>();
            // A Windows Forms timer ticks on the UI thread, so it keeps firing inside the modal
            // loop that the blocked PerformClick call is running.
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>()
                        .FirstOrDefault(f => f != form && f.Visible && !answered.Contains(f));
                    // With no new dialog, or no answers left, the tick waits for the next one.
                    if (dialog == null || queue.Count == 0) return;
                    answered.Add(dialog);
                    string answer = queue.Dequeue();
                    List<Control> all = AllControls(dialog).ToList();
                    // Any answer other than OK or Cancel is taken as a file path.
                    if (answer != "OK" && answer != "Cancel")
                    {
                        // The first combo box that takes typed text is used as the file-name box;
                        // the path is typed there and Open is pressed.
                        all.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = answer;
                        answer = "Open";
                    }
                    // The button is found by its caption; First throws if the dialog has none.
                    all.OfType<Button>().First(b => b.Text == answer).PerformClick();
                };
                timer.Start();
                ((Button)form.Controls[button]).PerformClick();
            }
            // Every answer must have been used, so a dialog that should have opened but did not
            // fails the test.
            Assert.Empty(queue);
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            // Depth-first, each control before its children.
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in AllControls(c)) yield return child;
            }
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void StartTurnsOffMaximizeAndMinimizeBoxes()
        {
            using (var form = new Form1())
            {
                form.Show();
                Assert.False(form.MaximizeBox);
                Assert.False(form.MinimizeBox);
            }
        }

        [Fact]
        public void ExeToTxtWritesUpperCaseHexThirtyTwoBytesALine()
        {
            // Byte values 0, 7, 14 and so on, wrapping past 255.
            byte[] bytes = Enumerable.Range(0, 2100).Select(i => (byte)(i * 7)).ToArray();
            string exe = Path.Combine(dir, "tool.exe");
            File.WriteAllBytes(exe, bytes);
            using (var form = new Form1())
            {
                form.Show();
                Press(form, "bEtoT", exe);
                string txt = Path.Combine(dir, "tool.txt");
                string[] lines = File.ReadAllLines(txt);
                // At 32 bytes a line, 2100 bytes give 65 full lines of 64 hex digits (2080 bytes),
                // plus a last line of 20 bytes, which is 40 digits.
                Assert.Equal(66, lines.Length);
                Assert.All(lines.Take(65), l => Assert.Equal(64, l.Length));
                Assert.Equal(40, lines[65].Length);
                // BitConverter gives upper-case pairs joined by dashes, so without the dashes it
                // must equal all lines joined.
                Assert.Equal(BitConverter.ToString(bytes).Replace("-", ""), string.Concat(lines));
                Assert.Equal("Save File Name: " + txt, form.Controls["label1"].Text);
            }
        }

        [Fact]
        public void TxtToExeJoinsLinesOfAnyLengthIntoBytes()
        {
            // Lines of 4, 6 and 2 digits with mixed CRLF and LF endings; lower-case "ab" must
            // become 0xAB.
            string txt = Write("data.txt", "4D5A\r\n00FF10\nab\r\n");
            using (var form = new Form1())
            {
                form.Show();
                Press(form, "bTtoE", txt);
            }
            Assert.Equal(new byte[] { 0x4D, 0x5A, 0x00, 0xFF, 0x10, 0xAB }, File.ReadAllBytes(Path.Combine(dir, "data.exe")));
        }

        [Theory]
        [InlineData("4D5\r\n")]
        [InlineData("4D5G\r\n")]
        public void TxtToExeWritesNoFileAndShowsAFailureForAnOddCountOrANonHexDigit(string text)
        {
            string txt = Write("data.txt", text);
            using (var form = new Form1())
            {
                form.Show();
                // The extra OK closes the failure message.
                Press(form, "bTtoE", txt, "OK");
                Assert.Equal("変換失敗", form.Text);
                Assert.Equal("", form.Controls["label1"].Text);
            }
            Assert.False(File.Exists(Path.Combine(dir, "data.exe")));
        }

        [Theory]
        [InlineData("bEtoT", "in.txt")]
        [InlineData("bTtoE", "in.exe")]
        public void AFailedWriteShowsAFailure(string button, string output)
        {
            string input = Write("in.hex", "4D5A");
            // Opening this file with FileShare.None below makes the write fail. The first OK
            // confirms overwriting it, and the second closes the failure message.
            string target = Write(output, "old");
            using (var form = new Form1())
            using (File.Open(target, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                form.Show();
                Press(form, button, input, "OK", "OK");
                Assert.Equal("変換失敗", form.Text);
            }
        }

        [Theory]
        [InlineData("bEtoT", "in.txt", "34443541")]
        [InlineData("bTtoE", "in.exe", "MZ")]
        public void AnExistingOutputIsKeptOnCancelAndOverwrittenOnOk(string button, string output, string expected)
        {
            // Taken as bytes, "4D5A" is 0x34 0x44 0x35 0x41, so its hex text is "34443541". Taken
            // as hex, it is 0x4D 0x5A, which is "MZ".
            string input = Write("in.hex", "4D5A");
            string target = Write(output, "old");
            using (var form = new Form1())
            {
                form.Show();
                Press(form, button, input, "Cancel");
                Assert.Equal("old", File.ReadAllText(target));
                Press(form, button, input, "OK");
                Assert.Equal(expected, File.ReadAllText(target));
            }
        }

        [Fact]
        public void CancellingTheOpenDialogWritesNothing()
        {
            string exe = Write("tool.exe", "MZ");
            using (var form = new Form1())
            {
                form.Show();
                Press(form, "bEtoT", "Cancel");
            }
            // Only the input file may remain.
            Assert.Equal(new[] { exe }, Directory.GetFiles(dir));
        }
    }
}
