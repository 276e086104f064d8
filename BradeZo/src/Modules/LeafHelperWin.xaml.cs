/*
 * Builds a browsable, editable tree of documentation entries from LeafDataStruct.Instance and
 * shows one entry at a time in a side form with two WebView panes. Controls appear with their
 * properties and functions as children, followed by enums and the global functions whose Inner
 * flag is false. Choosing a tree entry saves the form's text into the entry being left, fills the
 * form from the new entry, and writes its sample to Editor.js for the editor pane. The sample is
 * also split into a brace block and trailing code to build a preview page. Through HttpServer's
 * WriteEditorFileAction, editor saves flow back into the selected entry's Sample, refresh the
 * preview and are persisted; the handler is subscribed on load and removed on unload.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch;
using BradeZo.Items;
using static BradeZo.Model.Global;
using BradeZo.PublicAPI.WebHttp;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.CargoDir;

using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;

namespace BradeZo.Modules
{
  /// <summary>
  /// LeafHelperWin.xaml 的交互逻辑
  /// </summary>
  public partial class LeafHelperWin : Window, INotifyPropertyChanged
  {
    /// <summary>
    /// Raised through OnPropertyChanged. The one-way binding set on the tree in Window_Loaded only
    /// sees a new SelectedItem path because of this notification.
    /// </summary>
    public new event PropertyChangedEventHandler? PropertyChanged;
    public void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    /// <summary>
    /// Name of the entry to select once the tree's item containers exist. An empty string skips the
    /// selection.
    /// </summary>
    public string TagString { get; set; } = "";
    /// <summary>
    /// Backing list for SelectedItem: the path from a root entry down to the matched entry.
    /// </summary>
    List<LeafItemContainer> selectedItem = null;
    /// <summary>
    /// Root entries of the tree. They are filled in Window_Loaded before the collection becomes
    /// TV_Items.ItemsSource.
    /// </summary>
    public SafeListObserverable<LeafItemContainer> InfoCollection { get; set; } = new SafeListObserverable<LeafItemContainer>();

    /// <summary>
    /// Kept in a field so self_Unloaded can remove the same delegate instance that Window_Loaded
    /// added.
    /// </summary>
    Action<string, string> EditorFile = null;

    public LeafHelperWin()
    {
      InitializeComponent();
    }
    /// <summary>
    /// Holds a root-first path, for example [Button, Width]. Setting it notifies the one-way
    /// binding onto BindableSelectedItem.SelectedItemProperty on the tree.
    /// </summary>
    public List<LeafItemContainer> SelectedItem
    {
      get
      {
        return selectedItem;
      }
      set
      {
        selectedItem = value;
        OnPropertyChanged("SelectedItem");
      }
    }
    /// <summary>
    /// The inner search fills follow leaf-first, so it is reversed into a root-first path. For the
    /// tag "Width" under control "Button", follow becomes [Width, Button] and is then reversed to
    /// [Button, Width]. With no match, follow stays empty and SelectedItem keeps its old value.
    /// </summary>
    public void SelectTreeItem(string tag)
    {
      if (tag != "")
      {
        var follow = new List<LeafItemContainer>();
        var re = SelectTreeItemInner(TV_Items.Items.Cast<LeafItemContainer>(), tag, follow);
        if (follow.Count != 0)
        {
          follow.Reverse();
          this.SelectedItem = follow;
        }
      }
    }
    /// <summary>
    /// Checks every member of one level before descending into any child, so a shallower match in
    /// the list wins. On success the match is added first, and each ancestor is added as the
    /// recursion unwinds.
    /// </summary>
    internal LeafItemContainer SelectTreeItemInner(IEnumerable<LeafItemContainer> members, string tag, List<LeafItemContainer> follow)
    {
      var matchItem = members.Where(x => x.Name == tag).FirstOrDefault();
      if (matchItem != null)
      {
        follow.Add(matchItem);
        return matchItem;
      }
      else
      {
        foreach (var item in members)
        {
          var matchRe = SelectTreeItemInner(item.Members, tag, follow);
          if (matchRe != null)
          {
            follow.Add(item);
            return matchRe;
          }
        }
        return null;
      }
    }

    /// <summary>
    /// Window bounds saved by Max before it fills the work area, and restored on the next toggle.
    /// </summary>
    double leftPrev = 0;
    double topPrev = 0;
    double widthPrev = 0;
    double heightPrev = 0;

    /// <summary>
    /// Handled stops the tree and other elements from also reacting to the press. DragMove returns
    /// once the button is released. The synthetic MouseLeftButtonUp is raised afterwards so that
    /// handlers of that event still receive a button-up.
    /// </summary>
    private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      e.Handled = true;
      DragMove();

      RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = MouseLeftButtonUpEvent });
    }

    /// <summary>
    /// Takes only the first line and cuts it at the first ASCII or full-width comma, full stop,
    /// space or carriage return. "Button control, clickable." yields "Button". Null, or a line made
    /// only of separators, yields "".
    /// </summary>
    private static string GetShortComment(string explain)
    {
      var parts = new StringReader(explain ?? "").ReadLine()?.Split(new char[] { ',', ' ', '\r', '，', '。', '.' }, StringSplitOptions.RemoveEmptyEntries);
      return parts == null || parts.Length == 0 ? "" : parts[0];
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // Publishes the window globally; self_Unloaded clears the reference again.
      Model.Global.Instance.LeafHelperWin = this;

      // With virtualization off the tree creates containers for all its items, not only the
      // visible ones.
      TV_Items.SetValue(VirtualizingPanel.IsVirtualizingProperty, false);

      // Control summaries use the shortened comment. Their properties and functions become child
      // entries, and each child is flagged as inherited when its name appears as Item1 in the
      // control's matching parent mapping.
      foreach (var item in LeafDataStruct.Instance.ControlInfos)
      {
        LeafItemContainer leafItemContainer = new LeafItemContainer()
        {
          Name = item.Name,
          Object = item,
          Type = LeafItemTypeEnum.Control,
          Inner = item.Inner,
          Comment = GetShortComment(item.Explain)
        };
        leafItemContainer.Members = new SafeListObserverable<LeafItemContainer>();
        // Property children keep prop.Comment in full rather than shortening it.
        foreach (var prop in item.Properties)
        {
          leafItemContainer.Members.Add(new LeafItemContainer()
          {
            Name = prop.Name,
            Comment = prop.Comment,
            Object = prop,
            InheritFlag = item.PropertiesParentMapping.Where(x => x.Item1?.Name == prop?.Name).Any(),
            Type = LeafItemTypeEnum.Property,
            Inner = prop.Inner,
          });
        }
        foreach (var func in item.Functions)
        {
          leafItemContainer.Members.Add(new LeafItemContainer()
          {
            Name = func.Name,
            Comment = func.Explain,
            Object = func,
            InheritFlag = item.FunctionsParentMapping.Where(x => x.Item1?.Name == func?.Name).Any(),
            Type = LeafItemTypeEnum.Function,
            Inner = func.Inner,
          });
        }
        InfoCollection.Add(leafItemContainer);
      }
      // Enums are added without child members here; their key/value explanations are shown in
      // LV_Paras on selection.
      foreach (var item in LeafDataStruct.Instance.EnumInfos)
      {
        LeafItemContainer leafItemContainer = new LeafItemContainer()
        {
          Name = item.Name,
          Object = item,
          Type = LeafItemTypeEnum.Enum,
          Inner = item.Inner,
          Comment = GetShortComment(item.Explain)
        };
        InfoCollection.Add(leafItemContainer);
      }
      foreach (var item in LeafDataStruct.Instance.GlobalFunctionInfos)
      {
        // Only global functions are filtered on Inner; controls and enums keep the flag but are
        // always added.
        if (item.Inner)
        {
          continue;
        }
        LeafItemContainer leafItemContainer = new LeafItemContainer()
        {
          Name = item.Name,
          Object = item,
          Type = LeafItemTypeEnum.Function,
          Inner = item.Inner,
          Comment = GetShortComment(item.Explain)
        };
        InfoCollection.Add(leafItemContainer);
      }

      TV_Items.ItemsSource = InfoCollection;
      // Polls every 10 ms on a pool thread until the generator reports ContainersGenerated. The
      // binding and the TagString selection then run on the UI thread, so they only act once the
      // tree items have containers.
      Task.Run(async () =>
      {
        while (true)
        {
          if (TV_Items.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
          {
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
              TV_Items.SetBinding(BindableSelectedItem.SelectedItemProperty, new Binding("SelectedItem") { Source = this, Mode = BindingMode.OneWay });

              SelectTreeItem(TagString);
            });
            break;
          }
          await Task.Delay(10);
        }
      });

      // Handles only writes whose path contains both "Sample" and "Editor.js". The written text
      // becomes the Sample of the form's current entry. The preview is then rebuilt, the form text
      // is saved into that entry, and the data set is persisted.
      EditorFile = (string path, string file) =>
      {
        if (!path.Contains("Sample") || !path.Contains("Editor.js"))
        {
          return;
        }
        if (this.selecttedItem != null)
        {
          var info = this.selecttedItem.Object as LeafDataStruct.LeafBaseType;
          info.Sample = file;
          ThreadInvoker.Instance.RunByUiThread(() =>
          {
            ReLoadPreview(info.Sample);
            SaveCurrent();
            LeafDataStruct.Instance.Save();
          });
        }
      };
      HttpServer.Instance.WriteEditorFileAction += EditorFile;
    }
    /// <summary>
    /// True while the window fills the work area through Max.
    /// </summary>
    public bool MaxFlag { get; set; } = false;
    private void Min(object sender, RoutedEventArgs e)
    {
      WindowState = WindowState.Minimized;
    }

    private void Max(object sender, RoutedEventArgs e)
    {
      // The state is set to Normal first so that the explicit bounds below take effect.
      WindowState = WindowState.Normal;
      if (!MaxFlag)
      {
        leftPrev = Left;
        topPrev = this.Top;
        // ActualWidth and ActualHeight record the rendered size, which is what the restore branch
        // puts back.
        widthPrev = this.ActualWidth;
        heightPrev = this.ActualHeight;
        this.Left = SystemParameters.WorkArea.Left;
        this.Top = SystemParameters.WorkArea.Top;
        this.Height = SystemParameters.WorkArea.Height;
        this.Width = SystemParameters.WorkArea.Width;
        MaxFlag = true;
      }
      else
      {
        // If the saved bounds cover the work area exactly, it falls back to a centred 800x600
        // instead of them. For a 1920x1040 work area that gives Left = 960 - 400 = 560
        // and Top = 520 - 300 = 220.
        if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top && heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
        {
          Width = 800;
          Height = 600;
          Left = SystemParameters.WorkArea.Width / 2 - Width / 2;
          Top = SystemParameters.WorkArea.Height / 2 - Height / 2;
        }
        else
        {
          Left = leftPrev;
          Top = this.topPrev;
          Height = heightPrev;
          Width = this.widthPrev;
        }
        MaxFlag = false;
      }
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void TV_Items_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
    }

    private void TV_Items_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
    }

    private void TV_Items_MouseMove(object sender, MouseEventArgs e)
    {
    }

    private void TV_Items_MouseUp(object sender, MouseButtonEventArgs e)
    {
    }

    /// <summary>
    /// Copies TB_Comment into the Explain of the current entry's object, and for properties also
    /// copies the data type text. It runs before each selection change, from the save button, and
    /// from the editor callback. It changes the objects in memory only;
    /// LeafDataStruct.Instance.Save persists them.
    /// </summary>
    public void SaveCurrent()
    {
      if (this.selecttedItem != null)
      {
        if (selecttedItem.Type == LeafItemTypeEnum.Property)
        {
          var property = selecttedItem.Object as LeafDataStruct.PropertyInfo;
          property.Explain = TB_Comment.Text;

          property.Type = (TB_DataType.FindChild<TextBox>().Text);
        }
        else if (selecttedItem.Type == LeafItemTypeEnum.Function)
        {
          var function = selecttedItem.Object as LeafDataStruct.FunctionInfo;
          function.Explain = TB_Comment.Text;
        }
        else if (selecttedItem.Type == LeafItemTypeEnum.Control)
        {
          var control = selecttedItem.Object as LeafDataStruct.ControlInfo;
          control.Explain = TB_Comment.Text;
        }
        else if (selecttedItem.Type == LeafItemTypeEnum.Enum)
        {
          var enums = selecttedItem.Object as LeafDataStruct.EnumInfo;
          enums.Explain = TB_Comment.Text;
        }
      }
    }
    /// <summary>
    /// The entry the form currently shows, taken from the tree's own selection. It is separate from
    /// the SelectedItem path.
    /// </summary>
    LeafItemContainer selecttedItem = null;
    private void TV_Items_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      // Saving comes before reassigning selecttedItem, so edits land in the entry being left. If
      // the new selection is null, the method returns and the old entry stays current.
      SaveCurrent();
      if (TV_Items.SelectedItem == null) return;
      selecttedItem = TV_Items.SelectedItem as LeafItemContainer;
      if(selecttedItem != null )
      {
        TB_Name.FindChild<TextBox>().Text = selecttedItem.Name;
        if(selecttedItem.Type== LeafItemTypeEnum.Property)
        {
          var property = selecttedItem.Object as LeafDataStruct.PropertyInfo;
          TB_Type.FindChild<TextBox>().Text = "属性";
          TB_DataType.Visibility = Visibility.Visible;
          TB_DataType.FindChild<TextBox>().Text = property.Type;
          TB_Parent.FindChild<TextBlock>("Hyperlink").Text = "";
          // Falls back to the property's built-in Comment until an Explain has been written.
          this.TB_Comment.Text = string.IsNullOrEmpty(property.Explain) ? property.Comment : property.Explain;
          SetSampleEditor(property.Sample);
          // Rows 5 and 6 are hidden for properties and controls. Functions show row 5 auto-sized
          // and row 6 star-sized. Enums show only row 6, reusing LV_Paras for KVExplainN.
          dataGrid.RowDefinitions[5].Height = new GridLength(0);
          dataGrid.RowDefinitions[6].Height = new GridLength(0);   
          SP_Func.Visibility = Visibility.Collapsed;
          SP_Parent.Visibility = Visibility.Collapsed;
        }
        else if (selecttedItem.Type == LeafItemTypeEnum.Function)
        {
          var function = selecttedItem.Object as LeafDataStruct.FunctionInfo;
          SP_Func.Visibility = Visibility.Visible;
          TB_Type.FindChild<TextBox>().Text = "函数";
          TB_DataType.Visibility = Visibility.Collapsed;
          TB_Parent.FindChild<TextBlock>("Hyperlink").Text = "";
          TB_FunctionDeclaration.FindChild<TextBlock>("tbk").Text = function.Declaration;
          this.TB_Comment.Text = function.Explain;
          SetSampleEditor(function.Sample);
          dataGrid.RowDefinitions[5].Height = GridLength.Auto;
          dataGrid.RowDefinitions[6].Height = new GridLength(1, GridUnitType.Star);
          LV_Paras.ItemsSource = function.Paras;
          SP_Parent.Visibility = Visibility.Collapsed;
        }
        else if(selecttedItem.Type == LeafItemTypeEnum.Control)
        {
          var control = selecttedItem.Object as LeafDataStruct.ControlInfo;
          SP_Parent.Visibility = Visibility.Visible;
          TB_Type.FindChild<TextBox>().Text = "控件类型";
          TB_DataType.Visibility = Visibility.Collapsed;
          // For a control with no Parent, the null-conditional leaves the hyperlink text null,
          // which shows as empty.
          TB_Parent.FindChild<TextBlock>("Hyperlink").Text = control.Parent?.Name;
          this.TB_Comment.Text = control.Explain;
          SetSampleEditor(control.Sample);
          dataGrid.RowDefinitions[5].Height = new GridLength(0);
          dataGrid.RowDefinitions[6].Height = new GridLength(0);
          SP_Func.Visibility = Visibility.Collapsed;
        }
        else if (selecttedItem.Type == LeafItemTypeEnum.Enum)
        {
          var enternums = selecttedItem.Object as LeafDataStruct.EnumInfo;
          TB_Type.FindChild<TextBox>().Text = "枚举类型";
          TB_DataType.Visibility = Visibility.Collapsed;
          TB_Parent.FindChild<TextBlock>("Hyperlink").Text = "";
          this.TB_Comment.Text = enternums.Explain;
          SetSampleEditor(enternums.Sample);
          dataGrid.RowDefinitions[5].Height = new GridLength(0);
          dataGrid.RowDefinitions[6].Height = new GridLength(1, GridUnitType.Star);
          LV_Paras.ItemsSource = enternums.KVExplainN;
          SP_Func.Visibility = Visibility.Collapsed;
          SP_Parent.Visibility = Visibility.Collapsed;
        }
      }
    }

    private void LV_Paras_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {

    }

    private void LV_Paras_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
    }

    private void Hyperlink_Click(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Writes the form into the current entry, then persists the whole data set.
    /// </summary>
    private void Btn_Save_Click(object sender, RoutedEventArgs e)
    {
      SaveCurrent();
      LeafDataStruct.Instance.Save();
    }
    /// <summary>
    /// Local address resolved once when the window is created. It is the host for both the editor
    /// URL and the preview URL on port 10001.
    /// </summary>
    string ipTest = MainWindow.GetLocalIpAddress();

    private void webView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {

    }
    /// <summary>
    /// False until the first SetSampleEditor call; after that the editor is reloaded before its
    /// Source is set again.
    /// </summary>
    bool loadedEditor = false;
    /// <summary>
    /// Writes the sample to Sample\Editor.js under the application directory, creating the folder
    /// if needed. It requests a clear of browsing data so a cached copy is not shown, then points
    /// the editor page at that file through the fileName query. An empty sample blanks the preview
    /// pane; any other sample rebuilds it.
    /// </summary>
    public void SetSampleEditor(string sample)
    {
      string dir = Associate.GetApplicationDirectory() + @"\views\PagesDictionary\Sample";
      if (!Directory.Exists(dir))
        Directory.CreateDirectory(dir);
      string file = Associate.GetApplicationDirectory() + @"\views\PagesDictionary\Sample\Editor.js";
      File.WriteAllText(file, sample);

      if (webViewEditor?.CoreWebView2?.Profile != null)
        webViewEditor.CoreWebView2.Profile.ClearBrowsingDataAsync();
      if (loadedEditor)
      {
        webViewEditor.Reload();
      }
      webViewEditor.Source = new Uri(string.Format("http://{0}:10001/FrontEnd/Editor.html?fileName={1}", ipTest, @"\Sample\Editor.js"));

      loadedEditor = true;
      if (string.IsNullOrEmpty(sample))
        webView.Source = new Uri("about:blank");
      else
        ReLoadPreview(sample);

    }
    bool loaded = false;
    /// <summary>
    /// Splits the sample at the first balanced brace block. For the lines "// hi", "Button: {",
    /// "Text: 'a' },", "Log();", the first line and the last go to remainingLines and the middle
    /// two form braceBlock. Counting starts on the first line containing '{' and stops when the
    /// open and close counts match and are non-zero. If they never match, braceBlock stays empty
    /// and the collected lines are in neither part.
    /// </summary>
    private void ReLoadPreview(string sample)
    {
      ThreadInvoker.Instance.RunByUiThread(() =>
      {
        string settingStr = sample;
        if (string.IsNullOrEmpty(settingStr)) return;

        bool match = false;
        bool matchLeft = false;
        int countLeft = 0;
        int countRight = 0;
        List<string> braceLines = new List<string>();
        List<string> remainingLines = new List<string>();

        string braceBlock = "";
        string remainingText = "";
        using (StringReader sr = new StringReader(settingStr))
        {
          while (true)
          {
            var line = sr.ReadLine();
            if (line == null)
            {
              break;
            }
            if (!match)
            {

              if (line.IndexOf("{") != -1)
              {
                matchLeft = true;
              }
              if (matchLeft)
              {
                countLeft += line.Where(x => x == '{').Count();
                countRight += line.Where(x => x == '}').Count();
                braceLines.Add(line);
                if (countLeft == countRight && countLeft != 0)
                {
                  match = true;
                  matchLeft = false;
                  braceBlock = string.Join("\r\n", braceLines);
                }
              }
              else
              {
                remainingLines.Add(line);
              }
            }
            else
            {
              remainingLines.Add(line);
            }

          }
        }

        remainingText = string.Join("\r\n", remainingLines);

        //Preview
        string dir = Associate.GetApplicationDirectory() + @"\views\PagesDictionary\Sample";
        if (!Directory.Exists(dir))
          Directory.CreateDirectory(dir);

        string file = Associate.GetApplicationDirectory() + @"\views\PagesDictionary\Sample\Sample.js";
        // Sample.js begins with a block comment that lists the script and stylesheet imports,
        // followed by the generated page definition.
        string str =
@"/***
 import '../JavaScript/bootstrap.bundle.min.js';
 import '../JavaScript/bootstrap-select/bootstrap-select.min.js';
 import '../Resources/Css/bootstrap_table/bootstrap-table.min.js';
 import '../JavaScript/clone/clone.js';
 import '../JavaScript/chartjs/chartjs.js';
 import '../JavaScript/chartjs/chartjs-adapter-date-fns.bundle.min.js';
 import '../JavaScript/chartjs/chartjs-plugin-zoom.min.js';
 import '../JavaScript/chartjs/hammer.min.js';
 import '../JavaScript/d3.js';
 import '../JavaScript/MapDrawings/Common.js';
 import '../JavaScript/MapDrawings/MHandler.js';
 import '../JavaScript/MapDrawings/MElement.js';
 import '../JavaScript/MapDrawings/MPath.js';
 import '../JavaScript/MapDrawings/MStation.js';
 import '../JavaScript/MapDrawings/MAgv.js';
 import '../JavaScript/MapDrawings/MText.js';
 import '../JavaScript/MapDrawings/MImage.js';
 import '../JavaScript/MapDrawings/FInfo.js';
 import '../JavaScript/MapDrawings/FButton.js';
 import '../JavaScript/MapDrawings/MCargoArea.js';
 import '../JavaScript/MapDrawings/AgvInformationViewer.js';
 import '../JavaScript/MapDrawings/WarningViewer.js';
 import '../JavaScript/MapDrawings/MUserDefineControlHead.js';
 import '../JavaScript/MapDrawings/SControl.js';
 import '../JavaScript/MapDrawings/SContainer.js';
 import '../JavaScript/MapDrawings/SBorder.js';
 import '../JavaScript/MapDrawings/SButton.js';
 import '../JavaScript/MapDrawings/SCheckBox.js';
 import '../JavaScript/MapDrawings/SComboBox.js';
 import '../JavaScript/MapDrawings/SGrid.js';
 import '../JavaScript/MapDrawings/SListView.js';
 import '../JavaScript/MapDrawings/SStackPanel.js';
 import '../JavaScript/MapDrawings/STextBlock.js';
 import '../JavaScript/MapDrawings/STextBox.js';
 import '../JavaScript/MapDrawings/SMenu.js';
 import '../JavaScript/MapDrawings/SDataView.js';
 import '../JavaScript/MapDrawings/Windows/SMessageBox.js';
 import '../JavaScript/MapDrawings/Windows/SPropertyMonitor.js';
 import '../JavaScript/MapDrawings/Windows/STaskManager.js';
 import '../JavaScript/MapDrawings/Windows/AgvInfosWin.js';
 import '../JavaScript/MapDrawings/Windows/ConsoleWin.js';
 import '../JavaScript/MapDrawings/Windows/WarningsWin.js';
 import '../JavaScript/MapDrawings/Windows/SPacketRecord.js';
 import '../JavaScript/MapDrawings/Windows/SDatabaseViewer.js';
 import '../JavaScript/MapDrawings/SWindow.js';
 import '../JavaScript/MapDrawing.js';
 import '../JavaScript/Leaf.js';
 import '../JavaScript/ElementQueries.js';
 import '../JavaScript/DefaultTheme.js';
 import '../JavaScript/datetimepicker/moment-with-locales.min.js';
 import '../JavaScript/datetimepicker/bootstrap-datetimepicker.min.js';
 import '../JavaScript/dayjs.min.js';
 import '../JavaScript/relativeTime.js';
 import '../JavaScript/duration.js';
 import '../JavaScript/fileinput/fileinput.js';
 import '../JavaScript/fileinput/zh.js';
 import '../Resources/Plugins/dtree/layui/layui.all.js';

 import '../Resources/IconFont/website/iconfont_if10.css';
 import '../Resources/Css/bootstrap2.css';
 import '../Resources/Css/bootstrap-select.min.css';
import '../Resources/Plugins/dtree/layui/css/layui.css';
 import '../Resources/Css/commonPage.css';
 import '../Resources/Css/bootstrap_table/bootstrap-table.min.css';
 import '../Resources/Css/bootstrap_table/bootstrap-table-jumpto.css';
 import '../Resources/Css/bootstrap-datetimepicker.min.css';
 import '../Resources/Plugins/fileinput/fileinput.css';
 ***/

";
        // Doubled braces are literal braces for string.Format. braceBlock becomes the Window's
        // Child content, so "Button: {...}," gives "Child: {Button: {...},       }". Any text
        // outside the block, including lines before it, follows Generate(page).
        str += string.Format(@"var page = {{
    Window: {{
        xName: 'MainWin',
        Width: SizeEnum.Auto,
        Height: SizeEnum.Auto,
        Background: Transparent,
        Padding: 4,
        Child: {{{0}       }}
    }},
}};

Generate(page);
{1}", braceBlock, remainingText);
        File.WriteAllText(file, str);

        // The HTML page is generated from Sample.js first, so the preview URL has something to
        // serve.
        HttpServer.GenerateHtml(file, "PagesDictionary");
        string url = string.Format("http://{0}:10001/PagesDictionary/Sample/Sample.html", ipTest);

        if (webView?.CoreWebView2?.Profile != null)
          webView.CoreWebView2.Profile.ClearBrowsingDataAsync();
        if (loaded)
        {
          webView.Reload();
        }
        if (!string.IsNullOrEmpty(url))
        {
          // If the Uri constructor throws, the exception is ignored and the preview keeps its
          // previous source, with loaded unchanged.
          try
          {
            if (!url.ToLower().StartsWith("http://") && !url.ToLower().StartsWith("https://"))
            {
              url = "https://" + url;
            }
            webView.Source = new Uri(url);
            loaded = true;
          }
          catch (Exception)
          {
          }
        }

      });
    }
    private void webViewEditor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Gives the editor WebView both logical and keyboard focus, so typing reaches the editor
      // page.
      webViewEditor.Focus();
      Keyboard.Focus(webViewEditor);
    }

    /// <summary>
    /// Removes the editor callback and the global reference that Window_Loaded set up.
    /// </summary>
    private void self_Unloaded(object sender, RoutedEventArgs e)
    {
      HttpServer.Instance.WriteEditorFileAction -= EditorFile;
      Model.Global.Instance.LeafHelperWin = null;
    }
  }
}
