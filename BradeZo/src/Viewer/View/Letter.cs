/*
 * Carries messages between LetterBoxes, each box owned by an Item. ReceiveNewLetter on the
 * receiving box either refreshes a matching earlier letter or stores a clone at the front of
 * RecvLetters, trimmed to MaxCapacity. It then awaits NewLetterEvent handlers, copies any reply
 * back onto the caller's letter, and invokes a result callback. GetOneLetter hands out the newest
 * unread letter, optionally only an emergent one, and marks it read.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using static BradeZo.Model.Navigation.RouteHelper;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 信件优先级：GetOneLetter(emergent: true) 只取 Emergent 的信件
    /// </summary>
    public enum LetterPriority
    {
        Normal,
        Emergent
    }

    public class Letter : IDisposable
    {

        /// <summary>
        /// 优先级
        /// </summary>
        public LetterPriority Priority { get; set; }

        /// <summary>
        /// 是否已读
        /// </summary>
        public bool IsRead { get; set; } = false;

        /// <summary>
        /// 内容
        /// </summary>
        public string Content { get; set; } = "";

        /// <summary>
        /// 回复信息
        /// </summary>
        public string ReplyContent { get; set; } = "";

        /// <summary>
        /// 来源
        /// </summary>
        public LetterBox From { get; set; } = null;

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; } = "";

        /// <summary>
        /// 发生时间
        /// </summary>
        public DateTime OccurTime { get; set; } = new DateTime();

        /// <summary>
        /// 附加数据
        /// </summary>
        public object Tag { get; set; } = null;

        /// <summary>
        /// 传输状态
        /// </summary>
        public bool TransmitSuccess { get; set; } = false;
        /// <summary>
        /// 重复计数器
        /// </summary>
        public int DuplicateCount { get; set; }

        /// <summary>
        /// 新信息 和已有的信息比对是否重复（依照优先级、标题、内容比对）
        /// </summary>
        /// <param name="letter"></param>
        /// <returns></returns>
        public bool DuplicateDetect(Letter letter)
        {
            // Tag is compared with == on object, which compares references, so two separately
            // boxed tags of 5 do not match and the letters count as different.
            if (this.Title == letter.Title)
            {
                if (this.Content == letter.Content)
                {
                    if (this.Priority == letter.Priority)
                    {
                        if (this.Tag == letter.Tag)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        public Letter Clone()
        {
            // Only Priority, Content, Title and Tag are copied; From, ReplyContent, IsRead,
            // OccurTime, DuplicateCount and TransmitSuccess start at their defaults.
            Letter letter = new Letter();
            letter.Priority = this.Priority;
            letter.Content = this.Content;
            letter.Title = this.Title;
            letter.Tag = this.Tag;

            return letter;
        }

        public void Dispose()
        {
        
        }

        public void Delete()
        {
            Dispose();
        }

    }
    public class NewLetterEventArgs : EventArgs
    {
        /// <summary>
        /// 新的信息
        /// </summary>
        public Letter Letter { get; set; }

    }

    /// <summary>
    /// 信箱
    /// </summary>
    public class LetterBox
    {
        /// <summary>
        /// [==公开的]最大信息容量
        /// </summary>
        public int MaxCapacity { get; set; } = 500;


        /// <summary>
        /// 收到的消息（新的在前）
        /// </summary>
        public SmartArray<Letter> RecvLetters { get; set; } = new SmartArray<Letter>();

        /// <summary>
        /// 发送的消息（新的在前）
        /// </summary>
        public SmartArray<Letter> SendLetters { get; set; } = new SmartArray<Letter>();

        /// <summary>
        /// Parent is the owning Item and is stored as given.
        /// </summary>
        public LetterBox(Item parent)
        {
            this.Parent = parent;
        }

        /// <summary>
        /// 收到新的消息事件
        /// </summary>
        public event Func<object, NewLetterEventArgs, Task> NewLetterEvent;
        /// <summary>
        /// 父类对象
        /// </summary>
        public Item Parent { get; set; } = null;
        /// <summary>
        /// 收到一个新的消息
        /// </summary>
        /// <param name="letter"></param>
        /// <returns></returns>
        public async Task ReceiveNewLetter(Letter letter,Action<Letter,bool> resultCallback)
        {
            // The lookup and insert run on a thread-pool thread; the returned task completes only
            // after the continuation has run the callback.
            await Task.Run<(Letter letter, bool success)>(async () => {
                Letter newLetter = null;
                // RecvLetters is kept newest first, so a repeat merges into the latest matching
                // letter.
                var oldRecord= RecvLetters.Where(x => x.DuplicateDetect(letter)).FirstOrDefault();
                if (oldRecord != null) {
                    oldRecord.OccurTime = DateTime.Now;
                    // A fresh letter starts at 0, so a letter received three times has
                    // DuplicateCount 2.
                    oldRecord.DuplicateCount++;
                    // The merged record keeps its IsRead flag, so a repeat of a read letter is not
                    // handed out again by GetOneLetter.
                    newLetter = oldRecord;
                }
                else { 
                    newLetter = letter.Clone();
                    newLetter.OccurTime = DateTime.Now;
                    RecvLetters.Insert(0, newLetter);
                    // With MaxCapacity 500, the 501st stored letter pushes out the oldest, which
                    // sits last.
                    if (RecvLetters.Count > MaxCapacity) RecvLetters.RemoveAt(RecvLetters.Count - 1);
                }
                if (newLetter!=null && this.NewLetterEvent != null) {
                    // Invoking a multi-handler Func returns only the last handler's Task, so only
                    // that handler is awaited before its reply is copied.
                    await NewLetterEvent(this, new NewLetterEventArgs() { Letter = newLetter });
                    //把返回的信息复制到发送的Letter里面
                    letter.ReplyContent = newLetter.ReplyContent;
                }
                return (newLetter, true);

            }).ContinueWith(t=> {
                // The callback gets the caller's letter, not the stored copy; if the work faulted,
                // reading t.Result throws here, the callback is skipped and the awaited task
                // faults.
                if (resultCallback != null) resultCallback(letter,t.Result.Item2);
            });
        }

        /// <summary>
        /// Returns the newest unread letter, or null when none qualifies; with emergent true,
        /// Normal letters are passed over. The result is marked read, so the next call returns a
        /// different letter.
        /// </summary>
        public Letter GetOneLetter(bool emergent=false) {
            var event1 = RecvLetters
                .Where(x => x.IsRead == false && (emergent==true? x.Priority== LetterPriority.Emergent :true));
            var ss = event1.FirstOrDefault();
            if (ss != null) ss.IsRead = true;
            return ss;
        }

    }
}
