using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace BradeZo.Modules.Update;

/// <summary>
/// 更新服务器的FTP读取
/// </summary>
public class FTPOperater
{
    /// <summary>
    /// Port defaults to the standard FTP control port.
    /// </summary>
    public string Server { get; set; }
    public int Port { get; set; } = 21;
    public string User { get; set; }
    public string Pass { get; set; }

    FtpWebRequest Request(string remotePath, string remoteFileName, string method)
    {
        string dir = remotePath.Trim('/');
        var request = (FtpWebRequest)WebRequest.Create($"ftp://{Server}:{Port}/" + (dir.Length > 0 ? dir + "/" : "") + remoteFileName);
        request.Method = method;
        request.Credentials = new NetworkCredential(User, Pass);
        // Binary mode keeps bytes unchanged, so hashes of downloaded files can match. Passive
        // mode, 10 second timeout.
        request.UseBinary = true;
        request.UsePassive = true;
        request.Timeout = 10000;
        return request;
    }

    /// <summary>
    /// 下载一个文件到本地文件夹，成功返回true
    /// </summary>
    public bool GetFile(string remotePath, string remoteFileName, string localPath, string localFileName)
    {
        try
        {
            // The folder is created before connecting. Any exception, including one during the
            // copy, becomes false, and a copy that fails midway leaves the partly written file
            // behind.
            Directory.CreateDirectory(localPath);
            using var response = (FtpWebResponse)Request(remotePath, remoteFileName, WebRequestMethods.Ftp.DownloadFile).GetResponse();
            using var stream = response.GetResponseStream();
            using var file = File.Create(Path.Combine(localPath, localFileName));
            stream.CopyTo(file);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 远端文件的字节数，失败时为0
    /// </summary>
    public long GetFileSize(string remotePath, string remoteFileName)
    {
        try
        {
            using var response = (FtpWebResponse)Request(remotePath, remoteFileName, WebRequestMethods.Ftp.GetFileSize).GetResponse();
            return response.ContentLength;
        }
        catch
        {
            // Zero also means failure, so an empty remote file and an unreachable one look the
            // same.
            return 0;
        }
    }
}

/// <summary>
/// 文件哈希，更新时比较本地与服务器的文件
/// </summary>
public static class HashHelper
{
    public static string GetFileHash(string fileName)
    {
        using var stream = File.OpenRead(fileName);
        // MD5 as uppercase hex, 32 characters. Reads the whole file.
        return Convert.ToHexString(MD5.HashData(stream));
    }
}
