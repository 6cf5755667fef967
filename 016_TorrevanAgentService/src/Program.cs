/*
 * Entry point that chooses how the agent host runs. Under the service control manager it hands an
 * AgentWindowsService to ServiceBase.Run. From an interactive session with --console it runs the
 * host in a console window until ENTER is pressed. Otherwise it only shows an informational
 * message box and exits.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace Torrevan.Agent.Service
{
    internal static class Program
    {
        private const string ConsoleSwitch="--console";
        [STAThread]
        private static void Main(string[] args)
        {
            // UserInteractive is false when the process runs as a service, so this is the branch
            // the service control manager takes.
            if(!Environment.UserInteractive)
            {
                ServiceBase.Run(new AgentWindowsService());
                return;
            }
            if(HasSwitch(args,ConsoleSwitch))
            {
                RunConsoleMode();
            }
            else
            {
                MessageBox.Show(
                    "Torrevan Agent Service یک سرویس ویندوزی است و نباید مستقیماً اجرا شود.\r\n\r\nبرای نصب، تعمیر، شروع یا توقف سرویس، برنامه Torrevan.Agent.ServiceManager.exe را اجرا کنید.",
                    "Torrevan Agent Service",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Exact, case-insensitive match: "--CONSOLE" counts but "--console=1" does not; null args
        /// means no switch.
        /// </summary>
        private static bool HasSwitch(string[] args,string value)
        {
            if(args==null)return false;
            for(var i=0;i<args.Length;i++)
            {
                if(string.Equals(args[i],value,StringComparison.OrdinalIgnoreCase))return true;
            }
            return false;
        }
        private static void RunConsoleMode()
        {
            // A Windows Forms process starts without a console, so one is allocated. The standard
            // streams are then reopened and bound to Console so output and ReadLine use the new
            // window, with AutoFlush writing each line at once and error output sharing the same
            // writer. A failure while rebinding is ignored, and the host still runs.
            NativeMethods.AllocConsole();
            try
            {
                var stdOut=new StreamWriter(Console.OpenStandardOutput()){AutoFlush=true};
                var stdIn=new StreamReader(Console.OpenStandardInput());
                Console.SetOut(stdOut);
                Console.SetError(stdOut);
                Console.SetIn(stdIn);
            }
            catch
            {
            }
            try
            {
                using(var host=new AgentServiceHost())
                {
                    host.Start();
                    Console.WriteLine("Torrevan Agent Service is running in developer console mode.");
                    Console.WriteLine("Press ENTER to stop.");
                    Console.ReadLine();
                    // The Dispose at the end of the using block then finds the host already
                    // stopped and does nothing; FreeConsole runs even when Start throws.
                    host.Stop();
                }
            }
            finally
            {
                NativeMethods.FreeConsole();
            }
        }

        private static class NativeMethods
        {
            [DllImport("kernel32.dll",SetLastError=true)]
            internal static extern bool AllocConsole();

            [DllImport("kernel32.dll",SetLastError=true)]
            internal static extern bool FreeConsole();
        }
    }
    /// <summary>
    /// ServiceName identifies the service to the service control manager; AutoLog makes ServiceBase
    /// write start and stop entries to the Application event log.
    /// </summary>
    public sealed class AgentWindowsService:ServiceBase
    {
        private AgentServiceHost _host;
        public AgentWindowsService()
        {
            ServiceName="TorrevanAgentService";
            CanStop=true;
            CanPauseAndContinue=false;
            AutoLog=true;
        }
        /// <summary>
        /// A new host is built for each start; a start failure is logged and rethrown so
        /// ServiceBase reports the start as failed.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            _host=new AgentServiceHost();
            try
            {
                _host.Start();
            }
            catch(Exception ex)
            {
                Infrastructure.ServiceDiagnostics.Error("Torrevan Agent Service failed to start.",ex);
                throw;
            }
        }
        protected override void OnStop()
        {
            // Covers a stop request when no host exists.
            if(_host==null)return;
            _host.Stop();
            _host.Dispose();
            _host=null;
        }
    }
}
