/*
 * Declares IItem, the broad contract for a placed object. It combines the serialization,
 * communication, global-property, recording and map-display interfaces with its own members:
 * identity (ID, Network), a drawing link (View), map position (Coordinate, RealCoordinate),
 * simulator switches and animation calls. Both JObject Serialize and the inherited SimpleSerialize
 * belong to it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Items.RestrictionType;
using BradeZo.Model;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace BradeZo.Items
{
    public interface IItem : ISimpleSerialize, ISystemObj, ICommuOwner, INotifyPropertyChanged, IGlobalPropertyOwner, ReparseObject, IRecordChild, IGPropertyShowInMapOwner
    {
        SafeListObserverable<DataParser> DataParsers { get; set; }        
        GPropertyInMapInfo GPropertyInMapInfo { get; set; }
        SafeList<ISubCategory> BelongSubCategorys { get; set; }
        /// <summary>
        /// Called without an argument from a property, CallerMemberName supplies that property's
        /// name.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = "");
        string ShowText { get; }
        /// <summary>
        /// ID repeats ISimpleSerialize.ID, and GPropertyInMapInfo above repeats
        /// IGPropertyShowInMapOwner's member, both with the same types. One public property in a
        /// class satisfies each pair.
        /// </summary>
        Guid ID { get; set; }
        INetwork Network { get; set; }
        ISDrawing View { get; set; }
        void Delete();
        JObject Serialize();
        void Init();
        LetterBox LetterBox { get; set; }
        bool IsSimulator { get; set; }
        RouteHelper.SmartArray<ControlArea> ControlAreas { get; set; }
        /// <summary>
        /// StartSimulator and StopSimulator sit beside the settable IsSimulator flag; the interface
        /// does not tie the flag to these calls.
        /// </summary>
        void StartSimulator();
        void StopSimulator();
        string DotInfoName { get; set; }
        DotInfo Dot { get; set; }
        bool CriticalSection { get; set; }
        TempVariables TempVars { get; set; }

        Point Coordinate { get; set; }
        Point RealCoordinate { get; set; }
        void Loaded();
        object Tag { get; set; }

        /// <summary>
        /// These three overloads take an explicit center point. The three below omit it and
        /// otherwise match them parameter for parameter, each ending with a double delta.
        /// </summary>
        void AnimateMove(Point center, Point pos, double delta);
        void AnimateRotate(Point center, double angle, double delta);
        void AnimateMoveRotate(Point center, Point pos, double angle, double delta);

        void AnimateMove(Point pos, double delta);
        void AnimateRotate(double angle, double delta);
        void AnimateMoveRotate(Point pos, double angle, double delta);

        /// <summary>
        /// Three untyped object slots with no meaning given here, so a reader must cast to whatever
        /// the writer stored.
        /// </summary>
        object WebCache1 { get; set; }
        object WebCache2 { get; set; }
        object WebCache3 { get; set; }
    }
}
