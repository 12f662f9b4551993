/*
 * Plays one named MP3 announcement at a time through NAudio, reading the volume from the settings
 * file on every call. Play replaces any clip still sounding by calling Stop, then opens a new
 * reader and output device and starts them. The two fields always hold the current clip. clipLock
 * keeps Play and the playback-stopped handler from freeing or replacing that clip at the same
 * moment.
 */
using NAudio.Wave;
using System;
using System.IO;

namespace NavAi
{
    public class AudioPlayer
    {
        private WaveOutEvent output;
        private AudioFileReader reader;
        private readonly object clipLock = new object();

        public void Play(string fileName)
        {
            var settings = GTA.ScriptSettings.Load("scripts\\RoutePilot.ini");
            // Volume is a 0–100 value with a default of 20; it is divided by 100 below, so 20
            // becomes a reader gain of 0.2f.
            int volume = settings.GetValue("Navigation", "Volume", 20);
            
            try
            {
                string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nav_audios", fileName + ".mp3");

                // A missing file returns before Stop, so any clip already playing keeps playing.
                if (!File.Exists(filePath))
                    return;

                lock (clipLock)
                {
                    // Replacing happens inside the lock so the handler cannot dispose the new
                    // reader and device halfway through their setup.
                    Stop();

                    reader = new AudioFileReader(filePath);
                    output = new WaveOutEvent();

                    output.Init(reader);
                    
                    float volumeMultiplier = volume / 100f;
                    reader.Volume = volumeMultiplier;

                    // The handler is attached only after Init succeeds, so a clip that fails to
                    // open never reaches OnPlaybackStopped.
                    output.PlaybackStopped += OnPlaybackStopped;
                    output.Play();
                }
            }
            catch
            {
                
            }
        }
        /// <summary>
        /// Frees the device and reader after a clip ends on its own. Runs on the audio thread; a clip
        /// that a new announcement has already replaced was freed by Stop.
        /// </summary>
        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            lock (clipLock)
            {
                if (sender != output)
                    return;

                output?.Dispose();
                reader?.Dispose();

                output = null;
                reader = null;
            }
        }


        public void Stop()
        {
            if (output != null)
            {
                // Unhooking before Stop keeps this device's stop event from reaching
                // OnPlaybackStopped after the fields have moved on to a newer clip.
                output.PlaybackStopped -= OnPlaybackStopped;
                output.Stop();
                output.Dispose();
                output = null;
            }

            if (reader != null)
            {
                reader.Dispose();
                reader = null;
            }
        }
    }
}
