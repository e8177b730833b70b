/*
 * Wraps methods with PostSharp boundary hooks. These log entry with argument values, log
 * completion with outcome, elapsed time and return value, log exceptions at error level, and
 * update optional Windows performance counters. RuntimeInitialize runs once per aspected method:
 * it resolves the logger through the service locator, detects Task-returning methods and opens any
 * counters that already exist. OnEntry stores a start tick in MethodExecutionTag, and OnSuccess or
 * OnTaskFinished marks that same object as succeeded. OnExit, directly or through a task
 * continuation, ends in SyncFunctionSuccess, which measures the time and writes the closing line.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using CommonServiceLocator;
using PostSharp.Aspects;
using Obvivan.Logging.Aspects.Extensions;
using Obvivan.Logging.Interfaces;
using System.Threading.Tasks;
using System.Text;

namespace Obvivan.Logging
{
    /// <summary>
    /// Serializable because PostSharp stores the aspect instance built at compile time; the
    /// NonSerialized counters are instead created in RuntimeInitialize.
    /// </summary>
    [Serializable]
    [DebuggerStepThrough]
    public class GeneralLogginigAspect : OnMethodBoundaryAspect
    {
        // Contains name of method
        private string _methodName;
        /// <summary>
        /// Stays null unless RuntimeInitialize finds a location provider; while it is null, Log and
        /// OnException write nothing.
        /// </summary>
        private ILogger _logger;
        /// <summary>
        /// Opened only when the category and counter already exist; the matching Exist flags guard
        /// every use.
        /// </summary>
        [NonSerialized] private PerformanceCounter _avgCounter;
        [NonSerialized] private PerformanceCounter _avgBaseCounter;
        /// <summary>
        /// Ticks per second of the high-resolution timer, used to turn tick differences into
        /// milliseconds.
        /// </summary>
        private long _counterFreq;
        [NonSerialized] private PerformanceCounter _callCounter;
        /// <summary>
        /// True when the return type is Task or derives from it, which defers outcome and
        /// completion logging until the returned task finishes.
        /// </summary>
        private bool _isMethodAsync;
        private bool _avgCounterExist;
        private bool _callCounterExist;

        /// <summary>
        /// The start and end readings of this native timer are subtracted to get elapsed ticks.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern void QueryPerformanceCounter(ref long ticks);

        [DllImport("Kernel32.dll")]
        private static extern void QueryPerformanceFrequency(ref long freq);

        /// <summary>
        /// Level for entry and completion messages only; exceptions are written with ErrorFormat
        /// whatever this is.
        /// </summary>
        public LogLevel LogLevel { get; set; }

        public GeneralLogginigAspect()
        {
        }

        public GeneralLogginigAspect(LogLevel logLevel)
        {
            LogLevel = logLevel;
        }
        
        /// <summary>
        /// Method executed at runtime. Initializes the aspect instance.
        /// </summary>
        /// <param name="method">Method to which the current aspect instance
        /// has been applied.</param>
        public override void RuntimeInitialize(MethodBase method)
        {
            // With no method, the aspect keeps its defaults: no logger, no counters and a
            // frequency of zero.
            if (method == null)
            {
                return;
            }

            // For example, a method Save on type App.Repo yields "App.Repo.Save".
            _methodName = method.DeclaringType != null
                ? string.Format("{0}.{1}", method.DeclaringType.FullName, method.Name)
                : string.Empty;

            MethodInfo methodInfo = method as MethodInfo;
            _isMethodAsync = methodInfo != null && typeof(Task).IsAssignableFrom(methodInfo.ReturnType);

            // The category is the reflected type's full name and counter names use only the method
            // name, e.g. "Save Calls/Sec", so overloads share counters.
            string categoryName = string.Empty;
            if (method.ReflectedType != null)
            {
                categoryName = method.ReflectedType.FullName;
            }

            string methodName = method.Name;

            string avgCounterName = string.Format("{0} Avg Proc Time", methodName);
            string avgBaseCounterName = string.Format("{0} Avg Proc Time Base", methodName);
            string callCounterName = string.Format("{0} Calls/Sec", methodName);

            // Resolving only when a provider is set; otherwise _logger stays null and logging is
            // silent.
            if (ServiceLocator.IsLocationProviderSet && ServiceLocator.Current != null)
            {
                _logger = ServiceLocator.Current.GetInstance<ILoggingProvider>().GetLogger(method.ReflectedType);
            }

            // Any exception while querying categories disables both counters instead of failing
            // initialization.
            try
            {
                // Averaging needs both the numerator and the base counter, so either one missing
                // disables it.
                _avgCounterExist = PerformanceCounterCategory.Exists(categoryName)
                    && PerformanceCounterCategory.CounterExists(avgCounterName, categoryName)
                    && PerformanceCounterCategory.CounterExists(avgBaseCounterName, categoryName);

                _callCounterExist = PerformanceCounterCategory.Exists(categoryName)
                    && PerformanceCounterCategory.CounterExists(callCounterName, categoryName);
            }
            catch
            {
                _avgCounterExist = _callCounterExist = false;
            }
            
            if (_avgCounterExist)
            {
                // Opened with read-only false so the aspect can increment them.
                _avgCounter = new PerformanceCounter(categoryName, avgCounterName, false);
                _avgBaseCounter = new PerformanceCounter(categoryName, avgBaseCounterName, false);
            }

            if (_callCounterExist)
            {
                _callCounter = new PerformanceCounter(categoryName, callCounterName, false);
            }
            
            QueryPerformanceFrequency(ref _counterFreq);
        }

        /// <summary>
        /// Method executed <b>before</b> the body of methods to which this aspect is applied.
        /// </summary>
        /// <param name="args">Event arguments specifying which method
        /// is being executed.</param>
        public override void OnEntry(MethodExecutionArgs args)
        {
            if (_callCounterExist)
            {
                // Counted once per call, including calls that later fail.
                _callCounter.Increment();
            }
            
            Log("Enter {0}{1}", _methodName, GetFunctionCallParameters(args));

            long startTime = 0;
            // The start tick is read after the entry log is written, so that log is not timed.
            QueryPerformanceCounter(ref startTime);
            // A per-call object is needed because one aspect instance serves every call of the
            // method; IsSucceeded starts false.
            args.MethodExecutionTag = new MethodExecutionInfo { StartTime = startTime, IsSucceeded = false };
        }

        /// <summary>
        /// Method executed <b>after</b> the body of methods to which this aspect is applied,
        /// when the method returns without an exception.
        /// </summary>
        /// <param name="args">Event arguments specifying which method
        /// is being executed.</param>
        public override void OnSuccess(MethodExecutionArgs args)
        {
            // For async methods, a normal return only means the task was created, so the outcome
            // is decided in OnTaskFinished.
            if (!_isMethodAsync)
            {   
                var methodExecutionInfo = (MethodExecutionInfo)args.MethodExecutionTag;
                methodExecutionInfo.IsSucceeded = true;
            }
        }

        /// <summary>
        /// Method executed after a method has completed, even when it exits with an exception.
        /// This method is invoked after <see cref="OnSuccess"/> or <see cref="OnException"/>.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        public override void OnExit(MethodExecutionArgs args)
        {
            if (_isMethodAsync)
            {
                // If the method returns null instead of a task, no completion line is written.
                Task t = args.ReturnValue as Task;
                if (t != null)
                {
                    // ExecuteSynchronously runs the continuation on the thread that completes the
                    // task; args is captured so timing and the result are read then.
                    t.ContinueWith(parentTask => this.OnTaskFinished(parentTask, args), TaskContinuationOptions.ExecuteSynchronously);
                }
            }
            else
            {
                SyncFunctionSuccess(args);
            }
        }

        /// <summary>
        /// RanToCompletion counts as success; Canceled gets a new TaskCanceledException and Faulted
        /// passes the task's AggregateException, which OnException logs before the closing line.
        /// </summary>
        private void OnTaskFinished(Task precedingTask, MethodExecutionArgs args)
        {
            MethodExecutionInfo methodExecutionInfo = (MethodExecutionInfo)args.MethodExecutionTag;
            if (precedingTask.Status == TaskStatus.RanToCompletion)
            {
                methodExecutionInfo.IsSucceeded = true;
            }
            else
            {
                methodExecutionInfo.IsSucceeded = false;
                if (precedingTask.Status == TaskStatus.Canceled)
                {
                    args.Exception = new TaskCanceledException("A task was canceled.");
                }
                else
                {
                    args.Exception = precedingTask.Exception;
                }

                OnException(args);
            }

            this.SyncFunctionSuccess(args);
        }

        private void SyncFunctionSuccess(MethodExecutionArgs args)
        {
            MethodExecutionInfo methodExecutionInfo = (MethodExecutionInfo)args.MethodExecutionTag;
            
            // E.g. 25,000 ticks at a frequency of 10,000,000 per second is 2.5 ms, logged as 2.
            long executionTime = CalculateExecutionTime(methodExecutionInfo);
            
            // The numerator gains the raw ticks and the base gains one per call, so the pair
            // averages ticks per call.
            UpdateAvgCounters(executionTime);

            object returnValue = null;
            if (_isMethodAsync)
            {
                // For Task<T>, Result gives the awaited value; a plain Task has no such property
                // and yields an empty string.
                PropertyInfo resultPropertyInfo = null;
                resultPropertyInfo = ((MethodInfo)args.Method).ReturnType.GetProperty("Result");

                // A failed task leaves returnValue null, so the message falls back to printing the
                // task object.
                if (methodExecutionInfo.IsSucceeded)
                {
                    returnValue = resultPropertyInfo != null ? resultPropertyInfo.GetValue(args.ReturnValue) : string.Empty;
                }
            }

            // E.g. "Success App.Repo.Save, Time taken 2, Return value : 7"; the return part is
            // left out when args.ReturnValue is null.
            Log(
                "{0} {1}, Time taken {2}{3}",
                methodExecutionInfo.IsSucceeded ? "Success" : "Fail",
                _methodName,
                ConvertTicksToMillisecond(executionTime),
                args.ReturnValue == null ? string.Empty : string.Format(", Return value : {0}", returnValue ?? args.ReturnValue));
        }
        
        /// <summary>
        /// Method executed when an exception occurs in aspected method.
        /// If method returns normally, this event is not raised.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        public override void OnException(MethodExecutionArgs args)
        {
            if (_logger != null)
            {
                // The message holds the parameter values, the exception's type name and the
                // exception's full text.
                _logger.ErrorFormat(
                    "Exception {0}{1}: {2}:{3}",
                    _methodName,
                    GetFunctionCallParameters(args),
                    args.Exception.GetType().Name,
                    args.Exception);
            }

            // Gets or sets the action that the PostSharp wrapper should execute
            // when an exception is thrown and the exception filter comes back positive.
            args.FlowBehavior = FlowBehavior.RethrowException;
        }

        /// <summary>
        /// Reads the end time at the moment of the call, so it must run only when the method or its
        /// task has finished.
        /// </summary>
        private static long CalculateExecutionTime(MethodExecutionInfo methodExecutionInfo)
        {
            long endTime = 0;
            QueryPerformanceCounter(ref endTime);

            long startTime = methodExecutionInfo.StartTime;
            long executionTime = endTime - startTime;
            return executionTime;
        }

        /// <summary>
        /// Dividing as double keeps the fraction before scaling; the cast then truncates.
        /// </summary>
        private long ConvertTicksToMillisecond(long time)
        {
            return (long)((time / (double)_counterFreq) * 1000);
        }
        
        private static string GetFunctionCallParameters(MethodExecutionArgs args)
        {
            // With no arguments, the result is "()" without the trailing space added otherwise.
            if (!args.Arguments.Any())
            {
                return "()";
            }

            var sb = new StringBuilder(1024).Append('(');
            for (int i = 0; i < args.Arguments.Count; i++)
            {
                // Arguments line up with GetParameters by index; nulls print as "null" and a comma
                // goes only between items.
                sb.AppendFormat("{0}={1}{2}", args.Method.GetParameters()[i], args.Arguments.GetArgument(i) ?? "null", i < args.Arguments.Count - 1 ? ", " : "");
            }
            sb.AppendFormat(") ");
            return sb.ToString();
        }
        
        private void UpdateAvgCounters(long exeTime)
        {
            if (!this._avgCounterExist)
            {
                return;
            }

            _avgCounter.IncrementBy(exeTime);
            _avgBaseCounter.Increment();
        }

        /// <summary>
        /// Every message except exceptions goes through here at the aspect's LogLevel.
        /// </summary>
        private void Log(string format, params object[] args)
        {
            if (_logger != null)
            {
                _logger.ByLevel(this.LogLevel, format, args);
            }
        }
        
        /// <summary>
        /// Per-call state kept in MethodExecutionTag; because it is a reference type, OnSuccess and
        /// the continuation update the same object.
        /// </summary>
        class MethodExecutionInfo
        {
            public long StartTime { get; set; }

            public bool IsSucceeded { get; set; }
        }
    }
}
