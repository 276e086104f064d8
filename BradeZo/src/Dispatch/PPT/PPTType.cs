/*
 * Shared building blocks for property-panel controls. PPTType binds a border's brush and thickness
 * to a control's IsSelectted flag, IsDefaultValueEnumConverter turns a bool into a normal or
 * highlight brush, and PPTBaseControl is the base user control that holds property state. Each
 * settable property raises PropertyChanged with its own name so bindings refresh. Values are read
 * and written either through a reflected PropertyInfo, redirected to a Blank's Child when the
 * declaring type implements an interface named IBlankChild, or through a global property object.
 * Most virtual members are empty defaults for subclasses to override.
 */
using BradeZo.Dispatch.LowCode.Controls.Editor;
 
using System.ComponentModel;
using System.Reflection;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Controls;
using BradeZo.Converter;
using BradeZo.Model;
using BradeZo.Viewer.View;
using System.Windows.Media;
using System.Windows;

namespace BradeZo.Dispatch.PPT
{
    public class PPTType
    {
        /// <summary>
        /// Both bindings watch IsSelectted on ppt, and each lambda passed as converter parameter
        /// re-reads ppt.IsSelectted rather than its argument. Selected gives the Border1 brush and
        /// thickness 1; unselected gives Border2 and 0.5. The border only updates when ppt raises
        /// change notification for IsSelectted.
        /// </summary>
        public static void SelecttedBinding(IPPTBase ppt, Border mainBorder)
        {
            BindingOperations.SetBinding(mainBorder, Border.BorderBrushProperty, new Binding("IsSelectted")
            {
                Source = ppt,
                Mode = BindingMode.OneWay,
                Converter = XConverter.FuncToObjectActionConverter,
                ConverterParameter = new Func<object, object>(a =>
                {
                    if (ppt.IsSelectted) return Global.Instance.PropertyMonitor_PPT_Border1;
                    else return Global.Instance.PropertyMonitor_PPT_Border2;
                })
            });

            BindingOperations.SetBinding(mainBorder, Border.BorderThicknessProperty, new Binding("IsSelectted")
            {
                Source = ppt,
                Mode = BindingMode.OneWay,
                Converter = XConverter.FuncToObjectActionConverter,
                ConverterParameter = new Func<object, object>(a =>
                {
                    if (ppt.IsSelectted) return new Thickness(1);
                    else return new Thickness(0.5);
                })
            });
        }

    }



    public class IsDefaultValueEnumConverter : IValueConverter
    {
        /// <summary>
        /// Static, so every converter instance returns the same two brush objects.
        /// </summary>
        public static Brush NormalColor = CoreHelper.ToBrush("#F0F0F0");
        public static Brush ChangedColor = CoreHelper.ToBrush("#CDE000");

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool; a null or non-bool value throws. True gives
            // NormalColor and false gives ChangedColor.
            bool b = (bool)value;
            if (b) return NormalColor;
            else return ChangedColor;
        }

        object IValueConverter.ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; any two-way binding through this converter throws.
            throw new NotSupportedException();
        }

      
    }

    public class PPTBaseControl : UserControl, IPPTBase, INotifyPropertyChanged
    {
      
        /// <summary>
        /// One shared converter instance that bindings in derived controls can reference.
        /// </summary>
        public static IsDefaultValueEnumConverter IsDefaultValueEnumConverter { get; set; } = new IsDefaultValueEnumConverter();

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Starts true, so the converter initially yields NormalColor.
        /// </summary>
        bool isDefaultValue = true;
        public bool IsDefaultValue
        {
            get => isDefaultValue;
            set
            {
                isDefaultValue = value;
                OnPropertyChanged("IsDefaultValue");
            }
        }
     
        /// <summary>
        /// Private backing for ManualChanged, which is the member that notifies.
        /// </summary>
        bool manualChanged
        { get; set; }
  
        public bool ManualChanged
        {
            get => manualChanged;
            set
            {
                manualChanged = value;
                OnPropertyChanged("ManualChanged");
            }
        }
        public bool ShowInMapFlag { get; set; } = false;

        string textInfo = "";
        public string TextInfo
        {
            get => textInfo;
            set
            {
                textInfo = value;
                OnPropertyChanged("TextInfo");
            }
        }
        bool isReadonly = false;
        public bool IsReadonly
        {
            get => isReadonly;
            set
            {
                isReadonly = value;
                OnPropertyChanged("IsReadonly");
            }
        }
        PropertyDetail detail = null;
        public PropertyDetail Detail
        {
            get => detail;
            set
            {
                detail = value;
                OnPropertyChanged("Detail");
            }
        }

        object itemOrDataModel = null;
        public object ItemOrDataModel
        {
            get => itemOrDataModel;
            set
            {
                itemOrDataModel = value;
                OnPropertyChanged("ItemOrDataModel");
            }
        }
        public BradeZo.Modules.Property.IGlobalProperty GInfo
        { get; set; }
        PropertyInfo info = null;
        public PropertyInfo Info
        {
            get => info;
            set
            {
                info = value;
                OnPropertyChanged("Info");
            }
        }
        string name = "";
        /// <summary>
        /// Sets the FrameworkElement Name, which is what GetName returns.
        /// </summary>
        public virtual void SetName(string name)
        {
            Name = name;
        }
        /// <summary>
        /// 这个是控件名称
        /// </summary>
        public string GetName()
        {
            return Name;
        }
        public void setDetail(PropertyDetail value)
        {
            // Detail is stored first so that the initDetail hook sees the new value when
            // subclasses configure themselves.
            Detail = value;
            initDetail();
        }

        public virtual void initDetail()
        {
        }
        public virtual object refreshValue()
        {
            return null;
        }

        public virtual object getPPTValue()
        {
            return null;
        }

        public virtual object getOldValue()
        {
            // Base behaviour simply reports the stored OldValue.
            return OldValue;
        }
        object val = null;
        public object Val
        {
            get => val;
            set
            {
                val = value;
                OnPropertyChanged("Val");
            }
        }
        object oldValue = null;
        public object OldValue
        {
            get => oldValue;
            set
            {
                oldValue = value;
                OnPropertyChanged("OldValue");
            }
        }
        public virtual void RemoveSelf()
        {
        }

        public virtual void SetValueEx(object value)
        {
           
        }
        /// <summary>
        /// 这个主要用于列表模式，控制数据显示百分比之类的
        /// </summary>
        public virtual object GetValueEx(Type type)
        {
            return null;
        }

        public virtual bool GetShowInMapValue()
        {
            return false;
        }
        public virtual void SetShowInMapValue(bool show)
        {
            ShowInMapFlag = show;
        }

        /// <summary>
        /// When both Info and GInfo are set, the value is written through both. When Info's
        /// declaring type implements an interface named IBlankChild, obj is treated as an
        /// Items.Blank and its Child receives the value.
        /// </summary>
        public void SetValue(object obj, object value)
        {
            if (Info != null)
            {
                if (Info.DeclaringType.GetInterface("IBlankChild") != null)
                    Info.SetValue((obj as Items.Blank).Child, value);
                else
                    Info.SetValue(obj, value);
            }

            if (GInfo != null)
            {
                GInfo.SetValue(obj, value);
            }
        }


        /// <summary>
        /// Info takes precedence; GInfo is consulted only when Info is null, and null is returned
        /// when neither is set.
        /// </summary>
        public object GetValue(object obj)
        {
            if (Info != null)
            {
                if (info.DeclaringType.GetInterface("IBlankChild") != null)
                    return Info.GetValue((obj as Items.Blank).Child);
                else
                    return Info.GetValue(obj);
            }
            else if (GInfo != null)
                return GInfo.GetValue(obj);
            return null;
        }

        bool isSelectted = false;
        public bool IsSelectted  
        {
            get => isSelectted;
            set
            {
                isSelectted = value;
                // This notification drives the border brush and thickness bindings made in
                // SelecttedBinding.
                OnPropertyChanged("IsSelectted");  
            }
        }
    }
}
