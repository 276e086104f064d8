/*
 * Builds named event definitions and registers them in the shared DEventCollection singleton; Init
 * creates one event with two boolean inputs and one boolean output, then adds it to the DEvents
 * list.
 */
using System;

namespace BradeZo.Model.Event
{
    public static class DEventHelper
    {


        public static DEvent CreateEvent(string name)
        {
            var item = new DEvent() { Name = name };
            return item;
        }

        public static void AddAction(this DEvent _event, Action<DEvent> action)
        {

        }

        public static void Init()
        {
            var list = DEventCollection.Instance;
            var item = CreateEvent("逻辑或");
            // CreateIO returns the same event and appends to its IOs list, so the slots keep this
            // order.
            item.CreateIO<bool>("输入1", DEventIOType.Input);
            item.CreateIO<bool>("输入2", DEventIOType.Input);
            item.CreateIO<bool>("输出", DEventIOType.Output);
            item.AddAction(_event =>
            {
            });
            list.DEvents.Add(item);


        }
    }
}
