/*
 * Shows one parameter relation as a bordered row whose name and expression are bound to the
 * IParaRelation. The border signals state: a fault color while ExpressionFault is set, a focus
 * color while the mouse is over it, and a thin neutral border otherwise. Clicking opens
 * ParaRelationEditor as a modal dialog on the same relation.
 */
using BradeZo.Model;
using BradeZo.Modules.Castle.Windows;
using BradeZo.Viewer.View;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace BradeZo.Modules.Castle.Controls
{
    /// <summary>
    /// ParaView.xaml 的交互逻辑
    /// </summary>
    public partial class ParaView : UserControl
    {
        private static Brush FaultColor = CoreHelper.ToBrush("#D02000");
        private static Brush FocusColor = CoreHelper.ToBrush("#88FF00");
        private static Brush LostFocusColor = CoreHelper.ToBrush("#606060");
        public IParaRelation ParaRelation { get; set; }
        public IContainer ParentModel { get; set; }
        public ParaView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings are set at load time, so ParaRelation and its GenerateBy must already be
        /// assigned; ShowName is read from GenerateBy, not from the relation itself.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.ParaName.SetBinding(TextBlock.TextProperty, new Binding("ShowName") { Source = this.ParaRelation.GenerateBy, Mode = BindingMode.OneWay });
            this.Expression.SetBinding(TextBlock.TextProperty, new Binding("RelationExpression") { Source = this.ParaRelation, Mode = BindingMode.OneWay });
            this.ParaRelation.PropertyChanged += ParaRelation_PropertyChanged;
        }

        /// <summary>
        /// Only ExpressionFault changes restyle the border; such a change arriving while the mouse
        /// is over the control replaces the focus highlight.
        /// </summary>
        private void ParaRelation_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ExpressionFault":
                    {
                        if (this.ParaRelation.ExpressionFault)
                        {
                            Border_Para.BorderBrush = FaultColor;
                            Border_Para.BorderThickness = new Thickness(1);
                        }
                        else
                        {
                            Border_Para.BorderBrush = LostFocusColor;
                            Border_Para.BorderThickness = new Thickness(0.5);
                        }
                    }
                    break;
            }

        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            Border_Para.BorderBrush = FocusColor;
            Border_Para.BorderThickness = new Thickness(1);
        }

        /// <summary>
        /// Leaving restores whichever style the fault state calls for, matching what the
        /// PropertyChanged handler applies.
        /// </summary>
        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.ParaRelation.ExpressionFault)
            {
                Border_Para.BorderBrush = FaultColor;
                Border_Para.BorderThickness = new Thickness(1);
            }
            else
            {
                Border_Para.BorderBrush = LostFocusColor;
                Border_Para.BorderThickness = new Thickness(0.5);
            }
        }

        /// <summary>
        /// Renaming is allowed only when the parent model is a WorkFlowDefine; the editor works on
        /// this same ParaRelation object, so changes it raises through PropertyChanged reach the
        /// row through the OneWay bindings.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            ParaRelationEditor parasetter = new ParaRelationEditor();
            if(ParentModel is WorkFlowDefine) parasetter.CanChangeName = true;
            else parasetter.CanChangeName = false;
            parasetter.Edit = true;
            parasetter.ParaRelation = this.ParaRelation;
            if (parasetter.ShowDialog() == true)
            {
            }

            
        }
    }
}
