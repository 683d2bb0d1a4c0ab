/*
 * Starts a stopwatch on construction and stops it on Dispose, so a using block bounds the measured
 * span.
 */
using System;
using System.Diagnostics;

namespace FenvaRen.DA.Helpers {

    public class TimeLogger : IDisposable  {
        readonly string _name;
        readonly Stopwatch _sw;

        public TimeLogger(string name)
        {
            _name = name;
            _sw = new Stopwatch();
            _sw.Start();
        }

        public void Dispose()
        {
            _sw.Stop();
        }
    }

}
