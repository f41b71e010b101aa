// Stand-in for the game's Parse server: users and sessions, each user's data, the classes
// iap_products, level_specs and leaderboards, and the cloud functions the scripts call, computed
// from what it stores. Seeded from ServerSeed.json (beside the program), kept in
// <Application.persistentDataPath>/parse_server.json and read again whenever that file changes.
//
// Answers use MiniJSON's types (Dictionary<string, object>, List<object>, long, double, string,
// bool). Where the callers deserialize a value again (inventory, energy, progression, gifts_*), the
// value is a JSON string. Every answer carries lanviria_status (200 = done).
//
// Cloud functions for UserBaasShim and InventoryIos:
//   "FetchAllUserData" (no params) -> {lanviria_status:200, inventory:"{item:count}",
//       energy:"{started_at,dur,max}", progression:"{...}", gifts_redeemable:"[...]",
//       gifts_requested:"[...]", gifts_redeemed_special_history:"{reward_id:[baas_id]}"}
//   "SyncUserData" (params inventory_deltas: {item: delta}, progression_deltas: the Progression
//       deltas: numbers (lifetime_pins, lifetime_stars) are added, journey_l_and_g / journey_b
//       entries replace those of the same node, other values replace) -> {lanviria_status:200}
//   "CompleteStorePurchase" (params product_id: the store id (apple_id), transaction_id) ->
//       credits the row's reward_quantity of reward_id once for a transaction that the billing
//       stand-in recorded as paid -> {lanviria_status:200, inventory:"{...}"}; unknown product or
//       unpaid transaction -> {lanviria_status:404, lanviria_message}
// Other functions: Platform (the config), BuyVirtualProduct (200 / 704 not enough coins / 705
// price changed / 707 reward changed, with lanviria_message), AttemptRegenEnergy,
// AskFriendsForGifts, RedeemGiftsAndFulfillRequests, GetCommunity (850 when the caller is not
// linked to that Facebook id), GetLeaderboardCenteredOnUser (a list of {baas_id, score}).
// A requested gift: {id, reward_id, sender_baas_id}; a redeemable gift has these and quantity.
// A user's first link with Facebook credits the config's fb_link_coin_reward coins, once per user
// and Facebook identity.
// iap_products rows: product_id, currency ("coin" or "usd"), price (coins or dollars), reward_id,
// reward_quantity, apple_id (store rows), sale_percentage.
// Host-facing (tests): GetUserData, SetUserData, SetConfig, FindUserIdByFacebookId, SetRow, offline. The seed's users
// are the Facebook stand-in's friends Blake (100002) and Casey (100003).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MiniJSON;
using UnityEngine;

namespace Parse
{
    public static class ParseServerStandIn
    {
        private static readonly object s_Lock = new object();
        private static readonly System.Random s_Random = new System.Random();
        private static Dictionary<string, object> s_Store;
        private static string s_LoadedPath;
        private static string s_LoadedStamp;

        // ---- host-facing (tests) ----

        // While set, calls fail as an unreachable network does: with the transport's exception, not a
        // ParseException.
        public static volatile bool offline;

        internal static void Connect()
        {
            if (offline)
            {
                throw new System.Net.Http.HttpRequestException("The network is unreachable.");
            }
        }

        // A copy of the user's stored data (inventory, energy, progression, gifts_*), or null.
        public static Dictionary<string, object> GetUserData(string objectId)
        {
            lock (s_Lock)
            {
                Dictionary<string, object> user = FindUser("objectId", objectId);
                return user == null ? null : (Dictionary<string, object>)Copy(user["data"]);
            }
        }

        // Replaces one part of a user's data, e.g. ("energy", {...}) or ("inventory", {...}).
        public static void SetUserData(string objectId, string key, object value)
        {
            lock (s_Lock)
            {
                Dictionary<string, object> user = FindUser("objectId", objectId);
                if (user != null)
                {
                    Data(user)[key] = Copy(value);
                    Save();
                }
            }
        }

        // Sets one of the constants that the Platform function answers, e.g. ("ver_min", 2.0).
        public static void SetConfig(string key, object value)
        {
            lock (s_Lock)
            {
                Load();
                ((Dictionary<string, object>)s_Store["config"])[key] = value;
                Save();
            }
        }

        // The objectId of the user linked to that Facebook id, or null.
        public static string FindUserIdByFacebookId(string fbId)
        {
            lock (s_Lock)
            {
                Dictionary<string, object> user = FindUser("fb_id", fbId);
                return user == null ? null : (string)user["objectId"];
            }
        }

        // Replaces the row of the class whose keyField equals row[keyField] (keeping its objectId),
        // or adds the row.
        public static void SetRow(string className, string keyField, Dictionary<string, object> row)
        {
            lock (s_Lock)
            {
                List<object> rows = Rows(className);
                var copy = (Dictionary<string, object>)Copy(row);
                int index = rows.FindIndex(r => Equals(((Dictionary<string, object>)r).GetValueOrDefault(keyField), copy.GetValueOrDefault(keyField)));
                if (index >= 0)
                {
                    copy["objectId"] = ((Dictionary<string, object>)rows[index])["objectId"];
                    rows[index] = copy;
                }
                else
                {
                    copy["objectId"] = NewId(10);
                    rows.Add(copy);
                }
                Save();
            }
        }

        // ---- users and sessions (ParseUser, ParseFacebookUtils) ----

        internal static Dictionary<string, object> SignUp(string username, string password)
        {
            lock (s_Lock)
            {
                // An empty username also throws UsernameTaken, and an empty password is accepted.
                // A Parse server answers these with UsernameMissing and PasswordMissing.
                if (string.IsNullOrEmpty(username) || FindUser("username", username) != null)
                {
                    throw new ParseException(ParseException.ErrorCode.UsernameTaken, "Username " + username + " is not available.");
                }
                Dictionary<string, object> user = NewUser(username, password, null);
                Save();
                return PublicUser(user);
            }
        }

        internal static Dictionary<string, object> UserBySession(string sessionToken)
        {
            lock (s_Lock)
            {
                Dictionary<string, object> user = FindUser("session_token", sessionToken);
                return user == null ? null : PublicUser(user);
            }
        }

        // The user linked to the Facebook id, or a new one linked to it.
        internal static Dictionary<string, object> FacebookLogIn(string fbId)
        {
            lock (s_Lock)
            {
                Dictionary<string, object> user = FindUser("fb_id", fbId);
                if (user == null)
                {
                    user = NewUser(NewId(25), NewId(16), fbId);
                    Save();
                }
                // The user's one stored session token is handed out again, while a Parse server
                // starts a new session, with a new token, on every log-in.
                return PublicUser(user);
            }
        }

        internal static Dictionary<string, object> Link(string sessionToken, string fbId)
        {
            lock (s_Lock)
            {
                Dictionary<string, object> user = SessionUser(sessionToken);
                Dictionary<string, object> other = FindUser("fb_id", fbId);
                if (other != null && other != user)
                {
                    throw new ParseException(ParseException.ErrorCode.AccountAlreadyLinked, "this auth is already used");
                }
                // The users and Facebook identities whose first link was rewarded.
                var rewarded = s_Store.GetValueOrDefault("fb_link_rewarded") as List<object> ?? new List<object>();
                if (!rewarded.Contains(user["objectId"]) && !rewarded.Contains(fbId))
                {
                    rewarded.Add(user["objectId"]);
                    rewarded.Add(fbId);
                    Adjust((Dictionary<string, object>)Data(user)["inventory"], "coin", Long(((Dictionary<string, object>)s_Store["config"]).GetValueOrDefault("fb_link_coin_reward")));
                }
                s_Store["fb_link_rewarded"] = rewarded;
                user["fb_id"] = fbId;
                Save();
                return PublicUser(user);
            }
        }

        internal static Dictionary<string, object> Unlink(string sessionToken)
        {
            lock (s_Lock)
            {
                Dictionary<string, object> user = SessionUser(sessionToken);
                user["fb_id"] = "";
                Save();
                return PublicUser(user);
            }
        }

        // ---- classes (ParseObject, ParseQuery) ----

        internal static List<Dictionary<string, object>> Find(string className, Dictionary<string, object> equalTo)
        {
            lock (s_Lock)
            {
                var found = new List<Dictionary<string, object>>();
                foreach (Dictionary<string, object> row in Rows(className))
                {
                    bool match = true;
                    foreach (KeyValuePair<string, object> kv in (Dictionary<string, object>)Copy(equalTo))
                    {
                        match &= Equals(row.GetValueOrDefault(kv.Key), kv.Value);
                    }
                    if (match)
                    {
                        found.Add((Dictionary<string, object>)Copy(row));
                    }
                }
                return found;
            }
        }

        // Creates the row (objectId null) or updates it; answers the stored row.
        internal static Dictionary<string, object> SaveRow(string className, string objectId, Dictionary<string, object> fields)
        {
            lock (s_Lock)
            {
                List<object> rows = Rows(className);
                Dictionary<string, object> row = null;
                if (objectId != null)
                {
                    row = (Dictionary<string, object>)rows.Find(r => (string)((Dictionary<string, object>)r)["objectId"] == objectId);
                    if (row == null)
                    {
                        throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
                    }
                }
                else
                {
                    // No createdAt or updatedAt is kept on the row, while a Parse server adds both
                    // to every object it saves.
                    row = new Dictionary<string, object>();
                    row["objectId"] = NewId(10);
                    rows.Add(row);
                }
                foreach (KeyValuePair<string, object> kv in (Dictionary<string, object>)Copy(fields))
                {
                    row[kv.Key] = kv.Value;
                }
                Save();
                return (Dictionary<string, object>)Copy(row);
            }
        }

        // ---- cloud functions (ParseCloud) ----

        internal static object CallFunction(string name, object parameters, string sessionToken)
        {
            lock (s_Lock)
            {
                Load();
                var p = (Dictionary<string, object>)Copy(parameters) ?? new Dictionary<string, object>();
                if (name == "Platform")
                {
                    var config = (Dictionary<string, object>)Copy(s_Store["config"]);
                    config["lanviria_status"] = 200L;
                    return config;
                }

                Dictionary<string, object> user = SessionUser(sessionToken);
                Dictionary<string, object> data = Data(user);
                object answer;
                switch (name)
                {
                    case "FetchAllUserData":
                        Regen(data);
                        answer = Answer(data, "inventory", "energy", "progression", "gifts_redeemable", "gifts_requested", "gifts_redeemed_special_history");
                        break;
                    case "SyncUserData":
                        ApplyInventoryDeltas(data, p.GetValueOrDefault("inventory_deltas"));
                        ApplyProgressionDeltas(data, p.GetValueOrDefault("progression_deltas") as Dictionary<string, object>);
                        Regen(data);
                        answer = Answer(data);
                        break;
                    case "AttemptRegenEnergy":
                        Regen(data);
                        answer = Answer(data, "inventory", "energy");
                        break;
                    case "BuyVirtualProduct":
                        answer = BuyVirtualProduct(data, p);
                        break;
                    case "CompleteStorePurchase":
                        answer = CompleteStorePurchase(data, p);
                        break;
                    case "AskFriendsForGifts":
                        answer = AskFriendsForGifts(user, p);
                        break;
                    case "RedeemGiftsAndFulfillRequests":
                        answer = RedeemGiftsAndFulfillRequests(user, p);
                        break;
                    case "GetCommunity":
                        answer = GetCommunity(user, p);
                        break;
                    case "GetLeaderboardCenteredOnUser":
                        answer = GetLeaderboardCenteredOnUser(user, p);
                        break;
                    default:
                        throw new ParseException(ParseException.ErrorCode.ScriptFailed, "Invalid function: \"" + name + "\"");
                }
                Save();
                return answer;
            }
        }

        private static Dictionary<string, object> BuyVirtualProduct(Dictionary<string, object> data, Dictionary<string, object> p)
        {
            // Deltas sent with the purchase are applied first, whatever its outcome.
            ApplyInventoryDeltas(data, p.GetValueOrDefault("inventory_deltas"));
            string productId = p.GetValueOrDefault("product_id") as string;
            Dictionary<string, object> row = Rows("iap_products").ConvertAll(r => (Dictionary<string, object>)r)
                .Find(r => (r.GetValueOrDefault("product_id") as string) == productId && (r.GetValueOrDefault("currency") as string) == "coin");
            if (row == null)
            {
                return Status(404, "Unknown product " + productId);
            }
            long price = Long(row.GetValueOrDefault("price"));
            long rewardQuantity = Long(row.GetValueOrDefault("reward_quantity"));
            string rewardId = row.GetValueOrDefault("reward_id") as string;
            long quantity = Math.Max(1, Long(p.GetValueOrDefault("quantity")));
            if (Long(p.GetValueOrDefault("expected_price")) != price)
            {
                return Status(705, "The price of " + productId + " is now " + price + " coins.");
            }
            if (Long(p.GetValueOrDefault("expected_reward_quantity")) != rewardQuantity || (p.GetValueOrDefault("expected_reward_id") as string) != rewardId)
            {
                return Status(707, productId + " now gives " + rewardQuantity + " " + rewardId + ".");
            }
            var inventory = (Dictionary<string, object>)data["inventory"];
            if (Long(inventory.GetValueOrDefault("coin")) < price * quantity)
            {
                return Status(704, "Not enough coins: " + productId + " costs " + price * quantity + ".");
            }
            Adjust(inventory, "coin", -price * quantity);
            Adjust(inventory, rewardId, rewardQuantity * quantity);
            Regen(data);
            return Answer(data, "inventory", "energy");
        }

        private static Dictionary<string, object> CompleteStorePurchase(Dictionary<string, object> data, Dictionary<string, object> p)
        {
            string productId = p.GetValueOrDefault("product_id") as string;
            Dictionary<string, object> row = Rows("iap_products").ConvertAll(r => (Dictionary<string, object>)r)
                .Find(r => productId != null && (r.GetValueOrDefault("apple_id") as string) == productId);
            if (row == null)
            {
                return Status(404, "Unknown store product " + productId);
            }
            var transactions = (List<object>)data["store_transactions"];
            string transactionId = p.GetValueOrDefault("transaction_id") as string;
            if (!IAPStandIn.purchases.Exists(b => b.paid && b.productId == productId && b.transactionId == transactionId))
            {
                return Status(404, "No paid transaction " + transactionId + " of " + productId);
            }
            // A transaction already credited is answered without crediting it again.
            if (!transactions.Contains(transactionId))
            {
                transactions.Add(transactionId);
                Adjust((Dictionary<string, object>)data["inventory"], (row.GetValueOrDefault("reward_id") as string) ?? "coin", Long(row.GetValueOrDefault("reward_quantity")));
            }
            return Answer(data, "inventory");
        }

        // Puts a request from the caller into each receiver's gifts_requested (one per sender and reward).
        private static Dictionary<string, object> AskFriendsForGifts(Dictionary<string, object> user, Dictionary<string, object> p)
        {
            string rewardId = p.GetValueOrDefault("reward_id") as string;
            foreach (object receiverId in (p.GetValueOrDefault("receiver_baas_ids") as List<object>) ?? new List<object>())
            {
                Dictionary<string, object> receiver = FindUser("objectId", receiverId as string);
                if (receiver == null || receiver == user)
                {
                    continue;
                }
                var requested = (List<object>)Data(receiver)["gifts_requested"];
                if (!requested.Exists(r => Equals(((Dictionary<string, object>)r)["sender_baas_id"], user["objectId"]) && Equals(((Dictionary<string, object>)r)["reward_id"], rewardId)))
                {
                    requested.Add(Gift(user, rewardId));
                }
            }
            return Answer(Data(user));
        }

        // Redeems the caller's gifts (their reward goes to the inventory, the sender to the history
        // of that reward) and fulfils requests (each becomes a gift of one in the requester's
        // gifts_redeemable). Entries are matched by id; unknown ones are skipped.
        private static Dictionary<string, object> RedeemGiftsAndFulfillRequests(Dictionary<string, object> user, Dictionary<string, object> p)
        {
            Dictionary<string, object> data = Data(user);
            var redeemable = (List<object>)data["gifts_redeemable"];
            var history = (Dictionary<string, object>)data["gifts_redeemed_special_history"];
            foreach (Dictionary<string, object> wanted in (p.GetValueOrDefault("gifts_to_redeem") as List<object>) ?? new List<object>())
            {
                var gift = (Dictionary<string, object>)TakeById(redeemable, wanted.GetValueOrDefault("id"));
                if (gift == null)
                {
                    continue;
                }
                string rewardId = (string)gift["reward_id"];
                Adjust((Dictionary<string, object>)data["inventory"], rewardId, Long(gift.GetValueOrDefault("quantity")));
                var senders = history.GetValueOrDefault(rewardId) as List<object> ?? new List<object>();
                senders.Remove(gift["sender_baas_id"]);
                senders.Insert(0, gift["sender_baas_id"]);
                history[rewardId] = senders;
            }
            var requested = (List<object>)data["gifts_requested"];
            foreach (Dictionary<string, object> wanted in (p.GetValueOrDefault("requests_to_fulfill") as List<object>) ?? new List<object>())
            {
                var request = (Dictionary<string, object>)TakeById(requested, wanted.GetValueOrDefault("id"));
                Dictionary<string, object> requester = request == null ? null : FindUser("objectId", request["sender_baas_id"] as string);
                if (requester != null)
                {
                    Dictionary<string, object> gift = Gift(user, (string)request["reward_id"]);
                    gift["quantity"] = 1L;
                    ((List<object>)Data(requester)["gifts_redeemable"]).Add(gift);
                }
            }
            Regen(data);
            return Answer(data, "inventory", "energy", "gifts_redeemable", "gifts_requested", "gifts_redeemed_special_history");
        }

        // The caller's and its Facebook friends' boards, from their progression (a level's pts, a
        // gate's done), and their profiles. The friends are the Facebook stand-in's friends of the
        // identity whose id is sent.
        private static Dictionary<string, object> GetCommunity(Dictionary<string, object> user, Dictionary<string, object> p)
        {
            string fbId = p.GetValueOrDefault("fb_id") as string;
            if (string.IsNullOrEmpty(fbId) || (user["fb_id"] as string) != fbId)
            {
                return Status(850, "Not linked with this Facebook account.");
            }
            var members = new List<Dictionary<string, object>> { user };
            if (fbId == FacebookStandIn.userId)
            {
                foreach (string friendFbId in FacebookStandIn.friends.Keys)
                {
                    Dictionary<string, object> friend = FindUser("fb_id", friendFbId);
                    if (friend != null && friend != user)
                    {
                        members.Add(friend);
                    }
                }
            }
            var levelsAndGates = new Dictionary<string, object>();
            var bonus = new Dictionary<string, object>();
            var profiles = new Dictionary<string, object>();
            foreach (Dictionary<string, object> member in members)
            {
                string baasId = (string)member["objectId"];
                var progression = (Dictionary<string, object>)Data(member)["progression"];
                AddScores(levelsAndGates, progression.GetValueOrDefault("journey_l_and_g") as Dictionary<string, object>, baasId);
                AddScores(bonus, progression.GetValueOrDefault("journey_b") as Dictionary<string, object>, baasId);
                var profile = new Dictionary<string, object>();
                profile["baas_name"] = member["username"];
                profile["fb_id"] = member["fb_id"];
                profiles[baasId] = profile;
            }
            Dictionary<string, object> answer = Status(200, null);
            answer["leaderboards_l_and_g"] = levelsAndGates;
            answer["leaderboards_b"] = bonus;
            answer["profiles"] = profiles;
            return answer;
        }

        private static void AddScores(Dictionary<string, object> boards, Dictionary<string, object> journey, string baasId)
        {
            if (journey == null)
            {
                return;
            }
            foreach (KeyValuePair<string, object> node in journey)
            {
                var entry = node.Value as Dictionary<string, object> ?? new Dictionary<string, object>();
                var board = boards.GetValueOrDefault(node.Key) as Dictionary<string, object> ?? new Dictionary<string, object>();
                board[baasId] = Long(entry.GetValueOrDefault("pts") ?? entry.GetValueOrDefault("done"));
                boards[node.Key] = board;
            }
        }

        // Up to limit rows of the named board, best first, in a window around the user's row (the
        // top rows when it has none); is_myself_in_results false leaves the user's row out.
        private static List<object> GetLeaderboardCenteredOnUser(Dictionary<string, object> user, Dictionary<string, object> p)
        {
            string name = p.GetValueOrDefault("leaderboard_name") as string;
            string baasId = (p.GetValueOrDefault("baas_id") as string) ?? (string)user["objectId"];
            int limit = (int)Math.Max(1, Long(p.GetValueOrDefault("limit") ?? 5L));
            bool withMe = !(p.GetValueOrDefault("is_myself_in_results") is bool) || (bool)p["is_myself_in_results"];
            List<Dictionary<string, object>> rows = Rows("leaderboards").ConvertAll(r => (Dictionary<string, object>)r)
                .FindAll(r => (r.GetValueOrDefault("leaderboard_name") as string) == name && (withMe || (r.GetValueOrDefault("baas_id") as string) != baasId));
            rows.Sort((a, b) => Long(b.GetValueOrDefault("score")).CompareTo(Long(a.GetValueOrDefault("score"))));
            int mine = rows.FindIndex(r => (r.GetValueOrDefault("baas_id") as string) == baasId);
            int start = Math.Max(0, Math.Min(mine - limit / 2, rows.Count - limit));
            var list = new List<object>();
            for (int i = start; i < rows.Count && list.Count < limit; i++)
            {
                var entry = new Dictionary<string, object>();
                entry["baas_id"] = rows[i].GetValueOrDefault("baas_id");
                entry["score"] = Long(rows[i].GetValueOrDefault("score"));
                list.Add(entry);
            }
            return list;
        }

        // ---- user data ----

        private static void ApplyInventoryDeltas(Dictionary<string, object> data, object deltas)
        {
            // The purchase path sends its deltas as a JSON string, the sync path as a dictionary.
            var dict = (deltas is string ? Json.Deserialize((string)deltas) : deltas) as Dictionary<string, object>;
            if (dict != null)
            {
                foreach (KeyValuePair<string, object> kv in dict)
                {
                    Adjust((Dictionary<string, object>)data["inventory"], kv.Key, Long(kv.Value));
                }
            }
        }

        private static void ApplyProgressionDeltas(Dictionary<string, object> data, Dictionary<string, object> deltas)
        {
            if (deltas == null)
            {
                return;
            }
            var progression = (Dictionary<string, object>)data["progression"];
            foreach (KeyValuePair<string, object> kv in deltas)
            {
                if (kv.Value is Dictionary<string, object>)
                {
                    var journey = progression.GetValueOrDefault(kv.Key) as Dictionary<string, object> ?? new Dictionary<string, object>();
                    foreach (KeyValuePair<string, object> node in (Dictionary<string, object>)kv.Value)
                    {
                        journey[node.Key] = node.Value;
                    }
                    progression[kv.Key] = journey;
                }
                else if (kv.Value is long || kv.Value is double)
                {
                    object before = progression.GetValueOrDefault(kv.Key) ?? 0L;
                    double sum = Convert.ToDouble(before) + Convert.ToDouble(kv.Value);
                    progression[kv.Key] = (before is long && kv.Value is long) ? (object)(long)sum : sum;
                }
                else
                {
                    progression[kv.Key] = kv.Value;
                }
            }
        }

        // Energy below max regenerates one per dur milliseconds from started_at (an ISO UTC time,
        // "" when not regenerating); at max started_at is cleared.
        private static void Regen(Dictionary<string, object> data)
        {
            var inventory = (Dictionary<string, object>)data["inventory"];
            var energy = (Dictionary<string, object>)data["energy"];
            long max = Long(energy.GetValueOrDefault("max"));
            long dur = Long(energy.GetValueOrDefault("dur"));
            long quantity = Long(inventory.GetValueOrDefault("energy"));
            string startedAt = energy.GetValueOrDefault("started_at") as string;
            DateTime now = DateTime.UtcNow;
            if (quantity >= max)
            {
                energy["started_at"] = "";
            }
            else if (string.IsNullOrEmpty(startedAt))
            {
                energy["started_at"] = Iso(now);
            }
            else if (dur > 0)
            {
                DateTime started = DateTime.Parse(startedAt, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                long regenerated = (long)Math.Floor((now - started).TotalMilliseconds / dur);
                if (regenerated > 0)
                {
                    quantity = Math.Min(max, quantity + regenerated);
                    inventory["energy"] = quantity;
                    energy["started_at"] = quantity >= max ? "" : Iso(started.AddMilliseconds(regenerated * dur));
                }
            }
        }

        private static Dictionary<string, object> Gift(Dictionary<string, object> sender, string rewardId)
        {
            var gift = new Dictionary<string, object>();
            gift["id"] = NewId(10);
            gift["reward_id"] = rewardId;
            gift["sender_baas_id"] = sender["objectId"];
            return gift;
        }

        private static object TakeById(List<object> list, object id)
        {
            int index = list.FindIndex(e => Equals(((Dictionary<string, object>)e).GetValueOrDefault("id"), id));
            if (index < 0)
            {
                return null;
            }
            object found = list[index];
            list.RemoveAt(index);
            return found;
        }

        private static Dictionary<string, object> Answer(Dictionary<string, object> data, params string[] keys)
        {
            Dictionary<string, object> answer = Status(200, null);
            foreach (string key in keys)
            {
                answer[key] = Json.Serialize(data[key]);
            }
            return answer;
        }

        private static Dictionary<string, object> Status(long status, string message)
        {
            var answer = new Dictionary<string, object>();
            answer["lanviria_status"] = status;
            if (message != null)
            {
                answer["lanviria_message"] = message;
            }
            return answer;
        }

        // ---- store ----

        private static Dictionary<string, object> NewUser(string username, string password, string fbId)
        {
            var user = new Dictionary<string, object>();
            user["objectId"] = NewId(10);
            user["username"] = username;
            user["password"] = password ?? "";
            user["session_token"] = "r:" + NewId(32);
            user["fb_id"] = fbId ?? "";
            var newUser = (Dictionary<string, object>)Copy(s_Store["new_user"]);
            var data = new Dictionary<string, object>();
            data["inventory"] = newUser.GetValueOrDefault("inventory") ?? new Dictionary<string, object>();
            var energy = newUser.GetValueOrDefault("energy") as Dictionary<string, object> ?? new Dictionary<string, object>();
            energy["started_at"] = "";
            data["energy"] = energy;
            data["progression"] = new Dictionary<string, object>();
            data["gifts_redeemable"] = new List<object>();
            data["gifts_requested"] = new List<object>();
            data["gifts_redeemed_special_history"] = new Dictionary<string, object>();
            data["store_transactions"] = new List<object>();
            user["data"] = data;
            ((List<object>)s_Store["users"]).Add(user);
            return user;
        }

        private static Dictionary<string, object> PublicUser(Dictionary<string, object> user)
        {
            var result = new Dictionary<string, object>();
            result["objectId"] = user["objectId"];
            result["username"] = user["username"];
            result["session_token"] = user["session_token"];
            result["fb_id"] = user["fb_id"];
            return result;
        }

        private static Dictionary<string, object> SessionUser(string sessionToken)
        {
            Dictionary<string, object> user = string.IsNullOrEmpty(sessionToken) ? null : FindUser("session_token", sessionToken);
            if (user == null)
            {
                throw new ParseException(ParseException.ErrorCode.InvalidSessionToken, "invalid session token");
            }
            return user;
        }

        private static Dictionary<string, object> FindUser(string field, string value)
        {
            Load();
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            return (Dictionary<string, object>)((List<object>)s_Store["users"]).Find(u => (((Dictionary<string, object>)u)[field] as string) == value);
        }

        private static Dictionary<string, object> Data(Dictionary<string, object> user)
        {
            return (Dictionary<string, object>)user["data"];
        }

        private static List<object> Rows(string className)
        {
            Load();
            var classes = (Dictionary<string, object>)s_Store["classes"];
            if (!(classes.GetValueOrDefault(className) is List<object>))
            {
                classes[className] = new List<object>();
            }
            return (List<object>)classes[className];
        }

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "parse_server.json"); }
        }

        private static string Stamp(string path)
        {
            var info = new FileInfo(path);
            return info.Exists ? info.LastWriteTimeUtc.Ticks + ":" + info.Length : "none";
        }

        // Reads the store again when its file is another (a new data folder) or has changed since
        // it was last read or written; a missing file gives the seed.
        private static void Load()
        {
            string path = FilePath;
            string stamp = Stamp(path);
            if (s_Store != null && path == s_LoadedPath && stamp == s_LoadedStamp)
            {
                return;
            }
            s_Store = stamp == "none" ? null : Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object>;
            if (s_Store == null)
            {
                s_Store = Seed();
            }
            s_LoadedPath = path;
            s_LoadedStamp = stamp;
        }

        private static Dictionary<string, object> Seed()
        {
            string seedPath = Path.Combine(AppContext.BaseDirectory, "ServerSeed.json");
            var seed = (File.Exists(seedPath) ? Json.Deserialize(File.ReadAllText(seedPath)) : null) as Dictionary<string, object> ?? new Dictionary<string, object>();
            s_Store = new Dictionary<string, object>();
            s_Store["config"] = seed.GetValueOrDefault("config") ?? new Dictionary<string, object>();
            s_Store["new_user"] = seed.GetValueOrDefault("new_user") ?? new Dictionary<string, object>();
            s_Store["users"] = new List<object>();
            var classes = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> kv in seed.GetValueOrDefault("classes") as Dictionary<string, object> ?? new Dictionary<string, object>())
            {
                var rows = (List<object>)kv.Value;
                foreach (Dictionary<string, object> row in rows)
                {
                    row["objectId"] = NewId(10);
                }
                classes[kv.Key] = rows;
            }
            s_Store["classes"] = classes;
            // Seeded users (the player's friends): objectId, username, fb_id, and data that replaces
            // parts of a new user's data.
            foreach (Dictionary<string, object> seedUser in seed.GetValueOrDefault("users") as List<object> ?? new List<object>())
            {
                Dictionary<string, object> user = NewUser(seedUser["username"] as string, NewId(16), seedUser.GetValueOrDefault("fb_id") as string);
                user["objectId"] = seedUser.GetValueOrDefault("objectId") ?? user["objectId"];
                foreach (KeyValuePair<string, object> kv in seedUser.GetValueOrDefault("data") as Dictionary<string, object> ?? new Dictionary<string, object>())
                {
                    Data(user)[kv.Key] = kv.Value;
                }
            }
            return s_Store;
        }

        private static void Save()
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path + ".tmp", Json.Serialize(s_Store));
            File.Move(path + ".tmp", path, true);
            s_LoadedPath = path;
            s_LoadedStamp = Stamp(path);
        }

        // ---- values ----

        // A deep copy in JSON's types, as the wire would give it.
        internal static object Copy(object value)
        {
            return value == null ? null : Json.Deserialize(Json.Serialize(value));
        }

        private static long Long(object value)
        {
            return value == null ? 0L : Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        private static void Adjust(Dictionary<string, object> dict, string key, long delta)
        {
            dict[key] = Long(dict.GetValueOrDefault(key)) + delta;
        }

        private static string Iso(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
        }

        private static string NewId(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var id = new char[length];
            for (int i = 0; i < length; i++)
            {
                id[i] = chars[s_Random.Next(chars.Length)];
            }
            return new string(id);
        }
    }
}
