/*
 * Plots pushed values on a uc_chart against a clock that advances 0.02 per push, not per unit of
 * real time.
 */
using System;
using System.Timers;

namespace EldeTra.DataView
{
    class DataGenerator
    {
        private Timer _timerNewDataUpdate = null;
        private double dt = 0.02;
        private Random _random = new Random();
        private uc_chart uc;

        public DataGenerator(uc_chart uc)
        {
            this.uc = uc;
            this._timerNewDataUpdate = new Timer(dt * 1000);
            this._timerNewDataUpdate.AutoReset = true;
        }

        double t = 0.0;

        public void PushValue(string key, double value) {
            if (value < 240)
            {
                this.uc.AddDataPoint(key, t, value);
            }
            // The clock advances even for dropped values, so pushes of 100, 250, 100 plot at t 0
            // and 0.04.
            t += dt;
        }

        internal void Start() {
            this._timerNewDataUpdate.Start();
        }
    }
}
