// SqlServerStandIn: a stand-in for Microsoft SQL Server for this project's runs and tests.
// This file turns the T-SQL that the project sends into SQLite with small rewrites and runs it on
// <dataFolder>/<database>.db; every answer comes from SQLite.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn;

// A failure sent back to the client as an ERROR token.
sealed class SqlError(int number, string message, byte cls = 16) : Exception(message)
{
	public int Number => number;
	public byte Class => cls;
}

// One statement's answer: a row set (Names, Types, Rows) or a row count (-1: none).
sealed class Result
{
	public string[] Names;
	public SqlType[] Types;
	public List<object[]> Rows;
	public long Count = -1;
	public ushort Cmd = 0xC1;   // CurCmd of the DONE token: SELECT, or 0xC3 INSERT, 0xC4 DELETE, 0xC5 UPDATE
}

// A SQL Server type read from a declared type such as NVARCHAR(50), DECIMAL(18,4) or DATETIME2(3);
// Length is a text type's declared length, -1 for max.
sealed record SqlType(string Name, int Length = 0, int Precision = 0, int Scale = 0)
{
	// How values travel: bigint int smallint tinyint bit decimal money float real datetime datetime2 date guid binary text.
	public string Wire => Name switch
	{
		"bigint" or "int" or "smallint" or "tinyint" or "bit" or "decimal" or "money" or "float" or "real" or "datetime" or "datetime2" or "date" => Name,
		"numeric" => "decimal", "smallmoney" => "money", "smalldatetime" => "datetime", "uniqueidentifier" => "guid",
		"varbinary" or "binary" or "image" or "blob" => "binary",
		_ => "text",
	};

	static readonly Regex Decl = new(@"^\s*([a-z_][a-z0-9_ ]*?)\s*(?:\(\s*(-?\d+|max)\s*(?:,\s*(\d+)\s*)?\))?\s*$", RegexOptions.IgnoreCase);

	// The type of a declared column type; null when there is none.
	public static SqlType FromDecl(string decl)
	{
		var m = Decl.Match(decl ?? "");
		if (string.IsNullOrWhiteSpace(decl)) return null;
		if (!m.Success) return new("nvarchar", -1);
		var name = m.Groups[1].Value.ToLowerInvariant();
		int? a = m.Groups[2].Success ? (m.Groups[2].Value.ToLowerInvariant() == "max" ? -1 : int.Parse(m.Groups[2].Value)) : null;
		int b = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0, p = Math.Clamp(a ?? 18, 1, 38);
		// INTEGER is read as bigint here, although SQL Server takes it as int, and boolean and
		// plain double are accepted, which SQL Server has no types for. A text length above 4000
		// is reported as max, even for varchar, which SQL Server allows up to 8000.
		return name switch
		{
			"integer" or "bigint" => new("bigint", 0, 19),   // INTEGER: an IDENTITY column made SQLite's rowid alias
			"int" => new(name, 0, 10),
			"smallint" => new(name, 0, 5),
			"tinyint" => new(name, 0, 3),
			"bit" or "boolean" => new("bit"),
			"decimal" or "numeric" => new(name, 0, p, Math.Min(b, p)),
			"money" or "smallmoney" => new(name, 0, 19, 4),
			"float" or "double" or "double precision" => new("float", 0, 53),
			"real" => new(name, 0, 24),
			"datetime" or "smalldatetime" => new(name, 0, 0, 3),
			"datetime2" => new(name, 0, 0, Math.Clamp(a ?? 7, 0, 7)),
			"date" or "uniqueidentifier" => new(name),
			_ => new(name, a is > 0 and <= 4000 || name.Contains("binary") && a > 0 ? a.Value : -1),
		};
	}
}

// A T-SQL token; Text is SQLite's spelling (N'x' is 'x', [x] is "x"), Name the bare value.
// Kind: w word, i quoted identifier, s string, n number, p @parameter, o operator or punctuation.
readonly record struct Tok(char Kind, string Text, string Name)
{
	public bool Is(string word) => Kind == 'w' && Text.Equals(word, StringComparison.OrdinalIgnoreCase);
	public bool Sym(string s) => Kind == 'o' && Text == s;
	public bool IsName => Kind is 'w' or 'i';
	public string Up => Kind == 'w' ? Text.ToUpperInvariant() : "";
}

abstract record Node;
sealed record Stmt(List<Tok> T) : Node;
sealed record Block(List<Node> Body) : Node;
sealed record IfNode(List<Tok> Cond, Node Then, Node Else) : Node;

// Splits T-SQL into tokens, and into statements, IF … ELSE and BEGIN … END blocks.
static class Parser
{
	public static List<Tok> Tokenize(string s)
	{
		var list = new List<Tok>();
		for (int i = 0, n = s.Length; i < n;)
		{
			char c = s[i];
			int st = i;
			if (char.IsWhiteSpace(c)) i++;
			else if (c == '-' && i + 1 < n && s[i + 1] == '-') while (i < n && s[i] != '\n') i++;
			else if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; }
			else if (c is '\'' or '[' or '"' || c is 'N' or 'n' && i + 1 < n && s[i + 1] == '\'')
			{
				if (c is 'N' or 'n') c = s[++i];
				char close = c == '[' ? ']' : c;
				var sb = new StringBuilder();
				for (i++; ; i++)
				{
					if (i >= n) throw new SqlError(105, $"Unclosed quotation mark after the character string '{s[st..]}'.");
					if (s[i] != close) sb.Append(s[i]);
					else if (i + 1 < n && s[i + 1] == close) sb.Append(s[++i]);
					else break;
				}
				i++;
				var v = sb.ToString();
				list.Add(c == '\'' ? new('s', "'" + v.Replace("'", "''") + "'", v) : new('i', "\"" + v.Replace("\"", "\"\"") + "\"", v));
			}
			else if (char.IsLetter(c) || c is '_' or '#' or '@')
			{
				while (++i < n && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '$' or '#' or '@')) { }
				list.Add(new(c == '@' ? 'p' : 'w', s[st..i], s[st..i]));
			}
			else if (char.IsDigit(c) || c == '.' && i + 1 < n && char.IsDigit(s[i + 1]))
			{
				while (++i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '.' || s[i] is '+' or '-' && s[i - 1] is 'e' or 'E')) { }
				list.Add(new('n', s[st..i], s[st..i]));
			}
			else
			{
				var op = i + 1 < n && s.Substring(i, 2) is "<>" or "!=" or ">=" or "<=" or "||" ? s.Substring(i, 2) : c.ToString();
				i += op.Length;
				list.Add(new('o', op, op));
			}
		}
		return list;
	}

	static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase)
	{ "IF", "BEGIN", "DECLARE", "EXEC", "EXECUTE", "USE", "PRINT", "RETURN", "COMMIT", "ROLLBACK", "TRUNCATE", "WHILE", "CREATE", "ALTER", "GO", "RAISERROR", "THROW" };

	public static List<Node> ParseList(List<Tok> t, ref int i, bool block)
	{
		var list = new List<Node>();
		while (i < t.Count)
		{
			if (t[i].Sym(";")) i++;
			else if (block && t[i].Is("END")) { i++; return list; }
			else list.Add(ParseOne(t, ref i));
		}
		return block ? throw new SqlError(102, "Incorrect syntax: BEGIN without a matching END.") : list;
	}

	static Node ParseOne(List<Tok> t, ref int i)
	{
		bool Next(int k, string w) => k < t.Count && t[k].Is(w);
		if (t[i].Is("BEGIN") && !Next(i + 1, "TRAN") && !Next(i + 1, "TRANSACTION")) { i++; return new Block(ParseList(t, ref i, true)); }
		int st = i, d = 0, cases = 0;
		if (t[i].Is("IF"))
		{
			for (st = ++i; i < t.Count; i++)   // the condition runs to the first statement keyword outside parentheses
			{
				if (t[i].Sym("(")) d++;
				else if (t[i].Sym(")")) d--;
				else if (d == 0 && i > st && (Starters.Contains(t[i].Up) || t[i].Up is "SELECT" or "INSERT" or "UPDATE" or "DELETE" or "SET" or "DROP")) break;
			}
			if (i >= t.Count) throw new SqlError(102, "Incorrect syntax near the end of an IF statement.");
			var cond = t.GetRange(st, i - st);
			var then = ParseOne(t, ref i);
			int j = i;
			while (j < t.Count && t[j].Sym(";")) j++;
			if (!Next(j, "ELSE")) return new IfNode(cond, then, null);
			i = j + 1;
			return new IfNode(cond, then, ParseOne(t, ref i));
		}
		// A statement ends at ';', at END or ELSE of the enclosing block, or where the next statement plainly begins.
		var first = t[st].Up;
		bool values = false, main = false;
		for (; i < t.Count; i++)
		{
			var k = t[i];
			if (k.Sym("(")) d++;
			else if (k.Sym(")")) d--;
			if (d != 0 || i == st || k.Sym("(") || k.Sym(")")) continue;
			if (k.Sym(";")) { i++; return new Stmt(t.GetRange(st, i - 1 - st)); }
			string up = k.Up, prev = t[i - 1].Up;
			if (up == "CASE") cases++;
			else if (up == "END") { if (cases-- == 0) break; }
			else if (up == "ELSE" && cases == 0) break;
			else if (up == "VALUES") values = true;
			else if (up == "IF" && prev is "TABLE" or "INDEX" or "VIEW") continue;   // DROP TABLE IF EXISTS
			else if (Starters.Contains(up) || up == "DROP" && first != "ALTER" || up == "SET" && first is not ("UPDATE" or "ALTER")) break;
			else if (up is "INSERT" or "UPDATE" or "DELETE" && prev != "ON" || up == "SELECT" && prev is not ("UNION" or "ALL" or "EXCEPT" or "INTERSECT"))
			{
				if (first == "WITH" && !main) main = true;
				else if (up != "SELECT" || first != "CREATE" && (first != "INSERT" || values)) break;
			}
		}
		return new Stmt(t.GetRange(st, i - st));
	}
}

// One client's (or the start-up script's) SQLite connection, database and transaction.
sealed class Session(string folder) : IDisposable
{
	public string Database { get; private set; }
	SqliteConnection _db;
	Dictionary<string, object> _params = new();
	readonly HashSet<string> _catalogs = new(StringComparer.OrdinalIgnoreCase);
	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
	static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE") == "1";   // log each batch to stderr
	const string UtcNow = "strftime('%Y-%m-%d %H:%M:%f','now')";
	const string NewId = "(hex(randomblob(4))||'-'||hex(randomblob(2))||'-4'||substr(hex(randomblob(2)),2)||'-'||substr('89AB',1+abs(random())%4,1)||substr(hex(randomblob(2)),2)||'-'||hex(randomblob(6)))";
	static readonly HashSet<string> Catalogs = new(StringComparer.OrdinalIgnoreCase)
	{ "sys.databases", "sys.objects", "sys.sql_modules", "INFORMATION_SCHEMA.TABLES", "INFORMATION_SCHEMA.COLUMNS" };

	public bool InTransaction => _db != null && raw.sqlite3_get_autocommit(_db.Handle) == 0;

	public static string DatabaseFile(string folder, string name) => Directory.GetFiles(folder, "*.db")
		.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase));

	// Makes an empty database file; false when it exists already.
	public static bool CreateDatabase(string folder, string name)
	{
		if (name.Length is 0 or > 128 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Contains(".."))
			throw new SqlError(102, $"Incorrect database name '{name}'.");
		if (DatabaseFile(folder, name) != null) return false;
		using var c = new SqliteConnection($"Data Source={Path.Combine(folder, name + ".db")};Mode=ReadWriteCreate;Pooling=False");
		c.Open();
		using var cmd = c.CreateCommand();
		cmd.CommandText = "PRAGMA journal_mode=WAL";
		cmd.ExecuteNonQuery();
		return true;
	}

	// Opens an existing database (never makes one), as a login or USE does.
	public void Use(string name)
	{
		var file = DatabaseFile(folder, name) ?? throw new SqlError(4060, $"Cannot open database \"{name}\" requested by the login. The login failed.", 11);
		var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Mode = SqliteOpenMode.ReadWrite, Pooling = false }.ToString());
		c.Open();
		raw.sqlite3_busy_timeout(c.Handle, 10000);
		// FULLTEXTSERVICEPROPERTY gives 0 whatever property is asked.
		c.CreateFunction("FULLTEXTSERVICEPROPERTY", (string p) => 0L);
		c.CreateFunction("STUFF", (string x, long start, long length, string insert) => x == null || start < 1 || start > x.Length ? null
			: x.Remove((int)start - 1, (int)Math.Min(length, x.Length - start + 1)).Insert((int)start - 1, insert ?? ""));
		c.CreateFunction("DB_NAME", () => Database);
		_db?.Dispose();
		_db = c;
		Database = Path.GetFileNameWithoutExtension(file);
		Sql("PRAGMA foreign_keys=ON");
	}

	public void Dispose() => _db?.Dispose();

	/// <summary>
	/// SQL Server lets BEGIN TRANSACTION nest and counts the levels; here a second BEGIN fails with
	/// 3902, and BEGIN IMMEDIATE takes SQLite's write lock at once.
	/// </summary>
	public void Begin() => Sql(InTransaction ? throw new SqlError(3902, "The stand-in does not nest transactions.") : "BEGIN IMMEDIATE");

	public void End(bool commit) => Sql(InTransaction ? (commit ? "COMMIT" : "ROLLBACK")
		: throw new SqlError(commit ? 3902 : 3903, $"The {(commit ? "COMMIT" : "ROLLBACK")} TRANSACTION request has no corresponding BEGIN TRANSACTION."));

	// Runs a T-SQL batch with its parameters (names with @), adding each statement's answer to results.
	public void Execute(string batch, IDictionary<string, object> parameters, List<Result> results)
	{
		if (Trace) Console.Error.WriteLine($"[{Database}] {batch}");
		_params = new(parameters ?? new Dictionary<string, object>(), StringComparer.OrdinalIgnoreCase);
		int i = 0;
		foreach (var node in Parser.ParseList(Parser.Tokenize(batch), ref i, false)) Run(node, results);
	}

	void Run(Node node, List<Result> results)
	{
		if (node is Block b) foreach (var n in b.Body) Run(n, results);
		else if (node is Stmt s) Statement(s.T, results);
		else if (node is IfNode f && (Sql($"SELECT CASE WHEN {Translate(f.Cond, 0, f.Cond.Count)} THEN 1 ELSE 0 END")[0].Rows[0][0] is 1L ? f.Then : f.Else) is { } branch)
			Run(branch, results);
	}

	void Statement(List<Tok> t, List<Result> results)
	{
		string W(int k) => k < t.Count ? t[k].Up : "";
		switch (W(0))
		{
			case "CREATE" when W(1) == "DATABASE":   // the file specs (ON PRIMARY …, LOG ON …) mean nothing here
				if (!CreateDatabase(folder, t[2].Name)) throw new SqlError(1801, $"Database '{t[2].Name}' already exists. Choose a different database name.");
				results.Add(new());
				return;
			case "ALTER" when W(1) == "DATABASE":   // SQLite has no database options: accepted, nothing to do
			// Session options such as SET NOCOUNT ON are accepted here and have no effect; SET
			// @variable falls through to the unsupported case below.
			case "SET" when t.Count > 1 && t[1].Kind != 'p':
				results.Add(new());
				return;
			// Only sp_columns_managed runs; any other procedure fails with 2812, as SQL Server
			// does for one it cannot find.
			case "EXEC" or "EXECUTE":
				var proc = string.Concat(t.Skip(1).TakeWhile(k => k.IsName || k.Sym(".")).Select(k => k.Name));
				if (!proc.EndsWith("sp_columns_managed", StringComparison.OrdinalIgnoreCase)) throw new SqlError(2812, $"Could not find stored procedure '{proc}'.");
				// What SqlConnection.GetSchema("Columns") sends: catalog, owner, table and column filters (NULL: any).
				var args = new List<string>();
				for (int a = proc.Count(ch => ch == '.') * 2 + 2, from = a; a <= t.Count; a++)
					if (a == t.Count || t[a].Sym(",")) { args.Add(Translate(t, from, a)); from = a + 1; }
				var filter = string.Join(" AND ", new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME" }
					.Select((col, n) => n < args.Count && args[n].Length > 0 ? $"({args[n]} IS NULL OR {col} = {args[n]})" : "1"));
				_catalogs.Add("INFORMATION_SCHEMA.COLUMNS");
				results.AddRange(Sql($"SELECT * FROM \"INFORMATION_SCHEMA.COLUMNS\" WHERE {filter} ORDER BY TABLE_SCHEMA, TABLE_NAME, ORDINAL_POSITION"));
				return;
			case "CREATE" when W(1) == "TABLE":
				int open = t.FindIndex(k => k.Sym("(")), d = 0;
				if (open < 0) break;
				var sb = new StringBuilder(Translate(t, 0, open)).Append(" (");
				for (int i = open + 1, from = i; i < t.Count; i++)
				{
					if (t[i].Sym("(")) d++;
					else if (t[i].Sym(")") && d-- == 0 || t[i].Sym(",") && d == 0)
					{
						sb.Append(W(from) is "CONSTRAINT" or "PRIMARY" or "UNIQUE" or "FOREIGN" or "CHECK" or "INDEX" ? Translate(t, from, i) : Column(t, from, i));
						if (d < 0) break;   // anything after the column list (ON [PRIMARY]) means nothing to SQLite
						sb.Append(", ");
						from = i + 1;
					}
				}
				results.AddRange(Sql(sb.Append(')').ToString()));
				return;
			case "ALTER" when W(1) == "TABLE":
				// Of ALTER TABLE only ADD of a column and ADD CONSTRAINT … UNIQUE are rewritten,
				// the latter as a unique index; other forms go to SQLite as written.
				int add = t.FindIndex(k => k.Is("ADD"));
				if (add > 0 && W(add + 1) == "CONSTRAINT" && W(add + 3) == "UNIQUE")
					results.AddRange(Sql($"CREATE UNIQUE INDEX {t[add + 2].Text} ON {Translate(t, 2, add)} {Translate(t, t.FindIndex(add, k => k.Sym("(")), t.Count)}"));
				else if (add > 0 && W(add + 1) is not ("COLUMN" or "CONSTRAINT"))
					results.AddRange(Sql($"ALTER TABLE {Translate(t, 2, add)} ADD COLUMN {Column(t, add + 1, t.Count)}"));
				else break;
				return;
			case "CREATE" when W(1) is "PROCEDURE" or "PROC" or "FUNCTION" or "TRIGGER":
			case "DECLARE" or "PRINT" or "RAISERROR" or "THROW" or "WHILE" or "RETURN" or "SET" or "USE" or "BEGIN" or "COMMIT" or "ROLLBACK":
				throw new SqlError(40000, $"The SQL Server stand-in does not support {string.Join(" ", t.Take(2).Select(k => k.Name))}.");
		}
		results.AddRange(Sql(Translate(t, 0, t.Count)));
	}

	// A column definition: IDENTITY with PRIMARY KEY becomes SQLite's INTEGER PRIMARY KEY AUTOINCREMENT (reported
	// back as bigint); text and uniqueidentifier columns compare without case, as SQL Server's default collation does.
	string Column(List<Tok> t, int s, int e)
	{
		int typeEnd = s + 2 < e && t[s + 2].Sym("(") ? t.FindIndex(s + 2, k => k.Sym(")")) + 1 : s + 2;
		var type = Translate(t, s + 1, typeEnd);
		if (t.GetRange(s + 1, typeEnd - s - 1).Any(k => k.Sym("-"))) throw new SqlError(102, "Incorrect syntax near '-'.");   // NVARCHAR(-1)
		var rest = t.GetRange(typeEnd, e - typeEnd);
		int id = rest.FindIndex(k => k.Is("IDENTITY")), pk;
		// IDENTITY and its seed and increment are dropped; only with PRIMARY KEY does the column
		// still number itself, so an IDENTITY column without a primary key gets no automatic
		// values, unlike SQL Server.
		if (id >= 0)
		{
			rest.RemoveRange(id, id + 1 < rest.Count && rest[id + 1].Sym("(") ? rest.FindIndex(id, k => k.Sym(")")) - id + 1 : 1);
			if ((pk = rest.FindIndex(k => k.Is("KEY"))) > 0 && rest[pk - 1].Is("PRIMARY"))
			{
				type = "INTEGER";
				rest.Insert(pk + 1, new('w', "AUTOINCREMENT", ""));
			}
		}
		// SQLite's NOCASE folds only ASCII letters, so é and É still differ here, unlike SQL
		// Server's usual case-insensitive collation.
		bool nocase = type != "INTEGER" && SqlType.FromDecl(type.Replace("\"", ""))?.Wire is "text" or "guid";
		return $"{t[s].Text} {type}{(nocase ? " COLLATE NOCASE" : "")} {Translate(rest, 0, rest.Count)}";
	}

	// T-SQL tokens [s, e) as SQLite text.
	string Translate(List<Tok> t, int s, int e)
	{
		var sb = new StringBuilder();
		var limits = new List<(int Depth, string Expr)>();   // TOP n of the SELECT at that depth, as LIMIT n at its end
		int depth = 0;
		void Emit(string x) { if (sb.Length > 0 && x is not ("," or ")") && sb[^1] != '(') sb.Append(' '); sb.Append(x); }
		int Match(int open)
		{
			for (int j = open, d = 0; j < e; j++) if (t[j].Sym("(")) d++; else if (t[j].Sym(")") && --d == 0) return j;
			throw new SqlError(102, "Incorrect syntax: unbalanced parentheses.");
		}
		for (int i = s; i < e; i++)
		{
			var k = t[i];
			bool call = i + 1 < e && t[i + 1].Sym("(");
			if (k.IsName && i + 1 < e && t[i + 1].Sym("."))
			{
				var parts = new List<Tok> { k };   // db.dbo.table.column, dbo.table, sys.databases, alias.* ...
				int j = i + 1;
				for (; j < e && t[j].Sym("."); j += 2)
				{
					if (j + 1 < e && t[j + 1].Sym(".")) { parts.Add(new('w', "", "")); j--; }
					else if (j + 1 < e && (t[j + 1].IsName || t[j + 1].Sym("*"))) parts.Add(t[j + 1]);
					else break;
				}
				i = Math.Min(j, e) - 1;
				for (int p = 0; p + 1 < parts.Count; p++)
					if (Catalogs.TryGetValue(parts[p].Name + "." + parts[p + 1].Name, out var cat))
					{
						_catalogs.Add(cat);
						parts.RemoveRange(0, p + 1);
						parts[0] = new('i', $"\"{cat}\"", cat);
						break;
					}
				while (parts.Count >= 2 && parts[0].Name.Equals("dbo", StringComparison.OrdinalIgnoreCase)) parts.RemoveAt(0);
				while (parts.Count >= 3 && (parts[1].Name.Equals("dbo", StringComparison.OrdinalIgnoreCase) || parts[1].Name == "")) parts.RemoveRange(0, 2);
				Emit(string.Join(".", parts.Select(x => x.Text)));
				continue;
			}
			// TOP becomes LIMIT, and PERCENT is skipped, so TOP 10 PERCENT gives 10 rows rather
			// than a tenth of them.
			if (k.Is("TOP") && i > s && t[i - 1].Up is "SELECT" or "DISTINCT")
			{
				int end = t[i + 1].Sym("(") ? Match(i + 1) : i + 1;
				limits.Add((depth, Translate(t, i + 1, end + 1)));
				i = end + (end + 1 < e && t[end + 1].Is("PERCENT") ? 1 : 0);
				continue;
			}
			string fn = (call ? k.Up : "") switch
			{
				"GETUTCDATE" or "SYSUTCDATETIME" => UtcNow,
				"GETDATE" or "SYSDATETIME" => UtcNow.Replace("'now'", "'now','localtime'"),
				"NEWID" => NewId,
				"SCOPE_IDENTITY" => "last_insert_rowid()",
				_ => null,
			};
			if (fn != null) { Emit(fn); i = Match(i + 1); continue; }
			// Only the (SELECT x … FOR XML PATH(''), TYPE).value(…) form is rewritten, as a
			// group_concat with no separator; other FOR XML queries go to SQLite as written.
			if (k.Sym("(") && i + 1 < e && t[i + 1].Is("SELECT") && t.FindIndex(i, Match(i) - i, x => x.Is("FOR")) is int f and > 0 && t[f + 1].Is("XML"))
			{
				// (SELECT x FROM … FOR XML PATH(''), TYPE).value(…): the rows' x joined into one string
				int close = Match(i), from = i + 2;
				for (int d = 0; d != 0 || !t[from].Is("FROM"); from++) d += t[from].Sym("(") ? 1 : t[from].Sym(")") ? -1 : 0;
				Emit($"(SELECT group_concat({Translate(t, i + 2, from)}, '') {Translate(t, from, f)})");
				i = close + 3 < e && t[close + 1].Sym(".") ? Match(close + 3) : close;
				continue;
			}
			// Only a + beside a string literal, or before CASE or after END, joins strings; a +
			// between two text columns stays SQLite addition, which turns the text into numbers.
			if (k.Sym("+") && (i > s && (t[i - 1].Kind == 's' || t[i - 1].Is("END")) || i + 1 < e && (t[i + 1].Kind == 's' || t[i + 1].Is("CASE"))))
			{
				Emit("||");   // + next to a string or a CASE joins strings
				continue;
			}
			// @@ROWCOUNT becomes changes(), which counts only rows of the last INSERT, UPDATE or
			// DELETE, while SQL Server's also counts the rows a SELECT returns.
			if (k.Kind == 'p' && k.Text.StartsWith("@@"))
			{
				Emit(k.Text.ToUpperInvariant() switch
				{
					"@@IDENTITY" => "last_insert_rowid()", "@@ROWCOUNT" => "changes()",
					_ => throw new SqlError(137, $"The stand-in does not know {k.Text}."),
				});
				continue;
			}
			if (k.Is("DEFAULT") && i + 2 < e && t[i + 1].Kind == 'w' && t[i + 2].Sym("("))   // SQLite wants DEFAULT (f())
			{
				int close = Match(i + 2);
				Emit($"DEFAULT ({Translate(t, i + 1, close + 1)})");
				i = close;
				continue;
			}
			if (k.Is("WITH") && i + 2 < e && t[i + 1].Sym("(") && t[i + 2].Up is "NOLOCK" or "ROWLOCK" or "UPDLOCK" or "HOLDLOCK" or "READPAST")
			{
				i = Match(i + 1);   // table hints
				continue;
			}
			if (k.Sym("(")) depth++;
			if (k.Sym(")"))
			{
				for (int l = limits.Count - 1; l >= 0 && limits[l].Depth == depth; l--) { Emit("LIMIT " + limits[l].Expr); limits.RemoveAt(l); }
				depth--;
			}
			if (k.Up is "CLUSTERED" or "NONCLUSTERED") continue;
			// LEN becomes length, which counts trailing spaces that SQL Server's LEN leaves out.
			Emit(k.Up switch
			{
				"ISNULL" when call => "ifnull",
				"LEN" when call => "length",
				"MAX" when i > s && t[i - 1].Sym("(") && i + 1 < e && t[i + 1].Sym(")") => "-1",   // NVARCHAR(MAX) as NVARCHAR(-1)
				_ => k.Text,
			});
		}
		for (int l = limits.Count - 1; l >= 0; l--) Emit("LIMIT " + limits[l].Expr);
		return sb.ToString();
	}

	// Runs SQLite text, after filling the catalog tables it reads, and returns each statement's answer.
	List<Result> Sql(string sql)
	{
		foreach (var cat in _catalogs) FillCatalog(cat);
		_catalogs.Clear();
		return Raw(sql, _params);
	}

	List<Result> Raw(string sql, Dictionary<string, object> named, params object[] positional)
	{
		var results = new List<Result>();
		var db = _db.Handle;
		while (!string.IsNullOrWhiteSpace(sql))
		{
			if (raw.sqlite3_prepare_v2(db, sql, out var stmt, out sql) != raw.SQLITE_OK) throw Error(db);
			using var _ = stmt;
			if (stmt == null || stmt.IsInvalid) continue;   // only a comment or ';'
			for (int p = 1; p <= raw.sqlite3_bind_parameter_count(stmt); p++)
			{
				var name = raw.sqlite3_bind_parameter_name(stmt, p).utf8_to_string();
				object v = null;
				if (name == null || name[0] == '?') v = positional[p - 1];
				else if (!named.TryGetValue(name, out v)) throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15);
				if (v switch
				{
					null => raw.sqlite3_bind_null(stmt, p),
					long x => raw.sqlite3_bind_int64(stmt, p, x),
					double x => raw.sqlite3_bind_double(stmt, p, x),
					byte[] x => raw.sqlite3_bind_blob(stmt, p, x),
					_ => raw.sqlite3_bind_text(stmt, p, Convert.ToString(v, Inv)),
				} != raw.SQLITE_OK) throw Error(db);
			}
			int cols = raw.sqlite3_column_count(stmt), rc;
			var rows = new List<object[]>();
			while ((rc = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW)
			{
				var row = new object[cols];
				for (int c = 0; c < cols; c++)
					row[c] = raw.sqlite3_column_type(stmt, c) switch
					{
						raw.SQLITE_INTEGER => raw.sqlite3_column_int64(stmt, c),
						raw.SQLITE_FLOAT => raw.sqlite3_column_double(stmt, c),
						raw.SQLITE_TEXT => raw.sqlite3_column_text(stmt, c).utf8_to_string(),
						raw.SQLITE_BLOB => raw.sqlite3_column_blob(stmt, c).ToArray(),
						_ => null,
					};
				rows.Add(row);
			}
			if (rc != raw.SQLITE_DONE) throw Error(db);
			if (cols == 0)
			{
				var verb = raw.sqlite3_sql(stmt).utf8_to_string().TrimStart().Split(' ', '\n', '\r', '\t')[0].ToUpperInvariant();
				ushort cmd = verb switch { "INSERT" or "REPLACE" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
				results.Add(cmd == 0 ? new() : new() { Count = raw.sqlite3_changes(db), Cmd = cmd });
				continue;
			}
			var r = new Result { Names = new string[cols], Types = new SqlType[cols], Rows = rows, Count = rows.Count };
			for (int c = 0; c < cols; c++)
			{
				r.Names[c] = raw.sqlite3_column_name(stmt, c).utf8_to_string() is { Length: <= 128 } name ? name : "";   // SQLite names an expression by its text
				r.Types[c] = SqlType.FromDecl(raw.sqlite3_column_decltype(stmt, c).utf8_to_string()) ?? Infer(rows, c);
				foreach (var row in rows) row[c] = Coerce(row[c], r.Types[c]);
			}
			results.Add(r);
		}
		return results;
	}

	static SqlError Error(sqlite3 db)
	{
		var msg = raw.sqlite3_errmsg(db).utf8_to_string();
		// Only these SQLite messages get a SQL Server error number; any other failure is 50000,
		// and the message text is always SQLite's.
		var known = new[] { ("no such table", 208), ("no such column", 207), ("syntax error", 102), ("UNIQUE constraint", 2627), ("NOT NULL constraint", 515), ("FOREIGN KEY", 547) };
		return new SqlError(known.FirstOrDefault(x => msg.Contains(x.Item1)).Item2 is int n and > 0 ? n : 50000, msg);
	}

	// The type of a column with no declared type, from its values: integers int (bigint past int's range),
	// reals float, text (or nothing but NULL) nvarchar, blobs varbinary.
	static SqlType Infer(List<object[]> rows, int c)
	{
		var values = rows.Select(r => r[c]).Where(v => v != null).ToList();
		return values.Count == 0 || values.Any(v => v is string) ? new("nvarchar", -1) : values.Any(v => v is byte[]) ? new("varbinary", -1)
			: values.Any(v => v is double) ? new("float", 0, 53) : new(values.Any(v => v is < (long)int.MinValue or > (long)int.MaxValue) ? "bigint" : "int");
	}

	// A SQLite value as the .NET value of its column's SQL Server type.
	static object Coerce(object v, SqlType t)
	{
		if (v == null) return null;
		try
		{
			decimal Number() => v switch { long x => x, double d => (decimal)d, _ => decimal.Parse(Convert.ToString(v, Inv).Trim(), NumberStyles.Float, Inv) };
			switch (t.Wire)
			{
				case "bigint" or "int" or "smallint" or "tinyint":
					long l = v is long x ? x : (long)Number();
					var max = t.Wire switch { "int" => int.MaxValue, "smallint" => short.MaxValue, "tinyint" => 255L, _ => long.MaxValue };
					return l > max || l < (t.Wire == "tinyint" ? 0 : -max - 1) ? throw new SqlError(8115, $"Arithmetic overflow error converting expression to data type {t.Name}.") : l;
				case "bit": return v is string s && bool.TryParse(s, out var b) ? b : Number() != 0;
				case "decimal" or "money":
					var m = Math.Round(Number(), t.Scale, MidpointRounding.AwayFromZero);
					// The overflow check is skipped when precision minus scale is 29 or more, so
					// such values pass here at any size.
					return t.Precision - t.Scale < 29 && Math.Abs(m) >= (decimal)Math.Pow(10, t.Precision - t.Scale)
						? throw new SqlError(8115, $"Arithmetic overflow error converting to data type {t.Name}({t.Precision},{t.Scale}).") : m;
				case "float" or "real": return v is double d ? d : (double)Number();
				case "datetime" or "datetime2" or "date":
					var dt = DateTime.Parse((string)v, Inv, DateTimeStyles.RoundtripKind);
					return t.Wire == "date" ? dt.Date : dt;
				case "guid": return v is byte[] { Length: 16 } g ? new Guid(g) : Guid.Parse((string)v);
				case "binary": return v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, Inv));
				default: return v switch { double r => r.ToString("R", Inv), byte[] bs => "0x" + Convert.ToHexString(bs), _ => Convert.ToString(v, Inv) };
			}
		}
		catch (Exception ex) when (ex is not SqlError)
		{
			throw new SqlError(245, $"Conversion failed when converting the value '{(v is byte[] ? "(binary)" : v)}' to data type {t.Name}.");
		}
	}

	// Fills the temp table that stands for a catalog view, from sqlite_master and the data folder.
	void FillCatalog(string cat)
	{
		const string N = "NVARCHAR(128) COLLATE NOCASE";
		var columns = cat switch
		{
			"sys.databases" => $"name {N}, database_id INT",
			"sys.objects" => $"name {N}, object_id INT, type CHAR(2)",
			"sys.sql_modules" => "object_id INT, definition NVARCHAR(-1)",   // SQLite has no procedures: always empty
			"INFORMATION_SCHEMA.TABLES" => $"TABLE_CATALOG {N}, TABLE_SCHEMA {N}, TABLE_NAME {N}, TABLE_TYPE VARCHAR(10)",
			_ => $"TABLE_CATALOG {N}, TABLE_SCHEMA {N}, TABLE_NAME {N}, COLUMN_NAME {N}, ORDINAL_POSITION INT, COLUMN_DEFAULT NVARCHAR(4000), " +
				 $"IS_NULLABLE VARCHAR(3), DATA_TYPE {N}, CHARACTER_MAXIMUM_LENGTH INT, NUMERIC_PRECISION TINYINT, NUMERIC_SCALE INT, DATETIME_PRECISION SMALLINT",
		};
		var none = new Dictionary<string, object>();
		Raw($"DROP TABLE IF EXISTS temp.\"{cat}\"; CREATE TEMP TABLE \"{cat}\" ({columns})", none);
		var insert = $"INSERT INTO temp.\"{cat}\" VALUES ({string.Join(",", columns.Split(',').Select(_ => "?"))})";
		var objects = Raw("SELECT name, type FROM main.sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite!_%' ESCAPE '!' ORDER BY rowid", none)[0].Rows;
		if (cat == "sys.databases")
		{
			var names = Directory.GetFiles(folder, "*.db").Select(Path.GetFileNameWithoutExtension).OrderBy(x => x == "master" ? "" : x).ToList();
			for (int i = 0; i < names.Count; i++) Raw(insert, none, names[i], i + 1L);
		}
		// sys.objects holds only tables (U) and views (V), and object_id is the position in
		// sqlite_master, so it shifts when an earlier object is dropped.
		for (int i = 0; i < objects.Count && cat == "sys.objects"; i++)
			Raw(insert, none, objects[i][0], i + 1L, (string)objects[i][1] == "view" ? "V" : "U");
		foreach (var o in cat == "INFORMATION_SCHEMA.TABLES" ? objects : [])
			Raw(insert, none, Database, "dbo", o[0], (string)o[1] == "view" ? "VIEW" : "BASE TABLE");
		foreach (var o in cat == "INFORMATION_SCHEMA.COLUMNS" ? objects : [])
			foreach (var col in Raw("SELECT cid, name, type, \"notnull\", dflt_value, pk FROM pragma_table_info(?)", none, o[0])[0].Rows)
			{
				var ty = SqlType.FromDecl(col[2] as string) ?? new("sql_variant");
				object prec = ty.Precision > 0 && ty.Scale == 0 || ty.Wire is "decimal" or "money" ? (long)ty.Precision : null;
				Raw(insert, none, Database, "dbo", o[0], col[1], (long)col[0] + 1, col[4], (long)col[3] != 0 || (long)col[5] != 0 ? "NO" : "YES", ty.Name,
					ty.Wire is "text" or "binary" ? (long)ty.Length : null, prec, prec == null ? null : (long)ty.Scale,
					ty.Wire is "datetime" or "datetime2" or "date" ? (long)ty.Scale : null);
			}
	}
}
