using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BradeZo.Modules.SimpleGanttDir
{
    /// <summary>
    /// 甘特图的一段：从Start开始，持续Duration（时间轴单位）
    /// </summary>
    public class GanttItem
    {
        public string Name { get; set; } = "";
        public double Start { get; set; }
        public double Duration { get; set; }
        public Brush Color { get; set; } = Brushes.SteelBlue;
    }

    /// <summary>
    /// 甘特图的一行
    /// </summary>
    public class GanttTimeline
    {
        public string Name { get; set; } = "";
        public List<GanttItem> Items { get; set; } = new List<GanttItem>();
    }

    public class GanttTimelineAddedEventArgs : EventArgs
    {
        public GanttTimeline AddTimeline { get; set; }
    }

    public class GanttTimelineCurrentTimeChangedEventArgs : EventArgs
    {
        public double CurrentTime { get; set; }
    }

    /// <summary>
    /// 甘特图数据：添加行、移动当前时间，显示由SimpleGanttViewer订阅事件完成
    /// </summary>
    public class GanttType
    {
        public delegate void GanttTimelineAddedEventHandler(object sender, GanttTimelineAddedEventArgs e);
        public delegate void GanttTimelineCurrentTimeChangedEventHandler(object sender, GanttTimelineCurrentTimeChangedEventArgs e);

        public event GanttTimelineAddedEventHandler GanttTimelineAddedEvent;
        public event GanttTimelineCurrentTimeChangedEventHandler GanttTimelineCurrentTimeChangedEvent;

        public List<GanttTimeline> Timelines { get; } = new List<GanttTimeline>();

        public GanttTimeline AddTimeline(string name, params GanttItem[] items)
        {
            // The items are copied into a new list, so later changes to the passed array do not
            // reach the timeline. Passing no items gives an empty list.
            var timeline = new GanttTimeline { Name = name, Items = new List<GanttItem>(items) };
            Timelines.Add(timeline);
            // The event fires after the Add, so handlers already see the new timeline in
            // Timelines.
            GanttTimelineAddedEvent?.Invoke(this, new GanttTimelineAddedEventArgs { AddTimeline = timeline });
            return timeline;
        }

        double currentTime = 0;
        public double CurrentTime
        {
            get { return currentTime; }
            set
            {
                // The event fires on every set, even when the value is unchanged.
                currentTime = value;
                GanttTimelineCurrentTimeChangedEvent?.Invoke(this, new GanttTimelineCurrentTimeChangedEventArgs { CurrentTime = value });
            }
        }
    }

    /// <summary>
    /// 一行的各段，按SimpleGanttViewer.XScale缩放
    /// </summary>
    public class GanttTimelineView : Canvas
    {
        public static double RowHeight = 24;
        readonly SimpleGanttViewer parent;
        GanttTimeline timeline;

        public GanttTimelineView(SimpleGanttViewer parent)
        {
            this.parent = parent;
            Height = RowHeight;
        }

        public GanttTimeline Timeline
        {
            get { return timeline; }
            set
            {
                timeline = value;
                Children.Clear();
                double right = 0;
                // The value must not be null. Blocks are rebuilt from Items each time Timeline is
                // set.
                foreach (var item in timeline.Items)
                {
                    var block = new Border
                    {
                        Width = Math.Max(1, item.Duration * parent.XScale),
                        Height = RowHeight - 4,
                        Background = item.Color,
                        ToolTip = item.Name,
                        Child = new TextBlock { Text = item.Name, Foreground = Brushes.White, TextTrimming = TextTrimming.CharacterEllipsis },
                    };
                    // XScale is read only here, so a later XScale change shows only after Timeline
                    // is set again.
                    SetLeft(block, item.Start * parent.XScale);
                    SetTop(block, 2);
                    Children.Add(block);
                    // Rightmost end in pixels, e.g. Start 10, Duration 5, XScale 2 gives 30. With
                    // no items the row width stays 0.
                    right = Math.Max(right, (item.Start + item.Duration) * parent.XScale);
                }
                Width = right;
            }
        }

        public void SetWidth(double width)
        {
            Width = width;
        }
    }

    /// <summary>
    /// 一行的名称
    /// </summary>
    public class GanttTitleView : Border
    {
        GanttTimeline timeline;

        public GanttTitleView(SimpleGanttViewer parent)
        {
            Height = GanttTimelineView.RowHeight;
        }

        public GanttTimeline Timeline
        {
            get { return timeline; }
            set
            {
                timeline = value;
                // The value must not be null.
                Child = new TextBlock { Text = value.Name, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0) };
            }
        }
    }
}
