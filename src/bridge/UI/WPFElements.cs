/*
 * Factories and static helpers that build WPF objects and set their attached properties from
 * loosely typed arguments. WPFElement<T>.Create runs T's parameterless constructor, and each empty
 * subclass only fixes T, so WPFButton.Create and the rest are the one inherited method. WPFGrid,
 * WPFCanvas, WPFDockPanel and WPFScrollViewer add setters that cast the element, convert the value
 * with Convert or Enum.Parse, and return null. WPFBrush turns a string into a brush.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace valratia.plugin.net.bridge.UI
{
    public class WPFElement<T> where T : new()
    {
        public static object Create(V8 v8)
        {
            return new T();
        }
    }

    public class WPFWindow : WPFElement<Window> { }
    public class WPFTextBlock : WPFElement<TextBlock> { }
    public class WPFRun : WPFElement<Run> { }
    public class WPFHyperlink : WPFElement<Hyperlink> { }
    public class WPFImage : WPFElement<Image> { }
    public class WPFStackPanel : WPFElement<StackPanel> { }
    public class WPFWrapPanel : WPFElement<WrapPanel> { }
    public class WPFTabPanel : WPFElement<TabPanel> { }
    public class WPFTabControl : WPFElement<TabControl> { }
    public class WPFTabItem : WPFElement<TabItem> { }
    public class WPFExpander : WPFElement<Expander> { }
    public class WPFViewbox : WPFElement<Viewbox> { }
    public class WPFButton : WPFElement<Button> { }
    public class WPFCheckBox : WPFElement<CheckBox> { }
    public class WPFRadioButton : WPFElement<RadioButton> { }
    public class WPFListBox : WPFElement<ListBox> { }
    public class WPFListBoxItem : WPFElement<ListBoxItem> { }
    public class WPFComboBox : WPFElement<ComboBox> { }
    public class WPFComboBoxItem : WPFElement<ComboBoxItem> { }
    public class WPFGridSplitter : WPFElement<GridSplitter> { }
    public class WPFTreeView : WPFElement<TreeView> { }
    public class WPFTreeViewItem : WPFElement<TreeViewItem> { }
    public class WPFProgressBar : WPFElement<ProgressBar> { }
    public class WPFSlider : WPFElement<Slider> { }
    public class WPFBorder : WPFElement<Border> { }
    public class WPFContextMenu : WPFElement<ContextMenu> { }
    public class WPFMenuItem : WPFElement<MenuItem> { }
    public class WPFKeyBinding : WPFElement<KeyBinding> { }
    public class WPFCommand : WPFElement<RoutedCommand> { }
    public class WPFCommandBinding : WPFElement<CommandBinding> { }
    public class WPFTextBox : WPFElement<TextBox> { }
    public class WPFPasswordBox : WPFElement<PasswordBox> { }
    public class WPFLabel : WPFElement<Label> { }
    public class WPFList : WPFElement<List> { }
    public class WPFListItem : WPFElement<ListItem> { }
    public class WPFParagraph : WPFElement<Paragraph> { }
    public class WPFSection : WPFElement<Section> { }
    public class WPFSpan : WPFElement<Span> { }
    public class WPFLineBreak : WPFElement<LineBreak> { }
    public class WPFFlowDocument : WPFElement<FlowDocument> { }
    public class WPFRichTextBox : WPFElement<RichTextBox> { }
    public class WPFFlowDocumentScrollViewer : WPFElement<FlowDocumentScrollViewer> { }
    public class WPFBlockUIContainer : WPFElement<BlockUIContainer> { }
    public class WPFFloater : WPFElement<Floater> { }
    public class WPFInlineUIContainer : WPFElement<InlineUIContainer> { }
    public class WPFLinearGradientBrush : WPFElement<LinearGradientBrush> { }
    public class WPFRadialGradientBrush : WPFElement<RadialGradientBrush> { }
    public class WPFGradientStop : WPFElement<GradientStop> { }
    public class WPFLine : WPFElement<Line> { }
    public class WPFPolyline : WPFElement<Polyline> { }
    public class WPFPolygon : WPFElement<Polygon> { }
    public class WPFEllipse : WPFElement<Ellipse> { }
    public class WPFRectangle : WPFElement<Rectangle> { }
    /// <summary>
    /// Point is a struct, so Create returns a boxed Point at (0,0); unboxing it yields a copy, and
    /// changing that copy leaves the boxed value as it was.
    /// </summary>
    public class WPFPoint : WPFElement<Point> { }
    public class WPFTable : WPFElement<Table> { }
    public class WPFTableColumn : WPFElement<TableColumn> { }
    public class WPFTableRowGroup : WPFElement<TableRowGroup> { }
    public class WPFTableRow : WPFElement<TableRow> { }
    public class WPFTableCell : WPFElement<TableCell> { }
    /// <summary>
    /// A DispatcherFrame or DispatcherTimer built here belongs to the dispatcher of the thread that
    /// calls Create, as the Shutdown test in WPFTests checks for the timer.
    /// </summary>
    public class WPFDispatcherFrame : WPFElement<DispatcherFrame> { }
    public class WPFDispatcherTimer : WPFElement<DispatcherTimer> { }

    /// <summary>
    /// Sets the content to stretch to the full width after construction, which the generic factory
    /// cannot do because it only runs the constructor.
    /// </summary>
    public class WPFTreeViewItemWide
    {
        public static object Create(V8 v8)
        {
            TreeViewItem item = new TreeViewItem();
            item.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            return item;
        }
    }

    public class WPFGrid : WPFElement<Grid>
    {
        /// <summary>
        /// These only create definitions; adding them to a Grid's ColumnDefinitions or
        /// RowDefinitions is up to the caller.
        /// </summary>
        public static object ColumnDefinition(V8 v8)
        {
            return new ColumnDefinition();
        }

        public static object RowDefinition(V8 v8)
        {
            return new RowDefinition();
        }

        /// <summary>
        /// Each setter casts c to UIElement, so any other value throws InvalidCastException.
        /// Convert.ToInt32 accepts strings such as "2" as well as numbers, rounding 2.5 to 2 and
        /// 3.5 to 4, and turns null into 0. WPF rejects a negative row or column.
        /// </summary>
        public static object SetColumn(object c, object n)
        {
            Grid.SetColumn((UIElement)c, Convert.ToInt32(n));
            return null;
        }

        public static object SetRow(object c, object n)
        {
            Grid.SetRow((UIElement)c, Convert.ToInt32(n));
            return null;
        }

        /// <summary>
        /// WPF rejects a span below 1, so "0" or null throws here.
        /// </summary>
        public static object SetColumnSpan(object c, object n)
        {
            Grid.SetColumnSpan((UIElement)c, Convert.ToInt32(n));
            return null;
        }

        public static object SetRowSpan(object c, object n)
        {
            Grid.SetRowSpan((UIElement)c, Convert.ToInt32(n));
            return null;
        }

        /// <summary>
        /// Panel.SetZIndex works for a child of any panel, not only a Grid.
        /// </summary>
        public static object SetZIndex(object c, object n)
        {
            Panel.SetZIndex((UIElement)c, Convert.ToInt32(n));
            return null;
        }

        /// <summary>
        /// Convert.ToBoolean takes "true" or "False" in any case, treats any nonzero number as true
        /// and null as false; other strings such as "1" throw FormatException.
        /// </summary>
        public static object SharedSizeScope(object c, object n)
        {
            Grid.SetIsSharedSizeScope((UIElement)c, Convert.ToBoolean(n));
            return null;
        }
    }

    public class WPFCanvas : WPFElement<Canvas>
    {
        public static object SetTop(object c, object n)
        {
            Canvas.SetTop((UIElement)c, Convert.ToDouble(n));
            return null;
        }

        public static object SetBottom(object c, object n)
        {
            Canvas.SetBottom((UIElement)c, Convert.ToDouble(n));
            return null;
        }

        public static object SetLeft(object c, object n)
        {
            Canvas.SetLeft((UIElement)c, Convert.ToDouble(n));
            return null;
        }

        public static object SetRight(object c, object n)
        {
            Canvas.SetRight((UIElement)c, Convert.ToDouble(n));
            return null;
        }
    }

    public class WPFDockPanel : WPFElement<DockPanel>
    {
        public static object Dock(object ob, object d)
        {
            // Enum.Parse is case-sensitive here, so "Left" works and "left" throws. A numeric
            // string also parses: "2" gives Dock.Right (Left 0, Top 1, Right 2, Bottom 3).
            DockPanel.SetDock((UIElement)ob, (Dock)Enum.Parse(typeof(Dock), d.ToString()));
            return null;
        }
    }

    public class WPFScrollViewer : WPFElement<ScrollViewer>
    {
        public static object SetVerticalScrollBarVisibility(object c, object n)
        {
            // The cast is to DependencyObject, so it is wider than the UIElement cast in the other
            // setters. Names follow the same case-sensitive Enum.Parse rules: Disabled, Auto,
            // Hidden or Visible.
            ScrollViewer.SetVerticalScrollBarVisibility((DependencyObject)c, (ScrollBarVisibility)Enum.Parse(typeof(ScrollBarVisibility), n.ToString()));
            return null;
        }

        public static object SetHorizontalScrollBarVisibility(object c, object n)
        {
            ScrollViewer.SetHorizontalScrollBarVisibility((DependencyObject)c, (ScrollBarVisibility)Enum.Parse(typeof(ScrollBarVisibility), n.ToString()));
            return null;
        }
    }

    public class WPFBrush
    {
        public static object Solid(object color, V8 v8)
        {
            // Null gives a brush with the default Color, which is transparent black.
            if (color == null)
            {
                return new SolidColorBrush();
            }
            // ColorConverter takes names like "Red" and hex forms like "#F00", "#FF0000" or
            // "#80FF0000" (alpha first), and throws on anything else. It returns object, hence the
            // unboxing cast to Color.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color.ToString()));
        }

        public static object Image(object img, V8 v8)
        {
            // Null gives an ImageBrush with no image; otherwise RelativeOrAbsolute lets both
            // absolute URIs and relative paths pass the Uri constructor.
            if (img == null)
            {
                return new ImageBrush();
            }
            return new ImageBrush(new BitmapImage(new Uri(img.ToString(), UriKind.RelativeOrAbsolute)));
        }
    }
}
