// Stand-in for the CAD SDK's runtime services (Teigha.Runtime): a CAD system is not rebuilt here, so
// starting and ending the services does nothing; the drawing is read by Database.
using System;

namespace Teigha.Runtime
{
    public class Services : IDisposable
    {
        public void Dispose() { }
    }
}
