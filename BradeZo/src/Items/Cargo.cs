/*
 * Represents a cargo with a generated GUID, a parent container, descriptive info and a quantity
 * that notifies listeners when it is set. Several read-only values are derived from these: Name
 * comes from Info, AreaID from the parent container, and Quality is Info.Quality times the
 * quantity.
 */
using Newtonsoft.Json;
using BradeZo.Model;
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using BradeZo.Modules.Database;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;

namespace BradeZo.Items
{
    public class Cargo : ICargo
    {
        private static string typeName = typeof(Cargo).Name;
        private double quanlity = 0;

        [DataProtectItem(System.Data.SqlDbType.Text)]
        public string TypeName { get; } = typeName;
        public Cargo()
        {
            GUID = Global.GetID();
        }
        public Guid GUID { get; set; }
        public ICargosContainer ParentContainer
        {
            get;
            set;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        [DataProtectItem(System.Data.SqlDbType.Text)]
        public string Name { get => Info?.Name; }
        /// <summary>
        /// Reading AreaID requires ParentContainer to be set.
        /// </summary>
        [DataProtectItem(System.Data.SqlDbType.Text)]
        public int AreaID { get => ParentContainer.ID; }

        public object Tag { get; set; }
        public ICargoInfo Info { get; set; }

        [DataProtectItem(System.Data.SqlDbType.Text)]
        public double Quanlity
        {
            get => quanlity;
            // The change event is raised on every assignment, even when the value is unchanged.
            set
            {
                quanlity = value;
                OnPropertyChanged("Quanlity");
            }
        }
        /// <summary>
        /// For example, Info.Quality 2.5 and Quanlity 4 give 10; Info must be set before this is
        /// read.
        /// </summary>
        public double Quality => Info.Quality * Quanlity;

        public void Dispose()
        {
        }

        public virtual void Init()
        {

        }
    }
}
