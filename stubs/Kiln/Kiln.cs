// Stand-in for the Kiln mod host's API, its asset cooker and kiln.assets, which no registry
// serves: only the members that SoundSample and build-assets.sh use.
using System.Text;
using System.Text.Json.Nodes;

namespace Kiln;

public record ModInfo(string Directory);

public record ModContext(ModInfo Info);

public abstract class Mod
{
    public ModContext Context { get; set; } = null!;

    public abstract void OnLoad();
}

public static class Log
{
    public static void Info(string message) => Console.WriteLine("[INFO] " + message);

    public static void Warn(string message) => Console.WriteLine("[WARN] " + message);
}

public record AssetKey(Guid Guid, string Type);

public static class Cooker
{
    // assets.json into the audio.json document: entries keyed by type + "s" and name, and for a
    // voiceover one slot and one duration per language, in the manifest's order.
    public static JsonObject Cook(string assetsDir)
    {
        var manifest = JsonNode.Parse(File.ReadAllText(Path.Combine(assetsDir, "assets.json")))!;
        var audio = new JsonObject
        {
            ["guidNamespace"] = manifest["guidNamespace"]!.DeepClone(),
            ["sounds"] = new JsonObject(), ["cues"] = new JsonObject(), ["voiceovers"] = new JsonObject(),
        };
        foreach (var e in manifest["entries"]!.AsArray())
        {
            var it = new JsonObject { ["guid"] = e!["guid"]!.DeepClone(), ["mode"] = e["mode"]!.DeepClone() };
            if ((string)e["type"]! == "voiceover")
            {
                var recorded = e["recorded"]!.AsObject();
                var fallback = (string?)e["fallback"];
                var slots = new JsonObject();
                var durations = new JsonArray();
                foreach (var lang in manifest["languages"]!.AsArray().Select(l => (string)l!))
                {
                    var own = recorded.ContainsKey(lang);
                    var from = own ? lang : fallback;
                    slots[lang] = from == null ? null : own ? new JsonObject() : new JsonObject { ["fallbackOf"] = from };
                    durations.Add(from == null ? 0 : (int)recorded[from]!);
                }
                it["languages"] = slots;
                it["durations10ms"] = durations;
            }
            audio[(string)e["type"]! + "s"]![(string)e["name"]!] = it;
        }
        return audio;
    }

    public static void Write(string assetsDir)
    {
        var audio = Cook(assetsDir);
        var sound = Directory.CreateDirectory(Path.Combine(assetsDir, "cooked", "sound")).FullName;
        File.WriteAllText(Path.Combine(assetsDir, "cooked", "audio.json"), audio.ToString());
        foreach (var (name, vo) in audio["voiceovers"]!.AsObject())
            File.WriteAllBytes(Path.Combine(sound, name + ".vo.bin"), Resource(vo!));
    }

    // A cooked VoiceoverResource; here, the voiceover's audio.json entry.
    internal static byte[] Resource(JsonNode vo) => Encoding.UTF8.GetBytes(vo.ToJsonString());
}

// kiln.assets: serves resources cooked afresh from the installed mod's assets.json.
public static class Assets
{
    static string? assetsDir;

    public static bool Available => assetsDir != null;

    public static void Install(string? dir) => assetsDir = dir;

    public static byte[]? ReadResource(AssetKey key)
    {
        if (key.Type != "keen::VoiceoverResource")
            return null;
        foreach (var (_, vo) in Cooker.Cook(assetsDir!)["voiceovers"]!.AsObject())
            if (Guid.Parse((string)vo!["guid"]!) == key.Guid)
                return Cooker.Resource(vo);
        return null;
    }
}
