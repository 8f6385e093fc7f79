// Stand-in for the game's GameSparks backend: answers requests in-process, a frame or more later, from GameSparks/Data and a per-player account file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

namespace GameSparks.Core
{
    /// <summary>
    /// The server. Requests are queued by Send and answered from EngineLoop.PluginUpdate on a later
    /// frame. Its data (property sets, virtual goods, pack contents, the initial account) is read
    /// from GameSparks/Data beside the assemblies; the player's account is kept in
    /// gamesparks-account.json in Application.persistentDataPath, read again for every request.
    /// </summary>
    public static class GameSparksServer
    {
        private const string c_accountFile = "gamesparks-account.json";

        /// <summary>
        /// Test hook: while true every request fails with a timeout error; a change is reported to
        /// the GameSparksAvailable listeners on the next frame.
        /// </summary>
        public static bool Offline
        {
            get { return s_offline; }
            set
            {
                if (s_offline != value)
                    GS.NotifyNextFrame();
                s_offline = value;
            }
        }

        private class Pending
        {
            public GSData Request;
            public Action<GSData> Deliver;
            public int SentAt;
        }

        private static bool s_offline;
        private static readonly List<Pending> s_queue = new List<Pending>();
        private static int s_tick;
        private static string s_sessionUserId;
        private static GSData s_server, s_packs;
        private static List<GSData> s_goods;
        private static readonly Dictionary<string, GSData> s_propertySets = new Dictionary<string, GSData>();

        static GameSparksServer()
        {
            EngineLoop.AfterReset += Reset;
        }

        /// <summary>
        /// Run by EngineLoop.Reset: drops queued requests, the session, listeners, cached data and
        /// the Offline flag; the account file stays.
        /// </summary>
        private static void Reset()
        {
            s_queue.Clear();
            s_sessionUserId = null;
            s_server = s_packs = null;
            s_goods = null;
            s_propertySets.Clear();
            s_offline = false;
            GS.Reset();
        }

        /// <summary>PluginUpdate ticks seen so far.</summary>
        internal static int CurrentTick { get { return s_tick; } }

        /// <summary>Where the data files are read from.</summary>
        private static string DataPath { get { return Path.Combine(AppContext.BaseDirectory, "GameSparks", "Data"); } }

        /// <summary>Where the player's account is kept (read each time, as GAME_DATA_PATH may change).</summary>
        public static string AccountPath { get { return Path.Combine(Application.persistentDataPath, c_accountFile); } }

        #region Queue
        internal static void Attach()
        {
            EngineLoop.PluginUpdate -= Tick;
            EngineLoop.PluginUpdate += Tick;
        }

        internal static void Enqueue(GSData request, Action<GSData> deliver)
        {
            Attach();
            // A copy through JSON, as the request would travel on the wire.
            s_queue.Add(new Pending { Request = GSData.FromJson(request.JSON), Deliver = deliver, SentAt = s_tick });
        }

        private static void Tick()
        {
            s_tick++;
            GS.Tick();
            // SentAt is the tick count when sent: waiting for two more ticks answers on a later
            // frame than the one the request was sent in.
            List<Pending> due = s_queue.Where(p => s_tick >= p.SentAt + 2).ToList();
            foreach (Pending pending in due)
            {
                // Gone when a callback reset the engine.
                if (!s_queue.Remove(pending))
                    continue;
                GSData answer;
                try
                {
                    answer = Offline ? Error(pending.Request, "error", "timeout") : Handle(pending.Request);
                }
                catch (Exception e)
                {
                    Debug.LogError("GameSparks server: " + e);
                    answer = Error(pending.Request, "error", e.Message);
                }
                Debug.Log("GameSparks: " + Describe(pending.Request) + (answer.ContainsKey("error") ? " -> error " + answer.GetGSData("error").JSON : " -> ok"));
                try
                {
                    pending.Deliver(answer);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static string Describe(GSData request)
        {
            string eventKey = request.GetString("eventKey");
            return request.GetString("@class") + (eventKey != null ? " " + eventKey : string.Empty);
        }
        #endregion

        #region Requests
        private static GSData Handle(GSData request)
        {
            string requestClass = request.GetString("@class");
            if (requestClass == ".DeviceAuthenticationRequest")
                return Authenticate(request);

            Account account = LoadAccount();
            if (account == null || account.userId != s_sessionUserId)
                return Error(request, "authentication", "NOTAUTHORIZED");

            switch (requestClass)
            {
                case ".AccountDetailsRequest": return AccountDetails(request, account);
                case ".ListVirtualGoodsRequest": return ListVirtualGoods(request);
                case ".GetPropertySetRequest": return GetPropertySet(request);
                case ".BuyVirtualGoodsRequest": return BuyVirtualGoods(request, account);
                case ".GooglePlayBuyGoodsRequest":
                case ".IOSBuyGoodsRequest":
                    // The receipt check refuses every receipt; nothing is granted.
                    return Error(request, "verificationError", "INVALID_RECEIPT");
                case ".GetDownloadableRequest": return GetDownloadable(request);
                case ".LogEventRequest": return LogEvent(request, account);
                default: return Error(request, "@class", "UNSUPPORTED");
            }
        }

        /// <summary>
        /// The request's deviceId is never read, so one account file serves every device.
        /// GameSparks instead finds or creates the player bound to the device id sent.
        /// </summary>
        private static GSData Authenticate(GSData request)
        {
            Account account = LoadAccount();
            bool newPlayer = account == null;
            if (newPlayer)
            {
                GSData initial = Server().GetGSData("initialAccount");
                account = new Account
                {
                    userId = Guid.NewGuid().ToString("N").Substring(0, 24),
                    displayName = request.GetString("displayName"),
                    created = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
                    currencies = ToLongs(initial.GetGSData("currencies")),
                    virtualGoods = ToLongs(initial.GetGSData("virtualGoods")),
                };
                account.rngSeed = StableHash(account.userId);
                SaveAccount(account);
            }
            s_sessionUserId = account.userId;

            // Unlike GameSparks' AuthenticationResponse, no authToken is included; the session is
            // only the user id kept in s_sessionUserId.
            GSData answer = Answer(".AuthenticationResponse");
            answer.BaseData["displayName"] = account.displayName;
            answer.BaseData["newPlayer"] = newPlayer;
            answer.BaseData["userId"] = account.userId;
            return answer;
        }

        private static GSData AccountDetails(GSData request, Account account)
        {
            // Only these fields are filled; GameSparks' AccountDetailsResponse also carries fields
            // such as achievements and externalIds.
            GSData answer = Answer(".AccountDetailsResponse");
            answer.BaseData["userId"] = account.userId;
            answer.BaseData["displayName"] = account.displayName;
            // GameSparks works the location out from the player's connection; here it is only the
            // country given in Server.json, with no other location fields.
            answer.BaseData["location"] = Data("country", Server().GetString("country"));
            answer.BaseData["currencies"] = Currencies(account);
            answer.BaseData["virtualGoods"] = Goods(account);
            answer.BaseData["scriptData"] = Data("DailyRewards", DailyRewards(account));
            return answer;
        }

        private static GSData ListVirtualGoods(GSData request)
        {
            List<object> tags = request.BaseData.ContainsKey("tags") ? request.BaseData["tags"] as List<object> : null;
            List<object> goods = new List<object>();
            foreach (GSData good in VirtualGoods())
            {
                List<string> goodTags = (good.GetString("tags") ?? string.Empty).Split(',').Select(t => t.Trim()).ToList();
                if (tags == null || tags.Count == 0 || tags.Any(t => goodTags.Contains(Convert.ToString(t, CultureInfo.InvariantCulture))))
                    goods.Add(good);
            }
            GSData answer = Answer(".ListVirtualGoodsResponse");
            answer.BaseData["virtualGoods"] = goods;
            return answer;
        }

        private static GSData GetPropertySet(GSData request)
        {
            GSData set = PropertySet(request.GetString("propertySetShortCode"));
            if (set == null)
                return Error(request, "propertySetShortCode", "INVALID");
            GSData answer = Answer(".GetPropertySetResponse");
            answer.BaseData["propertySet"] = set;
            return answer;
        }

        private static GSData BuyVirtualGoods(GSData request, Account account)
        {
            string shortCode = request.GetString("shortCode");
            string currency = request.GetString("currencyShortCode");
            long quantity = request.ContainsKey("quantity") ? Convert.ToInt64(request.BaseData["quantity"], CultureInfo.InvariantCulture) : 1;
            GSData good = FindGood(shortCode);
            if (good == null)
                return Error(request, "shortCode", "UNRECOGNISED");
            if (quantity < 1)
                return Error(request, "quantity", "INVALID");
            // Goods sold through the app stores, and currencies the good has no price in, cannot be bought with currency.
            GSData costs = good.GetGSData("currencyCosts");
            if (currency == null || !account.currencies.ContainsKey(currency) || IsIAP(good) || costs == null || !costs.ContainsKey(currency))
                return Error(request, "currencyShortCode", "UNRECOGNISED");

            long cost = Convert.ToInt64(costs.BaseData[currency], CultureInfo.InvariantCulture) * quantity;
            if (account.currencies[currency] < cost)
                return Error(request, "currencyShortCode", "INSUFFICIENT_FUNDS");

            account.currencies[currency] -= cost;
            account.virtualGoods[shortCode] = Count(account, shortCode) + quantity;
            SaveAccount(account);

            GSData answer = Answer(".BuyVirtualGoodResponse");
            answer.BaseData["boughtItems"] = new List<object> { Data("shortCode", shortCode, "quantity", quantity) };
            answer.BaseData["currencyConsumed"] = cost;
            answer.BaseData["currencyShortCode"] = currency;
            return answer;
        }

        /// <summary>
        /// The short code is "&lt;bundle&gt;_&lt;platform&gt;_&lt;environment&gt;" with every '-' made '_';
        /// the bundle is the folder (or file) of Assets/AssetBundles whose name matches it.
        /// </summary>
        private static GSData GetDownloadable(GSData request)
        {
            string shortCode = request.GetString("shortCode") ?? string.Empty;
            int envStart = shortCode.LastIndexOf('_');
            int platformStart = envStart > 0 ? shortCode.LastIndexOf('_', envStart - 1) : -1;
            string wanted = platformStart > 0 ? shortCode.Substring(0, platformStart) : shortCode;
            string bundles = Path.Combine(AppContext.BaseDirectory, "Assets", "AssetBundles");
            string bundle = null;
            if (Directory.Exists(bundles))
            {
                bundle = Directory.EnumerateFileSystemEntries(bundles).Select(Path.GetFileName)
                    .Where(name => name == wanted || name.Replace('-', '_') == wanted)
                    .OrderBy(name => name == wanted ? 0 : 1).FirstOrDefault();
            }
            if (bundle == null)
                return Error(request, "shortCode", "INVALID", "bundle", wanted);

            GSData answer = Answer(".GetDownloadableResponse");
            answer.BaseData["shortCode"] = shortCode;
            // GameSparks answers with a download URL for the file uploaded under that short code;
            // here the URL is a file URI into the local Assets/AssetBundles folder beside the
            // assemblies.
            answer.BaseData["url"] = new Uri(Path.Combine(bundles, bundle)).AbsoluteUri;
            return answer;
        }
        #endregion

        #region Events
        private static GSData LogEvent(GSData request, Account account)
        {
            switch (request.GetString("eventKey"))
            {
                case "changeCurrency": return ChangeCurrency(request, account);
                case "giveGacha": return GiveGacha(request, account);
                case "consumeGacha": return ConsumeGacha(request, account);
                case "gachaDrop": return GachaDrop(request, account);
                case "getGachaConfig": return GachaConfig(request);
                case "claimDailyReward": return ClaimDailyReward(request, account);
                case "setScore": return SetScore(request, account);
                case "GetLeaderboard": return GetLeaderboard(request, account);
                case "serverTime": return ServerTime();
                default: return Error(request, "eventKey", "INVALID");
            }
        }

        /// <summary>changeCurrency {amount, currencyID}: adds (or takes) the amount; the answer holds the balances.</summary>
        private static GSData ChangeCurrency(GSData request, Account account)
        {
            string currency = request.GetString("currencyID");
            long? amount = Long(request, "amount");
            GSData error = null;
            if (currency == null || !account.currencies.ContainsKey(currency))
                error = Data("currencyID", "INVALID");
            else if (!amount.HasValue)
                error = Data("amount", "REQUIRED");
            else if (account.currencies[currency] + amount.Value < 0)
                error = Data("amount", "INSUFFICIENT_FUNDS");
            else
            {
                account.currencies[currency] += amount.Value;
                SaveAccount(account);
            }
            GSData answer = Answer(".LogEventResponse");
            if (error != null)
                answer.BaseData["error"] = error;
            answer.BaseData["scriptData"] = Data("currencies", Currencies(account));
            return answer;
        }

        /// <summary>giveGacha {ID, amount}: adds packs; the answer holds every pack count as ScriptData.goods.</summary>
        private static GSData GiveGacha(GSData request, Account account)
        {
            string id = request.GetString("ID");
            long amount = Long(request, "amount") ?? 1;
            if (FindGood(id) == null)
                return Error(request, "ID", "UNRECOGNISED");
            if (amount < 1)
                return Error(request, "amount", "INVALID");
            account.virtualGoods[id] = Count(account, id) + amount;
            SaveAccount(account);
            return Script(Data("goods", Goods(account)));
        }

        /// <summary>consumeGacha {ID}: takes one pack; refused when none is held.</summary>
        private static GSData ConsumeGacha(GSData request, Account account)
        {
            string id = request.GetString("ID");
            if (id == null || Count(account, id) < 1)
                return Error(request, "ID", "NOT_OWNED");
            account.virtualGoods[id] = Count(account, id) - 1;
            SaveAccount(account);
            return Script(Data("goods", Goods(account)));
        }

        /// <summary>
        /// gachaDrop {gacha_type, player_collection}: draws the contents of one pack of that type
        /// (which must be held) as ScriptData.gachaDrop [{id, amount}]; the pack is taken by consumeGacha.
        /// </summary>
        private static GSData GachaDrop(GSData request, Account account)
        {
            string gachaType = request.GetString("gacha_type");
            GSData pack = FindPack(gachaType);
            if (pack == null)
                return Error(request, "gacha_type", "INVALID");
            string good = pack.GetString("good");
            if (Count(account, good) < 1)
                return Error(request, "gacha_type", "NOT_OWNED");

            HashSet<string> collection = new HashSet<string>();
            List<object> owned = request.BaseData.ContainsKey("player_collection") ? request.BaseData["player_collection"] as List<object> : null;
            if (owned != null)
                collection.UnionWith(owned.Select(o => Convert.ToString(o, CultureInfo.InvariantCulture)));

            System.Random random = new System.Random(unchecked(account.rngSeed * 31 + (int)account.draws));
            account.draws++;
            SaveAccount(account);

            List<string> order = new List<string>();
            Dictionary<string, long> drop = new Dictionary<string, long>();
            Action<string, long> add = (id, amount) =>
            {
                if (amount <= 0)
                    return;
                if (!drop.ContainsKey(id))
                {
                    order.Add(id);
                    drop[id] = 0;
                }
                drop[id] += amount;
            };

            List<GSData> fixedItems = pack.GetGSDataList("fixed");
            if (fixedItems != null)
            {
                foreach (GSData item in fixedItems)
                    add(item.GetString("id"), Long(item, "amount") ?? 1);
            }

            List<string> cards = Strings(pack, "cards");
            List<string> rareCards = Strings(pack, "rareCards");
            double newDropChance = Double(pack, "newDropChance");
            double rareChance = Double(pack, "rareChance");
            int count = cards.Count == 0 ? 0 : random.Next((int)(Long(pack, "minCards") ?? 0), (int)(Long(pack, "maxCards") ?? 0) + 1);
            for (int i = 0; i < count; i++)
            {
                string card;
                List<string> fresh = cards.Concat(rareCards).Where(c => !collection.Contains(c) && !drop.ContainsKey(c)).ToList();
                if (rareCards.Count > 0 && random.NextDouble() < rareChance)
                    card = rareCards[random.Next(rareCards.Count)];
                else if (fresh.Count > 0 && random.NextDouble() < newDropChance)
                    card = fresh[random.Next(fresh.Count)];
                else
                    card = cards[random.Next(cards.Count)];
                add(card, 1);
            }
            if ((Long(pack, "maxSC") ?? 0) > 0)
                add("soft_currency", random.Next((int)(Long(pack, "minSC") ?? 0), (int)Long(pack, "maxSC").Value + 1));
            if ((Long(pack, "maxHC") ?? 0) > 0)
                add("hard_currency", random.Next((int)(Long(pack, "minHC") ?? 0), (int)Long(pack, "maxHC").Value + 1));

            List<object> items = order.Select(id => (object)Data("id", id, "amount", drop[id])).ToList();
            return Script(Data("gachaDrop", items, "gacha_type", gachaType));
        }

        /// <summary>getGachaConfig {gachaID}: the odds of a pack type as ScriptData.gachaInfo.</summary>
        private static GSData GachaConfig(GSData request)
        {
            GSData pack = FindPack(request.GetString("gachaID"));
            if (pack == null)
                return Error(request, "gachaID", "INVALID");
            GSData info = new GSData();
            foreach (string key in new[] { "newDropChance", "rareChance", "minCards", "maxCards", "minSC", "maxSC", "minHC", "maxHC" })
            {
                if (pack.ContainsKey(key))
                    info.BaseData[key] = pack.BaseData[key];
            }
            return Script(Data("gachaInfo", info));
        }

        /// <summary>
        /// claimDailyReward {day}: one claim per UTC day. The streak goes back to day 0 when
        /// DaysForExpiration days passed since the last claim, and after the last reward of
        /// BDailyRewardsCfg; the day sent must be the one due.
        /// </summary>
        private static GSData ClaimDailyReward(GSData request, Account account)
        {
            GSData config = PropertySet("PropertiesBundle").GetGSData("BDailyRewardsCfg");
            int rewards = config.GetGSDataList("DailyRewards").Count;
            int expiryDays = config.GetInt("DaysForExpiration") ?? 2;
            long? day = Long(request, "day");
            DateTime now = DateTime.UtcNow;
            DateTime last;
            bool claimedBefore = DateTime.TryParse(account.dailyRewards.lastClaim, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out last);

            int due = claimedBefore && now >= last.AddDays(expiryDays) ? 0 : account.dailyRewards.daysInARow;
            GSData error = null;
            if (!day.HasValue)
                error = Data("day", "REQUIRED");
            else if (claimedBefore && last.Date >= now.Date)
                error = Data("day", "ALREADY_CLAIMED");
            else if (day.Value != due)
                error = Data("day", "INVALID");
            else
            {
                account.dailyRewards.daysInARow = due + 1 >= rewards ? 0 : due + 1;
                account.dailyRewards.lastClaim = now.Date.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
                SaveAccount(account);
            }
            GSData answer = Answer(".LogEventResponse");
            if (error != null)
                answer.BaseData["error"] = error;
            answer.BaseData["scriptData"] = Data("DailyRewards", DailyRewards(account));
            return answer;
        }

        /// <summary>setScore {score, country, game, name}: keeps the best score per game and country.</summary>
        private static GSData SetScore(GSData request, Account account)
        {
            long? score = Long(request, "score");
            string game = request.GetString("game");
            string country = request.GetString("country") ?? string.Empty;
            if (!score.HasValue || game == null)
                return Error(request, score.HasValue ? "game" : "score", "REQUIRED");
            string key = game + "|" + country;
            ScoreEntry entry;
            bool newBest = !account.scores.TryGetValue(key, out entry) || score.Value > entry.score;
            if (newBest)
            {
                account.scores[key] = entry = new ScoreEntry { score = score.Value, userName = request.GetString("name"), game = game, country = country, when = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture) };
                SaveAccount(account);
            }
            List<GSData> ranking = Ranking(account, game, country);
            GSData mine = ranking.First(e => e.GetString("userId") == account.userId);
            return Script(Data("score", entry.score, "newBest", newBest, "rank", mine.BaseData["rank"]));
        }

        /// <summary>
        /// GetLeaderboard {leaderboardShortCode "NAME.country.C.game.G", entryCount}: the player's
        /// best score ranked among the rivals of Server.json. ScriptData: entries (top entryCount),
        /// aroundPlayer (entryCount either side of the player, with the player), player (absent
        /// without a score); each entry {rank, userId, userName, score, country, game}.
        /// </summary>
        private static GSData GetLeaderboard(GSData request, Account account)
        {
            string code = request.GetString("leaderboardShortCode");
            Match match = code == null ? Match.Empty : Regex.Match(code, @"^(?<name>[^.]*)\.country\.(?<country>.*)\.game\.(?<game>.*)$");
            if (!match.Success)
                return Error(request, "leaderboardShortCode", "INVALID");
            int entryCount = (int)(Long(request, "entryCount") ?? 10);
            List<GSData> ranking = Ranking(account, match.Groups["game"].Value, match.Groups["country"].Value);
            int me = ranking.FindIndex(e => e.GetString("userId") == account.userId);

            GSData script = Data("leaderboardShortCode", code, "total", (long)ranking.Count);
            script.BaseData["entries"] = ranking.Take(entryCount).Cast<object>().ToList();
            if (me >= 0)
            {
                script.BaseData["player"] = ranking[me];
                script.BaseData["aroundPlayer"] = ranking.Skip(Math.Max(0, me - entryCount)).Take(me - Math.Max(0, me - entryCount) + entryCount + 1).Cast<object>().ToList();
            }
            else
            {
                script.BaseData["aroundPlayer"] = new List<object>();
            }
            return Script(script);
        }

        /// <summary>serverTime: ScriptData.serverTime is the UTC time as ISO 8601 ("o"), serverTimeMs the Unix time in milliseconds.</summary>
        private static GSData ServerTime()
        {
            DateTime now = DateTime.UtcNow;
            return Script(Data("serverTime", now.ToString("o", CultureInfo.InvariantCulture), "serverTimeMs", new DateTimeOffset(now).ToUnixTimeMilliseconds()));
        }

        private static List<GSData> Ranking(Account account, string game, string country)
        {
            List<GSData> entries = new List<GSData>();
            List<GSData> rivals = Server().GetGSDataList("leaderboardRivals") ?? new List<GSData>();
            foreach (GSData rival in rivals)
                entries.Add(Data("userId", rival.GetString("userId"), "userName", rival.GetString("userName"), "score", Long(rival, "score") ?? 0, "country", country, "game", game));
            ScoreEntry mine;
            if (account.scores.TryGetValue(game + "|" + country, out mine))
                entries.Add(Data("userId", account.userId, "userName", mine.userName ?? account.displayName, "score", mine.score, "country", country, "game", game));
            // The player ranks above rivals with the same score.
            entries = entries.OrderByDescending(e => (long)e.BaseData["score"]).ThenBy(e => e.GetString("userId") == account.userId ? 0 : 1).ToList();
            for (int i = 0; i < entries.Count; i++)
                entries[i].BaseData["rank"] = (long)(i + 1);
            return entries;
        }
        #endregion

        #region Data
        private static GSData ReadData(string relativePath)
        {
            string path = Path.Combine(DataPath, relativePath);
            return File.Exists(path) ? GSData.FromJson(File.ReadAllText(path)) : null;
        }

        private static GSData Server()
        {
            return s_server ?? (s_server = ReadData("Server.json"));
        }

        private static List<GSData> VirtualGoods()
        {
            return s_goods ?? (s_goods = ReadData("VirtualGoods.json").GetGSDataList("virtualGoods"));
        }

        /// <summary>A property set, a fresh copy each time, from Data/PropertySets/&lt;shortCode&gt;.json.</summary>
        private static GSData PropertySet(string shortCode)
        {
            if (shortCode == null || !Regex.IsMatch(shortCode, "^[A-Za-z0-9_]+$"))
                return null;
            GSData set;
            if (!s_propertySets.TryGetValue(shortCode, out set))
                s_propertySets[shortCode] = set = ReadData(Path.Combine("PropertySets", shortCode + ".json"));
            return set == null ? null : GSData.FromJson(set.JSON);
        }

        private static GSData FindGood(string shortCode)
        {
            return VirtualGoods().FirstOrDefault(g => g.GetString("shortCode") == shortCode);
        }

        /// <summary>A pack type by its id, else by the id without its police station suffix ("SpecialPack_ps2" → "SpecialPack").</summary>
        private static GSData FindPack(string gachaType)
        {
            if (gachaType == null)
                return null;
            if (s_packs == null)
                s_packs = ReadData("Packs.json");
            return s_packs.GetGSData(gachaType) ?? s_packs.GetGSData(Regex.Replace(gachaType, @"_ps\d+$", string.Empty));
        }

        private static bool IsIAP(GSData good)
        {
            return !string.IsNullOrEmpty(good.GetString("googlePlayProductId")) || !string.IsNullOrEmpty(good.GetString("iosAppStoreProductId"));
        }
        #endregion

        #region Account
        private class DailyRewardState
        {
            public int daysInARow;
            public string lastClaim;
        }

        private class ScoreEntry
        {
            public long score;
            public string userName;
            public string game;
            public string country;
            public string when;
        }

        private class Account
        {
            public string userId;
            public string displayName;
            public string created;
            public Dictionary<string, long> currencies = new Dictionary<string, long>();
            public Dictionary<string, long> virtualGoods = new Dictionary<string, long>();
            public DailyRewardState dailyRewards = new DailyRewardState();
            public Dictionary<string, ScoreEntry> scores = new Dictionary<string, ScoreEntry>();
            public int rngSeed;
            public long draws;
        }

        private static Account LoadAccount()
        {
            string path = AccountPath;
            if (!File.Exists(path))
                return null;
            Account account = JsonConvert.DeserializeObject<Account>(File.ReadAllText(path));
            if (account == null || string.IsNullOrEmpty(account.userId))
                return null;
            account.currencies = account.currencies ?? new Dictionary<string, long>();
            account.virtualGoods = account.virtualGoods ?? new Dictionary<string, long>();
            account.dailyRewards = account.dailyRewards ?? new DailyRewardState();
            account.scores = account.scores ?? new Dictionary<string, ScoreEntry>();
            return account;
        }

        private static void SaveAccount(Account account)
        {
            string path = AccountPath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(account, Formatting.Indented));
        }

        private static long Count(Account account, string good)
        {
            long count;
            return good != null && account.virtualGoods.TryGetValue(good, out count) ? count : 0;
        }

        private static GSData Currencies(Account account)
        {
            return new GSData(account.currencies.ToDictionary(p => p.Key, p => (object)p.Value));
        }

        private static GSData Goods(Account account)
        {
            return new GSData(account.virtualGoods.ToDictionary(p => p.Key, p => (object)p.Value));
        }

        private static GSData DailyRewards(Account account)
        {
            GSData state = Data("daysInARow", (long)account.dailyRewards.daysInARow);
            if (account.dailyRewards.lastClaim != null)
                state.BaseData["lastClaim"] = account.dailyRewards.lastClaim;
            return state;
        }

        private static Dictionary<string, long> ToLongs(GSData data)
        {
            Dictionary<string, long> result = new Dictionary<string, long>();
            if (data != null)
            {
                foreach (KeyValuePair<string, object> pair in data.BaseData)
                    result[pair.Key] = Convert.ToInt64(pair.Value, CultureInfo.InvariantCulture);
            }
            return result;
        }

        /// <summary>FNV-1a of the text: the same seed on every run (string.GetHashCode is not).</summary>
        private static int StableHash(string text)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in text)
                    hash = (hash ^ c) * 16777619;
                return (int)hash;
            }
        }
        #endregion

        #region Helpers
        private static GSData Data(params object[] keysAndValues)
        {
            GSData data = new GSData();
            for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
                data.BaseData[(string)keysAndValues[i]] = keysAndValues[i + 1];
            return data;
        }

        private static GSData Answer(string responseClass)
        {
            return Data("@class", responseClass);
        }

        private static GSData Script(GSData scriptData)
        {
            GSData answer = Answer(".LogEventResponse");
            answer.BaseData["scriptData"] = scriptData;
            return answer;
        }

        private static GSData Error(GSData request, params object[] keysAndValues)
        {
            string requestClass = request.GetString("@class") ?? ".Request";
            GSData answer = Answer(requestClass.Replace("Request", "Response"));
            answer.BaseData["error"] = Data(keysAndValues);
            return answer;
        }

        private static long? Long(GSData data, string key)
        {
            object value;
            if (!data.BaseData.TryGetValue(key, out value) || value == null || value is string || value is bool || value is GSData || value is List<object>)
                return null;
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        private static double Double(GSData data, string key)
        {
            object value;
            return data.BaseData.TryGetValue(key, out value) && value != null ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : 0;
        }

        private static List<string> Strings(GSData data, string key)
        {
            List<object> list = data.BaseData.ContainsKey(key) ? data.BaseData[key] as List<object> : null;
            return list == null ? new List<string>() : list.Select(o => Convert.ToString(o, CultureInfo.InvariantCulture)).ToList();
        }
        #endregion
    }
}
