using System;
using System.IO;

namespace Api.Models.Log
{
    /// <summary>
    /// Appends one line a call (time, level, message) to log.txt beside the program; level 3 is an
    /// error. The lock keeps two requests from writing the file at once.
    /// </summary>
    public class Log
    {
        private static readonly object bloqueo = new object();

        public void RegistraLog(string mensaje, int nivel)
        {
            lock (bloqueo)
            {
                File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + nivel + "] " + mensaje + Environment.NewLine);
            }
        }
    }
}
