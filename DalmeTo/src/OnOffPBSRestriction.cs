/*
 * A restriction that pairs a text area name, PBSArea, with a boolean OnOff flag. Each setter
 * stores its value first and then raises a change notification carrying the property's name. The
 * defaults are an empty area, off, Mode SetRevert and Union true.
 */
namespace DalmeTo
{
    public class OnOffPBSRestriction : Restriction
    {
        public static string TypeName { get; set; } = "开关避障";
        public override string TypeNameShow { get => TypeName; }
        private string pbsArea = "";
        public string PBSArea
        {
            get => pbsArea; set
            {
                pbsArea = value;
                OnPropertyChanged("PBSArea");
            }
        }
        private bool onOff = false;
        public bool OnOff
        {
            get => onOff; set
            {
                onOff = value;
                OnPropertyChanged("OnOff");
            }
        }
        public override RestrictionModeType Mode { get; set; } = RestrictionModeType.SetRevert;
        public override bool Union { get; set; } = true;
    }
}
