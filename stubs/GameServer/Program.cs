// Stands in for the game's server: answers /api/2/<name>.php and file.php on 127.0.0.1 from seed.json, keeping each player's state in memory.
using System;
using System.Collections.Generic;
using System.Buffers.Binary;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer;

class Bad : Exception { public Bad(string m) : base(m) { } }
class UA { public int Id, AvatarId, Level = 1, Exp, SkillPt, Lock; }
class Gift { public int Id, Item, Qty; public string Desc; public DateTime At; }
class Sess { public string Kind; public P P; public int Id, Mission, Friend; public List<UA> Deck; }
class State { public List<P> Players; public Dictionary<string, int> Devices; public int NextUA, NextGift; }
class P
{
  public int Id, LoginStep, BonusPuzzle, DevFlag; public string Nick = "", Intro = "", Code, Pin, Bg = "", LastScenario = "";
  public bool TutorialGacha; public DateTime Seen, LastLogin, BonusUntil;
  public Dictionary<string, int> V = new Dictionary<string, int>(), Stats = new Dictionary<string, int>();
  public Dictionary<string, double> G = new Dictionary<string, double>(); public Dictionary<string, DateTime> GAt = new Dictionary<string, DateTime>();
  public Dictionary<int, int> Items = new Dictionary<int, int>(), Best = new Dictionary<int, int>(), Plays = new Dictionary<int, int>(), LastCell = new Dictionary<int, int>(), Mission = new Dictionary<int, int>();
  public List<UA> Avatars = new List<UA>(); public List<JsonObject> Decks = new List<JsonObject>(), Dia = new List<JsonObject>();
  public List<Gift> Gifts = new List<Gift>(), Log = new List<Gift>(); public List<string> GachaLog = new List<string>();
  public HashSet<int> Friends = new HashSet<int>(), Requests = new HashSet<int>(), Passed = new HashSet<int>(), GoalShown = new HashSet<int>(), MissionDone = new HashSet<int>();
  public Dictionary<int, DateTime> Hello = new Dictionary<int, DateTime>(); public List<(DateTime At, int Score)> Scores = new List<(DateTime, int)>();
}

public static class Program
{
  static JsonObject S, R;
  static Dictionary<int, JsonObject> Av, It, Pz, Cells, Maps, Peeps, Gachas, Ranks, Skills;
  static readonly Dictionary<int, int> CellMap = new Dictionary<int, int>();
  static readonly List<P> Players = new List<P>();
  static readonly Dictionary<string, P> Devices = new Dictionary<string, P>();
  static readonly Dictionary<string, Sess> Sessions = new Dictionary<string, Sess>();
  static readonly Random Rnd = new Random();
  static readonly DateTime Began = DateTime.Now;
  static Dictionary<string, string> Q;
  static string StateFile;
  static bool Log;
  static readonly JsonSerializerOptions Saved = new JsonSerializerOptions { IncludeFields = true };
  static int nextUA = 1, nextGift = 1;
  static readonly string[] Keys = { "exp", "heart", "free_diamond", "premium_diamond", "sp", "fp", "ep", "ep_total", "kp", "ticket", "peep_ticket", "avatar_capacity" };
  static readonly Dictionary<string, string> Names = new Dictionary<string, string> { ["diamond"] = "ダイヤ", ["premium_diamond"] = "有償ダイヤ", ["heart"] = "ハートPt", ["fp"] = "FP", ["ticket"] = "チケット", ["sp"] = "ストーリーPt", ["ep"] = "イベントPt", ["kp"] = "鍵", ["ap"] = "AP", ["bp"] = "BP", ["peep_ticket"] = "ノゾキミチケット" };
  static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAYAAACp8Z5+AAAADElEQVR42mNgoBwAAABEAAHpHptRAAAAAElFTkSuQmCC");
  static readonly Dictionary<string, byte[]> Images = new Dictionary<string, byte[]>();
  static readonly byte[] Mp3 = Enumerable.Range(0, 38 * 417).Select(i => (byte)(i % 417 == 0 ? 0xFF : i % 417 == 1 ? 0xFB : i % 417 == 2 ? 0x90 : i % 417 == 3 ? 0xC0 : 0)).ToArray();
  static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
  static DateTime Now => DateTime.Now;

  static void Main(string[] args)
  {
    int port = 8080;
    string state = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GameServer", "state.json");
    for (int i = 0; i + 1 < args.Length; i++)
    {
      if (args[i] == "--port") port = int.Parse(args[i + 1]);
      if (args[i] == "--state") state = args[i + 1];
      if (args[i] == "--log") Log = args[i + 1] == "1";
    }
    Start(port, state == "" ? null : state);
    Console.WriteLine("GameServer listening on http://127.0.0.1:" + port + "/api/2/");
    Thread.Sleep(Timeout.Infinite);
  }

  // Loads the seed (once) and serves on a background thread; tests may call this in-process.
  // With a state file the players survive a restart: it is read here and written after each API call.
  public static HttpListener Start(int port, string stateFile = null)
  {
    if (S == null) Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
    StateFile = stateFile;
    if (StateFile != null && File.Exists(StateFile))
    {
      var st = JsonSerializer.Deserialize<State>(File.ReadAllText(StateFile), Saved);
      Players.Clear(); Players.AddRange(st.Players); Devices.Clear(); nextUA = st.NextUA; nextGift = st.NextGift;
      foreach (var kv in st.Devices) Devices[kv.Key] = kv.Value == 0 ? null : Players[kv.Value - 1];
    }
    var listener = new HttpListener();
    listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
    listener.Start();
    new Thread(() =>
    {
      while (listener.IsListening)
      {
        HttpListenerContext c;
        try { c = listener.GetContext(); } catch { return; }
        lock (Api) try { Serve(c); } catch (Exception e) { Console.Error.WriteLine(e); try { c.Response.StatusCode = 500; c.Response.Close(); } catch { } }
      }
    }) { IsBackground = true }.Start();
    return listener;
  }

  // ---- plumbing ----
  static void Serve(HttpListenerContext c)
  {
    string raw = c.Request.RawUrl ?? "/", path = raw.Split('?')[0];
    Q = Parse(raw.Contains('?') ? raw.Substring(raw.IndexOf('?') + 1) : "");
    if (c.Request.HasEntityBody) foreach (var kv in Parse(new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd())) Q[kv.Key] = kv.Value;
    // the pages the client opens in a web view: the gacha pages and a news topic's page
    if (path.StartsWith("/web/gacha") || path.StartsWith("/web/topic/"))
    {
      bool prob = path.StartsWith("/web/gacha_prob/");
      var topic = path.StartsWith("/web/topic/") ? Arr(S["topic"]).FirstOrDefault(t => T(t["id"]) == path.Substring(11)) : null;
      byte[] html = path.StartsWith("/web/gacha") ? GachaHtml(prob, prob ? Q.GetValueOrDefault("id") : path.Substring(11))
        : topic == null ? null : Encoding.UTF8.GetBytes("<html><body><h2>" + T(topic["title"]) + "</h2><p>" + T(topic["date"]) + "</p>" + T(topic["page"]) + "</body></html>");
      Write(c, html == null ? 404 : 200, "text/html; charset=utf-8", html ?? Encoding.UTF8.GetBytes("not found")); return;
    }
    if (!path.StartsWith("/api/2/")) { Write(c, 404, "text/plain", Encoding.UTF8.GetBytes("not found")); return; }
    string name = path.Substring(7);
    if (name == "file.php")
    {
      string key = new[] { Q.GetValueOrDefault("name"), Q.GetValueOrDefault("id") }.FirstOrDefault(s => !string.IsNullOrEmpty(s));
      // Every name ending in .mp3 or .wav gets the same fixed audio bytes. Any other key gets the
      // same fixed picture, or a blank one sized from the seed for the peep images. The game's
      // server sends the stored file that was asked for.
      bool audio = key != null && (key.EndsWith(".mp3") || key.EndsWith(".wav"));
      if (key == null || key == "0") Write(c, 404, "text/plain", Encoding.UTF8.GetBytes("no file"));
      else Write(c, 200, audio ? "audio/mpeg" : "image/png", audio ? Mp3 : Images.GetValueOrDefault(key, Png));
      return;
    }
    JsonObject env;
    try
    {
      if (!Api.TryGetValue(name, out var f)) throw new Bad("不明なAPIです: " + name);
      var res = f();
      env = new JsonObject { ["status"] = 0, ["message"] = "" };
      if (res != null) env["response"] = res;
    }
    catch (Exception e)
    {
      if (!(e is Bad)) Console.Error.WriteLine(e);
      env = new JsonObject { ["status"] = 3, ["message"] = e is Bad ? e.Message : "サーバーエラー: " + e.Message };
      // the callers read response.me whatever the status: a known player's error answer carries it
      if (Devices.TryGetValue(Q.GetValueOrDefault("d") ?? "", out var known) && known != null) env["response"] = new JsonObject { ["me"] = Me(known) };
    }
    if (Log) Console.WriteLine(c.Request.HttpMethod + " " + name + " d=" + Q.GetValueOrDefault("d") + " -> " + env["status"]);
    if (StateFile != null)
    {
      Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(StateFile)));
      var st = new State { Players = Players, Devices = Devices.ToDictionary(kv => kv.Key, kv => kv.Value?.Id ?? 0), NextUA = nextUA, NextGift = nextGift };
      File.WriteAllText(StateFile + ".tmp", JsonSerializer.Serialize(st, Saved)); File.Move(StateFile + ".tmp", StateFile, true);
    }
    Write(c, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(env.ToJsonString(Json)));
  }

  static void Write(HttpListenerContext c, int code, string type, byte[] body)
  {
    c.Response.StatusCode = code; c.Response.ContentType = type; c.Response.ContentLength64 = body.Length;
    c.Response.OutputStream.Write(body, 0, body.Length); c.Response.Close();
  }

  static Dictionary<string, string> Parse(string s)
  {
    var d = new Dictionary<string, string>();
    foreach (var part in s.Split('&', StringSplitOptions.RemoveEmptyEntries))
    {
      int i = part.IndexOf('=');
      string k = Uri.UnescapeDataString((i < 0 ? part : part.Substring(0, i)).Replace('+', ' '));
      d[k] = i < 0 ? "" : Uri.UnescapeDataString(part.Substring(i + 1).Replace('+', ' '));
    }
    return d;
  }

  static string Str(string k) { if (!Q.TryGetValue(k, out var v) || v == "") throw new Bad("パラメータ " + k + " がありません。"); return v; }
  static int Int(string k) { if (!int.TryParse(Str(k), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v)) throw new Bad("パラメータ " + k + " が不正です。"); return v; }
  static int Opt(string k) => Q.ContainsKey(k) && Q[k] != "" ? Int(k) : 0;
  static List<int> Ids(string k) => Q.Keys.Where(x => x.StartsWith(k + "[")).OrderBy(x => int.TryParse(x.Substring(k.Length + 1).TrimEnd(']'), out int n) ? n : 0).Select(Int).ToList();
  static double D(JsonNode n) => n == null ? 0 : double.Parse(n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString(), CultureInfo.InvariantCulture);
  static int I(JsonNode n) => (int)D(n);
  static string T(JsonNode n) => n == null ? "" : n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
  static JsonArray Arr(JsonNode n) => n as JsonArray ?? new JsonArray();
  static JsonObject C(JsonNode n, params string[] drop) { var o = (JsonObject)n.DeepClone(); foreach (var k in drop) o.Remove(k); return o; }
  static JsonArray A(IEnumerable<JsonNode> xs) => new JsonArray(xs.ToArray());
  static JsonArray AC(JsonNode n, params string[] drop) => A(Arr(n).Select(x => (JsonNode)C(x, drop)));
  static V Get<V>(Dictionary<int, V> d, int id, string what) => d.TryGetValue(id, out var v) ? v : throw new Bad(what + "が見つかりません。(id=" + id + ")");
  static string Date(DateTime t) => t.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture);
  static Dictionary<int, JsonObject> ById(JsonNode n) => Arr(n).ToDictionary(x => I(x["id"]), x => x.AsObject());

  static void Load(string file)
  {
    S = JsonNode.Parse(File.ReadAllText(file)).AsObject(); R = S["rules"].AsObject();
    Av = ById(S["avatar"]); It = ById(S["item"]); Pz = ById(S["puzzle"]); Maps = ById(S["map"]); Peeps = ById(S["peep"]); Ranks = ById(S["avatar_rank"]); Skills = ById(S["avatar_skill"]);
    Gachas = Arr(S["gacha_page"]).SelectMany(pg => Arr(pg["gacha"])).ToDictionary(g => I(g["id"]), g => g.AsObject());
    Cells = new Dictionary<int, JsonObject>();
    foreach (var m in Maps.Values) foreach (JsonObject c in Arr(m["cell"]))
      {
        foreach (var k in new[] { "puzzle_stage_id", "cond_pass", "cond_level", "cond_heart", "cond_diamond", "cond_sp", "cond_ep", "cond_kp", "cond_avatar_level", "peep_id" }) if (c[k] == null) c[k] = 0;
        foreach (var k in new[] { "cond_avatar_name", "link_name", "scenario_id", "scenario_name" }) if (c[k] == null) c[k] = "";
        if (c["map_id"] == null) c["map_id"] = "0";
        Cells[I(c["id"])] = c; CellMap[I(c["id"])] = I(m["id"]);
      }
    foreach (var a in Av.Values)
    {
      if (a["image"] == null) a["image"] = new JsonArray(new JsonObject { ["file_id"] = (I(a["id"]) * 10).ToString(), ["avatar_layer_id"] = I(a["avatar_category_id"]).ToString() });
      if (a["evolution"] == null) a["evolution"] = new JsonArray();
      foreach (JsonObject e in Arr(a["evolution"])) { var m = Av[I(e["avatar_id_material"])]; e["file_id_icon"] = I(m["file_id_icon"]); e["name"] = T(m["name"]); }
    }
    var cp = new JsonArray(); int n = 1;
    foreach (var c in Arr(S["avatar_curve"])) for (int k = 0; k <= 100; k++)
        cp.Add(new JsonObject { ["id"] = n++, ["avatar_curve_id"] = I(c["id"]), ["x"] = Math.Round(k / 100.0, 2), ["y"] = CurveY(I(c["id"]), k / 100.0) });
    S["avatar_curve_param"] = cp;
    foreach (var u in Arr(S["users"])) NewPlayer(u.AsObject(), true);
    foreach (var pe in Peeps.Values) foreach (JsonObject x in Arr(pe["bg"]).Concat(Arr(pe["block"])).Concat(Arr(pe["chara"])).Where(x => x["width"] != null))
        foreach (var kv in x.Where(kv => kv.Key.StartsWith("file_id"))) Images[T(kv.Value)] = BlankPng(I(x["width"]), I(x["height"]));
  }

  // A transparent PNG of the size the seed gives an image.
  static byte[] BlankPng(int w, int h)
  {
    var z = new MemoryStream();
    using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) for (int y = 0; y < h; y++) zs.Write(new byte[1 + 4 * w]);
    var png = new MemoryStream(); png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
    var ihdr = new byte[13]; BinaryPrimitives.WriteInt32BigEndian(ihdr, w); BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), h); ihdr[8] = 8; ihdr[9] = 6;
    foreach (var (type, data) in new[] { ("IHDR", ihdr), ("IDAT", z.ToArray()), ("IEND", new byte[0]) })
    {
      byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray(), n = new byte[4];
      uint crc = ~body.Aggregate(0xFFFFFFFFu, (c, b) => Enumerable.Range(0, 8).Aggregate(c ^ b, (x, _) => (x & 1) != 0 ? 0xEDB88320 ^ (x >> 1) : x >> 1));
      BinaryPrimitives.WriteInt32BigEndian(n, data.Length); png.Write(n); png.Write(body); BinaryPrimitives.WriteUInt32BigEndian(n, crc); png.Write(n);
    }
    return png.ToArray();
  }

  // The gacha pages the client opens in a web view, for a page id: /web/gacha/<id> lists each gacha's avatars,
  // /web/gacha_prob/?id=<id> each one's chance from the pool's weights (rounded so that a gacha's chances add up to 100%).
  static byte[] GachaHtml(bool prob, string id)
  {
    var page = Arr(S["gacha_page"]).FirstOrDefault(pg => T(pg["id"]) == id);
    if (page == null) return null;
    var sb = new StringBuilder("<html><body>");
    foreach (var g in Arr(page["gacha"]))
    {
      var pool = Arr(g["pool"]); int sum = pool.Sum(x => I(x[1])), acc = 0, prev = 0;
      sb.Append("<h2>" + T(g["name"]) + "</h2><ul>");
      foreach (var x in pool)
      {
        var a = Av[I(x[0])]; acc += I(x[1]); int cum = (int)Math.Round(acc * 10000.0 / sum);
        sb.Append("<li>" + T(a["name"]) + " (" + T(Ranks[I(a["avatar_rank_id"])]["name"]) + ") " + (prob ? ((cum - prev) / 100.0).ToString("0.00", CultureInfo.InvariantCulture) + "%" : T(a["description"])) + "</li>");
        prev = cum;
      }
      sb.Append("</ul>");
    }
    return Encoding.UTF8.GetBytes(sb.Append("</body></html>").ToString());
  }

  static double CurveY(int id, double x)
  {
    string e = T(Arr(S["avatar_curve"]).FirstOrDefault(c => I(c["id"]) == id)?["expr"]);
    return Math.Round(e == "x*x" ? x * x : e == "sqrt(x)" ? Math.Sqrt(x) : x, 4);
  }

  // ---- players ----
  static P NewPlayer(JsonObject t, bool npc)
  {
    var p = new P { Id = Players.Count + 1, Seen = Now.AddMinutes(-D(t["away"])), Nick = T(t["nickname"]), Intro = T(t["introduction"]), Bg = T(t["avatar_bg"] ?? S["player"]["avatar_bg"]) };
    p.Code = (100000000 + p.Id * 7919).ToString(); p.Pin = NewPin();
    foreach (var k in Keys) p.V[k] = I(t[k]);
    if (p.V["avatar_capacity"] == 0) p.V["avatar_capacity"] = I(S["player"]["avatar_capacity"]);
    p.V["ep"] = p.V["ep_total"];
    foreach (var k in new[] { "ap", "bp" }) { p.G[k] = t[k] == null ? D(R[k + "_max"]) : D(t[k]); p.GAt[k] = Now; }
    foreach (var id in Arr(t["avatars"])) { var u = AddAvatar(p, I(id)); u.Level = Math.Max(1, I(t["avatar_level"])); u.Exp = AvatarExp(u.AvatarId, u.Level); }
    for (int d = 1; d <= 3; d++)
    {
      var deck = new JsonObject { ["number"] = d, ["name"] = "デッキ" + d };
      for (int s = 1; s <= 6; s++) deck["user_avatar_id_" + s] = (p.Avatars.FirstOrDefault(u => I(Av[u.AvatarId]["avatar_category_id"]) == s)?.Id ?? 0).ToString();
      p.Decks.Add(deck);
    }
    foreach (var kv in (t["items"] as JsonObject) ?? new JsonObject()) p.Items[int.Parse(kv.Key)] = I(kv.Value);
    foreach (var kv in (t["best"] as JsonObject) ?? new JsonObject()) p.Best[int.Parse(kv.Key)] = I(kv.Value);
    // the cells a new player holds as passed: the tutorial story's (map 1's cell 2), whether it was read or skipped
    foreach (var c in Arr(t["passed"])) p.Passed.Add(I(c));
    foreach (var g in Arr(t["gifts"])) AddGift(p, I(g["item"]), I(g["quantity"]), T(g["description"]));
    Players.Add(p);
    if (!npc)
    {
      foreach (var i in Arr(t["friends"])) { p.Friends.Add(I(i) + 1); Players[I(i)].Friends.Add(p.Id); }
      foreach (var i in Arr(t["requests_from"])) Players[I(i)].Requests.Add(p.Id);
    }
    return p;
  }

  static string NewPin() { string s; do s = Rnd.Next(10000000, 99999999).ToString(); while (Players.Any(p => p.Pin == s)); return s; }
  static P Pl() { if (!Devices.TryGetValue(Str("d"), out var p) || p == null) throw new Bad("ユーザーが登録されていません。"); p.Seen = Now; return p; }
  static P User(int id) => id >= 1 && id <= Players.Count ? Players[id - 1] : throw new Bad("ユーザーが見つかりません。(id=" + id + ")");
  static UA AddAvatar(P p, int avatarId) { Get(Av, avatarId, "スキル"); var u = new UA { Id = nextUA++, AvatarId = avatarId }; p.Avatars.Add(u); return u; }
  static UA Own(P p, int id) => p.Avatars.FirstOrDefault(u => u.Id == id) ?? throw new Bad("所持していないスキルです。(id=" + id + ")");
  static bool Equipped(P p, UA u) => p.Decks.Any(d => Enumerable.Range(1, 6).Any(s => T(d["user_avatar_id_" + s]) == u.Id.ToString()));
  static void Stat(P p, string k, int v, bool max = false) => p.Stats[k] = max ? Math.Max(p.Stats.GetValueOrDefault(k), v) : p.Stats.GetValueOrDefault(k) + v;

  static int Curve(int lv) { var c = R["exp_curve"]; return (int)(lv * lv * (float)D(c["exp_curve_a"]) + lv * (float)D(c["exp_curve_b"]) + (float)D(c["exp_curve_c"])); }
  static int Level(P p) { int lv = 1; while (lv < I(R["max_level"]) && Curve(lv + 1) <= p.V["exp"]) lv++; return lv; }
  static int AvatarExp(int avatarId, int lv) { var r = Ranks[I(Av[avatarId]["avatar_rank_id"])]; return (int)((float)D(r["exp_curve_a"]) * lv * lv + (float)D(r["exp_curve_b"]) * lv + (float)D(r["exp_curve_c"])); }
  static int AvatarLevel(int avatarId, int exp) { int lv = 1, max = I(Av[avatarId]["max_level"]); while (lv < max && AvatarExp(avatarId, lv + 1) <= exp) lv++; return lv; }

  static double Stamina(P p, string k) { double m = D(R[k + "_max"]); return p.G[k] >= m ? p.G[k] : Math.Min(m, p.G[k] + (Now - p.GAt[k]).TotalSeconds * D(R[k + "_speed"])); }
  static void AddStamina(P p, string k, double v) { p.G[k] = Stamina(p, k) + v; p.GAt[k] = Now; }
  static int Have(P p, string k) => k == "diamond" ? p.V["free_diamond"] + p.V["premium_diamond"] : k == "ap" || k == "bp" ? (int)Stamina(p, k) : p.V[k];
  static void Check(P p, string k, int n) { if (n > 0 && Have(p, k) < n) throw new Bad((Names.GetValueOrDefault(k) ?? k) + "が足りません。"); }

  static void Add(P p, string k, int v, string cause)
  {
    if (k == "ap" || k == "bp") { AddStamina(p, k, v); return; }
    p.V[k] += v;
    if (k == "ep" && v > 0) p.V["ep_total"] += v;
    if (k.EndsWith("diamond") && v != 0) p.Dia.Insert(0, new JsonObject { ["param_name"] = k, ["param_value"] = v, ["cause"] = cause, ["created"] = Date(Now) });
  }

  static void Pay(P p, string k, int n, string cause)
  {
    if (n <= 0) return;
    Check(p, k, n);
    if (k != "diamond") { Add(p, k, -n, cause); return; }
    int f = Math.Min(n, p.V["free_diamond"]);
    Add(p, "free_diamond", -f, cause); Add(p, "premium_diamond", -(n - f), cause);
  }

  static void Apply(P p, JsonNode eff, int mult, string cause) { foreach (var kv in (eff as JsonObject) ?? new JsonObject()) Add(p, kv.Key, I(kv.Value) * mult, cause); }

  // Gives an item: currencies apply at once, avatar items add avatars (false when the closet is full), others go to the item box.
  static bool Give(P p, int id, int qty, string cause)
  {
    var it = Get(It, id, "アイテム");
    if (it["avatar_id"] != null)
    {
      if (p.Avatars.Count + qty > p.V["avatar_capacity"]) return false;
      for (int i = 0; i < qty; i++) AddAvatar(p, I(it["avatar_id"]));
    }
    else if (I(it["item_category_id"]) == 0) Apply(p, it["effect"], qty, cause);
    else p.Items[id] = p.Items.GetValueOrDefault(id) + qty;
    return true;
  }

  static void AddGift(P p, int item, int qty, string desc) => p.Gifts.Add(new Gift { Id = nextGift++, Item = item, Qty = qty, Desc = desc, At = Now });
  static void GiveOrGift(P p, int item, int qty, string cause) { if (!Give(p, item, qty, cause)) AddGift(p, item, qty, cause); }
  static JsonObject Present(Gift g) => new JsonObject { ["id"] = g.Id, ["file_id_icon"] = I(It[g.Item]["file_id_icon"]), ["name"] = T(It[g.Item]["name"]), ["description"] = g.Desc, ["quantity"] = g.Qty, ["date"] = Date(g.At) };
  static string ItemName(int id, int qty) => T(It[id]["name"]) + (qty > 1 ? " x" + qty : "");
  static JsonObject Treasure(int id, int qty) => new JsonObject { ["id"] = id, ["name"] = T(It[id]["name"]), ["file_id_icon"] = I(It[id]["file_id_icon"]), ["quantity"] = qty };

  static JsonObject Me(P p)
  {
    int lv = Level(p);
    int support(int i) { int id = I(Arr(S["support_item"]).ElementAtOrDefault(i - 1)?["item"]); return id == 0 ? 0 : p.Items.GetValueOrDefault(id); }
    var me = new JsonObject { ["level"] = lv, ["exp"] = p.V["exp"], ["exp_base"] = Curve(lv), ["exp_next"] = Curve(lv + 1) };
    foreach (var k in new[] { "ap", "bp" })
    {
      double v = Stamina(p, k), m = D(R[k + "_max"]), sp = D(R[k + "_speed"]);
      me[k] = Math.Round(v, 3); me[k + "_max"] = (int)m; me[k + "_speed"] = sp; me[k + "_time"] = v >= m ? 0 : (int)Math.Ceiling((m - v) / sp);
    }
    foreach (var k in new[] { "ticket", "heart", "premium_diamond", "free_diamond", "sp", "fp", "ep", "kp", "avatar_capacity", "peep_ticket" }) me[k] = p.V[k];
    for (int i = 1; i <= 6; i++) me["support_" + i] = support(i);
    me["diamond"] = Have(p, "diamond"); me["friend_request_count"] = Received(p).Count(); me["peep_diamond"] = I(R["peep_diamond"]);
    me["exp_curve"] = R["exp_curve"].DeepClone(); me["dev_flag"] = p.DevFlag;
    return me;
  }

  // ---- avatars ----
  static JsonObject UAJson(P p, UA u) => new JsonObject { ["id"] = u.Id, ["avatar_id"] = u.AvatarId, ["level"] = u.Level, ["exp"] = u.Exp, ["skill_pt"] = u.SkillPt, ["lock_flag"] = u.Lock, ["equip_flag"] = Equipped(p, u) ? 1 : 0 };
  static JsonObject DeckBundle(JsonObject r, P p, bool tables)
  {
    r["avatar"] = A(Av.Values.Select(a => a.DeepClone()));
    r["user_avatar"] = A(p.Avatars.Select(u => (JsonNode)UAJson(p, u)));
    r["user_deck"] = A(p.Decks.Select(d => d.DeepClone()));
    r["avatar_layer"] = S["avatar_layer"].DeepClone(); r["avatar_bg"] = p.Bg;
    if (tables) Tables(r);
    return r;
  }
  static void Tables(JsonObject r) { foreach (var k in new[] { "avatar_rank", "avatar_skill", "avatar_curve", "avatar_curve_param" }) r[k] = S[k].DeepClone(); }
  static UA Leader(P o) => o.Avatars.FirstOrDefault(u => u.Id.ToString() == T(o.Decks[0]["user_avatar_id_6"]));
  static string ActiveName(int avatarId) => Enumerable.Range(1, 5).Select(i => Skills.GetValueOrDefault(I(Av[avatarId]["avatar_skill_id_" + i]))).FirstOrDefault(s => s != null && I(s["active_flag"]) == 1) is JsonObject s ? T(s["name"]) : "";

  // The puzzle effect of one avatar: level-scaled skill values (min..max along the curve), the tap skill as "active".
  static JsonObject Effect(UA u)
  {
    var a = Av[u.AvatarId]; int attr = I(a["avatar_attribute_id"]);
    var e = new JsonObject
    {
      ["avatar_id"] = u.AvatarId, ["level"] = u.Level, ["avatar_category_id"] = I(a["avatar_category_id"]), ["avatar_attribute_id"] = attr, ["avatar_rank_id"] = I(a["avatar_rank_id"]),
      ["file_id_icon"] = T(a["file_id_icon"]), ["file_id_cutin"] = T(a["file_id_card"]), ["file_id_card"] = I(a["file_id_card"]), ["skill_pt"] = u.SkillPt, ["skill_pt_required"] = 0,
      ["tap"] = 0, ["cell_variety"] = 0, ["cell_combination"] = 0, ["bomb_cond"] = 0, ["scorebonus"] = 0.0,
      ["cell"] = new JsonArray(new JsonObject { ["puzzle_cell_id"] = attr, ["probability"] = 0, ["life"] = 0, ["score"] = 0, ["bonus"] = u.Level, ["gaugeboost"] = 0.0 })
    };
    double x = Math.Round((double)u.Level / Math.Max(1, I(a["max_level"])), 2, MidpointRounding.AwayFromZero);
    for (int i = 1; i <= 5; i++)
    {
      int sid = I(a["avatar_skill_id_" + i]), cid = I(a["avatar_curve_id_" + i]);
      if (sid == 0 || cid == 0 || !Skills.TryGetValue(sid, out var s)) continue;
      double min = D(a["avatar_skill_min_param_" + i]), v = min + (D(a["avatar_skill_max_param_" + i]) - min) * CurveY(cid, x);
      string code = T(s["code"]);
      if (I(s["active_flag"]) == 1 && e["active"] == null)
      {
        e["active"] = new JsonObject { ["id"] = sid, ["code"] = code, ["custom1"] = T(s["custom1"]), ["custom2"] = T(s["custom2"]), ["custom3"] = T(s["custom3"]), ["active_flag"] = 1, ["name"] = T(s["name"]), ["description"] = T(s["description"]), ["value"] = Math.Round(v, 2) };
        e["skill_pt_required"] = I(s["skill_pt_required"]);
      }
      else if (I(s["active_flag"]) == 0 && e[code] != null) e[code] = code == "scorebonus" ? D(e[code]) + Math.Round(v, 2) : I(e[code]) + (int)Math.Round(v);
    }
    return e;
  }

  static JsonObject PuzzleEffect(int id) { var e = C(Pz[id]["effect"]); e["puzzle_id"] = id; e["ap"] = I(Pz[id]["ap"]); e["avatar_category_id"] = 0; e["cell"] = new JsonArray(); return e; }

  static int Lock(P p, int id)
  {
    var pz = Pz[id];
    if (pz["bonus"] != null) return p.BonusPuzzle == id && p.BonusUntil > Now ? 0 : 1;
    if (Level(p) < I(pz["cond_level"]) || (I(pz["cond_puzzle"]) != 0 && !p.Best.ContainsKey(I(pz["cond_puzzle"])))) return 2;
    return 0;
  }

  static void Bonus(JsonObject r, P p)
  {
    int remain = Math.Max(0, (int)(p.BonusUntil - Now).TotalSeconds);
    r["bonus_remain"] = remain; r["bonus_puzzle_id"] = remain > 0 ? p.BonusPuzzle : 0; r["bonus_text"] = remain > 0 ? T(Pz[p.BonusPuzzle]["name"]) + " 出現中！" : "";
  }

  static JsonObject MissionJson(JsonNode m, int pid) => new JsonObject
  {
    ["id"] = I(m["id"]), ["name"] = T(m["name"]), ["file_id_icon"] = T(It[I(m["object_id"])]["file_id_icon"]), ["puzzle_id"] = pid, ["first_flag"] = 0, ["cell_id_unlock"] = 0,
    ["object_id"] = I(m["object_id"]), ["cond_puzzle_cell_id"] = I(m["cond_puzzle_cell_id"]), ["cond_total_flag"] = 0, ["cond_count"] = I(m["cond_count"]), ["object_name"] = ItemName(I(m["object_id"]), I(m["quantity"]))
  };
  static JsonObject UserMission(P p, JsonNode m, int pid) => new JsonObject { ["id"] = I(m["id"]), ["user_id"] = p.Id, ["puzzle_id"] = pid, ["puzzle_mission_id"] = I(m["id"]), ["progress"] = p.Mission.GetValueOrDefault(I(m["id"])), ["complete_flag"] = p.MissionDone.Contains(I(m["id"])) ? 1 : 0 };
  static JsonObject Reward(int code, int item) => new JsonObject { ["code"] = code, ["name"] = T(It[item]["name"]), ["file_id_icon"] = T(It[item]["file_id_icon"]) };

  // ---- maps ----
  static bool Unlocked(P p, int cell) { var from = Arr(Maps[CellMap[cell]]["connect"]).Where(c => I(c[1]) == cell).Select(c => I(c[0])).ToList(); return from.Count == 0 || from.Any(f => Passed(p, f)); }
  static bool Passed(P p, int cell) => p.Passed.Contains(cell) || (new[] { 1, 6, 7, 8 }.Contains(I(Cells[cell]["cell_type_id"])) && Unlocked(p, cell));
  static bool MapOpen(P p, int id) => Maps[id]["open"] != null || (Maps[id]["event_id"] != null && EventOpen()) || Cells.Values.Any(c => T(c["map_id"]) == id.ToString() && I(c["cell_type_id"]) == 7 && Unlocked(p, I(c["id"])));
  static IEnumerable<JsonObject> StoryCells(int map) => Arr(Maps[map]["cell"]).Select(c => c.AsObject()).Where(c => new[] { 2, 3, 4, 5, 9 }.Contains(I(c["cell_type_id"])));
  static JsonObject Event => S["event"].AsObject();
  /// <summary>
  /// The event runs from midnight of the day this process started, for the seed's number of days,
  /// so each restart moves its period. The game's server gives an event set dates of its own.
  /// </summary>
  static DateTime EventEnd => Began.Date.AddDays(I(Event["days"]));
  static bool EventOpen() => Now < EventEnd;
  static List<P> Received(P p) => Players.Where(o => o.Requests.Contains(p.Id)).ToList();
  static string Ago(P o) { var m = (int)(Now - o.Seen).TotalMinutes; return m < 60 ? m + "分前" : m < 1440 ? m / 60 + "時間前" : m / 1440 + "日前"; }
  static JsonObject UserJson(P p, P o) => new JsonObject { ["id"] = o.Id, ["level"] = Level(o), ["nickname"] = o.Nick, ["introduction"] = o.Intro, ["last_active"] = Ago(o), ["can_hello"] = p.Friends.Contains(o.Id) && !HelloToday(p, o) ? 1 : 0 };
  static bool HelloToday(P p, P o) => p.Hello.TryGetValue(o.Id, out var t) && t.Date == Now.Date;
  static int Hello(P p, P o) { if (!p.Friends.Contains(o.Id) || HelloToday(p, o)) return 0; p.Hello[o.Id] = Now; Add(p, "fp", I(R["hello_fp"]), "あいさつ"); return 1; }
  static JsonObject Ranking(Func<P, int> score, string field, int offset)
  {
    var list = Players.Where(o => score(o) > 0).OrderByDescending(score).ToList();
    return new JsonObject { ["ranking"] = A(list.Select((o, i) => (JsonNode)new JsonObject { ["rank"] = i + 1, ["nickname"] = o.Nick, ["introduction"] = o.Intro, [field] = score(o) }).Skip(offset).Take(20)), ["num_rows"] = list.Count };
  }
  static int RankOf(P p, Func<P, int> score) => score(p) > 0 ? 1 + Players.Count(o => score(o) > score(p)) : 0;

  static Sess TakeSession(P p, string kind)
  {
    if (!Sessions.TryGetValue(Str("session"), out var s) || s.P != p || s.Kind != kind) throw new Bad("セッションが無効です。");
    Sessions.Remove(Str("session")); return s;
  }
  static string NewSession(Sess s) { string id = Guid.NewGuid().ToString("N"); Sessions[id] = s; return id; }

  // ---- endpoints ----
  static readonly Dictionary<string, Func<JsonObject>> Api = new Dictionary<string, Func<JsonObject>>
  {
    ["device_add.php"] = () => { string d = Guid.NewGuid().ToString("N"); Devices[d] = null; return new JsonObject { ["d"] = d }; },
    ["user_add.php"] = () =>
    {
      string d = Str("d"), nick = Str("nickname");
      if (!Devices.ContainsKey(d)) throw new Bad("端末が登録されていません。");
      if (nick.Length > 12) throw new Bad("ニックネームは12文字以内で入力してください。");
      var p = Devices[d] ?? (Devices[d] = NewPlayer(S["player"].AsObject(), false));
      p.Nick = nick; p.Intro = Q.GetValueOrDefault("introduction") ?? ""; p.Seen = Now;
      return null;
    },
    ["home.php"] = () =>
    {
      var p = Pl(); var h = new JsonObject(); Bonus(h, p);
      var bonuses = new JsonArray();
      if (p.LastLogin.Date != Now.Date)
      {
        var lb = S["login_bonus"]; var rw = Arr(lb["rewards"]);
        p.LastLogin = Now; p.LoginStep = p.LoginStep % rw.Count + 1; Stat(p, "login_count", 1); Stat(p, "playing_days", 1);
        var today = rw[p.LoginStep - 1]; int item = I(today["item"]);
        AddGift(p, item, I(today["quantity"]), T(lb["category"]["name"]) + " " + p.LoginStep + "日目");
        bonuses.Add(new JsonObject
        {
          ["result"] = new JsonObject { ["last_step"] = p.LoginStep, ["last_flag"] = p.LoginStep == rw.Count ? 1 : 0, ["object"] = new JsonObject { ["id"] = item, ["name"] = T(It[item]["name"]), ["file_id_icon"] = T(It[item]["file_id_icon"]) } },
          ["rewards"] = A(rw.Select(r => (JsonNode)new JsonObject { ["step"] = I(r["step"]), ["name"] = ItemName(I(r["item"]), I(r["quantity"])), ["file_id_icon"] = I(It[I(r["item"])]["file_id_icon"]), ["description"] = T(It[I(r["item"])]["description"]) })),
          ["category"] = lb["category"].DeepClone()
        });
      }
      h["notice_present"] = p.Gifts.Count; h["notice_mission"] = p.MissionDone.Count; h["notice_friend"] = Received(p).Count; h["notice_topic"] = Arr(S["topic"]).Count;
      var main = Leader(p); int attr = main == null ? 1 : I(Av[main.AvatarId]["avatar_attribute_id"]);
      h["avatar_attribute_id"] = attr >= 1 && attr <= 4 ? attr : 1;
      var msg = AC(S["home"]["message"]); if (p.Gifts.Count > 0) msg.Add(new JsonObject { ["body"] = "プレゼントが" + p.Gifts.Count + "件届いています！" });
      h["message"] = msg; h["banner"] = AC(S["home"]["banner"]);
      double bp = Stamina(p, "bp"), bpMax = D(R["bp_max"]);
      h["peep_remain"] = bp >= bpMax ? 0 : Math.Round((bpMax - bp) / D(R["bp_speed"]), 1);
      h["login_bonuses"] = bonuses;
      return new JsonObject { ["me"] = Me(p), ["home"] = h };
    },
    ["topic.php"] = () => { Pl(); return new JsonObject { ["topic"] = AC(S["topic"]), ["topic_tag"] = AC(S["topic_tag"]) }; },

    // gifts
    ["gift.php"] = () => { var p = Pl(); Opt("gift_category_id"); return new JsonObject { ["me"] = Me(p), ["gift"] = A(p.Gifts.Select(g => (JsonNode)Present(g))), ["gift_category"] = new JsonArray(new JsonObject { ["id"] = 0, ["name"] = 0 }) }; },
    ["gift_receive.php"] = () =>
    {
      var p = Pl(); int id = Int("id"); var g = p.Gifts.FirstOrDefault(x => x.Id == id) ?? throw new Bad("プレゼントが見つかりません。");
      if (!Give(p, g.Item, g.Qty, "プレゼント")) throw new Bad("スキルの所持枠が一杯です。");
      p.Gifts.Remove(g); g.At = Now; p.Log.Insert(0, g); Stat(p, "gift", 1);
      return null;
    },
    ["gift_receive_all.php"] = () =>
    {
      var p = Pl(); var got = new JsonArray(); int overflow = 0;
      foreach (var g in p.Gifts.ToList())
      {
        if (!Give(p, g.Item, g.Qty, "プレゼント")) { overflow++; continue; }
        p.Gifts.Remove(g); g.At = Now; p.Log.Insert(0, g); got.Add(Present(g)); Stat(p, "gift", 1);
      }
      return new JsonObject { ["me"] = Me(p), ["excuse"] = overflow > 0 ? "所持枠が一杯のため受け取れないプレゼントがあります。" : "", ["received"] = got, ["overflow"] = overflow };
    },
    ["gift_log.php"] = () => { var p = Pl(); return new JsonObject { ["me"] = Me(p), ["gift"] = A(p.Log.Select(g => (JsonNode)Present(g))) }; },

    // friends
    ["friend.php"] = () => { var p = Pl(); return new JsonObject { ["me"] = Me(p), ["friend"] = A(p.Friends.Select(i => (JsonNode)UserJson(p, User(i)))), ["friend_count"] = p.Friends.Count, ["friend_max"] = I(R["friend_max"]) }; },
    ["friend_request.php"] = () =>
    {
      var p = Pl(); string type = Str("type");
      var list = type == "sent" ? p.Requests.Select(User) : type == "received" ? Received(p) : throw new Bad("パラメータ type が不正です。");
      return new JsonObject { ["me"] = Me(p), ["friend"] = A(list.Select(o => (JsonNode)UserJson(p, o))) };
    },
    ["friend_recommend.php"] = () =>
    {
      var p = Pl();
      var list = Players.Where(o => o != p && !p.Friends.Contains(o.Id) && !p.Requests.Contains(o.Id) && !o.Requests.Contains(p.Id)).Take(10);
      return new JsonObject { ["friend"] = A(list.Select(o => (JsonNode)UserJson(p, o))) };
    },
    ["friend_search.php"] = () => { var p = Pl(); string code = Str("friend_code"); return new JsonObject { ["user"] = A(Players.Where(o => o != p && o.Code == code).Select(o => (JsonNode)UserJson(p, o))) }; },
    ["friend_hello.php"] = () => { var p = Pl(); int a = Hello(p, User(Int("id"))); return new JsonObject { ["me"] = Me(p), ["affected"] = a }; },
    ["friend_hello_all.php"] = () => { var p = Pl(); int a = p.Friends.ToList().Sum(i => Hello(p, User(i))); return new JsonObject { ["me"] = Me(p), ["affected"] = a }; },
    ["friend_delete.php"] = () => { var p = Pl(); var o = User(Int("id")); bool a = p.Friends.Remove(o.Id); o.Friends.Remove(p.Id); return new JsonObject { ["me"] = Me(p), ["affected"] = a ? 1 : 0 }; },
    ["friend_request_add.php"] = () =>
    {
      var p = Pl(); var o = User(Int("id"));
      if (o == p) throw new Bad("自分には申請できません。");
      if (p.Friends.Count >= I(R["friend_max"])) throw new Bad("フレンド数が上限に達しています。");
      int a = p.Friends.Contains(o.Id) || !p.Requests.Add(o.Id) ? 0 : 1; Stat(p, "friend_request", a);
      return new JsonObject { ["affected"] = a };
    },
    ["friend_request_allow.php"] = () =>
    {
      var p = Pl(); var o = User(Int("id")); string type = Str("type");
      if (type != "allow" && type != "deny") throw new Bad("パラメータ type が不正です。");
      if (type == "allow" && o.Requests.Contains(p.Id) && p.Friends.Count >= I(R["friend_max"])) throw new Bad("フレンド数が上限に達しています。");
      bool a = o.Requests.Remove(p.Id);
      if (a && type == "allow") { p.Friends.Add(o.Id); o.Friends.Add(p.Id); p.Requests.Remove(o.Id); }
      return new JsonObject { ["affected"] = a };
    },
    ["friend_request_delete.php"] = () => { var p = Pl(); return new JsonObject { ["affected"] = p.Requests.Remove(User(Int("id")).Id) ? 1 : 0 }; },
    ["friend_view.php"] = () =>
    {
      var p = Pl(); var o = User(Int("id"));
      var r = DeckBundle(new JsonObject { ["me"] = Me(p) }, o, false);
      r["profile"] = new JsonObject { ["nickname"] = o.Nick, ["friend_code"] = o.Code, ["introduction"] = o.Intro, ["level"] = Level(o) };
      r["user_mission_data"] = MissionData(o); r["last_active"] = Ago(o);
      return r;
    },

    // avatars
    ["avatar_deck.php"] = () => { var p = Pl(); return DeckBundle(new JsonObject { ["me"] = Me(p) }, p, true); },
    ["avatar_deck_save.php"] = () =>
    {
      var p = Pl(); var decks = new List<JsonObject>();
      for (int i = 0; Q.ContainsKey("user_deck[" + i + "][user_avatar_id_1]"); i++)
      {
        var d = new JsonObject { ["number"] = i + 1, ["name"] = Q.GetValueOrDefault("user_deck[" + i + "][name]") ?? "" };
        for (int s = 1; s <= 6; s++) { int id = Int("user_deck[" + i + "][user_avatar_id_" + s + "]"); if (id != 0) Own(p, id); d["user_avatar_id_" + s] = id.ToString(); }
        decks.Add(d);
      }
      if (decks.Count == 0) throw new Bad("パラメータ user_deck がありません。");
      for (int i = 0; i < decks.Count; i++) { if (i < p.Decks.Count) p.Decks[i] = decks[i]; else p.Decks.Add(decks[i]); }
      Stat(p, "deck", 1);
      return null;
    },
    ["avatar_sell.php"] = () =>
    {
      var p = Pl(); var ids = Ids("ids"); if (ids.Count == 0) throw new Bad("パラメータ ids がありません。");
      var us = ids.Distinct().Select(id => Own(p, id)).ToList();
      if (us.Any(u => u.Lock == 1 || Equipped(p, u))) throw new Bad("ロック中または装備中のスキルは売却できません。");
      int heart = us.Sum(u => { var r = Ranks[I(Av[u.AvatarId]["avatar_rank_id"])]; return (int)((float)I(r["sell_base"]) + (float)u.Exp * (float)D(r["sell_rate"])); });
      foreach (var u in us) p.Avatars.Remove(u);
      Add(p, "heart", heart, "売却"); Stat(p, "avatar_sell", us.Count); Stat(p, "heart_max", p.V["heart"], true);
      return new JsonObject { ["me"] = Me(p), ["heart"] = heart };
    },
    ["avatar_grow.php"] = () =>
    {
      var p = Pl(); var ids = Ids("ids"); if (ids.Count < 2) throw new Bad("素材を選んでください。");
      var b = Own(p, ids[0]); var mats = ids.Skip(1).Distinct().Select(id => Own(p, id)).ToList();
      if (mats.Contains(b) || mats.Any(u => u.Lock == 1 || Equipped(p, u))) throw new Bad("選べないスキルが含まれています。");
      var ba = Av[b.AvatarId]; var br = Ranks[I(ba["avatar_rank_id"])];
      float gain = 0;
      foreach (var m in mats)
      {
        var mr = Ranks[I(Av[m.AvatarId]["avatar_rank_id"])];
        float bonus = I(Av[m.AvatarId]["avatar_attribute_id"]) == I(ba["avatar_attribute_id"]) ? (float)D(mr["grow_bonus"]) : 0f;
        gain += ((float)I(mr["grow_base"]) + (float)m.Exp * (float)D(mr["grow_rate"])) * (1f + bonus);
      }
      int max = AvatarExp(b.AvatarId, I(ba["max_level"]));
      if (b.Exp + gain - max > 0) gain = max - b.Exp;
      int cost = gain == 0 ? 0 : (int)(gain * (float)D(br["grow_heart_exp"]) + (float)b.Level * (float)D(br["grow_heart_level"]));
      Pay(p, "heart", cost, "スキル強化");
      int eb = b.Exp, lb = b.Level; b.Exp += (int)gain; b.Level = AvatarLevel(b.AvatarId, b.Exp);
      foreach (var m in mats) p.Avatars.Remove(m);
      Stat(p, "avatar_grow", 1);
      return new JsonObject { ["me"] = Me(p), ["exp_before"] = eb, ["level_before"] = lb, ["exp_after"] = b.Exp, ["level_after"] = b.Level };
    },
    ["avatar_evolution.php"] = () =>
    {
      var p = Pl(); var ids = Ids("ids"); if (ids.Count == 0) throw new Bad("パラメータ ids がありません。");
      var b = Own(p, ids[0]); var ba = Av[b.AvatarId]; int to = I(ba["avatar_id_evolution"]);
      if (to == 0 || I(ba["avatar_rank_id"]) % 2 == 0 || !Av.ContainsKey(to)) throw new Bad("このスキルは進化できません。");
      var mats = ids.Skip(1).Distinct().Select(id => Own(p, id)).ToList();
      if (mats.Contains(b) || mats.Any(u => u.Lock == 1 || Equipped(p, u))) throw new Bad("選べないスキルが含まれています。");
      foreach (var e in Arr(ba["evolution"])) if (mats.Count(u => u.AvatarId == I(e["avatar_id_material"])) < I(e["quantity"])) throw new Bad("進化素材が足りません。");
      Pay(p, "heart", I(ba["evolution_heart"]), "スキル進化");
      foreach (var m in mats) p.Avatars.Remove(m);
      b.AvatarId = to; b.Level = AvatarLevel(to, b.Exp); Stat(p, "avatar_evolution", 1);
      var ev = C(Av[to], "image", "evolution");
      foreach (var kv in Ranks[I(Av[to]["avatar_rank_id"])]) if (kv.Key != "id" && kv.Key != "name" && !kv.Key.StartsWith("puzzle_")) ev[kv.Key] = kv.Value.DeepClone();
      foreach (var kv in UAJson(p, b)) if (kv.Key != "equip_flag") ev[kv.Key] = kv.Value.DeepClone();
      ev["avatar_id"] = to; ev["user_id"] = p.Id;
      return new JsonObject { ["me"] = Me(p), ["user_avatar_evolution"] = ev };
    },
    ["avatar_lock.php"] = () => { var p = Pl(); var u = Own(p, Int("id")); int f = Int("lock_flag"); if (f != 0 && f != 1) throw new Bad("パラメータ lock_flag が不正です。"); u.Lock = f; return new JsonObject { ["me"] = Me(p) }; },

    // puzzles
    ["puzzle_list.php"] = () =>
    {
      var p = Pl(); var r = new JsonObject { ["me"] = Me(p) };
      r["map"] = A(Arr(S["puzzle_map"]).Select(m =>
      {
        var o = C(m);
        foreach (JsonObject c in Arr(o["cell"]))
        {
          var pz = Pz[I(c["puzzle_id"])]; var conds = new JsonArray();
          if (I(pz["cond_level"]) > 0) conds.Add(new JsonObject { ["puzzle_cond_icon_id"] = 0, ["text"] = "ランク" + I(pz["cond_level"]) + "以上" });
          if (I(pz["cond_puzzle"]) > 0) conds.Add(new JsonObject { ["puzzle_cond_icon_id"] = 1, ["text"] = "「" + T(Pz[I(pz["cond_puzzle"])]["name"]) + "」をクリア" });
          c["ap"] = I(pz["ap"]); c["cond_text"] = conds;
        }
        return (JsonNode)o;
      }));
      r["lock"] = A(Pz.Keys.Select(id => (JsonNode)new JsonObject { ["id"] = id, ["lock"] = Lock(p, id) }));
      Bonus(r, p);
      return r;
    },
    ["puzzle_prepare.php"] = () =>
    {
      var p = Pl(); int id = Int("id"); var pz = Get(Pz, id, "ステージ");
      if (Lock(p, id) != 0) throw new Bad("このステージはまだ遊べません。");
      var r = DeckBundle(new JsonObject { ["me"] = Me(p) }, p, true);
      var ms = Arr(pz["mission"]);
      r["mission"] = A(ms.Select(m => (JsonNode)MissionJson(m, id))); r["user_puzzle_mission"] = A(ms.Select(m => (JsonNode)UserMission(p, m, id)));
      r["puzzle_mission_id"] = ms.Select(m => I(m["id"])).FirstOrDefault(m => !p.MissionDone.Contains(m));
      r["reward"] = A(Arr(pz["reward"]).Select(i => (JsonNode)Reward(0, I(i)))); r["treasure"] = A(Arr(pz["treasure"]).Select(i => (JsonNode)Reward(0, I(i))));
      r["enemy"] = A(Arr(pz["enemy"]).Select(e => (JsonNode)Reward(I(e["code"]), I(e["item"]))));
      r["ranking"] = new JsonObject { ["score"] = p.Best.GetValueOrDefault(id), ["rank"] = RankOf(p, o => o.Best.GetValueOrDefault(id)) };
      r["support_item"] = A(Arr(S["support_item"]).Select(s => (JsonNode)new JsonObject { ["file_id_icon"] = I(s["file_id_icon"]), ["description"] = T(s["description"]), ["heart"] = I(s["heart"]), ["diamond"] = I(s["diamond"]), ["count"] = I(s["item"]) == 0 ? 0 : p.Items.GetValueOrDefault(I(s["item"])) }));
      r["friend"] = A(Players.Where(o => o != p && Leader(o) != null).OrderByDescending(o => p.Friends.Contains(o.Id)).Take(5).Select(o =>
      {
        var u = Leader(o); var a = Av[u.AvatarId];
        return (JsonNode)new JsonObject { ["user_id"] = o.Id, ["user_avatar_id"] = u.Id, ["name"] = T(a["name"]), ["file_id_icon"] = I(a["file_id_icon"]), ["nickname"] = o.Nick, ["level"] = u.Level, ["skill_name"] = ActiveName(u.AvatarId), ["friend_flag"] = p.Friends.Contains(o.Id) ? 1 : 0 };
      }));
      r["ap"] = I(pz["ap"]); r["diamond"] = 0; r["puzzle"] = PuzzleEffect(id);
      return r;
    },
    ["puzzle_start.php"] = () =>
    {
      var p = Pl(); int id = Int("id"); var pz = Get(Pz, id, "ステージ");
      if (Lock(p, id) != 0) throw new Bad("このステージはまだ遊べません。");
      var deck = Enumerable.Range(1, 5).Select(s => Own(p, Int("user_avatar_id_" + s))).ToList();
      int fid = Int("user_avatar_id_6"); var fo = Players.FirstOrDefault(o => o != p && o.Avatars.Any(u => u.Id == fid)) ?? throw new Bad("フレンドのスキルが見つかりません。");
      var sup = new JsonObject { ["tap"] = 0, ["score_bonus"] = 0, ["variety"] = 0, ["treasure"] = 0, ["bomb"] = 0, ["gauge"] = 0 };
      var used = new List<int>(); int heart = 0, dia = 0;
      for (int i = 1; i <= 6; i++)
      {
        if (Opt("support_" + i) != 1 || i > Arr(S["support_item"]).Count) continue;
        var s = S["support_item"][i - 1]; int item = I(s["item"]);
        if (item != 0 && p.Items.GetValueOrDefault(item) > 0) used.Add(item); else { heart += I(s["heart"]); dia += I(s["diamond"]); }
        foreach (var kv in s["effect"].AsObject()) sup[kv.Key] = I(sup[kv.Key]) + I(kv.Value);
      }
      Check(p, "ap", I(pz["ap"])); Check(p, "heart", heart); Check(p, "diamond", dia);
      Pay(p, "ap", I(pz["ap"]), "パズル"); Pay(p, "heart", heart, "サポートアイテム"); Pay(p, "diamond", dia, "サポートアイテム");
      foreach (var item in used) p.Items[item]--;
      string session = NewSession(new Sess { Kind = "puzzle", P = p, Id = id, Mission = Opt("puzzle_mission_id"), Friend = fo.Id, Deck = deck });
      var avatars = A(deck.Select(u => (JsonNode)Effect(u))); avatars.Add(Effect(fo.Avatars.First(u => u.Id == fid)));
      return new JsonObject
      {
        ["me"] = Me(p), ["session"] = session, ["puzzle"] = PuzzleEffect(id), ["puzzle_cell"] = AC(pz["puzzle_cell"]), ["avatar"] = avatars, ["support"] = sup,
        ["puzzle_bg"] = I(pz["puzzle_bg"]), ["box_file_id"] = T(pz["box_file_id"]), ["serif"] = AC(pz["serif"])
      };
    },
    ["puzzle_end.php"] = () =>
    {
      var p = Pl(); var s = TakeSession(p, "puzzle"); int score = Int("score"), boxes = Math.Max(0, Opt("treasure"));
      var pz = Pz[s.Id]; var eff = pz["effect"]; var me = Me(p);
      int rank = score >= I(eff["rank_score_3"]) ? 3 : score >= I(eff["rank_score_2"]) ? 2 : 1;
      double mult = rank == 3 ? 1.5 : rank == 2 ? 1.2 : 1.0;
      int exp0 = I(pz["exp"]), sp0 = I(pz["sp"]), heart0 = I(pz["heart"]) + score / 100, scoreBonus = rank == 3 ? score / 10 : 0;
      int exp1 = (int)(exp0 * mult), sp1 = (int)(sp0 * mult), heart1 = (int)(heart0 * mult);
      Add(p, "exp", exp1, "パズル"); Add(p, "sp", sp1, "パズル"); Add(p, "heart", heart1, "パズル"); Add(p, "fp", p.Friends.Contains(s.Friend) ? 10 : 5, "スキルレンタル");
      int total = score + scoreBonus;
      p.Best[s.Id] = Math.Max(p.Best.GetValueOrDefault(s.Id), total); p.Scores.Add((Now, total));
      Stat(p, "puzzle_clear", 1); Stat(p, "puzzle_score_total", total); Stat(p, "puzzle_treasure", boxes); Stat(p, "puzzle_rank3", rank == 3 ? 1 : 0);
      Stat(p, "puzzle_cell", Opt("cell")); Stat(p, "puzzle_chain", Opt("chain"), true); Stat(p, "puzzle_skill", Opt("skill")); Stat(p, "heart_max", p.V["heart"], true);
      for (int c = 1; c <= 6; c++) Stat(p, "puzzle_cell_" + c, Opt("cell_" + c));
      var tlist = Arr(pz["treasure"]); var treasure = new JsonArray();
      for (int i = 0; i < Math.Min(boxes, I(eff["treasure_max"])) && tlist.Count > 0; i++) { int item = I(tlist[Rnd.Next(tlist.Count)]); GiveOrGift(p, item, 1, "宝箱"); treasure.Add(Treasure(item, 1)); }
      var revenue = A(Arr(pz["reward"]).Select(i => { GiveOrGift(p, I(i), 1, "ステージ報酬"); return (JsonNode)Treasure(I(i), 1); }));
      for (int i = 0; i < s.Deck.Count; i++)
      {
        var u = s.Deck[i]; if (!p.Avatars.Contains(u)) continue;
        u.Exp = Math.Min(u.Exp + I(eff["exp_avatar"]), AvatarExp(u.AvatarId, I(Av[u.AvatarId]["max_level"]))); u.Level = AvatarLevel(u.AvatarId, u.Exp); u.SkillPt = Opt("skill_pt_" + (i + 1));
      }
      if (pz["event_id"] != null && EventOpen())
      {
        int before = p.V["ep_total"]; Add(p, "ep", score / 100, "イベント");
        foreach (var rp in Arr(Event["reward_point"])) if (before < I(rp["ep"]) && p.V["ep_total"] >= I(rp["ep"])) AddGift(p, I(rp["item"]), I(rp["quantity"]), "イベントポイント報酬 " + I(rp["ep"]) + "Pt");
      }
      var r = new JsonObject { ["me"] = me, ["session"] = Str("session") };
      r["result"] = new JsonObject
      {
        ["sp_before"] = sp0, ["heart_before"] = heart0, ["exp_before"] = exp0, ["score_before"] = score, ["sp"] = sp1, ["heart"] = heart1, ["exp"] = exp1, ["score"] = total,
        ["sp_bonus"] = sp1 - sp0, ["heart_bonus"] = heart1 - heart0, ["exp_bonus"] = exp1 - exp0, ["score_bonus"] = scoreBonus, ["rank"] = rank, ["treasure"] = boxes
      };
      r["treasure"] = treasure; r["revenue"] = revenue;
      var mission = Arr(pz["mission"]).FirstOrDefault(m => I(m["id"]) == s.Mission);
      if (mission != null)
      {
        int mid = s.Mission, cell = I(mission["cond_puzzle_cell_id"]);
        if (!p.MissionDone.Contains(mid))
        {
          p.Mission[mid] = Math.Min(I(mission["cond_count"]), p.Mission.GetValueOrDefault(mid) + (cell == 0 ? Opt("cell") : Opt("cell_" + cell)));
          if (p.Mission[mid] >= I(mission["cond_count"])) { p.MissionDone.Add(mid); AddGift(p, I(mission["object_id"]), I(mission["quantity"]), "チャレンジ達成: " + T(mission["name"])); }
        }
        r["puzzle_mission"] = MissionJson(mission, s.Id); r["user_puzzle_mission"] = UserMission(p, mission, s.Id);
      }
      int bonusId = I(pz["bonus_puzzle_id"]);
      if (rank == 3 && bonusId != 0) { p.BonusPuzzle = bonusId; p.BonusUntil = Now.AddMinutes(D(R["bonus_minutes"])); }
      r["bonus"] = new JsonObject { ["puzzle_id"] = rank == 3 ? bonusId : 0, ["time_limit"] = rank == 3 && bonusId != 0 ? (int)(D(R["bonus_minutes"]) * 60) : 0 };
      var f = User(s.Friend); var fl = Leader(f);
      r["friend"] = new JsonObject
      {
        ["user_id"] = f.Id, ["user_avatar_id"] = fl?.Id ?? 0, ["file_id_icon"] = fl == null ? 0 : I(Av[fl.AvatarId]["file_id_icon"]), ["nickname"] = f.Nick, ["introduction"] = f.Intro, ["level"] = Level(f),
        ["friend_flag"] = p.Friends.Contains(f.Id) ? 1 : 0, ["friend_request_flag"] = p.Requests.Contains(f.Id) ? 1 : 0
      };
      return r;
    },
    ["puzzle_ranking.php"] = () => { var p = Pl(); int id = Int("id"); Get(Pz, id, "ステージ"); var r = Ranking(o => o.Best.GetValueOrDefault(id), "score", Opt("offset")); r["me"] = Me(p); return r; },
    ["event_ranking.php"] = () =>
    {
      var p = Pl(); if (Int("id") != I(Event["id"])) throw new Bad("イベントが見つかりません。");
      var r = Ranking(o => o.V["ep_total"], "ep_total", Opt("offset"));
      foreach (var x in Arr(r["ranking"])) x["ep"] = x["ep_total"].DeepClone();
      r["me"] = Me(p); return r;
    },
    ["event.php"] = () =>
    {
      var p = Pl(); var e = Event; if (!EventOpen()) throw new Bad("開催中のイベントはありません。");
      var ev = C(e, "days", "fever_hours", "image", "page", "reward_point", "reward_ranking", "message");
      ev["fever_flag"] = Arr(e["fever_hours"]).Any(h => I(h) == Now.Hour) ? 1 : 0; ev["period_begin"] = Date(Began.Date); ev["period_end"] = Date(EventEnd);
      JsonNode reward(JsonNode x) { var o = C(x, "item", "quantity"); o["id"] = I(x["item"]); o["name"] = ItemName(I(x["item"]), I(x["quantity"])); o["file_id_icon"] = I(It[I(x["item"])]["file_id_icon"]); return o; }
      return new JsonObject
      {
        ["me"] = Me(p), ["event"] = ev, ["image"] = AC(e["image"]), ["page"] = AC(e["page"]), ["message"] = AC(e["message"]),
        ["reward_point"] = A(Arr(e["reward_point"]).Select(x => reward(x))), ["reward_ranking"] = A(Arr(e["reward_ranking"]).Select(x => reward(x))),
        ["ranking"] = new JsonObject { ["ep"] = p.V["ep"], ["ep_total"] = p.V["ep_total"], ["rank"] = RankOf(p, o => o.V["ep_total"]) },
        ["remain_days"] = (int)Math.Ceiling((EventEnd - Now).TotalDays)
      };
    },

    // story maps
    ["map_list.php"] = () =>
    {
      var p = Pl(); var open = Maps.Keys.Where(m => MapOpen(p, m)).ToList();
      int comp(int m) => StoryCells(m).Count(c => p.Passed.Contains(I(c["id"])));
      return new JsonObject
      {
        ["me"] = Me(p),
        ["map"] = A(Maps.Values.Select(m => (JsonNode)new JsonObject { ["id"] = I(m["id"]), ["name"] = T(m["name"]), ["file_id_banner"] = I(m["file_id_banner"]), ["map_type_id"] = I(m["map_type_id"]), ["comp_total"] = StoryCells(I(m["id"])).Count() })),
        ["comp_max"] = Maps.Keys.Sum(m => StoryCells(m).Count()), ["comp_current"] = Maps.Keys.Sum(comp),
        ["user_map_data"] = A(Maps.Keys.Select(m => (JsonNode)new JsonObject { ["id"] = m, ["new_flag"] = open.Contains(m) && comp(m) == 0 ? 1 : 0, ["comp_count"] = comp(m) })),
        ["map_unlock"] = A(open.Select(m => (JsonNode)m)), ["map_complete"] = A(open.Where(m => comp(m) == StoryCells(m).Count()).Select(m => (JsonNode)m)),
        ["map_new"] = A(open.Where(m => comp(m) == 0).Select(m => (JsonNode)m))
      };
    },
    ["map_get.php"] = () =>
    {
      var p = Pl(); int id = Int("id"); var m = Get(Maps, id, "マップ");
      if (!MapOpen(p, id)) throw new Bad("このマップはまだ開放されていません。");
      var cells = Arr(m["cell"]).Select(c => I(c["id"])).ToList();
      var goal = cells.FirstOrDefault(c => I(Cells[c]["cell_type_id"]) == 7);
      int goalUnlock = goal != 0 && Unlocked(p, goal) ? 1 : 0, goalMsg = p.GoalShown.Contains(id) ? 1 : 0;
      if (goalUnlock == 1) p.GoalShown.Add(id);
      return new JsonObject
      {
        ["me"] = Me(p), ["map"] = C(m, "cell", "connect", "open", "map_type_id", "event_id"), ["cell"] = AC(m["cell"], "item", "quantity", "reward_message"),
        ["connect"] = A(Arr(m["connect"]).Select(c => (JsonNode)new JsonObject { ["cell_id"] = I(c[1]), ["cell_id_from"] = I(c[0]) })),
        ["unlock"] = A(cells.Where(c => Unlocked(p, c)).Select(c => (JsonNode)c)), ["pass"] = A(cells.Where(c => Passed(p, c)).Select(c => (JsonNode)c)),
        ["user_map_data"] = new JsonObject
        {
          ["id"] = id, ["user_id"] = p.Id, ["map_id"] = id, ["cell_id_last"] = p.LastCell.GetValueOrDefault(id, cells.FirstOrDefault(c => I(Cells[c]["cell_type_id"]) == 6)),
          ["new_flag"] = cells.Any(c => p.Passed.Contains(c)) ? 0 : 1, ["comp_count"] = StoryCells(id).Count(c => p.Passed.Contains(I(c["id"]))), ["goal_unlock_flag"] = goalUnlock, ["goal_message_flag"] = goalMsg
        }
      };
    },
    ["scenario_read.php"] = () =>
    {
      var p = Pl(); var r = new JsonObject { ["cond"] = "OK" };
      if (Q.ContainsKey("cd") && !Q.ContainsKey("id"))
      {
        r["content"] = T(S["scenario"][Str("cd")] ?? throw new Bad("シナリオが見つかりません。")); r["me"] = Me(p);
        return r;
      }
      int id = Int("id"); var c = Get(Cells, id, "マス"); int type = I(c["cell_type_id"]);
      if (!MapOpen(p, CellMap[id]) || !Unlocked(p, id)) throw new Bad("このシナリオはロックされています。");
      if (!new[] { 2, 3, 4, 5, 9 }.Contains(type)) throw new Bad("このマスは読めません。");
      if (p.Passed.Contains(id) && type == 5) { r["cond"] = "PASS"; r["me"] = Me(p); return r; }
      if (!p.Passed.Contains(id))
      {
        if (Level(p) < I(c["cond_level"])) throw new Bad("ランク" + I(c["cond_level"]) + "以上で読めます。");
        if (Have(p, "sp") < I(c["cond_sp"])) { r["cond"] = "SP"; r["me"] = Me(p); return r; }
        foreach (var k in new[] { "heart", "diamond", "ep", "kp" }) Check(p, k, I(c["cond_" + k]));
        foreach (var k in new[] { "sp", "heart", "diamond", "ep", "kp" }) Pay(p, k, I(c["cond_" + k]), "シナリオ");
        p.Passed.Add(id); Stat(p, "scenario", 1);
        if (c["item"] != null)
        {
          int item = I(c["item"]), qty = Math.Max(1, I(c["quantity"])); GiveOrGift(p, item, qty, "シナリオ報酬");
          r["object"] = new JsonObject { ["id"] = item.ToString(), ["name"] = ItemName(item, qty), ["file_id_icon"] = T(It[item]["file_id_icon"]) };
          r["reward_message"] = T(c["reward_message"]);
        }
      }
      p.LastCell[CellMap[id]] = id; if (T(c["scenario_name"]) != "") p.LastScenario = T(c["scenario_name"]);
      Stat(p, "scenario_comp", Maps.Keys.Count(m => StoryCells(m).All(x => p.Passed.Contains(I(x["id"])))), true);
      r["me"] = Me(p); r["content"] = T(S["scenario"][T(c["scenario_id"])]); r["adjust_token"] = "";
      return r;
    },

    // gacha
    ["gacha_list.php"] = () =>
    {
      var p = Pl();
      var pages = A(Arr(S["gacha_page"]).Select(pg => { var o = C(pg); o["play_count"] = p.Plays.GetValueOrDefault(I(pg["id"])); o["gacha"] = AC(pg["gacha"], "count", "pool"); return (JsonNode)o; }));
      return new JsonObject { ["me"] = Me(p), ["gacha_page"] = pages, ["log_gacha_text"] = string.Join("\n", p.GachaLog) };
    },
    ["gacha_execute.php"] = () =>
    {
      var p = Pl(); var g = Get(Gachas, Int("id"), "ガチャ"); var page = Arr(S["gacha_page"]).First(pg => Arr(pg["gacha"]).Contains(g));
      int pid = I(page["id"]), limit = I(page["play_count_limit"]);
      if (limit > 0 && p.Plays.GetValueOrDefault(pid) >= limit) throw new Bad("このガチャはもう引けません。");
      bool free = Q.GetValueOrDefault("t") == "4" && !p.TutorialGacha && pid == I(Arr(S["gacha_page"])[0]["id"]);
      var costs = new[] { "diamond", "premium_diamond", "fp", "ticket", "sp" }.Where(k => I(g[k]) > 0).ToList();
      if (!free) { foreach (var k in costs) Check(p, k, I(g[k])); foreach (var k in costs) Pay(p, k, I(g[k]), "ガチャ: " + T(g["name"])); }
      p.TutorialGacha |= free;
      var pool = Arr(g["pool"]); int sum = pool.Sum(x => I(x[1]));
      var drawn = new List<int>();
      for (int i = 0; i < Math.Max(1, I(g["count"])); i++) { int r = Rnd.Next(sum); var hit = pool.First(x => (r -= I(x[1])) < 0); drawn.Add(I(hit[0])); AddAvatar(p, I(hit[0])); }
      p.Plays[pid] = p.Plays.GetValueOrDefault(pid) + 1; Stat(p, "gacha_count", 1);
      p.GachaLog.Insert(0, Date(Now) + " " + T(g["name"]) + ": " + string.Join("、", drawn.Select(a => T(Av[a]["name"]))));
      var r2 = new JsonObject { ["me"] = Me(p), ["avatars"] = A(drawn.Select(a => Av[a].DeepClone())), ["has_avatar_capacity"] = p.Avatars.Count <= p.V["avatar_capacity"] ? 1 : 0 };
      Tables(r2);
      return r2;
    },

    // minigame
    ["peep_list.php"] = () => { var p = Pl(); return new JsonObject { ["me"] = Me(p), ["peep"] = AC(S["peep"], "rewards") }; },
    ["peep_start.php"] = () =>
    {
      var p = Pl(); int id = Int("id"); string consume = Str("consume");
      if (id == 0) id = I(Arr(S["peep"])[0]["id"]); // outside the map the client always starts stage 0: the first peep
      var pe = Get(Peeps, id, "ノゾキミ");
      if (consume == "bp") { Check(p, "bp", I(R["bp_max"])); Pay(p, "bp", I(R["bp_max"]), "ノゾキミ"); }
      else if (consume == "peep_ticket") Pay(p, "peep_ticket", 1, "ノゾキミ");
      else if (consume == "diamond") Pay(p, "diamond", I(R["peep_diamond"]), "ノゾキミ");
      else if (consume == "idselect") { if (!Cells.Values.Any(c => I(c["peep_id"]) == id && p.Passed.Contains(I(c["id"])))) throw new Bad("このノゾキミはまだ遊べません。"); }
      else throw new Bad("パラメータ consume が不正です。");
      return new JsonObject { ["me"] = Me(p), ["peep"] = C(pe, "rewards"), ["session"] = NewSession(new Sess { Kind = "peep", P = p, Id = id }) };
    },
    ["peep_end.php"] = () =>
    {
      var p = Pl(); var s = TakeSession(p, "peep"); int score = Int("score"), n = Math.Max(0, Opt("treasure"));
      var rewards = Arr(Peeps[s.Id]["rewards"]); var t = new JsonArray();
      for (int i = 0; i < Math.Min(n, 3) && rewards.Count > 0; i++) { int item = I(rewards[i % rewards.Count]); GiveOrGift(p, item, 1, "ノゾキミ"); t.Add(Treasure(item, 1)); }
      Add(p, "fp", Math.Max(0, score), "ノゾキミ"); Stat(p, "peep_clear", 1);
      return new JsonObject { ["me"] = Me(p), ["treasure"] = t, ["session"] = Str("session") };
    },

    // items and shop
    ["item_list.php"] = () =>
    {
      var p = Pl();
      var items = It.Values.Where(it => (I(it["item_category_id"]) is 1 or 2 && p.Items.GetValueOrDefault(I(it["id"])) > 0) || I(it["item_category_id"]) is 4 or 5);
      return new JsonObject
      {
        ["me"] = Me(p), ["category_name"] = "回復アイテム",
        ["item"] = A(items.Select(it => (JsonNode)new JsonObject { ["id"] = I(it["id"]), ["file_id_icon"] = I(it["file_id_icon"]), ["name"] = T(it["name"]), ["description"] = T(it["description"]), ["quantity"] = p.Items.GetValueOrDefault(I(it["id"])), ["item_category_id"] = I(it["item_category_id"]), ["diamond"] = I(it["diamond"]) }))
      };
    },
    ["item_use.php"] = () =>
    {
      var p = Pl(); var it = Get(It, Int("id"), "アイテム"); int id = I(it["id"]);
      if (I(it["item_category_id"]) is not (1 or 2)) throw new Bad("このアイテムは使えません。");
      if (p.Items.GetValueOrDefault(id) <= 0) throw new Bad("アイテムを持っていません。");
      p.Items[id]--; Apply(p, it["effect"], 1, T(it["name"]));
      return new JsonObject { ["me"] = Me(p) };
    },
    ["item_buy.php"] = () =>
    {
      var p = Pl(); var it = Get(It, Int("id"), "アイテム"); int price = I(it["diamond"]);
      if (price <= 0) throw new Bad("このアイテムは購入できません。");
      Pay(p, "diamond", price, "アイテム購入: " + T(it["name"]));
      if (I(it["item_category_id"]) is 1 or 2) p.Items[I(it["id"])] = p.Items.GetValueOrDefault(I(it["id"])) + 1; else Apply(p, it["effect"], 1, T(it["name"]));
      return new JsonObject { ["me"] = Me(p) };
    },
    ["item_shop.php"] = () =>
    {
      var p = Pl(); int cat = Int("id"); var items = It.Values.Where(it => I(it["shop"]) == cat).ToList();
      if (items.Count == 0) throw new Bad("ショップが見つかりません。(id=" + cat + ")");
      return new JsonObject
      {
        ["me"] = Me(p), ["category_name"] = cat == 1 ? "AP回復" : cat == 2 ? "BP回復" : "所持枠拡張",
        ["item"] = A(items.Select(it => (JsonNode)new JsonObject { ["id"] = I(it["id"]), ["file_id_icon"] = I(it["file_id_icon"]), ["name"] = T(it["name"]), ["diamond"] = I(it["diamond"]) }))
      };
    },
    ["iap_product_list.php"] = () => { var p = Pl(); return new JsonObject { ["me"] = Me(p), ["iap_product"] = AC(S["iap_product"]) }; },
    ["diamond_log.php"] = () => { var p = Pl(); return new JsonObject { ["me"] = Me(p), ["log"] = A(p.Dia.Select(x => x.DeepClone())) }; },
    ["help_list.php"] = () => { var p = Pl(); return new JsonObject { ["me"] = Me(p), ["help"] = A(Arr(S["help"]).Select(c => (JsonNode)new JsonObject { ["category_name"] = T(c["category_name"]), ["help"] = AC(c["help"], "date", "body") })) }; },
    ["help_view.php"] = () =>
    {
      var p = Pl(); int id = Int("id");
      var h = Arr(S["help"]).SelectMany(c => Arr(c["help"])).FirstOrDefault(x => I(x["id"]) == id) ?? throw new Bad("ヘルプが見つかりません。");
      return new JsonObject { ["me"] = Me(p), ["help"] = C(h, "id") };
    },

    // profile and account
    ["user_profile.php"] = () =>
    {
      var p = Pl(); var r = DeckBundle(new JsonObject { ["me"] = Me(p) }, p, false);
      r["profile"] = new JsonObject { ["nickname"] = p.Nick, ["pin"] = p.Pin, ["friend_code"] = p.Code, ["introduction"] = p.Intro, ["level"] = Level(p) };
      r["user_mission_data"] = MissionData(p); r["scenario_name"] = p.LastScenario; r["weekly_score"] = p.Scores.Where(x => x.At > Now.AddDays(-7)).Sum(x => x.Score);
      r["avatar_total"] = p.Avatars.Select(u => u.AvatarId).Distinct().Count(); r["card_total"] = p.Avatars.Select(u => u.AvatarId).Distinct().Count(a => I(Av[a]["file_id_card"]) != 0);
      return r;
    },
    ["user_profile_save.php"] = () =>
    {
      var p = Pl(); string nick = Str("nickname");
      if (nick.Length > 12) throw new Bad("ニックネームは12文字以内で入力してください。");
      p.Nick = nick; p.Intro = Q.GetValueOrDefault("introduction") ?? ""; Stat(p, "profile", 1);
      return null;
    },
    ["user_take_over.php"] = () =>
    {
      string d = Str("d"), pin = Str("pin");
      if (!Devices.ContainsKey(d)) throw new Bad("端末が登録されていません。");
      var t = Players.FirstOrDefault(o => o.Pin == pin && o != Devices[d]);
      if (t == null) return new JsonObject { ["result"] = 0 };
      foreach (var k in Devices.Where(kv => kv.Value == t).Select(kv => kv.Key).ToList()) Devices.Remove(k);
      Devices[d] = t; t.Pin = NewPin(); t.Seen = Now;
      return new JsonObject { ["result"] = 1 };
    },
  };

  static JsonObject MissionData(P p)
  {
    var o = new JsonObject { ["user_id"] = p.Id, ["user_level"] = Level(p) };
    foreach (var kv in p.Stats) o[kv.Key] = kv.Value;
    o["puzzle_score_max"] = p.Best.Values.DefaultIfEmpty().Max();
    return o;
  }
}
