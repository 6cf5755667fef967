/*
 * Drives the agent scheduler, the context synchronizer and the hybrid AI provider against
 * in-memory repositories defined here and a local HTTP listener. FakeRuntime hands out its due
 * list once and records claims, completions and failures in concurrent collections, which the
 * tests poll with WaitFor. GatedChequeDue can hold every query on a gate so a test can count how
 * many run at the same time. The AI tests set the endpoint environment variable around each call
 * and restore it afterwards, while the listener answers with queued status codes and bodies and
 * keeps every request body.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Torrevan.Agent.Agents.Treasury;
using Torrevan.Agent.Core;
using Torrevan.Agent.Core.AI;
using Torrevan.Agent.Core.Runtime;
using Torrevan.Agent.Data.Config;
using Torrevan.Agent.Data.Runtime;
using Torrevan.Agent.Data.Treasury;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;
using Torrevan.Agent.Service.Infrastructure;
using Torrevan.Agent.Service.Runtime;
using Xunit;

namespace Torrevan.Agent.Tests
{
    /// <summary>
    /// Runtime rows handed out once, with every claim and outcome recorded.
    /// </summary>
    internal sealed class FakeRuntime : IAgentRuntimeRepository
    {
        /// <summary>
        /// Rows returned by the first GetDueInstances call only; every later call gets an empty
        /// list, so each row is offered to the scheduler at most once.
        /// </summary>
        public readonly List<AgentRuntimeItem> Due = new List<AgentRuntimeItem>();
        /// <summary>
        /// Concurrent collections because outcomes may be recorded while the test thread is polling
        /// them; the queue keeps claim order, which the concurrency test compares against the due
        /// list.
        /// </summary>
        public readonly ConcurrentQueue<AgentRuntimeItem> Claimed = new ConcurrentQueue<AgentRuntimeItem>();
        /// <summary>
        /// Keyed by AgentInstanceId, so a second outcome for the same instance overwrites the first
        /// instead of adding an entry.
        /// </summary>
        public readonly ConcurrentDictionary<Guid, AgentResult> Completed = new ConcurrentDictionary<Guid, AgentResult>();
        public readonly ConcurrentDictionary<Guid, Exception> Failed = new ConcurrentDictionary<Guid, Exception>();
        /// <summary>
        /// Last maxCount the scheduler asked for.
        /// </summary>
        public int Requested;
        /// <summary>
        /// Starts at 0; Interlocked.Exchange sets it to 1 and returns the old value, so only one
        /// call ever receives the Due rows, even if polls overlap.
        /// </summary>
        private int _served;

        public IReadOnlyList<AgentRuntimeItem> GetDueInstances(int maxCount)
        {
            Requested = maxCount;
            // Take(maxCount) caps the batch: with three due rows and maxCount 4 all three come
            // back, so any limit on how many get claimed comes from the scheduler itself.
            return Interlocked.Exchange(ref _served, 1) == 0 ? Due.Take(maxCount).ToList() : new List<AgentRuntimeItem>();
        }

        public AgentExecutionStart TryStart(AgentRuntimeItem item, TimeSpan nextInterval, Guid serviceInstanceId)
        {
            // Every claim succeeds here. The item is logged and a fresh execution id is returned.
            Claimed.Enqueue(item);
            return new AgentExecutionStart { ExecutionId = Guid.NewGuid(), StartDateUtc = DateTime.UtcNow, TriggerType = AgentTriggerType.Schedule };
        }

        /// <summary>
        /// Execution id and duration are ignored; only the result or exception per instance is
        /// kept.
        /// </summary>
        public void Complete(Guid executionId, AgentRuntimeItem item, AgentResult result, long durationMs) { Completed[item.AgentInstanceId] = result; }
        public void Fail(Guid executionId, AgentRuntimeItem item, Exception exception, long durationMs, bool timedOut) { Failed[item.AgentInstanceId] = exception; }

        public static AgentRuntimeItem Item(string databaseName)
        {
            // Each call makes new ids, so items built for the same database stay distinct keys in
            // the outcome dictionaries.
            return new AgentRuntimeItem { AgentId = Guid.NewGuid(), AgentInstanceId = Guid.NewGuid(), AgentCode = "TREASURY.CHEQUE.DUE", FinancialYear = 1403, DatabaseName = databaseName, TimeoutSeconds = 60 };
        }
    }

    /// <summary>
    /// Cheques for any database but "Broken", which throws; while Gate is set, each call waits on it.
    /// </summary>
    internal sealed class GatedChequeDue : IChequeDueRepository
    {
        /// <summary>
        /// Null means no waiting. When it is set but not signalled, each query blocks for up to 20
        /// seconds.
        /// </summary>
        public ManualResetEventSlim Gate;
        /// <summary>
        /// Running counts queries in progress; Peak is the highest value Running has reached.
        /// </summary>
        public int Running, Peak;

        public IReadOnlyList<ChequeDueItem> GetDueCheques(string databaseName, string fromPersianDate, string toPersianDate, decimal minimumAmount, int maxRows)
        {
            // Thrown before Running is incremented, so a failing database never counts toward the
            // peak.
            if (databaseName == "Broken") throw new InvalidOperationException("Invalid object name 'dbo.Cheque'.");
            var now = Interlocked.Increment(ref Running);
            // The lock makes the read, compare and write of Peak one step across concurrent
            // queries.
            lock (this) Peak = Math.Max(Peak, now);
            // Wait gives up after 20 seconds even if the gate stays shut, so a test whose gate is
            // never opened still ends.
            if (Gate != null) Gate.Wait(TimeSpan.FromSeconds(20));
            Interlocked.Decrement(ref Running);
            // One cheque per call, due on the first date of the queried range; the scheduler test
            // expects exactly one finding from a successful run.
            return new[] { new ChequeDueItem { ChequeGuid = Guid.NewGuid(), ChequeNo = "100", DueDate = fromPersianDate, Amount = 5000000 } };
        }
    }

    /// <summary>
    /// Returns Contexts, or throws when Throw is set, so a test can have the config database appear
    /// unreachable.
    /// </summary>
    internal sealed class FakeConfigSource : IJalnovoConfigRepository
    {
        public IReadOnlyList<CompanyDatabaseContext> Contexts = new CompanyDatabaseContext[0];
        public bool Throw;
        public IReadOnlyList<CompanyDatabaseContext> GetDatabaseContexts()
        {
            if (Throw) throw new InvalidOperationException("config database offline");
            return Contexts;
        }
    }

    /// <summary>
    /// Keeps each list passed to Synchronize exactly as received and reports every context as
    /// inserted.
    /// </summary>
    internal sealed class FakeContextStore : IAgentContextRepository
    {
        public readonly List<IReadOnlyList<CompanyDatabaseContext>> Calls = new List<IReadOnlyList<CompanyDatabaseContext>>();
        public ContextSyncResult Synchronize(IReadOnlyList<CompanyDatabaseContext> contexts)
        {
            Calls.Add(contexts);
            return new ContextSyncResult { SourceCount = contexts.Count, InsertedCount = contexts.Count, SyncDateUtc = DateTime.UtcNow };
        }
    }

    public class SchedulerTests
    {
        /// <summary>
        /// Registers only the cheque-due agent, with a 30-minute interval. The 30-second span and
        /// the concurrency limit go straight to the scheduler constructor.
        /// </summary>
        private static AgentScheduler Scheduler(FakeRuntime runtime, IChequeDueRepository cheques, int maxConcurrency)
        {
            var registry = new AgentRegistry();
            registry.Register(new ChequeDueAgent(cheques), TimeSpan.FromMinutes(30));
            return new AgentScheduler(runtime, registry, new AgentExecutionGuard(), TimeSpan.FromSeconds(30), maxConcurrency);
        }

        /// <summary>
        /// Polls every 50 ms for up to 20 seconds, then checks once more so that a timeout fails
        /// with a message.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            while (!done() && DateTime.UtcNow < until) Thread.Sleep(50);
            Assert.True(done(), "timed out");
        }

        [Fact]
        public void DueInstance_RunsAndIsRecorded_FailingAgentIsRecordedAsFailed()
        {
            var runtime = new FakeRuntime();
            // Both items use the cheque agent code; only the database name makes one of them
            // throw.
            AgentRuntimeItem ok = FakeRuntime.Item("Co1403"), broken = FakeRuntime.Item("Broken");
            runtime.Due.Add(ok);
            runtime.Due.Add(broken);
            using (var scheduler = Scheduler(runtime, new GatedChequeDue(), 2))
            {
                scheduler.Start();
                // Waiting on the sum covers both outcomes without assuming which one finishes
                // first.
                WaitFor(() => runtime.Completed.Count + runtime.Failed.Count == 2);
            }

            Assert.Equal(2, runtime.Claimed.Count);
            var result = runtime.Completed[ok.AgentInstanceId];
            Assert.True(result.Success);
            Assert.Single(result.Findings);
            // The repository's exception reaches Fail with its message unchanged, and that
            // instance gets no completion.
            Assert.Equal("Invalid object name 'dbo.Cheque'.", runtime.Failed[broken.AgentInstanceId].Message);
            Assert.False(runtime.Completed.ContainsKey(broken.AgentInstanceId));
        }

        [Fact]
        public void NoMoreThanTheConcurrencyLimitRunAtOnce()
        {
            var runtime = new FakeRuntime();
            // Three due rows against a limit of two, so one row has to stay unclaimed while both
            // slots are busy.
            for (int i = 0; i < 3; i++) runtime.Due.Add(FakeRuntime.Item("Co1403"));
            var cheques = new GatedChequeDue { Gate = new ManualResetEventSlim(false) };
            using (var scheduler = Scheduler(runtime, cheques, 2))
            {
                scheduler.Start();
                // Two queries are now held on the gate.
                WaitFor(() => Volatile.Read(ref cheques.Running) == 2);
                // The pause gives the scheduler time to claim the third row if it ignored the
                // limit, in which case the next assert would see three claims.
                Thread.Sleep(300);
                Assert.Equal(2, runtime.Claimed.Count);
                // With a concurrency limit of 2, the scheduler asked the repository for 4 rows.
                Assert.Equal(4, runtime.Requested);
                // Opening the gate releases both queries. The third row was handed out only in the
                // first poll and is never offered again, so exactly two complete.
                cheques.Gate.Set();
                WaitFor(() => runtime.Completed.Count == 2);
            }

            Assert.Equal(2, cheques.Peak);
            // Claims follow the order of the due list: the first two rows, in sequence.
            Assert.Equal(runtime.Due.Take(2).Select(x => x.AgentInstanceId), runtime.Claimed.Select(x => x.AgentInstanceId));
        }
    }

    public class ContextSynchronizerTests
    {
        [Fact]
        public void Start_CopiesConfigContextsOnce_AndSurvivesAnOfflineSource()
        {
            // Two contexts for one company that differ only in financial year, database name and
            // year status.
            var source = new FakeConfigSource
            {
                Contexts = new[]
                {
                    new CompanyDatabaseContext { CompanyId = 1, GCompanyId = Guid.NewGuid(), CompanyName = "شرکت نمونه", FinancialYear = 1402, DatabaseName = "Co1402", YearStatus = "0" },
                    new CompanyDatabaseContext { CompanyId = 1, GCompanyId = Guid.NewGuid(), CompanyName = "شرکت نمونه", FinancialYear = 1403, DatabaseName = "Co1403", YearStatus = "1" }
                }
            };
            var store = new FakeContextStore();
            // Even with a one-second interval and a 1.5-second wait, exactly one Synchronize call
            // is expected.
            using (var sync = new ContextSynchronizer(source, store, TimeSpan.FromSeconds(1)))
            {
                sync.Start();
                Thread.Sleep(1500);
            }
            Assert.Single(store.Calls);
            // Assert.Same shows the source's list reaches the store as the same reference, without
            // copying or filtering.
            Assert.Same(source.Contexts, store.Calls[0]);

            var offline = new FakeContextStore();
            // With the source throwing, neither Start nor Dispose may throw, and the store is
            // never called.
            using (var sync = new ContextSynchronizer(new FakeConfigSource { Throw = true }, offline, TimeSpan.FromMinutes(5)))
                sync.Start();
            Assert.Empty(offline.Calls);
        }
    }

    public class HybridAiProviderTests
    {
        /// <summary>
        /// Serves the queued replies on 127.0.0.1 and counts the requests it received.
        /// </summary>
        private sealed class Gateway : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            /// <summary>
            /// Status and body pairs, used one per request in arrival order. When the queue is
            /// empty the listener answers 500 with an empty JSON object.
            /// </summary>
            public readonly ConcurrentQueue<Tuple<int, string>> Replies = new ConcurrentQueue<Tuple<int, string>>();
            /// <summary>
            /// Every request body in arrival order, so tests can count calls and inspect the first
            /// payload.
            /// </summary>
            public readonly ConcurrentQueue<string> Bodies = new ConcurrentQueue<string>();
            public readonly string Url;

            public Gateway()
            {
                // Binding a TcpListener to port 0 lets the OS choose a free port. The port is
                // released straight away so that HttpListener can register it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // HttpListener prefixes must end with a slash.
                Url = "http://127.0.0.1:" + port + "/ai/";
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // Serve runs on a pool thread for as long as the listener is open.
                Task.Run(() => Serve());
            }

            private void Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once Dispose closes the listener, which ends the loop.
                    try { context = _listener.GetContext(); } catch { return; }
                    // The body is read before a reply is chosen, so every request is recorded,
                    // including ones answered with an error.
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) Bodies.Enqueue(reader.ReadToEnd());
                    Tuple<int, string> reply;
                    if (!Replies.TryDequeue(out reply)) reply = Tuple.Create(500, "{}");
                    var bytes = Encoding.UTF8.GetBytes(reply.Item2);
                    context.Response.StatusCode = reply.Item1;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }

            public void Dispose() { _listener.Close(); }
        }

        /// <summary>
        /// Sets TORREVAN_AGENT_AI_ENDPOINT for the whole process and sends one request through a
        /// new provider. The previous value is restored in finally, so later tests see the original
        /// setting. Passing null removes the variable, and a maxOutput of 0 is passed through as
        /// is.
        /// </summary>
        private static AiResponse Ask(string endpoint, bool allow, int maxOutput = 0)
        {
            var before = Environment.GetEnvironmentVariable("TORREVAN_AGENT_AI_ENDPOINT");
            Environment.SetEnvironmentVariable("TORREVAN_AGENT_AI_ENDPOINT", endpoint);
            try
            {
                var request = new AiRequest { AgentCode = "AI.EXECUTIVE.BRIEF", Prompt = "خلاصه وضعیت نقدینگی", AllowExternalProvider = allow, MaxOutputCharacters = maxOutput };
                var task = new HybridAiProvider().GenerateAsync(request, CancellationToken.None);
                // Wait returns false on timeout, which fails the test instead of blocking on
                // Result.
                Assert.True(task.Wait(TimeSpan.FromSeconds(30)));
                return task.Result;
            }
            finally { Environment.SetEnvironmentVariable("TORREVAN_AGENT_AI_ENDPOINT", before); }
        }

        [Fact]
        public void Provider_CallsTheGatewayOnlyWhenAllowedAndConfigured_AndFallsBackLocally()
        {
            using (var gateway = new Gateway())
            {
                // One call is refused by the request flag and one has no endpoint. Both must
                // answer locally without sending anything to the gateway.
                var denied = Ask(gateway.Url, false);
                var unset = Ask(null, true);
                Assert.Empty(gateway.Bodies);
                Assert.All(new[] { denied, unset }, r => { Assert.False(r.Success); Assert.Equal("LocalEvidence", r.ProviderName); Assert.Null(r.Text); });

                // Each of the three JSON keys is accepted as the field carrying the answer text.
                foreach (var key in new[] { "text", "content", "answer" })
                {
                    gateway.Replies.Enqueue(Tuple.Create(200, "{\"" + key + "\":\"نقدینگی کافی است\",\"model\":\"m1\"}"));
                    // A limit of 7 characters cuts the reply to its first seven characters, which
                    // make up its first word.
                    var answer = Ask(gateway.Url, true, 7);
                    Assert.True(answer.Success, key);
                    Assert.True(answer.UsedExternalProvider);
                    Assert.Equal("نقدینگی", answer.Text);
                    Assert.Equal("m1", answer.Model);
                }
                // The first request body carries the agent code.
                Assert.Contains("AI.EXECUTIVE.BRIEF", gateway.Bodies.First());

                // A 503 must be reported as a gateway failure even though its body has a usable
                // text field.
                gateway.Replies.Enqueue(Tuple.Create(503, "{\"text\":\"ignored\"}"));
                var failed = Ask(gateway.Url, true);
                Assert.False(failed.Success);
                Assert.Equal("LocalFallback", failed.ProviderName);
                Assert.Equal("Gateway HTTP 503", failed.Error);
                // Four requests in all, three successes and the 503; the two refused calls sent
                // nothing.
                Assert.Equal(4, gateway.Bodies.Count);
            }
        }
    }
}
