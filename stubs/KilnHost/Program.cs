// Stand-in for the Kiln host: cooks a mod's assets (build-assets.sh) or loads SoundSample as the
// game would.
using Kiln;
using SoundSample;

var dir = Path.GetFullPath(args[1]);
if (args[0] == "cook")
    Cooker.Write(Path.Combine(dir, "assets"));
else if (args[0] == "run")
{
    if (args.Length > 2 && args[2] == "kiln.assets")
        Assets.Install(Path.Combine(dir, "assets"));
    new SoundSampleMod { Context = new ModContext(new ModInfo(dir)) }.OnLoad();
}
