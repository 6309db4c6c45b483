using System;
using UnityEngine;
using Calritia.Sim;

namespace Calritia.Game
{
    /// <summary>
    /// Procedural sound: tiny plucked instruments synthesized as PCM once, at start. No sample assets.
    /// </summary>
    public sealed class Sound
    {
        /// <summary>
        /// Rate sets both the sample count of each buffer and the playback rate given to
        /// AudioClip.Create, so one value keeps a clip's length in seconds as asked.
        /// </summary>
        private const int Rate = 44100;

        // D minor pentatonic, from D4 up to D5
        private static readonly float[] Scale = { 293.66f, 349.23f, 392.00f, 440.00f, 523.25f, 587.33f };

        private readonly AudioSource source;
        private readonly AudioClip[] notes;
        private readonly AudioClip tick, open, fail, warn, alarm;

        private float lastPlayed;

        public float Volume { get => source.volume; set => source.volume = value; }

        public Sound(GameObject host)
        {
            source = host.AddComponent<AudioSource>();
            source.playOnAwake = false;
            notes = new AudioClip[Scale.Length];
            // Each scale note is a 0.9 s clip with decay 5.5, so it falls to about exp(-2.75),
            // roughly 6%, by 0.5 s.
            for (int i = 0; i < Scale.Length; i++) notes[i] = Pluck("note" + i, Scale[i], 0.9f, 5.5f);
            tick = Pluck("tick", 1174.66f, 0.12f, 38);
            open = Pluck("open", 783.99f, 1.2f, 3.5f);
            fail = Pluck("fail", 110, 1.8f, 2.2f);
            warn = Pluck("warn", 659.25f, 0.2f, 24);
            alarm = Pluck("alarm", 987.77f, 0.3f, 18, 1318.51f, 0.075f);
        }

        /// <summary>a string: a bright strike that rings down, optionally followed after a delay by a second note</summary>
        private static AudioClip Pluck(string name, float frequency, float seconds, float decay, float secondFrequency = 0, float delay = 0)
        {
            // The length is truncated to whole samples, for example 44100 * 0.9 = 39690 samples
            // for a note.
            var data = new float[(int)(Rate * seconds)];
            Ring(data, 0, frequency, decay);
            // The second strike starts delay seconds in and is added over the tail of the first.
            // For the alarm that is 0.075 * 44100 = 3307 samples in, and it decays at the same
            // rate.
            if (secondFrequency > 0) Ring(data, (int)(Rate * delay), secondFrequency, decay);
            var clip = AudioClip.Create(name, data.Length, 1, Rate, false);
            clip.SetData(data, 0);
            return clip;
        }

        /// <summary>ring more of a plucked string into the buffer: a fundamental with its second and third harmonics, a quick
        /// soft strike, an exponential decay and a short fade at the end of the clip</summary>
        private static void Ring(float[] data, int start, float frequency, float decay)
        {
            for (int i = start; i < data.Length; i++)
            {
                float t = (i - start) / (float)Rate;
                float wave = 2 * Mathf.PI * frequency * t;
                float body = Mathf.Sin(wave) + 0.38f * Mathf.Sin(2 * wave) + 0.16f * Mathf.Sin(3 * wave);
                float remaining = (data.Length - i) / (float)Rate;
                // A 4 ms attack softens the strike, and the last 20 ms fade to zero so the clip
                // ends without a click. The fade uses the distance to the end of the buffer, not
                // the time since this note started.
                float envelope = Mathf.Min(1, t / 0.004f) * Mathf.Exp(-decay * t) * Mathf.Min(1, remaining / 0.02f);
                // The body peaks at most 1 + 0.38 + 0.16 = 1.54, so one ring alone stays within
                // 0.77.
                data[i] += body * envelope * 0.5f;
            }
        }

        public void Warn(bool urgent) => source.PlayOneShot(urgent ? alarm : warn, urgent ? 0.34f : 0.14f);

        public void Play(SimEvent e)
        {
            switch (e.Type)
            {
                case SimEventType.Boarded:
                    // Unscaled time keeps the 70 ms spacing in real seconds, whatever the game
                    // speed or pause state.
                    if (Time.unscaledTime - lastPlayed < 0.07f) return; // a platform full of waiters is one sound, not a chord of them
                    lastPlayed = Time.unscaledTime;
                    // The modulo folds any kind value onto the six notes, so kinds 0 and 6 share a
                    // pitch.
                    source.PlayOneShot(notes[(int)e.Kind % notes.Length], 0.32f);
                    break;
                case SimEventType.DayStarted: source.PlayOneShot(tick, 0.05f); break;
                case SimEventType.StationOpened: source.PlayOneShot(open, 0.3f); break;
                case SimEventType.WeekEnded: // two notes a fifth apart
                    // These indices depend on the order of Scale, giving 523.25 Hz over 349.23 Hz.
                    source.PlayOneShot(notes[4], 0.4f);
                    source.PlayOneShot(notes[1], 0.4f);
                    break;
                case SimEventType.GameOver: source.PlayOneShot(fail, 0.6f); break;
            }
        }
    }
}
