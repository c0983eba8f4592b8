// Stand-in for Facepunch.Steamworks (Steamworks, Steamworks.Data): one local signed-in user whose achievements, stats and leaderboard scores are kept in memory for the run (Steam can't be had here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public partial struct SteamId
    {
        public ulong Value;

        public static implicit operator ulong(SteamId id) => id.Value;
        public static implicit operator SteamId(ulong v) => new SteamId { Value = v };
        public override string ToString() => Value.ToString();
    }

    public static partial class SteamClient
    {
        static SteamClient()
        {
            UnityEngine.StubHost.Resetting += () => IsValid = false;
        }

        public static bool IsValid { get; private set; }
        public static bool IsLoggedOn => IsValid;
        public static SteamId SteamId { get; private set; }
        public static string Name { get; private set; }
        public static uint AppId { get; private set; }

        // Signs in the machine's user as the one local player.
        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            AppId = appid;
            // A fixed id and the machine's user name here; Facepunch.Steamworks reads both from
            // the running Steam client.
            SteamId = 1UL;
            Name = Environment.UserName;
            IsValid = true;
        }

        /// <summary>
        /// Does nothing in this stub; in Facepunch.Steamworks it runs the pending Steam callbacks.
        /// </summary>
        public static void RunCallbacks()
        {
        }

        public static void Shutdown() => IsValid = false;
    }

    public partial struct Friend
    {
        public SteamId Id;

        public Friend(SteamId id)
        {
            Id = id;
        }

        public bool IsMe => Id.Value == SteamClient.SteamId.Value;
        /// <summary>
        /// Anyone but the local user has no name here (null); the library gives the persona name
        /// Steam knows.
        /// </summary>
        public string Name => IsMe ? SteamClient.Name : null;

        public Task<Image?> GetMediumAvatarAsync() => SteamFriends.GetMediumAvatarAsync(Id);
    }

    // Avatars are blank images of Steam's sizes.
    public static partial class SteamFriends
    {
        public static Task<Image?> GetMediumAvatarAsync(SteamId id) => Task.FromResult<Image?>(Image.Blank(64));
        public static Task<Image?> GetLargeAvatarAsync(SteamId id) => Task.FromResult<Image?>(Image.Blank(184));
    }

    public static partial class SteamUserStats
    {
        internal static readonly Dictionary<string, bool> achieved = new Dictionary<string, bool>();
        internal static readonly Dictionary<string, Board> boards = new Dictionary<string, Board>();

        // A reset of the game (tests) starts a new run.
        static SteamUserStats()
        {
            UnityEngine.StubHost.Resetting += () =>
            {
                achieved.Clear();
                boards.Clear();
            };
        }

        // The local stats are at hand as soon as the user is signed in.
        public static bool StatsRecieved => SteamClient.IsValid;

        public static IEnumerable<Achievement> Achievements => achieved.Keys.Select(k => new Achievement(k)).ToArray();

        public static bool ResetAll(bool includeAchievements)
        {
            if (includeAchievements)
            {
                achieved.Clear();
            }
            return true;
        }

        // Finds the board by name, making it on first use; scores sort high first.
        public static Task<Leaderboard?> FindLeaderboardAsync(string name)
        {
            // Makes a missing board here; Facepunch's FindLeaderboardAsync gives null for a board
            // Steam doesn't have, leaving creation to FindOrCreateLeaderboardAsync.
            if (!boards.TryGetValue(name, out Board b))
            {
                boards[name] = b = new Board();
            }
            return Task.FromResult<Leaderboard?>(new Leaderboard(name, b));
        }

        internal sealed class Board
        {
            public readonly Dictionary<ulong, int> scores = new Dictionary<ulong, int>();
        }
    }
}

namespace Steamworks.Data
{
    public partial struct Color
    {
        public byte r, g, b, a;
    }

    public partial struct Image
    {
        public uint Width;
        public uint Height;
        public byte[] Data;

        internal static Image Blank(uint size) => new Image { Width = size, Height = size, Data = new byte[size * size * 4] };

        public Color GetPixel(int x, int y)
        {
            int i = (y * (int)Width + x) * 4;
            return new Color { r = Data[i], g = Data[i + 1], b = Data[i + 2], a = Data[i + 3] };
        }
    }

    public partial struct Achievement
    {
        public Achievement(string name)
        {
            Identifier = name;
        }

        public string Identifier { get; }
        public string Name => Identifier;
        public bool State => SteamUserStats.achieved.TryGetValue(Identifier, out bool s) && s;

        public bool Trigger(bool apply = true)
        {
            SteamUserStats.achieved[Identifier] = true;
            return true;
        }

        public bool Clear()
        {
            SteamUserStats.achieved[Identifier] = false;
            return true;
        }
    }

    public partial struct LeaderboardEntry
    {
        public Friend User;
        public int GlobalRank;
        public int Score;
        public int[] Details;
    }

    public partial struct LeaderboardUpdate
    {
        public int Score;
        public bool Changed;
        public int NewGlobalRank;
        public int OldGlobalRank;
    }

    public partial struct Leaderboard
    {
        readonly SteamUserStats.Board board;

        internal Leaderboard(string name, SteamUserStats.Board board)
        {
            Name = name;
            this.board = board;
        }

        public string Name { get; }

        // Keeps the user's best score.
        public Task<LeaderboardUpdate?> SubmitScoreAsync(int score, int[] details = null) => Submit(score, false);

        public Task<LeaderboardUpdate?> ReplaceScoreAsync(int score, int[] details = null) => Submit(score, true);

        Task<LeaderboardUpdate?> Submit(int score, bool replace)
        {
            ulong me = SteamClient.SteamId;
            int oldRank = Rank(me);
            bool had = board.scores.TryGetValue(me, out int old);
            bool changed = replace || !had || score > old;
            if (changed)
            {
                board.scores[me] = score;
            }
            return Task.FromResult<LeaderboardUpdate?>(new LeaderboardUpdate
            {
                Score = score, Changed = changed, OldGlobalRank = oldRank, NewGlobalRank = Rank(me)
            });
        }

        /// <summary>
        /// Details are always empty here, as the details passed to a submit are dropped; Steam
        /// keeps them with the score.
        /// </summary>
        LeaderboardEntry[] Sorted() => board.scores.OrderByDescending(kv => kv.Value)
            .Select((kv, i) => new LeaderboardEntry { User = new Friend(kv.Key), Score = kv.Value, GlobalRank = i + 1, Details = new int[0] })
            .ToArray();

        int Rank(ulong id) => Array.FindIndex(Sorted(), e => e.User.Id.Value == id) + 1;

        // No entries gives null, as for an empty board.
        static Task<LeaderboardEntry[]> Result(IEnumerable<LeaderboardEntry> e)
        {
            LeaderboardEntry[] a = e.ToArray();
            return Task.FromResult(a.Length == 0 ? null : a);
        }

        public Task<LeaderboardEntry[]> GetScoresAsync(int count, int offset = 1) =>
            Result(Sorted().Skip(Math.Max(offset, 1) - 1).Take(count));

        public Task<LeaderboardEntry[]> GetScoresAroundUserAsync(int start = -10, int end = 10)
        {
            LeaderboardEntry[] all = Sorted();
            int me = Rank(SteamClient.SteamId) - 1;
            int from = Math.Max(0, me + start);
            return Result(me < 0 ? new LeaderboardEntry[0] : all.Skip(from).Take(me + end - from + 1));
        }

        // The user's friends here are the user alone.
        public Task<LeaderboardEntry[]> GetScoresFromFriendsAsync() => Result(Sorted().Where(e => e.User.IsMe));
    }
}
