/*
 * Holds communication statistics as settable properties: transfer rates, start and last-activity
 * times, a quality figure, and counters for connects, disconnects and data sent, received, parsed
 * or unknown. It contains no logic of its own.
 */
using System;
using BradeZo.Model.Interface;

namespace BradeZo.Model.Commu;

public class CommuInfo : ICommuInfo
{
    public double UploadRate { get; set; }

    public double DownloadRate { get; set; }

    public DateTime StartTime { get; set; }
    public DateTime LastCommuTime { get; set; }
    public double Quality { get; set; }

    public int ConnectCount { get; set; }

    public int DisconnectCount { get; set; }

    public int CommuDataCount { get; set; }

    public int CommuSendDataCount { get; set; }

    public int CommuRecvDataCount { get; set; }

    public int CommuParseCount { get; set; }

    public int CommuUnknownCount { get; set; }
}
