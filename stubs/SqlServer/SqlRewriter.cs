// Stand-in for SQL Server for this project's tests and start: turns the T-SQL this project sends
// (EF6 SqlServer provider output and a few hand-written statements) into PostgreSQL statements.
// Not a general T-SQL translator: [x], N'..', TOP, CAST type names, INSERT/DELETE without INTO/FROM,
// ISNULL, SET/DBCC no-ops and transaction statements. LEN, CHARINDEX, GETDATE and string '+' come from setup.sql.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Rewrite lexes a batch, cuts it at semicolons outside parentheses and classifies each
    /// statement by its first word. For SQL statements it edits only token texts, prefixes and
    /// suffixes before joining them back, so spacing and comments are kept and anything unmatched
    /// reaches PostgreSQL unchanged.
    /// </summary>
    enum StatementKind { Sql, NoOp, Begin, Commit, Rollback }

    class Statement
    {
        public StatementKind Kind;
        public string Text;
        public string Verb; // first keyword, upper case
    }

    static class SqlRewriter
    {
        enum T { Space, Comment, Str, Word, QIdent, Param, Num, Punct }

        class Tok
        {
            public T Kind;
            public string Text, Prefix = "", Suffix = "";
            public Tok(T kind, string text) { Kind = kind; Text = text; }
            public bool Is(string word) => Kind == T.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
            public bool IsP(string p) => Kind == T.Punct && Text == p;
        }

        /// <summary>Splits a batch into rewritten statements (top-level ';' separates them).</summary>
        public static List<Statement> Rewrite(string sql)
        {
            var result = new List<Statement>();
            var current = new List<Tok>();
            var depth = 0;
            foreach (var tok in Lex(sql))
            {
                if (tok.IsP("(")) depth++;
                if (tok.IsP(")")) depth--;
                if (tok.IsP(";") && depth <= 0) { AddStatement(result, current); current = new List<Tok>(); depth = 0; continue; }
                current.Add(tok);
            }
            AddStatement(result, current);
            return result;
        }

        static void AddStatement(List<Statement> result, List<Tok> toks)
        {
            var sig = toks.Where(t => t.Kind != T.Space && t.Kind != T.Comment).ToList();
            if (sig.Count == 0) return;
            var verb = sig[0].Kind == T.Word ? sig[0].Text.ToUpperInvariant() : "";
            var second = sig.Count > 1 ? sig[1].Text.ToUpperInvariant() : "";
            var st = new Statement { Kind = StatementKind.Sql, Verb = verb };
            // Every SET is dropped, including SET NOCOUNT, SET IDENTITY_INSERT and SET @variable =
            // ..., so none of them takes effect as it would on SQL Server.
            if (verb == "SET" || verb == "DBCC" || verb == "GO") st.Kind = StatementKind.NoOp;
            else if (verb == "BEGIN" && (second == "TRAN" || second == "TRANSACTION" || sig.Count == 1)) st.Kind = StatementKind.Begin;
            else if (verb == "COMMIT") st.Kind = StatementKind.Commit;
            else if (verb == "ROLLBACK") st.Kind = StatementKind.Rollback;
            // A bare BEGIN counts as BEGIN TRANSACTION here, whereas in T-SQL it opens a BEGIN ...
            // END block. A ROLLBACK that names a savepoint still ends the whole transaction,
            // unlike SQL Server, which rolls back only to that savepoint.
            if (st.Kind != StatementKind.Sql) { result.Add(st); return; }

            if (verb == "INSERT" && sig.Count > 1 && !sig[1].Is("INTO")) sig[0].Suffix = " INTO";
            if (verb == "DELETE" && sig.Count > 1 && !sig[1].Is("FROM")) sig[0].Suffix = " FROM";
            RewriteTop(sig);
            RewriteCasts(sig);
            // coalesce picks a common type from all its arguments, while SQL Server's ISNULL
            // returns the type of the first one, so results can differ in type and length.
            for (var i = 0; i + 1 < sig.Count; i++)
                if (sig[i].Is("ISNULL") && sig[i + 1].IsP("(")) sig[i].Text = "coalesce";
            st.Text = string.Concat(toks.Select(t => t.Prefix + t.Text + t.Suffix));
            result.Add(st);
        }

        /// <summary>SELECT [DISTINCT] TOP (n) ... -> SELECT [DISTINCT] ... LIMIT n, at the end of that SELECT
        /// (before the parenthesis that encloses it, or at the end of the statement).</summary>
        static void RewriteTop(List<Tok> sig)
        {
            for (var i = 0; i < sig.Count; i++)
            {
                if (!sig[i].Is("SELECT")) continue;
                var t = i + 1;
                if (t < sig.Count && (sig[t].Is("DISTINCT") || sig[t].Is("ALL"))) t++;
                if (t >= sig.Count || !sig[t].Is("TOP")) continue;
                string limit;
                var afterTop = t + 1;
                if (sig[afterTop].IsP("("))
                {
                    var close = MatchingParen(sig, afterTop);
                    limit = "(" + string.Concat(sig.Skip(afterTop + 1).Take(close - afterTop - 1).Select(x => x.Text + " ")) + ")";
                    for (var k = afterTop; k <= close; k++) sig[k].Text = "";
                }
                else
                {
                    limit = sig[afterTop].Text;
                    sig[afterTop].Text = "";
                }
                sig[t].Text = "";
                var depth = 0;
                var end = sig.Count;
                for (var k = afterTop; k < sig.Count && end == sig.Count; k++)
                {
                    if (sig[k].IsP("(")) depth++;
                    else if (sig[k].IsP(")")) { if (depth == 0) end = k; else depth--; }
                }
                if (end == sig.Count) sig[end - 1].Suffix += "\nLIMIT " + limit;
                else sig[end].Prefix = " LIMIT " + limit + sig[end].Prefix;
            }
        }

        static int MatchingParen(List<Tok> sig, int open)
        {
            var depth = 0;
            for (var k = open; k < sig.Count; k++)
            {
                if (sig[k].IsP("(")) depth++;
                else if (sig[k].IsP(")") && --depth == 0) return k;
            }
            throw new FormatException("unbalanced parentheses");
        }

        /// <summary>CAST(x AS t-sql type) -> CAST(x AS PostgreSQL type).</summary>
        static void RewriteCasts(List<Tok> sig)
        {
            var castDepths = new Stack<int>();
            var depth = 0;
            for (var i = 0; i < sig.Count; i++)
            {
                if (sig[i].IsP("("))
                {
                    depth++;
                    if (i > 0 && sig[i - 1].Is("CAST")) castDepths.Push(depth);
                }
                else if (sig[i].IsP(")"))
                {
                    if (castDepths.Count > 0 && castDepths.Peek() == depth) castDepths.Pop();
                    depth--;
                }
                else if (sig[i].Is("AS") && castDepths.Count > 0 && castDepths.Peek() == depth && i + 1 < sig.Count && sig[i + 1].Kind == T.Word)
                {
                    var typeTok = sig[i + 1];
                    var args = "";
                    var last = i + 1;
                    if (i + 2 < sig.Count && sig[i + 2].IsP("("))
                    {
                        last = MatchingParen(sig, i + 2);
                        args = string.Concat(sig.Skip(i + 3).Take(last - i - 3).Select(x => x.Text)).Trim();
                    }
                    var mapped = MapType(typeTok.Text.ToLowerInvariant(), args);
                    if (mapped == null) continue;
                    for (var k = i + 2; k <= last; k++) sig[k].Text = "";
                    typeTok.Text = mapped;
                }
            }
        }

        /// <summary>Returns the PostgreSQL type for a T-SQL type name, or null to keep it as written.</summary>
        static string MapType(string name, string args)
        {
            var max = args.Equals("max", StringComparison.OrdinalIgnoreCase);
            switch (name)
            {
                case "bit": return "boolean";
                // A CAST without a length means length 30 in SQL Server. Here nvarchar and varchar
                // become unbounded text, and char becomes a single character.
                case "nvarchar": case "varchar": case "sysname": return args == "" || max ? "text" : "varchar(" + args + ")";
                case "nchar": case "char": return args == "" ? "char" : "char(" + args + ")";
                case "ntext": case "text": return "text";
                case "datetime": case "datetime2": case "smalldatetime": return "timestamp";
                case "datetimeoffset": return "timestamptz";
                case "tinyint": return "smallint";
                case "float": return "double precision";
                case "money": return "numeric(19,4)";
                case "uniqueidentifier": return "uuid";
                case "varbinary": case "binary": case "image": return "bytea";
                default: return null;
            }
        }

        static IEnumerable<Tok> Lex(string s)
        {
            var i = 0;
            while (i < s.Length)
            {
                var c = s[i];
                var start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    yield return new Tok(T.Space, s.Substring(start, i - start));
                }
                else if (c == '-' && At(s, i + 1, '-'))
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    yield return new Tok(T.Comment, s.Substring(start, i - start));
                }
                else if (c == '/' && At(s, i + 1, '*'))
                {
                    var end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? s.Length : end + 2;
                    yield return new Tok(T.Comment, s.Substring(start, i - start));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && At(s, i + 1, '\'')))
                {
                    if (c != '\'') { i++; start = i; }
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == '\'') { if (At(s, i + 1, '\'')) i += 2; else { i++; break; } }
                        else i++;
                    }
                    yield return new Tok(T.Str, s.Substring(start, i - start));
                }
                else if (c == '"')
                {
                    i = s.IndexOf('"', i + 1);
                    i = i < 0 ? s.Length : i + 1;
                    yield return new Tok(T.QIdent, s.Substring(start, i - start));
                }
                else if (c == '[')
                {
                    var name = new StringBuilder();
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == ']') { if (At(s, i + 1, ']')) { name.Append(']'); i += 2; } else { i++; break; } }
                        else name.Append(s[i++]);
                    }
                    // Bracketed names are lowercased to match PostgreSQL's folded names, but
                    // double-quoted ones keep their case. Their match is therefore case-sensitive,
                    // unlike SQL Server under a case-insensitive collation.
                    yield return new Tok(T.QIdent, "\"" + name.ToString().ToLowerInvariant().Replace("\"", "\"\"") + "\"");
                }
                else if (c == '$' && DollarTagEnd(s, i) > i)
                {
                    var tagEnd = DollarTagEnd(s, i);
                    var tag = s.Substring(i, tagEnd - i + 1);
                    var close = s.IndexOf(tag, tagEnd + 1, StringComparison.Ordinal);
                    i = close < 0 ? s.Length : close + tag.Length;
                    yield return new Tok(T.Str, s.Substring(start, i - start));
                }
                else if (c == '@')
                {
                    i++;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#')) i++;
                    yield return new Tok(T.Param, s.Substring(start, i - start));
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '$' || s[i] == '#')) i++;
                    yield return new Tok(T.Word, s.Substring(start, i - start));
                }
                else if (char.IsDigit(c))
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '.')) i++;
                    yield return new Tok(T.Num, s.Substring(start, i - start));
                }
                else
                {
                    i++;
                    if (c == ':' && At(s, i, ':')) i++;
                    yield return new Tok(T.Punct, s.Substring(start, i - start));
                }
            }
        }

        static bool At(string s, int i, char c) => i < s.Length && s[i] == c;

        /// <summary>For "$tag$" starting at i returns the index of the closing '$' of the tag, else -1.</summary>
        static int DollarTagEnd(string s, int i)
        {
            var k = i + 1;
            while (k < s.Length && (char.IsLetter(s[k]) || s[k] == '_' || (k > i + 1 && char.IsDigit(s[k])))) k++;
            return k < s.Length && s[k] == '$' ? k : -1;
        }
    }
}
