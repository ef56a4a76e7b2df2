// SqlServerStandIn: a stand-in for Microsoft SQL Server for this project's runs and tests.
// This file is the program and its TDS 7.4 side, as Microsoft.Data.SqlClient speaks it without encryption:
// PRELOGIN, LOGIN7, SQL batches, sp_executesql RPCs, transaction manager requests and attentions, on
// 127.0.0.1 only. The SQL itself runs in SQLite (Sql.cs).
//   dotnet SqlServerStandIn.dll <port> <dataFolder> [<database>=<script.sql> ...]
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

static class Program
{
	static async Task<int> Main(string[] args)
	{
		if (args.Length < 2 || !int.TryParse(args[0], out var port))
		{
			Console.Error.WriteLine("usage: dotnet SqlServerStandIn.dll <port> <dataFolder> [<database>=<script.sql> ...]");
			return 2;
		}
		var folder = Path.GetFullPath(args[1]);
		Directory.CreateDirectory(folder);
		Session.CreateDatabase(folder, "master");
		var created = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		foreach (var arg in args.Skip(2))
		{
			var (name, script) = arg.IndexOf('=') is var eq and > 0 ? (arg[..eq], arg[(eq + 1)..]) : (arg, "");
			try
			{
				// A database that existed before this start keeps its data: its scripts ran when it was made.
				if (Session.CreateDatabase(folder, name)) created.Add(name);
				if (!created.Contains(name) || script.Length == 0) continue;
				using var s = new Session(folder);
				s.Use(name);
				foreach (var batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
					s.Execute(batch, null, new List<Result>());
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine($"SqlServerStandIn: {arg}: {ex.Message}");
				return 1;
			}
		}
		var listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Console.WriteLine($"Listening on 127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}");
		Console.Out.Flush();
		for (int spid = 51; ; spid++)
		{
			var connection = new Connection(await listener.AcceptTcpClientAsync(), folder, (ushort)spid);
			_ = Task.Run(connection.RunAsync);
		}
	}
}

// One client connection: reads each TDS message and answers it.
sealed class Connection(TcpClient client, string folder, ushort spid)
{
	readonly NetworkStream _net = client.GetStream();
	readonly Session _session = new(folder);
	int _packetSize = 4096;
	long _transactions;

	public async Task RunAsync()
	{
		try
		{
			client.NoDelay = true;
			var header = new byte[8];
			while (true)
			{
				// A message is one or more packets; the last has status bit 0x01 (end of message).
				var body = new MemoryStream();
				byte status = 0, first = 0;
				for (bool start = true; start || (status & 1) == 0; start = false)
				{
					await _net.ReadExactlyAsync(header);
					status = header[1];
					if (start) first = status;
					var part = new byte[Math.Max(0, BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8)];
					await _net.ReadExactlyAsync(part);
					body.Write(part);
				}
				var data = body.ToArray();
				var w = new Tokens();
				if ((first & 0x18) != 0)   // a pooled connection handed out again: roll back, unless told to keep the transaction
				{
					if ((first & 0x10) == 0 && _session.InTransaction) _session.End(false);
					w.EnvChange(18, [], []);
				}
				switch (header[0])
				{
					case 0x12: w = PreLogin(); break;
					case 0x10: if (!Login(data, w)) { await SendAsync(w.ToArray()); return; } break;
					case 0x01: Run(w, false, () => _session.Execute(Encoding.Unicode.GetString(data.AsSpan(Headers(data))), null, w.Results)); break;
					case 0x03: Rpc(data, w); break;
					case 0x0E: Run(w, false, () => Transaction(data, w)); break;
					case 0x06: w.Done(0xFD, 0x20, 0, 0); break;   // attention: the request before it is answered already
					default: Run(w, false, () => throw new SqlError(40000, $"The stand-in does not take TDS messages of type {header[0]}.")); break;
				}
				await SendAsync(w.ToArray());
			}
		}
		catch (Exception ex) when (ex is IOException or SocketException or EndOfStreamException or ObjectDisposedException) { }
		catch (Exception ex) { Console.Error.WriteLine($"SqlServerStandIn: {ex}"); }
		finally
		{
			_session.Dispose();
			client.Dispose();
		}
	}

	// Sends a response in packets of the negotiated size, one socket write each (as a server does).
	async Task SendAsync(byte[] data)
	{
		byte id = 1;
		int offset = 0;
		do
		{
			int n = Math.Min(_packetSize - 8, data.Length - offset);
			var packet = new byte[n + 8];
			new byte[] { 4, (byte)(offset + n >= data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), (byte)(spid >> 8), (byte)spid, id++, 0 }.CopyTo(packet, 0);
			Array.Copy(data, offset, packet, 8, n);
			await _net.WriteAsync(packet);
			offset += n;
		} while (offset < data.Length);
	}

	static Tokens PreLogin()
	{
		var w = new Tokens();
		// Options (token, offset, length): VERSION 16.0.4095.0, ENCRYPTION 2 (ENCRYPT_NOT_SUP), INSTOPT 0, MARS 0.
		w.W.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 16, 0, 0x0F, 0xFF, 0, 0, 2, 0, 0 });
		return w;
	}

	bool Login(byte[] d, Tokens w)
	{
		string Field(int at) => Encoding.Unicode.GetString(d, BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at)), 2 * BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at + 2)));
		var database = Field(68);   // user (40) and password are taken as given
		try { _session.Use(database.Length == 0 ? "master" : database); }
		catch (SqlError e)
		{
			w.Error(e.Number, e.Message, e.Class);
			w.Error(18456, $"Login failed for user '{Field(40)}'.", 14);
			w.Done(0xFD, 0x02, 0, 0);
			return false;
		}
		int size = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(8));
		size = size == 0 ? 4096 : Math.Clamp(size, 512, 32767);
		w.EnvChange(1, _session.Database, "master");
		w.EnvChange(7, Tokens.Collation, []);
		w.Token(0xAD, b =>   // LOGINACK: SQL_TSQL, TDS 7.4, "Microsoft SQL Server" 16.0.4095
		{
			b.Write(new byte[] { 1, 0x74, 0, 0, 4 });
			Tokens.BVar(b, "Microsoft SQL Server");
			b.Write(new byte[] { 16, 0, 0x0F, 0xFF });
		});
		w.EnvChange(4, size.ToString(), "4096");
		w.Done(0xFD, 0, 0, 0);
		_packetSize = size;
		return true;
	}

	// Where a request's data starts, after its ALL_HEADERS.
	static int Headers(byte[] d) => d.Length >= 4 ? BinaryPrimitives.ReadInt32LittleEndian(d) : 0;

	// Does one request's work, then writes its answers, or the answers so far and the error.
	void Run(Tokens w, bool proc, Action work)
	{
		w.Results.Clear();
		SqlError error = null;
		try { work(); }
		catch (SqlError e) { error = e; }
		catch (Exception e) { error = new SqlError(50000, e.Message); }
		foreach (var r in w.Results) w.Result(r, proc);
		if (error != null)
		{
			w.Error(error.Number, error.Message, error.Class);
			w.Done(proc ? (byte)0xFF : (byte)0xFD, proc ? 0x03 : 0x02, 0, 0);
		}
		if (proc)
		{
			w.W.Write((byte)0x79);   // RETURNSTATUS
			w.W.Write(error == null ? 0 : 1);
			w.Done(0xFE, error == null ? 0 : 0x02, 0xE0, 0);
		}
		else if (error == null && !w.EndLastDone()) w.Done(0xFD, 0, 0, 0);
	}

	void Transaction(byte[] d, Tokens w)
	{
		int p = Headers(d), request = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(p));
		var descriptor = BitConverter.GetBytes(_transactions);
		if (request is not (5 or 7 or 8)) throw new SqlError(40000, $"The stand-in does not take transaction manager requests of type {request}.");
		if (request != 5)   // TM_COMMIT_XACT, TM_ROLLBACK_XACT: name, then flags (1: begin another)
		{
			if (request == 7 || _session.InTransaction) _session.End(request == 7);
			w.EnvChange((byte)(request == 7 ? 9 : 10), [], descriptor);
			p += 3 + 2 * d[p + 2];
		}
		if (request == 5 || p < d.Length && (d[p] & 1) != 0)   // TM_BEGIN_XACT
		{
			_session.Begin();
			w.EnvChange(8, BitConverter.GetBytes(++_transactions), []);
		}
	}

	void Rpc(byte[] d, Tokens w)
	{
		for (int p = Headers(d), read = 1; p < d.Length && read > 0;)
		{
			read = 0;
			Run(w, true, () =>
			{
				var r = new Reader(d, p);
				int len = r.U16();
				var proc = len == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "#proc") : Encoding.Unicode.GetString(r.Bytes(2 * len));
				r.U16();   // option flags
				var values = new List<(string Name, object Value)>();
				while (r.P < d.Length && d[r.P] is not (0x80 or 0xFF or 0xFE))
				{
					var name = Encoding.Unicode.GetString(r.Bytes(2 * r.U8()));
					r.U8();   // status flags
					values.Add((name, ReadValue(r)));
				}
				p = r.P + 1;
				read = 1;
				if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0 || values[0].Value is not string sql)
					throw new SqlError(2812, $"Could not find stored procedure '{proc}'.");
				_session.Execute(sql, values.Skip(2).Where(v => v.Name.Length > 0).ToDictionary(v => v.Name, v => v.Value), w.Results);
			});
		}
	}

	// Reads a parameter's TYPE_INFO and value as the value to bind in SQLite: integers and bit as
	// integers, decimals as reals, uniqueidentifier as uppercase text, dates as text 'yyyy-MM-dd HH:mm:ss.fff'.
	static object ReadValue(Reader r)
	{
		byte t = r.U8();
		if (t is 0x24 or 0x26 or 0x68 or 0x6D or 0x6E or 0x6F)   // GUID, INTN, BITN, FLTN, MONEYN, DATETIMN: max length, length
		{
			r.U8();
			int len = r.U8();
			return len == 0 ? null : t switch
			{
				0x24 => new Guid(r.Bytes(16)).ToString("D").ToUpperInvariant(),
				0x26 => len switch { 1 => r.U8(), 2 => (short)r.U16(), 4 => r.I32(), _ => r.I64() },
				0x68 => r.U8() != 0 ? 1L : 0L,
				0x6D => len == 4 ? (double)BitConverter.Int32BitsToSingle(r.I32()) : BitConverter.Int64BitsToDouble(r.I64()),
				0x6E => Money(r, len),
				_ => DateTimeText(r, len),
			};
		}
		if (t is 0x6A or 0x6C)   // DECIMALN, NUMERICN: length, precision, scale; value: length, sign, magnitude
		{
			r.Bytes(2);
			int scale = r.U8(), len = r.U8();
			if (len == 0) return null;
			bool positive = r.U8() == 1;
			return (positive ? 1 : -1) * (double)new BigInteger(r.Bytes(len - 1), isUnsigned: true) / Math.Pow(10, scale);
		}
		if (t is 0x28 or 0x2A)   // DATE; DATETIME2 with its scale: time in 10^-scale seconds, days since 0001-01-01
		{
			int scale = t == 0x28 ? 7 : r.U8(), len = r.U8();
			if (len == 0) return null;
			long time = 0;
			for (int i = 0; i < len - 3; i++) time |= (long)r.U8() << (8 * i);
			return new DateTime(r.U24() * TimeSpan.TicksPerDay + time * (long)Math.Pow(10, 7 - scale)).ToString(t == 0x28 ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss.fff");
		}
		if (t is 0xA7 or 0xAF or 0xE7 or 0xEF or 0xA5 or 0xAD)   // (N)VARCHAR, (N)CHAR, VARBINARY, BINARY: max length (0xFFFF: PLP)
		{
			int max = r.U16();
			if (t is not (0xA5 or 0xAD)) r.Bytes(5);   // collation
			byte[] b;
			if (max == 0xFFFF)
			{
				if (r.U64() == ulong.MaxValue) return null;
				var ms = new MemoryStream();
				for (int chunk; (chunk = r.I32()) != 0;) ms.Write(r.Bytes(chunk));
				b = ms.ToArray();
			}
			else if ((max = r.U16()) == 0xFFFF) return null;
			else b = r.Bytes(max);
			return t is 0xE7 or 0xEF ? Encoding.Unicode.GetString(b) : t is 0xA5 or 0xAD ? b : Encoding.Latin1.GetString(b);
		}
		return t switch
		{
			0x1F => null,
			0x30 or 0x32 => (long)r.U8(),
			0x34 => (long)(short)r.U16(),
			0x38 => (long)r.I32(),
			0x7F => r.I64(),
			0x3B => (double)BitConverter.Int32BitsToSingle(r.I32()),
			0x3E => BitConverter.Int64BitsToDouble(r.I64()),
			0x3C or 0x7A => Money(r, t == 0x3C ? 8 : 4),
			0x3D or 0x3A => DateTimeText(r, t == 0x3D ? 8 : 4),
			_ => throw new SqlError(8016, $"The stand-in does not take parameters of TDS type 0x{t:X2}."),
		};
	}

	static double Money(Reader r, int len) => (len == 4 ? r.I32() : ((long)r.I32() << 32) | (uint)r.I32()) / 10000.0;

	static string DateTimeText(Reader r, int len) => (len == 4
		? new DateTime(1900, 1, 1).AddDays(r.U16()).AddMinutes(r.U16())
		: new DateTime(1900, 1, 1).AddDays(r.I32()).AddTicks((long)Math.Round((uint)r.I32() * (TimeSpan.TicksPerSecond / 300.0)))).ToString("yyyy-MM-dd HH:mm:ss.fff");
}

// Reads little-endian values from a request.
sealed class Reader(byte[] data, int position)
{
	public int P = position;
	public byte[] Bytes(int n)
	{
		if (n < 0 || P + n > data.Length) throw new SqlError(8009, "The request is malformed: it ends early.");
		P += n;
		return data.AsSpan(P - n, n).ToArray();
	}
	public byte U8() => Bytes(1)[0];
	public ushort U16() => BinaryPrimitives.ReadUInt16LittleEndian(Bytes(2));
	public int U24() => Bytes(3) is var b ? b[0] | b[1] << 8 | b[2] << 16 : 0;
	public int I32() => BinaryPrimitives.ReadInt32LittleEndian(Bytes(4));
	public long I64() => BinaryPrimitives.ReadInt64LittleEndian(Bytes(8));
	public ulong U64() => BinaryPrimitives.ReadUInt64LittleEndian(Bytes(8));
}

// Writes a response's token stream.
sealed class Tokens
{
	public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];   // SQL_Latin1_General_CP1_CI_AS
	public readonly BinaryWriter W = new(new MemoryStream());
	public readonly List<Result> Results = new();
	long _lastDone = -1;

	public byte[] ToArray() { W.Flush(); return ((MemoryStream)W.BaseStream).ToArray(); }

	public static void BVar(BinaryWriter b, string s) { b.Write((byte)s.Length); b.Write(Encoding.Unicode.GetBytes(s)); }

	public void Token(byte token, Action<BinaryWriter> body)
	{
		var ms = new MemoryStream();
		body(new BinaryWriter(ms));
		W.Write(token);
		W.Write((ushort)ms.Length);
		W.Write(ms.ToArray());
	}

	public void EnvChange(byte type, string now, string old) => Token(0xE3, b => { b.Write(type); BVar(b, now); BVar(b, old); });
	public void EnvChange(byte type, byte[] now, byte[] old) => Token(0xE3, b => { b.Write(type); b.Write((byte)now.Length); b.Write(now); b.Write((byte)old.Length); b.Write(old); });

	public void Error(int number, string message, byte cls) => Token(0xAA, b =>
	{
		b.Write(number);
		b.Write(new byte[] { 1, cls });   // state, class
		b.Write((ushort)message.Length);
		b.Write(Encoding.Unicode.GetBytes(message));
		BVar(b, "SqlServerStandIn");
		BVar(b, "");
		b.Write(1);   // line
	});

	public void Done(byte token, int status, ushort cmd, long count)
	{
		W.Write(token);
		W.Flush();
		_lastDone = W.BaseStream.Position;
		W.Write((ushort)status);
		W.Write(cmd);
		W.Write(count);
	}

	// Clears the "more" bit of the last DONE, making it the final one; false when there is none.
	public bool EndLastDone()
	{
		W.Flush();
		if (_lastDone >= 0) ((MemoryStream)W.BaseStream).GetBuffer()[_lastDone] &= 0xFE;
		return _lastDone >= 0;
	}

	public void Result(Result r, bool proc)
	{
		if (r.Names != null)
		{
			var types = r.Types.Select((t, i) => Shape(t, r.Rows, i)).ToArray();
			W.Write((byte)0x81);   // COLMETADATA: user type, flags (nullable), TYPE_INFO, name
			W.Write((ushort)types.Length);
			for (int i = 0; i < types.Length; i++)
			{
				W.Write(0);
				W.Write((ushort)1);
				TypeInfo(types[i]);
				BVar(W, r.Names[i]);
			}
			foreach (var row in r.Rows)
			{
				W.Write((byte)0xD1);
				for (int i = 0; i < row.Length; i++) Value(types[i], row[i]);
			}
		}
		Done(proc ? (byte)0xFF : (byte)0xFD, r.Count >= 0 ? 0x11 : 0x01, r.Cmd, Math.Max(0, r.Count));
	}

	// Text and binary travel without PLP (Microsoft.Data.SqlClient 5.2's managed SNI misreads PLP values
	// whose packets arrive split across reads): as nvarchar/varbinary when every value fits, else as ntext/image.
	static SqlType Shape(SqlType t, List<object[]> rows, int i)
	{
		if (t.Wire is not ("text" or "binary")) return t;
		bool text = t.Wire == "text";
		int limit = text ? 4000 : 8000, longest = rows.Select(row => row[i] switch { string s => s.Length, byte[] b => b.Length, _ => 0 }).DefaultIfEmpty().Max();
		return longest > limit ? new(text ? "ntext" : "image", -1) : new(text ? "nvarchar" : "varbinary", t.Length > 0 && longest <= t.Length ? t.Length : limit);
	}

	static int Size(SqlType t) => t.Wire switch
	{
		"bigint" or "money" or "float" or "datetime" => 8, "int" or "real" => 4, "smallint" => 2, "tinyint" or "bit" => 1,
		"decimal" => t.Precision <= 9 ? 5 : t.Precision <= 19 ? 9 : t.Precision <= 28 ? 13 : 17,
		"datetime2" => t.Scale <= 2 ? 6 : t.Scale <= 4 ? 7 : 8, "date" => 3, "guid" => 16, _ => 0,
	};

	void TypeInfo(SqlType t)
	{
		byte tds = (t.Length < 0 ? t.Name : t.Wire) switch
		{
			"bigint" or "int" or "smallint" or "tinyint" => 0x26, "bit" => 0x68, "decimal" => 0x6A, "money" => 0x6E, "float" or "real" => 0x6D,
			"datetime" => 0x6F, "datetime2" => 0x2A, "date" => 0x28, "guid" => 0x24, "binary" => 0xA5, "ntext" => 0x63, "image" => 0x22, _ => 0xE7,
		};
		W.Write(tds);
		if (tds is 0x26 or 0x68 or 0x6A or 0x6E or 0x6D or 0x6F or 0x24) W.Write((byte)Size(t));
		if (tds == 0x6A) W.Write(new[] { (byte)t.Precision, (byte)t.Scale });
		if (tds == 0x2A) W.Write((byte)t.Scale);
		if (tds is 0xA5 or 0xE7) W.Write((ushort)(tds == 0xE7 ? 2 * t.Length : t.Length));
		if (tds is 0x63 or 0x22) W.Write(tds == 0x63 ? 0x7FFFFFFE : 0x7FFFFFFF);
		if (tds is 0xE7 or 0x63) W.Write(Collation);
		if (tds is 0x63 or 0x22) W.Write((byte)0);   // no table name parts
	}

	void Value(SqlType t, object v)
	{
		bool isLong = t.Length < 0, varLen = t.Wire is "text" or "binary";   // ntext, image: text pointer, timestamp, 4-byte length
		if (v == null)
		{
			if (varLen && !isLong) W.Write((ushort)0xFFFF);
			else W.Write((byte)0);
			return;
		}
		if (!varLen) W.Write((byte)Size(t));
		switch (t.Wire)
		{
			case "bigint" or "int" or "smallint" or "tinyint": W.Write(BitConverter.GetBytes((long)v), 0, Size(t)); break;
			case "bit": W.Write((bool)v); break;
			case "decimal":   // sign, then the value times 10^scale
				var m = (decimal)v;
				var bits = decimal.GetBits(m);
				var magnitude = (new BigInteger((uint)bits[2]) << 64 | new BigInteger((uint)bits[1]) << 32 | (uint)bits[0]) * BigInteger.Pow(10, t.Scale - ((bits[3] >> 16) & 0xFF));
				var bytes = new byte[Size(t) - 1];
				magnitude.TryWriteBytes(bytes, out _, isUnsigned: true);
				W.Write(m >= 0);
				W.Write(bytes);
				break;
			case "money":
				var cents = (long)Math.Round((decimal)v * 10000);
				W.Write((int)(cents >> 32));
				W.Write((uint)cents);
				break;
			case "float": W.Write((double)v); break;
			case "real": W.Write((float)(double)v); break;
			case "datetime":   // days since 1900-01-01, 1/300 seconds since midnight
				var dt = (DateTime)v;
				W.Write((dt.Date - new DateTime(1900, 1, 1)).Days);
				W.Write((uint)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
				break;
			case "datetime2" or "date":   // time in 10^-scale seconds, days since 0001-01-01
				var d2 = (DateTime)v;
				W.Write(BitConverter.GetBytes(d2.TimeOfDay.Ticks / (long)Math.Pow(10, 7 - t.Scale)), 0, Size(t) - 3);
				W.Write(BitConverter.GetBytes((int)(d2.Date.Ticks / TimeSpan.TicksPerDay)), 0, 3);
				break;
			case "guid": W.Write(((Guid)v).ToByteArray()); break;
			default:
				var b = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
				if (isLong) { W.Write((byte)16); W.Write(new byte[24]); W.Write(b.Length); }
				else W.Write((ushort)b.Length);
				W.Write(b);
				break;
		}
	}
}
