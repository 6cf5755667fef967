// Stand-in for SQL Server's reading of T-SQL, part of the SQL Server stand-in: splits a batch into its statements
// and works out what a server whose tables hold no rows answers to each. It runs nothing and keeps nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer
{
    /// <summary>
    /// Tokenize gives each token its kind, text, unquoted value and source offsets. Split feeds the
    /// tokens to a StatementReader, which ends a statement at a semicolon or at the next statement
    /// keyword and nests BEGIN ... END and TRY blocks as Inner lists. Answers then handles each
    /// statement: UPDATE, DELETE and MERGE report zero rows, and an INSERT reports its VALUES rows.
    /// A SELECT is cut into select-list items, each named from its alias or column reference, with
    /// its value computed by ValueReader. It gives its one row only without FROM, or as an
    /// ungrouped aggregate whose other items are all computed.
    /// </summary>
    enum SqlTokenKind { Word, Quoted, String, Number, Variable, Symbol }

    sealed class SqlToken
    {
        public SqlTokenKind Kind;
        public string Text;
        public string Value;
        public int Start, End;

        public bool Is(string word) => Kind == SqlTokenKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsSymbol(string symbol) => Kind == SqlTokenKind.Symbol && Text == symbol;
        public string Upper => Kind == SqlTokenKind.Word ? Text.ToUpperInvariant() : "";
        public string Name => Kind == SqlTokenKind.Word ? Text : Value;
    }

    /// <summary>A statement of a batch: its tokens [Start, End), its main keyword (after any CTE list) and, for a
    /// BEGIN ... END or TRY block, the statements that run inside it.</summary>
    sealed class SqlStatement
    {
        public string Keyword;
        public int Start, End, Main;
        public List<SqlStatement> Inner;
    }

    enum ColumnType { NVarChar, Int, BigInt, Numeric }

    class ResultColumn
    {
        public string Name;
        public ColumnType Type;
        public object Value;
    }

    /// <summary>What one statement answers: a result set with one row or none, a count of rows touched, a new database.</summary>
    sealed class StatementAnswer
    {
        public List<ResultColumn> Columns;
        public bool HasRow;
        public long? RowCount;
        public ushort CurCmd;
        public string Database;
    }

    static class SqlText
    {
        const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;

        static readonly HashSet<string> StatementWords = Words(
            "SELECT INSERT UPDATE DELETE MERGE CREATE ALTER DROP DECLARE SET IF ELSE WHILE BEGIN END EXEC EXECUTE USE " +
            "PRINT RETURN TRUNCATE COMMIT ROLLBACK RAISERROR THROW GOTO BREAK CONTINUE OPEN FETCH CLOSE DEALLOCATE " +
            "GRANT DENY REVOKE WAITFOR SAVE GO WITH DBCC CHECKPOINT BACKUP RESTORE KILL RECONFIGURE");
        static readonly HashSet<string> OperatorWords = Words(
            "AND OR NOT IS LIKE IN BETWEEN THEN ELSE WHEN CASE COLLATE AS DISTINCT TOP SELECT ALL ESCAPE EXISTS SOME ANY");
        static readonly HashSet<string> ClauseWords = Words("FROM INTO WHERE GROUP HAVING ORDER OPTION FOR WINDOW");
        static readonly HashSet<string> Aggregates = Words(
            "COUNT COUNT_BIG SUM AVG MIN MAX STDEV STDEVP VAR VARP STRING_AGG CHECKSUM_AGG GROUPING GROUPING_ID APPROX_COUNT_DISTINCT");
        static readonly HashSet<string> ValueWords = Words("NULL CURRENT_TIMESTAMP CURRENT_USER SESSION_USER SYSTEM_USER USER");

        static HashSet<string> Words(string list) => new HashSet<string>(list.Split(' '), StringComparer.OrdinalIgnoreCase);

        public static List<SqlToken> Tokenize(string s)
        {
            var tokens = new List<SqlToken>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i], d = i + 1 < n ? s[i + 1] : '\0';
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && d == '-')
                {
                    while (i < n && s[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && d == '*')
                {
                    int depth = 0;
                    while (i < n)
                    {
                        if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                        else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { i += 2; if (--depth == 0) break; }
                        else i++;
                    }
                    continue;
                }
                var t = new SqlToken { Start = i };
                if (c == '\'' || ((c == 'N' || c == 'n') && d == '\''))
                {
                    if (c != '\'') i++;
                    t.Kind = SqlTokenKind.String;
                    t.Value = ReadQuoted(s, ref i, '\'');
                }
                else if (c == '[' || c == '"')
                {
                    t.Kind = SqlTokenKind.Quoted;
                    t.Value = ReadQuoted(s, ref i, c == '[' ? ']' : '"');
                }
                else if (c == '@')
                {
                    i++;
                    while (i < n && IsWordChar(s[i])) i++;
                    t.Kind = SqlTokenKind.Variable;
                }
                else if (char.IsDigit(c) || (c == '.' && char.IsDigit(d)))
                {
                    t.Kind = SqlTokenKind.Number;
                    if (c == '0' && (d == 'x' || d == 'X'))
                        for (i += 2; i < n && Uri.IsHexDigit(s[i]); i++) { }
                    else
                    {
                        while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                        if (i < n && (s[i] == 'e' || s[i] == 'E'))
                        {
                            i++;
                            if (i < n && (s[i] == '+' || s[i] == '-')) i++;
                            while (i < n && char.IsDigit(s[i])) i++;
                        }
                    }
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (i < n && IsWordChar(s[i])) i++;
                    t.Kind = SqlTokenKind.Word;
                }
                else
                {
                    t.Kind = SqlTokenKind.Symbol;
                    bool pair = (d == '=' && "<>!+-*/%&|^".IndexOf(c) >= 0) || (c == '<' && d == '>') || (c == '!' && (d == '<' || d == '>')) || (c == ':' && d == ':');
                    i += pair ? 2 : 1;
                }
                t.End = i;
                t.Text = s.Substring(t.Start, i - t.Start);
                tokens.Add(t);
            }
            return tokens;
        }

        static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$' || c == '@';

        static string ReadQuoted(string s, ref int i, char close)
        {
            var sb = new StringBuilder();
            for (i++; i < s.Length; i++)
            {
                if (s[i] != close) { sb.Append(s[i]); continue; }
                if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i++; continue; }
                i++;
                break;
            }
            return sb.ToString();
        }

        /// <summary>The batch's statements, in order.</summary>
        public static List<SqlStatement> Split(List<SqlToken> tokens)
        {
            var reader = new StatementReader(tokens);
            var list = new List<SqlStatement>();
            for (SqlStatement st; (st = reader.Next()) != null; ) list.Add(st);
            return list;
        }

        /// <summary>The statement as it was written, on one line, for the log.</summary>
        public static string OneLine(string sql, List<SqlToken> t, SqlStatement st) =>
            Regex.Replace(sql.Substring(t[st.Start].Start, t[st.End - 1].End - t[st.Start].Start), @"\s+", " ");

        sealed class StatementReader
        {
            readonly List<SqlToken> t;
            int i;

            public StatementReader(List<SqlToken> tokens) { t = tokens; }

            bool At(int k, string word) => k < t.Count && t[k].Is(word);

            public SqlStatement Next()
            {
                while (i < t.Count && t[i].IsSymbol(";")) i++;
                if (i >= t.Count) return null;
                var st = new SqlStatement { Start = i, Main = i, Keyword = t[i].Upper };
                switch (st.Keyword)
                {
                    case "BEGIN":
                        if (At(i + 1, "TRAN") || At(i + 1, "TRANSACTION") || At(i + 1, "DISTRIBUTED"))
                        {
                            st.Keyword = "BEGIN TRAN";
                            i += At(i + 1, "DISTRIBUTED") ? 3 : 2;
                            if (i < t.Count && (t[i].Kind == SqlTokenKind.Variable || (t[i].Kind == SqlTokenKind.Word && !IsStart(i)))) i++;
                        }
                        else if (At(i + 1, "TRY"))
                        {
                            i += 2;
                            st.Keyword = "TRY";
                            st.Inner = Block("TRY");
                            if (At(i, "BEGIN") && At(i + 1, "CATCH")) { i += 2; Block("CATCH"); }
                        }
                        else
                        {
                            i++;
                            st.Keyword = "BLOCK";
                            st.Inner = Block(null);
                        }
                        break;
                    case "IF":
                    case "WHILE":
                        i++;
                        SkipCondition();
                        // The statement under IF or WHILE, and one after ELSE, is read only to
                        // step past it: Answers gives IF and WHILE an empty answer, so a SELECT
                        // inside returns no result set here, whereas SQL Server runs the
                        // statements its condition selects.
                        Next();
                        if (st.Keyword == "IF" && At(i, "ELSE")) { i++; Next(); }
                        break;
                    case "CREATE":
                    case "ALTER":
                        int k = i + 1;
                        if (At(k, "OR") && At(k + 1, "ALTER")) k += 2;
                        if (At(k, "PROC") || At(k, "PROCEDURE") || At(k, "FUNCTION") || At(k, "TRIGGER") || At(k, "VIEW")) i = t.Count;
                        else Generic(st);
                        break;
                    case "MERGE":
                        while (i < t.Count && !t[i].IsSymbol(";")) i++;
                        break;
                    default:
                        Generic(st);
                        break;
                }
                st.End = i;
                if (i < t.Count && t[i].IsSymbol(";")) i++;
                return st;
            }

            List<SqlStatement> Block(string endWord)
            {
                var list = new List<SqlStatement>();
                while (i < t.Count)
                {
                    if (t[i].IsSymbol(";")) { i++; continue; }
                    if (At(i, "END"))
                    {
                        i++;
                        if (endWord != null && At(i, endWord)) i++;
                        break;
                    }
                    list.Add(Next());
                }
                return list;
            }

            void SkipCondition()
            {
                int depth = 0, cases = 0;
                for (; i < t.Count; i++)
                {
                    if (t[i].IsSymbol("(")) depth++;
                    else if (t[i].IsSymbol(")")) { if (depth > 0) depth--; }
                    else if (depth > 0) continue;
                    else if (t[i].Is("CASE")) cases++;
                    else if (cases > 0) { if (t[i].Is("END")) cases--; }
                    else if (IsStart(i)) return;
                }
            }

            void Generic(SqlStatement st)
            {
                string kind = st.Keyword;
                bool cte = kind == "WITH", sawSet = false, sawValues = false, sawSource = false;
                int depth = t[i].IsSymbol("(") ? 1 : 0, cases = 0;
                for (i++; i < t.Count; i++)
                {
                    var k = t[i];
                    if (k.IsSymbol("(")) { depth++; continue; }
                    if (k.IsSymbol(")")) { if (depth > 0) depth--; continue; }
                    if (depth > 0) continue;
                    if (k.IsSymbol(";")) return;
                    if (k.Is("CASE")) { cases++; continue; }
                    if (cases > 0) { if (k.Is("END")) cases--; continue; }
                    if (!IsStart(i))
                    {
                        if (k.Is("VALUES")) sawValues = true;
                        continue;
                    }
                    string w = k.Upper;
                    string prev = i > 0 ? t[i - 1].Upper : "";
                    if (cte && (w == "SELECT" || w == "INSERT" || w == "UPDATE" || w == "DELETE" || w == "MERGE"))
                    {
                        cte = false;
                        kind = st.Keyword = w;
                        st.Main = i;
                        if (w != "MERGE") continue;
                        while (i < t.Count && !t[i].IsSymbol(";")) i++;
                        return;
                    }
                    if (kind == "INSERT" && !sawValues && !sawSource && (w == "SELECT" || w == "EXEC" || w == "EXECUTE")) { sawSource = true; continue; }
                    if ((kind == "UPDATE" || kind == "ALTER") && w == "SET" && !sawSet) { sawSet = true; continue; }
                    if (kind == "ALTER" && (w == "DROP" || w == "ALTER") && (At(i + 1, "COLUMN") || At(i + 1, "CONSTRAINT") || At(i + 1, "INDEX"))) continue;
                    if (kind == "DECLARE" && w == "SELECT" && prev == "FOR") continue;
                    if ((kind == "GRANT" || kind == "DENY" || kind == "REVOKE") && !At(i, "WITH")) continue;
                    return;
                }
            }

            bool IsStart(int k)
            {
                var tok = t[k];
                if (tok.Kind != SqlTokenKind.Word || !StatementWords.Contains(tok.Text)) return false;
                if (k > 0 && t[k - 1].IsSymbol(".")) return false;
                string prev = k > 0 ? t[k - 1].Upper : "";
                switch (tok.Upper)
                {
                    case "WITH": return IsCte(k);
                    case "SELECT": return prev != "UNION" && prev != "ALL" && prev != "EXCEPT" && prev != "INTERSECT";
                    case "FETCH": return prev != "ROWS" && prev != "ROW";
                    case "DELETE":
                    case "UPDATE": return prev != "ON";
                    case "SET": return !((prev == "DELETE" || prev == "UPDATE") && k > 1 && t[k - 2].Is("ON"));
                    default: return true;
                }
            }

            bool IsCte(int k)
            {
                if (k + 2 >= t.Count || (t[k + 1].Kind != SqlTokenKind.Word && t[k + 1].Kind != SqlTokenKind.Quoted)) return false;
                int j = k + 2;
                if (t[j].IsSymbol("(")) j = Close(t, j, t.Count) + 1;
                return At(j, "AS") && j + 1 < t.Count && t[j + 1].IsSymbol("(");
            }
        }

        /// <summary>The index of the ')' that closes the '(' at <paramref name="open"/>, or the last index before end.</summary>
        static int Close(List<SqlToken> t, int open, int end)
        {
            int depth = 0;
            for (int j = open; j < end; j++)
            {
                if (t[j].IsSymbol("(")) depth++;
                else if (t[j].IsSymbol(")") && --depth == 0) return j;
            }
            return end - 1;
        }

        /// <summary>What the statement answers on a server whose tables hold no rows.</summary>
        public static IEnumerable<StatementAnswer> Answers(List<SqlToken> t, SqlStatement st)
        {
            switch (st.Keyword)
            {
                case "BLOCK":
                case "TRY":
                    return st.Inner.SelectMany(s => Answers(t, s));
                case "SELECT":
                    return new[] { Select(t, st.Main, st.End) };
                case "INSERT":
                    // InsertedRows counts the parenthesised rows after VALUES and gives 0 once it
                    // meets a top-level SELECT, so INSERT t SELECT 1 reports no rows here, whereas
                    // SQL Server inserts and counts that row.
                    return new[] { new StatementAnswer { RowCount = InsertedRows(t, st.Main, st.End), CurCmd = CmdInsert } };
                case "UPDATE":
                    return new[] { new StatementAnswer { RowCount = 0, CurCmd = CmdUpdate } };
                case "DELETE":
                    return new[] { new StatementAnswer { RowCount = 0, CurCmd = CmdDelete } };
                case "MERGE":
                    return new[] { new StatementAnswer { RowCount = 0 } };
                case "USE":
                    return new[] { new StatementAnswer { Database = st.Main + 1 < st.End ? t[st.Main + 1].Name : null } };
                // EXEC, DECLARE, SET and the other kinds answer nothing, so calling a procedure
                // here gives no result set or count, whereas SQL Server runs the procedure and
                // returns what it produces.
                default:
                    return new[] { new StatementAnswer() };
            }
        }

        static long InsertedRows(List<SqlToken> t, int start, int end)
        {
            long rows = 0;
            int depth = 0;
            bool values = false;
            for (int i = start; i < end; i++)
            {
                if (t[i].IsSymbol("(")) { if (depth++ == 0 && values) rows++; }
                else if (t[i].IsSymbol(")")) depth--;
                else if (depth == 0 && t[i].Is("SELECT")) return 0;
                else if (depth == 0 && t[i].Is("VALUES"))
                {
                    if (t[i - 1].Is("DEFAULT")) return 1;
                    values = true;
                }
            }
            return rows;
        }

        static StatementAnswer Select(List<SqlToken> t, int start, int end)
        {
            int i = start + 1;
            if (i < end && (t[i].Is("ALL") || t[i].Is("DISTINCT"))) i++;
            // The TOP count is stepped over and never read, so SELECT TOP 0 1 still answers one
            // row here, whereas SQL Server returns none.
            if (i < end && t[i].Is("TOP"))
            {
                i++;
                i = i < end && t[i].IsSymbol("(") ? Close(t, i, end) + 1 : i + 1;
                if (i < end && t[i].Is("PERCENT")) i++;
                if (i < end && t[i].Is("WITH")) i += 2;
            }
            var items = new List<int[]>();
            int itemStart = i, listEnd = -1, depth = 0, cases = 0;
            bool from = false, into = false, groupBy = false;
            for (; i < end; i++)
            {
                var k = t[i];
                if (k.IsSymbol("(")) depth++;
                else if (k.IsSymbol(")")) depth--;
                else if (depth != 0) continue;
                else if (k.Is("CASE")) cases++;
                else if (cases > 0) { if (k.Is("END")) cases--; }
                else if (k.Is("UNION") || k.Is("EXCEPT") || k.Is("INTERSECT")) break;
                else if (listEnd < 0 && k.IsSymbol(",")) { items.Add(new[] { itemStart, i }); itemStart = i + 1; }
                else if (k.Kind == SqlTokenKind.Word && ClauseWords.Contains(k.Text))
                {
                    if (listEnd < 0) listEnd = i;
                    from |= k.Is("FROM");
                    into |= k.Is("INTO");
                    groupBy |= k.Is("GROUP");
                }
            }
            items.Add(new[] { itemStart, listEnd < 0 ? i : listEnd });

            int a0 = items[0][0];
            if (a0 + 1 < end && t[a0].Kind == SqlTokenKind.Variable && t[a0 + 1].Kind == SqlTokenKind.Symbol && t[a0 + 1].Text.EndsWith("=")
                && t[a0 + 1].Text != "<=" && t[a0 + 1].Text != ">=" && t[a0 + 1].Text != "!=")
                return new StatementAnswer { CurCmd = CmdSelect };
            if (into) return new StatementAnswer { RowCount = 0 };

            var columns = items.Select(it => Column(t, it[0], it[1])).ToList();
            // WHERE and HAVING are not evaluated, so SELECT 1 WHERE 1 = 0 answers one row here,
            // whereas SQL Server returns no row.
            bool oneRow = !from || (!groupBy && columns.Any(c => c.Aggregate) && columns.All(c => c.Aggregate || c.Known));
            foreach (var c in columns)
            {
                c.Name = c.Name ?? "";
                if (!oneRow) c.Value = null;
            }
            return new StatementAnswer { Columns = new List<ResultColumn>(columns), HasRow = oneRow, RowCount = oneRow ? 1 : 0, CurCmd = CmdSelect };
        }

        /// <summary>A select-list item's column, and what decides whether the list gives its one row.</summary>
        sealed class ItemInfo : ResultColumn
        {
            public bool Aggregate, Known;
        }

        static ItemInfo Column(List<SqlToken> t, int a, int b)
        {
            var info = new ItemInfo();
            if (b - a >= 3 && (t[a].Kind == SqlTokenKind.Word || t[a].Kind == SqlTokenKind.Quoted || t[a].Kind == SqlTokenKind.String) && t[a + 1].IsSymbol("="))
            {
                info.Name = t[a].Name;
                a += 2;
            }
            else if (b - a >= 3 && t[b - 2].Is("AS"))
            {
                info.Name = t[b - 1].Name;
                b -= 2;
            }
            else if (b - a >= 2 && IsAlias(t[b - 1]) && EndsOperand(t[b - 2]))
            {
                info.Name = t[b - 1].Name;
                b -= 1;
            }
            else info.Name = ColumnName(t, a, b);

            while (b - a >= 2 && t[a].IsSymbol("(") && Close(t, a, b) == b - 1) { a++; b--; }
            info.Aggregate = HasAggregate(t, a, b);
            Evaluate(t, a, b, info);
            return info;
        }

        static bool IsAlias(SqlToken k) =>
            k.Kind == SqlTokenKind.Quoted || (k.Kind == SqlTokenKind.Word && !OperatorWords.Contains(k.Text) && !ValueWords.Contains(k.Text) && !k.Is("END"));

        static bool EndsOperand(SqlToken k) =>
            k.IsSymbol(")") || k.Kind == SqlTokenKind.Quoted || k.Kind == SqlTokenKind.String || k.Kind == SqlTokenKind.Number
            || k.Kind == SqlTokenKind.Variable || (k.Kind == SqlTokenKind.Word && !OperatorWords.Contains(k.Text));

        static string ColumnName(List<SqlToken> t, int a, int b)
        {
            if (b <= a || (b - a) % 2 == 0) return null;
            for (int j = a; j < b; j++)
            {
                bool name = t[j].Kind == SqlTokenKind.Quoted || (t[j].Kind == SqlTokenKind.Word && !ValueWords.Contains(t[j].Text));
                if ((j - a) % 2 == 0 ? !name : !t[j].IsSymbol(".")) return null;
            }
            return t[b - 1].Name;
        }

        static bool HasAggregate(List<SqlToken> t, int a, int b)
        {
            for (int j = a; j < b; j++)
            {
                if (t[j].IsSymbol("(") && j + 1 < b && (t[j + 1].Is("SELECT") || t[j + 1].Is("WITH"))) j = Close(t, j, b);
                else if (t[j].Kind == SqlTokenKind.Word && Aggregates.Contains(t[j].Text) && j + 1 < b && t[j + 1].IsSymbol("("))
                {
                    int close = Close(t, j + 1, b);
                    if (!(close + 1 < b && t[close + 1].Is("OVER"))) return true;
                }
            }
            return false;
        }

        /// <summary>The item's value in the one row an empty server gives, as SQL Server computes it over tables with
        /// no rows. What the stand-in cannot know (a variable, a column, any other function) leaves the item NULL.</summary>
        static void Evaluate(List<SqlToken> t, int a, int b, ItemInfo info)
        {
            var reader = new ValueReader(t, a, b);
            try
            {
                SqlValue value = reader.Expression();
                if (!reader.AtEnd) return;
                info.Known = true;
                info.Value = value.Value;
                info.Type = value.Type ?? ColumnType.NVarChar;
            }
            catch (Exception) { }   // not known here, or an error on SQL Server (overflow, division by zero, a bad conversion)
        }

        sealed class NotKnown : Exception { }

        /// <summary>A value of the one row; its type is null where it would turn on a table column's type.</summary>
        sealed class SqlValue
        {
            public readonly object Value;
            public readonly ColumnType? Type;

            public SqlValue(object value, ColumnType? type) { Value = value; Type = type; }
        }

        /// <summary>Reads an expression of the one row and computes it: literals, + - * /, ISNULL, COALESCE, CAST,
        /// CONVERT, CASE WHEN, aggregates (COUNT 0, the others NULL), OBJECT_ID and COL_LENGTH (NULL: no catalog rows).</summary>
        sealed class ValueReader
        {
            readonly List<SqlToken> t;
            readonly int end;
            int i;

            public ValueReader(List<SqlToken> tokens, int start, int end) { t = tokens; i = start; this.end = end; }

            public bool AtEnd => i == end;

            bool Take(string word) => Advance(i < end && t[i].Is(word));

            bool TakeSymbol(string symbol) => Advance(i < end && t[i].IsSymbol(symbol));

            bool Advance(bool at)
            {
                if (at) i++;
                return at;
            }

            static void Expect(bool taken)
            {
                if (!taken) throw new NotKnown();
            }

            public SqlValue Expression() => Operations(Term, "+", "-");

            SqlValue Term() => Operations(Unary, "*", "/");

            /// <summary>Operands joined by either operator, from left to right.</summary>
            SqlValue Operations(Func<SqlValue> operand, string first, string second)
            {
                SqlValue value = operand();
                while (i < end && (t[i].IsSymbol(first) || t[i].IsSymbol(second)))
                {
                    string op = t[i++].Text;
                    value = Arithmetic(op, value, operand());
                }
                return value;
            }

            SqlValue Unary()
            {
                if (TakeSymbol("+")) return Unary();
                if (!TakeSymbol("-")) return Primary();
                SqlValue value = Unary();
                Expect(value.Type != ColumnType.NVarChar);
                return value.Value == null ? value : Number(-ToDecimal(value), value.Type.Value);
            }

            SqlValue Primary()
            {
                Expect(i < end);
                SqlToken k = t[i++];
                if (k.Kind == SqlTokenKind.String) return new SqlValue(k.Value, ColumnType.NVarChar);
                if (k.Kind == SqlTokenKind.Number)
                {
                    decimal value = decimal.Parse(k.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
                    bool whole = k.Text.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && value <= int.MaxValue;
                    return whole ? new SqlValue((int)value, ColumnType.Int) : new SqlValue(value, ColumnType.Numeric);
                }
                if (k.IsSymbol("("))
                {
                    SqlValue inner = Expression();
                    Expect(TakeSymbol(")"));
                    return inner;
                }
                if (k.Is("NULL")) return new SqlValue(null, ColumnType.Int);
                if (k.Is("CASE")) return Case();
                Expect(k.Kind == SqlTokenKind.Word && TakeSymbol("("));
                return Function(k.Upper);
            }

            SqlValue Function(string name)
            {
                if (Aggregates.Contains(name) || name == "OBJECT_ID" || name == "COL_LENGTH")
                {
                    i = Close(t, i - 1, end) + 1;
                    Expect(!(i < end && t[i].Is("OVER")));
                    if (name == "COUNT") return new SqlValue(0, ColumnType.Int);
                    if (name == "COUNT_BIG") return new SqlValue(0L, ColumnType.BigInt);
                    return new SqlValue(null, Aggregates.Contains(name) ? (ColumnType?)null : ColumnType.Int);
                }
                switch (name)
                {
                    case "ISNULL":
                    case "COALESCE":
                        var args = new List<SqlValue> { Expression() };
                        while (TakeSymbol(",")) args.Add(Expression());
                        Expect(TakeSymbol(")"));
                        // ISNULL is read like COALESCE, with any count of arguments, and the
                        // result takes the type of the first non-NULL value; SQL Server's ISNULL
                        // takes two arguments and the type of the first, and COALESCE takes the
                        // highest-precedence type among its arguments.
                        return args.FirstOrDefault(v => v.Value != null) ?? new SqlValue(null, args.Select(v => v.Type).FirstOrDefault(type => type != null));
                    case "CAST":
                        SqlValue value = Expression();
                        Expect(Take("AS"));
                        SqlValue cast = CastTo(value, DataType());
                        Expect(TakeSymbol(")"));
                        return cast;
                    case "CONVERT":
                        var target = DataType();
                        Expect(TakeSymbol(","));
                        SqlValue converted = CastTo(Expression(), target);
                        if (TakeSymbol(",")) Expression();   // the style shapes dates and floats, not these types
                        Expect(TakeSymbol(")"));
                        return converted;
                }
                throw new NotKnown();
            }

            /// <summary>CASE WHEN ... THEN ... [ELSE ...] END: only the branch taken is computed.</summary>
            SqlValue Case()
            {
                while (Take("WHEN"))
                {
                    bool holds = Condition();
                    Expect(Take("THEN"));
                    if (holds)
                    {
                        SqlValue value = Expression();
                        for (SkipBranch(); !Take("END"); SkipBranch()) i++;
                        return value;
                    }
                    SkipBranch();
                }
                SqlValue other = Take("ELSE") ? Expression() : new SqlValue(null, null);
                Expect(Take("END"));
                return other;
            }

            void SkipBranch()
            {
                for (int depth = 0, cases = 0; i < end; i++)
                {
                    if (t[i].IsSymbol("(")) depth++;
                    else if (t[i].IsSymbol(")")) depth--;
                    else if (depth > 0) continue;
                    else if (t[i].Is("CASE")) cases++;
                    else if (cases > 0) { if (t[i].Is("END")) cases--; }
                    else if (t[i].Is("WHEN") || t[i].Is("ELSE") || t[i].Is("END")) return;
                }
                throw new NotKnown();
            }

            /// <summary>EXISTS is false (no rows), x IS [NOT] NULL, or a comparison of two values (false with a NULL).</summary>
            bool Condition()
            {
                if (Take("NOT")) return !Condition();
                if (Take("EXISTS"))
                {
                    Expect(i < end && t[i].IsSymbol("("));
                    i = Close(t, i, end) + 1;
                    return false;
                }
                SqlValue x = Expression();
                if (Take("IS"))
                {
                    bool not = Take("NOT");
                    Expect(Take("NULL"));
                    return (x.Value == null) != not;
                }
                Expect(i < end && t[i].Kind == SqlTokenKind.Symbol);
                string op = t[i++].Text;
                SqlValue y = Expression();
                if (x.Value == null || y.Value == null) return false;
                int order = x.Value is string a && y.Value is string b
                    ? string.Compare(a.TrimEnd(), b.TrimEnd(), StringComparison.InvariantCultureIgnoreCase)
                    : ToDecimal(x).CompareTo(ToDecimal(y));
                switch (op)
                {
                    case "=": return order == 0;
                    case "<>": case "!=": return order != 0;
                    case "<": return order < 0;
                    case ">": return order > 0;
                    case "<=": case "!>": return order <= 0;
                    case ">=": case "!<": return order >= 0;
                }
                throw new NotKnown();
            }

            /// <summary>A CAST or CONVERT target: a whole, decimal or character type, with its scale or length.</summary>
            (ColumnType Type, int Size, bool Padded) DataType()
            {
                Expect(i < end && t[i].Kind == SqlTokenKind.Word);
                string name = t[i++].Upper;
                var sizes = new List<int>();
                if (TakeSymbol("("))
                {
                    do
                    {
                        if (Take("MAX")) sizes.Add(-1);
                        else sizes.Add(int.Parse(t[i++].Text, CultureInfo.InvariantCulture));
                    }
                    while (TakeSymbol(","));
                    Expect(TakeSymbol(")"));
                }
                switch (name)
                {
                    // SMALLINT and TINYINT come back as int with no range check, so CAST(300 AS
                    // TINYINT) gives 300 here, whereas SQL Server returns a tinyint column and
                    // raises an overflow for 300.
                    case "INT": case "SMALLINT": case "TINYINT": return (ColumnType.Int, 0, false);
                    case "BIGINT": return (ColumnType.BigInt, 0, false);
                    // MONEY and SMALLMONEY come back as numeric with four decimal places, not as
                    // SQL Server's money types.
                    case "MONEY": case "SMALLMONEY": return (ColumnType.Numeric, 4, false);
                    // The precision is ignored, so CAST(12345 AS DECIMAL(3,0)) gives 12345 here,
                    // where SQL Server raises an arithmetic overflow.
                    case "DECIMAL": case "NUMERIC": return (ColumnType.Numeric, sizes.Count > 1 ? sizes[1] : 0, false);
                    // CHAR and VARCHAR come back as nvarchar here, where SQL Server keeps the
                    // non-Unicode char or varchar type.
                    case "CHAR": case "NCHAR": case "VARCHAR": case "NVARCHAR":
                        return (ColumnType.NVarChar, sizes.Count > 0 ? sizes[0] : 30, !name.Contains("VAR"));
                }
                throw new NotKnown();
            }

            static SqlValue CastTo(SqlValue value, (ColumnType Type, int Size, bool Padded) target)
            {
                if (value.Value == null) return new SqlValue(null, target.Type);
                if (target.Type == ColumnType.NVarChar)
                {
                    string s = value.Value as string ?? ((IFormattable)value.Value).ToString(null, CultureInfo.InvariantCulture);
                    // A number longer than the length is cut to its first characters here; SQL
                    // Server instead gives an asterisk for a whole number cast to CHAR or VARCHAR,
                    // and an overflow error otherwise.
                    if (target.Size >= 0 && s.Length > target.Size) s = s.Substring(0, target.Size);
                    return new SqlValue(target.Padded ? s.PadRight(target.Size) : s, ColumnType.NVarChar);
                }
                if (target.Type != ColumnType.Numeric)
                    return Number(value.Value is string text ? long.Parse(text.Trim(), CultureInfo.InvariantCulture) : decimal.Truncate(ToDecimal(value)), target.Type);
                decimal rounded = Math.Round(ToDecimal(value), target.Size, MidpointRounding.AwayFromZero);
                return new SqlValue(decimal.Parse(rounded.ToString("F" + target.Size, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), ColumnType.Numeric);
            }

            /// <summary>+ - * / over numbers (the wider type; whole division truncates), + over strings; NULL with a NULL.</summary>
            static SqlValue Arithmetic(string op, SqlValue x, SqlValue y)
            {
                if (x.Type == ColumnType.NVarChar && y.Type == ColumnType.NVarChar)
                {
                    Expect(op == "+");
                    return new SqlValue(x.Value == null || y.Value == null ? null : (string)x.Value + (string)y.Value, ColumnType.NVarChar);
                }
                ColumnType? type = x.Type == null ? y.Type : y.Type == null ? x.Type : (ColumnType)Math.Max((int)x.Type, (int)y.Type);
                if (x.Value == null || y.Value == null) return new SqlValue(null, type);
                decimal a = ToDecimal(x), b = ToDecimal(y);
                switch (op)
                {
                    case "+": return Number(a + b, type.Value);
                    case "-": return Number(a - b, type.Value);
                    case "*": return Number(a * b, type.Value);
                    default: return Number(type == ColumnType.Numeric ? a / b : decimal.Truncate(a / b), type.Value);
                }
            }

            static decimal ToDecimal(SqlValue value) =>
                value.Value is string text ? decimal.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture) : Convert.ToDecimal(value.Value, CultureInfo.InvariantCulture);

            static SqlValue Number(decimal value, ColumnType type)
            {
                switch (type)
                {
                    case ColumnType.Int: return new SqlValue(decimal.ToInt32(value), type);
                    case ColumnType.BigInt: return new SqlValue(decimal.ToInt64(value), type);
                    default: return new SqlValue(value, ColumnType.Numeric);
                }
            }
        }
    }
}
