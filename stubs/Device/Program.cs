// Stand-in for the Android device (no Android workload here): a console that runs the app and takes typed commands.
using System;
using System.IO;
using System.Linq;
using Android.StandIn;

static class Program
{
    const string Help = "commands: tap X | long X | type X TEXT | choose X N | answer BUTTON | camera PATH | back | wait | screen | quit   (X = [n] or id name)";

    static int Main(string[] args)
    {
        // The app's files go under the run folder, never the user's real home. This must happen
        // before any app type is touched: the app reads its folders in static initialisers.
        string run = Path.GetFullPath(args.Length > 0 ? args[0] : "run");
        string home = Path.Combine(run, "home");
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LORMERA_SERVER_STORE")))
            Environment.SetEnvironmentVariable("LORMERA_SERVER_STORE", Path.Combine(run, "server"));

        try { Device.Start(typeof(Lormera.LoginActivity).Assembly); }
        catch (Exception e) { Console.WriteLine("! " + e); }

        Console.WriteLine(Help);
        while (!Device.Closed)
        {
            Console.Write(Device.Screen());
            Console.Write("> ");
            string line = Console.ReadLine();
            if (line == null) break;
            line = line.Trim();
            if (line == "quit") break;
            Device.Messages.Clear();
            try { Execute(line); }
            catch (Exception e) when (e.TargetSite?.DeclaringType == typeof(Program) || e.TargetSite?.DeclaringType == typeof(Device))
            { Console.WriteLine("! " + e.Message); }
            catch (Exception e) { Console.WriteLine("! " + e); }
        }
        if (Device.Closed) Console.WriteLine("(the app is closed)");
        return 0;
    }

    static void Execute(string line)
    {
        var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return;
        string arg = line.Length > parts[0].Length ? line[parts[0].Length..].Trim() : "";
        switch (parts[0])
        {
            case "tap": if (!Device.Tap(Device.Find(arg))) Console.WriteLine("(disabled: nothing happens)"); break;
            case "long": if (!Device.LongPress(Device.Find(arg))) Console.WriteLine("(nothing happens)"); break;
            case "type": Device.Type(Device.Find(parts[1]), parts.Length > 2 ? parts[2] : ""); break;
            case "choose": Device.Choose(Device.Find(parts[1]), int.Parse(parts[2])); break;
            case "answer": Device.Answer(arg); break;
            case "camera":
                if (Android.Graphics.BitmapFactory.DecodeFile(arg) == null) throw new ArgumentException($"{arg} is not a picture file");
                Device.CameraFile = Path.GetFullPath(arg);
                Console.WriteLine("(the camera will take " + Device.CameraFile + ")");
                break;
            case "back": Device.Back(); break;
            case "wait": Device.Pump(3000, 120000); return;
            case "screen": break;
            default: Console.WriteLine(Help); return;
        }
        Device.Pump();
    }
}
