/*
 * Runs registered agents for due agent instances on a polling timer. Each tick asks the runtime
 * repository for due items, skips those with no registered agent or already running, and claims
 * each remaining item through TryStart. Claimed items run on thread-pool tasks, where Execute
 * applies a per-item timeout and reports the outcome through Complete or Fail. The _running
 * dictionary keyed by AgentInstanceId is the shared set of in-flight runs: OnTick adds to it,
 * Execute removes from it, and its count stays at or below _maxConcurrency.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Torrevan.Agent.Core;
using Torrevan.Agent.Core.Runtime;
using Torrevan.Agent.Data.Runtime;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;
using Torrevan.Agent.Service.Infrastructure;
namespace Torrevan.Agent.Service.Runtime
{
    public sealed class AgentScheduler:IDisposable
    {
        private readonly IAgentRuntimeRepository _repository;
        private readonly AgentRegistry _registry;
        private readonly IAgentExecutionGuard _guard;
        private readonly TimeSpan _pollInterval;
        private readonly int _maxConcurrency;
        /// <summary>
        /// Passed to TryStart for every claim; a new value per scheduler, separate from the
        /// heartbeat publisher's id.
        /// </summary>
        private readonly Guid _serviceInstanceId=Guid.NewGuid();
        private Timer _timer;
        private int _tickActive;
        private bool _disposed;
        /// <summary>
        /// Used as a concurrent set; only the keys matter.
        /// </summary>
        private readonly ConcurrentDictionary<Guid,byte> _running=new ConcurrentDictionary<Guid,byte>();
        public AgentScheduler(IAgentRuntimeRepository repository,AgentRegistry registry,IAgentExecutionGuard guard,TimeSpan pollInterval,int maxConcurrency)
        {
            _repository=repository??throw new ArgumentNullException("repository");
            _registry=registry??throw new ArgumentNullException("registry");
            _guard=guard??throw new ArgumentNullException("guard");
            _pollInterval=pollInterval<TimeSpan.FromSeconds(10)?TimeSpan.FromSeconds(10):pollInterval;
            // E.g. a maxConcurrency of 0 becomes 1, and 20 becomes 8.
            _maxConcurrency=Math.Max(1,Math.Min(8,maxConcurrency));
        }
        public void Start()
        {
            if(_disposed)throw new ObjectDisposedException(GetType().Name);
            if(_timer!=null)return;
            // First tick after 3 seconds, then every poll interval; a second Start while the timer
            // exists is ignored.
            _timer=new Timer(OnTick,null,TimeSpan.FromSeconds(3),_pollInterval);
            ServiceDiagnostics.Info("Agent scheduler started. MaxConcurrency="+_maxConcurrency);
        }
        private void OnTick(object state)
        {
            // Ticks never overlap: a tick arriving while one is active returns at once.
            if(Interlocked.Exchange(ref _tickActive,1)==1)return;
            try
            {
                // E.g. max 2 with 1 running leaves 1 free slot, so up to 2 due items are
                // requested; fetching twice the free slots leaves spares when items are skipped
                // below.
                var available=_maxConcurrency-_running.Count;
                if(available<=0)return;
                var due=_repository.GetDueInstances(available*2);
                foreach(var item in due)
                {
                    // The count includes runs added earlier in this loop, so dispatch stops once
                    // the slots are full, even if more items are due.
                    if(_running.Count>=_maxConcurrency)
                    {
                        break;
                    }
                    AgentRegistration registration;
                    // Items with an unregistered code are skipped without claiming.
                    if(!_registry.TryGet(item.AgentCode,out registration))continue;
                    // Reserving the key before TryStart stops the same instance from being
                    // dispatched twice while an earlier run of it is still executing.
                    if(!_running.TryAdd(item.AgentInstanceId,0))
                    {
                        continue;
                    }
                    var start=_repository.TryStart(item,registration.DefaultInterval,_serviceInstanceId);
                    // Null means the claim did not start, so the reservation is released and the
                    // slot is free for the next item.
                    if(start==null)
                    {
                        byte ignored;
                        _running.TryRemove(item.AgentInstanceId,out ignored);
                        continue;
                    }
                    // Runs off the timer thread so a long agent does not hold up the tick; Execute
                    // removes the key when it finishes.
                    Task.Run(()=>Execute(item,registration,start));
                }
            }
            catch(Exception ex)
            {
                ServiceDiagnostics.Error("Agent scheduler tick failed: "+ex);
            }
            finally
            {
                Interlocked.Exchange(ref _tickActive,0);
            }
        }
        private void Execute(AgentRuntimeItem item,AgentRegistration registration,AgentExecutionStart start)
        {
            var stopwatch=Stopwatch.StartNew();
            var cts=new CancellationTokenSource();
            // E.g. a TimeoutSeconds of 0 becomes 5, and 7200 becomes 3600.
            var timeoutSeconds=Math.Max(5,Math.Min(3600,item.TimeoutSeconds));
            cts.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
            try
            {
                var context=new AgentContext
                {
                    AgentId=item.AgentId,
                    AgentInstanceId=item.AgentInstanceId,
                    ExecutionId=start.ExecutionId,
                    GCompanyId=item.GCompanyId,
                    CompanyId=item.CompanyId,
                    FinancialYear=item.FinancialYear,
                    DatabaseName=item.DatabaseName,
                    TriggerType=start.TriggerType,
                    ExecutionDate=DateTime.UtcNow,
                    ConfigJson=item.ConfigJson
                };
                // A Validate failure is recorded through Fail like any agent exception.
                _guard.Validate(context);
                var task=registration.Agent.ExecuteAsync(context,cts.Token);
                // Waits with the same token the agent receives. Once the timeout cancels it, Wait
                // throws OperationCanceledException, and Fail is called with true as its last
                // argument. Exceptions from the agent itself arrive wrapped in AggregateException
                // and reach the general catch.
                task.Wait(cts.Token);
                // A null result is replaced by a failed result that is still recorded through
                // Complete.
                var result=task.Result??new AgentResult{Success=false,Message="Agent returned null result."};
                stopwatch.Stop();
                _repository.Complete(start.ExecutionId,item,result,stopwatch.ElapsedMilliseconds);
                ServiceDiagnostics.Info(item.AgentCode+" completed for "+item.DatabaseName+". Findings="+result.Findings.Count);
            }
            catch(OperationCanceledException ex)
            {
                stopwatch.Stop();
                _repository.Fail(start.ExecutionId,item,ex,stopwatch.ElapsedMilliseconds,true);
                ServiceDiagnostics.Error(item.AgentCode+" timed out for "+item.DatabaseName);
            }
            catch(Exception ex)
            {
                stopwatch.Stop();
                _repository.Fail(start.ExecutionId,item,ex,stopwatch.ElapsedMilliseconds,false);
                ServiceDiagnostics.Error(item.AgentCode+" failed for "+item.DatabaseName+": "+ex);
            }
            finally
            {
                // Runs on every path, so the slot is freed and the instance can be dispatched
                // again on a later tick.
                cts.Dispose();
                byte ignored;
                _running.TryRemove(item.AgentInstanceId,out ignored);
            }
        }
        /// <summary>
        /// Stops only future ticks; executions already running are not awaited here.
        /// </summary>
        public void Dispose()
        {
            _disposed=true;
            var timer=Interlocked.Exchange(ref _timer,null);
            if(timer!=null)timer.Dispose();
        }
    }
}
