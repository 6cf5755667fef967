/*
 * Pushes pending notification deliveries to the Torrevan cartable in batches. Each run fetches up
 * to _batchSize pending items, delivers each one, and marks it delivered or failed before moving
 * to the next. Runs happen once at Start and then on a timer whose interval is at least 5 seconds;
 * the batch size is clamped to 1..200, so e.g. 500 becomes 200.
 */
using System;
using System.Threading;
using Torrevan.Agent.Data.Notifications;
using Torrevan.Agent.Service.Infrastructure;

namespace Torrevan.Agent.Service.Runtime
{
    public sealed class TorrevanMessageDeliveryWorker:IDisposable
    {
        private readonly TorrevanMessageDeliveryRepository _repository;
        private readonly TimeSpan _interval;
        private readonly int _batchSize;
        private Timer _timer;
        /// <summary>
        /// Holds 1 while a run is active, so a tick arriving during a slow batch returns at once.
        /// </summary>
        private int _running;

        public TorrevanMessageDeliveryWorker(TorrevanMessageDeliveryRepository repository,TimeSpan interval,int batchSize)
        {
            _repository=repository??throw new ArgumentNullException(nameof(repository));
            _interval=interval<TimeSpan.FromSeconds(5)?TimeSpan.FromSeconds(5):interval;
            _batchSize=batchSize<1?1:batchSize>200?200:batchSize;
        }

        public void Start()
        {
            // A second Start while the timer exists is ignored; the first run happens
            // synchronously on the caller's thread.
            if(_timer!=null)return;
            Process(null);
            _timer=new Timer(Process,null,_interval,_interval);
        }

        private void Process(object state)
        {
            if(Interlocked.Exchange(ref _running,1)==1)return;
            try
            {
                var items=_repository.GetPending(_batchSize);
                foreach(var item in items)
                {
                    try
                    {
                        // MarkDelivered runs only after DeliverToTorrevan returns; an exception
                        // from either sends the item to MarkFailed, and the loop continues with
                        // the next item.
                        _repository.DeliverToTorrevan(item);
                        _repository.MarkDelivered(item.DeliveryId);
                    }
                    catch(Exception ex)
                    {
                        // An error from MarkFailed itself is swallowed so the original error is
                        // still logged.
                        try{_repository.MarkFailed(item.DeliveryId,ex.ToString());}catch{}
                        ServiceDiagnostics.Error(
                            "Torrevan cartable delivery failed. Database="+item.DatabaseName+
                            ", User="+item.GuCode+", Notification="+item.NotificationId,ex);
                    }
                }
            }
            catch(Exception ex)
            {
                // A failure outside the per-item handling, such as in GetPending, is logged; the
                // next tick tries again.
                ServiceDiagnostics.Error("Torrevan cartable delivery worker failed.",ex);
            }
            finally
            {
                Interlocked.Exchange(ref _running,0);
            }
        }

        public void Dispose()
        {
            var timer=Interlocked.Exchange(ref _timer,null);
            timer?.Dispose();
        }
    }
}
