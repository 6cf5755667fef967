/*
 * Hosts the agent service's background work. Start opens the catalog database from the
 * "TorrevanAgentDB" connection and brings its schema up to date. It then builds and starts four
 * timer-driven components in order: the context synchronizer, the agent scheduler, the
 * notification delivery worker and a heartbeat publisher. All of them share the one catalog
 * connection factory, and their settings come from appSettings clamped to fixed ranges. Stop
 * disposes the components in reverse order, and Dispose only calls Stop, so stopping and disposing
 * can happen in either order or both.
 */
using System;
using System.Configuration;
using Torrevan.Agent.Core;
using Torrevan.Agent.Data;
using Torrevan.Agent.Core.Runtime;
using Torrevan.Agent.Data.Config;
using Torrevan.Agent.Data.Notifications;
using Torrevan.Agent.Service.Infrastructure;
using Torrevan.Agent.Service.Runtime;
namespace Torrevan.Agent.Service
{
    /// <summary>
    /// Owns the four running components; _started makes a second Start without an intervening Stop
    /// return without building new components, and makes Stop a no-op when nothing was started.
    /// </summary>
    public sealed class AgentServiceHost:IDisposable
    {
        private bool _started;
        private ContextSynchronizer _contextSynchronizer;
        private AgentScheduler _scheduler;
        private TorrevanMessageDeliveryWorker _messageDeliveryWorker;
        private ServiceHeartbeatPublisher _heartbeatPublisher;
        public void Start()
        {
            if(_started)return;
            var catalog=SqlConnectionFactory.FromConfig("TorrevanAgentDB");
            var migrations=new Torrevan.Agent.Migrations.MigrationRunner(catalog,Torrevan.Agent.Migrations.MigrationCatalog.GetAll());
            // Migrations run before any component is built, so every repository created below
            // works against the migrated catalog schema.
            migrations.Migrate();
            // A missing or blank setting throws ConfigurationErrorsException here, before any
            // background component has started.
            var configurationDatabase=ReadRequiredStringSetting("JalnovoConfigDatabaseName");
            // The same configuration-database factory is later shared by the config repository and
            // the recipient resolver.
            var configurationFactory=catalog.ForDatabase(configurationDatabase,"Torrevan.Agent.Service/ConfigDb");
            var source=new JalnovoConfigRepository(configurationFactory);
            var destination=new AgentContextRepository(catalog);
            _contextSynchronizer=new ContextSynchronizer(
                source,
                destination,
                TimeSpan.FromSeconds(ReadIntSetting("ContextSyncIntervalSeconds",300,30,86400)));
            // Start performs one synchronization on this thread before arming its timer, so a
            // first context sync has been attempted (its errors are logged, not thrown) before the
            // scheduler begins polling.
            _contextSynchronizer.Start();
            var registry=new AgentRegistry();
            // Registration finishes before the scheduler exists; the scheduler skips any due
            // instance whose agent code is not registered.
            RegisterAgents(registry,catalog);
            var recipientResolver=new AgentRecipientResolver(catalog,configurationFactory);
            // Poll interval defaults to 30 s within 10..3600 and concurrency to 2 within 1..8; the
            // scheduler re-applies its own floor and clamp on top of these.
            _scheduler=new AgentScheduler(
                new Torrevan.Agent.Data.Runtime.AgentRuntimeRepository(catalog,recipientResolver),
                registry,
                new AgentExecutionGuard(),
                TimeSpan.FromSeconds(ReadIntSetting("AgentSchedulerPollSeconds",30,10,3600)),
                ReadIntSetting("AgentMaxConcurrency",2,1,8));
            _scheduler.Start();
            _messageDeliveryWorker=new TorrevanMessageDeliveryWorker(
                new TorrevanMessageDeliveryRepository(catalog,catalog),
                TimeSpan.FromSeconds(ReadIntSetting("NotificationDeliveryIntervalSeconds",15,5,300)),
                ReadIntSetting("NotificationDeliveryBatchSize",50,1,200));
            _messageDeliveryWorker.Start();
            _heartbeatPublisher=new ServiceHeartbeatPublisher(
                catalog,
                TimeSpan.FromSeconds(ReadIntSetting("ServiceHeartbeatSeconds",10,5,60)));
            _heartbeatPublisher.Start();
            // Set only after all four components have started.
            _started=true;
            ServiceDiagnostics.Info("Torrevan Agent Service host started.");
        }
        /// <summary>
        /// Registers the six treasury cheque agents and every complete agent pack the service runs.
        /// </summary>
        internal static void RegisterAgents(AgentRegistry registry,SqlConnectionFactory catalog)
        {
            // The due-cheque agent has its own repository, while the next five cheque agents share
            // one monitor repository; each registration carries a TimeSpan of 30 or 60 minutes.
            var chequeDueRepository=new Torrevan.Agent.Data.Treasury.ChequeDueRepository(catalog);
            registry.Register(new Torrevan.Agent.Agents.Treasury.ChequeDueAgent(chequeDueRepository),TimeSpan.FromMinutes(30));
            var treasuryMonitorRepository=new Torrevan.Agent.Data.Treasury.TreasuryChequeMonitorRepository(catalog);
            registry.Register(new Torrevan.Agent.Agents.Treasury.ChequeStuckCashboxAgent(treasuryMonitorRepository),TimeSpan.FromMinutes(60));
            registry.Register(new Torrevan.Agent.Agents.Treasury.ChequeBankDepositPendingAgent(treasuryMonitorRepository),TimeSpan.FromMinutes(30));
            registry.Register(new Torrevan.Agent.Agents.Treasury.ChequeSayadAgent(treasuryMonitorRepository),TimeSpan.FromMinutes(60));
            registry.Register(new Torrevan.Agent.Agents.Treasury.ChequeReturnFollowupAgent(treasuryMonitorRepository),TimeSpan.FromMinutes(60));
            registry.Register(new Torrevan.Agent.Agents.Treasury.ChequeProtestAgent(treasuryMonitorRepository),TimeSpan.FromMinutes(60));
            // Each remaining domain gets its own repository over the same catalog factory and
            // registers its whole pack through that pack's static Register.
            var treasuryRepository=new Torrevan.Agent.Data.Treasury.TreasuryRepository(catalog);
            Torrevan.Agent.Agents.Treasury.TreasuryCompleteAgentPack.Register(registry,treasuryRepository);
            var accountingRepository=new Torrevan.Agent.Data.Accounting.FinancialAccountingRepository(catalog);
            Torrevan.Agent.Agents.Accounting.FinancialAccountingCompleteAgentPack.Register(registry,accountingRepository);
            var salesRepository=new Torrevan.Agent.Data.Sales.SalesAgentRepository(catalog);
            Torrevan.Agent.Agents.Sales.SalesCompleteAgentPack.Register(registry,salesRepository);
            var inventoryRepository=new Torrevan.Agent.Data.Inventory.InventoryAgentRepository(catalog);
            Torrevan.Agent.Agents.Inventory.InventoryCompleteAgentPack.Register(registry,inventoryRepository);
            var productionRepository=new Torrevan.Agent.Data.Production.ProductionAgentRepository(catalog);
            Torrevan.Agent.Agents.Production.ProductionCompleteAgentPack.Register(registry,productionRepository);
            var payrollRepository=new Torrevan.Agent.Data.Payroll.PayrollAgentRepository(catalog);
            Torrevan.Agent.Agents.Payroll.PayrollCompleteAgentPack.Register(registry,payrollRepository);
            var assetRepository=new Torrevan.Agent.Data.Assets.AssetAgentRepository(catalog);
            Torrevan.Agent.Agents.Assets.AssetCompleteAgentPack.Register(registry,assetRepository);
            var managementRepository=new Torrevan.Agent.Data.Management.ManagementAgentRepository(catalog);
            Torrevan.Agent.Agents.Management.ManagementCompleteAgentPack.Register(registry,managementRepository);
            var auditRepository=new Torrevan.Agent.Data.Audit.AuditAgentRepository(catalog);
            Torrevan.Agent.Agents.Audit.AuditCompleteAgentPack.Register(registry,auditRepository);
            var dataQualityRepository=new Torrevan.Agent.Data.DataQuality.DataQualityAgentRepository(catalog);
            Torrevan.Agent.Agents.DataQuality.DataQualityCompleteAgentPack.Register(registry,dataQualityRepository);
            var systemHealthRepository=new Torrevan.Agent.Data.SystemHealth.SystemHealthAgentRepository(catalog);
            Torrevan.Agent.Agents.SystemHealth.SystemHealthCompleteAgentPack.Register(registry,systemHealthRepository);
            // One intelligence repository serves both the AI pack, which also receives the hybrid
            // AI provider, and the action pack.
            var intelligenceRepository=new Torrevan.Agent.Data.Intelligence.IntelligenceAgentRepository(catalog);
            var aiProvider=new HybridAiProvider();
            Torrevan.Agent.Agents.AI.AiCompleteAgentPack.Register(registry,intelligenceRepository,aiProvider);
            Torrevan.Agent.Agents.Actions.ActionCompleteAgentPack.Register(registry,intelligenceRepository);
        }
        /// <summary>
        /// Disposes in reverse of start order, heartbeat first, so its final Status 0 update is
        /// written before the other components stop; the fields are nulled so a later Start builds
        /// fresh components.
        /// </summary>
        public void Stop()
        {
            if(!_started)return;
            _heartbeatPublisher?.Dispose();
            _heartbeatPublisher=null;
            _messageDeliveryWorker?.Dispose();
            _messageDeliveryWorker=null;
            _scheduler?.Dispose();
            _scheduler=null;
            _contextSynchronizer?.Dispose();
            _contextSynchronizer=null;
            _started=false;
            ServiceDiagnostics.Info("Torrevan Agent Service host stopped.");
        }
        /// <summary>
        /// After an explicit Stop, _started is false, so this call does nothing.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Writes one row per host start into Agent.ServiceHeartbeat: the host builds a new
        /// publisher on every Start, and each publisher has its own _serviceInstanceId, so a
        /// restarted host inserts a new row rather than updating the previous one.
        /// </summary>
        private sealed class ServiceHeartbeatPublisher:IDisposable
        {
            private readonly ISqlConnectionFactory _connectionFactory;
            private readonly TimeSpan _interval;
            private readonly Guid _serviceInstanceId=Guid.NewGuid();
            private readonly DateTime _serviceStartDate=DateTime.UtcNow;
            private System.Threading.Timer _timer;
            /// <summary>
            /// Holds 1 while a publish runs; the Interlocked.Exchange in Publish makes a timer tick
            /// that overlaps a slow write return at once instead of writing twice.
            /// </summary>
            private int _publishing;
            public ServiceHeartbeatPublisher(ISqlConnectionFactory connectionFactory,TimeSpan interval)
            {
                _connectionFactory=connectionFactory??throw new ArgumentNullException("connectionFactory");
                _interval=interval;
            }
            /// <summary>
            /// Publishes once on the calling thread, so the row normally exists when Start returns;
            /// the first timer tick comes one interval later, not immediately.
            /// </summary>
            public void Start()
            {
                Publish(null);
                _timer=new System.Threading.Timer(Publish,null,_interval,_interval);
            }
            private void Publish(object state)
            {
                if(System.Threading.Interlocked.Exchange(ref _publishing,1)==1)return;
                try
                {
                    // Working set in bytes divided down to megabytes and rounded to two decimals,
                    // e.g. 157286400 / 1024 / 1024 = 150.00.
                    var memoryMb=Math.Round(System.Diagnostics.Process.GetCurrentProcess().WorkingSet64/1024d/1024d,2);
                    var version=System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                    // When the assembly reports no version, a fixed text is sent instead.
                    var versionText=version==null?"4.01.0.1":version.ToString();
                    // Upsert keyed by instance id: the first call inserts ServiceStartDate and a
                    // NULL TorrevanVersion, and later calls update only the changing columns.
                    // LastHeartbeat uses the SQL Server's UTC clock, not this machine's.
                    using(var connection=_connectionFactory.Create())
                    using(var command=new System.Data.SqlClient.SqlCommand(@"
IF EXISTS(SELECT 1 FROM [Agent].[ServiceHeartbeat] WHERE [ServiceInstanceID]=@ServiceInstanceID)
BEGIN
    UPDATE [Agent].[ServiceHeartbeat]
       SET [MachineName]=@MachineName,[AgentServiceVersion]=@AgentServiceVersion,
           [LastHeartbeat]=SYSUTCDATETIME(),[Status]=1,[MemoryMB]=@MemoryMB,[QueueLength]=@QueueLength
     WHERE [ServiceInstanceID]=@ServiceInstanceID;
END
ELSE
BEGIN
    INSERT INTO [Agent].[ServiceHeartbeat]
    ([ServiceInstanceID],[MachineName],[AgentServiceVersion],[TorrevanVersion],[LastHeartbeat],[ServiceStartDate],[Status],[MemoryMB],[QueueLength])
    VALUES
    (@ServiceInstanceID,@MachineName,@AgentServiceVersion,NULL,SYSUTCDATETIME(),@ServiceStartDate,1,@MemoryMB,@QueueLength);
END;",connection))
                    {
                        command.CommandTimeout=10;
                        command.Parameters.Add("@ServiceInstanceID",System.Data.SqlDbType.UniqueIdentifier).Value=_serviceInstanceId;
                        command.Parameters.Add("@MachineName",System.Data.SqlDbType.NVarChar,128).Value=Environment.MachineName;
                        command.Parameters.Add("@AgentServiceVersion",System.Data.SqlDbType.VarChar,30).Value=versionText;
                        command.Parameters.Add("@ServiceStartDate",System.Data.SqlDbType.DateTime2).Value=_serviceStartDate;
                        command.Parameters.Add("@MemoryMB",System.Data.SqlDbType.Decimal).Value=memoryMb;
                        // QueueLength is always sent as 0.
                        command.Parameters.Add("@QueueLength",System.Data.SqlDbType.Int).Value=0;
                        connection.Open();
                        command.ExecuteNonQuery();
                    }
                }
                catch(Exception ex)
                {
                    // Errors are logged and swallowed so they never escape the timer callback; the
                    // next tick simply tries again.
                    ServiceDiagnostics.Error("Service heartbeat failed.",ex);
                }
                finally
                {
                    // Released in finally so a failed publish does not block later ticks.
                    System.Threading.Interlocked.Exchange(ref _publishing,0);
                }
            }
            public void Dispose()
            {
                // The exchange lets only one caller dispose the timer. The final update then
                // writes Status 0, against the 1 every publish writes, with a 5 s timeout; any
                // error is ignored so shutdown continues.
                var timer=System.Threading.Interlocked.Exchange(ref _timer,null);
                if(timer!=null)timer.Dispose();
                try
                {
                    using(var connection=_connectionFactory.Create())
                    using(var command=new System.Data.SqlClient.SqlCommand(@"
UPDATE [Agent].[ServiceHeartbeat]
   SET [LastHeartbeat]=SYSUTCDATETIME(),[Status]=0
 WHERE [ServiceInstanceID]=@ServiceInstanceID;",connection))
                    {
                        command.CommandTimeout=5;
                        command.Parameters.Add("@ServiceInstanceID",System.Data.SqlDbType.UniqueIdentifier).Value=_serviceInstanceId;
                        connection.Open();
                        command.ExecuteNonQuery();
                    }
                }
                catch
                {
                }
            }
        }
        private static int ReadIntSetting(string key,int defaultValue,int minValue,int maxValue)
        {
            // A missing or non-numeric value falls back to the default, then the result is
            // clamped; e.g. AgentMaxConcurrency "50" becomes 8 and ServiceHeartbeatSeconds "0"
            // becomes 5.
            if(!int.TryParse(ConfigurationManager.AppSettings[key],out var value))value=defaultValue;
            if(value<minValue)value=minValue;
            if(value>maxValue)value=maxValue;
            return value;
        }
        private static string ReadRequiredStringSetting(string key)
        {
            var value=ConfigurationManager.AppSettings[key];
            // Whitespace-only values count as missing; accepted values are returned trimmed.
            if(string.IsNullOrWhiteSpace(value))
                throw new ConfigurationErrorsException("AppSetting '"+key+"' is required.");
            return value.Trim();
        }
    }
}
