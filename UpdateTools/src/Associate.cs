using System;

namespace UpdateTools
{
    /// <summary>
    /// The folder this program runs from: the application folder it updates.
    /// </summary>
    public static class Associate
    {
        public static string GetApplicationDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }
    }
}
