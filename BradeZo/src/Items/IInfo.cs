/*
 * Declares IInfo, the settable Name and Quality pair that the cargo and container info interfaces
 * extend.
 */
using System;

namespace BradeZo.Items
{ 
    public interface IInfo
    {
        String Name { get; set; }
        double Quality { get; set; }
    }


}
