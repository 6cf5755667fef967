/*
 * Builds the T-SQL script for migration 8 as one string. The script creates tables for a metric
 * registry, for question intents with their aliases and metric maps, for a numbered set of
 * acceptance questions, and for query, evidence and coverage-gap logs. It then fills the registry
 * tables with rows. The Sql getter writes the fixed DDL text first. It then calls the Add helpers
 * in a set order: intents, metrics, intent-metric maps, aliases and acceptance questions, so each
 * foreign key finds its parent row already inserted. Each helper call appends one guarded INSERT,
 * and all text passes through E or SqlN to become a SQL literal.
 */
namespace Torrevan.Agent.Migrations.Migrations
{
/// <summary>
/// Gives the base class a version number, a display name and the script text. None of the three
/// reads a database or instance state, so every read returns the same values.
/// </summary>
public sealed class Migration008_AddInteractiveIntelligence : MigrationBase
{
public override int Version { get { return 8; } }
/// <summary>
/// Name is a fixed label and does not appear in the generated SQL text.
/// </summary>
public override string Name { get { return "Add Interactive AI metric registry, routing, evidence and coverage gaps"; } }
/// <summary>
/// The returned script has two parts: table and index DDL, then INSERTs that fill the tables. Order
/// matters in the second part. InteractiveIntentAlias, InteractiveIntentMetric and
/// InteractiveAcceptanceQuestion have foreign keys to InteractiveIntent, and
/// InteractiveIntentMetric also points at MetricDefinition. Intents and metrics must therefore be
/// appended before maps, aliases and acceptance rows. Moving a block earlier, or adding a map,
/// alias or question whose code has no parent row, makes that INSERT fail with a foreign-key error
/// at run time. The text contains no GO separators.
/// </summary>
public override string Sql
{
// Each read creates a new StringBuilder and builds the whole string again, and every read gives
// equal text. Each CREATE TABLE sits behind an OBJECT_ID(..., N'U') IS NULL test, and each index
// behind a lookup of its name in sys.indexes. A table or index that already exists is left exactly
// as it is, even if its columns or key differ from what this script would create. The CREATE
// statements target the [Agent] schema, which has to exist before the script runs, because no
// statement here creates it.
get
{
// Apart from the registry, the DDL creates three log tables whose GUID keys have no default, so
// whoever writes to them must supply the IDs. InteractiveQueryLog has a nullable IntentCode with
// no foreign key, so a question can be logged without a route. RouteConfidence is DECIMAL(9,6): at
// most three digits before the point and six after, so 0.875 is stored as 0.875000.
// InteractiveEvidenceLog rows must point at an existing query row. CoverageGap has no foreign keys
// at all, its GInteractiveQueryID may be NULL, and GapStatus defaults to 1.
var sb=new System.Text.StringBuilder();
sb.Append("\n"+
"IF OBJECT_ID(N'[Agent].[MetricDefinition]', N'U') IS NULL\n"+
"BEGIN\n"+
" CREATE TABLE [Agent].[MetricDefinition](\n"+
"  [MetricCode] VARCHAR(150) NOT NULL,\n"+
"  [MetricName] NVARCHAR(250) NOT NULL,\n"+
"  [CategoryCode] VARCHAR(50) NULL,\n"+
"  [Unit] NVARCHAR(50) NULL,\n"+
"  [ProviderKey] VARCHAR(100) NOT NULL,\n"+
"  [ProviderArgument] NVARCHAR(250) NULL,\n"+
"  [IsEnabled] BIT NOT NULL CONSTRAINT [DF_MetricDefinition_Enabled] DEFAULT(1),\n"+
"  [CreatedDate] DATETIME2(0) NOT NULL CONSTRAINT [DF_MetricDefinition_Created] DEFAULT(SYSUTCDATETIME()),\n"+
"  [ModifiedDate] DATETIME2(0) NULL,\n"+
"  CONSTRAINT [PK_MetricDefinition] PRIMARY KEY CLUSTERED([MetricCode])\n"+
" );\n"+
"END;\n"+
"IF OBJECT_ID(N'[Agent].[InteractiveIntent]', N'U') IS NULL\n"+
"BEGIN\n"+
" CREATE TABLE [Agent].[InteractiveIntent](\n"+
"  [IntentCode] VARCHAR(150) NOT NULL,[IntentName] NVARCHAR(300) NOT NULL,[CategoryCode] VARCHAR(50) NULL,\n"+
"  [QuestionClass] TINYINT NOT NULL,[EngineKey] VARCHAR(150) NULL,[IsEnabled] BIT NOT NULL CONSTRAINT [DF_InteractiveIntent_Enabled] DEFAULT(1),\n"+
"  [CreatedDate] DATETIME2(0) NOT NULL CONSTRAINT [DF_InteractiveIntent_Created] DEFAULT(SYSUTCDATETIME()),\n"+
"  CONSTRAINT [PK_InteractiveIntent] PRIMARY KEY CLUSTERED([IntentCode])\n"+
" );\n"+
"END;\n"+
"IF OBJECT_ID(N'[Agent].[InteractiveIntentAlias]', N'U') IS NULL\n"+
"BEGIN\n"+
" CREATE TABLE [Agent].[InteractiveIntentAlias](\n"+
"  [GIntentAliasID] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [DF_IntentAlias_ID] DEFAULT(NEWID()),\n"+
"  [IntentCode] VARCHAR(150) NOT NULL,[Locale] VARCHAR(10) NOT NULL,[AliasText] NVARCHAR(1000) NOT NULL,\n"+
"  [Priority] SMALLINT NOT NULL CONSTRAINT [DF_IntentAlias_Priority] DEFAULT(50),[SourceCode] VARCHAR(50) NULL,\n"+
"  [IsEnabled] BIT NOT NULL CONSTRAINT [DF_IntentAlias_Enabled] DEFAULT(1),\n"+
"  CONSTRAINT [PK_InteractiveIntentAlias] PRIMARY KEY CLUSTERED([GIntentAliasID]),\n"+
"  CONSTRAINT [FK_IntentAlias_Intent] FOREIGN KEY([IntentCode]) REFERENCES [Agent].[InteractiveIntent]([IntentCode])\n"+
" );\n"+
"END;\n"+
"IF NOT EXISTS(SELECT 1 FROM sys.indexes WHERE [object_id]=OBJECT_ID(N'[Agent].[InteractiveIntentAlias]') AND [name]=N'IX_IntentAlias_IntentLocale')\n"+
" CREATE NONCLUSTERED INDEX [IX_IntentAlias_IntentLocale] ON [Agent].[InteractiveIntentAlias]([IntentCode],[Locale],[IsEnabled]) INCLUDE([Priority],[SourceCode]);\n"+
"IF OBJECT_ID(N'[Agent].[InteractiveIntentMetric]', N'U') IS NULL\n"+
"BEGIN\n"+
" CREATE TABLE [Agent].[InteractiveIntentMetric](\n"+
"  [IntentCode] VARCHAR(150) NOT NULL,[MetricCode] VARCHAR(150) NOT NULL,[Ordinal] INT NOT NULL,[IsRequired] BIT NOT NULL CONSTRAINT [DF_IntentMetric_Required] DEFAULT(1),[RoleCode] VARCHAR(50) NULL,\n"+
"  CONSTRAINT [PK_InteractiveIntentMetric] PRIMARY KEY CLUSTERED([IntentCode],[MetricCode]),\n"+
"  CONSTRAINT [FK_IntentMetric_Intent] FOREIGN KEY([IntentCode]) REFERENCES [Agent].[InteractiveIntent]([IntentCode]),\n"+
"  CONSTRAINT [FK_IntentMetric_Metric] FOREIGN KEY([MetricCode]) REFERENCES [Agent].[MetricDefinition]([MetricCode])\n"+
" );\n"+
"END;\n"+
"IF OBJECT_ID(N'[Agent].[InteractiveAcceptanceQuestion]', N'U') IS NULL\n"+
"BEGIN\n"+
" CREATE TABLE [Agent].[InteractiveAcceptanceQuestion](\n"+
"  [QuestionNo] INT NOT NULL,[SectionName] NVARCHAR(150) NOT NULL,[LevelCode] VARCHAR(20) NOT NULL,[QuestionText] NVARCHAR(1000) NOT NULL,[IntentCode] VARCHAR(150) NOT NULL,\n"+
"  [IsEnabled] BIT NOT NULL CONSTRAINT [DF_AcceptanceQuestion_Enabled] DEFAULT(1),\n"+
"  CONSTRAINT [PK_InteractiveAcceptanceQuestion] PRIMARY KEY CLUSTERED([QuestionNo]),\n"+
"  CONSTRAINT [FK_AcceptanceQuestion_Intent] FOREIGN KEY([IntentCode]) REFERENCES [Agent].[InteractiveIntent]([IntentCode])\n"+
" );\n"+
"END;\n"+
"IF OBJECT_ID(N'[Agent].[InteractiveQueryLog]', N'U') IS NULL\n"+
"BEGIN\n"+
" CREATE TABLE [Agent].[InteractiveQueryLog](\n"+
"  [GInteractiveQueryID] UNIQUEIDENTIFIER NOT NULL,[GuCode] UNIQUEIDENTIFIER NOT NULL,[GCompanyID] UNIQUEIDENTIFIER NULL,[CompanyID] INT NULL,[FinancialYear] INT NOT NULL,[DatabaseName] SYSNAME NOT NULL,\n"+
"  [QuestionText] NVARCHAR(MAX) NOT NULL,[Locale] VARCHAR(10) NOT NULL,[IntentCode] VARCHAR(150) NULL,[RouteConfidence] DECIMAL(9,6) NULL,[QueryStatus] TINYINT NOT NULL,\n"+
"  [StartDate] DATETIME2(0) NOT NULL,[EndDate] DATETIME2(0) NULL,[DurationMs] BIGINT NULL,[AnswerText] NVARCHAR(MAX) NULL,[ErrorMessage] NVARCHAR(MAX) NULL,\n"+
"  CONSTRAINT [PK_InteractiveQueryLog] PRIMARY KEY CLUSTERED([GInteractiveQueryID])\n"+
" );\n"+
"END;\n"+
"IF NOT EXISTS(SELECT 1 FROM sys.indexes WHERE [object_id]=OBJECT_ID(N'[Agent].[InteractiveQueryLog]') AND [name]=N'IX_InteractiveQueryLog_Context')\n"+
" CREATE NONCLUSTERED INDEX [IX_InteractiveQueryLog_Context] ON [Agent].[InteractiveQueryLog]([GCompanyID],[FinancialYear],[StartDate] DESC) INCLUDE([GuCode],[IntentCode],[QueryStatus],[DurationMs]);\n"+
"IF OBJECT_ID(N'[Agent].[InteractiveEvidenceLog]', N'U') IS NULL\n"+
"BEGIN\n"+
" CREATE TABLE [Agent].[InteractiveEvidenceLog](\n"+
"  [GInteractiveEvidenceID] UNIQUEIDENTIFIER NOT NULL,[GInteractiveQueryID] UNIQUEIDENTIFIER NOT NULL,[EvidenceCode] VARCHAR(150) NOT NULL,[MetricCode] VARCHAR(150) NOT NULL,\n"+
"  [NumericValue] DECIMAL(38,8) NULL,[TextValue] NVARCHAR(MAX) NULL,[Unit] NVARCHAR(50) NULL,[Source] NVARCHAR(250) NULL,[EntityCode] NVARCHAR(200) NULL,[EntityName] NVARCHAR(300) NULL,[AsOfDate] DATETIME2(0) NOT NULL,\n"+
"  CONSTRAINT [PK_InteractiveEvidenceLog] PRIMARY KEY CLUSTERED([GInteractiveEvidenceID]),\n"+
"  CONSTRAINT [FK_InteractiveEvidence_Query] FOREIGN KEY([GInteractiveQueryID]) REFERENCES [Agent].[InteractiveQueryLog]([GInteractiveQueryID])\n"+
" );\n"+
"END;\n"+
"IF NOT EXISTS(SELECT 1 FROM sys.indexes WHERE [object_id]=OBJECT_ID(N'[Agent].[InteractiveEvidenceLog]') AND [name]=N'IX_InteractiveEvidence_Query')\n"+
" CREATE NONCLUSTERED INDEX [IX_InteractiveEvidence_Query] ON [Agent].[InteractiveEvidenceLog]([GInteractiveQueryID],[MetricCode]);\n"+
"IF OBJECT_ID(N'[Agent].[CoverageGap]', N'U') IS NULL\n"+
"BEGIN\n"+
" CREATE TABLE [Agent].[CoverageGap](\n"+
"  [GCoverageGapID] UNIQUEIDENTIFIER NOT NULL,[GInteractiveQueryID] UNIQUEIDENTIFIER NULL,[GuCode] UNIQUEIDENTIFIER NOT NULL,[GCompanyID] UNIQUEIDENTIFIER NULL,[FinancialYear] INT NOT NULL,[DatabaseName] SYSNAME NOT NULL,\n"+
"  [QuestionText] NVARCHAR(MAX) NOT NULL,[IntentCode] VARCHAR(150) NULL,[MetricCode] VARCHAR(150) NULL,[MissingCapability] NVARCHAR(500) NOT NULL,[CreatedDate] DATETIME2(0) NOT NULL,[GapStatus] TINYINT NOT NULL CONSTRAINT [DF_CoverageGap_Status] DEFAULT(1),[ResolvedDate] DATETIME2(0) NULL,[ResolutionNote] NVARCHAR(1000) NULL,\n"+
"  CONSTRAINT [PK_CoverageGap] PRIMARY KEY CLUSTERED([GCoverageGapID])\n"+
" );\n"+
"END;\n"+
"IF NOT EXISTS(SELECT 1 FROM sys.indexes WHERE [object_id]=OBJECT_ID(N'[Agent].[CoverageGap]') AND [name]=N'IX_CoverageGap_Open')\n"+
" CREATE NONCLUSTERED INDEX [IX_CoverageGap_Open] ON [Agent].[CoverageGap]([GapStatus],[MetricCode],[IntentCode],[CreatedDate] DESC) INCLUDE([GCompanyID],[FinancialYear],[GuCode]);\n");
// Intents
AddIntent(sb,"BREAK_EVEN.MONTHLY","نقطه سربه‌سر ماهانه چقدر است؟","ACCOUNTING",2,"CalculationEngine");
// Intent rows come first among the INSERTs because aliases, maps and acceptance rows all refer to
// them. The second argument becomes IntentName and is written as an N'...' literal, which keeps
// the Persian text intact in the NVARCHAR(300) column. Code, category and engine key go into
// VARCHAR columns as plain quoted literals. QuestionClass takes values from 1 to 4 in this list
// and lands in a TINYINT, so any value passed here has to stay within 0 to 255.
AddIntent(sb,"COST.ACTUAL_VS_STANDARD","بهای واقعی با بهای استاندارد چه اختلافی دارد؟","PRODUCTION",1,"CalculationEngine");
AddIntent(sb,"COST.COMPONENT.FABRIC","سهم پارچه از بهای تمام‌شده هر مدل چقدر است؟","PRODUCTION",1,"CalculationEngine");
AddIntent(sb,"COST.COMPONENT.PACKAGING","سهم بسته‌بندی چقدر است؟","PRODUCTION",1,"CalculationEngine");
AddIntent(sb,"COST.COMPONENT.SEWING","سهم دوخت چقدر است؟","PRODUCTION",1,"CalculationEngine");
AddIntent(sb,"COST.COMPONENT.WASHING","سهم شست‌وشو چقدر است؟","PRODUCTION",1,"CalculationEngine");
AddIntent(sb,"COST.FIXED_VARIABLE","هزینه ثابت و متغیر شرکت چقدر است؟","ACCOUNTING",2,"CalculationEngine");
AddIntent(sb,"COST.PRODUCT.ACTUAL","بهای تمام‌شده هر مدل شلوار چقدر است؟","PRODUCTION",1,"MetricEngine");
AddIntent(sb,"COST.PRODUCTION.TOTAL","بهای تمام‌شده کل تولید چقدر است؟","ACCOUNTING",1,"MetricEngine");
// EngineKey is a free VARCHAR(150) string with no lookup table behind it. This list uses single
// keys such as CalculationEngine, MetricEngine or AttributionEngine, and some later rows put two
// keys in one value. The migration stores whatever string is passed and does not check it.
AddIntent(sb,"COST.VARIANCE.CAUSE","علت اختلاف بهای واقعی و استاندارد چیست؟","PRODUCTION",1,"AttributionEngine");
AddIntent(sb,"COST.VARIANCE.TOP_PRODUCT","کدام مدل بیشترین انحراف هزینه را دارد؟","PRODUCTION",2,"CalculationEngine");
AddIntent(sb,"CUSTOMER.PROFIT.MARGIN","کدام مشتریان حاشیه سود بیشتری ایجاد می‌کنند؟","SALES",2,"CalculationEngine");
AddIntent(sb,"CUSTOMER.SALES.SHARE","کدام مشتریان سهم بیشتری از فروش دارند؟","SALES",2,"CalculationEngine");
// The INSERT guard tests only IntentCode. Where this intent already exists, editing its name,
// category, class or engine key here changes nothing in that database. Only a new code adds a row.
AddIntent(sb,"EXPENSE.ABNORMAL_INCREASE","کدام هزینه در حال افزایش غیرعادی است؟","MANAGEMENT",4,"AnomalyEngine");
AddIntent(sb,"EXPENSE.INCREASE.TOP","کدام هزینه‌ها بیشترین افزایش را داشته‌اند؟","ACCOUNTING",1,"CalculationEngine");
AddIntent(sb,"EXPENSE.TOTAL","مجموع هزینه‌های ماه جاری چقدر است؟","ACCOUNTING",1,"MetricEngine");
AddIntent(sb,"EXPENSE.VARIANCE","کدام هزینه‌ها از بودجه یا میانگین گذشته انحراف دارند؟","ACCOUNTING",1,"CalculationEngine");
AddIntent(sb,"FABRIC.DAYS_OF_SUPPLY","موجودی فعلی پارچه برای چند روز تولید کافی است؟","INVENTORY",1,"CalculationEngine");
AddIntent(sb,"INVENTORY.CAPITAL.LOCKED","کدام کالاها بیشترین سرمایه را در انبار قفل کرده‌اند؟","INVENTORY",1,"CalculationEngine");
// EvidencePlanner stands alone here. In later rows the same key appears combined with another
// engine in one value, so a reader of EngineKey has to handle both forms.
AddIntent(sb,"INVENTORY.CRITICAL","کدام کالاها موجودی بحرانی دارند؟","INVENTORY",1,"EvidencePlanner");
AddIntent(sb,"INVENTORY.DISCREPANCY","مغایرت‌های مهم موجودی کدام‌اند؟","INVENTORY",2,"CalculationEngine");
AddIntent(sb,"INVENTORY.EXCESS","کدام کالاها بیش از حد موردنیاز موجودی دارند؟","INVENTORY",1,"CalculationEngine");
AddIntent(sb,"INVENTORY.NO_MOVEMENT_90D","کدام کالاها در ۹۰ روز گذشته گردش نداشته‌اند؟","INVENTORY",1,"MetricEngine");
AddIntent(sb,"INVENTORY.SLOW_MOVING","کدام کالاها در سه ماه گذشته گردش پایینی داشته‌اند؟","INVENTORY",2,"MetricEngine");
// The three ForecastEngine intents in this list all carry QuestionClass 4, and this one is the
// only one of the three that uses ForecastEngine by itself rather than paired with
// EvidencePlanner.
AddIntent(sb,"INVENTORY.STOCKOUT.DATE","اگر روند مصرف فعلی ادامه پیدا کند، موجودی هر ماده چه زمانی تمام می‌شود؟","INVENTORY",4,"ForecastEngine");
AddIntent(sb,"INVENTORY.VALUE.FABRIC","ارزش موجودی پارچه چقدر است؟","INVENTORY",1,"MetricEngine");
AddIntent(sb,"INVENTORY.VALUE.TOTAL","ارزش کل موجودی انبار چقدر است؟","INVENTORY",1,"MetricEngine");
AddIntent(sb,"KPI.TREND.ANOMALY","کدام شاخص عملکردی برخلاف روند معمول حرکت کرده است؟","MANAGEMENT",4,"AnomalyEngine");
// EngineKey here holds two keys, AnomalyEngine and EvidencePlanner, joined by a semicolon inside
// one value. The table has a single EngineKey column, so a combination is encoded in the string
// and not as separate rows. The combined text must stay within 150 characters.
AddIntent(sb,"MANAGEMENT.ANOMALIES","چه اتفاق غیرعادی در اطلاعات شرکت مشاهده می‌کنی؟","MANAGEMENT",4,"AnomalyEngine;EvidencePlanner");
AddIntent(sb,"MANAGEMENT.NEXT_MONTH.FINANCIAL_PRESSURE","اگر روند فعلی ادامه پیدا کند، مهم‌ترین فشار مالی ماه آینده از کجا خواهد بود؟","MANAGEMENT",4,"ForecastEngine;EvidencePlanner");
// This is one of the longest intent names in the list. It still fits NVARCHAR(300) with room to
// spare, but a longer name would make this INSERT fail with a truncation error.
AddIntent(sb,"MANAGEMENT.ONE_PAGE_REPORT","یک گزارش مدیریتی یک‌صفحه‌ای از وضعیت مالی، تولید، فروش، انبار و نقدینگی شرکت تهیه کن.","MANAGEMENT",4,"EvidencePlanner;NarrativeEngine");
AddIntent(sb,"MANAGEMENT.TOP5.TODAY","پنج موضوعی که مدیر باید امروز بررسی کند چیست؟","MANAGEMENT",4,"EvidencePlanner;PriorityEngine");
AddIntent(sb,"MANAGEMENT.TOP_FINANCIAL_VARIANCE","مهم‌ترین انحراف مالی این ماه چیست؟","MANAGEMENT",4,"EvidencePlanner;RankingEngine");
AddIntent(sb,"MANAGEMENT.TOP_PRODUCTION_VARIANCE","مهم‌ترین انحراف تولیدی این ماه چیست؟","MANAGEMENT",4,"EvidencePlanner;RankingEngine");
AddIntent(sb,"MATERIAL.CONSUMPTION.ACTUAL_VS_STANDARD","مصرف واقعی مواد با مصرف استاندارد چه اختلافی دارد؟","INVENTORY",2,"CalculationEngine");
AddIntent(sb,"MATERIAL.OVERBUY","کدام مواد بیش از نیاز تولید خریداری شده‌اند؟","INVENTORY",2,"EvidencePlanner;CalculationEngine");
AddIntent(sb,"MATERIAL.SHORTAGE.RISK","چه مواد اولیه‌ای در آستانه کمبود هستند؟","INVENTORY",1,"EvidencePlanner");
AddIntent(sb,"MATERIAL.WASTE.TOP","بیشترین ضایعات مربوط به کدام مواد است؟","INVENTORY",2,"CalculationEngine");
// Digits inside names, like the target figure in this question, are Persian digit characters
// within the Unicode text, not SQL numbers. They reach the database intact only because E leaves
// them unchanged and the helper wraps the name in N'...'.
AddIntent(sb,"PACKAGING.CAPACITY.VS_TARGET","ظرفیت بسته‌بندی نسبت به هدف ۱۰۰۰ عدد چقدر است؟","PRODUCTION",1,"CalculationEngine");
AddIntent(sb,"PACKAGING.INTERNAL.COST_PER_UNIT","هزینه بسته‌بندی داخلی هر عدد چقدر است؟","PRODUCTION",2,"CalculationEngine");
AddIntent(sb,"PACKAGING.OUTPUT.DAILY","تعداد بسته‌بندی روزانه چقدر است؟","PRODUCTION",1,"MetricEngine");
AddIntent(sb,"PACKAGING.OUTSOURCE.COST_PER_UNIT","هزینه بسته‌بندی برون‌سپاری هر عدد چقدر است؟","PRODUCTION",2,"CalculationEngine");
// In this list every ScenarioEngine intent, including this one, carries QuestionClass 3.
// CalculationEngine and MetricEngine intents use classes 1 and 2, apart from
// PRODUCT.MIN_SELL_PRICE, which uses 4.
AddIntent(sb,"PACKAGING.OUTSOURCE.ECONOMICS","در چه شرایطی برون‌سپاری بسته‌بندی اقتصادی‌تر است؟","PRODUCTION",3,"ScenarioEngine");
AddIntent(sb,"PACKAGING.QUEUE.DAYS","چند روز تولید در انتظار بسته‌بندی است؟","PRODUCTION",1,"CalculationEngine");
AddIntent(sb,"PACKAGING.QUEUE.QTY","موجودی در انتظار بسته‌بندی چند عدد است؟","PRODUCTION",1,"MetricEngine");
AddIntent(sb,"PRODUCT.MARGIN","حاشیه سود هر محصول چقدر است؟","ACCOUNTING",2,"CalculationEngine");
AddIntent(sb,"PRODUCT.MARGIN.DECLINE","کدام محصولات حاشیه سودشان کاهش یافته است؟","ACCOUNTING",2,"CalculationEngine");
AddIntent(sb,"PRODUCT.MARGIN.RISK","کدام مدل در معرض کاهش حاشیه سود قرار دارد؟","PRODUCTION",2,"EvidencePlanner;CalculationEngine");
AddIntent(sb,"PRODUCT.MIN_SELL_PRICE","حداقل قیمت فروش هر مدل برای پوشش هزینه‌ها چقدر است؟","PRODUCTION",4,"CalculationEngine");
AddIntent(sb,"PRODUCTION.CAPACITY.1200","اگر تولید به ۱۲۰۰ عدد در روز برسد، کدام بخش ابتدا با کمبود ظرفیت مواجه می‌شود؟","PRODUCTION",3,"ScenarioEngine");
AddIntent(sb,"PRODUCTION.DAYS.BELOW_TARGET","کدام روزها کمتر از هدف تولید داشته‌اند؟","PRODUCTION",1,"CalculationEngine");
AddIntent(sb,"PRODUCTION.MTD.VS_PLAN","تولید ماه جاری نسبت به برنامه چقدر انحراف دارد؟","PRODUCTION",1,"CalculationEngine");
AddIntent(sb,"PRODUCTION.PRODUCTIVITY","بهره‌وری هر بخش تولید چقدر است؟","PRODUCTION",2,"CalculationEngine");
AddIntent(sb,"PRODUCTION.STAGE.DELAY","کدام مرحله تولید بیشترین تأخیر را دارد؟","PRODUCTION",1,"EvidencePlanner");
AddIntent(sb,"PRODUCTION.STAGE.PLAN_VARIANCE","کدام بخش بیشترین انحراف از برنامه را دارد؟","PRODUCTION",2,"CalculationEngine");
AddIntent(sb,"PRODUCTION.TODAY","تولید امروز چند عدد بوده؟","PRODUCTION",1,"MetricEngine");
AddIntent(sb,"PRODUCTION.TODAY.TARGET_PERCENT","تولید امروز چند درصد هدف ۱۰۰۰ عدد بوده؟","PRODUCTION",1,"CalculationEngine");
AddIntent(sb,"PRODUCTION.WASTE","ضایعات تولید چقدر است؟","PRODUCTION",2,"MetricEngine");
AddIntent(sb,"PRODUCTION.WASTE.BY_PRODUCT","کدام مدل بیشترین ضایعات را دارد؟","PRODUCTION",2,"CalculationEngine");
AddIntent(sb,"PROFIT.CHANGE","سود نسبت به ماه قبل چقدر تغییر کرده است؟","ACCOUNTING",1,"CalculationEngine");
AddIntent(sb,"PROFIT.DRIVERS","مهم‌ترین علت تغییر سود چیست؟","ACCOUNTING",1,"EvidencePlanner;AttributionEngine");
AddIntent(sb,"PROFIT.GROSS","سود ناخالص ماه جاری چقدر است؟","ACCOUNTING",1,"MetricEngine");
AddIntent(sb,"PROFIT.NEXT_MONTH.DRIVERS","مهم‌ترین سه عامل مؤثر بر سود شرکت در ماه آینده چیست؟","ACCOUNTING",4,"ForecastEngine;EvidencePlanner");
AddIntent(sb,"PURCHASE.FABRIC.PRICE.TREND","قیمت خرید پارچه در سه ماه گذشته چگونه تغییر کرده؟","INVENTORY",1,"MetricEngine;CalculationEngine");
AddIntent(sb,"PURCHASE.MATERIAL.PRICE_INCREASE","کدام مواد اولیه بیشترین افزایش قیمت را داشته‌اند؟","INVENTORY",1,"CalculationEngine");
AddIntent(sb,"PURCHASE.PAYMENT_TERMS","شرایط پرداخت خریدها چگونه است؟","INVENTORY",2,"MetricEngine");
// Intents here use six category codes: ACCOUNTING, PRODUCTION, SALES, MANAGEMENT, INVENTORY and
// TREASURY. CategoryCode is a nullable VARCHAR(50), but every call passes a value. The same six
// codes appear on the metric rows, though the metrics a given intent maps to do not always share
// its category.
AddIntent(sb,"PURCHASE.REQUIREMENT.NEXT_MONTH","با توجه به برنامه تولید ماه آینده، چه مقدار خرید باید انجام شود؟","INVENTORY",4,"PlanningEngine");
AddIntent(sb,"RECEIVABLE.AVG_COLLECTION_DAYS","میانگین زمان وصول هر مشتری چقدر است؟","SALES",2,"CalculationEngine");
AddIntent(sb,"RECEIVABLE.BY_CUSTOMER","مطالبات هر مشتری چقدر است؟","SALES",1,"MetricEngine");
AddIntent(sb,"RECEIVABLE.LIQUIDITY_PRIORITY","کدام مطالبات برای پیگیری نقدینگی اهمیت بیشتری دارند؟","TREASURY",2,"EvidencePlanner;PriorityEngine");
AddIntent(sb,"RECEIVABLE.OVERDUE","کدام مطالبات سررسید شده‌اند؟","SALES",1,"MetricEngine");
AddIntent(sb,"SALES.BY_CUSTOMER","فروش هر مشتری چقدر است؟","SALES",1,"MetricEngine");
AddIntent(sb,"SALES.BY_PRODUCT","فروش هر مدل چقدر است؟","SALES",1,"MetricEngine");
AddIntent(sb,"SALES.PRODUCT.DECLINE","کدام محصولات فروششان کاهش یافته؟","SALES",1,"CalculationEngine");
// SALES.SUMMARY is the code of an intent and also of a metric, and the two are separate rows in
// separate tables. The intent-metric map decides what the intent uses: this intent maps to
// SALES.NET_AMOUNT and SALES.MTD, while the SALES.SUMMARY metric is mapped to
// MANAGEMENT.ONE_PAGE_REPORT.
AddIntent(sb,"SALES.SUMMARY","فروش امروز و ماه جاری چقدر است؟","SALES",1,"MetricEngine");
AddIntent(sb,"SALES.TOP_PRODUCTS","کدام محصولات بیشترین فروش را دارند؟","SALES",1,"CalculationEngine");
AddIntent(sb,"SCENARIO.KEY_CUSTOMER.SALES_DOWN_20","اگر فروش یکی از مشتریان اصلی ۲۰٪ کاهش پیدا کند، اثر آن بر فروش و سود شرکت چیست؟","SALES",3,"ScenarioEngine");
AddIntent(sb,"SCENARIO.MATERIAL_COST.UP","اگر هزینه مواد اولیه ۱۵٪ افزایش یابد، سود چه تغییری می‌کند؟","ACCOUNTING",3,"ScenarioEngine");
AddIntent(sb,"SCENARIO.RECEIVABLE_DELAY_15D","اگر وصول مطالبات ۱۵ روز به تأخیر بیفتد، وضعیت نقدینگی چه تغییری می‌کند؟","TREASURY",3,"ScenarioEngine");
AddIntent(sb,"SCENARIO.SALES.DOWN","اگر فروش ۱۰٪ کاهش یابد، سود چه تغییری می‌کند؟","ACCOUNTING",3,"ScenarioEngine");
AddIntent(sb,"SUPPLIER.PRICE.TREND","قیمت هر تأمین‌کننده نسبت به خریدهای قبلی چگونه تغییر کرده؟","INVENTORY",1,"CalculationEngine");
AddIntent(sb,"SUPPLIER.PURCHASE.SHARE","کدام تأمین‌کنندگان بیشترین سهم خرید را دارند؟","INVENTORY",2,"CalculationEngine");
AddIntent(sb,"TREASURY.CASH.CURRENT","موجودی نقد فعلی چقدر است؟","TREASURY",1,"MetricEngine");
// CashForecastEngine appears only on this intent, and PlanningEngine and RuleEngine each appear on
// one other intent in the list. Adding a new engine key needs nothing from this migration beyond
// the string itself.
AddIntent(sb,"TREASURY.CASH_GAP.30D","آیا در ۳۰ روز آینده شکاف نقدینگی وجود دارد؟","TREASURY",1,"CashForecastEngine");
AddIntent(sb,"TREASURY.LARGEST_UPCOMING_PAYMENTS","بزرگ‌ترین پرداخت‌های پیش‌رو کدام‌اند؟","TREASURY",1,"CalculationEngine");
AddIntent(sb,"TREASURY.PAYMENTS.NEXT_30D","پرداخت‌های قطعی ۳۰ روز آینده چقدر است؟","TREASURY",1,"MetricEngine");
AddIntent(sb,"TREASURY.RECEIPTS.NEXT_30D","دریافت‌های قطعی ۳۰ روز آینده چقدر است؟","TREASURY",1,"MetricEngine");
AddIntent(sb,"WASHING.CAPACITY.UTILIZATION","ظرفیت استفاده‌شده شست‌وشو چند درصد است؟","PRODUCTION",1,"CalculationEngine");
AddIntent(sb,"WASHING.COST.ACTUAL_VS_STANDARD","هزینه واقعی شست‌وشو نسبت به استاندارد چقدر اختلاف دارد؟","PRODUCTION",1,"CalculationEngine");
AddIntent(sb,"WASHING.COST.PER_UNIT","هزینه شست‌وشوی هر عدد چقدر است؟","PRODUCTION",1,"CalculationEngine");
AddIntent(sb,"WASHING.EXTERNAL.PROFIT","سود خدمات شست‌وشوی بیرونی چقدر است؟","PRODUCTION",2,"CalculationEngine");
AddIntent(sb,"WASHING.EXTERNAL.REVENUE","درآمد خدمات شست‌وشوی مشتریان بیرونی چقدر است؟","PRODUCTION",2,"MetricEngine");
AddIntent(sb,"WASHING.EXTRA_REVENUE.POTENTIAL","با ظرفیت خالی فعلی، حداکثر درآمد اضافی قابل ایجاد چقدر است؟","PRODUCTION",3,"ScenarioEngine");
AddIntent(sb,"WASHING.IDLE_CAPACITY","ظرفیت خالی شست‌وشو چقدر است؟","PRODUCTION",2,"CalculationEngine");
AddIntent(sb,"WASHING.OUTPUT.DAILY","تعداد شست‌وشوی روزانه چقدر است؟","PRODUCTION",1,"MetricEngine");
AddIntent(sb,"WIP.CUTTING_TO_SEWING","تعداد موجودی بین برش و دوخت چقدر است؟","PRODUCTION",1,"MetricEngine");
AddIntent(sb,"WIP.DAYS_BY_STAGE","موجودی هر مرحله چند روز تولید است؟","PRODUCTION",1,"CalculationEngine");
AddIntent(sb,"WIP.SEWING_TO_WASHING","تعداد موجودی بین دوخت و شست‌وشو چقدر است؟","PRODUCTION",1,"MetricEngine");
AddIntent(sb,"WIP.THREE_DAY_LIMIT","آیا موجودی بین مراحل از سقف سه روز عبور کرده است؟","PRODUCTION",1,"RuleEngine");
// This is the last intent row. Every code that the map, alias and acceptance blocks pass as
// IntentCode has to be in this list, because those INSERTs run later in the same script and rely
// on the foreign keys finding these rows.
AddIntent(sb,"WIP.WASHING_TO_PACKAGING","تعداد موجودی بین شست‌وشو و بسته‌بندی چقدر است؟","PRODUCTION",1,"MetricEngine");
// Metrics
AddMetric(sb,"ALL.ACTIVE.FINDINGS","ALL.ACTIVE.FINDINGS","MANAGEMENT",null,"FINDINGS","ALL");
// Metric rows follow the intents and must come before the intent-metric maps, whose MetricCode
// foreign key needs them. In these calls MetricName repeats MetricCode. ProviderKey takes four
// values: FINDINGS, UNIMPLEMENTED, TREASURY_LIST and TREASURY_SNAPSHOT. ProviderArgument, when
// given, is stored next to the key, for example ALL on these two rows, and ACCOUNTING or
// PRODUCTION on the other FINDINGS rows.
AddMetric(sb,"ALL.DOMAIN.FINDINGS","ALL.DOMAIN.FINDINGS","MANAGEMENT",null,"FINDINGS","ALL");
// Unit and argument are both null here, so SqlN writes the bare keyword NULL for each. The values
// become
// ('BOM.MATERIAL_REQUIREMENT',N'BOM.MATERIAL_REQUIREMENT','INVENTORY',NULL,'UNIMPLEMENTED',NULL,1),
// and the columns really are NULL rather than empty strings.
AddMetric(sb,"BOM.MATERIAL_REQUIREMENT","BOM.MATERIAL_REQUIREMENT","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"BUDGET.EXPENSE","BUDGET.EXPENSE","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COGS.TOTAL","COGS.TOTAL","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"CONTRIBUTION.MARGIN","CONTRIBUTION.MARGIN","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.BY_CUSTOMER","COST.BY_CUSTOMER","SALES",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.COMPONENT.FABRIC","COST.COMPONENT.FABRIC","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.COMPONENT.PACKAGING","COST.COMPONENT.PACKAGING","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.COMPONENT.SEWING","COST.COMPONENT.SEWING","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.COMPONENT.VARIANCE","COST.COMPONENT.VARIANCE","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.COMPONENT.WASHING","COST.COMPONENT.WASHING","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.FIXED","COST.FIXED","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.PACKAGING.INTERNAL","COST.PACKAGING.INTERNAL","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.PACKAGING.OUTSOURCE","COST.PACKAGING.OUTSOURCE","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.PRODUCT.ACTUAL","COST.PRODUCT.ACTUAL","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.PRODUCT.STANDARD","COST.PRODUCT.STANDARD","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.PRODUCTION.TOTAL","COST.PRODUCTION.TOTAL","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.TREND","COST.TREND","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.VARIABLE","COST.VARIABLE","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.VARIANCE","COST.VARIANCE","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.WASHING.ACTUAL","COST.WASHING.ACTUAL","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.WASHING.STANDARD","COST.WASHING.STANDARD","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.WASHING.TOTAL","COST.WASHING.TOTAL","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.WASHING.VARIABLE_UNIT","COST.WASHING.VARIABLE_UNIT","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"COST.WASHING_EXTERNAL","COST.WASHING_EXTERNAL","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"CUSTOMER.COLLECTION_HISTORY","CUSTOMER.COLLECTION_HISTORY","TREASURY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"EXPENSE.ANOMALY","EXPENSE.ANOMALY","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"EXPENSE.BY_CATEGORY","EXPENSE.BY_CATEGORY","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"EXPENSE.HISTORICAL_AVG","EXPENSE.HISTORICAL_AVG","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"EXPENSE.PREVIOUS_PERIOD","EXPENSE.PREVIOUS_PERIOD","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"EXPENSE.TOTAL","EXPENSE.TOTAL","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"EXPENSE.TREND","EXPENSE.TREND","ACCOUNTING",null,"UNIMPLEMENTED",null);
// FINANCE.FINDINGS has category ACCOUNTING and argument ACCOUNTING. SqlN has only one quoting
// form, so the argument is written as N'ACCOUNTING' even though it is plain ASCII. The
// NVARCHAR(250) column accepts it either way.
AddMetric(sb,"FINANCE.FINDINGS","FINANCE.FINDINGS","ACCOUNTING",null,"FINDINGS","ACCOUNTING");
AddMetric(sb,"FINANCE.SUMMARY","FINANCE.SUMMARY","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"FINANCE.VARIANCES","FINANCE.VARIANCES","MANAGEMENT",null,"UNIMPLEMENTED",null);
AddMetric(sb,"INVENTORY.BOOK_QTY","INVENTORY.BOOK_QTY","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"INVENTORY.COUNT_QTY","INVENTORY.COUNT_QTY","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"INVENTORY.FABRIC.ON_HAND","INVENTORY.FABRIC.ON_HAND","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"INVENTORY.MAX_LEVEL","INVENTORY.MAX_LEVEL","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"INVENTORY.MIN_LEVEL","INVENTORY.MIN_LEVEL","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"INVENTORY.MOVEMENT.90D","INVENTORY.MOVEMENT.90D","INVENTORY",null,"UNIMPLEMENTED",null);
// INVENTORY.ON_HAND is mapped to several intents, among them INVENTORY.CRITICAL, INVENTORY.EXCESS,
// MATERIAL.SHORTAGE.RISK and PURCHASE.REQUIREMENT.NEXT_MONTH. Changing its provider row affects
// every one of those intents, because the maps refer to it only by code.
AddMetric(sb,"INVENTORY.ON_HAND","INVENTORY.ON_HAND","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"INVENTORY.SUMMARY","INVENTORY.SUMMARY","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"INVENTORY.VALUE.BY_ITEM","INVENTORY.VALUE.BY_ITEM","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"INVENTORY.VALUE.FABRIC","INVENTORY.VALUE.FABRIC","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"INVENTORY.VALUE.TOTAL","INVENTORY.VALUE.TOTAL","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"KPI.ANOMALIES","KPI.ANOMALIES","MANAGEMENT",null,"UNIMPLEMENTED",null);
AddMetric(sb,"KPI.CRITICAL","KPI.CRITICAL","MANAGEMENT",null,"UNIMPLEMENTED",null);
AddMetric(sb,"KPI.TRENDS","KPI.TRENDS","MANAGEMENT",null,"UNIMPLEMENTED",null);
AddMetric(sb,"MATERIAL.CONSUMPTION.ACTUAL","MATERIAL.CONSUMPTION.ACTUAL","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"MATERIAL.CONSUMPTION.RATE","MATERIAL.CONSUMPTION.RATE","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"MATERIAL.CONSUMPTION.STANDARD","MATERIAL.CONSUMPTION.STANDARD","INVENTORY",null,"UNIMPLEMENTED",null);
// MATERIAL.CONSUMPTION_RATE and MATERIAL.CONSUMPTION.RATE differ by one character and are two
// distinct primary keys. Each map refers to one of them by exact spelling: INVENTORY.CRITICAL uses
// the underscore form, while the shortage and stockout intents use the dotted one.
AddMetric(sb,"MATERIAL.CONSUMPTION_RATE","MATERIAL.CONSUMPTION_RATE","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"MATERIAL.COST","MATERIAL.COST","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"MATERIAL.COST.TREND","MATERIAL.COST.TREND","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"MATERIAL.FABRIC.CONSUMPTION_RATE","MATERIAL.FABRIC.CONSUMPTION_RATE","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"MATERIAL.WASTE.BY_ITEM","MATERIAL.WASTE.BY_ITEM","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"METRIC.ANOMALIES","METRIC.ANOMALIES","MANAGEMENT",null,"UNIMPLEMENTED",null);
AddMetric(sb,"OPEN.PURCHASE","OPEN.PURCHASE","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"OTHER.COSTS","OTHER.COSTS","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PAYABLE.FORECAST","PAYABLE.FORECAST","MANAGEMENT",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PAYABLE.SCHEDULE","PAYABLE.SCHEDULE","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.CAPACITY.BY_STAGE","PRODUCTION.CAPACITY.BY_STAGE","PRODUCTION",null,"UNIMPLEMENTED",null);
// This is the third FINDINGS row. Its argument PRODUCTION matches its category, as ACCOUNTING does
// on FINANCE.FINDINGS, while the two ALL rows are filed under MANAGEMENT.
AddMetric(sb,"PRODUCTION.FINDINGS","PRODUCTION.FINDINGS","PRODUCTION",null,"FINDINGS","PRODUCTION");
AddMetric(sb,"PRODUCTION.LABOR_HOURS","PRODUCTION.LABOR_HOURS","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.MACHINE_HOURS","PRODUCTION.MACHINE_HOURS","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.MATERIAL.REQUIREMENT","PRODUCTION.MATERIAL.REQUIREMENT","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.OUTPUT.BY_STAGE","PRODUCTION.OUTPUT.BY_STAGE","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.OUTPUT.DAILY","PRODUCTION.OUTPUT.DAILY","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.OUTPUT.MTD","PRODUCTION.OUTPUT.MTD","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.OUTPUT.TODAY","PRODUCTION.OUTPUT.TODAY","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.PACKAGING.CAPACITY","PRODUCTION.PACKAGING.CAPACITY","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.PACKAGING.DEMAND","PRODUCTION.PACKAGING.DEMAND","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.PACKAGING.OUTPUT","PRODUCTION.PACKAGING.OUTPUT","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.PACKAGING.OUTPUT.DAILY","PRODUCTION.PACKAGING.OUTPUT.DAILY","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.PACKAGING.OUTSOURCE_QTY","PRODUCTION.PACKAGING.OUTSOURCE_QTY","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.PACKAGING.THROUGHPUT","PRODUCTION.PACKAGING.THROUGHPUT","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.PLAN","PRODUCTION.PLAN","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.PLAN.BY_STAGE","PRODUCTION.PLAN.BY_STAGE","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.PLAN.MTD","PRODUCTION.PLAN.MTD","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.STAGE.LEAD_TIME","PRODUCTION.STAGE.LEAD_TIME","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.STAGE.WIP","PRODUCTION.STAGE.WIP","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.SUMMARY","PRODUCTION.SUMMARY","PRODUCTION",null,"UNIMPLEMENTED",null);
// PRODUCTION.TARGET.DAILY is shared by four intents: the packaging-capacity, capacity-scenario,
// below-target-days and today-percent questions. They all read the same metric row.
AddMetric(sb,"PRODUCTION.TARGET.DAILY","PRODUCTION.TARGET.DAILY","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.THROUGHPUT.BY_STAGE","PRODUCTION.THROUGHPUT.BY_STAGE","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.VARIANCES","PRODUCTION.VARIANCES","MANAGEMENT",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.WASHING.CAPACITY","PRODUCTION.WASHING.CAPACITY","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.WASHING.IDLE_CAPACITY","PRODUCTION.WASHING.IDLE_CAPACITY","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.WASHING.OUTPUT","PRODUCTION.WASHING.OUTPUT","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.WASHING.OUTPUT.DAILY","PRODUCTION.WASHING.OUTPUT.DAILY","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.WASTE.BY_PRODUCT","PRODUCTION.WASTE.BY_PRODUCT","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.WASTE.TOTAL","PRODUCTION.WASTE.TOTAL","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.WIP.BY_STAGE","PRODUCTION.WIP.BY_STAGE","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.WIP.CUTTING_SEWING","PRODUCTION.WIP.CUTTING_SEWING","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.WIP.DAYS_BY_STAGE","PRODUCTION.WIP.DAYS_BY_STAGE","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.WIP.MAX_DAYS","PRODUCTION.WIP.MAX_DAYS","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.WIP.SEWING_WASHING","PRODUCTION.WIP.SEWING_WASHING","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.WIP.WAITING_PACKAGING","PRODUCTION.WIP.WAITING_PACKAGING","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PRODUCTION.WIP.WASHING_PACKAGING","PRODUCTION.WIP.WASHING_PACKAGING","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PROFIT.BY_CUSTOMER","PROFIT.BY_CUSTOMER","SALES",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PROFIT.GROSS_AMOUNT","PROFIT.GROSS_AMOUNT","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PROFIT.PREVIOUS_PERIOD","PROFIT.PREVIOUS_PERIOD","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PROFIT.PRODUCT.MARGIN","PROFIT.PRODUCT.MARGIN","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PROFIT.PRODUCT.MARGIN.PREVIOUS","PROFIT.PRODUCT.MARGIN.PREVIOUS","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PURCHASE.AMOUNT.BY_SUPPLIER","PURCHASE.AMOUNT.BY_SUPPLIER","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PURCHASE.PAYMENT_TERMS","PURCHASE.PAYMENT_TERMS","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PURCHASE.PRICE.BY_MATERIAL","PURCHASE.PRICE.BY_MATERIAL","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PURCHASE.PRICE.BY_SUPPLIER","PURCHASE.PRICE.BY_SUPPLIER","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PURCHASE.PRICE.HISTORY","PURCHASE.PRICE.HISTORY","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PURCHASE.PRICE.PREVIOUS","PURCHASE.PRICE.PREVIOUS","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"PURCHASE.TOTAL","PURCHASE.TOTAL","INVENTORY",null,"UNIMPLEMENTED",null);
AddMetric(sb,"RECEIVABLE.BALANCE.BY_CUSTOMER","RECEIVABLE.BALANCE.BY_CUSTOMER","SALES",null,"UNIMPLEMENTED",null);
AddMetric(sb,"RECEIVABLE.COLLECTION_DAYS.BY_CUSTOMER","RECEIVABLE.COLLECTION_DAYS.BY_CUSTOMER","SALES",null,"UNIMPLEMENTED",null);
// TREASURY_LIST rows name a list kind in ProviderArgument. RECEIVABLE.DUE_30D and
// RECEIVABLE.DUE_SCHEDULE carry the same provider and argument, so two metric codes can point at
// identical provider settings and differ only in their code.
AddMetric(sb,"RECEIVABLE.DUE_30D","RECEIVABLE.DUE_30D","TREASURY",null,"TREASURY_LIST","RECEIVABLE_DUE");
AddMetric(sb,"RECEIVABLE.DUE_SCHEDULE","RECEIVABLE.DUE_SCHEDULE","TREASURY",null,"TREASURY_LIST","RECEIVABLE_DUE");
AddMetric(sb,"RECEIVABLE.FORECAST","RECEIVABLE.FORECAST","MANAGEMENT",null,"UNIMPLEMENTED",null);
AddMetric(sb,"RECEIVABLE.OVERDUE.BY_CUSTOMER","RECEIVABLE.OVERDUE.BY_CUSTOMER","SALES",null,"TREASURY_LIST","RECEIVABLE_OVERDUE");
AddMetric(sb,"RECEIVABLE.TREND","RECEIVABLE.TREND","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"SALES.AMOUNT.BY_CUSTOMER","SALES.AMOUNT.BY_CUSTOMER","SALES",null,"UNIMPLEMENTED",null);
AddMetric(sb,"SALES.AMOUNT.BY_PRODUCT","SALES.AMOUNT.BY_PRODUCT","SALES",null,"UNIMPLEMENTED",null);
AddMetric(sb,"SALES.AMOUNT.BY_PRODUCT.PREVIOUS","SALES.AMOUNT.BY_PRODUCT.PREVIOUS","SALES",null,"UNIMPLEMENTED",null);
AddMetric(sb,"SALES.BY_PRODUCT","SALES.BY_PRODUCT","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"SALES.MTD","SALES.MTD","SALES",null,"UNIMPLEMENTED",null);
AddMetric(sb,"SALES.NET_AMOUNT","SALES.NET_AMOUNT","SALES",null,"UNIMPLEMENTED",null);
AddMetric(sb,"SALES.PRICE.TREND","SALES.PRICE.TREND","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"SALES.SUMMARY","SALES.SUMMARY","SALES",null,"UNIMPLEMENTED",null);
AddMetric(sb,"SALES.TREND","SALES.TREND","ACCOUNTING",null,"UNIMPLEMENTED",null);
AddMetric(sb,"SALES.WASHING_EXTERNAL.REVENUE","SALES.WASHING_EXTERNAL.REVENUE","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"SALES.WASHING_EXTERNAL.UNIT_PRICE","SALES.WASHING_EXTERNAL.UNIT_PRICE","PRODUCTION",null,"UNIMPLEMENTED",null);
AddMetric(sb,"TARGET.CONTRIBUTION_MARGIN","TARGET.CONTRIBUTION_MARGIN","PRODUCTION",null,"UNIMPLEMENTED",null);
// Only TREASURY_SNAPSHOT rows carry a unit. It is Persian text passed through SqlN, so it arrives
// as an N'...' literal in the NVARCHAR(50) Unit column, while every other metric row stores NULL
// there.
AddMetric(sb,"TREASURY.CASH.CURRENT","TREASURY.CASH.CURRENT","TREASURY","ریال","TREASURY_SNAPSHOT","CASH_AND_BANK");
AddMetric(sb,"TREASURY.CASHFLOW.SCHEDULE","TREASURY.CASHFLOW.SCHEDULE","TREASURY","ریال","TREASURY_SNAPSHOT","PROJECTED_30D");
// TREASURY.CASHFLOW.SCHEDULE and TREASURY.CASH_FORECAST share provider and argument but differ in
// category: TREASURY against MANAGEMENT. The category is a free VARCHAR(50) value with no lookup
// table and no check.
AddMetric(sb,"TREASURY.CASH_FORECAST","TREASURY.CASH_FORECAST","MANAGEMENT","ریال","TREASURY_SNAPSHOT","PROJECTED_30D");
AddMetric(sb,"TREASURY.PAYMENTS.COMMITTED_30D","TREASURY.PAYMENTS.COMMITTED_30D","TREASURY","ریال","TREASURY_SNAPSHOT","OUTGOING_30D");
AddMetric(sb,"TREASURY.PAYMENTS.UPCOMING","TREASURY.PAYMENTS.UPCOMING","TREASURY",null,"TREASURY_LIST","PAYMENTS_UPCOMING");
AddMetric(sb,"TREASURY.RECEIPTS.COMMITTED_30D","TREASURY.RECEIPTS.COMMITTED_30D","TREASURY","ریال","TREASURY_SNAPSHOT","INCOMING_30D");
// The metric guard tests only MetricCode. Where a code is already present, a later edit to its
// provider key, argument, unit or category has no effect on that database.
AddMetric(sb,"TREASURY.SUMMARY","TREASURY.SUMMARY","TREASURY",null,"UNIMPLEMENTED",null);
// Intent metric maps
AddIntentMetric(sb,"BREAK_EVEN.MONTHLY","COST.FIXED",1); AddIntentMetric(sb,"BREAK_EVEN.MONTHLY","CONTRIBUTION.MARGIN",2);
// Each call links one intent to one metric at an Ordinal. In these calls the ordinals for an
// intent count up from 1 in listing order. AddIntentMetric always writes IsRequired 1 and RoleCode
// EVIDENCE. For example, BREAK_EVEN.MONTHLY gets COST.FIXED at 1 and CONTRIBUTION.MARGIN at 2.
AddIntentMetric(sb,"COST.ACTUAL_VS_STANDARD","COST.PRODUCT.ACTUAL",1); AddIntentMetric(sb,"COST.ACTUAL_VS_STANDARD","COST.PRODUCT.STANDARD",2);
AddIntentMetric(sb,"COST.COMPONENT.FABRIC","COST.COMPONENT.FABRIC",1); AddIntentMetric(sb,"COST.COMPONENT.FABRIC","COST.PRODUCT.ACTUAL",2);
AddIntentMetric(sb,"COST.COMPONENT.PACKAGING","COST.COMPONENT.PACKAGING",1); AddIntentMetric(sb,"COST.COMPONENT.PACKAGING","COST.PRODUCT.ACTUAL",2);
AddIntentMetric(sb,"COST.COMPONENT.SEWING","COST.COMPONENT.SEWING",1); AddIntentMetric(sb,"COST.COMPONENT.SEWING","COST.PRODUCT.ACTUAL",2);
AddIntentMetric(sb,"COST.COMPONENT.WASHING","COST.COMPONENT.WASHING",1); AddIntentMetric(sb,"COST.COMPONENT.WASHING","COST.PRODUCT.ACTUAL",2);
AddIntentMetric(sb,"COST.FIXED_VARIABLE","COST.FIXED",1); AddIntentMetric(sb,"COST.FIXED_VARIABLE","COST.VARIABLE",2);
AddIntentMetric(sb,"COST.PRODUCT.ACTUAL","COST.PRODUCT.ACTUAL",1);
AddIntentMetric(sb,"COST.PRODUCTION.TOTAL","COST.PRODUCTION.TOTAL",1);
// COST.VARIANCE.CAUSE uses three metrics. The guard checks the (intent, metric) pair, which
// matches the table's primary key. Reordering these calls therefore does not change the Ordinal
// already stored where the rows exist.
AddIntentMetric(sb,"COST.VARIANCE.CAUSE","COST.PRODUCT.ACTUAL",1); AddIntentMetric(sb,"COST.VARIANCE.CAUSE","COST.PRODUCT.STANDARD",2); AddIntentMetric(sb,"COST.VARIANCE.CAUSE","COST.COMPONENT.VARIANCE",3);
AddIntentMetric(sb,"COST.VARIANCE.TOP_PRODUCT","COST.PRODUCT.ACTUAL",1); AddIntentMetric(sb,"COST.VARIANCE.TOP_PRODUCT","COST.PRODUCT.STANDARD",2);
AddIntentMetric(sb,"CUSTOMER.PROFIT.MARGIN","SALES.AMOUNT.BY_CUSTOMER",1); AddIntentMetric(sb,"CUSTOMER.PROFIT.MARGIN","COST.BY_CUSTOMER",2); AddIntentMetric(sb,"CUSTOMER.PROFIT.MARGIN","PROFIT.BY_CUSTOMER",3);
AddIntentMetric(sb,"CUSTOMER.SALES.SHARE","SALES.AMOUNT.BY_CUSTOMER",1); AddIntentMetric(sb,"CUSTOMER.SALES.SHARE","SALES.NET_AMOUNT",2);
AddIntentMetric(sb,"EXPENSE.ABNORMAL_INCREASE","EXPENSE.TREND",1); AddIntentMetric(sb,"EXPENSE.ABNORMAL_INCREASE","EXPENSE.ANOMALY",2);
AddIntentMetric(sb,"EXPENSE.INCREASE.TOP","EXPENSE.BY_CATEGORY",1); AddIntentMetric(sb,"EXPENSE.INCREASE.TOP","EXPENSE.PREVIOUS_PERIOD",2);
AddIntentMetric(sb,"EXPENSE.TOTAL","EXPENSE.TOTAL",1);
AddIntentMetric(sb,"EXPENSE.VARIANCE","EXPENSE.BY_CATEGORY",1); AddIntentMetric(sb,"EXPENSE.VARIANCE","BUDGET.EXPENSE",2); AddIntentMetric(sb,"EXPENSE.VARIANCE","EXPENSE.HISTORICAL_AVG",3);
// Both metrics of FABRIC.DAYS_OF_SUPPLY must already be in MetricDefinition. If either code is
// misspelled, FK_IntentMetric_Metric rejects that row, while the other row of the pair is still
// inserted by its own statement.
AddIntentMetric(sb,"FABRIC.DAYS_OF_SUPPLY","INVENTORY.FABRIC.ON_HAND",1); AddIntentMetric(sb,"FABRIC.DAYS_OF_SUPPLY","MATERIAL.FABRIC.CONSUMPTION_RATE",2);
AddIntentMetric(sb,"INVENTORY.CAPITAL.LOCKED","INVENTORY.VALUE.BY_ITEM",1);
AddIntentMetric(sb,"INVENTORY.CRITICAL","INVENTORY.ON_HAND",1); AddIntentMetric(sb,"INVENTORY.CRITICAL","INVENTORY.MIN_LEVEL",2); AddIntentMetric(sb,"INVENTORY.CRITICAL","MATERIAL.CONSUMPTION_RATE",3);
AddIntentMetric(sb,"INVENTORY.DISCREPANCY","INVENTORY.BOOK_QTY",1); AddIntentMetric(sb,"INVENTORY.DISCREPANCY","INVENTORY.COUNT_QTY",2);
AddIntentMetric(sb,"INVENTORY.EXCESS","INVENTORY.ON_HAND",1); AddIntentMetric(sb,"INVENTORY.EXCESS","INVENTORY.MAX_LEVEL",2); AddIntentMetric(sb,"INVENTORY.EXCESS","PRODUCTION.MATERIAL.REQUIREMENT",3);
AddIntentMetric(sb,"INVENTORY.NO_MOVEMENT_90D","INVENTORY.MOVEMENT.90D",1); AddIntentMetric(sb,"INVENTORY.NO_MOVEMENT_90D","INVENTORY.ON_HAND",2);
AddIntentMetric(sb,"INVENTORY.SLOW_MOVING","INVENTORY.MOVEMENT.90D",1); AddIntentMetric(sb,"INVENTORY.SLOW_MOVING","INVENTORY.ON_HAND",2);
// INVENTORY.STOCKOUT.DATE and MATERIAL.SHORTAGE.RISK map the same three metrics in the same order.
// Two intents can share a metric list because the key includes IntentCode.
AddIntentMetric(sb,"INVENTORY.STOCKOUT.DATE","INVENTORY.ON_HAND",1); AddIntentMetric(sb,"INVENTORY.STOCKOUT.DATE","MATERIAL.CONSUMPTION.RATE",2); AddIntentMetric(sb,"INVENTORY.STOCKOUT.DATE","OPEN.PURCHASE",3);
AddIntentMetric(sb,"INVENTORY.VALUE.FABRIC","INVENTORY.VALUE.FABRIC",1);
AddIntentMetric(sb,"INVENTORY.VALUE.TOTAL","INVENTORY.VALUE.TOTAL",1);
AddIntentMetric(sb,"KPI.TREND.ANOMALY","KPI.TRENDS",1); AddIntentMetric(sb,"KPI.TREND.ANOMALY","KPI.ANOMALIES",2);
AddIntentMetric(sb,"MANAGEMENT.ANOMALIES","ALL.DOMAIN.FINDINGS",1); AddIntentMetric(sb,"MANAGEMENT.ANOMALIES","METRIC.ANOMALIES",2);
// The longest maps have five or six metrics. Ordinal is a plain INT with no unique constraint.
// That the ordinals of one intent run 1 to 5 without gaps or repeats rests only on each line
// counting up by hand.
AddIntentMetric(sb,"MANAGEMENT.NEXT_MONTH.FINANCIAL_PRESSURE","TREASURY.CASH_FORECAST",1); AddIntentMetric(sb,"MANAGEMENT.NEXT_MONTH.FINANCIAL_PRESSURE","RECEIVABLE.FORECAST",2); AddIntentMetric(sb,"MANAGEMENT.NEXT_MONTH.FINANCIAL_PRESSURE","PAYABLE.FORECAST",3); AddIntentMetric(sb,"MANAGEMENT.NEXT_MONTH.FINANCIAL_PRESSURE","COST.TREND",4); AddIntentMetric(sb,"MANAGEMENT.NEXT_MONTH.FINANCIAL_PRESSURE","SALES.TREND",5);
// ALL.ACTIVE.FINDINGS serves both this report, at ordinal 6, and MANAGEMENT.TOP5.TODAY, at ordinal
// 1. The same metric can sit at different ordinals under different intents.
AddIntentMetric(sb,"MANAGEMENT.ONE_PAGE_REPORT","FINANCE.SUMMARY",1); AddIntentMetric(sb,"MANAGEMENT.ONE_PAGE_REPORT","PRODUCTION.SUMMARY",2); AddIntentMetric(sb,"MANAGEMENT.ONE_PAGE_REPORT","SALES.SUMMARY",3); AddIntentMetric(sb,"MANAGEMENT.ONE_PAGE_REPORT","INVENTORY.SUMMARY",4); AddIntentMetric(sb,"MANAGEMENT.ONE_PAGE_REPORT","TREASURY.SUMMARY",5); AddIntentMetric(sb,"MANAGEMENT.ONE_PAGE_REPORT","ALL.ACTIVE.FINDINGS",6);
AddIntentMetric(sb,"MANAGEMENT.TOP5.TODAY","ALL.ACTIVE.FINDINGS",1); AddIntentMetric(sb,"MANAGEMENT.TOP5.TODAY","KPI.CRITICAL",2);
AddIntentMetric(sb,"MANAGEMENT.TOP_FINANCIAL_VARIANCE","FINANCE.VARIANCES",1); AddIntentMetric(sb,"MANAGEMENT.TOP_FINANCIAL_VARIANCE","FINANCE.FINDINGS",2);
AddIntentMetric(sb,"MANAGEMENT.TOP_PRODUCTION_VARIANCE","PRODUCTION.VARIANCES",1); AddIntentMetric(sb,"MANAGEMENT.TOP_PRODUCTION_VARIANCE","PRODUCTION.FINDINGS",2);
AddIntentMetric(sb,"MATERIAL.CONSUMPTION.ACTUAL_VS_STANDARD","MATERIAL.CONSUMPTION.ACTUAL",1); AddIntentMetric(sb,"MATERIAL.CONSUMPTION.ACTUAL_VS_STANDARD","MATERIAL.CONSUMPTION.STANDARD",2);
AddIntentMetric(sb,"MATERIAL.OVERBUY","INVENTORY.ON_HAND",1); AddIntentMetric(sb,"MATERIAL.OVERBUY","PRODUCTION.MATERIAL.REQUIREMENT",2); AddIntentMetric(sb,"MATERIAL.OVERBUY","OPEN.PURCHASE",3);
AddIntentMetric(sb,"MATERIAL.SHORTAGE.RISK","INVENTORY.ON_HAND",1); AddIntentMetric(sb,"MATERIAL.SHORTAGE.RISK","MATERIAL.CONSUMPTION.RATE",2); AddIntentMetric(sb,"MATERIAL.SHORTAGE.RISK","OPEN.PURCHASE",3);
AddIntentMetric(sb,"MATERIAL.WASTE.TOP","MATERIAL.WASTE.BY_ITEM",1);
AddIntentMetric(sb,"PACKAGING.CAPACITY.VS_TARGET","PRODUCTION.PACKAGING.CAPACITY",1); AddIntentMetric(sb,"PACKAGING.CAPACITY.VS_TARGET","PRODUCTION.TARGET.DAILY",2);
AddIntentMetric(sb,"PACKAGING.INTERNAL.COST_PER_UNIT","COST.PACKAGING.INTERNAL",1); AddIntentMetric(sb,"PACKAGING.INTERNAL.COST_PER_UNIT","PRODUCTION.PACKAGING.OUTPUT",2);
AddIntentMetric(sb,"PACKAGING.OUTPUT.DAILY","PRODUCTION.PACKAGING.OUTPUT.DAILY",1);
AddIntentMetric(sb,"PACKAGING.OUTSOURCE.COST_PER_UNIT","COST.PACKAGING.OUTSOURCE",1); AddIntentMetric(sb,"PACKAGING.OUTSOURCE.COST_PER_UNIT","PRODUCTION.PACKAGING.OUTSOURCE_QTY",2);
AddIntentMetric(sb,"PACKAGING.OUTSOURCE.ECONOMICS","COST.PACKAGING.INTERNAL",1); AddIntentMetric(sb,"PACKAGING.OUTSOURCE.ECONOMICS","COST.PACKAGING.OUTSOURCE",2); AddIntentMetric(sb,"PACKAGING.OUTSOURCE.ECONOMICS","PRODUCTION.PACKAGING.CAPACITY",3); AddIntentMetric(sb,"PACKAGING.OUTSOURCE.ECONOMICS","PRODUCTION.PACKAGING.DEMAND",4);
// PRODUCTION.WIP.WAITING_PACKAGING is first for both packaging-queue intents. The days question
// adds PRODUCTION.PACKAGING.THROUGHPUT at 2, and the quantity question uses the WIP metric alone.
AddIntentMetric(sb,"PACKAGING.QUEUE.DAYS","PRODUCTION.WIP.WAITING_PACKAGING",1); AddIntentMetric(sb,"PACKAGING.QUEUE.DAYS","PRODUCTION.PACKAGING.THROUGHPUT",2);
AddIntentMetric(sb,"PACKAGING.QUEUE.QTY","PRODUCTION.WIP.WAITING_PACKAGING",1);
AddIntentMetric(sb,"PRODUCT.MARGIN","SALES.BY_PRODUCT",1); AddIntentMetric(sb,"PRODUCT.MARGIN","COST.PRODUCT.ACTUAL",2); AddIntentMetric(sb,"PRODUCT.MARGIN","PROFIT.PRODUCT.MARGIN",3);
AddIntentMetric(sb,"PRODUCT.MARGIN.DECLINE","PROFIT.PRODUCT.MARGIN",1); AddIntentMetric(sb,"PRODUCT.MARGIN.DECLINE","PROFIT.PRODUCT.MARGIN.PREVIOUS",2);
AddIntentMetric(sb,"PRODUCT.MARGIN.RISK","PROFIT.PRODUCT.MARGIN",1); AddIntentMetric(sb,"PRODUCT.MARGIN.RISK","COST.TREND",2); AddIntentMetric(sb,"PRODUCT.MARGIN.RISK","SALES.PRICE.TREND",3);
AddIntentMetric(sb,"PRODUCT.MIN_SELL_PRICE","COST.PRODUCT.ACTUAL",1); AddIntentMetric(sb,"PRODUCT.MIN_SELL_PRICE","TARGET.CONTRIBUTION_MARGIN",2);
AddIntentMetric(sb,"PRODUCTION.CAPACITY.1200","PRODUCTION.CAPACITY.BY_STAGE",1); AddIntentMetric(sb,"PRODUCTION.CAPACITY.1200","PRODUCTION.TARGET.DAILY",2);
AddIntentMetric(sb,"PRODUCTION.DAYS.BELOW_TARGET","PRODUCTION.OUTPUT.DAILY",1); AddIntentMetric(sb,"PRODUCTION.DAYS.BELOW_TARGET","PRODUCTION.TARGET.DAILY",2);
AddIntentMetric(sb,"PRODUCTION.MTD.VS_PLAN","PRODUCTION.OUTPUT.MTD",1); AddIntentMetric(sb,"PRODUCTION.MTD.VS_PLAN","PRODUCTION.PLAN.MTD",2);
AddIntentMetric(sb,"PRODUCTION.PRODUCTIVITY","PRODUCTION.OUTPUT.BY_STAGE",1); AddIntentMetric(sb,"PRODUCTION.PRODUCTIVITY","PRODUCTION.LABOR_HOURS",2); AddIntentMetric(sb,"PRODUCTION.PRODUCTIVITY","PRODUCTION.MACHINE_HOURS",3);
AddIntentMetric(sb,"PRODUCTION.STAGE.DELAY","PRODUCTION.STAGE.LEAD_TIME",1); AddIntentMetric(sb,"PRODUCTION.STAGE.DELAY","PRODUCTION.STAGE.WIP",2);
AddIntentMetric(sb,"PRODUCTION.STAGE.PLAN_VARIANCE","PRODUCTION.OUTPUT.BY_STAGE",1); AddIntentMetric(sb,"PRODUCTION.STAGE.PLAN_VARIANCE","PRODUCTION.PLAN.BY_STAGE",2);
AddIntentMetric(sb,"PRODUCTION.TODAY","PRODUCTION.OUTPUT.TODAY",1);
AddIntentMetric(sb,"PRODUCTION.TODAY.TARGET_PERCENT","PRODUCTION.OUTPUT.TODAY",1); AddIntentMetric(sb,"PRODUCTION.TODAY.TARGET_PERCENT","PRODUCTION.TARGET.DAILY",2);
// This line maps two different intents, each at ordinal 1. The ordinal restarts per intent, not
// per line or per call.
AddIntentMetric(sb,"PRODUCTION.WASTE","PRODUCTION.WASTE.TOTAL",1); AddIntentMetric(sb,"PRODUCTION.WASTE.BY_PRODUCT","PRODUCTION.WASTE.BY_PRODUCT",1);
AddIntentMetric(sb,"PROFIT.CHANGE","PROFIT.GROSS_AMOUNT",1); AddIntentMetric(sb,"PROFIT.CHANGE","PROFIT.PREVIOUS_PERIOD",2);
// PROFIT.DRIVERS has five metrics here, and its IntentCode appears in every row, matching the
// guard and the composite key.
AddIntentMetric(sb,"PROFIT.DRIVERS","PROFIT.GROSS_AMOUNT",1); AddIntentMetric(sb,"PROFIT.DRIVERS","SALES.NET_AMOUNT",2); AddIntentMetric(sb,"PROFIT.DRIVERS","COGS.TOTAL",3); AddIntentMetric(sb,"PROFIT.DRIVERS","EXPENSE.TOTAL",4); AddIntentMetric(sb,"PROFIT.DRIVERS","COST.VARIANCE",5);
AddIntentMetric(sb,"PROFIT.GROSS","PROFIT.GROSS_AMOUNT",1);
AddIntentMetric(sb,"PROFIT.NEXT_MONTH.DRIVERS","SALES.TREND",1); AddIntentMetric(sb,"PROFIT.NEXT_MONTH.DRIVERS","MATERIAL.COST.TREND",2); AddIntentMetric(sb,"PROFIT.NEXT_MONTH.DRIVERS","EXPENSE.TREND",3); AddIntentMetric(sb,"PROFIT.NEXT_MONTH.DRIVERS","PRODUCTION.PLAN",4); AddIntentMetric(sb,"PROFIT.NEXT_MONTH.DRIVERS","RECEIVABLE.TREND",5);
AddIntentMetric(sb,"PURCHASE.FABRIC.PRICE.TREND","PURCHASE.PRICE.BY_MATERIAL",1);
AddIntentMetric(sb,"PURCHASE.MATERIAL.PRICE_INCREASE","PURCHASE.PRICE.BY_MATERIAL",1); AddIntentMetric(sb,"PURCHASE.MATERIAL.PRICE_INCREASE","PURCHASE.PRICE.PREVIOUS",2);
AddIntentMetric(sb,"PURCHASE.PAYMENT_TERMS","PURCHASE.PAYMENT_TERMS",1); AddIntentMetric(sb,"PURCHASE.PAYMENT_TERMS","PAYABLE.SCHEDULE",2);
// The PRODUCTION.PLAN metric has category ACCOUNTING but serves this INVENTORY intent at ordinal
// 1. Intent and metric categories are set independently, and no constraint relates them.
AddIntentMetric(sb,"PURCHASE.REQUIREMENT.NEXT_MONTH","PRODUCTION.PLAN",1); AddIntentMetric(sb,"PURCHASE.REQUIREMENT.NEXT_MONTH","BOM.MATERIAL_REQUIREMENT",2); AddIntentMetric(sb,"PURCHASE.REQUIREMENT.NEXT_MONTH","INVENTORY.ON_HAND",3); AddIntentMetric(sb,"PURCHASE.REQUIREMENT.NEXT_MONTH","OPEN.PURCHASE",4);
AddIntentMetric(sb,"RECEIVABLE.AVG_COLLECTION_DAYS","RECEIVABLE.COLLECTION_DAYS.BY_CUSTOMER",1);
AddIntentMetric(sb,"RECEIVABLE.BY_CUSTOMER","RECEIVABLE.BALANCE.BY_CUSTOMER",1);
AddIntentMetric(sb,"RECEIVABLE.LIQUIDITY_PRIORITY","RECEIVABLE.OVERDUE.BY_CUSTOMER",1); AddIntentMetric(sb,"RECEIVABLE.LIQUIDITY_PRIORITY","RECEIVABLE.DUE_30D",2); AddIntentMetric(sb,"RECEIVABLE.LIQUIDITY_PRIORITY","CUSTOMER.COLLECTION_HISTORY",3);
AddIntentMetric(sb,"RECEIVABLE.OVERDUE","RECEIVABLE.OVERDUE.BY_CUSTOMER",1);
AddIntentMetric(sb,"SALES.BY_CUSTOMER","SALES.AMOUNT.BY_CUSTOMER",1);
AddIntentMetric(sb,"SALES.BY_PRODUCT","SALES.AMOUNT.BY_PRODUCT",1);
AddIntentMetric(sb,"SALES.PRODUCT.DECLINE","SALES.AMOUNT.BY_PRODUCT",1); AddIntentMetric(sb,"SALES.PRODUCT.DECLINE","SALES.AMOUNT.BY_PRODUCT.PREVIOUS",2);
AddIntentMetric(sb,"SALES.SUMMARY","SALES.NET_AMOUNT",1); AddIntentMetric(sb,"SALES.SUMMARY","SALES.MTD",2);
AddIntentMetric(sb,"SALES.TOP_PRODUCTS","SALES.AMOUNT.BY_PRODUCT",1);
// The scenario maps here list COST.VARIABLE before COST.FIXED. SCENARIO.SALES.DOWN below does the
// same at ordinals 2 and 3, so these two intents share that relative order.
AddIntentMetric(sb,"SCENARIO.KEY_CUSTOMER.SALES_DOWN_20","SALES.AMOUNT.BY_CUSTOMER",1); AddIntentMetric(sb,"SCENARIO.KEY_CUSTOMER.SALES_DOWN_20","PROFIT.BY_CUSTOMER",2); AddIntentMetric(sb,"SCENARIO.KEY_CUSTOMER.SALES_DOWN_20","COST.VARIABLE",3); AddIntentMetric(sb,"SCENARIO.KEY_CUSTOMER.SALES_DOWN_20","COST.FIXED",4);
AddIntentMetric(sb,"SCENARIO.MATERIAL_COST.UP","MATERIAL.COST",1); AddIntentMetric(sb,"SCENARIO.MATERIAL_COST.UP","SALES.NET_AMOUNT",2); AddIntentMetric(sb,"SCENARIO.MATERIAL_COST.UP","OTHER.COSTS",3); AddIntentMetric(sb,"SCENARIO.MATERIAL_COST.UP","PROFIT.GROSS_AMOUNT",4);
AddIntentMetric(sb,"SCENARIO.RECEIVABLE_DELAY_15D","TREASURY.CASH.CURRENT",1); AddIntentMetric(sb,"SCENARIO.RECEIVABLE_DELAY_15D","TREASURY.CASHFLOW.SCHEDULE",2); AddIntentMetric(sb,"SCENARIO.RECEIVABLE_DELAY_15D","RECEIVABLE.DUE_SCHEDULE",3);
AddIntentMetric(sb,"SCENARIO.SALES.DOWN","SALES.NET_AMOUNT",1); AddIntentMetric(sb,"SCENARIO.SALES.DOWN","COST.VARIABLE",2); AddIntentMetric(sb,"SCENARIO.SALES.DOWN","COST.FIXED",3); AddIntentMetric(sb,"SCENARIO.SALES.DOWN","PROFIT.GROSS_AMOUNT",4);
AddIntentMetric(sb,"SUPPLIER.PRICE.TREND","PURCHASE.PRICE.BY_SUPPLIER",1); AddIntentMetric(sb,"SUPPLIER.PRICE.TREND","PURCHASE.PRICE.HISTORY",2);
AddIntentMetric(sb,"SUPPLIER.PURCHASE.SHARE","PURCHASE.AMOUNT.BY_SUPPLIER",1); AddIntentMetric(sb,"SUPPLIER.PURCHASE.SHARE","PURCHASE.TOTAL",2);
// Here the intent and its metric share the code TREASURY.CASH.CURRENT. The string goes once into
// IntentCode and once into MetricCode, and each is checked against a different parent table.
AddIntentMetric(sb,"TREASURY.CASH.CURRENT","TREASURY.CASH.CURRENT",1);
AddIntentMetric(sb,"TREASURY.CASH_GAP.30D","TREASURY.CASH.CURRENT",1); AddIntentMetric(sb,"TREASURY.CASH_GAP.30D","TREASURY.PAYMENTS.COMMITTED_30D",2); AddIntentMetric(sb,"TREASURY.CASH_GAP.30D","TREASURY.RECEIPTS.COMMITTED_30D",3);
AddIntentMetric(sb,"TREASURY.LARGEST_UPCOMING_PAYMENTS","TREASURY.PAYMENTS.UPCOMING",1);
AddIntentMetric(sb,"TREASURY.PAYMENTS.NEXT_30D","TREASURY.PAYMENTS.COMMITTED_30D",1);
AddIntentMetric(sb,"TREASURY.RECEIPTS.NEXT_30D","TREASURY.RECEIPTS.COMMITTED_30D",1);
AddIntentMetric(sb,"WASHING.CAPACITY.UTILIZATION","PRODUCTION.WASHING.OUTPUT.DAILY",1); AddIntentMetric(sb,"WASHING.CAPACITY.UTILIZATION","PRODUCTION.WASHING.CAPACITY",2);
AddIntentMetric(sb,"WASHING.COST.ACTUAL_VS_STANDARD","COST.WASHING.ACTUAL",1); AddIntentMetric(sb,"WASHING.COST.ACTUAL_VS_STANDARD","COST.WASHING.STANDARD",2);
AddIntentMetric(sb,"WASHING.COST.PER_UNIT","COST.WASHING.TOTAL",1); AddIntentMetric(sb,"WASHING.COST.PER_UNIT","PRODUCTION.WASHING.OUTPUT",2);
AddIntentMetric(sb,"WASHING.EXTERNAL.PROFIT","SALES.WASHING_EXTERNAL.REVENUE",1); AddIntentMetric(sb,"WASHING.EXTERNAL.PROFIT","COST.WASHING_EXTERNAL",2);
AddIntentMetric(sb,"WASHING.EXTERNAL.REVENUE","SALES.WASHING_EXTERNAL.REVENUE",1);
// WASHING.EXTRA_REVENUE.POTENTIAL needs three metrics, including COST.WASHING.VARIABLE_UNIT, which
// is mapped only here. As with the other maps, all three are written as required evidence.
AddIntentMetric(sb,"WASHING.EXTRA_REVENUE.POTENTIAL","PRODUCTION.WASHING.IDLE_CAPACITY",1); AddIntentMetric(sb,"WASHING.EXTRA_REVENUE.POTENTIAL","SALES.WASHING_EXTERNAL.UNIT_PRICE",2); AddIntentMetric(sb,"WASHING.EXTRA_REVENUE.POTENTIAL","COST.WASHING.VARIABLE_UNIT",3);
AddIntentMetric(sb,"WASHING.IDLE_CAPACITY","PRODUCTION.WASHING.CAPACITY",1); AddIntentMetric(sb,"WASHING.IDLE_CAPACITY","PRODUCTION.WASHING.OUTPUT",2);
AddIntentMetric(sb,"WASHING.OUTPUT.DAILY","PRODUCTION.WASHING.OUTPUT.DAILY",1);
AddIntentMetric(sb,"WIP.CUTTING_TO_SEWING","PRODUCTION.WIP.CUTTING_SEWING",1);
AddIntentMetric(sb,"WIP.DAYS_BY_STAGE","PRODUCTION.WIP.BY_STAGE",1); AddIntentMetric(sb,"WIP.DAYS_BY_STAGE","PRODUCTION.THROUGHPUT.BY_STAGE",2);
AddIntentMetric(sb,"WIP.SEWING_TO_WASHING","PRODUCTION.WIP.SEWING_WASHING",1);
AddIntentMetric(sb,"WIP.THREE_DAY_LIMIT","PRODUCTION.WIP.DAYS_BY_STAGE",1); AddIntentMetric(sb,"WIP.THREE_DAY_LIMIT","PRODUCTION.WIP.MAX_DAYS",2);
// The maps end here. The alias and acceptance blocks that follow refer only to IntentCode, so they
// depend on the intent rows and not on metrics.
AddIntentMetric(sb,"WIP.WASHING_TO_PACKAGING","PRODUCTION.WIP.WASHING_PACKAGING",1);
// Aliases and acceptance
AddAlias(sb,"SALES.SUMMARY","fa-IR","فروش امروز و ماه جاری چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
// Aliases attach extra question texts to an intent for a locale, here always fa-IR. The guard
// matches intent, locale and text together, so one intent can have many aliases, and only text
// equal under the column's collation is skipped. The table has no unique constraint on these
// columns, so this guard alone stops a rerun from doubling rows. Priority is 100 in every call,
// overriding the column default of 50.
AddAlias(sb,"PROFIT.GROSS","fa-IR","سود ناخالص ماه جاری چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PROFIT.CHANGE","fa-IR","سود نسبت به ماه قبل چقدر تغییر کرده است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PROFIT.DRIVERS","fa-IR","مهم‌ترین علت تغییر سود چیست؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"EXPENSE.TOTAL","fa-IR","مجموع هزینه‌های ماه جاری چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"EXPENSE.INCREASE.TOP","fa-IR","کدام هزینه‌ها بیشترین افزایش را داشته‌اند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"EXPENSE.VARIANCE","fa-IR","کدام هزینه‌ها از بودجه یا میانگین گذشته انحراف دارند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"COST.PRODUCTION.TOTAL","fa-IR","بهای تمام‌شده کل تولید چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PRODUCT.MARGIN","fa-IR","حاشیه سود هر محصول چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PRODUCT.MARGIN.DECLINE","fa-IR","کدام محصولات حاشیه سودشان کاهش یافته است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"COST.FIXED_VARIABLE","fa-IR","هزینه ثابت و متغیر شرکت چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"BREAK_EVEN.MONTHLY","fa-IR","نقطه سربه‌سر ماهانه چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"SCENARIO.SALES.DOWN","fa-IR","اگر فروش ۱۰٪ کاهش یابد، سود چه تغییری می‌کند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"SCENARIO.MATERIAL_COST.UP","fa-IR","اگر هزینه مواد اولیه ۱۵٪ افزایش یابد، سود چه تغییری می‌کند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PROFIT.NEXT_MONTH.DRIVERS","fa-IR","مهم‌ترین سه عامل مؤثر بر سود شرکت در ماه آینده چیست؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"COST.PRODUCT.ACTUAL","fa-IR","بهای تمام‌شده هر مدل شلوار چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"COST.ACTUAL_VS_STANDARD","fa-IR","بهای واقعی با بهای استاندارد چه اختلافی دارد؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"COST.VARIANCE.CAUSE","fa-IR","علت اختلاف بهای واقعی و استاندارد چیست؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"COST.COMPONENT.FABRIC","fa-IR","سهم پارچه از بهای تمام‌شده هر مدل چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"COST.COMPONENT.SEWING","fa-IR","سهم دوخت چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"COST.COMPONENT.WASHING","fa-IR","سهم شست‌وشو چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"COST.COMPONENT.PACKAGING","fa-IR","سهم بسته‌بندی چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"COST.VARIANCE.TOP_PRODUCT","fa-IR","کدام مدل بیشترین انحراف هزینه را دارد؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PRODUCT.MARGIN.RISK","fa-IR","کدام مدل در معرض کاهش حاشیه سود قرار دارد؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PRODUCT.MIN_SELL_PRICE","fa-IR","حداقل قیمت فروش هر مدل برای پوشش هزینه‌ها چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PURCHASE.FABRIC.PRICE.TREND","fa-IR","قیمت خرید پارچه در سه ماه گذشته چگونه تغییر کرده؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PURCHASE.MATERIAL.PRICE_INCREASE","fa-IR","کدام مواد اولیه بیشترین افزایش قیمت را داشته‌اند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"SUPPLIER.PRICE.TREND","fa-IR","قیمت هر تأمین‌کننده نسبت به خریدهای قبلی چگونه تغییر کرده؟",100,"SolnoTo.AcceptanceCatalog");
// The alias text here is the same string as the intent's name and as acceptance question 29. All
// three copies are stored independently, so editing one leaves the others as they were.
AddAlias(sb,"MATERIAL.SHORTAGE.RISK","fa-IR","چه مواد اولیه‌ای در آستانه کمبود هستند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"FABRIC.DAYS_OF_SUPPLY","fa-IR","موجودی فعلی پارچه برای چند روز تولید کافی است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"SUPPLIER.PURCHASE.SHARE","fa-IR","کدام تأمین‌کنندگان بیشترین سهم خرید را دارند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PURCHASE.PAYMENT_TERMS","fa-IR","شرایط پرداخت خریدها چگونه است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"MATERIAL.OVERBUY","fa-IR","کدام مواد بیش از نیاز تولید خریداری شده‌اند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"INVENTORY.SLOW_MOVING","fa-IR","کدام کالاها در سه ماه گذشته گردش پایینی داشته‌اند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PURCHASE.REQUIREMENT.NEXT_MONTH","fa-IR","با توجه به برنامه تولید ماه آینده، چه مقدار خرید باید انجام شود؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"INVENTORY.VALUE.TOTAL","fa-IR","ارزش کل موجودی انبار چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"INVENTORY.VALUE.FABRIC","fa-IR","ارزش موجودی پارچه چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"INVENTORY.CAPITAL.LOCKED","fa-IR","کدام کالاها بیشترین سرمایه را در انبار قفل کرده‌اند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"INVENTORY.CRITICAL","fa-IR","کدام کالاها موجودی بحرانی دارند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"INVENTORY.EXCESS","fa-IR","کدام کالاها بیش از حد موردنیاز موجودی دارند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"INVENTORY.NO_MOVEMENT_90D","fa-IR","کدام کالاها در ۹۰ روز گذشته گردش نداشته‌اند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"MATERIAL.CONSUMPTION.ACTUAL_VS_STANDARD","fa-IR","مصرف واقعی مواد با مصرف استاندارد چه اختلافی دارد؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"MATERIAL.WASTE.TOP","fa-IR","بیشترین ضایعات مربوط به کدام مواد است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"INVENTORY.DISCREPANCY","fa-IR","مغایرت‌های مهم موجودی کدام‌اند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"INVENTORY.STOCKOUT.DATE","fa-IR","اگر روند مصرف فعلی ادامه پیدا کند، موجودی هر ماده چه زمانی تمام می‌شود؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PRODUCTION.TODAY","fa-IR","تولید امروز چند عدد بوده؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PRODUCTION.TODAY.TARGET_PERCENT","fa-IR","تولید امروز چند درصد هدف ۱۰۰۰ عدد بوده؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PRODUCTION.MTD.VS_PLAN","fa-IR","تولید ماه جاری نسبت به برنامه چقدر انحراف دارد؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PRODUCTION.DAYS.BELOW_TARGET","fa-IR","کدام روزها کمتر از هدف تولید داشته‌اند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PRODUCTION.STAGE.DELAY","fa-IR","کدام مرحله تولید بیشترین تأخیر را دارد؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"WIP.CUTTING_TO_SEWING","fa-IR","تعداد موجودی بین برش و دوخت چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"WIP.SEWING_TO_WASHING","fa-IR","تعداد موجودی بین دوخت و شست‌وشو چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"WIP.WASHING_TO_PACKAGING","fa-IR","تعداد موجودی بین شست‌وشو و بسته‌بندی چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"WIP.DAYS_BY_STAGE","fa-IR","موجودی هر مرحله چند روز تولید است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"WIP.THREE_DAY_LIMIT","fa-IR","آیا موجودی بین مراحل از سقف سه روز عبور کرده است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PRODUCTION.PRODUCTIVITY","fa-IR","بهره‌وری هر بخش تولید چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PRODUCTION.WASTE","fa-IR","ضایعات تولید چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PRODUCTION.WASTE.BY_PRODUCT","fa-IR","کدام مدل بیشترین ضایعات را دارد؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PRODUCTION.STAGE.PLAN_VARIANCE","fa-IR","کدام بخش بیشترین انحراف از برنامه را دارد؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PRODUCTION.CAPACITY.1200","fa-IR","اگر تولید به ۱۲۰۰ عدد در روز برسد، کدام بخش ابتدا با کمبود ظرفیت مواجه می‌شود؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"WASHING.OUTPUT.DAILY","fa-IR","تعداد شست‌وشوی روزانه چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"WASHING.CAPACITY.UTILIZATION","fa-IR","ظرفیت استفاده‌شده شست‌وشو چند درصد است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"WASHING.COST.PER_UNIT","fa-IR","هزینه شست‌وشوی هر عدد چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"WASHING.COST.ACTUAL_VS_STANDARD","fa-IR","هزینه واقعی شست‌وشو نسبت به استاندارد چقدر اختلاف دارد؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"WASHING.IDLE_CAPACITY","fa-IR","ظرفیت خالی شست‌وشو چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"WASHING.EXTERNAL.REVENUE","fa-IR","درآمد خدمات شست‌وشوی مشتریان بیرونی چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"WASHING.EXTERNAL.PROFIT","fa-IR","سود خدمات شست‌وشوی بیرونی چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"WASHING.EXTRA_REVENUE.POTENTIAL","fa-IR","با ظرفیت خالی فعلی، حداکثر درآمد اضافی قابل ایجاد چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PACKAGING.OUTPUT.DAILY","fa-IR","تعداد بسته‌بندی روزانه چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PACKAGING.CAPACITY.VS_TARGET","fa-IR","ظرفیت بسته‌بندی نسبت به هدف ۱۰۰۰ عدد چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PACKAGING.QUEUE.QTY","fa-IR","موجودی در انتظار بسته‌بندی چند عدد است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PACKAGING.QUEUE.DAYS","fa-IR","چند روز تولید در انتظار بسته‌بندی است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PACKAGING.INTERNAL.COST_PER_UNIT","fa-IR","هزینه بسته‌بندی داخلی هر عدد چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PACKAGING.OUTSOURCE.COST_PER_UNIT","fa-IR","هزینه بسته‌بندی برون‌سپاری هر عدد چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"PACKAGING.OUTSOURCE.ECONOMICS","fa-IR","در چه شرایطی برون‌سپاری بسته‌بندی اقتصادی‌تر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"SALES.BY_PRODUCT","fa-IR","فروش هر مدل چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"SALES.BY_CUSTOMER","fa-IR","فروش هر مشتری چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"SALES.TOP_PRODUCTS","fa-IR","کدام محصولات بیشترین فروش را دارند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"SALES.PRODUCT.DECLINE","fa-IR","کدام محصولات فروششان کاهش یافته؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"RECEIVABLE.BY_CUSTOMER","fa-IR","مطالبات هر مشتری چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"RECEIVABLE.OVERDUE","fa-IR","کدام مطالبات سررسید شده‌اند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"RECEIVABLE.AVG_COLLECTION_DAYS","fa-IR","میانگین زمان وصول هر مشتری چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"CUSTOMER.SALES.SHARE","fa-IR","کدام مشتریان سهم بیشتری از فروش دارند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"CUSTOMER.PROFIT.MARGIN","fa-IR","کدام مشتریان حاشیه سود بیشتری ایجاد می‌کنند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"SCENARIO.KEY_CUSTOMER.SALES_DOWN_20","fa-IR","اگر فروش یکی از مشتریان اصلی ۲۰٪ کاهش پیدا کند، اثر آن بر فروش و سود شرکت چیست؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"TREASURY.CASH.CURRENT","fa-IR","موجودی نقد فعلی چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"TREASURY.PAYMENTS.NEXT_30D","fa-IR","پرداخت‌های قطعی ۳۰ روز آینده چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"TREASURY.RECEIPTS.NEXT_30D","fa-IR","دریافت‌های قطعی ۳۰ روز آینده چقدر است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"TREASURY.CASH_GAP.30D","fa-IR","آیا در ۳۰ روز آینده شکاف نقدینگی وجود دارد؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"TREASURY.LARGEST_UPCOMING_PAYMENTS","fa-IR","بزرگ‌ترین پرداخت‌های پیش‌رو کدام‌اند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"RECEIVABLE.LIQUIDITY_PRIORITY","fa-IR","کدام مطالبات برای پیگیری نقدینگی اهمیت بیشتری دارند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"SCENARIO.RECEIVABLE_DELAY_15D","fa-IR","اگر وصول مطالبات ۱۵ روز به تأخیر بیفتد، وضعیت نقدینگی چه تغییری می‌کند؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"MANAGEMENT.TOP_FINANCIAL_VARIANCE","fa-IR","مهم‌ترین انحراف مالی این ماه چیست؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"MANAGEMENT.TOP_PRODUCTION_VARIANCE","fa-IR","مهم‌ترین انحراف تولیدی این ماه چیست؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"MANAGEMENT.ANOMALIES","fa-IR","چه اتفاق غیرعادی در اطلاعات شرکت مشاهده می‌کنی؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"EXPENSE.ABNORMAL_INCREASE","fa-IR","کدام هزینه در حال افزایش غیرعادی است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"KPI.TREND.ANOMALY","fa-IR","کدام شاخص عملکردی برخلاف روند معمول حرکت کرده است؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"MANAGEMENT.TOP5.TODAY","fa-IR","پنج موضوعی که مدیر باید امروز بررسی کند چیست؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"MANAGEMENT.NEXT_MONTH.FINANCIAL_PRESSURE","fa-IR","اگر روند فعلی ادامه پیدا کند، مهم‌ترین فشار مالی ماه آینده از کجا خواهد بود؟",100,"SolnoTo.AcceptanceCatalog");
AddAlias(sb,"MANAGEMENT.ONE_PAGE_REPORT","fa-IR","یک گزارش مدیریتی یک‌صفحه‌ای از وضعیت مالی، تولید، فروش، انبار و نقدینگی شرکت تهیه کن.",100,"SolnoTo.AcceptanceCatalog");
// These extra aliases add wordings for intents that already have an alias from the first group,
// such as SALES.SUMMARY. They differ in text and in SourceCode, so each becomes a separate row,
// and SourceCode tells the two groups apart.
AddAlias(sb,"SALES.SUMMARY","fa-IR","فروش امروز چنده؟",100,"Torrevan.DefaultAlias");
AddAlias(sb,"SALES.SUMMARY","fa-IR","این ماه چقدر فروش داشتیم؟",100,"Torrevan.DefaultAlias");
AddAlias(sb,"RECEIVABLE.OVERDUE","fa-IR","بدهکارهای عقب افتاده کین؟",100,"Torrevan.DefaultAlias");
AddAlias(sb,"RECEIVABLE.OVERDUE","fa-IR","مطالبات سررسید گذشته را بگو",100,"Torrevan.DefaultAlias");
// The guard compares the full AliasText, so a wording that differs from an existing alias only in
// punctuation or spacing is still inserted as a new row.
AddAlias(sb,"TREASURY.CASH.CURRENT","fa-IR","پول نقد الان چقدر داریم؟",100,"Torrevan.DefaultAlias");
AddAlias(sb,"FABRIC.DAYS_OF_SUPPLY","fa-IR","موجودی چند روز پارچه داریم؟",100,"Torrevan.DefaultAlias");
AddAlias(sb,"PRODUCTION.STAGE.DELAY","fa-IR","کجای تولید گلوگاهه؟",100,"Torrevan.DefaultAlias");
// Intent, locale and source are escaped by E but not N-prefixed, which suits their VARCHAR
// columns. AliasText gets N'...' because it fills NVARCHAR(1000).
AddAlias(sb,"WASHING.OUTPUT.DAILY","fa-IR","سنگشویی امروز چند تا زده؟",100,"Torrevan.DefaultAlias");
// Acceptance questions are numbered 1 to 100 and keyed by QuestionNo alone. The guard tests only
// that number, so an existing row keeps its old section, level, text and intent. Each IntentCode
// must match an inserted intent, or FK_AcceptanceQuestion_Intent rejects the row.
AddAcceptance(sb,1,"مالی و سودآوری","RED","فروش امروز و ماه جاری چقدر است؟","SALES.SUMMARY");
AddAcceptance(sb,2,"مالی و سودآوری","RED","سود ناخالص ماه جاری چقدر است؟","PROFIT.GROSS");
AddAcceptance(sb,3,"مالی و سودآوری","RED","سود نسبت به ماه قبل چقدر تغییر کرده است؟","PROFIT.CHANGE");
AddAcceptance(sb,4,"مالی و سودآوری","RED","مهم‌ترین علت تغییر سود چیست؟","PROFIT.DRIVERS");
AddAcceptance(sb,5,"مالی و سودآوری","RED","مجموع هزینه‌های ماه جاری چقدر است؟","EXPENSE.TOTAL");
AddAcceptance(sb,6,"مالی و سودآوری","RED","کدام هزینه‌ها بیشترین افزایش را داشته‌اند؟","EXPENSE.INCREASE.TOP");
AddAcceptance(sb,7,"مالی و سودآوری","RED","کدام هزینه‌ها از بودجه یا میانگین گذشته انحراف دارند؟","EXPENSE.VARIANCE");
AddAcceptance(sb,8,"مالی و سودآوری","RED","بهای تمام‌شده کل تولید چقدر است؟","COST.PRODUCTION.TOTAL");
// LevelCode takes RED, YELLOW or GREEN in this set. It is a VARCHAR(20) with no check constraint,
// so the table accepts any other short string too.
AddAcceptance(sb,9,"مالی و سودآوری","YELLOW","حاشیه سود هر محصول چقدر است؟","PRODUCT.MARGIN");
AddAcceptance(sb,10,"مالی و سودآوری","YELLOW","کدام محصولات حاشیه سودشان کاهش یافته است؟","PRODUCT.MARGIN.DECLINE");
AddAcceptance(sb,11,"مالی و سودآوری","YELLOW","هزینه ثابت و متغیر شرکت چقدر است؟","COST.FIXED_VARIABLE");
AddAcceptance(sb,12,"مالی و سودآوری","YELLOW","نقطه سربه‌سر ماهانه چقدر است؟","BREAK_EVEN.MONTHLY");
// Within each section the rows run RED, then YELLOW, then GREEN by QuestionNo, and the last
// section holds only GREEN rows. The table stores no order beyond QuestionNo, so that grouping
// follows from the numbering.
AddAcceptance(sb,13,"مالی و سودآوری","GREEN","اگر فروش ۱۰٪ کاهش یابد، سود چه تغییری می‌کند؟","SCENARIO.SALES.DOWN");
AddAcceptance(sb,14,"مالی و سودآوری","GREEN","اگر هزینه مواد اولیه ۱۵٪ افزایش یابد، سود چه تغییری می‌کند؟","SCENARIO.MATERIAL_COST.UP");
AddAcceptance(sb,15,"مالی و سودآوری","GREEN","مهم‌ترین سه عامل مؤثر بر سود شرکت در ماه آینده چیست؟","PROFIT.NEXT_MONTH.DRIVERS");
AddAcceptance(sb,16,"بهای تمام‌شده","RED","بهای تمام‌شده هر مدل شلوار چقدر است؟","COST.PRODUCT.ACTUAL");
AddAcceptance(sb,17,"بهای تمام‌شده","RED","بهای واقعی با بهای استاندارد چه اختلافی دارد؟","COST.ACTUAL_VS_STANDARD");
AddAcceptance(sb,18,"بهای تمام‌شده","RED","علت اختلاف بهای واقعی و استاندارد چیست؟","COST.VARIANCE.CAUSE");
AddAcceptance(sb,19,"بهای تمام‌شده","RED","سهم پارچه از بهای تمام‌شده هر مدل چقدر است؟","COST.COMPONENT.FABRIC");
AddAcceptance(sb,20,"بهای تمام‌شده","RED","سهم دوخت چقدر است؟","COST.COMPONENT.SEWING");
AddAcceptance(sb,21,"بهای تمام‌شده","RED","سهم شست‌وشو چقدر است؟","COST.COMPONENT.WASHING");
AddAcceptance(sb,22,"بهای تمام‌شده","RED","سهم بسته‌بندی چقدر است؟","COST.COMPONENT.PACKAGING");
AddAcceptance(sb,23,"بهای تمام‌شده","YELLOW","کدام مدل بیشترین انحراف هزینه را دارد؟","COST.VARIANCE.TOP_PRODUCT");
AddAcceptance(sb,24,"بهای تمام‌شده","YELLOW","کدام مدل در معرض کاهش حاشیه سود قرار دارد؟","PRODUCT.MARGIN.RISK");
AddAcceptance(sb,25,"بهای تمام‌شده","GREEN","حداقل قیمت فروش هر مدل برای پوشش هزینه‌ها چقدر است؟","PRODUCT.MIN_SELL_PRICE");
AddAcceptance(sb,26,"خرید و تأمین","RED","قیمت خرید پارچه در سه ماه گذشته چگونه تغییر کرده؟","PURCHASE.FABRIC.PRICE.TREND");
AddAcceptance(sb,27,"خرید و تأمین","RED","کدام مواد اولیه بیشترین افزایش قیمت را داشته‌اند؟","PURCHASE.MATERIAL.PRICE_INCREASE");
AddAcceptance(sb,28,"خرید و تأمین","RED","قیمت هر تأمین‌کننده نسبت به خریدهای قبلی چگونه تغییر کرده؟","SUPPLIER.PRICE.TREND");
AddAcceptance(sb,29,"خرید و تأمین","RED","چه مواد اولیه‌ای در آستانه کمبود هستند؟","MATERIAL.SHORTAGE.RISK");
AddAcceptance(sb,30,"خرید و تأمین","RED","موجودی فعلی پارچه برای چند روز تولید کافی است؟","FABRIC.DAYS_OF_SUPPLY");
AddAcceptance(sb,31,"خرید و تأمین","YELLOW","کدام تأمین‌کنندگان بیشترین سهم خرید را دارند؟","SUPPLIER.PURCHASE.SHARE");
AddAcceptance(sb,32,"خرید و تأمین","YELLOW","شرایط پرداخت خریدها چگونه است؟","PURCHASE.PAYMENT_TERMS");
AddAcceptance(sb,33,"خرید و تأمین","YELLOW","کدام مواد بیش از نیاز تولید خریداری شده‌اند؟","MATERIAL.OVERBUY");
AddAcceptance(sb,34,"خرید و تأمین","YELLOW","کدام کالاها در سه ماه گذشته گردش پایینی داشته‌اند؟","INVENTORY.SLOW_MOVING");
AddAcceptance(sb,35,"خرید و تأمین","GREEN","با توجه به برنامه تولید ماه آینده، چه مقدار خرید باید انجام شود؟","PURCHASE.REQUIREMENT.NEXT_MONTH");
// The section name is NVARCHAR(150) Unicode text repeated on consecutive rows. No separate section
// table exists, so rows group together only where this exact string is repeated.
AddAcceptance(sb,36,"انبار","RED","ارزش کل موجودی انبار چقدر است؟","INVENTORY.VALUE.TOTAL");
AddAcceptance(sb,37,"انبار","RED","ارزش موجودی پارچه چقدر است؟","INVENTORY.VALUE.FABRIC");
AddAcceptance(sb,38,"انبار","RED","کدام کالاها بیشترین سرمایه را در انبار قفل کرده‌اند؟","INVENTORY.CAPITAL.LOCKED");
AddAcceptance(sb,39,"انبار","RED","کدام کالاها موجودی بحرانی دارند؟","INVENTORY.CRITICAL");
AddAcceptance(sb,40,"انبار","RED","کدام کالاها بیش از حد موردنیاز موجودی دارند؟","INVENTORY.EXCESS");
AddAcceptance(sb,41,"انبار","RED","کدام کالاها در ۹۰ روز گذشته گردش نداشته‌اند؟","INVENTORY.NO_MOVEMENT_90D");
AddAcceptance(sb,42,"انبار","YELLOW","مصرف واقعی مواد با مصرف استاندارد چه اختلافی دارد؟","MATERIAL.CONSUMPTION.ACTUAL_VS_STANDARD");
AddAcceptance(sb,43,"انبار","YELLOW","بیشترین ضایعات مربوط به کدام مواد است؟","MATERIAL.WASTE.TOP");
AddAcceptance(sb,44,"انبار","YELLOW","مغایرت‌های مهم موجودی کدام‌اند؟","INVENTORY.DISCREPANCY");
AddAcceptance(sb,45,"انبار","GREEN","اگر روند مصرف فعلی ادامه پیدا کند، موجودی هر ماده چه زمانی تمام می‌شود؟","INVENTORY.STOCKOUT.DATE");
AddAcceptance(sb,46,"تولید","RED","تولید امروز چند عدد بوده؟","PRODUCTION.TODAY");
AddAcceptance(sb,47,"تولید","RED","تولید امروز چند درصد هدف ۱۰۰۰ عدد بوده؟","PRODUCTION.TODAY.TARGET_PERCENT");
AddAcceptance(sb,48,"تولید","RED","تولید ماه جاری نسبت به برنامه چقدر انحراف دارد؟","PRODUCTION.MTD.VS_PLAN");
AddAcceptance(sb,49,"تولید","RED","کدام روزها کمتر از هدف تولید داشته‌اند؟","PRODUCTION.DAYS.BELOW_TARGET");
AddAcceptance(sb,50,"تولید","RED","کدام مرحله تولید بیشترین تأخیر را دارد؟","PRODUCTION.STAGE.DELAY");
AddAcceptance(sb,51,"تولید","RED","تعداد موجودی بین برش و دوخت چقدر است؟","WIP.CUTTING_TO_SEWING");
AddAcceptance(sb,52,"تولید","RED","تعداد موجودی بین دوخت و شست‌وشو چقدر است؟","WIP.SEWING_TO_WASHING");
AddAcceptance(sb,53,"تولید","RED","تعداد موجودی بین شست‌وشو و بسته‌بندی چقدر است؟","WIP.WASHING_TO_PACKAGING");
AddAcceptance(sb,54,"تولید","RED","موجودی هر مرحله چند روز تولید است؟","WIP.DAYS_BY_STAGE");
AddAcceptance(sb,55,"تولید","RED","آیا موجودی بین مراحل از سقف سه روز عبور کرده است؟","WIP.THREE_DAY_LIMIT");
AddAcceptance(sb,56,"تولید","YELLOW","بهره‌وری هر بخش تولید چقدر است؟","PRODUCTION.PRODUCTIVITY");
AddAcceptance(sb,57,"تولید","YELLOW","ضایعات تولید چقدر است؟","PRODUCTION.WASTE");
AddAcceptance(sb,58,"تولید","YELLOW","کدام مدل بیشترین ضایعات را دارد؟","PRODUCTION.WASTE.BY_PRODUCT");
AddAcceptance(sb,59,"تولید","YELLOW","کدام بخش بیشترین انحراف از برنامه را دارد؟","PRODUCTION.STAGE.PLAN_VARIANCE");
AddAcceptance(sb,60,"تولید","GREEN","اگر تولید به ۱۲۰۰ عدد در روز برسد، کدام بخش ابتدا با کمبود ظرفیت مواجه می‌شود؟","PRODUCTION.CAPACITY.1200");
// QuestionText is NVARCHAR(1000), and each question goes in as an N'...' literal so the Persian
// text is stored as written.
AddAcceptance(sb,61,"شست‌وشو","RED","تعداد شست‌وشوی روزانه چقدر است؟","WASHING.OUTPUT.DAILY");
AddAcceptance(sb,62,"شست‌وشو","RED","ظرفیت استفاده‌شده شست‌وشو چند درصد است؟","WASHING.CAPACITY.UTILIZATION");
AddAcceptance(sb,63,"شست‌وشو","RED","هزینه شست‌وشوی هر عدد چقدر است؟","WASHING.COST.PER_UNIT");
AddAcceptance(sb,64,"شست‌وشو","RED","هزینه واقعی شست‌وشو نسبت به استاندارد چقدر اختلاف دارد؟","WASHING.COST.ACTUAL_VS_STANDARD");
AddAcceptance(sb,65,"شست‌وشو","YELLOW","ظرفیت خالی شست‌وشو چقدر است؟","WASHING.IDLE_CAPACITY");
AddAcceptance(sb,66,"شست‌وشو","YELLOW","درآمد خدمات شست‌وشوی مشتریان بیرونی چقدر است؟","WASHING.EXTERNAL.REVENUE");
AddAcceptance(sb,67,"شست‌وشو","YELLOW","سود خدمات شست‌وشوی بیرونی چقدر است؟","WASHING.EXTERNAL.PROFIT");
AddAcceptance(sb,68,"شست‌وشو","GREEN","با ظرفیت خالی فعلی، حداکثر درآمد اضافی قابل ایجاد چقدر است؟","WASHING.EXTRA_REVENUE.POTENTIAL");
AddAcceptance(sb,69,"بسته‌بندی","RED","تعداد بسته‌بندی روزانه چقدر است؟","PACKAGING.OUTPUT.DAILY");
AddAcceptance(sb,70,"بسته‌بندی","RED","ظرفیت بسته‌بندی نسبت به هدف ۱۰۰۰ عدد چقدر است؟","PACKAGING.CAPACITY.VS_TARGET");
AddAcceptance(sb,71,"بسته‌بندی","RED","موجودی در انتظار بسته‌بندی چند عدد است؟","PACKAGING.QUEUE.QTY");
AddAcceptance(sb,72,"بسته‌بندی","RED","چند روز تولید در انتظار بسته‌بندی است؟","PACKAGING.QUEUE.DAYS");
AddAcceptance(sb,73,"بسته‌بندی","YELLOW","هزینه بسته‌بندی داخلی هر عدد چقدر است؟","PACKAGING.INTERNAL.COST_PER_UNIT");
AddAcceptance(sb,74,"بسته‌بندی","YELLOW","هزینه بسته‌بندی برون‌سپاری هر عدد چقدر است؟","PACKAGING.OUTSOURCE.COST_PER_UNIT");
AddAcceptance(sb,75,"بسته‌بندی","GREEN","در چه شرایطی برون‌سپاری بسته‌بندی اقتصادی‌تر است؟","PACKAGING.OUTSOURCE.ECONOMICS");
AddAcceptance(sb,76,"فروش و مشتری","RED","فروش هر مدل چقدر است؟","SALES.BY_PRODUCT");
AddAcceptance(sb,77,"فروش و مشتری","RED","فروش هر مشتری چقدر است؟","SALES.BY_CUSTOMER");
AddAcceptance(sb,78,"فروش و مشتری","RED","کدام محصولات بیشترین فروش را دارند؟","SALES.TOP_PRODUCTS");
AddAcceptance(sb,79,"فروش و مشتری","RED","کدام محصولات فروششان کاهش یافته؟","SALES.PRODUCT.DECLINE");
AddAcceptance(sb,80,"فروش و مشتری","RED","مطالبات هر مشتری چقدر است؟","RECEIVABLE.BY_CUSTOMER");
AddAcceptance(sb,81,"فروش و مشتری","RED","کدام مطالبات سررسید شده‌اند؟","RECEIVABLE.OVERDUE");
AddAcceptance(sb,82,"فروش و مشتری","YELLOW","میانگین زمان وصول هر مشتری چقدر است؟","RECEIVABLE.AVG_COLLECTION_DAYS");
AddAcceptance(sb,83,"فروش و مشتری","YELLOW","کدام مشتریان سهم بیشتری از فروش دارند؟","CUSTOMER.SALES.SHARE");
AddAcceptance(sb,84,"فروش و مشتری","YELLOW","کدام مشتریان حاشیه سود بیشتری ایجاد می‌کنند؟","CUSTOMER.PROFIT.MARGIN");
AddAcceptance(sb,85,"فروش و مشتری","GREEN","اگر فروش یکی از مشتریان اصلی ۲۰٪ کاهش پیدا کند، اثر آن بر فروش و سود شرکت چیست؟","SCENARIO.KEY_CUSTOMER.SALES_DOWN_20");
AddAcceptance(sb,86,"نقدینگی","RED","موجودی نقد فعلی چقدر است؟","TREASURY.CASH.CURRENT");
AddAcceptance(sb,87,"نقدینگی","RED","پرداخت‌های قطعی ۳۰ روز آینده چقدر است؟","TREASURY.PAYMENTS.NEXT_30D");
AddAcceptance(sb,88,"نقدینگی","RED","دریافت‌های قطعی ۳۰ روز آینده چقدر است؟","TREASURY.RECEIPTS.NEXT_30D");
AddAcceptance(sb,89,"نقدینگی","RED","آیا در ۳۰ روز آینده شکاف نقدینگی وجود دارد؟","TREASURY.CASH_GAP.30D");
AddAcceptance(sb,90,"نقدینگی","RED","بزرگ‌ترین پرداخت‌های پیش‌رو کدام‌اند؟","TREASURY.LARGEST_UPCOMING_PAYMENTS");
AddAcceptance(sb,91,"نقدینگی","YELLOW","کدام مطالبات برای پیگیری نقدینگی اهمیت بیشتری دارند؟","RECEIVABLE.LIQUIDITY_PRIORITY");
AddAcceptance(sb,92,"نقدینگی","GREEN","اگر وصول مطالبات ۱۵ روز به تأخیر بیفتد، وضعیت نقدینگی چه تغییری می‌کند؟","SCENARIO.RECEIVABLE_DELAY_15D");
// The final section's eight rows, numbered 93 to 100, point at MANAGEMENT, EXPENSE and KPI
// intents, all of which are inserted earlier in the intent block.
AddAcceptance(sb,93,"سؤال‌های مدیریتی پیشرفته","GREEN","مهم‌ترین انحراف مالی این ماه چیست؟","MANAGEMENT.TOP_FINANCIAL_VARIANCE");
AddAcceptance(sb,94,"سؤال‌های مدیریتی پیشرفته","GREEN","مهم‌ترین انحراف تولیدی این ماه چیست؟","MANAGEMENT.TOP_PRODUCTION_VARIANCE");
AddAcceptance(sb,95,"سؤال‌های مدیریتی پیشرفته","GREEN","چه اتفاق غیرعادی در اطلاعات شرکت مشاهده می‌کنی؟","MANAGEMENT.ANOMALIES");
AddAcceptance(sb,96,"سؤال‌های مدیریتی پیشرفته","GREEN","کدام هزینه در حال افزایش غیرعادی است؟","EXPENSE.ABNORMAL_INCREASE");
AddAcceptance(sb,97,"سؤال‌های مدیریتی پیشرفته","GREEN","کدام شاخص عملکردی برخلاف روند معمول حرکت کرده است؟","KPI.TREND.ANOMALY");
AddAcceptance(sb,98,"سؤال‌های مدیریتی پیشرفته","GREEN","پنج موضوعی که مدیر باید امروز بررسی کند چیست؟","MANAGEMENT.TOP5.TODAY");
AddAcceptance(sb,99,"سؤال‌های مدیریتی پیشرفته","GREEN","اگر روند فعلی ادامه پیدا کند، مهم‌ترین فشار مالی ماه آینده از کجا خواهد بود؟","MANAGEMENT.NEXT_MONTH.FINANCIAL_PRESSURE");
// Question 100 has the longest text in this set and fits NVARCHAR(1000). The same text also
// appears as an alias and as the intent name, and each is stored independently.
AddAcceptance(sb,100,"سؤال‌های مدیریتی پیشرفته","GREEN","یک گزارش مدیریتی یک‌صفحه‌ای از وضعیت مالی، تولید، فروش، انبار و نقدینگی شرکت تهیه کن.","MANAGEMENT.ONE_PAGE_REPORT");
// Returns the finished script. The DDL part uses LF line breaks and each helper INSERT ends with
// CRLF; SQL Server treats both alike as whitespace between statements.
return sb.ToString();
}}
/// <summary>
/// Appends one guarded INSERT for InteractiveIntent. The guard and the VALUES both quote the code
/// through E, so an apostrophe in a code still gives valid SQL. For example,
/// AddIntent(sb,"PROFIT.GROSS",name,"ACCOUNTING",1,"MetricEngine") writes IF NOT EXISTS(... WHERE
/// [IntentCode]='PROFIT.GROSS') INSERT ...
/// VALUES('PROFIT.GROSS',N'name','ACCOUNTING',1,'MetricEngine',1); then CRLF. questionClass is
/// appended as a bare number. engineKey goes through E, so a null key is stored as an empty string,
/// not NULL. CreatedDate falls to its default.
/// </summary>
static void AddIntent(System.Text.StringBuilder sb,string code,string name,string category,int questionClass,string engineKey){sb.Append("IF NOT EXISTS(SELECT 1 FROM [Agent].[InteractiveIntent] WHERE [IntentCode]='").Append(E(code)).Append("') ").Append("INSERT INTO [Agent].[InteractiveIntent]([IntentCode],[IntentName],[CategoryCode],[QuestionClass],[EngineKey],[IsEnabled]) VALUES('").Append(E(code)).Append("',N'").Append(E(name)).Append("','").Append(E(category)).Append("',").Append(questionClass).Append(",'").Append(E(engineKey)).Append("',1);\r\n");}
/// <summary>
/// Appends one guarded INSERT for MetricDefinition. Unit and providerArgument go through SqlN and
/// can become SQL NULL; code, name, category and provider key go through E, where null becomes an
/// empty string. For example, the TREASURY.CASH.CURRENT call writes
/// VALUES('TREASURY.CASH.CURRENT',N'TREASURY.CASH.CURRENT','TREASURY',N'unit','TREASURY_SNAPSHOT',N'CASH_AND_BANK',1).
/// IsEnabled is always 1. CreatedDate is left to its SYSUTCDATETIME() default, and ModifiedDate
/// stays NULL.
/// </summary>
static void AddMetric(System.Text.StringBuilder sb,string code,string name,string category,string unit,string providerKey,string providerArgument){sb.Append("IF NOT EXISTS(SELECT 1 FROM [Agent].[MetricDefinition] WHERE [MetricCode]='").Append(E(code)).Append("') ").Append("INSERT INTO [Agent].[MetricDefinition]([MetricCode],[MetricName],[CategoryCode],[Unit],[ProviderKey],[ProviderArgument],[IsEnabled]) VALUES('").Append(E(code)).Append("',N'").Append(E(name)).Append("','").Append(E(category)).Append("',").Append(SqlN(unit)).Append(",'").Append(E(providerKey)).Append("',").Append(SqlN(providerArgument)).Append(",1);\r\n");}
/// <summary>
/// Appends one INSERT for InteractiveIntentMetric, guarded on the (intent, metric) pair that forms
/// the table's primary key. Ordinal is appended as a bare integer. IsRequired 1 and RoleCode
/// 'EVIDENCE' are fixed in the string, so a caller cannot set them. For example,
/// ("PROFIT.GROSS","PROFIT.GROSS_AMOUNT",1) writes
/// VALUES('PROFIT.GROSS','PROFIT.GROSS_AMOUNT',1,1,'EVIDENCE').
/// </summary>
static void AddIntentMetric(System.Text.StringBuilder sb,string intent,string metric,int ordinal){sb.Append("IF NOT EXISTS(SELECT 1 FROM [Agent].[InteractiveIntentMetric] WHERE [IntentCode]='").Append(E(intent)).Append("' AND [MetricCode]='").Append(E(metric)).Append("') INSERT INTO [Agent].[InteractiveIntentMetric]([IntentCode],[MetricCode],[Ordinal],[IsRequired],[RoleCode]) VALUES('").Append(E(intent)).Append("','").Append(E(metric)).Append("',").Append(ordinal).Append(",1,'EVIDENCE');\r\n");}
/// <summary>
/// Appends one INSERT for InteractiveIntentAlias, guarded on intent, locale and text together. The
/// ID column is left out of the insert list, so each new row gets a NEWID() value from the default.
/// The text is N-prefixed both in the guard and in VALUES, so the Unicode comparison matches an
/// existing Persian row. priority is appended as a bare number and has to fit SMALLINT, from -32768
/// to 32767, or the insert fails.
/// </summary>
static void AddAlias(System.Text.StringBuilder sb,string intent,string locale,string text,int priority,string source){sb.Append("IF NOT EXISTS(SELECT 1 FROM [Agent].[InteractiveIntentAlias] WHERE [IntentCode]='").Append(E(intent)).Append("' AND [Locale]='").Append(E(locale)).Append("' AND [AliasText]=N'").Append(E(text)).Append("') INSERT INTO [Agent].[InteractiveIntentAlias]([IntentCode],[Locale],[AliasText],[Priority],[SourceCode],[IsEnabled]) VALUES('").Append(E(intent)).Append("','").Append(E(locale)).Append("',N'").Append(E(text)).Append("',").Append(priority).Append(",'").Append(E(source)).Append("',1);\r\n");}
/// <summary>
/// Appends one INSERT for InteractiveAcceptanceQuestion, guarded by QuestionNo alone. The number is
/// appended unquoted in both places, so it is compared and stored as an INT. Section and text use
/// N'...' for their NVARCHAR columns; level and intent use plain quoted literals for VARCHAR. For
/// example, (1,section,"RED",text,"SALES.SUMMARY") writes ... WHERE [QuestionNo]=1) INSERT ...
/// VALUES(1,N'section','RED',N'text','SALES.SUMMARY',1).
/// </summary>
static void AddAcceptance(System.Text.StringBuilder sb,int no,string section,string level,string text,string intent){sb.Append("IF NOT EXISTS(SELECT 1 FROM [Agent].[InteractiveAcceptanceQuestion] WHERE [QuestionNo]=").Append(no).Append(") INSERT INTO [Agent].[InteractiveAcceptanceQuestion]([QuestionNo],[SectionName],[LevelCode],[QuestionText],[IntentCode],[IsEnabled]) VALUES(").Append(no).Append(",N'").Append(E(section)).Append("','").Append(E(level)).Append("',N'").Append(E(text)).Append("','").Append(E(intent)).Append("',1);\r\n");}
/// <summary>
/// Prepares a value for use inside a single-quoted SQL literal by doubling each apostrophe: a'b
/// becomes a''b, so the quote cannot end the literal early. Null is first replaced by an empty
/// string, so E(null) returns an empty string. E adds no surrounding quotes; each caller writes
/// those itself, with or without the N prefix.
/// </summary>
static string E(string value){return (value??string.Empty).Replace("'","''");}
/// <summary>
/// Builds a complete nullable Unicode literal. Null gives the bare keyword NULL; any other value is
/// escaped by E and wrapped as N'...'. For example, SqlN(null) returns NULL and SqlN("ALL") returns
/// N'ALL'. Unlike E, it maps null to SQL NULL rather than to an empty string, so AddMetric uses it
/// for its two nullable columns.
/// </summary>
static string SqlN(string value){return value==null?"NULL":"N'"+E(value)+"'";}
}
}
