/*
 * Shows one picture frame as a thumbnail tile with an index caption and a border that marks it as
 * selected or not. The tile's colours are bound to its own IsSelectted property, and setting that
 * property raises PropertyChanged, which re-evaluates both bindings. A mouse press is passed to
 * the owning PictureFramesEditor, which clears every other tile and selects this one.
 */
using BradeZo.Converter;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// PictureFrame.xaml 的交互逻辑
    /// </summary>
    public partial class PictureFrame : UserControl,INotifyPropertyChanged
    {

        /// <summary>
        /// Backing field for IsSelectted; it starts false, so a new tile is drawn unselected.
        /// </summary>
        bool isSelectted = false;
        PictureFramesEditor editor = null;
        Frame frame = null;

        /// <summary>
        /// Shared brushes for all tiles: a half-transparent grey (alpha 0x80) when unselected and
        /// an orange shade when selected.
        /// </summary>
        private static System.Windows.Media.Brush unselectted = "#803a3a3a".ToBrush();
        private static System.Windows.Media.Brush selectted = "#D68900".ToBrush();

        public PictureFrame()
        {
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, though IsSelectted passes its
        /// name explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Every set raises PropertyChanged, even when the value is unchanged, so both colour
        /// bindings refresh each time.
        /// </summary>
        public bool IsSelectted
        {
            get { return isSelectted; }
            set { isSelectted = value; OnPropertyChanged("IsSelectted"); }
        }

        public Frame Frame
        {
            get { return frame; }
            set { frame = value; }
        }

        public PictureFramesEditor Viewer
        {
            get { return editor; }
            set { editor = value; }
        }

        /// <summary>
        /// The constructor the editor uses; it links the tile to its editor and frame and binds the
        /// visuals to both.
        /// </summary>
        public PictureFrame(PictureFramesEditor editor,Frame frame)
        {
            InitializeComponent();
            this.editor = editor;
            this.frame = frame;
            // This text is replaced once the Index binding below is set with its format string.
            textBlock.Text = frame.Index.ToString();

            //绑定
            mainBorder.SetBinding(Border.BorderBrushProperty, new Binding("IsSelectted")
            {
                Source = this,
                Mode = BindingMode.OneWay,
                Converter = XConverter.FuncToObjectActionConverter,
                ConverterParameter = new System.Func<object, object>((object a) =>
                {
                    // The converter's input is ignored; the function reads IsSelectted on the tile
                    // directly and returns one of the two shared brushes.
                    if (IsSelectted)
                    {
                        return selectted;
                    }
                    else
                    {
                        return unselectted;
                    }
                })
            });

            titleBorder.SetBinding(Border.BackgroundProperty, new Binding("IsSelectted")
            {
                Source = this,
                Mode = BindingMode.OneWay,
                Converter = XConverter.FuncToObjectActionConverter,
                ConverterParameter = new System.Func<object, object>((object a) =>
                {
                    if (IsSelectted)
                    {
                        // Every link in the chain is checked because PictureSelecttor or its Pic
                        // may be unset when the binding first evaluates.
                        if (Viewer != null && Viewer.Form != null && Viewer.Form.Pic != null && Frame != null)
                        {
                            // Besides returning the brush, this binding makes the selected frame
                            // the current index of the picture's frames.
                            Viewer.Form.Pic.Frames.CurrentIndex = Frame.Index;
                        }
                        return selectted;
                    }
                    else
                    {
                        return unselectted;
                    }
                })
            });

            // The caption follows the frame's Index through the binding, so a changed Index
            // relabels the tile.
            textBlock.SetBinding(TextBlock.TextProperty, new Binding("Index") { Source = frame, StringFormat = "序号: {0}", Mode = BindingMode.OneWay });
            image.SetBinding(Image.SourceProperty, new Binding("ImageSource") { Source = frame, Mode = BindingMode.OneWay });

        }

        /// <summary>
        /// The preview event fires before child controls handle the press, so clicking the image or
        /// the caption also selects the tile.
        /// </summary>
        private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            editor.SelecttedChanged(this);
        }
    }
}
