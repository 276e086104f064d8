/*
 * Carries one parameter relation that was added and the index it was added at; both are set once
 * in the constructor and are read-only.
 */
using System;

namespace BradeZo.Modules.Castle
{
    public class ParaRelationsAddEventArgs : EventArgs
    {
        public ParaRelationsAddEventArgs(IParaRelation added, int idx)
        {
            Added = added;
            Idx = idx;
        }

        /// <summary>
        /// 添加到的位置的下标
        /// </summary>
        public int Idx { get; }

        /// <summary>
        /// 添加进来的关联对象
        /// </summary>
        public IParaRelation Added { get; }
    }
}
