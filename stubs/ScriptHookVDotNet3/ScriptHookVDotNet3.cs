// A plain stand-in for the game and its .NET script hook (ScriptHookVDotNet v3), which are a host
// program and are not rebuilt here: only the members that NavAi calls. What the game owns (game time,
// the player's vehicle, the waypoint, the keys held, the natives) is set by the host program.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public int Interval { get; set; }

        /// <summary>Runs one frame of the script, as the hook does every frame.</summary>
        public void DoTick() => Tick?.Invoke(this, EventArgs.Empty);
    }

    public static class Game
    {
        public static int GameTime { get; set; }
        public static Player Player { get; } = new Player();
        public static HashSet<Keys> KeysHeld { get; } = new HashSet<Keys>();

        public static bool IsKeyPressed(Keys key) => KeysHeld.Contains(key);
    }

    public class Player
    {
        public Ped Character { get; set; } = new Ped();
    }

    public class Ped
    {
        public Vehicle CurrentVehicle { get; set; }

        public bool IsInVehicle() => CurrentVehicle != null;
    }

    public enum VehicleClass
    {
        Compacts, Sedans, SUVs, Coupes, SportsClassics, Sports, Super, Motorcycles, Cycles, Boats, Helicopters, Planes
    }

    public class Vehicle
    {
        public VehicleClass ClassType { get; set; }
        public float Speed { get; set; }
        public bool IsAircraft => ClassType == VehicleClass.Planes || ClassType == VehicleClass.Helicopters;
        public bool IsBicycle => ClassType == VehicleClass.Cycles;
        public bool IsMotorcycle => ClassType == VehicleClass.Motorcycles;
        public bool IsBoat => ClassType == VehicleClass.Boats;
    }

    public static class World
    {
        /// <summary>Null when no waypoint is set.</summary>
        public static Blip WaypointBlip { get; set; }
    }

    public class Blip
    {
        public Math.Vector3 Position { get; set; }

        public bool Exists() => World.WaypointBlip == this;
    }

    /// <summary>An INI file: [section] lines and name=value lines.</summary>
    public class ScriptSettings
    {
        private readonly string path;
        private readonly Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        private ScriptSettings(string path)
        {
            this.path = path;
        }

        public static ScriptSettings Load(string path)
        {
            var settings = new ScriptSettings(path);
            Dictionary<string, string> section = null;
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (IOException)
            {
                // A missing file gives the defaults.
                lines = new string[0];
            }
            foreach (string line in lines)
            {
                string text = line.Trim();
                int equals = text.IndexOf('=');
                if (text.StartsWith("[") && text.EndsWith("]"))
                    section = settings.Section(text.Substring(1, text.Length - 2).Trim());
                else if (section != null && equals > 0)
                    section[text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
            }
            return settings;
        }

        public T GetValue<T>(string section, string name, T defaultValue)
        {
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(sections[section][name]);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public void SetValue<T>(string section, string name, T value)
        {
            Section(section)[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void Save()
        {
            File.WriteAllLines(path, sections.SelectMany(section =>
                new[] { "[" + section.Key + "]" }.Concat(section.Value.Select(pair => pair.Key + "=" + pair.Value))));
        }

        private Dictionary<string, string> Section(string name)
        {
            if (!sections.TryGetValue(name, out var section))
                sections[name] = section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            return section;
        }
    }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;
    }
}

namespace GTA.Native
{
    public enum Hash : ulong
    {
    }

    public class InputArgument
    {
        public object Value { get; set; }

        public static implicit operator InputArgument(float value) => new InputArgument { Value = value };
        public static implicit operator InputArgument(bool value) => new InputArgument { Value = value };
    }

    /// <summary>Filled in by the native that it is handed to.</summary>
    public class OutputArgument : InputArgument, IDisposable
    {
        public T GetResult<T>() => (T)Value;

        public void Dispose()
        {
        }
    }

    public static class Function
    {
        /// <summary>The game's natives by hash; each takes the call's arguments and gives its result.</summary>
        public static Dictionary<Hash, Func<InputArgument[], object>> Natives { get; } =
            new Dictionary<Hash, Func<InputArgument[], object>>();

        /// <summary>Throws for a hash that has no native, as the game does.</summary>
        public static T Call<T>(Hash hash, params InputArgument[] arguments) => (T)Natives[hash](arguments);
    }
}

namespace GTA.UI
{
    public static class Screen
    {
        /// <summary>The console is the stand-in's screen.</summary>
        public static void ShowSubtitle(string message, int duration)
        {
            Console.WriteLine(message);
        }
    }
}
