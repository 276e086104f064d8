/*
 * A simulated signal generator that is a simulator, is disposable and owns communication. It
 * reports through UpdateStatusEvent, whose delegate type is nested here.
 */
using BradeZo.Items;
using BradeZo.Model.Commu;
using System;

namespace BradeZo.Model.Simulator
{
    public interface ISignalGeneratorVirtual : ISimulator, IDisposable, ICommuOwner
    {
        event UpdateStatusEventHandler UpdateStatusEvent;

        public delegate void UpdateStatusEventHandler(object sender, ISignalGeneratorUpdateStatusEventArgs e);
    }
}
