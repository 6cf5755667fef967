/*
 * A chat-style form that sends free-text questions to an interactive query service, limited to one
 * user code, optional company, financial year and database, and shows the exchange in a read-only
 * transcript. A question typed and sent with the button or Ctrl+Enter, or chosen from a suggestion
 * button, goes through AskAsync. AskAsync echoes the question, disables input with SetBusy, sends
 * the request with a fresh cancellation token, turns the result into text with BuildCustomerAnswer
 * and sets a status line. BuildCustomerAnswer returns fixed messages for refused, unrecognized and
 * failed queries and uses an external narrative when one was produced. Otherwise it renders up to
 * twelve evidence items, naming each through ResolveMetricCaption. Closing the form cancels the
 * last token.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Torrevan.Agent.Data.Interactive;
using Torrevan.Agent.Model.Interactive;
using Torrevan.Agent.Win.Infrastructure;

namespace Torrevan.Agent.Win.Forms
{
public sealed class frmTorrevanAiAssistant : frmAgentBase
{
    /// <summary>
    /// Created once per form; its QueryService answers every question.
    /// </summary>
    private readonly InteractiveRuntime _runtime;
    private readonly Guid _guCode;
    private readonly Guid? _gCompanyId;
    private readonly int _financialYear;
    private readonly string _databaseName;

    private readonly RichTextBox txtConversation;
    private readonly TextBox txtQuestion;
    private readonly Button btnAsk;
    private readonly FlowLayoutPanel pnlSuggestions;
    /// <summary>
    /// Replaced on each question and cancelled in OnFormClosed, so only the most recent request's
    /// token is cancelled.
    /// </summary>
    private CancellationTokenSource _cts;

    public frmTorrevanAiAssistant(Guid guCode, Guid? gCompanyId, int financialYear, string databaseName)
    {
        if (guCode == Guid.Empty) throw new ArgumentException("GuCode is required.", nameof(guCode));
        if (financialYear <= 0) throw new ArgumentOutOfRangeException(nameof(financialYear));
        if (string.IsNullOrWhiteSpace(databaseName)) throw new ArgumentException("Database name is required.", nameof(databaseName));

        _runtime = AgentUiBootstrap.CreateInteractiveRuntime();
        _guCode = guCode;
        _gCompanyId = gCompanyId;
        _financialYear = financialYear;
        _databaseName = databaseName.Trim();

        Text = "دستیار هوشمند باتیز";
        Width = 980;
        Height = 700;
        btnNew.Visible = false;
        btnEdit.Visible = false;
        btnSave.Visible = false;
        btnDelete.Visible = false;
        sepEdit.Visible = false;
        // The refresh button is repurposed: OnRefreshClick clears the transcript instead of
        // reloading data.
        btnRefresh.Text = "پاک کردن گفتگو";

        var pnlInput = new Panel { Dock = DockStyle.Bottom, Height = 80, Padding = new Padding(6) };
        btnAsk = new Button { Text = "پرسیدن", Dock = DockStyle.Left, Width = 100 };
        // AskAsync catches exceptions from the query itself, so nothing from the service escapes
        // this async handler.
        btnAsk.Click += async (s, e) => await AskAsync();
        txtQuestion = new TextBox
        {
            Dock = DockStyle.Fill,
            Multiline = true,
            RightToLeft = RightToLeft.Yes,
            ScrollBars = ScrollBars.Vertical
        };
        txtQuestion.KeyDown += async (s, e) =>
        {
            // Plain Enter still adds a line to the multiline box; Ctrl+Enter submits, and
            // SuppressKeyPress keeps it from inserting a newline.
            if (e.KeyCode == Keys.Return && e.Control)
            {
                e.SuppressKeyPress = true;
                await AskAsync();
            }
        };
        // The fill-docked text box is added before the left-docked button so the button takes its
        // width first.
        pnlInput.Controls.Add(txtQuestion);
        pnlInput.Controls.Add(btnAsk);

        pnlSuggestions = new FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            Height = 74,
            FlowDirection = FlowDirection.RightToLeft,
            WrapContents = true,
            Padding = new Padding(4),
            AutoScroll = true
        };
        // Each suggestion fills the question box and submits at once.
        AddSuggestion("موجودی نقد فعلی چقدر است؟");
        AddSuggestion("پرداخت‌های قطعی ۳۰ روز آینده چقدر است؟");
        AddSuggestion("دریافت‌های قطعی ۳۰ روز آینده چقدر است؟");
        AddSuggestion("پنج موضوعی که مدیر باید امروز بررسی کند چیست؟");
        AddSuggestion("چه اتفاق غیرعادی در اطلاعات شرکت مشاهده می‌کنی؟");
        AddSuggestion("یک گزارش مدیریتی یک‌صفحه‌ای تهیه کن.");

        txtConversation = new RichTextBox
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            RightToLeft = RightToLeft.Yes,
            BorderStyle = BorderStyle.FixedSingle,
            DetectUrls = false,
            BackColor = System.Drawing.Color.White,
            Font = new System.Drawing.Font("Tahoma", 10)
        };

        // Added first so it fills the area left by the input panel and the suggestions strip.
        pnlBody.Controls.Add(txtConversation);
        pnlBody.Controls.Add(pnlInput);
        pnlBody.Controls.Add(pnlSuggestions);

        AppendSystemMessage("دستیار هوشمند باتیز آماده است. سؤال خود را درباره اطلاعات همین شرکت و سال مالی بپرسید.");
        SetStatus($"سال مالی {_financialYear} | پایگاه داده {_databaseName} | حالت Evidence محلی");
    }

    protected override void OnRefreshClick(object sender, EventArgs e)
    {
        txtConversation.Clear();
        AppendSystemMessage("گفتگو پاک شد. سؤال جدید خود را وارد کنید.");
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // Cancels an in-flight query; AskAsync then checks IsDisposed before touching controls.
        if (_cts != null) _cts.Cancel();
        base.OnFormClosed(e);
    }

    private void AddSuggestion(string question)
    {
        var button = new Button
        {
            Text = question,
            AutoSize = true,
            Height = 28,
            Margin = new Padding(3)
        };
        button.Click += async (s, e) =>
        {
            txtQuestion.Text = question;
            await AskAsync();
        };
        pnlSuggestions.Controls.Add(button);
    }

    private async Task AskAsync()
    {
        // A whitespace-only question is treated as empty and only shows an information message.
        string question = (txtQuestion.Text ?? string.Empty).Trim();
        if (question.Length == 0)
        {
            MessageBox.Show("سؤال خود را وارد کنید.", "باتیز", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // The question is echoed and the box cleared before the await, so the text is gone from
        // the input even if the query fails.
        AppendUserMessage(question);
        txtQuestion.Clear();
        SetBusy(true);

        try
        {
            _cts = new CancellationTokenSource();
            // AllowExternalNarrative lets the service answer with provider text, which
            // BuildCustomerAnswer returns unchanged.
            InteractiveQueryResult result = await _runtime.QueryService.AskAsync(new InteractiveQuestionRequest
            {
                GuCode = _guCode,
                GCompanyId = _gCompanyId,
                FinancialYear = _financialYear,
                DatabaseName = _databaseName,
                QuestionText = question,
                Locale = "fa-IR",
                AllowExternalNarrative = true
            }, _cts.Token);

            AppendAssistantMessage(BuildCustomerAnswer(result));

            // Success reports the evidence count and duration, Partial a fixed note, and every
            // other status its title from GetStatusTitle.
            if (result.Status == InteractiveQueryStatus.Success)
                SetStatus($"پاسخ بر اساس {result.Evidence?.Count ?? 0} Evidence معتبر | {result.DurationMs} ms");
            else if (result.Status == InteractiveQueryStatus.Partial)
                SetStatus("پاسخ جزئی است؛ بخشی از داده‌های موردنیاز هنوز در این نسخه متصل نشده است.");
            else
                SetStatus("وضعیت پاسخ: " + GetStatusTitle(result.Status));
        }
        catch (Exception ex)
        {
            // Any exception is shown as a message rather than propagated to the event handler,
            // unless the form has already been closed and disposed.
            if (IsDisposed) return;
            AppendAssistantMessage("در پردازش سؤال خطایی رخ داد: " + ex.Message);
            SetStatus("خطا در پردازش سؤال");
        }
        finally
        {
            // Once the form is disposed its controls can no longer be re-enabled, so SetBusy is
            // skipped.
            if (!IsDisposed) SetBusy(false);
        }
    }

    /// <summary>
    /// Checks run in order: null result, then the three fixed-message statuses, then external
    /// narrative, then evidence rendering with gap and empty fallbacks.
    /// </summary>
    internal string BuildCustomerAnswer(InteractiveQueryResult result)
    {
        if (result == null) return "پاسخی دریافت نشد.";
        if (result.Status == InteractiveQueryStatus.Unauthorized)
            return "شما برای مشاهده اطلاعات این حوزه در شرکت و سال مالی جاری دسترسی لازم را ندارید.";
        if (result.Status == InteractiveQueryStatus.Unrecognized)
            return "منظور سؤال را با اطمینان کافی تشخیص ندادم. لطفاً سؤال را کمی دقیق‌تر بیان کنید.";
        if (result.Status == InteractiveQueryStatus.Failed)
            return "در پردازش سؤال خطایی رخ داد. لطفاً دوباره تلاش کنید.";

        // A non-blank external answer replaces evidence rendering entirely.
        if (result.UsedExternalProvider && !string.IsNullOrWhiteSpace(result.AnswerText))
            return result.AnswerText.Trim();

        var sb = new System.Text.StringBuilder();
        // Null evidence becomes an empty array so the loop and later length checks need no null
        // test.
        InteractiveEvidenceItem[] evidence = result.Evidence == null
            ? new InteractiveEvidenceItem[0]
            : result.Evidence.ToArray();

        // Only the first 12 items are rendered; a numeric value is formatted N0, so 1234567.8
        // becomes 1,234,568 under a culture that groups with commas.
        foreach (InteractiveEvidenceItem item in evidence.Take(12))
        {
            string caption = ResolveMetricCaption(result, item);
            if (item.NumericValue.HasValue)
            {
                sb.Append(caption)
                    .Append(": ")
                    .Append(item.NumericValue.Value.ToString("N0"));
                if (!string.IsNullOrWhiteSpace(item.Unit))
                    sb.Append(' ').Append(item.Unit);
                sb.AppendLine();
            }

            // Text with a numeric value goes on its own line unless LooksTechnical flags it; text
            // without a number gets the caption prefix instead.
            if (!string.IsNullOrWhiteSpace(item.TextValue))
            {
                string text = item.TextValue.Trim();
                if (item.NumericValue.HasValue)
                {
                    if (!LooksTechnical(text))
                        sb.AppendLine(text);
                }
                else
                {
                    sb.Append(caption).Append(": ").AppendLine(text);
                }
            }
        }

        // The plain answer text is used only when no evidence line was produced and no gaps were
        // reported.
        if (sb.Length == 0 && !string.IsNullOrWhiteSpace(result.AnswerText)
            && (result.Gaps == null || result.Gaps.Count == 0))
            sb.Append(result.AnswerText.Trim());

        // Gaps add a fixed notice, separated by a line break when evidence lines come before it.
        if (result.Gaps != null && result.Gaps.Count > 0)
        {
            if (sb.Length > 0) sb.AppendLine();
            sb.Append("بخشی از اطلاعات لازم برای پاسخ کامل به این سؤال هنوز در نسخه فعلی دستیار باتیز متصل نشده است.");
        }

        if (sb.Length == 0)
            sb.Append("در اطلاعات قابل دسترس برای این سؤال، نتیجه‌ای پیدا نشد.");

        // Trim drops the trailing newline left by the last AppendLine.
        return sb.ToString().Trim();
    }

    /// <summary>
    /// Caption order: entity name, the fixed code table, a plan definition name, the route intent
    /// name, then a generic word.
    /// </summary>
    private static string ResolveMetricCaption(InteractiveQueryResult result, InteractiveEvidenceItem item)
    {
        if (item == null) return "نتیجه";
        if (!string.IsNullOrWhiteSpace(item.EntityName))
            return item.EntityName;

        // Trimmed and upper-cased, so the switch matches codes regardless of case or surrounding
        // spaces.
        string metric = (item.MetricCode ?? string.Empty).Trim().ToUpperInvariant();
        switch (metric)
        {
            case "TREASURY.CASH.CURRENT": return "موجودی نقد و بانک";
            case "TREASURY.PAYMENTS.COMMITTED_30D": return "پرداخت‌های قطعی ۳۰ روز آینده";
            case "TREASURY.RECEIPTS.COMMITTED_30D": return "دریافت‌های قطعی ۳۰ روز آینده";
            case "TREASURY.CASH_GAP.30D.RESULT": return "شکاف نقدینگی ۳۰ روز آینده";
            case "TREASURY.PAYMENTS.UPCOMING": return "پرداخت پیش‌رو";
            case "RECEIVABLE.OVERDUE.BY_CUSTOMER": return "مطالبات سررسید گذشته";
            case "ALL.ACTIVE.FINDINGS": return "هشدارهای فعال";
            case "KPI.CRITICAL": return "شاخص‌های بحرانی";
        }

        if (result != null && result.Plan != null && result.Plan.Metrics != null)
        {
            // Matching is case-insensitive, so an item code "treasury.cash.current" finds a plan
            // entry "TREASURY.CASH.CURRENT".
            MetricRequirement req = result.Plan.Metrics.FirstOrDefault(x => string.Equals(x.MetricCode, item.MetricCode, StringComparison.OrdinalIgnoreCase));
            if (req != null && req.Definition != null
                && !string.IsNullOrWhiteSpace(req.Definition.MetricName)
                && req.Definition.MetricName.IndexOf('.') < 0)
            {
                return req.Definition.MetricName;
            }
        }

        // The intent name is used only when there is exactly one evidence item, so several items
        // never share one caption.
        if (result != null && result.Route != null && !string.IsNullOrWhiteSpace(result.Route.IntentName)
            && result.Evidence != null && result.Evidence.Count == 1)
        {
            // Trailing Persian and Latin question marks are removed so the intent reads as a
            // label.
            return result.Route.IntentName.Trim().TrimEnd('؟', '?');
        }

        return "نتیجه";
    }

    /// <summary>
    /// Case-insensitive substring test; "value from metric table" contains "Metric", so it returns
    /// true and the line is hidden.
    /// </summary>
    internal static bool LooksTechnical(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return false;
        return text.IndexOf("Provider", StringComparison.OrdinalIgnoreCase) >= 0
            || text.IndexOf("Evidence", StringComparison.OrdinalIgnoreCase) >= 0
            || text.IndexOf("Metric", StringComparison.OrdinalIgnoreCase) >= 0
            || text.IndexOf("Repository", StringComparison.OrdinalIgnoreCase) >= 0
            || text.IndexOf("TreasurySnapshot", StringComparison.OrdinalIgnoreCase) >= 0
            || text.IndexOf("CalculationEngine", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Disabling the suggestions panel disables every suggestion button, so no second question can
    /// start while one is awaited.
    /// </summary>
    private void SetBusy(bool busy)
    {
        btnAsk.Enabled = !busy;
        txtQuestion.Enabled = !busy;
        pnlSuggestions.Enabled = !busy;
        UseWaitCursor = busy;
    }

    private void AppendUserMessage(string text) => AppendConversation("شما", text);
    private void AppendAssistantMessage(string text) => AppendConversation("دستیار باتیز", text);
    private void AppendSystemMessage(string text) => AppendConversation("باتیز", text);

    /// <summary>
    /// Messages are separated by a blank line except before the first, and the caret is moved to
    /// the end so the newest message scrolls into view.
    /// </summary>
    private void AppendConversation(string sender, string text)
    {
        if (txtConversation.TextLength > 0)
            txtConversation.AppendText(Environment.NewLine + Environment.NewLine);
        txtConversation.AppendText(sender + ":" + Environment.NewLine);
        txtConversation.AppendText((text ?? string.Empty).Trim());
        txtConversation.SelectionStart = txtConversation.TextLength;
        txtConversation.ScrollToCaret();
    }

    /// <summary>
    /// Any status not listed falls back to its enum name.
    /// </summary>
    internal static string GetStatusTitle(InteractiveQueryStatus status)
    {
        switch (status)
        {
            case InteractiveQueryStatus.Success: return "موفق";
            case InteractiveQueryStatus.Partial: return "پاسخ جزئی";
            case InteractiveQueryStatus.CapabilityGap: return "اطلاعات لازم هنوز متصل نشده";
            case InteractiveQueryStatus.Unauthorized: return "عدم دسترسی";
            case InteractiveQueryStatus.Unrecognized: return "سؤال تشخیص داده نشد";
            case InteractiveQueryStatus.Failed: return "خطا";
            default: return status.ToString();
        }
    }
}
}
