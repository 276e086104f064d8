/*
 * Declares the communication medium contracts. ICommuMedia carries configuration (Paras through
 * ICommuConfig), an IProtocol, an Init, ShutDown and Dispose lifecycle, and SendData to a device
 * or an owner. Traffic counters live in ICommuInfo. IDevInfo links a device owner to the medium it
 * uses.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Model.Commu.Protocol;
using BradeZo.Modules.Commu;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BradeZo.Model.Commu
{
    public interface ICommuConfig
    {
        ParaCollection Paras { get; set; }
    }


    public interface ICommuInfo
    {
        /// <summary>
        /// Rates are doubles and the counters are ints; an int counter past 2,147,483,647 wraps to
        /// negative in the default unchecked context.
        /// </summary>
        double UploadRate { get; set; }
        double DownloadRate { get; set; }
        DateTime StartTime { get; set; }
        DateTime LastCommuTime { get; set; }
        double Quality { get; set; }
        int ConnectCount { get; set; }
        int DisconnectCount { get; set; }
        int CommuDataCount { get; set; }
        int CommuSendDataCount { get; set; }
        int CommuRecvDataCount { get; set; }
        int CommuParseCount { get; set; }
        int CommuUnknownCount { get; set; }
    }

    public enum DirectionEnum
    {
        /// <summary>
        /// Both is first with value 0, the default for an unset DirectionEnum.
        /// </summary>
        Both,
        Transmit,
        Receive,
        None,
    }

    public interface ICommuMedia : ICommuConfig, ISerialize, INotifyPropertyChanged
    {
        void OnPropertyChanged([CallerMemberName] string propertyName = "");

        int UID { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        string ProtocolScript { get; set; }
        IProtocol Protocol { get; set; }
        ProtocolInitEntity ProtocolInitEntity { get; set; }
        string CommuTypeName { get; set; }
        bool Enable { get; set; }
        bool Working { get; set; }       
        void Init();
        void ShutDown();
        /// <summary>
        /// Dispose is declared directly rather than by extending IDisposable, so a value typed only
        /// as ICommuMedia cannot be used in a using statement.
        /// </summary>
        void Dispose();
        void TestSendData(string str);
        bool IsSimulator { get; set; }
        /// <summary>
        /// The two overloads differ by target, IDevInfo or ICommuOwner. Both take generic data with
        /// an explicit int length and return bool.
        /// </summary>
        bool SendData<T>(IDevInfo dev, T data, int length);
        bool SendData<T>(ICommuOwner owner, T data, int length);
        ICommuInfo CommuInfo { get; set; }
    }

    public interface IDevInfo
    {
        ICommuOwner Dev { get; set; }
        string Name { get; set; }
        bool Connectted { get; set; }
        /// <summary>
        /// The medium whose IDevInfo SendData overload takes this same type.
        /// </summary>
        ICommuMedia Commu { get; set; }
    }
}
