// The host's part: builds the level's scene as its scene file and Unity's serializer would, then
// runs the engine's frames at 60 a second for the seconds given (5 by default), printing once a
// second what the music source plays.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UIElements;

// A non-numeric argument makes int.Parse throw. The default of 5 seconds gives 300 frames of 1/60
// s each and prints five lines.
var seconds = args.Length > 0 ? int.Parse(args[0]) : 5;
var level = LevelScene.Build();
for (var frame = 1; frame <= seconds * 60; frame++)
{
    // Each call advances the playing sources by 1/60 s, then sends Start to behaviours not yet
    // started and LateUpdate to enabled ones, so Start runs in the first frame and not during
    // Build.
    Engine.Frame(1f / 60);
    // Every 60th frame is one simulated second, and frame / 60 is that whole second. A source with
    // no clip prints "nothing".
    if (frame % 60 == 0)
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} s: {1} at volume {2:0.00}", frame / 60, level.Music.clip?.name ?? "nothing", level.Music.volume));
}

/// <summary>What the level's scene holds.</summary>
public sealed class Level
{
    public AudioCatalog Catalog;
    public MusicSystem MusicSystem;
    public AudioSource Music, Sfx;
    public AudioMixer Mixer;
    public AudioMixerGroup RadioGroup;
    public Animator RadioAnimator;
    public Transform Radio;
    public RadioSubtitles Subtitles;
    public AudioSettingsMenu Menu;
}

public static class LevelScene
{
    /// <summary>The radio messages with subtitles, by the start of their last subtitle word.</summary>
    static readonly Dictionary<SoundId, float> LastWords = new()
    {
        [SoundId.Start] = 14.94f, [SoundId.NewSheep] = 1.43f, [SoundId.Drop] = 5.58f, [SoundId.Final] = 3.12f,
        [SoundId.LighthouseEnergyDepleted] = 6.29f, [SoundId.GovSheepDeath] = 4.06f, [SoundId.EnemySheepLive] = 3.58f,
        [SoundId.EnemySheepLand] = 4.78f, [SoundId.GovSheepLighthouse] = 4.22f
    };

    public static Level Build()
    {
        var level = new Level();
        // Everything is created inside the load callback: while loading, AddComponent sends no
        // OnEnable, so all the serialized fields below are set before LoadScene enables the
        // behaviours once the callback returns. Built outside it, OnEnable would run before those
        // fields were assigned.
        Engine.LoadScene("Level", () =>
        {
            level.Catalog = ScriptableObject.CreateInstance<AudioCatalog>();
            // BackgroundMusic is another name of EchoesOfTime.
            var ids = Enum.GetNames<SoundId>().Where(name => name != nameof(SoundId.BackgroundMusic)).Select(Enum.Parse<SoundId>).ToArray();
            // Entry is a non-public nested type of AudioCatalog, so the entries are created and
            // filled through reflection. Array.CreateInstance gives a typed Entry array that the
            // catalog's field can hold.
            var entryType = typeof(AudioCatalog).GetNestedType("Entry", BindingFlags.NonPublic);
            var entries = Array.CreateInstance(entryType, ids.Length);
            for (var i = 0; i < ids.Length; i++)
            {
                var id = ids[i];
                // Music means EchoesOfTime, Sea, or any id whose name ends in "Music".
                var music = id is SoundId.EchoesOfTime or SoundId.Sea || id.ToString().EndsWith("Music");
                var entry = Activator.CreateInstance(entryType);
                Set(entry, "id", id);
                // Music clips last 60 s. A subtitled message lasts from its start until 1 s after
                // its last word begins; Start, for example, lasts 14.94 + 1 = 15.94 s. Every other
                // sound lasts 1 s.
                Set(entry, "clip", Clip(id.ToString(), music ? 60f : LastWords.TryGetValue(id, out var last) ? last + 1f : 1f));
                // The volume is 0.6 for music, 0.9 for subtitled messages and 0.8 for everything
                // else.
                Set(entry, "volume", music ? 0.6f : LastWords.ContainsKey(id) ? 0.9f : 0.8f);
                if (id == SoundId.ZombieDeath)
                {
                    Set(entry, "variants", new[] { Clip("ZombieDeath2", 1f), Clip("ZombieDeath3", 1f) });
                    Set(entry, "variantVolumes", new[] { 0.5f });
                }
                entries.SetValue(entry, i);
            }
            // The whole array is assigned once, after every entry is filled.
            Set(level.Catalog, "entries", entries);

            var radio = new GameObject("Radio");
            // The camera stays at the origin, since a new Transform's position is zero, so the
            // radio is 10 units in front of it.
            radio.transform.position = new Vector3(0, 0, 10);
            level.Radio = radio.transform;
            level.RadioAnimator = radio.AddComponent<Animator>();
            var camera = new GameObject("Camera").AddComponent<Camera>();

            var audio = new GameObject("MusicSystem");
            level.Music = audio.AddComponent<AudioSource>();
            level.Sfx = audio.AddComponent<AudioSource>();
            // Only these four names are exposed. SetFloat on any other name returns false and
            // stores nothing.
            level.Mixer = new AudioMixer("MasterVolume", "MusicVolume", "SfxVolume", "RadioVolume");
            level.RadioGroup = new AudioMixerGroup();
            level.MusicSystem = audio.AddComponent<MusicSystem>();
            Set(level.MusicSystem, "catalog", level.Catalog);
            Set(level.MusicSystem, "music", level.Music);
            Set(level.MusicSystem, "sfx", level.Sfx);
            Set(level.MusicSystem, "mixer", level.Mixer);
            Set(level.MusicSystem, "playSeaAmbience", true);
            Set(level.MusicSystem, "radioAnimator", level.RadioAnimator);
            Set(level.MusicSystem, "radioMixerGroup", level.RadioGroup);

            level.Subtitles = new GameObject("RadioSubtitles").AddComponent<RadioSubtitles>();
            Set(level.Subtitles, "radio", level.Radio);
            // The anchor puts the subtitle point at world (0, 1, 10). Through the 60° camera and
            // the 640 by 360 panel, that point maps to x 320 and about y 149: halfHeight = 10·tan
            // 30° ≈ 5.77, so viewport y ≈ 0.587 and (1 − 0.587)·360 ≈ 149.
            Set(level.Subtitles, "radioAnchor", new Vector3(0, 1, 0));
            Set(level.Subtitles, "sceneCamera", camera);
            level.Menu = new GameObject("AudioSettingsMenu").AddComponent<AudioSettingsMenu>();
        });
        // The layout engine's first pass.
        level.Subtitles.GetComponent<UIDocument>().rootVisualElement.layout = new Rect(0, 0, 640, 360);
        // Both roots get their size only after LoadScene has enabled the behaviours, so any
        // GeometryChangedEvent callback already registered on a root runs now. Until then, each
        // root's layout is NaN.
        level.Menu.GetComponent<UIDocument>().rootVisualElement.layout = new Rect(0, 0, 640, 360);
        return level;
    }

    /// <summary>
    /// The clip is mono at 44100 samples a second, and the sample count is truncated. One second
    /// gives 44100 samples, and length reads back as samples / 44100.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    /// <summary>Sets a serialized field by its name, as Unity's serializer does.</summary>
    public static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
}
