/*
 * Tests the ribbon factory for agent groups on FormMain and the static agent runtime bridge type,
 * which is loaded by name from FormMain's assembly. Call invokes any method through reflection and
 * rethrows the inner exception with its stack, so Assert.Throws sees the real exception type. The
 * connection test swaps session globals and restores them. The configuration test runs the bridge
 * through BridgeProbe in a separate AppDomain whose configuration file names the connection string
 * and assembly path. Parallel runs are turned off because tests across these classes change shared
 * static session values.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using QuaraVo;
using Telerik.WinControls.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TotalSystem.Tests;

public sealed class TotalSystemTests
{
    /// <summary>
    /// Passing true makes GetType throw if the type is missing, instead of returning null.
    /// </summary>
    static readonly Type Bridge = typeof(FormMain).Assembly.GetType("QuaraVo.TorrevanAgentRuntimeBridge", true);

    internal static object Call(Type type, object target, string name, params object[] args)
    {
        // A single lookup covers public and non-public, static and instance methods; a null target
        // serves static ones.
        try { return type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance).Invoke(target, args); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
    }

    [Fact]
    public void AgentRibbonGroupHoldsOneImageButtonThatRaisesTheHandler()
    {
        int clicks = 0;
        // The last slot is an out parameter; reflection writes the created button back into
        // args[4].
        object[] args = { "دستیار هوشمند", "btnTorrevanAiAssistant", QuaraVo.Properties.Resources.Agn, (EventHandler)((s, e) => clicks++), null };
        var group = (RadRibbonBarGroup)Call(typeof(FormMain), null, "CreateAgentRibbonGroup", args);
        var button = (RadButtonElement)args[4];

        Assert.Equal("grpbtnTorrevanAiAssistant", group.Name);
        Assert.Equal("دستیار هوشمند", group.Text);
        Assert.Same(button, Assert.Single(group.Items));
        Assert.Equal("btnTorrevanAiAssistant", button.Name);
        // The button has no text; its caption lives in AccessibleName and in the group text.
        Assert.Equal("", button.Text);
        Assert.Equal("دستیار هوشمند", button.AccessibleName);
        Assert.NotNull(button.Image);
        button.PerformClick();
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void AgentConnectionSwapsTheCatalogOfTheCurrentOneAndConfigDatabaseComesFromTheSession()
    {
        var connection = CGolobalValue.sqlconectionString;
        var config = CGolobalValue.ConfigDataBase;
        try
        {
            CGolobalValue.sqlconectionString = "Data Source=srv1;Initial Catalog=Company1403;User ID=u1;Password=p1";
            // The result keeps the server and user of the session connection and replaces only the
            // catalog.
            var built = new SqlConnectionStringBuilder((string)Call(Bridge, null, "BuildAgentConnectionString"));
            Assert.Equal("srv1", built.DataSource);
            Assert.Equal("u1", built.UserID);
            Assert.Equal("TorrevanAgentDB", built.InitialCatalog);

            // A blank session connection string is refused.
            CGolobalValue.sqlconectionString = " ";
            Assert.Throws<InvalidOperationException>(() => Call(Bridge, null, "BuildAgentConnectionString"));

            // Spaces around the config database name are trimmed; a null name is refused.
            CGolobalValue.ConfigDataBase = "  ArgessConfig ";
            Assert.Equal("ArgessConfig", Call(Bridge, null, "ResolveConfigDatabaseName"));
            CGolobalValue.ConfigDataBase = null;
            Assert.Throws<InvalidOperationException>(() => Call(Bridge, null, "ResolveConfigDatabaseName"));

            // Without configuration, no agent assembly path can be resolved from the test
            // directory.
            Assert.Throws<FileNotFoundException>(() => Call(Bridge, null, "ResolveAgentAssemblyPath"));
        }
        finally
        {
            CGolobalValue.sqlconectionString = connection;
            CGolobalValue.ConfigDataBase = config;
        }
    }

    [Fact]
    public void ConfiguredAgentDllAndConnectionAreUsedAsConfigured()
    {
        var dir = Path.Combine(Path.GetTempPath(), "ts-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var dll = Path.Combine(dir, "Torrevan.Agent.Win.dll");
        var file = Path.Combine(dir, "bridge.config");
        File.WriteAllText(file, "<?xml version=\"1.0\"?><configuration>" +
            "<connectionStrings><add name=\"TorrevanAgentDb\" connectionString=\"Data Source=agentsrv;Initial Catalog=Agents\" /></connectionStrings>" +
            "<appSettings><add key=\"TorrevanAgentUiAssemblyPath\" value=\"" + dll + "\" /></appSettings></configuration>");
        // The separate domain gets its own ConfigurationFile, so the bridge reads these settings
        // without touching the test domain's configuration.
        var domain = AppDomain.CreateDomain("bridge", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = file });
        try
        {
            // The probe is created inside the new domain and returned as a proxy, so its calls run
            // there.
            var probe = (BridgeProbe)domain.CreateInstanceAndUnwrap(typeof(BridgeProbe).Assembly.FullName, typeof(BridgeProbe).FullName);
            Assert.Equal("Data Source=agentsrv;Initial Catalog=Agents", probe.Call("BuildAgentConnectionString"));
            // The configured path is returned only once the file exists; before that, the lookup
            // fails with FileNotFoundException.
            Assert.Equal(typeof(FileNotFoundException).FullName, probe.Call("ResolveAgentAssemblyPath"));
            File.WriteAllText(dll, "");
            Assert.Equal(dll, probe.Call("ResolveAgentAssemblyPath"));
        }
        finally
        {
            // The domain is unloaded first so that nothing in it still uses the directory when it
            // is deleted.
            AppDomain.Unload(domain);
            Directory.Delete(dir, true);
        }
    }
}

/// <summary>Calls the bridge inside a domain with its own configuration file.</summary>
public sealed class BridgeProbe : MarshalByRefObject
{
    public string Call(string name)
    {
        // Returning the exception's type name as a string lets the caller assert on failures
        // without the exception crossing the domain boundary.
        try { return (string)TotalSystemTests.Call(typeof(FormMain).Assembly.GetType("QuaraVo.TorrevanAgentRuntimeBridge", true), null, name); }
        catch (Exception e) { return e.GetType().FullName; }
    }
}
