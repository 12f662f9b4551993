/*
 * Builds a LemonUI menu with a voice toggle and a volume slider, both initialised from the
 * settings file and saved back to it whenever they change. Main calls Process every frame: it
 * toggles visibility on the configured key and lets the pool draw the menu and handle its input.
 * Main and AudioPlayer reread the same file, so changes apply on their next read.
 */
using System;
using GTA;
using LemonUI;
using LemonUI.Menus;
using System.Windows.Forms;

namespace NavAi
{
    public class Menu
    {
        private readonly ObjectPool pool = new ObjectPool();
        private readonly NativeMenu menu;
        private bool isPressed;
        private NativeCheckboxItem voiceAnnouncements;
        private ScriptSettings settings;
        private NativeSliderItem volumeSlider;
        private Keys menuKey;

        public Menu()
        {
            settings = ScriptSettings.Load("scripts\\RoutePilot.ini");
            string key = settings.GetValue("Navigation", "Key", "K");

            // Parsing ignores case; an unrecognised key name falls back to K.
            if (!Enum.TryParse(key, true, out menuKey))
            {
                menuKey = Keys.K;
            }
            
            menu = new NativeMenu("RoutePilot", "GPS Assistant");
            
            bool voiceEnabled = settings.GetValue("Navigation", "VoiceAnnouncements", true);
            int volumeValue = settings.GetValue("Navigation", "Volume", 20);

            voiceAnnouncements = new NativeCheckboxItem("Voice Announcements", voiceEnabled);
            // The slider's maximum of 100 matches AudioPlayer dividing the stored value by 100.
            volumeSlider = new NativeSliderItem("Volume", 100, volumeValue);

            menu.Add(voiceAnnouncements);
            menu.Add(volumeSlider);
            
            voiceAnnouncements.CheckboxChanged += OnVoiceChanged;
            volumeSlider.ValueChanged += OnVolumeChanged;

            pool.Add(menu);
        }

        public void Process()
        {
            // isPressed turns a held key into a single toggle: the menu flips once per press and
            // can flip again only after the key is released.
            if (Game.IsKeyPressed(menuKey))
            {
                if (!isPressed)
                {
                    menu.Visible = !menu.Visible;
                    isPressed = true;
                }
            }
            else
            {
                isPressed = false;
            }

            pool.Process();
        }

        private void OnVoiceChanged(object sender, EventArgs e)
        {
            // Each change is written to disk at once, so Main sees the new voice setting on its
            // next 500 ms update.
            settings.SetValue("Navigation", "VoiceAnnouncements", voiceAnnouncements.Checked);
            settings.Save();
        }
        
        private void OnVolumeChanged(object sender, EventArgs e)
        {
            settings.SetValue("Navigation", "Volume", volumeSlider.Value);
            settings.Save();
        }
    }
}
