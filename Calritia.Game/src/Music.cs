using System;
using Calritia.Sim;
using UnityEngine;

namespace Calritia.Game
{
    /// <summary>
    /// Music.
    ///
    /// A small D-minor pentatonic bell piece over a drone built at start-up,
    /// with two recorded beds (title and play) cross-faded when they are
    /// bundled.
    ///
    /// The bells grow busier with every line opened and every station on
    /// the map while the melody stays on the beat, so a calm network and a
    /// busy one are two pieces of music rather than the same one played
    /// faster.
    /// </summary>
    public sealed class Music
    {
        private const int Rate = 44100; // Hz
        private static readonly float[] Scale = { 146.83f, 174.61f, 196.00f, 220.00f, 261.63f, 293.66f, 349.23f, 392.00f, 440.00f };
        private const float Step = 60f / 144f; // beats at 144 bpm

        private readonly AudioSource drone, bells, titleBed, playBed;
        private readonly AudioClip[] notes;
        /// <summary>
        /// A fixed seed makes every run draw the same sequence of chances and steps.
        /// </summary>
        private readonly System.Random rng = new System.Random(57);
        private float volume = 1f;
        private float titleMix = 1f, awake = 1f;
        private float untilStep;
        /// <summary>
        /// The walk starts in the middle of the nine notes.
        /// </summary>
        private int step, at = 4;

        public Music(GameObject host)
        {
            drone = Source(host, Drone(), true);
            bells = Source(host, null, false);
            titleBed = Source(host, Resources.Load<AudioClip>("Music/title"), true);
            playBed = Source(host, Resources.Load<AudioClip>("Music/play"), true);
            notes = new AudioClip[Scale.Length];
            for (int i = 0; i < Scale.Length; i++) notes[i] = Bell("bell" + i, Scale[i]);
            Debug.Log("Calritia music: title bed " + Length(titleBed.clip) + ", play bed " + Length(playBed.clip));
            drone.volume = titleBed.volume = playBed.volume = 0f;
            drone.Play();
            if (titleBed.clip != null) titleBed.Play();
            if (playBed.clip != null) playBed.Play();
        }

        private static string Length(AudioClip clip)
        {
            return clip == null ? "missing" : clip.length.ToString("0.0") + "s";
        }

        private static AudioSource Source(GameObject host, AudioClip clip, bool loop)
        {
            var source = host.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.loop = loop;
            source.clip = clip;
            return source;
        }

        public float Volume
        {
            get { return volume; }
            set { volume = Mathf.Clamp01(value); }
        }

        public void Tick(float dt, GameSim sim, bool running)
        {
            bool title = sim == null;
            // dt / 1.5 makes a full cross-fade between the title and play beds take 1.5 seconds in
            // either direction.
            titleMix = Mathf.MoveTowards(titleMix, title ? 1f : 0f, dt / 1.5f);
            // When a round is not running, everything sinks to 45% at a pace of a full fade per 0.6
            // seconds and comes back at the same pace.
            awake = Mathf.MoveTowards(awake, title || running ? 1f : 0.45f, dt / 0.6f);
            bool beds = titleBed.clip != null || playBed.clip != null;
            titleBed.volume = volume * 0.5f * titleMix * awake;
            playBed.volume = volume * 0.42f * (1f - titleMix) * awake;
            // Without bundled beds the drone carries the music at 0.5 instead of sitting under
            // them at 0.16.
            drone.volume = volume * (beds ? 0.16f : 0.5f) * awake;
            bells.volume = volume;
            // The volumes above still follow the fades while paused, over or waiting on a choice;
            // only the bells stop, and the title screen always keeps them.
            if (!title && (!running || sim.GameOver || sim.Pending != null)) return;

            untilStep -= dt;
            if (untilStep > 0f) return;
            // Adding the step rather than setting it keeps the beat from drifting with frame
            // timing.
            untilStep += Step;
            // After a long frame the step counter is put back to a full step rather than left
            // behind, so a stall plays one note instead of firing a burst of catch-up steps.
            if (untilStep < 0f) untilStep = Step;
            step = (step + 1) % 16;

            // busier with the network: more lines opened, more stations,
            // more notes — never a different rhythm
            float chance = title ? 0.16f : Mathf.Min(0.5f, 0.1f + 0.03f * sim.ActiveLineCount + 0.006f * sim.Stations.Count);
            // On the bar's first step a network giving 0.3 gives 0.57; even at the 0.5 cap, 0.95
            // still leaves the odd downbeat silent.
            if (step % 8 == 0) chance *= 1.9f; // the bar turns over
            else if (step % 4 == 0) chance *= 1.3f;
            if (rng.NextDouble() > chance) return;

            // a walk up and down the scale, so the melody moves without
            // ever leaving it
            at += rng.Next(-2, 3);
            // The walk is reflected at the ends, so -1 becomes 1 and 9 becomes 7 with nine notes,
            // and the index always stays inside the table.
            if (at < 0) at = 1;
            if (at >= notes.Length) at = notes.Length - 2;
            bells.PlayOneShot(notes[at], (beds ? 0.16f : 0.22f) * (step % 8 == 0 ? 1f : 0.7f));
        }

        // a struck bell: a sine with two upper partials that die away
        // faster than the note itself
        private static AudioClip Bell(string name, float frequency)
        {
            const float length = 3.2f;
            int n = (int)(Rate * length);
            var data = new float[n];
            for (int i = 0; i < n; i++)
            {
                float t = (float)i / Rate;
                float w = 2 * Mathf.PI * frequency * t;
                float tone = Mathf.Sin(w)
                    + 0.22f * Mathf.Sin(2f * w) * Mathf.Exp(-3f * t)
                    + 0.08f * Mathf.Sin(3f * w) * Mathf.Exp(-6f * t);
                // a soft start, and a tail that fades out over the last
                // tenth of a second so no note clicks off
                float tail = (n - i) / (float)Rate;
                data[i] = tone
                    * Mathf.Min(1f, t / 0.012f)
                    * Mathf.Exp(-1.5f * t)
                    * Mathf.Min(1f, tail / 0.10f)
                    * 0.5f;
            }
            var clip = AudioClip.Create(name, n, 1, Rate, false);
            clip.SetData(data, 0);
            return clip;
        }

        // a drone of D and A in two octaves, so the music has a bottom
        private static AudioClip Drone()
        {
            int n = Rate * 12;
            var data = new float[n];
            float[] freqs = { 73.42f, 110.00f, 146.83f, 220.00f };
            float[] amps = { 0.5f, 0.34f, 0.2f, 0.07f };
            for (int i = 0; i < freqs.Length; i++)
            {
                // each voice doubled a fraction of a hertz apart, so the
                // two beat slowly rather than sit dead together
                float f1 = Mathf.Round(freqs[i] * 12f) / 12f;
                float f2 = f1 + (i + 1) / 12f;
                for (int s = 0; s < n; s++)
                {
                    float t = (float)s / Rate;
                    data[s] += amps[i] * 0.5f * (Mathf.Sin(2 * Mathf.PI * f1 * t) + Mathf.Sin(2 * Mathf.PI * f2 * t));
                }
            }
            // The four voices' amplitudes add up to 1.11, and scaling by 0.45 brings the peak to
            // about 0.5.
            for (int s = 0; s < n; s++) data[s] *= 0.45f;
            var clip = AudioClip.Create("drone", n, 1, Rate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
