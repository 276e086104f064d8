/*
 * Passes short text messages between items through paired letter boxes. SendLetterTo builds a
 * Letter, records it in the sender's SendLetters and hands it to the receiver's ReceiveNewLetter.
 * The receiver either merges the letter with a matching earlier one or stores a copy at the front
 * of RecvLetters, and then awaits NewLetterEvent handlers, which may fill in a reply. Afterwards
 * the reply is copied back to the sender's letter, TransmitSuccess is set, and the caller's
 * callback runs. GetOneLetter later pulls unread letters from the receiving box.
 */
using System.Linq;

namespace DalmeTo
{
    public class Letter : ILetter, System.IDisposable
    {
        public LetterPriority Priority { get; set; }
        public string Content { get; set; } = "";

        public string ReplyContent { get; set; } = "";
        public string Title { get; set; } = "";
        public ILetterBox From { get; set; }
        public System.DateTime OccurTime { get; set; }
        public object Tag { get; set; } = null;
        public int DuplicateCount { get; set; } = 0;
        public bool IsRead { get; set; } = false;
        public bool TransmitSuccess { get; set; } = false;


        public bool DuplicateDetect(ILetter letter)
        {
            // Tag is compared as object with ==, so two letters count as duplicates only when they
            // carry the same Tag instance (or both carry null). Content and Title are compared by
            // value.
            if (this.Title == letter.Title && this.Content == letter.Content && this.Priority == letter.Priority && this.Tag == letter.Tag)
            {
                return true;
            }
            return false;
        }

        public ILetter Clone()
        {
            // Only Priority, Content, Title and Tag are copied. The copy starts with an empty
            // reply, a duplicate count of zero, unread status and no sender.
            var n = new Letter();
            n.Priority = Priority;
            n.Content = Content;
            n.Title = Title;
            n.Tag = Tag;
            return n as ILetter;
        }

        public void Dispose()
        {

        }
        public void Delete()
        {
            // Both Delete and Dispose do nothing beyond this call.
            Dispose();
        }
    }
    public class LetterBox : ILetterBox
    {
        public LetterBox(IItem parent) : base()
        {
            Parent = parent;
        }

        public IItem Parent { get; set; }


        /// <summary>
        /// When an insert pushes a box past this count, the last entry is removed. For example, the
        /// 501st letter causes index 500 to be dropped.
        /// </summary>
        public int MaxCapacity { get; set; } = 500;
        /// <summary>
        /// 接収
        /// </summary>
        public SmartArray<ILetter> RecvLetters { get; set; } = new SmartArray<ILetter>();
        /// <summary>
        /// 发
        /// </summary>
        public SmartArray<ILetter> SendLetters { get; set; } = new SmartArray<ILetter>();



        public event System.Func<object, NewLetterEventArgs, System.Threading.Tasks.Task> NewLetterEvent;
        public async System.Threading.Tasks.Task ReceiveNewLetter(ILetter letter, System.Action<ILetter, bool> resultCallback)
        {
            // The work runs on a thread-pool task. The outer await finishes only after the
            // continuation has called resultCallback.
            await System.Threading.Tasks.Task.Run(async () =>
            {
                ILetter dup = null;
                // When a match is found, the incoming letter is not stored. Only the earlier
                // letter's time and DuplicateCount change, and that earlier letter is what the
                // event handlers receive.
                dup = RecvLetters.Where(x => x.DuplicateDetect(letter)).FirstOrDefault();
                if (dup != null)
                {
                    dup.OccurTime = System.DateTime.Now;
                    dup.DuplicateCount++;
                }
                else
                {
                    // The box stores a clone, so the sender's letter and the stored one are
                    // separate objects. Handlers write ReplyContent on the clone.
                    dup = letter.Clone();
                    dup.OccurTime = System.DateTime.Now;
                    (this as ILetterBox).RecvLetters.Insert(0, dup);
                    if ((this as ILetterBox).RecvLetters.Count > MaxCapacity)
                        (this as ILetterBox).RecvLetters.RemoveAt((this as ILetterBox).RecvLetters.Count - 1);
                }
                if (dup != null && NewLetterEvent != null)
                {
                    await NewLetterEvent.Invoke(this, new NewLetterEventArgs() { Letter = dup });
                    // The reply written by handlers is copied onto the sender's original letter.
                    // This is how SendLetterTo's callback sees the answer.
                    letter.ReplyContent = dup.ReplyContent;
                }
                return (dup, true);
            }).ContinueWith(t =>
            {
                // The callback gets the sender's letter, not the stored copy, with a success flag
                // that the task above always sets to true.
                resultCallback?.Invoke(letter, t.Result.Item2);
            });

        }
        /// <summary>
        /// 获取一封信件(可以选择是否要获取紧急信件)
        /// </summary>
        /// <param name="emergent"></param>
        /// <returns></returns>
        public ILetter GetOneLetter(bool emergent = false)
        {
            ILetter letter = null;
            // Only unread letters match, and only High-priority ones when emergent is true. Since
            // letters are inserted at index 0, the first match is the one inserted most recently.
            letter = RecvLetters.Where(x => x.IsRead == false && (emergent ? x.Priority == LetterPriority.High : true)).FirstOrDefault();
            if (letter != null)
                letter.IsRead = true;
            return letter;
        }
    }

    public static class LetterHelper
    {
        public static bool Reply(this ILetter letter, string content)
        {
            // Returns false without any effect when the letter is null. Otherwise it overwrites
            // any earlier reply.
            if (letter == null)
                return false;
            letter.ReplyContent = content;
            return true;
        }
        public async static System.Threading.Tasks.Task<ILetter> SendLetterTo(this IItem ifrom, IItem ito, string title, string content, LetterPriority priority = LetterPriority.Normal, System.Action<ILetter> callback = null, object tag = null)
        {
            // Returns null when ito is null, because the target box is then null as well.
            return await SendLetterTo(ifrom.LetterBox, ito?.LetterBox, title, content, priority, callback, tag);
        }
        public async static System.Threading.Tasks.Task<ILetter> SendLetterTo(this ILetterBox from, ILetterBox to, string title, string content, LetterPriority priority = LetterPriority.Normal, System.Action<ILetter> callback = null, object tag = null)
        {
            if (from == null || to == null)
                return null;
            var l = new Letter();
            l.Title = title;
            l.Content = content;
            l.Priority = priority;
            l.Tag = tag;
            l.From = from;
            l.OccurTime = System.DateTime.Now;
            // The sender keeps this exact object, so the TransmitSuccess and ReplyContent values
            // set later are visible in its SendLetters.
            from.SendLetters.Insert(0, l as ILetter);
            if (from.SendLetters.Count > from.MaxCapacity)
                from.SendLetters.RemoveAt(from.SendLetters.Count - 1);
            // Waits until the receiver has run its handlers and copied the reply back. The
            // callback then marks the letter transmitted and passes it on.
            await to.ReceiveNewLetter(l as ILetter, (r, success) =>
            {
                if (success)
                    r.TransmitSuccess = true;

                callback?.Invoke(r);
            });
            return l as ILetter;
        }
    }
}
