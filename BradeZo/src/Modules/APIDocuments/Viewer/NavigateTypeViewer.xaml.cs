/*
 * Renders a type reference as clickable links, expanding generic types into their name, angle
 * brackets and argument links. Refresh shows a plain type as one NavigateViewer labelled with
 * ShowText. Generic types are handed to SplitT, which recurses through the type arguments and adds
 * links plus bracket and comma TextBlocks to SP in reading order. Each inner link navigates to its
 * own type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// NavigateTypeViewer.xaml 的交互逻辑
    /// </summary>
    public partial class NavigateTypeViewer : UserControl
    {
        /// <summary>
        /// Brush for the "&lt;", ", " and "&gt;" punctuation TextBlocks.
        /// </summary>
        System.Windows.Media.Brush textBlockColor = BradeZo.Viewer.View.CoreHelper.ToBrush("#619BE9");
        public NavigateTypeViewer()
        {
            InitializeComponent();
        }


        public string ShowText { get; set; }
        public Type Type { get; set; }

        /// <summary>
        /// 这里做一个递归 
        /// </summary>
        /// <param name="t"></param>
        public void SplitT(Type t)
        {
            // Strips the arity suffix from reflection names, so Dictionary`2 becomes Dictionary. A
            // name without a backtick is kept whole.
            var str = t.Name.Split(new char[] { '`' }, StringSplitOptions.RemoveEmptyEntries)[0];
            // A type with no type arguments that is either non-generic or has no generic
            // parameters ends the recursion as a single link.
            if (t.GenericTypeArguments?.Length == 0 && (!t.IsGenericType || t.IsGenericType && t.GetGenericArguments()?.Length == 0))
            {
                NavigateViewer typeLink = new NavigateViewer();
                typeLink.ShowText = str;
                typeLink.Type = t;
                this.SP.Children.Add(typeLink);
                typeLink.Refresh();
            }
            else
            {
                NavigateViewer typeLink = new NavigateViewer();
                typeLink.ShowText = str;
                typeLink.Type = t;
                this.SP.Children.Add(typeLink);
                typeLink.Refresh();
                TextBlock tb = new TextBlock();
                tb.Text = "<";
                tb.VerticalAlignment = VerticalAlignment.Center;
                tb.Foreground = textBlockColor;
                tb.Margin = new Thickness(0, 0, 0, 0);
                SP.Children.Add(tb);
                // Closed generics supply their arguments through GenericTypeArguments. For
                // example, Dictionary<string, List<int>> produces Dictionary, <, String, ", ",
                // List, <, Int32, >, > from the reflection names.
                if (t.GenericTypeArguments.Length != 0)
                {
                    int i = 0;
                    foreach (var itype in t.GenericTypeArguments)
                    {
                        SplitT(itype);
                        if (i != t.GenericTypeArguments.Length - 1)
                        {
                            tb = new TextBlock();
                            tb.Text = ", ";
                            tb.VerticalAlignment = VerticalAlignment.Center;
                            tb.Foreground = textBlockColor;
                            tb.Margin = new Thickness(0);
                            SP.Children.Add(tb);
                        }
                        i++;
                    }
                }
                else if (t.GetGenericArguments().Length != 0)
                {
                    var lst = t.GetGenericArguments();
                    int i = 0;
                    foreach (var itype in lst)
                    {
                        SplitT(itype);
                        if (i != lst.Length - 1)
                        {
                            tb = new TextBlock();
                            tb.Text = ", ";
                            tb.VerticalAlignment = VerticalAlignment.Center;
                            tb.Foreground = textBlockColor;
                            tb.Margin = new Thickness(0);
                            SP.Children.Add(tb);
                        }
                        i++;
                    }
                }
                tb = new TextBlock();
                tb.Text = ">";
                tb.VerticalAlignment = VerticalAlignment.Center;
                tb.Margin = new Thickness(0);
                tb.Foreground = textBlockColor;
                this.SP.Children.Add(tb);
            } 
        }


        public void Refresh()
        {
            // Uses the same test as the end case in SplitT. A plain type keeps the caller's
            // ShowText, while a generic type is labelled from reflection names inside SplitT.
            if (Type.GenericTypeArguments?.Length == 0 && (!Type.IsGenericType || Type.IsGenericType && Type.GetGenericArguments()?.Length == 0))
            {
                NavigateViewer typeLink = new NavigateViewer();
                typeLink.ShowText = ShowText;
                typeLink.Type = Type;
                this.SP.Children.Add(typeLink);
                typeLink.Refresh();
            }
            else
            {
                SplitT(Type);
            }

        }

        /// <summary>
        /// Handler for this viewer's own button; it does nothing while Type is null.
        /// </summary>
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            if (Type != null)
            {
                APIViewer.NavigateToType(Type);
            }
        }
    }
}
