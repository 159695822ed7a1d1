/*
 * Builds a script-facing object of factories, dialogs and printing, and attaches it to the V8 host
 * under the name "WPF". Most entries are lambdas that forward to a WPF* helper, either to create a
 * new element or brush or to set an attached layout value on an element. The save and print
 * entries first try to load the given string as RTF into a WinForms RichTextBox and fall back to
 * plain text. Printing spreads state across three members: the print lambda stores the filled box
 * in rtfBox, BeginPrint resets currentPrintedCharacter, and each PrintPage call asks the rich edit
 * control through EM_FORMATRANGE to render one page and advances that cursor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace valratia.plugin.net.bridge.UI
{
    /// <summary>
    /// All registration happens in the constructor, so creating an instance is what publishes the
    /// WPF object to scripts. The instance must stay reachable while a print job runs, because its
    /// fields carry printing state between handlers.
    /// </summary>
    public class WPF
    {
        /// <summary>
        /// Sequential layout makes the marshaler lay the four ints out in native order, as
        /// EM_FORMATRANGE expects. In this file the values are twips.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
        /// <summary>
        /// Range of character positions to format: cpMin is the first character and cpMax is the
        /// end of the range.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CHARRANGE
        {
            public int cpMin;
            public int cpMax;
        }
        /// <summary>
        /// Managed copy of the native format-range block. Field order and types must stay as they
        /// are, because the struct is copied byte for byte into unmanaged memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct FORMATRANGE
        {
            public IntPtr hdc;
            public IntPtr hdcTarget;
            public RECT rc;
            public RECT rcPage;
            public CHARRANGE chrg;
        }

        private const int WM_USER = 0x0400;
        /// <summary>
        /// Works out to 0x0400 + 57, the rich edit message that formats and optionally renders a
        /// range of text onto a device context.
        /// </summary>
        private const int EM_FORMATRANGE = WM_USER + 57;
        /// <summary>
        /// Index of the first character not yet printed. PrintBegin sets it to 0 and each PrintPage
        /// call moves it to the value the control returns.
        /// </summary>
        private int currentPrintedCharacter = 0;
        /// <summary>
        /// Box that PrintPage reads from. It is null until PrintEULADialog assigns it, just before
        /// calling Print.
        /// </summary>
        private System.Windows.Forms.RichTextBox rtfBox;

        /// <summary>
        /// Kept so the asyncSetter property can reach the host after construction.
        /// </summary>
        protected V8 m_v8;

        /// <summary>
        /// Sends the format-range message straight to the RichTextBox window handle, with a pointer
        /// to the marshaled struct as lparam.
        /// </summary>
        [DllImport("User32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);

        public WPF(V8 v8)
        {
            m_v8 = v8;
            // Writes the running CLR version to the host log once, when the bridge is built.
            v8.Log(V8LogMessage.Info, ".NET version loaded: " + System.Environment.Version.ToString());

            // Every Method and Property registered on this object becomes a member of the
            // script-side WPF object.
            V8ObjectImp o = new V8ObjectImp(v8);

            // Zero-argument factories build a new element on each call, so two calls never share
            // an instance.
            o.Method("Window", () => { return WPFWindow.Create(v8); });

            o.Method("Grid", () => { return WPFGrid.Create(v8); });
            o.Method("ColumnDefinition", () => { return WPFGrid.ColumnDefinition(v8); });
            o.Method("RowDefinition", () => { return WPFGrid.RowDefinition(v8); });
            // Two-argument setters pass the script's element and value straight through to the
            // helper and return whatever it returns.
            o.Method("SetGridColumn", (c, n) => { return WPFGrid.SetColumn(c, n); });
            o.Method("SetGridRow", (c, n) => { return WPFGrid.SetRow(c, n); });
            o.Method("SetGridColumnSpan", (c, n) => { return WPFGrid.SetColumnSpan(c, n); });
            o.Method("SetGridRowSpan", (c, n) => { return WPFGrid.SetRowSpan(c, n); });
            o.Method("SetZIndex", (c, n) => { return WPFGrid.SetZIndex(c, n); });
            o.Method("SetGridSharedSizeScope", (c, n) => { return WPFGrid.SharedSizeScope(c, n); });

            o.Method("Canvas", () => { return WPFCanvas.Create(v8); });
            o.Method("SetCanvasTop", (c, n) => { return WPFCanvas.SetTop(c, n); });
            o.Method("SetCanvasBottom", (c, n) => { return WPFCanvas.SetBottom(c, n); });
            o.Method("SetCanvasLeft", (c, n) => { return WPFCanvas.SetLeft(c, n); });
            o.Method("SetCanvasRight", (c, n) => { return WPFCanvas.SetRight(c, n); });

            o.Method("TextBlock", () => { return WPFTextBlock.Create(v8); });
            o.Method("Run", () => { return WPFRun.Create(v8); });
            o.Method("Hyperlink", () => { return WPFHyperlink.Create(v8); });
            o.Method("Image", () => { return WPFImage.Create(v8); });

            o.Method("StackPanel", () => { return WPFStackPanel.Create(v8); });

            o.Method("DockPanel", () => { return WPFDockPanel.Create(v8); });
            o.Method("SetDock", (ob, d) => { return WPFDockPanel.Dock(ob, d); });

            o.Method("WrapPanel", () => { return WPFWrapPanel.Create(v8); });

            o.Method("TabPanel", () => { return WPFTabPanel.Create(v8); });

            o.Method("TabControl", () => { return WPFTabControl.Create(v8); });
            o.Method("TabItem", () => { return WPFTabItem.Create(v8); });

            o.Method("Expander", () => { return WPFExpander.Create(v8); });

            o.Method("ScrollViewer", () => { return WPFScrollViewer.Create(v8); });
            o.Method("SetVerticalScrollBarVisibility", (c, n) => { return WPFScrollViewer.SetVerticalScrollBarVisibility(c, n); });
            o.Method("SetHorizontalScrollBarVisibility", (c, n) => { return WPFScrollViewer.SetHorizontalScrollBarVisibility(c, n); });

            o.Method("Viewbox", () => { return WPFViewbox.Create(v8); });

            o.Method("Button", () => { return WPFButton.Create(v8); });
            o.Method("CheckBox", () => { return WPFCheckBox.Create(v8); });
            o.Method("RadioButton", () => { return WPFRadioButton.Create(v8); });
            o.Method("ListBox", () => { return WPFListBox.Create(v8); });
            o.Method("ListBoxItem", () => { return WPFListBoxItem.Create(v8); });
            o.Method("ComboBox", () => { return WPFComboBox.Create(v8); });
            o.Method("ComboBoxItem", () => { return WPFComboBoxItem.Create(v8); });
            o.Method("GridSplitter", () => { return WPFGridSplitter.Create(v8); });
            o.Method("TreeView", () => { return WPFTreeView.Create(v8); });
            o.Method("TreeViewItem", () => { return WPFTreeViewItem.Create(v8); });
            o.Method("TreeViewItemWide", () => { return WPFTreeViewItemWide.Create(v8); });
            o.Method("ProgressBar", () => { return WPFProgressBar.Create(v8); });
            o.Method("Slider", () => { return WPFSlider.Create(v8); });
            o.Method("Border", () => { return WPFBorder.Create(v8); });

            o.Method("ContextMenu", () => { return WPFContextMenu.Create(v8); });
            o.Method("MenuItem", () => { return WPFMenuItem.Create(v8); });

            o.Method("KeyBinding", () => { return WPFKeyBinding.Create(v8); });
            o.Method("Command", () => { return WPFCommand.Create(v8); });
            o.Method("CommandBinding", () => { return WPFCommandBinding.Create(v8); });

            o.Method("TextBox", () => { return WPFTextBox.Create(v8); });
            o.Method("PasswordBox", () => { return WPFPasswordBox.Create(v8); });
            o.Method("Label", () => { return WPFLabel.Create(v8); });

            o.Method("List", () => { return WPFList.Create(v8); });
            o.Method("ListItem", () => { return WPFListItem.Create(v8); });

            o.Method("Paragraph", () => { return WPFParagraph.Create(v8); });
            o.Method("Section", () => { return WPFSection.Create(v8); });
            o.Method("Span", () => { return WPFSpan.Create(v8); });
            o.Method("LineBreak", () => { return WPFLineBreak.Create(v8); });
            o.Method("FlowDocument", () => { return WPFFlowDocument.Create(v8); });
            o.Method("RichTextBox", () => { return WPFRichTextBox.Create(v8); });
            o.Method("FlowDocumentScrollViewer", () => { return WPFFlowDocumentScrollViewer.Create(v8); });
            o.Method("BlockUIContainer", () => { return WPFBlockUIContainer.Create(v8); });
            o.Method("Floater", () => { return WPFFloater.Create(v8); });
            o.Method("InlineUIContainer", () => { return WPFInlineUIContainer.Create(v8); });

            // These constructors pass null as the brush source. The Brush.Solid and Brush.Image
            // entries below pass the script's argument instead.
            o.Method("SolidColorBrush", () => { return WPFBrush.Solid(null, v8); });
            o.Method("ImageBrush", () => { return WPFBrush.Image(null, v8); });
            o.Method("LinearGradientBrush", () => { return WPFLinearGradientBrush.Create(v8); });
            o.Method("RadialGradientBrush", () => { return WPFRadialGradientBrush.Create(v8); });
            o.Method("GradientStop", () => { return WPFGradientStop.Create(v8); });

            o.Method("Line", () => { return WPFLine.Create(v8); });
            o.Method("Polyline", () => { return WPFPolyline.Create(v8); });
            o.Method("Polygon", () => { return WPFPolygon.Create(v8); });
            o.Method("Ellipse", () => { return WPFEllipse.Create(v8); });
            o.Method("Rectangle", () => { return WPFRectangle.Create(v8); });
            o.Method("Point", () => { return WPFPoint.Create(v8); });

            o.Method("Table", () => { return WPFTable.Create(v8); });
            o.Method("TableColumn", () => { return WPFTableColumn.Create(v8); });
            o.Method("TableRowGroup", () => { return WPFTableRowGroup.Create(v8); });
            o.Method("TableRow", () => { return WPFTableRow.Create(v8); });
            o.Method("TableCell", () => { return WPFTableCell.Create(v8); });

            o.Method("DispatcherFrame", () => { return WPFDispatcherFrame.Create(v8); });
            o.Method("DispatcherTimer", () => { return WPFDispatcherTimer.Create(v8); });

            // Separate object for the brush helpers, exposed to scripts as the nested WPF.Brush.
            V8ObjectImp brush = new V8ObjectImp(v8);
            brush.Method("Solid", (color) => { return WPFBrush.Solid(color, v8); });
            brush.Method("Image", (img) => { return WPFBrush.Image(img, v8); });
            o.Attach("Brush", brush);

            // Shows a folder picker seeded with desc and path. It returns the chosen path on OK,
            // and null on any other result.
            o.Method("FolderBrowserDialog", (desc, path) =>
            {
                FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
                folderBrowserDialog.Description = desc.ToString();
                folderBrowserDialog.SelectedPath = path.ToString();

                System.Windows.Forms.DialogResult output = folderBrowserDialog.ShowDialog();
                if (output == System.Windows.Forms.DialogResult.OK)
                {
                    return folderBrowserDialog.SelectedPath;
                }
                else
                {
                    return null;
                }
            });

            o.Method("OpenFileDialog", (path, ext) =>
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                // The same ext string is used as both the default extension and the filter, so it
                // has to be a valid filter pattern.
                openFileDialog.DefaultExt = ext.ToString();
                openFileDialog.Filter = ext.ToString();
                openFileDialog.InitialDirectory = path.ToString();

                // ShowDialog returns a nullable bool, so comparing with true treats both false and
                // null as cancelled.
                if (openFileDialog.ShowDialog() == true)
                {
                    return openFileDialog.FileName;
                }
                else
                {
                    return null;
                }
            });

            // The str argument is the content to save; the ext argument is not read. The dialog
            // starts with a fixed default name and offers RTF or plain text, with RTF as the
            // default.
            o.Method("SaveEULADialog", (str, ext) =>
            {
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.FileName = "End User License for the Contoso(R) Software Development Products";
                saveFileDialog.Filter = "Rich Text Format (*.rtf)|*.rtf|Plain Text Format (*.txt)|*.txt";
                saveFileDialog.DefaultExt = "rtf";

                System.Windows.Forms.DialogResult output = saveFileDialog.ShowDialog();
                // The file is written only on OK with a non-empty name. In every other case
                // nothing is written and null is returned.
                if (output == System.Windows.Forms.DialogResult.OK && saveFileDialog.FileName != "")
                {
                    // OpenFile opens the chosen path for writing, which is why the dialog itself
                    // picks the target.
                    Stream file = saveFileDialog.OpenFile();
                    System.Windows.Forms.RichTextBox rtf = new System.Windows.Forms.RichTextBox();

                    try
                    {
                        // The script string is encoded as UTF-8 bytes so LoadFile can read it as
                        // an RTF stream. If it is not valid RTF, LoadFile throws and the catch
                        // keeps the text as plain characters.
                        MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(str.ToString()));
                        rtf.LoadFile(stream, RichTextBoxStreamType.RichText);
                    }
                    catch (System.Exception)
                    {
                        rtf.Text = str.ToString();
                    }

                    // FilterIndex is 1-based and follows the order in the Filter string: 1 writes
                    // the RTF markup and 2 writes only the visible text.
                    switch (saveFileDialog.FilterIndex)
                    {
                        case 1:
                            {
                                byte[] rtfByte = new UTF8Encoding(true).GetBytes(rtf.Rtf);
                                file.Write(rtfByte, 0, rtfByte.Length);
                                break;
                            }
                        case 2:
                            {
                                byte[] txtByte = new UTF8Encoding(true).GetBytes(rtf.Text);
                                file.Write(txtByte, 0, txtByte.Length);
                                break;
                            }
                    }
                    // The stream is closed only on this path. If Write throws, the stream is left
                    // open.
                    file.Close();
                }
                // Null comes back whether or not a file was saved, so callers cannot tell a save
                // from a cancel.
                return null;
            });

            o.Method("PrintEULADialog", (str) =>
            {
                System.Windows.Forms.PrintDialog printDialog = new System.Windows.Forms.PrintDialog();
                printDialog.Document = new PrintDocument();
                // The handlers are attached before the dialog is shown. StandardPrintController
                // prints without the progress dialog WinForms would otherwise show.
                printDialog.Document.PrintController = new StandardPrintController();
                printDialog.Document.PrintPage += new PrintPageEventHandler(PrintPage);
                printDialog.Document.BeginPrint += new PrintEventHandler(PrintBegin);

                System.Windows.Forms.DialogResult output = printDialog.ShowDialog();
                if (output == System.Windows.Forms.DialogResult.OK)
                {
                    System.Windows.Forms.RichTextBox rtf = new System.Windows.Forms.RichTextBox();
                    try
                    {
                        MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(str.ToString()));
                        rtf.LoadFile(stream, RichTextBoxStreamType.RichText);
                    }
                    catch (System.Exception)
                    {
                        rtf.Text = str.ToString();
                    }
                    // Selecting all text means SelectedText.Length in PrintPage is the full
                    // character count, which PrintPage uses as the end of the range to print.
                    rtf.SelectAll();
                    // rtfBox must be assigned before Print, because Print raises BeginPrint and
                    // then PrintPage, and both depend on this field.
                    rtfBox = rtf;
                    printDialog.Document.Print();
                }
                return null;
            });

            // Exposes the host's async-setter flag as a read/write script property. Written values
            // go through Convert.ToBoolean.
            o.Property("asyncSetter",
            () => { return m_v8.AsyncSetter(); },
            (a) => { m_v8.AsyncSetter(Convert.ToBoolean(a)); }
            );

            // Shutdown and __dtor__ both call InitUI.Shutdown, so an explicit call and the
            // destructor hook end in the same place.
            o.Method("Shutdown", () => { InitUI.Shutdown(); return null; });

            o.Method("__dtor__", () => { InitUI.Shutdown(); return null; });
            o.SetDirectMethod("Shutdown");
            o.SetDirectMethod("__dtor__");

            // Only after this call can scripts reach the object as WPF.
            v8.Attach("WPF", o.Base());
        }
        /// <summary>
        /// Runs once per job before the first page, so a second print of the same box starts again
        /// at character 0.
        /// </summary>
        private void PrintBegin(object sender, PrintEventArgs e)
        {
            currentPrintedCharacter = 0;
        }
        /// <summary>
        /// Called once per page. It renders as much text as fits, starting at
        /// currentPrintedCharacter, and requests another page while characters remain.
        /// </summary>
        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            /* Convert the units used by the .NET framework (1/100 inch) 
               and the Windows API (1/1440 inch) */
            double anInchInTwips = 1440.0 / 100.0;

            // The HDC stays locked until ReleaseHdc below, so the Graphics object must not be
            // drawn on in between.
            IntPtr hdc = e.Graphics.GetHdc();

            FORMATRANGE fmtRange = new FORMATRANGE();
            fmtRange.hdc = hdc;                   // Use the same DC for measuring and rendering
            fmtRange.hdcTarget = hdc;             // Point at printer hDC

            RECT prnMarginRect;                   // Rectangle (in TWIPS) of print area
            prnMarginRect.top = (int)(e.MarginBounds.Top * anInchInTwips);
            prnMarginRect.bottom = (int)(e.MarginBounds.Bottom * anInchInTwips);
            prnMarginRect.left = (int)(e.MarginBounds.Left * anInchInTwips);
            prnMarginRect.right = (int)(e.MarginBounds.Right * anInchInTwips);

            RECT prnPageRect;                     // Rectangle (in TWIPS) of entire page
            prnPageRect.top = (int)(e.PageBounds.Top * anInchInTwips);
            prnPageRect.bottom = (int)(e.PageBounds.Bottom * anInchInTwips);
            prnPageRect.left = (int)(e.PageBounds.Left * anInchInTwips);
            prnPageRect.right = (int)(e.PageBounds.Right * anInchInTwips);

            fmtRange.rc = prnMarginRect;          // Area to render in
            fmtRange.rcPage = prnPageRect;        // Area to render on page

            // Asks the control for everything from the cursor to the end. The control stops at the
            // bottom of rc and reports where it stopped.
            fmtRange.chrg.cpMax = rtfBox.SelectedText.Length;
            fmtRange.chrg.cpMin = currentPrintedCharacter;

            // A nonzero wparam tells the control to render; zero would only measure.
            IntPtr wparam = new IntPtr(1);

            // The message takes a pointer, so the struct is copied into CoTaskMem. That memory is
            // freed right after SendMessage returns.
            IntPtr lparam = Marshal.AllocCoTaskMem(Marshal.SizeOf(fmtRange));
            Marshal.StructureToPtr(fmtRange, lparam, false);

            IntPtr res = SendMessage(rtfBox.Handle, EM_FORMATRANGE, wparam, lparam);
            // The return value is the index of the first character that did not fit. With 5000
            // characters and a page that holds 2200, the first call returns 2200, which becomes
            // cpMin for the next page.
            currentPrintedCharacter = res.ToInt32();

            Marshal.FreeCoTaskMem(lparam);
            e.Graphics.ReleaseHdc(hdc);

            // Another page is requested while the cursor is still short of the text length. When a
            // page reaches the end, the loop stops.
            if (currentPrintedCharacter < rtfBox.SelectedText.Length)
            {
                e.HasMorePages = true;
            }
            else
            {
                e.HasMorePages = false;
            }
        }
    }
}
