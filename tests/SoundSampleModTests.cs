/*
 * Tests load SoundSampleMod the way KilnHost does, each against a fresh temporary copy of the
 * shipped assets.json, and check what it logs. ModDir builds the mod directory, cooked or not, and
 * Load installs kiln.assets on it and returns the captured output.
 */
using Kiln;
using Xunit;

namespace SoundSample.Tests;

public class SoundSampleModTests
{
    static readonly string Shipped = Path.Combine(AppContext.BaseDirectory, "../../../../assets/assets.json");

    static string ModDir(bool cook)
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var assets = Directory.CreateDirectory(Path.Combine(dir, "assets")).FullName;
        File.Copy(Shipped, Path.Combine(assets, "assets.json"));
        if (cook)
            Cooker.Write(assets);
        return dir;
    }

    // Loads the mod as KilnHost does, with kiln.assets, and returns what it logged.
    static string Load(string dir)
    {
        var log = new StringWriter();
        // Console output is redirected so the mod's Log lines land in the returned string.
        Console.SetOut(log);
        Assets.Install(Path.Combine(dir, "assets"));
        new SoundSampleMod { Context = new ModContext(new ModInfo(dir)) }.OnLoad();
        return log.ToString().TrimEnd();
    }

    [Fact]
    public void Uuid5GivesRfc9562Example() =>
        Assert.Equal(Guid.Parse("2ed6657d-e927-568b-95e1-2665a8aea6a2"),
            SoundSampleMod.Uuid5(Guid.Parse("6ba7b810-9dad-11d1-80b4-00c04fd430c8"), "www.example.com"));

    [Fact]
    public void ShippedAssetsPassEveryCheck() =>
        Assert.EndsWith("SoundSample: 14 PASS, 0 FAIL", Load(ModDir(cook: true)));

    [Fact]
    public void UncookedModOnlyWarns() =>
        Assert.Equal("[WARN] SoundSample: assets/cooked/audio.json missing: run build-assets.sh before deploying",
            Load(ModDir(cook: false)));

    [Fact]
    public void StaleAssetsFailTheirChecksAndTheRestRun()
    {
        var dir = ModDir(cook: true);
        var manifest = Path.Combine(dir, "assets", "assets.json");
        // Changing one hex run in the manifest leaves the cooked audio.json stale against it.
        File.WriteAllText(manifest, File.ReadAllText(manifest).Replace("8d1f4c2e", "9d1f4c2e"));
        // kiln.assets cooks afresh from assets.json, so it no longer matches this overwritten
        // cooked file.
        File.WriteAllText(Path.Combine(dir, "assets", "cooked", "sound", "greeting.vo.bin"), "{}");
        var log = Load(dir);
        Assert.Contains("FAIL SoundSample: sound door is in assets.json", log);
        Assert.Contains("FAIL SoundSample: kiln.assets serves voiceover greeting as cooked", log);
        // Two failures out of the 14 checks, showing the remaining checks still run.
        Assert.EndsWith("SoundSample: 12 PASS, 2 FAIL", log);
    }
}
