/*
 * Supplies a property-list row whose button asks the shared property monitor to apply new values,
 * plus a plain LED user control. The row holds no value of its own, so its value methods return
 * null.
 */
using BradeZo.UControl;
using System.Windows;
using System.Windows.Controls;
using static System.Net.Mime.MediaTypeNames;

namespace BradeZo.Dispatch.PPT
{
    public partial class PPTVerify : PPTBaseControl
    {
        public override void SetName(string name)
        {
            Name = name;
        }
        public PPTVerify()
        {
            InitializeComponent();
        }
        public override void initDetail()
        {
            TextInfo = Detail.Name;
            if (Detail.UseReadOnlyTmp) IsReadonly = Detail.ReadonlyTmp;
            else IsReadonly = Detail.IsReadonly;
        }
        public void SetNewValue()
        {
            // Does nothing when no property monitor is registered.
            if (Model.Global.PropertyMonitor != null) Model.Global.PropertyMonitor.SetNewValue();
        }
        public override object refreshValue()
        {
            return null;
        }
        public override object getPPTValue()
        {
            return null;
        }
        public override object getOldValue()
        {
            return null;
        }
        public override void RemoveSelf()
        {

        }

        private void FButton_Click(object sender, RoutedEventArgs e)
        {
            SetNewValue();
        }
    }
    public partial class PPT_Control_LED : UserControl
    {
        public PPT_Control_LED()
        {
            InitializeComponent();
        }
    }
}
