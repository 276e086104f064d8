/*
 * The common base for simulated devices: Init sets one up, and Dispose is redeclared from
 * IDisposable.
 */
using System;

namespace BradeZo.Model.Simulator
{
    public interface ISimulator : IDisposable
    {
        void Init();
        void Dispose();
    }
}
