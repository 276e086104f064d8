/*
 * Carries the quantity, cargo info and cargo object for an event raised when cargo is placed.
 */
using System;

namespace BradeZo.Items
{
    public class CargoPlaceEventArgs : EventArgs
    {
        public ICargoInfo CargoInfo { get; set; }
        public Cargo Cargo { get; set; }
        public double Quanlity { get; set; }
        public CargoPlaceEventArgs(double quanlity, ICargoInfo cargoInfo, Cargo cargo)
        {
            Quanlity = quanlity;
            CargoInfo = cargoInfo;
            Cargo = cargo;
        }
    }
}
