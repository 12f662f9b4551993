// The start: does the script hook's part for NavAi and no more. It creates NavAi.Main, registers the
// GPS native that GPS.cs calls, and runs the game's frames from standard input, one line a frame of
// half a second: it sets what the line holds, advances the game time by 500 and raises Tick once.
// A line holds words such as "car=Sedans speed=15 waypoint=on turn=3 distance=600 key=K", each kept
// until changed, but the key, which is held for that line's frame alone:
//   car=<VehicleClass name>|none  the car the player sits in (a name gets into a new car)
//   speed=<m/s>                   the car's speed
//   waypoint=on|off               a waypoint set or cleared
//   turn=<code> distance=<m>      the route planner's next turn and the distance to it
//   key=<Keys name>               a key held
// Text after # is ignored. Run it in its build folder, with MONO_IOMAP=all under Mono.
using System;
using System.Globalization;
using System.Windows.Forms;
using GTA;
using GTA.Native;

static class Program
{
    static void Main()
    {
        int turn = 0;
        float distance = 0;
        Function.Natives[(Hash)0xF90125F1F79ECDF8] = arguments =>
        {
            ((OutputArgument)arguments[4]).Value = turn;
            ((OutputArgument)arguments[6]).Value = distance;
            return 1;
        };
        var script = new NavAi.Main();
        Ped player = Game.Player.Character;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Game.KeysHeld.Clear();
            foreach (string word in line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = word.Split('=');
                switch (pair[0])
                {
                    case "car":
                        player.CurrentVehicle = pair[1] == "none" ? null
                            : new Vehicle { ClassType = (VehicleClass)Enum.Parse(typeof(VehicleClass), pair[1]) };
                        break;
                    case "speed":
                        player.CurrentVehicle.Speed = float.Parse(pair[1], CultureInfo.InvariantCulture);
                        break;
                    case "waypoint":
                        World.WaypointBlip = pair[1] == "on" ? new Blip() : null;
                        break;
                    case "turn":
                        turn = int.Parse(pair[1]);
                        break;
                    case "distance":
                        distance = float.Parse(pair[1], CultureInfo.InvariantCulture);
                        break;
                    case "key":
                        Game.KeysHeld.Add((Keys)Enum.Parse(typeof(Keys), pair[1], true));
                        break;
                }
            }
            Game.GameTime += 500;
            script.DoTick();
        }
    }
}
