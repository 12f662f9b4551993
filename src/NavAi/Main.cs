/*
 * Script entry point that runs every game frame. Each tick processes the menu, then at most every
 * 500 ms checks that the player is driving a car class that gets voice guidance toward a map
 * waypoint. When every check passes, it fetches the next turn from GPS and passes it, with the
 * vehicle speed, to NavigationManager, which chooses the clip. Leaving the vehicle, turning voice
 * off, switching vehicles or losing the waypoint resets the manager, so announcements start over.
 */
using System;
using GTA;
using GTA.Native;
using GTA.UI;
using LemonUI;
using LemonUI.Menus;

namespace NavAi
{
    public class Main : Script
    {
        private readonly GPS gps = new GPS();
        private readonly NavigationManager navigationManager = new NavigationManager();
        private readonly Menu menu = new Menu();
        private int lastNavigationUpdate;
        private bool isFirstTimeInVehicle = true;
        private bool hasNavigationStarted = false;
        private Vehicle currentVehicle = null;
        private bool vehicleHasGPS = false;
        public Main()
        {
            Tick += OnTick;
            // An interval of 0 runs OnTick every frame, keeping menu input and drawing responsive;
            // navigation work is throttled separately below.
            Interval = 0;
        }

        void OnTick(object sender, EventArgs e)
        {
            menu.Process();
            
            // GameTime is in milliseconds, so navigation updates run at most twice a second.
            if (Game.GameTime - lastNavigationUpdate < 500)
                return;

            lastNavigationUpdate = Game.GameTime;

            try
            {
                Ped player = Game.Player.Character;

                if (!player.IsInVehicle())
                {
                    isFirstTimeInVehicle = true;
                    hasNavigationStarted = false;
                    currentVehicle = null;
                    vehicleHasGPS = false;
                    navigationManager.Reset();
                    return;
                }

                // The settings file is reread on each update, so a toggle saved by the menu takes
                // effect without reloading the script.
                var settings = ScriptSettings.Load("scripts\\RoutePilot.ini");
                bool voiceEnabled = settings.GetValue("Navigation", "VoiceAnnouncements", true);

                if (!voiceEnabled)
                {
                    navigationManager.Reset();
                    hasNavigationStarted = false;
                    return;
                }

                Vehicle vehicle = player.CurrentVehicle;

                // These vehicle types return without resetting any state, so guidance simply
                // pauses while the player is in them.
                if (vehicle == null ||
                    vehicle.IsAircraft ||
                    vehicle.IsBicycle ||
                    vehicle.IsMotorcycle ||
                    vehicle.IsBoat)
                {
                    return;
                }


                // A new vehicle recomputes whether it gets guidance and restarts navigation, so
                // announcement flags from the previous car do not carry over.
                if (vehicle != currentVehicle)
                {
                    currentVehicle = vehicle;
                    vehicleHasGPS = DoesVehicleHaveGPS(vehicle);
                    
                    hasNavigationStarted = false;
                    navigationManager.Reset();
                }

                if (!vehicleHasGPS)
                    return;

                if (isFirstTimeInVehicle)
                {
                    isFirstTimeInVehicle = false;
                }

                Blip waypoint = World.WaypointBlip;

                if (waypoint == null || !waypoint.Exists())
                {
                    // HasPreviousTurn is true only once Update has recorded a turn, so "arrived"
                    // plays when a waypoint disappears mid-guidance. Reset then clears it, so the
                    // clip plays once.
                    if (navigationManager.HasPreviousTurn)
                    {
                        navigationManager.PlayArrived();
                    }
                    
                    hasNavigationStarted = false;
                    navigationManager.Reset();
                    
                    return;
                }

                // "calculating" plays once per route start; the flag is cleared whenever the
                // waypoint is gone, voice is off or the vehicle changes.
                if (!hasNavigationStarted)
                {
                    hasNavigationStarted = true;
                    navigationManager.PlayCalculating();
                }
                

                NavigationInfo info = gps.GetTurn(waypoint.Position);

                if (info == null)
                    return;

                navigationManager.Update(info, vehicle.Speed);
            }
            catch (Exception ex)
            {
                // Errors are shown on screen for five seconds, and the script keeps ticking.
                Screen.ShowSubtitle(ex.ToString(), 5000);
            }
        }
        
        /// <summary>
        /// Only these six classes return true; every other class gets no guidance.
        /// </summary>
        private bool DoesVehicleHaveGPS(Vehicle vehicle)
        {
            switch (vehicle.ClassType)
            {
                case VehicleClass.Sedans:
                case VehicleClass.SUVs:
                case VehicleClass.Coupes:
                case VehicleClass.SportsClassics:
                case VehicleClass.Sports:
                case VehicleClass.Super:
                    return true;

                default:
                    return false;
            }
        }
    }
}
