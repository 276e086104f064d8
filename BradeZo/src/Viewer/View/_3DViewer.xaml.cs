/*
 * Edits a 3D module's scale, rotation, offset and alpha, picks its model file from two folder
 * trees, and manages its animation frames and its mesh-to-cargo-area bindings. A WebView2 control
 * shows a page served over HTTP on port 10001, and the window shares state with it and other code
 * through Global.Instance fields: module path, owner, mesh name, frame item and the current
 * viewer. When the owner raises a change for its mesh names, a JSON array of names fills the mesh
 * list. ActionFrameEditor instances are given this window and report back through FrameSelected,
 * ItemSelected and ConfirmFrameItem. Apply copies the ten text boxes into Info only when all of
 * them pass the number check, then sets ApplyFlag and closes; Window_Closed resets the shared
 * Global fields.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using BradeZo;
using BradeZo.Model;
using BradeZo.UControl;
using BradeZo.Viewer.View.Controls;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using BradeZo.Items;
using BradeZo.Model.Navigation;
using BradeZo.Dispatch;
using DalmeTo;
using Global = BradeZo.Model.Global;

namespace BradeZo.Viewer.View
{
		/// <summary>
		/// _3DViewer.xaml 的交互逻辑
		/// </summary>
		public partial class _3DViewer : Window
		{
				/// <summary>
				/// Prefix removed from chosen file paths; its trailing backslash means the relative
				/// remainder starts with a folder name, not a separator.
				/// </summary>
				private static string viewsPath = Associate.GetApplicationDirectory() + "\\views\\";
				/// <summary>
				/// Relative path of the model file chosen in the tree; while it stays empty, Apply
				/// keeps the existing Info.ModulePath.
				/// </summary>
				string selectModulePath = "";
				/// <summary>
				/// Roots for the System and User model folders; each stays null when its folder
				/// does not exist, and is added to the tree either way.
				/// </summary>
				TreeViewFileExplorer.ShellClasses.FileSystemObjectInfo fileSystemObject1 = null;
				TreeViewFileExplorer.ShellClasses.FileSystemObjectInfo fileSystemObject2 = null;
				public _3DModuleInfo Info { get; set; }
				public I3DModuleOwnerInterface Owner { get; set; }

				/// <summary>
				/// A null info is replaced with a new default one, so the rest of the window can
				/// use Info without null checks.
				/// </summary>
				public _3DViewer(_3DModuleInfo info, I3DModuleOwnerInterface owner = null)
				{
						InitializeComponent();
						InitializeFileSystemObjects();
						Info = info;
						if (Info == null) Info = new _3DModuleInfo();
						// Only frames whose ModulePath equals the module's path get an editor;
						// frames for other model files stay in Info.Frames and are shown when that
						// file is selected in the tree.
						foreach ( _3DActionFrameType frameType in Info.Frames )
						{
								if ( frameType.ModulePath == Info.ModulePath )
								{
										SP_Frames.Children.Add( new ActionFrameEditor( this , frameType ) );
								}
						}

						Owner = owner;
						if ( Owner != null )
								Owner.PropertyChanged += PicView_PropertyChanged;
						if ( owner != null )
						{
								// Cargo area names are offered only when the owner is an AgvView;
								// for any other owner the combo box stays empty, so
								// CargoBinding_Apply_Click has nothing to bind.
								if ( owner is AgvView )
								{
										var agv = ( ( AgvView ) owner ).Model as Agv;
										List<string> cargoAreaNames = agv.CargoAreas.Select( x => x.Name ).ToList();
										foreach ( var name in cargoAreaNames )
										{
												CB_CargoAreas.Items.Add( name );
										}
								}
						}


                        // The path and owner are stored globally so code outside this window can
                        // read which module is being edited.
                        Global.Instance.CurrentModuleViewPath = Info.ModulePath;
                        Global.Instance.Current3DModuleOwner = Owner;

                        // Only the file name is shown, so "../../Resources/Models/User/car.obj"
                        // appears as "car.obj".
                        TB_CurPath.Text = System.IO.Path.GetFileName( Global.Instance.CurrentModuleViewPath );

                        // Clearing runs only once the WebView2 core exists; the returned task is
                        // not awaited.
                        if ( webView?.CoreWebView2?.Profile != null )
                            webView.CoreWebView2.Profile.ClearBrowsingDataAsync();
				}

				private void PicView_PropertyChanged( object sender , System.ComponentModel.PropertyChangedEventArgs e )
				{
						// Any other property name is ignored.
						if ( e.PropertyName == "_3DModuleMeshNames" )
						{
								try
								{
										// UI操作
										ThreadInvoker.Instance.RunByUiThread( () =>
										{
												// Expects a JSON array string; for ["body","wheel"]
												// the list ends with three rows: the clear-selection
												// entry, then body, then wheel.
												JArray jArry = JArray.Parse( Owner._3DModuleMeshNames );
												// The current mesh is reset because the rows that
												// could hold it are about to be replaced.
												Global.Instance.CurrentModuleMeshName = "";
												LV_Meshs.Items.Clear();
												// A fixed first row whose name
												// LV_Meshs_SelectionChanged treats as a request to
												// clear the mesh selection.
												LV_Meshs.Items.Add(new MeshInfo(){Name = "清空选择"});
                                                foreach ( var item in 
                                                jArry )
												{
														LV_Meshs.Items.Add( new MeshInfo()
														{
																Name = item.ToString()
														} );
												}
                                        } );
								}
								catch
								{
										// ignored
								}
						}
				}

				private void UserControl_Loaded( object sender , RoutedEventArgs e )
				{

						// The source is set only once, so a later Loaded event does not reload the
						// page.
						if ( webView.Source == null )
						{
								string ip = MainWindow.GetLocalIpAddress();
								string url = string.Format( "http://{0}:10001/FrontEnd/_3DModulesViewer.html" , ip );
								webView.Source = new Uri( url );
						}
 
						// Width maps to XScale, Length to ZScale and Height to YScale; Apply_Click
						// uses the same mapping when writing back.
						TB_Width.Text = Info.XScale.ToString();
						TB_Length.Text = Info.ZScale.ToString();
						TB_Height.Text = Info.YScale.ToString();
						TB_XRotate.Text = Info.XAngle.ToString();
						TB_YRotate.Text = Info.YAngle.ToString();
						TB_ZRotate.Text = Info.ZAngle.ToString();
						TB_XOffset.Text = Info.XOffset.ToString();
						TB_YOffset.Text = Info.YOffset.ToString();
						TB_ZOffset.Text = Info.ZOffset.ToString();
						TB_Alpha.Text = Info.Alpha.ToString();

						// From here on, frames added to or removed from Info are mirrored in
						// SP_Frames by Frames_CollectionChanged.
						Info.Frames.CollectionChanged += Frames_CollectionChanged;
				}

				/// <summary>
				/// Keeps the editor panel in step with Info.Frames for Add, Remove and Reset; other
				/// actions such as Replace or Move change nothing here.
				/// </summary>
				void Frames_CollectionChanged( object sender , System.Collections.Specialized.NotifyCollectionChangedEventArgs e )
				{
						if ( e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add ) // add item
						{
								IEnumerable<_3DActionFrameType> addFrames = e.NewItems.Cast<_3DActionFrameType>();
								foreach ( var a in addFrames )
								{
										SP_Frames.Children.Add( new ActionFrameEditor( this , a ) );
								}
						}
						else if ( e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove ) // Remove
						{
								IEnumerable<_3DActionFrameType> deleteFrames = e.OldItems.Cast<_3DActionFrameType>();
								foreach ( var frame in deleteFrames )
								{
										// The editor is matched by reference to its Frame, not by
										// name.
										ActionFrameEditor actionFrame =
												SP_Frames.Children.Cast<ActionFrameEditor>()
														.Where( x => x.Frame == frame )
														.FirstOrDefault();
										SP_Frames.Children.Remove( actionFrame );
								}
						}
						else if ( e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset ) // clear
						{
								// Reset drops every editor, including those for frames of the
								// current module.
								SP_Frames.Children.Clear();
						}
				}

				/// <summary>
				/// Double-clicking a file records its relative path; a folder has an empty
				/// extension and is ignored.
				/// </summary>
				private void treeView_MouseDoubleClick( object sender , MouseButtonEventArgs e )
				{
						if ( treeView.SelectedItem == null )
						{
								return;
						}
						if ( Info != null )
						{
								TreeViewFileExplorer.ShellClasses.FileSystemObjectInfo folderItem = treeView.SelectedItem as TreeViewFileExplorer.ShellClasses.FileSystemObjectInfo;
								if ( !string.IsNullOrEmpty( folderItem.FileSystemInfo.Extension ) )
								{
										string filePath = folderItem.FileSystemInfo.FullName;
										// For "<app>\views\Resources\Models\User\a.obj" this gives
										// "../../Resources/Models/User/a.obj".
										selectModulePath = "../../" + filePath.Replace( viewsPath , "" ).Replace( "\\" , "/" );
                                        Global.Instance.CurrentModuleViewPath = selectModulePath;
								}
						}

				}

				/// <summary>
				/// Choosing a file switches the module being edited: the path is updated, the
				/// current frame item is cleared, and the panel is rebuilt with only that file's
				/// frames.
				/// </summary>
				private void treeView_SelectedItemChanged( object sender , RoutedPropertyChangedEventArgs< object > e )
				{
						if ( treeView.SelectedItem == null )
						{
								return;
						}
						TreeViewFileExplorer.ShellClasses.FileSystemObjectInfo folderItem = treeView.SelectedItem as TreeViewFileExplorer.ShellClasses.FileSystemObjectInfo;
						string filePath = folderItem.FileSystemInfo.FullName;
						if ( !string.IsNullOrEmpty( folderItem.FileSystemInfo.Extension ) )
						{
								selectModulePath = "../../" + filePath.Replace( viewsPath , "" ).Replace( "\\" , "/" );
								Global.Instance.CurrentModuleViewPath = selectModulePath;

                                Global.Instance.CurrentFrameItemName = "";
                                Global.Instance.CurrentFrameItem = null;
                                SP_Frames.Children.Clear();
								foreach ( _3DActionFrameType frameType in Info.Frames )
								{
										// Frames match only when their ModulePath uses the same
										// "../../" relative form built above.
										if ( frameType.ModulePath == selectModulePath )
										{
												SP_Frames.Children.Add( new ActionFrameEditor( this , frameType ) );
										}
								}
						}
				}

					/// <summary>
					/// Builds the tree from the System and User model folders; both roots receive
					/// the same list of five extensions.
					/// </summary>
					private void InitializeFileSystemObjects()
					{
							treeView.Items.Clear();
							if ( System.IO.Directory.Exists( Associate.GetApplicationDirectory() + "\\views\\Resources\\Models\\System" ) )
							{
									fileSystemObject1 = new TreeViewFileExplorer.ShellClasses.FileSystemObjectInfo(
										new System.IO.DirectoryInfo( Associate.GetApplicationDirectory() + "\\views\\Resources\\Models\\System" ) , new System.Collections.Generic.List< string >() { ".fbxbak" , ".jpg" , ".png" , ".mtl" , ".objbak" } );
									// The explore handlers show a wait cursor while a folder is
									// being expanded and restore the arrow afterwards.
									fileSystemObject1.BeforeExplore += new EventHandler( FileSystemObject_BeforeExplore );
									fileSystemObject1.AfterExplore += new EventHandler( FileSystemObject_AfterExplore );
							}
							if ( System.IO.Directory.Exists( Associate.GetApplicationDirectory() + "\\views\\Resources\\Models\\User" ) )
							{
									fileSystemObject2 = new TreeViewFileExplorer.ShellClasses.FileSystemObjectInfo(
										new System.IO.DirectoryInfo( Associate.GetApplicationDirectory() + "\\views\\Resources\\Models\\User" ) , new System.Collections.Generic.List< string >() { ".fbxbak" , ".jpg" , ".png" , ".mtl" , ".objbak" } );
									fileSystemObject2.BeforeExplore += new EventHandler( FileSystemObject_BeforeExplore );
									fileSystemObject2.AfterExplore += new EventHandler( FileSystemObject_AfterExplore );
							}

							treeView.Items.Add( fileSystemObject1 );
							treeView.Items.Add( fileSystemObject2 );
					}

				private void FileSystemObject_AfterExplore(object sender, EventArgs e)
				{
						this.Cursor = Cursors.Arrow;
				}

				private void FileSystemObject_BeforeExplore(object sender, EventArgs e)
				{
						this.Cursor = Cursors.Wait;
				}

				/// <summary>
				/// Set only by a successful Apply; it stays false when the window closes by any
				/// other route.
				/// </summary>
				public bool ApplyFlag { get; set; }


                private void Apply_Click( object sender , RoutedEventArgs e )
                {
                        // If any one of the ten values fails the check, a message is shown and
                        // Info is left unchanged.
                        if ( !( CoreHelper.isNumber( TB_Width.Text ) && CoreHelper.isNumber( TB_Length.Text ) && CoreHelper.isNumber( TB_Height.Text )
                            && CoreHelper.isNumber( TB_XRotate.Text ) && CoreHelper.isNumber( TB_YRotate.Text ) && CoreHelper.isNumber( TB_ZRotate.Text ) && CoreHelper.isNumber( TB_XOffset.Text )
                            && CoreHelper.isNumber( TB_YOffset.Text ) && CoreHelper.isNumber( TB_ZOffset.Text ) && CoreHelper.isNumber( TB_Alpha.Text ) )
                        )
                        {
                                MessageBox.Show( "数据设置有误请修改" );
                        }
                        else
                        {
                                Info.XScale = Convert.ToDouble( TB_Width.Text );
                                Info.YScale = Convert.ToDouble( TB_Height.Text );
                                Info.ZScale = Convert.ToDouble( TB_Length.Text );
                                Info.XAngle = Convert.ToDouble( TB_XRotate.Text );
                                Info.YAngle = Convert.ToDouble( TB_YRotate.Text );
                                Info.ZAngle = Convert.ToDouble( TB_ZRotate.Text );
                                Info.XOffset = Convert.ToDouble( TB_XOffset.Text );
                                Info.YOffset = Convert.ToDouble( TB_YOffset.Text );
                                Info.ZOffset = Convert.ToDouble( TB_ZOffset.Text );
                                Info.Alpha = Convert.ToDouble( TB_Alpha.Text );
                                // The model path changes only when a file was chosen in the tree
                                // during this session.
                                if ( !string.IsNullOrEmpty( selectModulePath ) )
                                        Info.ModulePath = selectModulePath;
                                ApplyFlag = true;
                                this.Close();
                        }
                }

				private void Close_Click( object sender , RoutedEventArgs e )
				{
						this.Close();
				}

				#region 布局

				private void Border_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
				{
						// DragMove returns only after the mouse button is released, so a synthetic
						// MouseLeftButtonUp is raised afterwards for handlers that wait for the
						// release.
						e.Handled = true;
						this.DragMove();
						this.RaiseEvent( new MouseButtonEventArgs( e.MouseDevice , e.Timestamp , MouseButton.Left ) { RoutedEvent = UIElement.MouseLeftButtonUpEvent } );
				}

				private void Min( object sender , RoutedEventArgs e )
				{
						this.WindowState = WindowState.Minimized;
				}

				/// <summary>
				/// Tracks this window's own maximise toggle, which fills the work area instead of
				/// using WindowState.Maximized.
				/// </summary>
				public bool MaxFlag { get; set; }
				double leftPrev = 0, topPrev = 0, widthPrev = 0, heightPrev = 0;

				private void Max( object sender , RoutedEventArgs e )
				{
						// The window is forced to Normal first, so the size and position set below
						// take effect.
						this.WindowState = WindowState.Normal;
						if ( !MaxFlag )
						{
								// ActualWidth and ActualHeight record the size as laid out before
								// the window is stretched to the work area.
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
								// If the saved bounds cover the work area exactly, it falls back
								// to a centred 800x600 instead of them. For a
								// 1920x1040 work area that gives Left 560 and Top 220.
								if ( leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top && heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width )
								{
										this.Width = 800;
										this.Height = 600;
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
				#endregion

				#region 3D模型操作
				/// <summary>
				/// Registers this window as the current viewer, then clears browsing data and turns
				/// off the network cache through DevTools calls. The tasks are not awaited, so the
				/// catch only sees exceptions thrown before the first await.
				/// </summary>
				private void webView_Loaded(object sender, RoutedEventArgs e)
				{
						Global.Instance.Current3DViewer = this;
                        if ( webView?.CoreWebView2?.Profile != null )
                        {
                            try
                            {
                                webView.CoreWebView2.Profile.ClearBrowsingDataAsync();

                                webView.CoreWebView2.CallDevToolsProtocolMethodAsync( "Network.clearBrowserCache" , "{}" );
                                webView.CoreWebView2.CallDevToolsProtocolMethodAsync( "Network.setCacheDisabled" , "{\"cacheDisabled\":true}" );
                            }
                            catch
                            { }
                        }
                    
				}

				/// <summary>
				/// Resets the shared Global fields so no other code keeps pointing at a closed
				/// viewer or a stale selection, then clears the browser cache as on load.
				/// </summary>
				private void Window_Closed(object sender, EventArgs e)
				{
						Global.Instance.Current3DViewer = null;
						Global.Instance.CurrentFrameItem = null;
						Global.Instance.CurrentFrameItemName = "";
						Global.Instance.CurrentModuleMeshName = "";
                        if ( webView?.CoreWebView2?.Profile != null )
                        {
                            try
                            {
                                webView.CoreWebView2.Profile.ClearBrowsingDataAsync();

                                webView.CoreWebView2.CallDevToolsProtocolMethodAsync( "Network.clearBrowserCache" , "{}" );
                                webView.CoreWebView2.CallDevToolsProtocolMethodAsync( "Network.setCacheDisabled" , "{\"cacheDisabled\":true}" );
                            }
                            catch
                            { }
                        }
                    
				}

				/// <summary>
				/// A matching row is selected, which raises LV_Meshs_SelectionChanged to set the
				/// global mesh name. When no row matches, for example before the names arrive, the
				/// name is stored directly.
				/// </summary>
				public void SetSelection(string curMesh)
				{
						var lst = LV_Meshs.Items.Cast<MeshInfo>();
						MeshInfo selectItem = lst.Where( x => x.Name == curMesh ).FirstOrDefault();
						if ( selectItem != null )
								LV_Meshs.SelectedItem = selectItem;
						else
								Global.Instance.CurrentModuleMeshName = curMesh;
				}

				/// <summary>
				/// Row type for the mesh list; the first row is the clear-selection entry.
				/// </summary>
				public class MeshInfo
				{
						public string Name { get; set; }
				}
				/// <summary>
				/// Sets the global mesh name from the chosen row, then shows the cargo area bound
				/// to that mesh in CB_CargoAreas.
				/// </summary>
				private void LV_Meshs_SelectionChanged( object sender , SelectionChangedEventArgs e )
				{
						MeshInfo info = LV_Meshs.SelectedItem as MeshInfo;
						if ( info != null )
						{
								// Choosing the fixed first row clears the selection; setting
								// SelectedItem to null raises this handler again with no row.
								if ( info.Name == "清空选择" )
								{
										Global.Instance.CurrentModuleMeshName = "";
										LV_Meshs.SelectedItem = null;
								}
								else
								{
										Global.Instance.CurrentModuleMeshName = info.Name;
								}
						}
                        if ( info != null )
                        {
                                // When several bindings share a mesh name, the first one is shown.
                                // A binding whose cargo area is no longer offered leaves the combo
                                // box with no selection.
                                if ( Info.BindingCargoAreas.Where( x => x.MeshName == info.Name ).Any() )
		                        {
                                    var selectBindingInfo = Info.BindingCargoAreas.Where( x => x.MeshName == info.Name ).FirstOrDefault();
                                    if ( selectBindingInfo != null )
                                    {
                                            if ( CB_CargoAreas.Items.Cast< string >().Contains( selectBindingInfo.CargoAreaName ) )
                                            {
                                                    CB_CargoAreas.SelectedItem = selectBindingInfo.CargoAreaName;
                                            }
                                            else
                                            {
                                                    CB_CargoAreas.SelectedIndex = -1;
                                            }
                                    }
                                    else
                                    {
                                            CB_CargoAreas.SelectedIndex = -1;
                                    }
		                        }
		                        else
		                        {
                                        CB_CargoAreas.SelectedIndex = -1;
		                        }
                        }
				}
				#endregion

				#region 动画
				/// <summary>
				/// Builds the first free name: "未定义", then "未定义_1", "未定义_2" and so on. With "未定义"
				/// and "未定义_1" taken, i reaches 2 and gives "未定义_2".
				/// </summary>
				private void Add_Click( object sender , RoutedEventArgs e )
				{
						var frames = Info.Frames.Select( x => x.Name ).ToList();
						string newFrameName = "未定义";
						int i = 0;
						while ( true )
						{
								if ( frames.Contains( newFrameName ) )
								{
										i++;
										newFrameName = "未定义_" + i.ToString();
								}
								else
								{
										break;
								}
						}

						// Adding to Info.Frames raises Frames_CollectionChanged, which creates the
						// editor for the new frame.
						Info.Frames.Add( new _3DActionFrameType()
						{
								Name = newFrameName ,
								ModulePath = Info.ModulePath ,
								Parent = Info,
								Items = new SmartArray< _3DActionItemType >()
						} );
				}
				#endregion

				/// <summary>
				/// Removing from Info.Frames raises Frames_CollectionChanged, which removes the
				/// matching editor.
				/// </summary>
				private void Delete_Click( object sender , RoutedEventArgs e )
				{
						if ( selectedFrame != null )
								Info.Frames.Remove( selectedFrame.Frame );
				}

				/// <summary>
				/// Current item and frame, set through ItemSelected and FrameSelected by the frame
				/// editors.
				/// </summary>
				ActionItemViewer selectedItem = null;
				ActionFrameEditor selectedFrame = null;

				/// <summary>
				/// A null viewer clears the local selection but leaves the Global frame item as it
				/// was.
				/// </summary>
				public void ItemSelected(ActionItemViewer itemViewer)
				{
						selectedItem = itemViewer;
						if ( selectedItem != null )
						{
								Global.Instance.CurrentFrameItem = selectedItem.Item;
								Global.Instance.CurrentFrameItemName = selectedItem.Item.Name;
						}
				}

				/// <summary>
				/// Highlights the chosen frame, and clears the item selection and highlight of
				/// every other frame.
				/// </summary>
				public void FrameSelected(ActionFrameEditor frameEditor)
				{
						selectedFrame = frameEditor;
						foreach ( ActionFrameEditor frame in SP_Frames.Children.Cast< ActionFrameEditor >() )
						{
								if ( frame == frameEditor )
										frame.HighLighting( true );
                                else
                                {
                                    frame.ItemClearSelection();
                                    frame.HighLighting( false );
                                }
						}
				}

				/// <summary>
				/// The values are applied only when frameItem names the currently selected item;
				/// any other name is ignored. On a match the item parses infosStr, refreshes its
				/// text, loses its highlight, and the Global frame item is cleared.
				/// </summary>
				public void ConfirmFrameItem( string frameItem , string infosStr )
				{
						if ( selectedItem == null ) return;
						if ( selectedItem.Item.Name == frameItem )
						{
								selectedItem.Item.ParseInfos( infosStr );
								selectedItem.RefreshInfoString();
								Global.Instance.CurrentFrameItem = null;
								Global.Instance.CurrentFrameItemName = "";
								selectedItem.HighLighting( false );
						}
				}

				/// <summary>
				/// Clears the mesh selection in the list and in Global without choosing the fixed
				/// first row.
				/// </summary>
				private void ClearSelect_Click( object sender , RoutedEventArgs e )
				{
						Global.Instance.CurrentModuleMeshName = "";
						LV_Meshs.SelectedItem = null;
				}

				/// <summary>
				/// A binding is added only when both a cargo area and a mesh are chosen and that
				/// mesh has no binding yet; choosing another cargo area for an already bound mesh
				/// changes nothing.
				/// </summary>
				private void CargoBinding_Apply_Click( object sender , RoutedEventArgs e )
				{
						if ( CB_CargoAreas.SelectedItem != null )
						{
								if ( !string.IsNullOrEmpty( Global.Instance.CurrentModuleMeshName ) )
								{
										List< _3DModuleInfo.MeshBindingCargoArea > binds = Info.BindingCargoAreas.Where( x => x.MeshName == Global.Instance.CurrentModuleMeshName ).ToList();
										if ( binds.Count == 0 )
										{
												Info.BindingCargoAreas.Add( new _3DModuleInfo.MeshBindingCargoArea()
												{
														MeshName = Global.Instance.CurrentModuleMeshName ,
														CargoAreaName = CB_CargoAreas.SelectedItem as string
												} );
										} 
								}
						}
				}
		}
}
