using NLog;
using System;
using System.Diagnostics;
using System.Threading;

namespace PIDLibrary
{
    /// <summary>
    /// Reads a value for the controller (process value or set point).
    /// </summary>
    public delegate double GetDouble();

    /// <summary>
    /// Receives the controller's output and, for display, its scaled values.
    /// </summary>
    public delegate void SetDouble(double outReal, double spScaled, double pvScaled, double pvErrorScaled,
                                   double pTermScaled, double iTermScaled, double dTermScaled, double outRealScaled);

    /// <summary>
    /// PID controller that runs on its own while enabled: once a second it reads process value and
    /// set point, scales both to fractions of the process value range of the Model, and hands the
    /// output to the output callback. The error is process value minus set point, the direction of
    /// the step motor's customized controller, so that one gain drives the output the same way in
    /// both modes. The integral term is held within OP_IMin..OP_IMax; the sum of the terms plus
    /// OP_OutOffset is held within OP_OutMin..OP_OutMax.
    /// </summary>
    public class PID
    {
        private const int PeriodMs = 1000;

        private readonly GetDouble _getProcessValue;
        private readonly GetDouble _getSetPoint;
        private readonly SetDouble _setOutput;
        private readonly object _lock = new object();
        private readonly object _computeLock = new object();
        private readonly Stopwatch _sinceLastStep = new Stopwatch();
        private Timer _timer;
        private double _iTerm;
        private double? _lastError;

        /// <summary>
        /// A controller with the settings of model, not yet running.
        /// </summary>
        public PID(MPID model, GetDouble getProcessValue, GetDouble getSetPoint, SetDouble setOutput)
        {
            Model = model;
            _getProcessValue = getProcessValue;
            _getSetPoint = getSetPoint;
            _setOutput = setOutput;
        }

        /// <summary>
        /// The settings in use; may be replaced while running.
        /// </summary>
        public MPID Model { get; set; }

        /// <summary>
        /// Starts the controller, with a cleared integral term; the first output follows one
        /// period later. Does nothing while it runs.
        /// </summary>
        public void Enable()
        {
            lock (_lock)
            {
                if (_timer != null)
                {
                    return;
                }
                _iTerm = 0.0;
                _lastError = null;
                _sinceLastStep.Restart();
                _timer = new Timer(Step, null, PeriodMs, PeriodMs);
            }
        }

        /// <summary>
        /// Stops the controller; the output keeps its last value.
        /// </summary>
        public void Disable()
        {
            lock (_lock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        /// <summary>
        /// Whether the controller runs.
        /// </summary>
        public bool IsRunning()
        {
            lock (_lock)
            {
                return _timer != null;
            }
        }

        private void Step(object state)
        {
            // A tick that comes while a step still runs (e.g. a slow output) is skipped.
            if (!Monitor.TryEnter(_computeLock))
            {
                return;
            }
            try
            {
                if (!IsRunning())
                {
                    return;
                }
                double seconds = _sinceLastStep.Elapsed.TotalSeconds;
                _sinceLastStep.Restart();

                MPID model = Model;
                double pvSpan = model.OP_PVMax - model.OP_PVMin;
                double outSpan = model.OP_OutMax - model.OP_OutMin;
                if (pvSpan == 0.0 || outSpan == 0.0)
                {
                    Logger.Error("PID: the process value range and the output range must not be empty");
                    return;
                }
                double pvScaled = (_getProcessValue() - model.OP_PVMin) / pvSpan;
                double spScaled = (_getSetPoint() - model.OP_PVMin) / pvSpan;
                double error = pvScaled - spScaled;

                double pTerm = model.OP_P * error;
                _iTerm = Math.Max(model.OP_IMin, Math.Min(model.OP_IMax, _iTerm + model.OP_I * error * seconds));
                double dTerm = _lastError.HasValue && seconds > 0.0 ? model.OP_D * (error - _lastError.Value) / seconds : 0.0;
                _lastError = error;

                double outReal = model.OP_OutMin + (pTerm + _iTerm + dTerm) * outSpan + model.OP_OutOffset;
                outReal = Math.Max(model.OP_OutMin, Math.Min(model.OP_OutMax, outReal));
                double outRealScaled = (outReal - model.OP_OutMin) / outSpan;

                _setOutput(outReal, spScaled, pvScaled, error, pTerm, _iTerm, dTerm, outRealScaled);
            }
            catch (Exception e)
            {
                Logger.Error(e, "PID step failed");
            }
            finally
            {
                Monitor.Exit(_computeLock);
            }
        }

        //Logger
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
