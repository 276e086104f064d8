/*
 * A WPF user control for editing the cargo and sub-containers of one selected container. The
 * search box filters CargoInfoCollection names on a background task and shows the hits in its
 * dropdown. The entity list mirrors SelecttedContainer.Children by hand through a
 * CollectionChanged subscription. Add, put, take and remove actions go through FoundOwners, which
 * repeats them on the matching area or container of each owner in MultiOwner and then refreshes
 * that owner's view. Window_Loaded must have run before typing is handled, and SelecttedContainer
 * and MultiOwner must be set before the action buttons do anything.
 */
using BradeZo.Dispatch;
using BradeZo.Items;
using BradeZo.Model;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace BradeZo.Viewer.View.CargoDir
{
    public partial class CargoEditorWin : UserControl
    {
        /// <summary>
        /// Search hit that pairs a display name with the matched cargo info. ToString returns Name,
        /// so the ComboBox dropdown shows the name.
        /// </summary>
        public class SearchItem
        {
            public string Name { get; set; }
            public object Object { get; set; }
            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// The token source and SrearhTask together describe the latest search started. A
        /// continuation compares its own task with SrearhTask to tell whether its result is still
        /// wanted.
        /// </summary>
        CancellationTokenSource cancellationTokenSource = null;
        Task<List<SearchItem>> SrearhTask = null;
        /// <summary>
        /// Kept in a field so that this same delegate instance can be detached and re-attached
        /// around programmatic text writes.
        /// </summary>
        RoutedEventHandler textChanged = null;
        public CargoEditorWin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // One-way binding, so the cargo list follows the shared CargoInfos collection and
            // never writes back to it.
            LV_Cargos.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("CargoInfos") { Source = CargoInfoCollection.Instance, Mode = BindingMode.OneWay });
            textChanged = new RoutedEventHandler((a, b) =>
            {
                TextChangedEventArgs e = b as TextChangedEventArgs;
                // A change that inserts more than one character at offset 0 is taken as a
                // whole-text write rather than typing. For example, picking "Cable" from the list
                // adds 5 characters at offset 0, so no new search starts.
                foreach (var c in e.Changes)
                {
                    if(c.Offset == 0 && c.AddedLength > 1)
                        return;
                }
                ComboBox controlSearch = null;
                // The handler is attached to the inner ComboBox, but it also accepts the
                // ControlWithName wrapper and looks up the ComboBox inside it.
                if(a is ControlWithName)
                {
                    ControlWithName c = a as ControlWithName;
                    controlSearch = c.FindChild<ComboBox>();
                }
                else if(a is ComboBox)
                    controlSearch = a as ComboBox;
                // The text is captured once here, so the background filter and the continuation
                // both work on the text as it was at this keystroke.
                String text = controlSearch.Text;
                // Cancelling the token only keeps a search from starting if it has not run yet. A
                // continuation whose search is no longer the current one does nothing.
                if (SrearhTask != null)
                {
                    cancellationTokenSource?.Cancel();
                    SrearhTask = null;
                    cancellationTokenSource = null;
                }
                // Each keystroke gets a fresh token source, so cancelling an older search never
                // affects this one.
                cancellationTokenSource = new CancellationTokenSource();
                if (!string.IsNullOrEmpty(text))
                {
                    // Runs the filter off the UI thread. Both sides are upper-cased, so the match
                    // ignores case: typing "ab" matches "Cable" because "CABLE" contains "AB".
                    SrearhTask = Task.Factory.StartNew(new Func<List<SearchItem>>(
                        () =>
                        {
                            List<SearchItem> list = new List<SearchItem>();
                            // ToList takes a snapshot of the matches before the SearchItem list is
                            // built from them.
                            var cargoInfos = CargoInfoCollection.Instance.CargoInfos.Where(x => x.Name.ToUpper().Contains(text.ToUpper())).ToList();
                            foreach (var cargoInfo in cargoInfos)
                            {
                                list.Add(new SearchItem
                                {
                                    Name = cargoInfo.Name,
                                    Object = cargoInfo
                                });
                            }
                            return list;
                        }
                        ), cancellationTokenSource.Token);
                    // Scheduled on the synchronization context captured here on the UI thread, so
                    // the continuation may touch the ComboBox directly.
                    SrearhTask.ContinueWith((t) =>
                    {
                        // Any exception raised while updating the control is swallowed, and the
                        // dropdown stays as it was.
                        try
                        {
                            if (t != SrearhTask)
                                return;
                            // A cancelled or faulted search clears and closes the dropdown, the
                            // same as a search with no hits.
                            if (t.IsCompletedSuccessfully)
                            {
                                var infos = t.Result;
                                if (infos.Count > 0)
                                {
                                    // The handler is detached while ItemsSource and the text are
                                    // set, because those writes raise TextChanged and would start
                                    // yet another search. It is re-attached afterwards.
                                    controlSearch.RemoveHandler(TextBoxBase.TextChangedEvent, textChanged);
                                    controlSearch.ItemsSource = infos;
                                    controlSearch.IsDropDownOpen = true;
                                    // PART_EditableTextBox is the standard text part of an
                                    // editable ComboBox template. Writing the typed text back and
                                    // moving the caret to its end lets typing carry on where it
                                    // left off.
                                    TextBox textBox = (TextBox)controlSearch.Template.FindName("PART_EditableTextBox", controlSearch);
                                    if (textBox != null)
                                    {
                                        textBox.Text = text;
                                        textBox.CaretIndex = textBox.Text.Length;
                                    }
                                    controlSearch.AddHandler(TextBoxBase.TextChangedEvent, textChanged);
                                }
                                else
                                {
                                    controlSearch.ItemsSource = null;
                                    controlSearch.IsDropDownOpen = false;
                                }
                            }
                            else
                            {
                                controlSearch.ItemsSource = null;
                                controlSearch.IsDropDownOpen = false;
                            }
                        }
                        catch
                        {
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    // Empty text starts no search and simply clears and closes the dropdown.
                    controlSearch.ItemsSource = null;
                    controlSearch.IsDropDownOpen = false;
                }
            });
            // The handler listens for the routed TextChanged event on the ComboBox inside
            // CB_Search.
            CB_Search.FindChild<ComboBox>().AddHandler(TextBoxBase.TextChangedEvent, textChanged);
            // Initial layout: the template picker is hidden, and the add area is collapsed to zero
            // height, matching showAddGrid being false.
            Grid_Temp.Visibility = Visibility.Hidden;
            AddGrid.RowDefinitions[2].Height = new GridLength(0);
            AddGrid2.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Owners whose cargo areas FoundOwners searches. It is also handed to each
        /// CargoSelecttorWin that gets opened.
        /// </summary>
        public List<ICargoAreaOwner> MultiOwner { get; set; }

        private ICargosContainer selecttedContainer = null;

        /// <summary>
        /// The setter unsubscribes from the old container's Children before switching. It then
        /// refills LV_CargoEntitys by hand and subscribes to the new container. Setting null only
        /// unsubscribes and leaves the list and the path text as they were.
        /// </summary>
        public ICargosContainer SelecttedContainer
        {
            get { return selecttedContainer; }
            set
            {
                if (selecttedContainer != null)
                    selecttedContainer.Children.CollectionChanged -= Children_CollectionChanged;
                selecttedContainer = value;
                if (selecttedContainer != null)
                {
                    List.Text = GetContainerList(selecttedContainer);
                    // Any binding is cleared first, because Items cannot be changed by hand while
                    // an ItemsSource is in use.
                    BindingOperations.ClearAllBindings(LV_CargoEntitys);
                    LV_CargoEntitys.Items.Clear();
                    foreach (var e in SelecttedContainer.Children)
                        LV_CargoEntitys.Items.Add(e);
                    SelecttedContainer.Children.CollectionChanged += Children_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Only Add, Remove and Reset are mirrored into the list. The update runs through
        /// ThreadInvoker.Instance.RunByUiThread.
        /// </summary>
        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (var item in e.NewItems)
                    {
                        LV_CargoEntitys.Items.Add(item);
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (var item in e.OldItems)
                    {
                        LV_CargoEntitys.Items.Remove(item);
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    // Reset carries no item lists, so the list is rebuilt from
                    // SelecttedContainer.Children as they are now.
                    LV_CargoEntitys.Items.Clear();
                    foreach (var item in SelecttedContainer.Children)
                    {
                        LV_CargoEntitys.Items.Add(item);
                    }
                }
            });
        }

        /// <summary>
        /// Walks ParentContainer links upward from the given container and stops at the first
        /// ICargoArea, which adds its owner's UnionName. A null container gives "". For example,
        /// box "B" on pallet "P" in an area owned by "U" collects [B], [P], [U]; after the reverse
        /// this gives "[U] - [P] - [B]".
        /// </summary>
        public static String GetContainerList(ICargosContainer container)
        {
            if (container == null)
                return "";
            List<String> strs = new List<string>();
            while (true)
            {
                if (container == null)
                    break;
                if (container is ICargoArea)
                {
                    var containerArea = (container as ICargoArea);
                    strs.Add("[" + containerArea.Owner.UnionName + "]");
                    break;
                }
                else if (container is IContainer)
                {
                    var containerNormal = (container as IContainer);
                    strs.Add("[" + containerNormal.Info.Name + "]");
                    container = containerNormal.ParentContainer;
                }
            }
            strs.Reverse();
            return String.Join(" - ", strs);
        }

        /// <summary>
        /// Cargo is found by exact, case-sensitive name, unlike the search. Placement happens only
        /// inside FoundOwners, so the selected container itself gets the cargo only when an owner
        /// in MultiOwner holds its area.
        /// </summary>
        private void AddCargo_Click(object sender, RoutedEventArgs e)
        {
            if (SelecttedContainer == null)
                return;
            string? cargoName = CB_Search?.FindChild<ComboBox>()?.Text;
            var t = CB_Search?.FindChild<ComboBox>()?.Text;
            if (!string.IsNullOrEmpty(t))
            {
                var numberText = TB_Number?.FindChild<TextBox>()?.Text;
                if (!string.IsNullOrEmpty(numberText))
                {
                    // An empty quantity was rejected above; this rejects text that isNumber does
                    // not accept.
                    if (TB_Number?.FindChild<TextBox>()?.Text.isNumber() == false)
                    {
                        System.Windows.MessageBox.Show("数量必须是数值".Map(), "警告".Map());
                        return;
                    }
                    var cargoInfo = CargoInfoCollection.Instance.CargoInfos.Where(x => x.Name == cargoName).FirstOrDefault();
                    if (cargoInfo == null)
                    {
                        System.Windows.MessageBox.Show("找不到输入的货物".Map(), "警告".Map());
                        return;
                    }
                    double quanlity = Convert.ToDouble(TB_Number?.FindChild<TextBox>()?.Text);
                    FoundOwners((ICargosContainer container) =>
                    {
                        API.CargoPlace(container, cargoInfo, quanlity);
                    });
                }
                else
                {
                    System.Windows.MessageBox.Show("必须设置要添加的数量".Map(), "警告".Map());
                }
            }
            else
            {
                System.Windows.MessageBox.Show("请先选择需要添加的货物信息".Map(), "警告".Map());
            }
        }

        /// <summary>
        /// For each owner, finds the owner's area whose Info is the same as that of the selection's
        /// area, and calls func on the counterpart there. If the selection is a Container, its area
        /// comes from API.GetParent. If that result is not a CargoArea, areaTmp stays null and func
        /// is never called. For example, owners O1 and O2 both have an area with Info I, and pallet
        /// "P" is selected in O1's area. If O1's area is areaTmp itself, func gets P. For O2, func
        /// gets the "P" that FoundSameContainer finds there.
        /// </summary>
        public void FoundOwners(Action<ICargosContainer> func)
        {
            CargoArea? areaTmp = null;
            foreach (var owner in MultiOwner)
            {
                ICargosContainer? containerTmp = null;
                if (SelecttedContainer is Container)
                {
                    API.GetParent((Container)SelecttedContainer, ref containerTmp);
                    if (containerTmp is CargoArea)
                        areaTmp = (CargoArea)containerTmp;
                }
                else if (SelecttedContainer is CargoArea)
                {
                    areaTmp = (CargoArea)SelecttedContainer;
                }
                if (areaTmp != null)
                {
                    var findArea = owner.CargoAreas.Where(x => x.Info == areaTmp.Info).FirstOrDefault();
                    if (findArea != null)
                    {
                        if (SelecttedContainer is Container)
                        {
                            var targetContainer = (SelecttedContainer as Container);
                            // If the one found is the selection itself, or the linked area is the
                            // selection's own area, func gets the selected container. Other linked
                            // areas without a match are skipped.
                            var foundContainer = FoundSameContainer(targetContainer, findArea);
                            if (foundContainer != null && foundContainer != targetContainer)
                            {
                                func(foundContainer);
                            }
                            else if (object.ReferenceEquals(findArea, areaTmp))
                            {
                                func(targetContainer);
                            }
                        }
                        else
                        {
                            // A selected area is matched by Info alone, so func receives each
                            // owner's area that shares that Info.
                            if (findArea.Info == areaTmp.Info)
                            {
                                func(findArea);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks through the direct Container children of currentContainer for one whose name
        /// matches needFound's name and whose parent has the same kind (area or container) and the
        /// same name. If both parents are containers but their names differ, the search descends
        /// into that same-named child and returns the first hit from there. Children with other
        /// names are never descended into. When several children match, the last one wins.
        /// </summary>
        public ICargosContainer? FoundSameContainer(Container needFound, ICargosContainer currentContainer)
        {
            Boolean has = false;
            Container? containerNeed = null;
            foreach (var container in currentContainer.Children.Where(x => x is Container).Cast<Container>().ToList())
            {
                if (container.Name == needFound.Name)
                {
                    if (container.ParentContainer is CargoArea && needFound.ParentContainer is CargoArea)
                    {
                        if ((container.ParentContainer as CargoArea).Name == (needFound.ParentContainer as CargoArea).Name)
                        {
                            has = true;
                            containerNeed = container;
                        }
                    }
                    else if (container.ParentContainer is Container && needFound.ParentContainer is Container)
                    {
                        if ((container.ParentContainer as Container).Name == (needFound.ParentContainer as Container).Name)
                        {
                            has = true;
                            containerNeed = container;
                        }
                        else
                        {
                            var tmp = FoundSameContainer(needFound, container);
                            if (tmp != null)
                            {
                                return tmp;
                            }
                        }
                    }
                }
            }
            if (has)
                return containerNeed;
            return null;
        }

        private void Btn_Search_Click(object sender, RoutedEventArgs e)
        {
            if (CB_Search.FindChild<ComboBox>().SelectedItem == null)
                return;
            var tmp = CB_Search.FindChild<ComboBox>().SelectedItem as SearchItem;
        }
        
        /// <summary>
        /// Marking the event handled stops the search box's SelectionChanged from bubbling further
        /// up the tree.
        /// </summary>
        private void CB_Search_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Setting the whole text at once counts as a change at offset 0. A cargo name longer than
        /// one character therefore fills the box without starting a search.
        /// </summary>
        private void LV_Cargos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ICargoInfo cargoInfo = LV_Cargos.SelectedItem as ICargoInfo;
            if (cargoInfo != null)
            {
                CB_Search.FindChild<ComboBox>().Text = cargoInfo.Name;
            }
        }

        /// <summary>
        /// Remembers the entity for the put, take, remove and detail buttons. The detail button is
        /// shown only for a Container.
        /// </summary>
        private void LV_CargoEntitys_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LV_CargoEntitys.SelectedItem == null)
                return;
            selecttedChild = LV_CargoEntitys.SelectedItem as IContainerChild;
            if (selecttedChild is Cargo)
                DetailBtn.Visibility = Visibility.Hidden;
            else if (selecttedChild is Container)
                DetailBtn.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opens a non-modal selector window on the selected sub-container and passes the same
        /// owners list to it.
        /// </summary>
        private void Detail_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedChild != null)
            {
                if (selecttedChild is Container)
                {
                    var win = new CargoSelecttorWin(selecttedChild as ICargosContainer);
                    win.Owners = MultiOwner;
                    win.Show();
                }
            }
        }

        /// <summary>
        /// Shared by the action handlers. It is updated by selection and double-click only, not
        /// when SelecttedContainer changes.
        /// </summary>
        private IContainerChild? selecttedChild = null;

        /// <summary>
        /// Only cargo entities can be put. The modal dialog supplies the quantity, and 0 means
        /// nothing is placed. As in AddCargo_Click, placement runs only through FoundOwners, and
        /// each affected root item's view is then recalculated.
        /// </summary>
        private void PutCargo_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedChild == null)
                return;
            if (SelecttedContainer == null)
                return;
            var containerChild = selecttedChild;
            if (containerChild is Cargo)
            {
                CargoPlaceOrTakeWin cargoPlaceOrTakeWin = new CargoPlaceOrTakeWin();
                cargoPlaceOrTakeWin.ShowDialog();
                var q = cargoPlaceOrTakeWin.Quanlity;
                if (q != 0)
                {
                    var cargo = containerChild as Cargo;
                    FoundOwners((ICargosContainer container) =>
                    {
                        API.CargoPlace(container, cargo.Info, q);
                        IItem item = GetRoot(container);
                        if (item != null)
                        {
                            // The flag is set before CalcBound, so it is already in place when the
                            // bounds are recalculated. SafeInvalidate then requests a redraw.
                            item.View.ForceCalcAreaLocks = true;
                            item.View.CalcBound();
                            item.View?.SafeInvalidate();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Follows ParentContainer links upward until it reaches an ICargoArea and returns that
        /// area's owner if the owner is an IItem. It returns null if the chain ends first, if the
        /// owner is not an IItem, or if the container is neither an area nor a child.
        /// </summary>
        public IItem GetRoot(ICargosContainer container)
        {
            if (container is ICargoArea cargoArea)
            {
                if (cargoArea?.Owner is IItem item)
                {
                    return item;
                }
            }
            else if (container is IContainerChild child)
            {
                if (child.ParentContainer != null)
                {
                    var found = GetRoot(child.ParentContainer);
                    if (found != null)
                        return found;
                }
            }
            else
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// For a cargo, the dialog quantity is taken from each counterpart through FoundOwners. For
        /// a container, after a Yes confirmation, that sub-container is removed from the selected
        /// container directly and then from every other counterpart.
        /// </summary>
        private void TakeCargo_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedChild == null)
                return;
            if (SelecttedContainer == null)
                return;
            var containerChild = selecttedChild;
            if (containerChild is Cargo)
            {
                CargoPlaceOrTakeWin cargoPlaceOrTakeWin = new CargoPlaceOrTakeWin();
                cargoPlaceOrTakeWin.ShowDialog();
                var q = cargoPlaceOrTakeWin.Quanlity;
                if (q != 0)
                {
                    var cargo = containerChild as Cargo;
                    FoundOwners((ICargosContainer container) =>
                    {
                        API.CargoTake(container, cargo.Info, q);
                        IItem item = GetRoot(container);
                        if (item != null)
                        {
                            item.View.ForceCalcAreaLocks = true;
                            item.View.CalcBound();
                            item.View?.SafeInvalidate();
                        }
                    });
                }
            }
            else if (containerChild is Container)
            {
                var container = containerChild as Container;
                if (System.Windows.MessageBox.Show("请问确定要删除该容器嘛该操作不可恢复".Map(), "警告".Map(),
                    MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                API.ContainerTake(SelecttedContainer, container.Info as ContainerInfo);
                FoundOwners((ICargosContainer containerTmp) =>
                {
                    // FoundOwners can hand back the selected container itself. It is skipped here
                    // because the removal above already happened there, which would otherwise
                    // remove it twice.
                    if (containerTmp != SelecttedContainer)
                        API.ContainerTake(containerTmp, container.Info as ContainerInfo);
                    IItem item = GetRoot(containerTmp);
                    if (item != null)
                    {
                        item.View.ForceCalcAreaLocks = true;
                        item.View.CalcBound();
                        item.View?.SafeInvalidate();
                    }
                });
            }
        }

        /// <summary>
        /// Removes the selected cargo's whole current quantity, or the selected sub-container,
        /// after a Yes confirmation. Each is removed from the selected container first and then
        /// from the other counterparts. Unlike TakeCargo_Click, no view is recalculated afterwards.
        /// </summary>
        private void RemoveCargo_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedChild == null)
                return;
            if (SelecttedContainer == null)
                return;
            var containerChild = selecttedChild;
            if (containerChild is Cargo)
            {
                if (System.Windows.MessageBox.Show("请问确定要删除该货物嘛该操作不可恢复".Map(), "警告".Map(),
                    MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                var cargo = containerChild as Cargo;
                API.CargoTake(SelecttedContainer, cargo.Info, selecttedChild.Quanlity);
                FoundOwners((ICargosContainer container) =>
                {
                    if (container != SelecttedContainer)
                        API.CargoTake(container, cargo.Info, selecttedChild.Quanlity);
                });
            }
            else if (containerChild is Container)
            {
                var container = containerChild as Container;
                if (System.Windows.MessageBox.Show("请问确定要删除该容器嘛该操作不可恢复".Map(), "警告".Map(), 
                    MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                API.ContainerTake(SelecttedContainer, container.Info as ContainerInfo);
                FoundOwners((ICargosContainer containerTmp) =>
                {
                    if (containerTmp != SelecttedContainer)
                        API.ContainerTake(containerTmp, container.Info as ContainerInfo);
                });
            }
        }

        /// <summary>
        /// defaultType is set before the binding, because the filter reads the field. ToList fixes
        /// the template list at click time, so later changes to ContainerInfos show only after
        /// another click.
        /// </summary>
        private void AddPallet_Click(object sender, RoutedEventArgs e)
        {
            Grid_Temp.Visibility = Visibility.Visible;
            defaultType = ContainerInfo.DefaultTypeEnum.Pallet;
            BindingOperations.ClearAllBindings(LV_Temp);
            LV_Temp.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("")
            {
                Source = CargoInfoCollection.Instance.ContainerInfos.Where(x => x.DefaultType == defaultType).ToList(),
                Mode = BindingMode.OneWay
            });
        }

        private void AddCargoBox_Click(object sender, RoutedEventArgs e)
        {
            Grid_Temp.Visibility = Visibility.Visible;
            defaultType = ContainerInfo.DefaultTypeEnum.CargoBox;
            BindingOperations.ClearAllBindings(LV_Temp);
            LV_Temp.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("")
            {
                Source = CargoInfoCollection.Instance.ContainerInfos.Where(x => x.DefaultType == defaultType).ToList(),
                Mode = BindingMode.OneWay
            });
        }

        private void AddCargoCar_Click(object sender, RoutedEventArgs e)
        {
            Grid_Temp.Visibility = Visibility.Visible;
            defaultType = ContainerInfo.DefaultTypeEnum.CargoCar;
            BindingOperations.ClearAllBindings(LV_Temp);
            LV_Temp.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("")
            {
                Source = CargoInfoCollection.Instance.ContainerInfos.Where(x => x.DefaultType == defaultType).ToList(),
                Mode = BindingMode.OneWay
            });
        }

        /// <summary>
        /// defaultType holds the last template kind chosen. containerInfo holds the template picked
        /// in LV_Temp, to be used by AddSomeone_Click.
        /// </summary>
        private ContainerInfo.DefaultTypeEnum defaultType = ContainerInfo.DefaultTypeEnum.Pallet;
        private Boolean showGrid_Temp = false;
        private ContainerInfo containerInfo = null;

        /// <summary>
        /// A null selection keeps the previously chosen template.
        /// </summary>
        private void LV_Temp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LV_Temp.SelectedItem == null)
                return;
            containerInfo = LV_Temp.SelectedItem as ContainerInfo;
        }

        /// <summary>
        /// Places the chosen template in the selected container, then in each other counterpart,
        /// and refreshes their root views. The picker is always hidden and the choice always
        /// cleared, even when nothing was chosen.
        /// </summary>
        private void AddSomeone_Click(object sender, RoutedEventArgs e)
        {
            if (containerInfo != null)
            {
                
                API.ContainerPlace(SelecttedContainer, containerInfo);
                FoundOwners((ICargosContainer container) =>
                {
                    if (container != SelecttedContainer)
                        API.ContainerPlace(container, containerInfo);
                    IItem item = GetRoot(container);
                    if (item != null)
                    {
                        item.View.ForceCalcAreaLocks = true;
                        item.View.CalcBound();
                        item.View?.SafeInvalidate();
                    }
                });
            }
            Grid_Temp.Visibility = Visibility.Hidden;
            containerInfo = null;
        }

        private Boolean showAddGrid = false;

        /// <summary>
        /// Toggles the third row of the add area between zero height and star height, together with
        /// AddGrid2's visibility.
        /// </summary>
        private void ShowHideAdd_Click(object sender, RoutedEventArgs e)
        {
            if (showAddGrid)
            {
                showAddGrid = false;
                AddGrid.RowDefinitions[2].Height = new GridLength(0);
                AddGrid2.Visibility = Visibility.Hidden;
            }
            else
            {
                showAddGrid = true;
                AddGrid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
                AddGrid2.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Behaves like the detail button, but also updates selecttedChild from the double-clicked
        /// row.
        /// </summary>
        private void LV_CargoEntitys_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (LV_CargoEntitys.SelectedItem == null)
                return;
            selecttedChild = LV_CargoEntitys.SelectedItem as IContainerChild;
            if (selecttedChild != null && selecttedChild is Container)
            {
                var win = new CargoSelecttorWin(selecttedChild as ICargosContainer);
                win.Owners = MultiOwner;
                win.Show();
            }
        }
    }
}
