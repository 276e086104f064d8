/*
 * Describes one message held in a letter box: priority, read and delivery flags, the sender box,
 * occurrence time, content and reply, a title and a free Tag. A duplicate counter is paired with
 * DuplicateDetect, and Clone and Delete are provided; the message is disposable.
 */
using System;


namespace DalmeTo
{
    public interface ILetter : IDisposable
    {
        public LetterPriority Priority { get; set; }
        public bool IsRead { get; set; }
        public bool TransmitSuccess { get; set; }
        public ILetterBox From { get; set; }

        public DateTime OccurTime { get; set; }

        //主要的参数
        public string Content { get; set; }
        public string ReplyContent { get; set; }

        public string Title { get; set; }
        /// <summary>
        /// Typed object, so callers must cast it back to whatever type they stored.
        /// </summary>
        public object Tag { get; set; }


        /// <summary>
        /// 重复信息探测，返回true 则替换Content 重复次数 ++
        /// </summary>
        public int DuplicateCount { get; set; }
        public bool DuplicateDetect(ILetter letter);


        /// <summary>
        /// Clone 的时候不要复制 TransmitSuccess 和 DuplicateCount
        /// </summary>
        /// <returns></returns>
        public ILetter Clone();




        public void Delete();


    }
}
