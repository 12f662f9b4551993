using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NavAi.Tests
{
    /// <summary>
    /// NavAi.Main run as the example host runs it: here through the stand-ins, or as the host itself under
    /// mono's trace, which shows the clips that AudioPlayer.Play is asked for.
    /// </summary>
    public class JobTests : IDisposable
    {
        private const string SettingsPath = "scripts/RoutePilot.ini";
        private static readonly Hash GpsNative = (Hash)0xF90125F1F79ECDF8;
        /// <summary>
        /// The settings file's bytes from before the test; Dispose writes them back so a test that
        /// saves settings leaves nothing for the next.
        /// </summary>
        private readonly byte[] settings;
        private readonly StringWriter screen = new StringWriter();
        /// <summary>
        /// Reassigned after rewriting the settings file, since the Main built in the constructor
        /// was made from the earlier file.
        /// </summary>
        private Main main;

        public JobTests()
        {
            // The settings path, nav_audios and Host.exe are all relative, so they resolve against
            // the build folder only after this.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            settings = File.ReadAllBytes(SettingsPath);
            Console.SetOut(screen);
            Game.GameTime = 0;
            // Each test starts with a sedan at 15 m/s and a waypoint set.
            Game.Player.Character = new Ped { CurrentVehicle = new Vehicle { ClassType = VehicleClass.Sedans, Speed = 15 } };
            World.WaypointBlip = new Blip();
            // Puts turn 3 into output argument 4 and 600 m into argument 6, the slots GPS reads,
            // and returns 1.
            Function.Natives[GpsNative] = arguments =>
            {
                ((OutputArgument)arguments[4]).Value = 3;
                ((OutputArgument)arguments[6]).Value = 600f;
                return 1;
            };
            main = new Main();
        }

        public void Dispose() => File.WriteAllBytes(SettingsPath, settings);

        /// <summary>
        /// GetField gives null for a renamed field, so a rename shows up here as a
        /// NullReferenceException.
        /// </summary>
        private NavigationManager Navigation => (NavigationManager)Field(main, "navigationManager");
        private bool MenuVisible => ((LemonUI.Menus.NativeMenu)Field(Field(main, "menu"), "menu")).Visible;

        private static object Field(object owner, string name) =>
            owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>One frame, with a key held, after the given game time.</summary>
        private void Tick(Keys key = Keys.None, int time = 500)
        {
            // Clearing first holds a key for one frame only, so a following Tick() releases it and
            // the next press counts anew.
            Game.KeysHeld.Clear();
            if (key != Keys.None)
                Game.KeysHeld.Add(key);
            // Time moves before the frame, so Tick() alone reaches 500, 1000 and so on.
            Game.GameTime += time;
            main.DoTick();
        }

        /// <summary>Runs the example host on lines split by |; gives the string argument of each traced call.</summary>
        private static string Drive(string lines, string trace = "M:NavAi.AudioPlayer:Play")
        {
            var start = new ProcessStartInfo("mono", "--trace=" + trace + " Host.exe")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process host = Process.Start(start))
            {
                // Closing input makes the host's ReadLine give null, which ends its loop and lets
                // ReadToEnd return.
                host.StandardInput.Write(lines.Replace('|', '\n'));
                host.StandardInput.Close();
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                // The greedy .* makes the capture start after the last colon and run to the
                // closing "])" at the line's end; with no matches the result is "".
                return string.Join(" ", Regex.Matches(output, @"ENTER: [\w.]+:[\w.]+ \(string\).*:(.+)\]\)$", RegexOptions.Multiline)
                    .Cast<Match>().Select(match => match.Groups[1].Value));
            }
        }

        [Fact]
        public void Start_ProcessesTheMenuEveryFrameAndNavigationEvery500Ms()
        {
            // The first frame at 500 ms runs navigation, which records a turn.
            Tick();
            Assert.True(Navigation.HasPreviousTurn);
            Game.Player.Character.CurrentVehicle = null;
            // At 999 ms, 499 after that run, the menu opens but navigation does not run, so its
            // state stays.
            Tick(Keys.K, 499);
            Assert.True(MenuVisible);
            Assert.True(Navigation.HasPreviousTurn);
            // One more millisecond makes 500 since the last run, and the missing car clears the
            // turn.
            Tick(Keys.None, 1);
            Assert.False(Navigation.HasPreviousTurn);
        }

        [Theory]
        [InlineData("J", Keys.J)]
        [InlineData("NotAKey", Keys.K)]
        public void MenuKey_FromTheSettingsTogglesTheMenuOncePerPress(string name, Keys key)
        {
            File.WriteAllText(SettingsPath, "[Navigation]\nKey=" + name + "\n");
            main = new Main();
            Tick(key);
            Assert.True(MenuVisible);
            // Held across two frames, the key toggles only once.
            Tick(key);
            Assert.True(MenuVisible);
            Tick();
            Tick(key);
            Assert.False(MenuVisible);
        }

        [Fact]
        public void VoiceAnnouncements_SavedAtOnceStopAndRestartNavigation()
        {
            // K opens the menu with the first item selected, so Enter toggles that checkbox.
            Tick(Keys.K);
            Assert.True(Navigation.HasPreviousTurn);
            Tick(Keys.Enter);
            Assert.Contains("VoiceAnnouncements=False", File.ReadAllText(SettingsPath));
            Assert.False(Navigation.HasPreviousTurn);
            Assert.False((bool)Field(main, "hasNavigationStarted"));
            // Releases Enter so the next frame's Enter is a new press.
            Tick();
            Tick(Keys.Enter);
            Assert.Contains("VoiceAnnouncements=True", File.ReadAllText(SettingsPath));
            Assert.True((bool)Field(main, "hasNavigationStarted"));
        }

        [Fact]
        public void Volume_SliderSavedAtOnce()
        {
            Tick(Keys.K);
            Tick(Keys.Down);
            // Down selects the second item, the slider; Right steps it by one, so it was at 20.
            Tick(Keys.Right);
            Assert.Contains("Volume=21", File.ReadAllText(SettingsPath));
        }

        [Fact]
        public void RouteGuidance_CalculatingThenEachCue()
        {
            // At 15 m/s, 490, 290 and 90 m each cross a threshold, 20 m is about 1.3 s away, and
            // the second 300 m adds nothing after the straight.
            Assert.Equal("calculating turn_left_500 turn_left_300 turn_left_100 turn_left straight",
                Drive("car=Sedans speed=15 waypoint=on turn=3 distance=600|distance=490|distance=290|distance=90|distance=20|turn=2 distance=400|distance=300"));
        }

        [Fact]
        public void Arrival_OnceAfterATrackedTurn()
        {
            // The empty line is a frame with nothing changed; turn 9 is never tracked, so clearing
            // that waypoint gives no arrival.
            Assert.Equal("calculating arrived calculating",
                Drive("car=Sedans waypoint=on turn=3 distance=600|waypoint=off||waypoint=on turn=9|waypoint=off"));
        }

        [Fact]
        public void Vehicles_AnotherCarRestartsAndOneWithoutGpsStaysSilent()
        {
            // The Coupes line gives no clip at all.
            Assert.Equal("calculating turn_left_500 calculating turn_left_500",
                Drive("car=Compacts speed=15 waypoint=on turn=3 distance=450|car=Sedans|car=Coupes"));
        }

        [Theory]
        [InlineData(VehicleClass.Planes)]
        [InlineData(VehicleClass.Cycles)]
        [InlineData(VehicleClass.Motorcycles)]
        [InlineData(VehicleClass.Boats)]
        public void Vehicles_IgnoredWithTheStateKept(VehicleClass ignored)
        {
            Tick();
            // The state comes from the sedan's frame; the ignored vehicle must not clear it.
            Game.Player.Character.CurrentVehicle = new Vehicle { ClassType = ignored };
            Tick();
            Assert.True(Navigation.HasPreviousTurn);
        }

        [Fact]
        public void Playback_OpensTheClipsMp3AndSkipsAMissingOne()
        {
            // Without its file, calculating is still passed to Play but no reader is opened for
            // it.
            File.Move("nav_audios/calculating.mp3", "calculating.mp3");
            try
            {
                Assert.Equal("calculating turn_left_500 " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nav_audios", "turn_left_500.mp3"),
                    Drive("car=Sedans waypoint=on turn=3 distance=450", "M:NavAi.AudioPlayer:Play,M:NAudio.Wave.AudioFileReader:.ctor"));
            }
            finally
            {
                // Put back even when the assertion fails, as later tests need the clip.
                File.Move("calculating.mp3", "nav_audios/calculating.mp3");
            }
        }

        [Fact]
        public void Playback_AnEarlierClipsEndFreesOnlyThatClip()
        {
            var player = new AudioPlayer();
            var current = new NAudio.Wave.WaveOutEvent();
            MethodInfo stopped = typeof(AudioPlayer).GetMethod("OnPlaybackStopped", BindingFlags.NonPublic | BindingFlags.Instance);
            typeof(AudioPlayer).GetField("output", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(player, current);
            // A stop from another output leaves the current one in place; only the current
            // output's stop clears it.
            stopped.Invoke(player, new object[] { new NAudio.Wave.WaveOutEvent(), new NAudio.Wave.StoppedEventArgs() });
            Assert.Same(current, Field(player, "output"));
            stopped.Invoke(player, new object[] { current, new NAudio.Wave.StoppedEventArgs() });
            Assert.Null(Field(player, "output"));
        }

        [Fact]
        public void GpsReading_FirstOutputTheTurnThirdTheDistanceNullWhenTheNativeThrows()
        {
            object[] inputs = null;
            Function.Natives[GpsNative] = arguments =>
            {
                // The first four arguments are the position's coordinates followed by false.
                inputs = arguments.Take(4).Select(argument => argument.Value).ToArray();
                ((OutputArgument)arguments[4]).Value = 4;
                ((OutputArgument)arguments[5]).Value = 7;
                ((OutputArgument)arguments[6]).Value = 120f;
                return 1;
            };
            NavigationInfo info = new GPS().GetTurn(new Vector3 { X = 1, Y = 2, Z = 3 });
            Assert.Equal(new object[] { 1f, 2f, 3f, false }, inputs);
            Assert.Equal(4, info.Turn);
            Assert.Equal(120f, info.Distance);

            Function.Natives.Remove(GpsNative);
            // With no native, Call throws on the dictionary lookup, and GetTurn gives null rather
            // than failing.
            Assert.Null(new GPS().GetTurn(new Vector3()));
            Tick();
            Assert.False(Navigation.HasPreviousTurn);
            // The frame clears the turn without any error subtitle.
            Assert.Equal("", screen.ToString());
        }

        [Fact]
        public void Errors_ShownAsSubtitleAndTheScriptKeepsRunning()
        {
            Ped player = Game.Player.Character;
            Game.Player.Character = null;
            // The null character throws inside the frame; Main shows the exception as a subtitle
            // instead of letting it escape.
            Tick();
            Assert.Contains("NullReferenceException", screen.ToString());
            Game.Player.Character = player;
            // The next frame with the character back runs normally.
            Tick();
            Assert.True(Navigation.HasPreviousTurn);
        }

        [Theory]
        // The first reading crosses each threshold it is already under, one clip a check; 1.5 s before the turn counts as at it.
        [InlineData("car=Sedans speed=15 waypoint=on turn=3 distance=250|distance=240|distance=90|speed=30 distance=40",
            "calculating turn_left_300 turn_left_100 turn_left")]
        // No 500 m clip for a u-turn; a new turn code starts its cues anew; no distance clips for the others.
        [InlineData("car=Sedans speed=15 waypoint=on turn=8 distance=450|distance=250|distance=90|distance=20|turn=4 distance=450|turn=7 distance=450|turn=1 distance=90",
            "calculating u_turn u_turn_300 u_turn_100 u_turn turn_right_500 exit_the_highway return")]
        // A straight once until the code changes; an unknown code is dropped with the state kept.
        [InlineData("car=Sedans speed=15 waypoint=on turn=2 distance=450|distance=250|distance=20|turn=5 distance=10|turn=2 distance=450|turn=3|turn=2",
            "calculating straight turn_left_500 straight")]
        public void NavigationRules(string drive, string clips)
        {
            // Each row starts its own host, so no state carries between rows.
            Assert.Equal(clips, Drive(drive));
        }
    }
}
