/*
 * Static entry points a host application calls to open agent forms and query agent data. Almost
 * every method first calls AgentUiBootstrap.Configure with the arguments it was given, overwriting
 * the shared static settings, and then builds repositories or forms that read those settings. The
 * Show methods open a modal dialog and dispose it when it closes. The methods that take a company
 * id turn Guid.Empty into a null company.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Torrevan.Agent.Core.AI;
using Torrevan.Agent.Model.Admin;
using Torrevan.Agent.Win.Forms;
using Torrevan.Agent.Win.Infrastructure;

namespace Torrevan.Agent.Win.Integration
{
    public static class AgentModule
    {
        /// <summary>
        /// The stored factory persists across the Configure calls made by this class, since none of
        /// them touch it. Set it once before any interactive runtime is created.
        /// </summary>
        public static void ConfigureInteractiveAiProvider(Func<IAiProvider> aiProviderFactory)
        {
            AgentUiBootstrap.ConfigureAiProvider(aiProviderFactory);
        }

        /// <summary>
        /// This overload clears a config database name set earlier, so later config lookups fall
        /// back to appSettings until a two-argument overload runs again.
        /// </summary>
        public static Form CreateAgentCenter(string agentDatabaseConnectionString)
        {
            AgentUiBootstrap.Configure(agentDatabaseConnectionString);
            return new frmAgentCenter();
        }

        public static Form CreateAgentCenter(
            string agentDatabaseConnectionString,
            string configDatabaseName)
        {
            AgentUiBootstrap.Configure(
                agentDatabaseConnectionString,
                configDatabaseName);

            return new frmAgentCenter();
        }

        /// <summary>
        /// The using block disposes the form after ShowDialog returns. With no owner, the dialog is
        /// shown without an explicit owner window.
        /// </summary>
        public static void ShowAgentCenter(
            string agentDatabaseConnectionString,
            IWin32Window owner = null)
        {
            using (Form form = CreateAgentCenter(agentDatabaseConnectionString))
            {
                if (owner == null)
                    form.ShowDialog();
                else
                    form.ShowDialog(owner);
            }
        }

        public static void ShowAgentCenter(
            string agentDatabaseConnectionString,
            string configDatabaseName,
            IWin32Window owner = null)
        {
            using (Form form = CreateAgentCenter(
                agentDatabaseConnectionString,
                configDatabaseName))
            {
                if (owner == null)
                    form.ShowDialog();
                else
                    form.ShowDialog(owner);
            }
        }

        /// <summary>
        /// ToList runs the query before returning, so the caller gets a snapshot. The result is
        /// typed as object but is always a BindingList of assignment items, which suits data
        /// binding.
        /// </summary>
        public static object GetUserAgentAssignments(
            string agentDatabaseConnectionString,
            Guid guCode)
        {
            AgentUiBootstrap.Configure(agentDatabaseConnectionString);

            List<AgentUserAssignmentItem> rows =
                AgentUiBootstrap
                    .CreateUserAssignmentRepository()
                    .GetAssignedAgents(guCode)
                    .ToList();

            return new BindingList<AgentUserAssignmentItem>(rows);
        }

        public static void ShowUserAgentAssignmentPicker(
            string agentDatabaseConnectionString,
            Guid guCode,
            IWin32Window owner = null)
        {
            // Configure goes through the single-argument overload, so any config database name
            // stored earlier is cleared.
            AgentUiBootstrap.Configure(agentDatabaseConnectionString);

            using (frmUserAgentPicker form =
                new frmUserAgentPicker(
                    AgentUiBootstrap.CreateUserAssignmentRepository(),
                    guCode))
            {
                if (owner == null)
                    form.ShowDialog();
                else
                    form.ShowDialog(owner);
            }
        }

        /// <summary>
        /// Configures the agent connection, then removes the assignment for this user and agent
        /// code directly, without showing a form.
        /// </summary>
        public static void RemoveUserAgentAssignment(
            string agentDatabaseConnectionString,
            Guid guCode,
            string agentCode)
        {
            AgentUiBootstrap.Configure(agentDatabaseConnectionString);

            AgentUiBootstrap
                .CreateUserAssignmentRepository()
                .RemoveAgent(
                    guCode,
                    agentCode);
        }

        /// <summary>
        /// The assignment is looked up before any form is created. The same repository instance is
        /// then handed to the settings form along with the found assignment.
        /// </summary>
        public static void ShowUserAgentAssignmentSettings(
            string agentDatabaseConnectionString,
            Guid guCode,
            string agentCode,
            IWin32Window owner = null)
        {
            AgentUiBootstrap.Configure(agentDatabaseConnectionString);

            var repository =
                AgentUiBootstrap
                    .CreateUserAssignmentRepository();

            AgentUserAssignmentItem assignment =
                repository.GetAssignment(
                    guCode,
                    agentCode);

            // A missing assignment throws InvalidOperationException instead of opening the form
            // with no data.
            if (assignment == null)
            {
                throw new InvalidOperationException(
                    "تخصیص ایجنت برای این کاربر پیدا نشد.");
            }

            using (frmUserAgentSettings form =
                new frmUserAgentSettings(
                    repository,
                    guCode,
                    assignment))
            {
                if (owner == null)
                    form.ShowDialog();
                else
                    form.ShowDialog(owner);
            }
        }

        /// <summary>
        /// Both values are configured because the admin check also needs the config database. A
        /// null or blank name falls back to appSettings, and throws if that is missing too.
        /// </summary>
        public static bool IsAdminUser(
            string agentDatabaseConnectionString,
            string configDatabaseName,
            Guid guCode)
        {
            AgentUiBootstrap.Configure(
                agentDatabaseConnectionString,
                configDatabaseName);

            return AgentUiBootstrap.IsAdminUser(guCode);
        }

        public static int GetUnreadNotificationCount(
            string agentDatabaseConnectionString,
            string configDatabaseName,
            Guid guCode,
            Guid gCompanyId,
            int financialYear,
            string databaseName)
        {
            AgentUiBootstrap.Configure(
                agentDatabaseConnectionString,
                configDatabaseName);

            // Guid.Empty means no company, for example gCompanyId = Guid.Empty reaches
            // GetUnreadCount as null, while any other id is passed through unchanged.
            return AgentUiBootstrap
                .CreateNotificationRepository()
                .GetUnreadCount(
                    guCode,
                    gCompanyId == Guid.Empty
                        ? (Guid?)null
                        : gCompanyId,
                    financialYear,
                    databaseName);
        }

        /// <summary>
        /// Configure runs before the form is built, so anything the form resolves through
        /// AgentUiBootstrap sees these settings. The form itself receives only the user and company
        /// context values.
        /// </summary>
        public static void ShowNotificationCenter(
            string agentDatabaseConnectionString,
            string configDatabaseName,
            Guid guCode,
            Guid gCompanyId,
            int financialYear,
            string databaseName,
            IWin32Window owner = null)
        {
            AgentUiBootstrap.Configure(
                agentDatabaseConnectionString,
                configDatabaseName);

            using (var form =
                new frmAgentNotificationCenter(
                    guCode,
                    gCompanyId == Guid.Empty
                        ? (Guid?)null
                        : gCompanyId,
                    financialYear,
                    databaseName))
            {
                if (owner == null)
                    form.ShowDialog();
                else
                    form.ShowDialog(owner);
            }
        }

        /// <summary>
        /// The same sequence as ShowNotificationCenter. The AI provider factory is not set here and
        /// must come from ConfigureInteractiveAiProvider.
        /// </summary>
        public static void ShowAiAssistant(
            string agentDatabaseConnectionString,
            string configDatabaseName,
            Guid guCode,
            Guid gCompanyId,
            int financialYear,
            string databaseName,
            IWin32Window owner = null)
        {
            AgentUiBootstrap.Configure(
                agentDatabaseConnectionString,
                configDatabaseName);

            using (var form =
                new frmTorrevanAiAssistant(
                    guCode,
                    gCompanyId == Guid.Empty
                        ? (Guid?)null
                        : gCompanyId,
                    financialYear,
                    databaseName))
            {
                if (owner == null)
                    form.ShowDialog();
                else
                    form.ShowDialog(owner);
            }
        }
    }
}
