/*
 * Models a rail that owns a set of tracks and the drawn paths between their cutting positions.
 * Binding generates the paths, records each path's points in PathOriginPos and then shifts the
 * paths by the parent view's center; Move later places them at those recorded points plus a new
 * offset, and Unbinding deletes them. GeneratePaths joins each pair of cutting centers at least 5
 * apart with a dashed link line. It then intersects these links with the track's own paths and
 * splits both at the crossings. Cutting runs a caller-supplied action on a background task while
 * Status is Cutting, and CuttingChanged records the reached cutting and returns Status to Idle.
 * Static tables register CurrentCutting for the property grid and for saving, converting it to and
 * from the cutting's name.
 */
using System;
using System.Linq;

namespace BradeZo.Modules.Solar
{
    public partial class Rail : IRail, BradeZo.Modules.BlankItem.IBlankChild, System.IDisposable
    {
        /// <summary>
        /// One entry per line or Bezier path, holding its points as generated, before Binding adds
        /// the center offset. For a line, origin1 and origin2 are P1 and P2 and the last two are
        /// default; for a Bezier they are P1, P2, C1 and C2. Move looks entries up by path
        /// reference.
        /// </summary>
        public System.Collections.Generic.List<(BradeZo.Viewer.View.IPath path, System.Windows.Point origin1, System.Windows.Point origin2, System.Windows.Point origin3, System.Windows.Point origin4)>  PathOriginPos = new System.Collections.Generic.List<(BradeZo.Viewer.View.IPath path, System.Windows.Point origin1, System.Windows.Point origin2, System.Windows.Point origin3, System.Windows.Point origin4)>();
        public System.Collections.Generic.List<(BradeZo.Viewer.View.IPath path, System.Windows.Point origin1, System.Windows.Point origin2, System.Windows.Point origin3, System.Windows.Point origin4)>  PathOriginRadian = new System.Collections.Generic.List<(BradeZo.Viewer.View.IPath path, System.Windows.Point origin1, System.Windows.Point origin2, System.Windows.Point origin3, System.Windows.Point origin4)>();



        /// <summary>
        /// Deleting the rail is the same as disposing it: paths are removed, tracks are disposed
        /// and any pending cutting task is cancelled.
        /// </summary>
        public void Delete()
        {
            Dispose();
        }
        /// <summary>
        /// Sets each point absolutely to its recorded origin plus pos, so repeated calls don't add
        /// up. For example, Move((10,0)) called twice leaves a line recorded at (0,0)-(5,0) at
        /// (10,0)-(15,0). Origins are recorded before Binding adds the parent center, so pos
        /// replaces that center offset rather than adding to it.
        /// </summary>
        public void Move(System.Windows.Point pos)
        {
            foreach (var path in Paths)
            {
                // FirstOrDefault on a tuple list yields a default tuple when the path has no
                // entry; its points are all zero, so the path's points become pos itself.
                var p = PathOriginPos.Where(x => x.path == path.path).FirstOrDefault();
                if (path.path is BradeZo.Viewer.View.Controls.LineView line)
                {
                    line.P1 = p.origin1 + TrackHelper.ToVector( pos);
                    line.P2 = p.origin2 + TrackHelper.ToVector(pos);
                }
                else if (path.path is BradeZo.Viewer.View.Controls.BezierView bezier)
                {
                    bezier.P1 = p.origin1 + TrackHelper.ToVector(pos);
                    bezier.P2 = p.origin2 + TrackHelper.ToVector(pos);
                    bezier.C1 = p.origin3 + TrackHelper.ToVector(pos);
                    bezier.C2 = p.origin4 + TrackHelper.ToVector(pos);
                }
                path.path.SafeInvalidate();
            }

            // Link lines are moved the same way, using the same origin list.
            foreach (var path in TransPaths)
            {
                var p = PathOriginPos.Where(x => x.path == path.path).FirstOrDefault();
                if (path.path is BradeZo.Viewer.View.Controls.LineView line)
                {
                    line.P1 = p.origin1 + TrackHelper.ToVector(pos);
                    line.P2 = p.origin2 + TrackHelper.ToVector(pos);
                }
                else if (path.path is BradeZo.Viewer.View.Controls.BezierView bezier)
                {
                    bezier.P1 = p.origin1 + TrackHelper.ToVector(pos);
                    bezier.P2 = p.origin2 + TrackHelper.ToVector(pos);
                    bezier.C1 = p.origin3 + TrackHelper.ToVector(pos);
                    bezier.C2 = p.origin4 + TrackHelper.ToVector(pos);
                }
                path.path.SafeInvalidate();
            }
        }
        public void Resize (System.Windows.Size size)
        {

        }
        public void Rotate (double radian)
        {

        }

        /// <summary>
        /// Merges the Bound of every track path and link line with CombineRect; each path is read
        /// through ISDrawing to get its Bound.
        /// </summary>
        public System.Windows.Rect GetSize ()
        {
            var rs = new System.Collections.Generic.List<System.Windows.Rect>();
            foreach (var path in Paths)
            {
                var v = path.path as BradeZo.Viewer.View.ISDrawing;
                rs.Add (v.Bound);
            }
            foreach (var path in TransPaths)
            {
                var v = path.path as BradeZo.Viewer.View.ISDrawing;
                rs.Add(v.Bound);
            }

            return BradeZo.Modules.Algorithm.GeometryHelper.CombineRect(rs);
        }

        /// <summary>
        /// Order matters here. Paths must exist before their origins are recorded, and origins must
        /// be recorded before the center offset is added, because Move rebuilds positions from
        /// these origins.
        /// </summary>
        public void Binding (BradeZo.Items.Blank parentModel)
        {
            ParentModel = parentModel;
            ParentView = parentModel.View as BradeZo.Viewer.View.Controls.BlankView;

            GeneratePaths();


            foreach (var path in Paths)
            {
                if (path.path is BradeZo.Viewer.View.Controls.LineView line)
                    PathOriginPos.Add((line, line.P1, line.P2, default, default) );
                else if (path.path is BradeZo.Viewer.View.Controls.BezierView bezier)
                    PathOriginPos.Add((bezier, bezier.P1, bezier.P2, bezier.C1, bezier.C2));
            }
            foreach (var path in TransPaths)
            {
                if (path.path is BradeZo.Viewer.View.Controls.LineView line)
                    PathOriginPos.Add((line, line.P1, line.P2, default, default) );
                else if (path.path is BradeZo.Viewer.View.Controls.BezierView bezier)
                    PathOriginPos.Add((bezier, bezier.P1, bezier.P2, bezier.C1, bezier.C2));
            }





            // The parent's center is added as a vector to every point of every path; with center
            // (100,50), a line (0,0)-(10,0) moves to (100,50)-(110,50).
            var v = TrackHelper.ToVector(ParentView.Center);
            foreach (var path in Paths)
            {
                if (path.path is BradeZo.Viewer.View.Controls.LineView line)
                {
                    line.P1 += v;
                    line.P2 += v;
                }
                else if (path.path is BradeZo.Viewer.View.Controls.BezierView bezier)
                {
                    bezier.P1 += v;
                    bezier.P2 += v;
                    bezier.C1 += v;
                    bezier.C2 += v;
                }
                path.path.SafeInvalidate();
            }
            foreach (var path in TransPaths)
            {
                if (path.path is BradeZo.Viewer.View.Controls.LineView line)
                {
                    line.P1 += v;
                    line.P2 += v;
                }
                else if (path.path is BradeZo.Viewer.View.Controls.BezierView bezier)
                {
                    bezier.P1 += v;
                    bezier.P2 += v;   
                    bezier.C1 += v;
                    bezier.C2 += v;
                }
                path.path.SafeInvalidate();
            }

        }
        /// <summary>
        /// Detaches from the parent and removes every path drawing with Delete(true) before
        /// emptying Paths and TransPaths. Each track's CuttingPaths is cleared too, since it holds
        /// pairs that refer to those paths.
        /// </summary>
        public void Unbinding ()
        {
            ParentModel = null;
            ParentView = null;

            foreach( var path in Paths)
            {
                (path.path as BradeZo.Viewer.View.ISDrawing).Delete(true);
            }
            Paths.Clear();

            foreach (var path in TransPaths)
            {
                (path.path as BradeZo.Viewer.View.ISDrawing).Delete(true);
            }
            TransPaths.Clear();

            foreach (var track in Tracks)
            {
                track.CuttingPaths.Clear();
            }
        }

        /// <summary>
        /// Falls back to the text of ID while the stored name is the empty string it starts as.
        /// </summary>
        public string Name { 
            get => name == "" ? ID.ToString() : name;
            set => name = value;
        }

        private string name = "";

        public BradeZo.Viewer.View.Controls.BlankView ParentView { get; set; }
        public BradeZo.Items.Blank ParentModel { get; set; }
        /// <summary>
        /// The pending cutting run is only cancelled through its token; it is not awaited.
        /// </summary>
        public void Dispose ()
        {
            Unbinding();
            foreach (var track in Tracks)
            {
                track.Dispose();
            }
            if (task != null)
                cancellationTokenSource?.Cancel();
        }
    }







    public partial class Rail : ISerialize
    {
        /// <summary>
        /// Writes ID, the rail type's name under TypeName (null when Type is unset) and the
        /// serialized tracks. CurrentCutting is not written here; addSavePropertyDetail registers
        /// it for saving.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject Serialize ()
        {
            var jobj = new Newtonsoft.Json.Linq.JObject();
            jobj.Add (new Newtonsoft.Json.Linq.JProperty(nameof(ID), ID));
            jobj.Add (new Newtonsoft.Json.Linq.JProperty("TypeName", Type?.Name));

            jobj.Add (new Newtonsoft.Json.Linq.JProperty(nameof(Tracks), Tracks.Serialize()));

            return jobj;
        }
        /// <summary>
        /// Only ID is restored, and only when that key is present.
        /// </summary>
        public void Deserialize (object obj, Newtonsoft.Json.Linq.JObject jobj)
        {
            if (jobj [nameof(ID)] != null)
                 ID = jobj[nameof(ID)].ToObject<System.Guid>();
            if (jobj["TypeName"] != null)
            {
                var typeName = jobj["TypeName"].ToObject<string>();
            }
        }
    }





    public partial class Rail : IRail
    {
        /// <summary>
        /// Supplies the cuttings used by the name lookups, Draw and GeneratePaths, which read
        /// Type.Cuttings without a null check, so Type must be set before they run.
        /// </summary>
        public IRailType Type { get; set; }

        public BradeZo.Model.Global.SafeList<ITrack> Tracks { get; set; } = new BradeZo.Model.Global.SafeList<ITrack>();

        /// <summary>
        /// Each track's own paths plus the pieces GeneratePaths splits from them and from link
        /// lines, each tagged with its owning track.
        /// </summary>
        public BradeZo.Model.Global.SafeList<(ITrack track, BradeZo.Viewer.View.IPath path)> Paths { get; set; } = new BradeZo.Model.Global.SafeList<(ITrack track, BradeZo.Viewer.View.IPath path)>();

        /// <summary>
        /// Link lines between cutting centers, each tagged with the cutting position of the first
        /// center of its pair.
        /// </summary>
        public BradeZo.Model.Global.SafeList<(RailCuttingPosition point, BradeZo.Viewer.View.IPath path)> TransPaths { get; set; } = new BradeZo.Model.Global.SafeList<(RailCuttingPosition point, BradeZo.Viewer.View.IPath path)>();

        public System.Guid ID { get; set; }

        public System.Windows.Point Position { get; set; }

        /// <summary>
        /// Set by CuttingChanged, by Draw's fallback or through the property grid; it stays null
        /// until one of them runs.
        /// </summary>
        public RailCutting CurrentCutting { get; set; } = null;

        public IRail.StatusEnum Status { get; set; } = IRail.StatusEnum.Idle;

        private readonly object lockCutting = new object();

        /// <summary>
        /// Holds the continuation of the latest cutting run, not the run itself. A non-null value
        /// means a run may be pending, so its token source is cancelled first.
        /// </summary>
        private System.Threading.Tasks.Task task = null;

        private System.Threading.CancellationTokenSource cancellationTokenSource = null;

        /// <summary>
        /// Unknown names return false without changing Status.
        /// </summary>
        public bool Cutting (string cuttingName, System.Action<IRail, string> func)
        {
            var c = Type.Cuttings.Where(x => x.Name == cuttingName).FirstOrDefault();
            if (c == null)
                return false;
            else
                return Cutting(c, func);
        }

        /// <summary>
        /// Returns true both when a run starts and when the cutting is already current, in which
        /// case nothing runs. Returns false when cutting is null or another run is in progress.
        /// </summary>
        public bool Cutting (RailCutting cutting, System.Action<IRail, string> func)
        {
            if (cutting == null)
                return false;
            else if (Status != IRail.StatusEnum.Idle)
                return false;
            else if (CurrentCutting == cutting)
                return true;

            // Status stays Cutting until CuttingChanged sets it back to Idle, or until func throws,
            // so further Cutting calls return false until then. This method does not set
            // CurrentCutting; CuttingChanged does.
            Status = IRail.StatusEnum.Cutting;

            // The previous run's token is cancelled before its source is replaced. The token only
            // keeps a run from starting if it is cancelled before the task begins, and func itself
            // gets no token.
            if (this.task != null)
                cancellationTokenSource.Cancel();


            cancellationTokenSource = new System.Threading.CancellationTokenSource();
            // Calls func with the rail and the cutting name, synchronously, on a thread-pool
            // thread.
            this.task = System.Threading.Tasks.Task.Run(async () =>
            {
                if (func != null)
                    func.Invoke (this, cutting.Name);
            }, cancellationTokenSource.Token).ContinueWith(task =>
            {
                // Because of NotOnCanceled, this step is skipped when the run was cancelled before
                // starting, and Status is then left as it is.
                if (task.IsFaulted)
                    Status = IRail.StatusEnum.Idle;
            }, System.Threading.Tasks.TaskContinuationOptions.NotOnCanceled);
            return true;
        }

        /// <summary>
        /// Reports that the rail has reached the named cutting. Unknown names and the current
        /// cutting return early and leave Status untouched. Otherwise the cutting is recorded, any
        /// pending run is cancelled and forgotten, and Status goes back to Idle, so Cutting accepts
        /// requests again.
        /// </summary>
        public void CuttingChanged (string cuttingName)
        {
            var c = Type.Cuttings.Where(x => x.Name == cuttingName).FirstOrDefault();
            if (c == null)
                return;
            if (CurrentCutting == c)
                return;


            CurrentCutting = c;
            if (task != null)
                cancellationTokenSource.Cancel();
            task = null;
            Status = IRail.StatusEnum.Idle;
        }






        /// <summary>
        /// Each track draws with CurrentCutting. If none is set, the first cutting of Type becomes
        /// current, or it stays null when the type has none.
        /// </summary>
        public void Draw(BradeZo.Viewer.View.Controls.BlankView view,   SkiaSharp.SKCanvas canvas)
        {
            if (CurrentCutting == null)
                CurrentCutting = Type.Cuttings.FirstOrDefault();

            foreach (var track in Tracks)
            {
                track.Draw(view, canvas, CurrentCutting);
            }
        }


        public void CalcBound()
        {

        }


        public void DeletePaths ()
        {
        }

        /// <summary>
        /// For each track: gather the center of every cutting position, join each pair of centers
        /// with a link line (reusing a matching line already in Paths), then intersect the track's
        /// paths with the links and split them at the crossings. Binding calls this before
        /// recording origins.
        /// </summary>
        public void GeneratePaths()
        {
            foreach (var track in Tracks)
            {
                var list = new Model.Global.SafeList<(RailCuttingPosition point, BradeZo.Viewer.View.IPath path)> ();
                var centers = new System.Collections.Generic.List<(System.Windows.Point center, RailCuttingPosition point)>();
                foreach (var ct in Type.Cuttings)
                {
                    // A null track, or a cutting with no position on this track, adds no centers;
                    // a single position may add several.
                    var pos = track?.GetCuttingPosition(ct.Name);
                    if (pos == null)
                        continue;

                    centers.AddRange(track.GeneratePath(pos));
                }
                // Each unordered pair is visited once: 4 centers give 6 pairs (0-1, 0-2, 0-3, 1-2,
                // 1-3, 2-3).
                for (int i=0; i < centers.Count; i++)
                {
                    for (int j = i+1; j < centers.Count; j++)
                    {
                        var center1 = centers[i].center;
                        var center2 = centers[j].center;
                        var center  = centers[i].point;

                        // Pairs whose centers coincide within 1 unit, or lie less than 5 apart,
                        // get no link.
                        if (BradeZo.Modules.Algorithm.GeometryHelper.PointEquals(center1, center2, 1))
                            continue;
                        if (BradeZo.Modules.Algorithm.GeometryHelper.Dist (center1, center2) < 5)
                            continue;

                        // A LineView already in Paths whose endpoints match within 1 unit, in
                        // either direction, is reused; a line from (0,0) to (10,0) matches the
                        // pair (10,0),(0,0). When there is no match, the default tuple has a null
                        // path.
                        var path = Paths.Where(x => x.path is BradeZo.Viewer.View.Controls.LineView   &&
                        (   (BradeZo.Modules.Algorithm.GeometryHelper.PointEquals((x.path as BradeZo.Viewer.View.Controls.LineView).P1, center1, 1) &&
                            BradeZo.Modules.Algorithm.GeometryHelper.PointEquals((x.path as BradeZo.Viewer.View.Controls.LineView).P2, center2, 1)) ||
                            (BradeZo.Modules.Algorithm.GeometryHelper.PointEquals((x.path as BradeZo.Viewer.View.Controls.LineView).P1, center2, 1) &&
                            BradeZo.Modules.Algorithm.GeometryHelper.PointEquals((x.path as BradeZo.Viewer.View.Controls.LineView).P2, center1, 1)) 
                        )
                        ).FirstOrDefault();
                        // With no match, a new line item is created, styled below and added to the
                        // global model on the current layer and network.
                        if (path.path == null)
                        {
                            var items = new BradeZo.Items.Line ();
                            var view = items.View as BradeZo.Viewer.View.Controls.LineView;

                            view.P1 = center1;
                            view.P2 = center2;
                            view.CalcBound();
                            // The link is locked, not saved, and drawn dashed with the class's
                            // width and color2.
                            view.IsLock = true;
                            view.DontSave = true;
                            view.SpecialColorFlag = true;
                            view.SpecialStrokeWidthFlag = true;
                            view.SpecialStrokeWidth = width;
                            view.SpecialColor = color2;
                            view.IsDash = true;

                            // Tag points the line back to this rail.
                            view.Tag = this;

                            BradeZo.Model.Global.Instance.AddItems(items, BradeZo.Model.Global.Instance.CurrentLayer, BradeZo.Model.Global.Instance.CurrentNetwork);
                            // The link goes both to TransPaths and to this track's link list; its
                            // tag is the cutting position of centers[i], the pair's first center.
                            TransPaths.Add( (center, view) );
                            list.Add( (center, view) );
                        }
                        else
                        {
                            TransPaths.Add((center, path.path));
                            list.Add((center, path.path));
                        }
                    }
                }



                // This track's own paths. They go first in openPaths, so any index below
                // addPaths.Count is a track path.
                var addPaths = Paths.Where(x => x.track == track).Select(x => x.path).ToList();
                if (list.Count > 0)
                {
                    var openPaths = new System.Collections.Generic.List<BradeZo.Viewer.View.IPath> ();
                    if (addPaths.Count > 0)
                    {
                        // Each track path is intersected together with every link line of this
                        // track, all in one pass. All pairs are tested except track path to track
                        // path, so one track path and three links give six pairs, link-to-link
                        // crossings included.
                        openPaths.Clear();
                        openPaths.AddRange(addPaths);
                        openPaths.AddRange(list.Select (x => x.path));

                        // Drawing is paused while the track's paths and its links are split, and
                        // resumed after.
                        BradeZo.Model.Global.Instance.StopDrawing = true;
                        var result = new System.Collections.Generic.List<Tuple<BradeZo.Viewer.View.IPath, System.Collections.Generic.List<BradeZo.Viewer.View.ViewSide<float>>>>();
                        for (int i = 0; i < openPaths.Count; i++)
                        {
                            // Track paths are not paired with each other.
                            for (int j = Math.Max(i + 1, addPaths.Count); j < openPaths.Count; j++)
                            {
                                var leftPath = openPaths[i];
                                var rightPath = openPaths[j];
                                if (leftPath.Bound.IntersectsWith(rightPath.Bound))
                                {
                                    var points = BradeZo.Viewer.View.PathHelper.Intersect(leftPath, rightPath, true);
                                    if (points.Count > 0)
                                    {
                                        // result keeps one entry per path and gathers the sides
                                        // from every crossing that path takes part in.
                                        var pair = result.Where(x => x.Item1 == leftPath).FirstOrDefault();
                                        if (pair == null)
                                        {
                                            pair = new Tuple<BradeZo.Viewer.View.IPath, System.Collections.Generic.List<BradeZo.Viewer.View.ViewSide<float>>>(leftPath, new System.Collections.Generic.List<BradeZo.Viewer.View.ViewSide<float>>());
                                            result.Add(pair);
                                        }
                                        // The same crossing points go to GetSide once for each
                                        // path of the pair, and each result is stored under that
                                        // path.
                                        var side = BradeZo.Viewer.View.ViewPairHelper.GetSide(points, leftPath);
                                        pair.Item2.AddRange(side);

                                        pair = result.Where(x => x.Item1 == rightPath).FirstOrDefault();
                                        if (pair == null)
                                        {
                                            pair = new Tuple<BradeZo.Viewer.View.IPath, System.Collections.Generic.List<BradeZo.Viewer.View.ViewSide<float>>>(rightPath, new System.Collections.Generic.List<BradeZo.Viewer.View.ViewSide<float>>());
                                            result.Add(pair);
                                        }
                                        side = BradeZo.Viewer.View.ViewPairHelper.GetSide(points, rightPath);
                                        pair.Item2.AddRange(side);
                                    }
                                }
                            }
                        }
                        foreach (var res in result)
                        {
                            var p = res.Item1;
                            var ps = res.Item2;
                            // The collected sides pass through SimpleSide with 0.01 before Split
                            // divides p into pieces.
                            var paths = p.Split(BradeZo.Viewer.View.ViewPairHelper.SimpleSide(ps, 0.01));
                            // Each piece keeps p's lock and saving, and joins the cutting p is
                            // drawn for, so it dashes with 当前切轨 as p did.
                            var cutting = track.CuttingPaths.FirstOrDefault(x => x.Item2 == p).Item1;
                            foreach (var path in paths)
                            {
                                path.IsLock = p.IsLock;
                                path.DontSave = p.DontSave;
                                if (cutting != null)
                                    track.CuttingPaths.Add((cutting, path));
                                // Pieces split from link lines also go into Paths under this
                                // track, so later tracks and Binding's loops see them.
                                Paths.Add((track,path));
                            }
                        }
                        BradeZo.Model.Global.Instance.StopDrawing = false;
                    }
                }
            }

            // Runs once, after every track is handled, and drops every entry in Paths whose
            // DeleteFlag is set.
            Paths.RemoveRange (Paths.Where(x => x.path.DeleteFlag).ToList());
        }


        /// <summary>
        /// Registers CurrentCutting in the property grid as an edit-mode combo box of cutting
        /// names, labeled with the mapped text of 当前切轨. The converters turn the chosen name into a
        /// RailCutting of this rail's type and back.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, BradeZo.Dispatch.PPT.PropertyDetail> addPropertyDetail(BradeZo.Dispatch.PPT.PropertyDetailCollection collection)
        {
            var prop = BradeZo.Dispatch.PPT.PPTHelper.PropertyAdd<Rail, RailCutting>(collection, c => c.CurrentCutting, BradeZo.Viewer.View.CoreHelper.Map("当前切轨"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            prop.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);
            prop.ComboBoxValueType = BradeZo.Dispatch.PPT.PropertyDetail.ComboBoxValueTypeEnum.String;
            prop.ComboListBindingAction = (item, pd) =>
            {
                var rail = (item as BradeZo.Items.Blank).Child as Rail;
                if (pd == null)
                    return;
                var cs = rail.Type.Cuttings.Select(x => x.Name).ToList();
                // An empty first entry is offered. ValueConverter maps it to a cutting only if one
                // has that name, and otherwise to null.
                cs.Insert(0, "");
                pd.ComboList = cs;
            };
            prop.ValueConverter += (item, val) =>
            {
                var rail = (item as BradeZo.Items.Blank).Child as Rail;
                // Name to cutting: the first cutting of this rail's type with that name, or null
                // if there is none.
                return rail.Type.Cuttings.Where (x => x.Name == val.ToString()).FirstOrDefault();
            };
            prop.ValueInvertConverter += (item, val) =>
            {
                // Cutting to name, with null shown as an empty string.
                if (val == null)
                    return "";
                return (val as RailCutting).Name;
            };
            return collection.Map;
        }








        public static System.Collections.Generic.Dictionary<string, BradeZo.Dispatch.PPT.SavePropertyDetail> addSavePropertyDetail(BradeZo.Dispatch.PPT.SavePropertyDetailCollection collection)
        {
            // CurrentCutting is saved to the file system under the plain key 当前切轨 as a string,
            // using the same name conversions as the property grid.
            var save = BradeZo.Dispatch.PPT.SavePropertyDetailHelper.PropertyAdd<Rail, RailCutting>(collection, c => c.CurrentCutting, "当前切轨", BradeZo.Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            save.ValueConverterType = typeof(string);
            save.ValueConverter += (obj, val) =>
            {
                var rail = (obj as BradeZo.Items.Blank).Child as Rail;
                return rail.Type.Cuttings.Where(x => x.Name == val.ToString()).FirstOrDefault();
            };
            save.ValueInvertConverter += (agv, val) =>
            {
                if (val == null)
                    return  "";
                return  (val as RailCutting).Name;
            };
            return collection.Map;
        }


        /// <summary>
        /// Inside a static initializer, GetCurrentMethod returns the type initializer, so
        /// DeclaringType.Name is Rail. PropertyShow must come before PropertyDetail in this part,
        /// because static initializers run in textual order and addPropertyDetail fills
        /// PropertyShow.
        /// </summary>
        public static BradeZo.Dispatch.PPT.PropertyDetailCollection PropertyShow { get; set; } = new BradeZo.Dispatch.PPT.PropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static System.Collections.Generic.Dictionary<string, BradeZo.Dispatch.PPT.PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(Rail.PropertyShow);

        /// <summary>
        /// Same ordering rule: PropertySave must exist before addSavePropertyDetail fills it for
        /// PropertySaveDetail.
        /// </summary>
        public static BradeZo.Dispatch.PPT.SavePropertyDetailCollection PropertySave { get; set; } = new BradeZo.Dispatch.PPT.SavePropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static System.Collections.Generic.Dictionary<string, BradeZo.Dispatch.PPT.SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(Rail.PropertySave);
    }
}



namespace BradeZo.Modules.Solar
{
    partial class Rail
    {
        /// <summary>
        /// Stroke width of the dashed link lines that GeneratePaths creates.
        /// </summary>
        private static float width = 2;
        /// <summary>
        /// Color of those link lines, parsed from the string by ToColor.
        /// </summary>
        private static System.Windows.Media.Color color2 = BradeZo.Viewer.View.CoreHelper.ToColor("#38FF8080");
    }
}
