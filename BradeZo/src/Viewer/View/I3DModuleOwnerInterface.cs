/*
 * Adds 3D model state to a map object that can be drawn, selected, rendered and handled. The state
 * covers a cached image, width, length and height for editing, mesh names, a refresh flag, and
 * arrays of transforms and mesh matrices.
 */
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Property;
using System.ComponentModel;
using static BradeZo.Model.Navigation.RouteHelper;

namespace BradeZo.Viewer.View
{
    public interface I3DModuleOwnerInterface : 
        ISDrawing,
        INotifyPropertyChanged,
        ISystemObj,
        ISelectionDrawing,
        IHandlerOwner,
        IRenderThing,
        ICanGetViewPosition,
        ReparseObject,
        IGPropertyShowInMapOwner
    {
        //用于实现界面更改功能
        string _3DModuleImageCache { get; set; }

        //用于实现界面更改功能
        double _3DModuleWidthCache { get; set; }

        double _3DModuleLengthCache { get; set; }

        double _3DModuleHeightCache { get; set; }

        /// <summary>
        /// All mesh names are packed into one string.
        /// </summary>
        string _3DModuleMeshNames { get; set; }

        //缓存，避免反复加载
        bool _3DModuleRefreshFlag { get; set; }

        //缓存，避免反复加载
        SmartArray<_3DTransform> Transforms { get; set; }

        SmartArray<_3DMatrix> MeshMatrix { get; set; }
    }
}
