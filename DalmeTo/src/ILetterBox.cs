/*
 * A letter box belongs to an IItem parent and keeps received and sent letters in separate
 * collections, with a MaxCapacity. Letters enter through ReceiveNewLetter, whose callback reports
 * a bool per letter, and GetOneLetter returns one letter, optionally an emergent one.
 */
using System;
using System.Threading.Tasks;

namespace DalmeTo
{
    //发送 与投递
    public interface ILetterBox
    {
        /// <summary>
        /// 泛型参数 ： IRoute ， IDevice...
        /// </summary>
        public event Func<Object, NewLetterEventArgs, Task> NewLetterEvent; //一个新的信件处理完毕后a=false


        public int MaxCapacity { get; set; }


        public IItem Parent { get; set; }

        public SmartArray<ILetter> RecvLetters { get; set; }
        public SmartArray<ILetter> SendLetters { get; set; }
         

        /// <summary>
        /// 这个直接投递到 devstate 收纳器
        /// </summary>
        /// <returns></returns>
        public Task ReceiveNewLetter(ILetter letter, Action<ILetter, bool> resultCallback);
        public ILetter GetOneLetter(bool emergent = false);
          
    }
}
