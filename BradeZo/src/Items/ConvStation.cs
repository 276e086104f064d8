/*
 * Groups stations into either a standalone unit or one tied to a pocket-lines object, and links
 * related groups. Its text form shows the mirrored mark value of the main station, or else that of
 * the pocket's first ordered station.
 */
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.Items
{
    public class ConvStation : IConvStation
    {
        public int Idx { get; set; }

        /// <summary>
        /// True exactly when no pocket is assigned, whether or not MainStation is set.
        /// </summary>
        public bool Single => BelongPocket == null;

        public List<IStation> Stations { get; set; } = new List<IStation>();

        public List<IConvStation> Relations { get; set; } = new List<IConvStation>();

        public IStation MainStation { get; set; }

        public IPocketLines BelongPocket { get; set; }

        public override string ToString()
        {
            // MainStation is checked first, so an object with both set prints as "Single" even
            // though Single is false.
            if (MainStation != null)
            {
                return string.Format("Single: [{0}]", MainStation.MarkPointValueMirror);
            }
            else if (BelongPocket != null)
            {
                return string.Format("Pocket: [{0}]", BelongPocket.OrderStations?.FirstOrDefault().MarkPointValueMirror);
            }
            return "";
        }

        public void Init()
        {

        }
    }
}
