/*
 * Defines a basket identified by a settable Guid that implements IBasket.
 */
using System;
using System.IO.Ports;
using System.Windows;

namespace BradeZo.Modules.Solar
{
    public class Basket:IBasket
    {
        public Guid ID { get; set; }
    }
}
