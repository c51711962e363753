// Stand-in for the game's backend (its web server): accounts, server time, rankings and the weekly
// tournament (ranked matchmaking, elo, medals, pantheon), palaces sent to certification and their
// evaluation, certified levels and their download, badges, pseudo, last launch and bug reports.
// Everything is kept in memory and answered from it; NetworkManager (the game's own code) calls it.
// Reachable = false makes it answer as a server that cannot be reached. Tests may seed it
// (AddLevel, Accounts, ClockOffset, EndTournament).
//
// The game's level server is reached over HTTP by UnityEngine.WWW, which hands its request here:
//   string reply = Backend.Post(url, fields, files, out error);  // fields: name -> value, files: file name -> bytes
//   string reply = Backend.Get(url, out error);
// ".../submitpalace.php?player=X" stores each posted file as a level of X, ".../Levels/<file>"
// returns its text; reply is null and error set when the request fails.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public static class Backend
{
	public sealed class Account
	{
		public string Id, Pseudo, Quote, LastLaunch, PlayedPalaces, Favorites;
		public int Level, Vizir, Acc1, Acc2;
		/// <summary>Per mode, 0 simple and 1 binary, for the running tournament.</summary>
		public int[] Elo = { DefaultElo, DefaultElo }, Won = new int[2], Lost = new int[2];
		public bool Banned, ForbiddenPseudo;
		public readonly HashSet<int> Badges = new HashSet<int>();
		/// <summary>Medals of ended tournaments not yet handed to the game.</summary>
		public readonly List<Medal> Medals = new List<Medal>();
	}

	public sealed class RankEntry
	{
		public int Position, Elo, Vizir, Acc1, Acc2;
		public string Id, Pseudo, Quote;
		public bool Mellarel, VIP, Beta;
	}

	public sealed class Rankings
	{
		/// <summary>Per mode: the five best, then the asking player (position 0 when unranked).</summary>
		public List<RankEntry>[] Ranks = new List<RankEntry>[2];
		/// <summary>Per mode: the previous tournament's winner, or null.</summary>
		public RankEntry[] Best = new RankEntry[2];
		public int[] AverageWaitSeconds = new int[2];
		public int Tournament;
	}

	public sealed class MatchResult
	{
		public int MyElo, MyDelta, MyRank, OpponentElo, OpponentDelta;
	}

	public sealed class Medal
	{
		public int Rank, Participants, Tournament, Won, Lost;
		public bool Simple;
		public DateTime Period;
	}

	public sealed class PantheonEntry
	{
		public int Number;
		public DateTime Period;
		public string SoloWinner, BinaryWinner;
	}

	public sealed class Level
	{
		public string File, Content, Maker, MakerId;
		public bool Evaluating, Certified;
		public int Voters;
		public DateTime Date;
	}

	public sealed class Report
	{
		public string PlayerId, Type, Content;
	}

	sealed class Seek
	{
		public string Id, Room;
		public DateTime Since;
	}

	sealed class Match
	{
		public string A;
		public int EloA, DeltaA, EloB, DeltaB;
	}

	public const int DefaultElo = 1000;
	const int EloFactor = 32;
	static readonly DateTime FirstTournamentWeek = new DateTime(2018, 1, 1);

	public static bool Reachable = true;
	/// <summary>Moves the server's clock, e.g. to a tournament's end.</summary>
	public static TimeSpan ClockOffset;
	public static string StoreUrl = "https://store.example/app";
	public static int EvaluationsNeeded = 10;

	public static readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
	public static readonly Dictionary<string, Level> Levels = new Dictionary<string, Level>();
	public static readonly List<PantheonEntry> Pantheon = new List<PantheonEntry>();
	public static readonly List<Report> Reports = new List<Report>();

	static readonly Seek[] s_seeks = new Seek[2];
	static readonly List<int>[] s_waits = { new List<int>(), new List<int>() };
	static readonly RankEntry[] s_best = new RankEntry[2];
	static readonly Dictionary<string, Match> s_matches = new Dictionary<string, Match>();
	static Random s_random = new Random(1);
	static DateTime? s_week;
	static int s_tournament, s_accounts, s_rankedRooms;

	public static DateTime Now { get { return DateTime.UtcNow + ClockOffset; } }

	public static bool Ping() { return Reachable; }

	static Account Get(string id)
	{
		Account a;
		if (id == null) return null;
		if (!Accounts.TryGetValue(id, out a)) Accounts[id] = a = new Account { Id = id, Pseudo = id };
		return a;
	}

	// ---- Accounts ----

	/// <summary>The account of that id (a new one for a null or unknown id), or null when unreachable.</summary>
	public static Account Authenticate(string id, string pseudo)
	{
		if (!Reachable) return null;
		Tick();
		var a = Get(string.IsNullOrEmpty(id) ? "P" + (++s_accounts) : id);
		if (!a.ForbiddenPseudo && !string.IsNullOrEmpty(pseudo)) a.Pseudo = pseudo;
		return a;
	}

	public static bool SetPseudo(string id, string pseudo)
	{
		var a = Reachable ? Get(id) : null;
		if (a == null || a.ForbiddenPseudo) return false;
		a.Pseudo = pseudo;
		return true;
	}

	public static bool SetLastLaunch(string id, string lastLaunch)
	{
		var a = Reachable ? Get(id) : null;
		if (a != null) a.LastLaunch = lastLaunch;
		return a != null;
	}

	/// <summary>The player's profile and compressed stats (played and favourite palaces).</summary>
	public static bool SendData(string id, string pseudo, int level, int vizir, int acc1, int acc2, string quote, string playedPalaces, string favorites)
	{
		var a = Reachable ? Get(id) : null;
		if (a == null) return false;
		if (!a.ForbiddenPseudo) a.Pseudo = pseudo;
		a.Level = level;
		a.Vizir = vizir;
		a.Acc1 = acc1;
		a.Acc2 = acc2;
		a.Quote = quote;
		a.PlayedPalaces = playedPalaces;
		a.Favorites = favorites;
		return true;
	}

	/// <summary>Grants a badge (0 Mellarel, 1 VIP, 2 beta tester); the two grades exclude each other.</summary>
	public static bool ClaimBadge(string id, int badge)
	{
		var a = Reachable ? Get(id) : null;
		if (a == null || (badge <= 1 && (a.Badges.Contains(0) || a.Badges.Contains(1)))) return false;
		a.Badges.Add(badge);
		return true;
	}

	public static bool ReportBug(string id, string type, string content)
	{
		if (!Reachable) return false;
		Reports.Add(new Report { PlayerId = id, Type = type, Content = content });
		return true;
	}

	// ---- Tournament, matchmaking, elo ----

	static DateTime WeekStart(DateTime t)
	{
		return t.Date.AddDays(-(((int)t.DayOfWeek + 6) % 7));
	}

	/// <summary>Closes the tournaments whose week has passed.</summary>
	static void Tick()
	{
		var week = WeekStart(Now);
		if (s_week == null) {
			s_week = week;
			s_tournament = (week - FirstTournamentWeek).Days / 7 + 1;
		}
		while (s_week < week) {
			CloseTournament();
			s_week = s_week.Value.AddDays(7);
		}
	}

	public static int Tournament { get { Tick(); return s_tournament; } }

	/// <summary>Ends the running tournament: medals for every ranked player, the winners to the pantheon, elo back to the start.</summary>
	public static void EndTournament()
	{
		Tick();
		CloseTournament();
	}

	static void CloseTournament()
	{
		var winners = new string[2];
		for (int m = 0; m < 2; m++) {
			var ranked = Ranked(m);
			for (int i = 0; i < ranked.Count; i++)
				ranked[i].Medals.Add(new Medal { Rank = i + 1, Participants = ranked.Count, Simple = m == 0, Period = s_week.Value, Tournament = s_tournament, Won = ranked[i].Won[m], Lost = ranked[i].Lost[m] });
			s_best[m] = ranked.Count > 0 ? Entry(ranked[0], m, 1) : null;
			winners[m] = ranked.Count > 0 ? ranked[0].Pseudo : null;
			foreach (var a in Accounts.Values) {
				a.Elo[m] = DefaultElo;
				a.Won[m] = a.Lost[m] = 0;
			}
		}
		if (winners[0] != null || winners[1] != null)
			Pantheon.Add(new PantheonEntry { Number = s_tournament, Period = s_week.Value, SoloWinner = winners[0] ?? string.Empty, BinaryWinner = winners[1] ?? string.Empty });
		s_tournament++;
	}

	static List<Account> Ranked(int mode)
	{
		return Accounts.Values.Where(a => a.Won[mode] + a.Lost[mode] > 0).OrderByDescending(a => a.Elo[mode]).ThenBy(a => a.Id, StringComparer.Ordinal).ToList();
	}

	static int Rank(Account a, int mode)
	{
		return Ranked(mode).IndexOf(a) + 1;
	}

	static RankEntry Entry(Account a, int mode, int position)
	{
		return new RankEntry { Position = position, Id = a.Id, Pseudo = a.Pseudo, Quote = a.Quote, Elo = a.Elo[mode], Vizir = a.Vizir, Acc1 = a.Acc1, Acc2 = a.Acc2,
			Mellarel = a.Badges.Contains(0), VIP = a.Badges.Contains(1), Beta = a.Badges.Contains(2) };
	}

	public static Rankings GetRankings(string id)
	{
		var me = Reachable ? Get(id) : null;
		if (me == null) return null;
		Tick();
		var r = new Rankings { Tournament = s_tournament };
		for (int m = 0; m < 2; m++) {
			var ranked = Ranked(m);
			r.Ranks[m] = ranked.Take(5).Select((a, i) => Entry(a, m, i + 1)).ToList();
			r.Ranks[m].Add(Entry(me, m, Rank(me, m)));
			r.Best[m] = s_best[m];
			r.AverageWaitSeconds[m] = s_waits[m].Count > 0 ? (int)s_waits[m].Average() : 0;
		}
		return r;
	}

	/// <summary>The player's place in the running tournament (0 simple, 1 binary); 0 when unranked.</summary>
	public static int GetRank(string id, int mode)
	{
		return Rank(Get(id), mode);
	}

	/// <summary>The room where to wait for a ranked opponent: the one a player of the same mode waits in, else a new "RANKED_n".</summary>
	public static string SeekRanked(string id, bool binary)
	{
		if (!Reachable) return null;
		int m = binary ? 1 : 0;
		var seek = s_seeks[m];
		if (seek != null && seek.Id != id) {
			s_seeks[m] = null;
			s_waits[m].Add((int)(Now - seek.Since).TotalSeconds);
			return seek.Room;
		}
		if (seek == null) s_seeks[m] = seek = new Seek { Id = id, Room = "RANKED_" + (++s_rankedRooms), Since = Now };
		return seek.Room;
	}

	public static void CancelSeek(string id)
	{
		for (int m = 0; m < 2; m++)
			if (s_seeks[m] != null && s_seeks[m].Id == id) s_seeks[m] = null;
	}

	/// <summary>A ranked match's result; the first of the two players to send it sets both elos (K = 32), the other gets the same.</summary>
	public static MatchResult UploadResult(string id, string opponentId, string room, bool won, bool simple)
	{
		if (!Reachable) return null;
		int m = simple ? 0 : 1;
		Account me = Get(id), other = Get(opponentId);
		Match match;
		if (!s_matches.TryGetValue(room ?? string.Empty, out match)) {
			double expected = 1.0 / (1.0 + Math.Pow(10.0, (other.Elo[m] - me.Elo[m]) / 400.0));
			int delta = (int)Math.Round(EloFactor * ((won ? 1.0 : 0.0) - expected));
			me.Elo[m] += delta;
			other.Elo[m] -= delta;
			(won ? me.Won : me.Lost)[m]++;
			(won ? other.Lost : other.Won)[m]++;
			s_matches[room ?? string.Empty] = match = new Match { A = id, EloA = me.Elo[m], DeltaA = delta, EloB = other.Elo[m], DeltaB = -delta };
		}
		bool a = match.A == id;
		return new MatchResult { MyElo = a ? match.EloA : match.EloB, MyDelta = a ? match.DeltaA : match.DeltaB, OpponentElo = a ? match.EloB : match.EloA,
			OpponentDelta = a ? match.DeltaB : match.DeltaA, MyRank = Rank(me, m) };
	}

	public static bool ReportMatchIssue(string id, string room, bool first, bool second, bool third)
	{
		return ReportBug(id, "EndGameIssue", room + ": " + first + ", " + second + ", " + third);
	}

	/// <summary>Hands over (once) the medals of the tournaments that ended.</summary>
	public static List<Medal> TakeMedals(string id)
	{
		var a = Reachable ? Get(id) : null;
		if (a == null) return new List<Medal>();
		Tick();
		var medals = a.Medals.ToList();
		a.Medals.Clear();
		return medals;
	}

	public static List<PantheonEntry> GetPantheon()
	{
		if (!Reachable) return null;
		Tick();
		return Pantheon.ToList();
	}

	// ---- Palaces ----

	public static void AddLevel(string file, string content, string maker, bool certified)
	{
		Levels[file] = new Level { File = file, Content = content, Maker = maker, Certified = certified, Date = Now };
	}

	public static bool SubmitPalace(string id, string file, string content, DateTime date)
	{
		var a = Reachable ? Get(id) : null;
		if (a == null) return false;
		Levels[file] = new Level { File = file, Content = content, Maker = a.Pseudo, MakerId = id, Evaluating = true, Date = date };
		return true;
	}

	/// <summary>Withdraws the player's palace from evaluation (one the server doesn't hold is withdrawn already).</summary>
	public static bool CancelSubmit(string id, string file)
	{
		Level l;
		if (!Reachable || (Levels.TryGetValue(file, out l) && l.MakerId != id)) return false;
		Levels.Remove(file);
		return true;
	}

	/// <summary>The evaluations the palace has (none for one the server doesn't hold) and those needed; false when unreachable.</summary>
	public static bool GetEvaluationProgress(string file, out int voters, out int needed)
	{
		Level l;
		voters = Reachable && file != null && Levels.TryGetValue(file, out l) ? l.Voters : 0;
		needed = EvaluationsNeeded;
		return Reachable;
	}

	/// <summary>A palace in evaluation that another player made, or null.</summary>
	public static Level GetPalaceToEvaluate(string id)
	{
		if (!Reachable) return null;
		var list = Levels.Values.Where(l => l.Evaluating && l.MakerId != id).OrderBy(l => l.File, StringComparer.Ordinal).ToList();
		return list.Count > 0 ? list[s_random.Next(list.Count)] : null;
	}

	/// <summary>One more evaluation; the palace is certified once it has EvaluationsNeeded.</summary>
	public static bool EvaluatePalace(string id, string file, bool solo, int first, int second, int third)
	{
		Level l;
		if (!Reachable || file == null || !Levels.TryGetValue(file, out l) || !l.Evaluating) return false;
		if (++l.Voters >= EvaluationsNeeded) {
			l.Evaluating = false;
			l.Certified = true;
		}
		return true;
	}

	public static List<string> GetCertifiedLevels()
	{
		return Reachable ? Levels.Values.Where(l => l.Certified).Select(l => l.File).OrderBy(f => f, StringComparer.Ordinal).ToList() : null;
	}

	public static string GetRandomCertifiedLevel()
	{
		var list = GetCertifiedLevels();
		return list != null && list.Count > 0 ? list[s_random.Next(list.Count)] : null;
	}

	public static Level Download(string file)
	{
		Level l;
		return Reachable && file != null && Levels.TryGetValue(file, out l) ? l : null;
	}

	// ---- HTTP, for UnityEngine.WWW ----

	public static string Post(string url, IEnumerable<KeyValuePair<string, string>> fields, IEnumerable<KeyValuePair<string, byte[]>> files, out string error)
	{
		error = Reachable ? null : "Cannot resolve destination host";
		if (error != null) return null;
		var uri = new Uri(url);
		if (!uri.AbsolutePath.EndsWith("/submitpalace.php", StringComparison.Ordinal) || files == null || !files.Any()) {
			error = "404 Not Found";
			return null;
		}
		string player = uri.Query.TrimStart('?').Split('&').Select(p => p.Split('=')).Where(p => p[0] == "player").Select(p => Uri.UnescapeDataString(p.Length > 1 ? p[1] : "")).FirstOrDefault();
		foreach (var f in files) AddLevel(f.Key, Encoding.UTF8.GetString(f.Value), player, false);
		return "File " + string.Join(", ", files.Select(f => f.Key)) + " uploaded";
	}

	public static string Get(string url, out string error)
	{
		error = Reachable ? null : "Cannot resolve destination host";
		if (error != null) return null;
		var path = new Uri(url).AbsolutePath;
		int i = path.LastIndexOf("/Levels/", StringComparison.Ordinal);
		var level = i >= 0 ? Download(Uri.UnescapeDataString(path.Substring(i + 8))) : null;
		if (level == null) error = "404 Not Found";
		return level != null ? level.Content : null;
	}
}
