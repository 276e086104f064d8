/*
 * Holds one image frame of a PictureView animation: its place in the sequence, image path, size,
 * angle, multiplier and alpha. Each setter raises PropertyChanged so bound views refresh. The
 * image itself is not stored. ImageSource, SKImageSource and Base64ImgData look up ImgSrc in
 * DrawingAsset.SKImageLib when read, and the two image properties fall back to the library's NoPic
 * entry when the path is empty or has no entry. Setting ImgSrc therefore also announces
 * ImageSource and SKImageSource as changed. Clone copies the editable fields into a new frame tied
 * to the same PictureView.
 */
namespace BradeZo.Viewer.View
{
    using static BradeZo.Model.Global;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Markup;
    using System.Runtime.CompilerServices;
    using Newtonsoft.Json.Linq;
    using BradeZo.Viewer.View.Controls;
    using SkiaSharp;

    public class Frame : INotifyPropertyChanged
    {
        private PictureView pic = null;
        /// <summary>
        /// This field is static, so it is built once when the type is first used, from an SVG under
        /// the application directory.
        /// </summary>
        public static System.Windows.Media.DrawingImage NoPicImage = PictureView.ConvertSvg2Img(Associate.GetApplicationDirectory() + @"\Resources\Imgs\nopic.svg");

        public Frame(PictureView pic)
        {
            this.pic = pic;
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        public Frame Clone()
        {
            // The clone shares the same PictureView reference. The cached Base64ImgData is not
            // copied, so the clone looks it up again when it is first read.
            Frame frame = new Frame(pic);
            frame.Index = Index;
            frame.Width = Width;
            frame.Height = Height;
            frame.Alpha = Alpha;
            frame.Angle = Angle;
            frame.Times = Times;
            frame.ImgSrc = ImgSrc;
            return frame;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name when no name is passed, but the setters here
        /// pass names explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #region 属性
        /// <summary>
        /// 索引
        /// </summary>
        int index = 0;
        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
                // Index is rewritten to the list position by FrameCollection whenever it adds,
                // removes or moves a frame.
                OnPropertyChanged("Index");
            }
        }

        /// <summary>
        /// 图片链接地址
        /// </summary>
        string imgSrc = "";
        public string ImgSrc
        {
            get
            {
                return imgSrc;
            }
            set
            {
                imgSrc = value;
                OnPropertyChanged("ImgSrc");
                // ImageSource and SKImageSource are computed from ImgSrc, so bindings on them must
                // be told to read again.
                OnPropertyChanged("ImageSource");
                OnPropertyChanged("SKImageSource");
            }
        }

        /// <summary>
        /// 宽度
        /// </summary>
        double width = 100;
        /// <summary>
        /// Width and Height default to 100 by 100.
        /// </summary>
        public double Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
                OnPropertyChanged("Width");
            }
        }

        /// <summary>
        /// 高度
        /// </summary>
        double height = 100;
        public double Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
                OnPropertyChanged("Height");
            }
        }

        /// <summary>
        /// 角度
        /// </summary>
        double angle = 0;
        public double Angle
        {
            get
            {
                return angle;
            }
            set
            {
                angle = value;
                OnPropertyChanged("Angle");
            }
        }

        /// <summary>
        /// 倍率
        /// </summary>
        int times = 1;
        /// <summary>
        /// Times defaults to 1, which FrameCollection.Deserialize keeps when the JSON has no Times
        /// key.
        /// </summary>
        public int Times
        {
            get
            {
                return times;
            }
            set
            {
                times = value;
                OnPropertyChanged("Times");
            }
        }

        /// <summary>
        /// 原始图像大小
        /// </summary>
        public System.Windows.Size ImageOriginSize
        {
            get
            {
                // Reads 0 by 0 when ImageSource is null. Otherwise it gives the pixel-independent
                // size of whichever image ImageSource resolves to, including NoPic.
                if (ImageSource == null)
                    return new System.Windows.Size(0, 0);
                else
                    return new System.Windows.Size(ImageSource.Width, ImageSource.Height);
            }
        }

        /// <summary>
        /// base64数据，只能再被调用的时候计算
        /// </summary>
        string base64ImgData = "";
        public string Base64ImgData
        {
            get
            {
                // The lookup runs only while the cache is empty, and the first non-empty result is
                // kept for every later read. When ImgSrc has no library entry, the result is ""
                // and the lookup repeats on the next read.
                if(string.IsNullOrEmpty(base64ImgData))
                {
                    base64ImgData = DrawingAsset.SKImageLib[ImgSrc]?.Base64ImgData ?? "";
                }
                return base64ImgData;
            }
        }

        /// <summary>
        /// 图像源数据流文件
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                // An empty ImgSrc maps to NoPic, and so does a path whose library entry is missing
                // or has a null ImageSource.
                if (string.IsNullOrEmpty(ImgSrc))
                    return DrawingAsset.SKImageLib.NoPic.ImageSource;
                else
                {
                    ImageSource img = DrawingAsset.SKImageLib[ImgSrc]?.ImageSource;
                    if (img == null)
                        return DrawingAsset.SKImageLib.NoPic.ImageSource;
                    return img;
                }
            }
        }

        /// <summary>
        /// 图像源数据流文件
        /// </summary>
        public SKImage SKImageSource
        {
            get
            {
                if (string.IsNullOrEmpty(ImgSrc))
                    return DrawingAsset.SKImageLib.NoPic.SKImageSource;
                else
                    return DrawingAsset.SKImageLib[ImgSrc]?.SKImageSource ?? DrawingAsset.SKImageLib.NoPic.SKImageSource;
            }
        }

        /// <summary>
        /// 透明度
        /// </summary>
        double alpha = 100;
        /// <summary>
        /// Alpha defaults to 100.
        /// </summary>
        public double Alpha
        {
            get
            {
                return alpha;
            }
            set
            {
                alpha = value;
                OnPropertyChanged("Alpha");
            }
        }
        #endregion
    }
}
