/*
 * Holds the shared state of the Castle workflow editor in one static instance: the workflow being
 * edited, the one edited before it, the list of workflow designs, and the lists of classifies and
 * function definitions. The CurrentEditWorkFlow setter saves the old value before it raises
 * PropertyChanged, so a listener can detach from the old workflow and attach to the new one in the
 * same handler. Adding or removing a design first changes the observable list and then raises the
 * matching add or remove event.
 */
using BradeZo.Items;
using static BradeZo.Model.Global;
using BradeZo.Modules.Castle.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace BradeZo.Modules.Castle
{
    public class Global : INotifyPropertyChanged
    {
        #region PropertyChanged

        /// <summary>
        /// CallerMemberName supplies the calling member's name, so the CurrentEditWorkFlow setter
        /// raises a change named "CurrentEditWorkFlow" without passing it.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region CurrentEditWorkFlow
        private IWorkFlowDefine currentEditWorkFlowPrev = null;
        private IWorkFlowDefine currentEditWorkFlow = null;
        public IWorkFlowDefine CurrentEditWorkFlow
        {
            set
            {
                // The old value is saved before the overwrite and before the notification, so
                // handlers that read CurrentEditWorkFlowPrev see the workflow being left. Setting
                // the same object twice makes Prev and current equal.
                currentEditWorkFlowPrev = currentEditWorkFlow;
                currentEditWorkFlow = value;
                OnPropertyChanged();
            }
            get { return currentEditWorkFlow; }
        }
        #endregion

        #region WorkFlowDefines

        public SafeListObserverable<IWorkFlowDefine> WorkFlowDefines { get; set; } = new SafeListObserverable<IWorkFlowDefine>();

        public event WorkFlowDefinesAddEventHandler WorkFlowDefinesAdd;

        public event WorkFlowDefinesRemovedEventHandler WorkFlowDefinesRemoved;

        public IWorkFlowDefine CurrentEditWorkFlowPrev => currentEditWorkFlowPrev;

        /// <summary>
        /// Adds the design and then raises WorkFlowDefinesAdd; it does not check for duplicates and
        /// always returns true.
        /// </summary>
        public bool AddWorkFlowDefines(IWorkFlowDefine child)
        {
            WorkFlowDefines.Add(child);
            WorkFlowDefinesAdd?.Invoke(this, new WorkFlowDefinesAddEventArgs(child));
            return true;
        }

        /// <summary>
        /// Raises WorkFlowDefinesRemoved even if the child was not in the list; always returns
        /// true.
        /// </summary>
        public bool RemoveWorkFlowDefines(IWorkFlowDefine child)
        {
            WorkFlowDefines.Remove(child);
            WorkFlowDefinesRemoved?.Invoke(this, new WorkFlowDefinesRemovedEventArgs(child));
            return true;
        }

        #endregion

        #region Classifies

        public SafeList<IClassify> Classifies { get; set; } = new SafeList<IClassify>();

        #endregion

        #region FunctionDefines

        public SafeList<IFunctionDefine> FunctionDefines { get; set; } = new SafeList<IFunctionDefine>();

        #endregion

        #region 实例

        /// <summary>
        /// The static field initializer builds the single instance that every Instance caller
        /// shares.
        /// </summary>
        static Global instance = new Global();

        public static Global Instance => instance;

        #endregion

    }
}
