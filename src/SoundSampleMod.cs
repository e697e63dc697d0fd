/*
 * Runs load-time checks that the shipped cooked audio.json agrees with the assets.json manifest,
 * logging one PASS or FAIL line per check and a final tally. The GUID namespace read from
 * audio.json feeds Uuid5, which re-derives each "new" sound, cue and voiceover GUID. Every GUID is
 * also looked up in the manifest. Fixed checks then cover the fallback slots and timing of two
 * voiceovers. When the asset service is available, each voiceover's served resource is compared
 * byte for byte with its cooked file.
 */
using System.Text;
using System.Text.Json;
using Kiln;

namespace SoundSample;

// Audio/localization sample (plays nothing, by design). Generates
// assets/cooked/audio.json from assets.json (build-assets.sh), then checks in
// game: NEW guids are UUIDv5, the fr voiceover slot is filled from en
// (fallback), the intro narration's de slot is empty with en timing set
// (no fallback: silence, as the game), and when kiln.assets is installed it
// serves a voiceover's cooked VoiceoverResource as cooked.
public sealed class SoundSampleMod : Mod
{
    public override void OnLoad()
    {
        // Both counters are captured and updated by the local Check function, so the closing
        // summary reflects every check made.
        int pass = 0, fail = 0;

        var assetsDir = Path.Combine(Context.Info.Directory, "assets");
        var manifestPath = Path.Combine(assetsDir, "assets.json");
        var audioPath = Path.Combine(assetsDir, "cooked", "audio.json");
        // Returning here skips all checks and the summary line.
        if (!File.Exists(audioPath))
        {
            Log.Warn("SoundSample: assets/cooked/audio.json missing: run build-assets.sh before deploying");
            return;
        }

        using var audio = JsonDocument.Parse(File.ReadAllText(audioPath));
        using var manifest = JsonDocument.Parse(File.ReadAllText(manifestPath));
        var root = audio.RootElement;
        // Uuid5 hashes names under this namespace. Parsing throws if the property is missing or
        // malformed.
        var ns = Guid.Parse(root.GetProperty("guidNamespace").GetString()!);
        // Entries without a guid are skipped, and duplicate GUIDs collapse to one.
        var entryGuids = new HashSet<string>();
        foreach (var e in manifest.RootElement.GetProperty("entries").EnumerateArray())
        {
            if (e.TryGetProperty("guid", out var g))
                entryGuids.Add(g.GetString()!);
        }

        void Check(bool ok, string what)
        {
            if (ok) pass++; else fail++;
            Log.Info((ok ? "PASS" : "FAIL") + " SoundSample: " + what);
        }

        // The second item of each pair prefixes the hashed name, so voiceover "greeting" becomes
        // "voiceover:greeting".
        foreach (var (kind, type) in new[] { ("sounds", "sound"), ("cues", "cue"), ("voiceovers", "voiceover") })
        {
            foreach (JsonProperty it in root.GetProperty(kind).EnumerateObject())
            {
                var guid = it.Value.GetProperty("guid").GetString()!;
                // Only "new" entries must match the derived GUID, but every entry must appear in
                // the manifest.
                if (it.Value.GetProperty("mode").GetString() == "new")   // guids: block entries carry their own
                    Check(Uuid5(ns, type + ":" + it.Name).ToString() == guid, $"{type} {it.Name} = UUIDv5(\"{type}:{it.Name}\") {guid}");
                Check(entryGuids.Contains(guid), $"{type} {it.Name} is in assets.json");
            }
        }

        var greetingLangs = root.GetProperty("voiceovers").GetProperty("greeting").GetProperty("languages");
        Check(greetingLangs.GetProperty("fr").GetProperty("fallbackOf").GetString() == "en",
              "greeting: fr slot filled from en (fallback)");
        var narr = root.GetProperty("voiceovers").GetProperty("narration_intro");
        var narrLangs = narr.GetProperty("languages");
        Check(narrLangs.GetProperty("de").ValueKind == JsonValueKind.Null,
              "narration_intro: de slot empty (fallback null: silence, like the game)");
        // Element 0 is read as the en duration. An empty array throws instead of failing the
        // check.
        Check(narr.GetProperty("durations10ms")[0].GetInt32() > 0,
              "narration_intro: en duration set (lore queue timing)");

        // served: kiln.assets' cook output is the shipped cooked file verbatim.
        if (Assets.Available)
            foreach (JsonProperty it in root.GetProperty("voiceovers").EnumerateObject())
            {
                var g = it.Value.GetProperty("guid").GetString()!;
                var served = Assets.ReadResource(new AssetKey(Guid.Parse(g), "keen::VoiceoverResource"));
                var cooked = File.ReadAllBytes(Path.Combine(assetsDir, "cooked", "sound", it.Name + ".vo.bin"));
                // A null result counts as a FAIL rather than throwing.
                Check(served != null && served.AsSpan().SequenceEqual(cooked), $"kiln.assets serves voiceover {it.Name} as cooked");
            }

        Log.Info($"SoundSample: {pass} PASS, {fail} FAIL");
    }

    public static Guid Uuid5(Guid ns, string name)
    {
        Span<byte> nsBytes = stackalloc byte[16];
        // Writing big-endian puts the namespace bytes in standard UUID order, unlike Guid's
        // default mixed-endian layout.
        ns.TryWriteBytes(nsBytes, bigEndian: true, out _);
        var buf = new byte[16 + Encoding.UTF8.GetByteCount(name)];
        nsBytes.CopyTo(buf);
        Encoding.UTF8.GetBytes(name.AsSpan(), buf.AsSpan(16));
        var h = System.Security.Cryptography.SHA1.HashData(buf);
        // Sets the version nibble to 5 and the top two bits of byte 8 to the variant 10. The last
        // four SHA-1 bytes are then dropped.
        h[6] = (byte)((h[6] & 0x0F) | 0x50);
        h[8] = (byte)((h[8] & 0x3F) | 0x80);
        // Reading big-endian makes the printed GUID follow the hash byte order.
        return new Guid(h.AsSpan(0, 16), bigEndian: true);
    }
}
