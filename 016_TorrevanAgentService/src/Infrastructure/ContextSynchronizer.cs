/*
 * Copies company database contexts from the configuration repository into the agent context
 * repository, once at Start and then on a timer whose period is at least 30 seconds. Each pass
 * reads the full list from the source, hands it to the destination's Synchronize, and logs the
 * source, inserted and updated counts. A failing pass is logged, and the next tick tries again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torrevan.Agent.Data.Config;
using Torrevan.Agent.Model;
namespace Torrevan.Agent.Service.Infrastructure
{
    public sealed class ContextSynchronizer:IDisposable
    {
        private readonly IJalnovoConfigRepository _source;
        private readonly IAgentContextRepository _destination;
        private readonly TimeSpan _interval;
        private Timer _timer;
        /// <summary>
        /// Holds 1 while a pass runs, so a tick arriving during a slow pass returns at once and
        /// passes never overlap.
        /// </summary>
        private int _isRunning;
        private bool _disposed;
        public ContextSynchronizer(IJalnovoConfigRepository source,IAgentContextRepository destination,TimeSpan interval)
        {
            _source=source??throw new ArgumentNullException("source");
            _destination=destination??throw new ArgumentNullException("destination");
            _interval=interval<TimeSpan.FromSeconds(30)?TimeSpan.FromSeconds(30):interval;
        }
        public void Start()
        {
            ThrowIfDisposed();
            // The first pass runs synchronously on the caller's thread; the timer's first tick
            // comes one interval later.
            RunSafely();
            _timer=new Timer(_=>RunSafely(),null,_interval,_interval);
        }
        /// <summary>
        /// Only removes the timer; Dispose also sets _disposed, after which Start throws
        /// ObjectDisposedException.
        /// </summary>
        public void Stop()
        {
            var timer=Interlocked.Exchange(ref _timer,null);
            timer?.Dispose();
        }
        private void RunSafely()
        {
            if(Interlocked.Exchange(ref _isRunning,1)==1)return;
            try
            {
                IReadOnlyList<CompanyDatabaseContext> contexts=_source.GetDatabaseContexts();
                var result=_destination.Synchronize(contexts);
                ServiceDiagnostics.Info("Configuration database context sync completed. Source="+result.SourceCount+", Inserted="+result.InsertedCount+", Updated="+result.UpdatedCount+".");
            }
            catch(Exception ex)
            {
                ServiceDiagnostics.Error("Configuration database context sync failed.",ex);
            }
            finally
            {
                // Cleared in finally so a failed pass does not block later ones.
                Volatile.Write(ref _isRunning,0);
            }
        }
        private void ThrowIfDisposed()
        {
            if(_disposed)throw new ObjectDisposedException(nameof(ContextSynchronizer));
        }
        public void Dispose()
        {
            if(_disposed)return;
            _disposed=true;
            Stop();
        }
    }
}
