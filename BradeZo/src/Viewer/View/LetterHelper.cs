/*
 * Sends letters between drawings, items or LetterBoxes. The drawing and item overloads unwrap to
 * LetterBoxes and forward to the LetterBox overload, which records the letter in the sender's
 * SendLetters and awaits the receiver's ReceiveNewLetter. Reply sets a letter's ReplyContent and
 * reports false for a null letter.
 */
using BradeZo.Items;
using BradeZo.Model;
using System;
using System.Threading.Tasks;

namespace BradeZo.Viewer.View
{
    public static class LetterHelper
    {
        public static bool Reply(this Letter letter,string content) { 
            if(letter == null) return false;
            letter.ReplyContent = content;
            return true;
        }
        public static async Task<Letter> SendLetterTo(this ISDrawing dfrom, ISDrawing dto, string title, string content,LetterPriority priority = LetterPriority.Normal, Action<Letter> callback=null, object tag=null)
        {
            // A null dto leads to a null receiving box and a null result, while a null dfrom
            // throws when Model is read.
            return await SendLetterTo((IItem)dfrom.Model, (IItem)dto?.Model, title, content,priority,callback, tag);
                
        }
        public static async Task<Letter> SendLetterTo(this IItem ifrom, IItem ito, string title, string content, LetterPriority priority = LetterPriority.Normal, Action<Letter> callback=null,object tag=null)
        {
            return await SendLetterTo(ifrom.LetterBox, ito?.LetterBox, title, content,priority,callback,tag);
        }

        public static async Task<Letter> SendLetterTo(this LetterBox from, LetterBox to, string title, string content, LetterPriority priority = LetterPriority.Normal, Action<Letter> callback = null, object tag = null)
        {
            // Returns null without recording anything when either box is missing.
            if (from == null || to == null) return null;
            Letter letter = new Letter();
            letter.Title = title;
            letter.Content = content;
            letter.Priority = priority;
            letter.Tag = tag;
            letter.From = from;

            letter.OccurTime = DateTime.Now;
            from.SendLetters.Insert(0, letter);
            // SendLetters is trimmed like RecvLetters, dropping its oldest entry past MaxCapacity.
            if (from.SendLetters.Count > from.MaxCapacity) from.SendLetters.RemoveAt(from.SendLetters.Count - 1);
            // The callback sees this same letter, with TransmitSuccess set and ReplyContent
            // holding any reply copied back by the receiver.
            await to.ReceiveNewLetter(letter, (Letter a, bool success) => {
                if(success) a.TransmitSuccess = true;
                if (callback != null) callback(a);
            });
            return letter;
        }
    }


}
