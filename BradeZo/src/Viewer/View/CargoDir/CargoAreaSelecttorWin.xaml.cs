/*
 * Shows a shared catalogue of cargo area definitions, attaches a chosen one to every owner passed
 * in, and edits each attached area's layer, area-lock, constant-lock and overlap settings. The
 * left list is bound to CargoInfoCollection.Instance.CargoAreaInfos. Picking a definition stores
 * it in selectted and updates the Designer preview, and Add builds one area per owner from it. The
 * right list mirrors only the first owner's CargoAreas, kept in step by a CollectionChanged
 * handler. Edits made there are copied to the matching area of every owner and to that owner's
 * name-keyed info lists. The window also handles its own drag, minimise, maximise and close.
 */
using BradeZo.Dispatch;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace BradeZo.Viewer.View.CargoDir
{
    /// <summary>
    /// Interaction logic for CargoAreaSelecttorWin.xaml
    /// </summary>
    public partial class CargoAreaSelecttorWin : Window
    {
        /// <summary>
        /// The list must hold at least one owner, because Owners[0] throws on an empty list. Only
        /// the first owner feeds the right-hand list and the Designer, while Add, Remove and
        /// Btn_SetLayer act on all owners.
        /// </summary>
        public CargoAreaSelecttorWin(List<ICargoAreaOwner> owners)
        {
            InitializeComponent();

            Owners = owners;

            FirstOwner = Owners[0];
        }

        ComboBox comboBox = null;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A OneWay binding lets the list follow the shared collection without the ListView
            // writing anything back to it.
            LV.SetBinding(ListView.ItemsSourceProperty, new Binding("CargoAreaInfos")
            {
                Source = CargoInfoCollection.Instance,
                Mode = BindingMode.OneWay
            });

            // When the first owner has no CargoAreas collection, the right-hand list stays empty
            // and no change handler is attached.
            if (FirstOwner?.CargoAreas != null)
            {
                foreach (var item in FirstOwner.CargoAreas)
                    LV_Selectted.Items.Add(item);

                // The handler is attached only after the existing areas are copied in, so from
                // here on additions and removals reach the list through
                // CargoAreas_CollectionChanged.
                FirstOwner.CargoAreas.CollectionChanged += CargoAreas_CollectionChanged;
            }

            Designer.Owner = FirstOwner;

            comboBox = CB_ConstantAreaLock.FindChild<ComboBox>();

            // The combo box holds enum names as strings, so later code selects items by
            // ConstantAreaLock.ToString() and reads them back with Enum.TryParse.
            foreach (CargoAreaConstantAreaLockEnum item in Enum.GetValues(typeof(CargoAreaConstantAreaLockEnum)))
            {
                comboBox.Items.Add(item.ToString());
            }
        }

        /// <summary>
        /// Changes to the first owner's CargoAreas are replayed on the UI thread, because
        /// LV_Selectted.Items may only be touched there. A Reset rebuilds the list from
        /// FirstOwner.CargoAreas, and Replace and Move actions fall through all branches and are
        /// ignored.
        /// </summary>
        private void CargoAreas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (var item in e.NewItems)
                    {
                        LV_Selectted.Items.Add(item);
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (var item in e.OldItems)
                    {
                        LV_Selectted.Items.Remove(item);
                    }
                }
                else if(e.Action == NotifyCollectionChangedAction.Reset)
                {
                    LV_Selectted.Items.Clear();

                    foreach (var item in FirstOwner.CargoAreas)
                    {
                        LV_Selectted.Items.Add(item);
                    }
                }
            });
        }

        private List<ICargoAreaOwner> Owners { get; set; }

        private ICargoAreaOwner FirstOwner { get; set; }

        /// <summary>
        /// The catalogue entry last picked in LV, used by RefreshDesigner and Btn_Add_Click; the
        /// four fields after it keep the window bounds from before Max stretched it.
        /// </summary>
        private ICargoAreaInfo selectted = null;
        private double leftPrev = 0.0;
        private double topPrev = 0.0;
        private double widthPrev = 0.0;
        private double heightPrev = 0.0;

        private ICargoAreaInfo Added { get; set; }

        private ICargoAreaInfo Modified { get; set; }

        /// <summary>
        /// When the selection is cleared, selectted keeps its previous value, so Add still uses the
        /// last entry picked.
        /// </summary>
        private void LV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LV.SelectedItem == null)
                return;

            selectted = LV.SelectedItem as ICargoAreaInfo;

            RefreshDesigner();
        }

        /// <summary>
        /// The preview takes its size from Size directly, or from RealSize converted by
        /// API.ToPixelSize when UseRealSize is set. In both cases the Length value becomes the
        /// preview height.
        /// </summary>
        public void RefreshDesigner()
        {
            if (selectted == null)
                return;

            if (!selectted.UseRealSize)
                Designer.AreaSize = new Size(selectted.Size.Width, selectted.Size.Length);
            else
                Designer.AreaSize = new Size(API.ToPixelSize(selectted.RealSize.Width), API.ToPixelSize(selectted.RealSize.Length));

            // The owner dot is shifted by 147 on both axes into the Designer's coordinates, for
            // example OwnerDot (10, 20) becomes (157, 167).
            Designer.OwnerDotHandlerPosition = new Point(selectted.OwnerDot.X + 147, selectted.OwnerDot.Y + 147);

            double radian = GeometryHelper.AngleToRadian(selectted.Angle);
            Point newPos = Designer.OwnerDotHandlerPosition + new Vector(selectted.Distance * Math.Cos(radian), selectted.Distance * Math.Sin(radian));
        }

        private void CB_OwnerType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// DragMove returns only once the button is released. A MouseLeftButtonUp is then raised on
        /// the window so that handlers waiting for the release still run after the drag.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            DragMove();
            RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left)
            {
                RoutedEvent = MouseLeftButtonUpEvent
            });
        }

        /// <summary>
        /// True while Max has stretched the window over the work area; this state is tracked here
        /// rather than through WindowState, which Max always sets to Normal.
        /// </summary>
        public bool MaxFlag
        {
            get;
            set;
        }

        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// WindowState is set to Normal first so the explicit bounds take effect. The first call
        /// saves the current bounds and fills SystemParameters.WorkArea, which leaves out the
        /// taskbar, and the next call restores those bounds.
        /// </summary>
        private void Max(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;

            if (!MaxFlag)
            {
                leftPrev = this.Left;
                topPrev = this.Top;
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
                // If the saved bounds also exactly fill the work area, it goes to 800x600 centred.
                // Otherwise the saved bounds come back.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top && heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
                {
                    this.Width = 800;
                    this.Height = 600;
                    // With a 1920x1040 work area, the window gets Left = 960 - 400 = 560 and Top =
                    // 520 - 300 = 220. WorkArea.Left and WorkArea.Top are not added to these
                    // values.
                    this.Left = SystemParameters.WorkArea.Width / 2 - this.Width / 2;
                    this.Top = SystemParameters.WorkArea.Height / 2 - this.Height / 2;
                }
                else
                {
                    this.Left = leftPrev;
                    this.Top = topPrev;
                    this.Height = heightPrev;
                    this.Width = widthPrev;
                }

                MaxFlag = false;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private ICargoArea selecttedArea = null;

        /// <summary>
        /// Copies the chosen area's settings into the editor controls so that Btn_SetLayer starts
        /// from the current values. The constant lock is matched as a string against the names
        /// added in Window_Loaded.
        /// </summary>
        private void LV_Selectted_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LV_Selectted.SelectedItem == null)
                return;

            selecttedArea = LV_Selectted.SelectedItem as ICargoArea;

            TB_LayerNumber.FindChild<TextBox>().Text = selecttedArea.LayerInfo.ToString();

            CB_NotAreaLock.FindChild<CheckBox>().IsChecked = selecttedArea.NotCalcAreaLock;

            CB_ConstantAreaLock.FindChild<ComboBox>().SelectedItem = selecttedArea.ConstantAreaLock.ToString();

            CB_OverlapShow.FindChild<CheckBox>().IsChecked = selecttedArea.OverlapShow;
        }

        /// <summary>
        /// For each owner, an area is built from the selected catalogue entry and registered
        /// through CargoInfoCollection. Its name-keyed info entries are then created or reset to
        /// layer 0, NotCalc false, constant lock None and overlap hidden. Entries are matched by
        /// area name, so an entry left over from an earlier area with the same name is reset rather
        /// than duplicated.
        /// </summary>
        private void Btn_Add_Click(object sender, RoutedEventArgs e)
        {
            if (selectted == null || Owners == null)
                return;

            foreach (var item in Owners)
            {
                // The factory runs before the station check, so a disabled station still gets an
                // area built, but it is then skipped and nothing is registered or changed for it.
                var area = API.CargoAreaFactory(selectted, item);

                if (area == null)
                    continue;

                if (item is IStation staiton)
                {
                    if (!staiton.StaEnable)
                        continue;
                }

                CargoInfoCollection.Instance.CargoAreaAdd(area as CargoArea, item);

                var arealayer = item.CargoAreasLayerInfos.Where(x => x.Name == area.Name).FirstOrDefault();

                if (arealayer == null)
                {
                    item.CargoAreasLayerInfos.Add(new CargoAreaLayerInfo()
                    {
                        Name = area.Name
                    });
                }
                else
                {
                    arealayer.LayerInfo = 0;
                }

                var areaNotCalcAreaLock = item.CargoAreaCalcAreaLockInfos.Where(x => x.Name == area.Name).FirstOrDefault();

                if (areaNotCalcAreaLock == null)
                {
                    item.CargoAreaCalcAreaLockInfos.Add(new CargoAreaCalcAreaLockInfo()
                    {
                        Name = area.Name
                    });
                }
                else
                {
                    areaNotCalcAreaLock.NotCalc = false;
                }

                var areaConstantAreaLock = item.CargoAreaConstantAreaLockInfos.Where(x => x.Name == area.Name).FirstOrDefault();

                if (areaConstantAreaLock == null)
                {
                    item.CargoAreaConstantAreaLockInfos.Add(new CargoAreaConstantAreaLockInfo()
                    {
                        Name = area.Name,
                        ConstantAreaLock = CargoAreaConstantAreaLockEnum.None
                    });
                }
                else
                {
                    areaConstantAreaLock.ConstantAreaLock = CargoAreaConstantAreaLockEnum.None;
                }

                var overlapShow = item.CargoAreaOverlapShowInfos.Where(x => x.Name == area.Name).FirstOrDefault();

                if (overlapShow == null)
                {
                    item.CargoAreaOverlapShowInfos.Add(new CargoAreaOverlapShowInfo()
                    {
                        Name = area.Name,
                        Show = false
                    });
                }
                else
                {
                    overlapShow.Show = false;
                }
            }
        }

        /// <summary>
        /// Each owner's area is found by comparing Info with the selected area's Info. Because the
        /// operands are interface-typed, == is reference equality, so this finds the areas built
        /// from the same catalogue entry. The name-keyed info lists are left as they are, and a
        /// later Add resets them.
        /// </summary>
        private void Btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedArea == null || Owners == null)
                return;

            var selectedinfo = selecttedArea.Info;

            foreach (var item in Owners)
            {
                var area = item.CargoAreas.Where(x => x.Info == selectedinfo).FirstOrDefault();

                if (area == null)
                    continue;

                CargoInfoCollection.Instance.CargoAreaRemove(area as CargoArea, item);
            }

            // Clearing the stored area and the list selection makes another Remove or SetLayer
            // click return early until a new area is picked.
            selecttedArea = null;
            LV_Selectted.SelectedItem = null;
        }

        /// <summary>
        /// Applies the editor values to the area with the selected area's Name in every owner,
        /// matching by name rather than by Info as Remove does. It also updates or creates the
        /// owner's layer, area-lock and overlap entries. IsChecked.Value needs both check boxes to
        /// be checked or unchecked, not indeterminate.
        /// </summary>
        private void Btn_SetLayer(object sender, RoutedEventArgs e)
        {
            if (selecttedArea == null)
                return;

            var selectted = TB_LayerNumber.FindChild<TextBox>().Text;

            bool setno = CB_NotAreaLock.FindChild<CheckBox>().IsChecked.Value;

            bool overlapflat = CB_OverlapShow.FindChild<CheckBox>().IsChecked.Value;

            // This is null when no constant-lock item is chosen, and that case is handled below as
            // None.
            string selconst = CB_ConstantAreaLock.FindChild<ComboBox>().SelectedItem?.ToString();

            // When the layer text is empty or not a number, nothing is written, including the
            // lock and overlap settings.
            if (!string.IsNullOrEmpty(selectted) && double.TryParse(selectted, out _))
            {
                foreach (var item in Owners)
                {
                    var area = item.CargoAreas.Where(x => x.Name == selecttedArea.Name).FirstOrDefault();

                    if (area != null)
                    {
                        // The layer text is parsed as a double, so "2.5" gives LayerInfo 2.5,
                        // using the same current culture as the TryParse check above.
                        area.LayerInfo = Convert.ToDouble(selectted);
                        area.NotCalcAreaLock = setno;
                        area.OverlapShow = overlapflat;

                        if (string.IsNullOrEmpty(selconst))
                            area.ConstantAreaLock = CargoAreaConstantAreaLockEnum.None;
                        else
                        {
                            // If the name does not parse, temp keeps the enum's zero value, and
                            // that is what gets assigned.
                            Enum.TryParse(selconst, out CargoAreaConstantAreaLockEnum temp);

                            area.ConstantAreaLock = temp;
                        }

                        var arealayer = item.CargoAreasLayerInfos.Where(x => x.Name == selecttedArea.Name).FirstOrDefault();

                        if (arealayer != null)
                        {
                            arealayer.LayerInfo = Convert.ToDouble(selectted);
                        }
                        else
                        {
                            item.CargoAreasLayerInfos.Add(new CargoAreaLayerInfo()
                            {
                                Name = selecttedArea.Name,
                                LayerInfo = Convert.ToDouble(selectted)
                            });
                        }

                        var areaNotCalcAreaLock = item.CargoAreaCalcAreaLockInfos.Where(x => x.Name == selecttedArea.Name).FirstOrDefault();

                        if (areaNotCalcAreaLock != null)
                        {
                            areaNotCalcAreaLock.NotCalc = setno;
                        }
                        else
                        {
                            item.CargoAreaCalcAreaLockInfos.Add(new CargoAreaCalcAreaLockInfo()
                            {
                                Name = selecttedArea.Name,
                                NotCalc = setno
                            });
                        }

                        var overlapShow = item.CargoAreaOverlapShowInfos.Where(x => x.Name == selecttedArea.Name).FirstOrDefault();

                        if (overlapShow != null)
                        {
                            overlapShow.Show = overlapflat;
                        }
                        else
                        {
                            item.CargoAreaOverlapShowInfos.Add(new CargoAreaOverlapShowInfo()
                            {
                                Name = selecttedArea.Name,
                                Show = overlapflat
                            });
                        }

                        // The constant-lock info entry is written only when an item is chosen.
                        // With no choice, the area itself gets None while the owner's existing
                        // entry keeps its old value.
                        if (!string.IsNullOrEmpty(selconst))
                        {
                            try
                            {
                                Enum.TryParse(selconst, out CargoAreaConstantAreaLockEnum temp);

                                var areaConstantAreaLock = item.CargoAreaConstantAreaLockInfos.Where(x => x.Name == selecttedArea.Name).FirstOrDefault();

                                if (areaConstantAreaLock != null)
                                {
                                    areaConstantAreaLock.ConstantAreaLock = temp;

                                }
                                else
                                {
                                    item.CargoAreaConstantAreaLockInfos.Add(new CargoAreaConstantAreaLockInfo()
                                    {
                                        Name = selecttedArea.Name,
                                        ConstantAreaLock = temp
                                    });
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
        }
    }
}
