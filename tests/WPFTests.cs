/*
 * xUnit tests that load the WPF object into a fresh V8 and drive it only through Get, Set and
 * Call. Dialog members block until a button is pressed, so ClickLater arms a timer before each
 * Call. The timer finds the dialog among the open forms and clicks it. The Shutdown test runs on
 * its own thread, so the dispatcher it stops is not the test runner's.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using valratia.plugin.net.bridge;
using valratia.plugin.net.bridge.UI;
using Xunit;

namespace tests
{
    public class WPFTests
    {
        private static V8ObjectImp Load(V8 v8)
        {
            new WPF(v8);
            return (V8ObjectImp)v8.Attached["WPF"];
        }

        // Clicks the button of that text in the open dialog, once it shows, after choosing the filter given.
        private static void ClickLater(string text, int filter = -1)
        {
            // A WinForms timer ticks on the message loop of its own thread, which a modal dialog
            // shown by Call keeps pumping while Call blocks. Ticks come every 200 ms until a
            // button with the given text appears.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 200;
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    Control[] controls = All(form).ToArray();
                    Button button = controls.OfType<Button>().FirstOrDefault(b => b.Text == text);
                    if (button == null)
                    {
                        continue;
                    }
                    // Stopping before the click keeps this timer from later pressing a button in
                    // the next test's dialog.
                    timer.Stop();
                    if (filter >= 0)
                    {
                        // The filter is taken from the only combo box with exactly two items, and
                        // First throws if there is none. Indexes 0 and 1 are expected to yield the
                        // .rtf and .txt files that the assertions below look for.
                        controls.OfType<ComboBox>().First(c => c.Items.Count == 2).SelectedIndex = filter;
                    }
                    button.PerformClick();
                    return;
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Depth-first, pre-order: each child comes before its own descendants.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child))
                {
                    yield return grandChild;
                }
            }
        }

        [Fact]
        public void LoadingAttachesWPFAndPassesAsyncSetterToTheHost()
        {
            V8 v8 = new V8();
            V8ObjectImp wpf = Load(v8);
            // A string "true" goes in, a bool true comes out of Get, and the host's AsyncSetter
            // must match.
            wpf.Set("asyncSetter", "true");
            Assert.True(v8.AsyncSetter());
            Assert.Equal(true, wpf.Get("asyncSetter"));
        }

        [Fact]
        public void FolderBrowserDialogReturnsTheFolderOnOKAndNullOnCancel()
        {
            V8ObjectImp wpf = Load(new V8());
            string folder = Path.GetTempPath().TrimEnd('/');
            // Arm before Call, since Call does not return until the dialog closes.
            ClickLater("OK");
            Assert.Equal(folder, wpf.Call("FolderBrowserDialog", "Pick a folder", folder));
            ClickLater("Cancel");
            Assert.Null(wpf.Call("FolderBrowserDialog", "Pick a folder", folder));
        }

        [Fact]
        public void SaveEULADialogWritesRichOrPlainTextByFilter()
        {
            V8ObjectImp wpf = Load(new V8());
            // A fresh random folder, made current, so each glob below finds exactly the one file
            // Assert.Single expects.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);

            ClickLater("Save", 0);
            Assert.Null(wpf.Call("SaveEULADialog", @"{\rtf1\ansi {\b Licence} terms}", "rtf"));
            ClickLater("Save", 1);
            Assert.Null(wpf.Call("SaveEULADialog", "Plain licence terms", "txt"));

            string[] rtf = Directory.GetFiles(folder, "*.rtf");
            string[] txt = Directory.GetFiles(folder, "*.txt");
            Assert.Contains(@"\b", File.ReadAllText(Assert.Single(rtf)));
            Assert.Contains("Plain licence terms", File.ReadAllText(Assert.Single(txt)));
        }

        [Fact]
        public void PrintEULADialogReturnsNullOnCancel()
        {
            V8ObjectImp wpf = Load(new V8());
            ClickLater("Cancel");
            Assert.Null(wpf.Call("PrintEULADialog", "Licence terms"));
        }

        [Fact]
        public void ShutdownEndsTheDispatcherOfTheCallingThread()
        {
            DispatcherTimer timer = null;
            Dispatcher dispatcher = null;
            // The timer and Shutdown must share this thread's dispatcher; after Join, both
            // assertions check that dispatcher from the test thread.
            Thread thread = new Thread(() =>
            {
                V8ObjectImp wpf = Load(new V8());
                timer = (DispatcherTimer)wpf.Call("DispatcherTimer");
                dispatcher = Dispatcher.CurrentDispatcher;
                wpf.Call("Shutdown");
            });
            thread.Start();
            thread.Join();
            Assert.Same(dispatcher, timer.Dispatcher);
            Assert.True(dispatcher.HasShutdownStarted);
        }
    }
}
