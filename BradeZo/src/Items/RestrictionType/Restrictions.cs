using BradeZo.View.Configs;

namespace BradeZo.Items.RestrictionType
{
    /// <summary>
    /// The angle added at the end station (Restriction.ModeType.OutStation).
    /// </summary>
    public class AdditionAngleRestriction : Restriction
    {
        /// <summary>
        /// TypeName is static and settable, so it is one label shared by every instance of this
        /// class; assigning it changes it for all of them.
        /// </summary>
        public static string TypeName { get; set; } = "终点附加转角";
        /// <summary>
        /// These setters raise OnPropertyChanged on every assignment, even when the new value
        /// equals the current one.
        /// </summary>
        private double additionAngle = 0;
        [PropertyControl(typeof(AngleSelecttorViewer))]
        public double AdditionAngle { get => additionAngle; set { additionAngle = value; OnPropertyChanged(); } }
    }

    /// <summary>
    /// This class and the other data-less restrictions below differ only by their type and
    /// TypeName.
    /// </summary>
    public class AllowBackwardRestriction : Restriction
    {
        public static string TypeName { get; set; } = "允许反向行驶";
    }

    public class ForbiddenAngleRestriction : Restriction
    {
        public static string TypeName { get; set; } = "禁止角度";
        private double forbiddenAngle = 0;
        [PropertyControl(typeof(AngleSelecttorViewer))]
        public double ForbiddenAngle { get => forbiddenAngle; set { forbiddenAngle = value; OnPropertyChanged(); } }
    }

    public class ForbiddenBackwardRestriction : Restriction
    {
        public static string TypeName { get; set; } = "禁止反向行驶";
    }

    public class ForbiddenGoRestriction : Restriction
    {
        public static string TypeName { get; set; } = "禁止通行";
    }

    public class ForbiddenOffsetRestriction : Restriction
    {
        public static string TypeName { get; set; } = "禁止漂移";
    }

    public class ForbiddenRotateRestriction : Restriction
    {
        public static string TypeName { get; set; } = "禁止转向";
    }

    public class MustDontWithRotateRestriction : Restriction
    {
        public static string TypeName { get; set; } = "禁止随动";
    }

    public class MustWithRotateRestriction : Restriction
    {
        public static string TypeName { get; set; } = "必须随动";
    }

    /// <summary>
    /// Switches the obstacle sensor (PBS) area on or off along a path.
    /// </summary>
    public class OnOffPBSRestriction : Restriction
    {
        public static string TypeName { get; set; } = "开关避障";
        /// <summary>
        /// PBSArea starts as an empty string rather than null.
        /// </summary>
        private string pbsArea = "";
        [PropertyControl(typeof(TextBoxViewer))]
        public string PBSArea { get => pbsArea; set { pbsArea = value; OnPropertyChanged(); } }
        private bool onOff = false;
        [PropertyControl(typeof(CheckBoxViewer))]
        public bool OnOff { get => onOff; set { onOff = value; OnPropertyChanged(); } }
    }

    /// <summary>
    /// The preferred travel direction, weighted by RouteDirectionRatio (at most 1).
    /// </summary>
    public class RouteDirectionRestriction : Restriction
    {
        public static string TypeName { get; set; } = "尽可能从一端到另一端";
        private double routeDirection = 0;
        [PropertyControl(typeof(AngleSelecttorViewer))]
        public double RouteDirection { get => routeDirection; set { routeDirection = value; OnPropertyChanged(); } }
        /// <summary>
        /// The setter stores any double as given; no range is applied here.
        /// </summary>
        private double routeDirectionRatio = 0;
        [PropertyControl(typeof(TextBoxViewer))]
        public double RouteDirectionRatio { get => routeDirectionRatio; set { routeDirectionRatio = value; OnPropertyChanged(); } }
    }

    /// <summary>
    /// The work angle a vehicle must hold, relative to the path's entry angle.
    /// </summary>
    public class WorkTrueAngleRestriction : Restriction
    {
        public static string TypeName { get; set; } = "限制必须的角度";
        private double workTrueAngle = 0;
        [PropertyControl(typeof(AngleSelecttorViewer))]
        public double WorkTrueAngle { get => workTrueAngle; set { workTrueAngle = value; OnPropertyChanged(); } }
    }
}
