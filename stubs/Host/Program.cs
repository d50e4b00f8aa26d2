// Stand-in for GTA V and ScriptHookVDotNet's script loader: creates the Script subclasses of PersistenceV4.dll,
// runs frames through the ScriptHookVDotNet3 stand-in, and plays the player's part from commands read one a line
// on standard input (see README). Each command is followed by one frame; quit (or the end of input) aborts the scripts.
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;

static class Program
{
    static void Main()
    {
        // Creates each Script subclass found in the one assembly holding Persistence4, whereas
        // ScriptHookVDotNet loads every script file it finds in the game's scripts folder.
        var scripts = typeof(VehiclePersistence.Persistence4).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(Script)) && !t.IsAbstract)
            .Select(t => (Script)Activator.CreateInstance(t)).ToList();
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            Console.WriteLine("> " + line.Trim());
            try
            {
                Run(w);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is IndexOutOfRangeException)
            {
                Console.WriteLine("? " + ex.Message);
            }
            Game.RunFrame();
        }
        scripts.ForEach(s => s.Abort());
    }

    static void Run(string[] w)
    {
        Ped player = Game.Player.Character;
        float F(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
        int N(int i) => int.Parse(w[i]);
        switch (w[0])
        {
            case "player":
                string[] characters = { "michael", "franklin", "trevor" };
                int c = Array.IndexOf(characters, w[1]);
                if (!Game.Player.ChangeModel(new Model(c >= 0 ? "player_" + new[] { "zero", "one", "two" }[c] : w[1])))
                    Console.WriteLine("? unknown model " + w[1]);
                break;
            case "spawn":
                var model = new Model(w[1]);
                model.Request(1000);
                var vehicle = Vehicle.Create(model, player.Position + player.ForwardVector * 5f, player.Heading);
                if (vehicle == null) Console.WriteLine("? unknown vehicle model " + w[1]);
                else if (w.Length > 2) vehicle.Mods.LicensePlate = w[2];
                break;
            case "paint": Function.Call(Hash.SET_VEHICLE_COLOURS, Find(w[1]), N(2), N(3)); break;
            case "neon":
                for (int side = 0; side < 4; side++) Function.Call(Hash.SET_VEHICLE_NEON_LIGHT_ENABLED, Find(w[1]), side, true);
                Function.Call(Hash.SET_VEHICLE_NEON_LIGHTS_COLOUR, Find(w[1]), N(2), N(3), N(4));
                break;
            case "enter":
                var target = Find(w[1]);
                if (target.LockStatus == VehicleLockStatus.Locked) Console.WriteLine("? " + w[1] + " is locked");
                else player.SetIntoVehicle(target, VehicleSeat.Driver);
                break;
            case "exit": player.Task.LeaveVehicle(); break;
            case "goto": ((Entity)player.CurrentVehicle ?? player).Position = new Vector3(F(1), F(2), 0f); break;
            case "key": Game.PressKey((Keys)Enum.Parse(typeof(Keys), w[1].Replace('+', ','), true)); break;
            case "pad": Game.PressControls(w[1].Split('+').Select(p => (GTA.Control)Enum.Parse(typeof(GTA.Control), p, true)).ToArray()); break;
            case "tick": for (int i = 1; i < (w.Length > 1 ? N(1) : 1); i++) Game.RunFrame(); break;
            case "remove": Find(w[1]).Delete(); break;
            case "vehicles":
                foreach (var v in World.GetAllVehicles())
                {
                    var colours = new OutputArgument[] { new OutputArgument(), new OutputArgument() };
                    var neon = new OutputArgument[] { new OutputArgument(), new OutputArgument(), new OutputArgument() };
                    Function.Call(Hash.GET_VEHICLE_COLOURS, v, colours[0], colours[1]);
                    Function.Call(Hash.GET_VEHICLE_NEON_LIGHTS_COLOUR, v, neon[0], neon[1], neon[2]);
                    bool neonOn = Function.Call<bool>(Hash.IS_VEHICLE_NEON_LIGHT_ENABLED, v, 0);
                    Console.WriteLine($"  {v.Mods.LicensePlate} {v.Model} at {v.Position} {v.LockStatus}{(v.IsPositionFrozen ? " frozen" : "")}"
                        + $" colours {colours[0].GetResult<int>()}/{colours[1].GetResult<int>()}"
                        + (neonOn ? $" neon {neon[0].GetResult<int>()},{neon[1].GetResult<int>()},{neon[2].GetResult<int>()}" : "")
                        + (v.AttachedBlip != null ? " blip \"" + v.AttachedBlip.Name + "\"" : "")
                        + (player.CurrentVehicle == v ? " (player inside)" : ""));
                }
                Console.WriteLine($"  player {player.Model} at {player.Position}");
                break;
            default: Console.WriteLine("? unknown command " + w[0]); break;
        }
    }

    static Vehicle Find(string plate) =>
        World.Closest(World.GetAllVehicles().Where(v => v.Mods.LicensePlate == plate), Game.Player.Character.Position, float.MaxValue)
            ?? throw new ArgumentException("no vehicle " + plate);
}
