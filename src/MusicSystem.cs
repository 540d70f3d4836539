/*
 * Manages music, effects, looping effects, sea ambience and a radio voice through static calls.
 * Each call goes to the most recently enabled instance. Clips and base volumes come from an
 * AudioCatalog. User volumes stored in PlayerPrefs are applied to an AudioMixer in decibels when
 * possible, and as plain source volume otherwise. A combat layer is triggered by bursts of
 * reported hits. Each LateUpdate it crossfades against the main track and ducks while the radio
 * voice plays.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public sealed class MusicSystem : MonoBehaviour
{
    /// <summary>
    /// Holds (time, target) pairs for hits inside the rolling window.
    /// </summary>
    readonly Queue<(float time, int enemy)> recentCombatHits = new(HitsToEnterCombat);
    readonly HashSet<int> combatTargets = new();
    /// <summary>
    /// combatBlend runs from 0 (main track only) to 1 (combat only).
    /// </summary>
    AudioSource combatMusic; bool combatAllowed; float combatBlend; float combatTrackVolume; float musicGain;
    float combatUntil = float.NegativeInfinity; float radioDuck = 1f;
    float trackVolume = 1f;
    const float HitWindow = 3.5f;
    const int HitsToEnterCombat = 5;
    const int TargetsToEnterCombat = 3;
    const int CrowdHitsToEnterCombat = 4;
    const int CrowdTargetsToEnterCombat = 2;
    const float CombatHold = 6f;
    const float CombatFadeIn = 1.25f;
    const float CombatFadeOut = 2.8f;
    const float RadioVoiceDuck = 0.64f;
    const float RadioDuckSpeed = 2f;
    /// <summary>
    /// Enters combat after 5 hits within 3.5 s spread over at least 3 distinct targets. With a
    /// crowd nearby, 4 hits and 2 targets are enough. During combat every hit just extends the hold
    /// to 6 s from now without being queued.
    /// </summary>
    public static void ReportCombatHit(int targetId, bool crowdNearby = false)
    {
        if (!current || !current.combatAllowed || Time.timeScale <= 0f) return;
        float now = Time.time;
        if (now < current.combatUntil) { current.combatUntil = now + CombatHold; return; }
        var hits = current.recentCombatHits;
        while (hits.Count > 0 && now - hits.Peek().time > HitWindow) hits.Dequeue();
        hits.Enqueue((now, targetId));
        int requiredHits = crowdNearby ? CrowdHitsToEnterCombat : HitsToEnterCombat;
        if (hits.Count < requiredHits) return;
        // The set of distinct targets is rebuilt from the queued hits on each check.
        var targets = current.combatTargets; targets.Clear();
        foreach (var hit in hits) targets.Add(hit.enemy);
        int requiredTargets = crowdNearby ? CrowdTargetsToEnterCombat : TargetsToEnterCombat;
        if (targets.Count < requiredTargets) return;
        // Clearing the queue means that after combat ends, a fresh burst is needed to start it
        // again.
        hits.Clear();
        current.combatUntil = now + CombatHold;
    }

    /// <summary>
    /// combatBlend is left as is, so UpdateCombatMusic fades the layer out. Combat stays disallowed
    /// until PlayMusic starts EchoesOfTime again.
    /// </summary>
    public static void EndCombatMusic()
    {
        if (!current) return;
        current.combatAllowed = false;
        current.combatUntil = float.NegativeInfinity;
        current.recentCombatHits.Clear();
    }

    void UpdateCombatMusic()
    {
        // While the listener is paused the crossfade and ducking freeze where they are.
        if (AudioListener.pause) return;
        bool combat = combatAllowed && Time.timeScale > 0f && Time.time < combatUntil;
        // The combat source is created lazily. If the catalog has no CombatMusic clip, nothing
        // happens.
        if (combat && !combatMusic && !CreateCombatSource()) return;
        if (!combat && combatBlend == 0f) return;
        if (combat && !combatMusic.isPlaying) { combatMusic.volume = 0f; combatMusic.Play(); }
        float delta = Time.unscaledDeltaTime;
        float target = combat ? 1f : 0f;
        // Uses unscaled time. A full fade in takes 1.25 s and a full fade out 2.8 s.
        combatBlend = Mathf.MoveTowards(combatBlend, target, delta / (combat ? CombatFadeIn : CombatFadeOut));
        bool radioPlaying = radioSource && radioSource.isPlaying;
        // Ducking moves 2 units per second, so going from 1 to 0.64 takes 0.18 s.
        radioDuck = Mathf.MoveTowards(radioDuck, radioPlaying ? RadioVoiceDuck : 1f, delta * RadioDuckSpeed);
        ApplyMusicMix();
        // The combat source stops only once it has fully faded out.
        if (combatBlend == 0f && combatMusic) combatMusic.Stop();
    }

    bool CreateCombatSource()
    {
        // The catalog's volume is written straight into combatTrackVolume.
        if (!music || !catalog || !catalog.TryGet(SoundId.CombatMusic, out var clip, out combatTrackVolume)) return false;
        combatMusic = gameObject.AddComponent<AudioSource>();
        combatMusic.playOnAwake = false;
        // Shares the main music's mixer group, so the music setting applies to it too.
        combatMusic.outputAudioMixerGroup = music.outputAudioMixerGroup;
        combatMusic.spatialBlend = 0f;
        combatMusic.loop = true;
        combatMusic.clip = clip;
        return true;
    }

    void ApplyMusicMix()
    {
        // Equal-power crossfade after smoothstep: main uses cosine, combat uses sine. At a blend
        // of 0.5 both are about 0.707. Ducking affects only the combat layer.
        float blend = Mathf.SmoothStep(0f, 1f, combatBlend) * Mathf.PI * 0.5f;
        if (music) music.volume = trackVolume * musicGain * Mathf.Max(0f, Mathf.Cos(blend));
        if (combatMusic) combatMusic.volume = combatTrackVolume * musicGain * Mathf.Sin(blend) * radioDuck;
    }

    /// <summary>
    /// A hard reset with no fade; the combat source stops immediately.
    /// </summary>
    void ResetCombatMusic()
    {
        combatAllowed = false;
        combatUntil = float.NegativeInfinity;
        recentCombatHits.Clear();
        combatBlend = 0f;
        radioDuck = 1f;
        if (combatMusic) combatMusic.Stop();
    }

    [SerializeField] AudioCatalog catalog;
    [SerializeField] AudioSource music, sfx;
    [SerializeField] AudioMixer mixer;
    [SerializeField] bool playSeaAmbience;
    [SerializeField] Animator radioAnimator;
    [SerializeField] AudioMixerGroup radioMixerGroup;
    AudioSource radioSource;
    float radioVolume;
    AudioSource seaAmbience;
    AudioSource loopedSfx;
    float loopedSfxVolume;
    float seaVolume;
    static readonly int IsRadioPlaying = Animator.StringToHash("IsRadioPlaying");

    /// <summary>
    /// Set on enable and cleared on disable only if it still points to this instance.
    /// </summary>
    static MusicSystem current;
    const string MasterKey = "Audio.Master", MusicKey = "Audio.Music", SfxKey = "Audio.SFX", RadioKey = "Audio.Radio";
    /// <summary>
    /// Added to the radio's decibel value before it goes to the mixer.
    /// </summary>
    const float RadioTrimDb = 14f;
    public static float MasterVolume => LoadVolume(MasterKey);
    public static float MusicVolume => LoadVolume(MusicKey);
    public static float SfxVolume => LoadVolume(SfxKey);
    public static float RadioVolume => LoadVolume(RadioKey);
    /// <summary>
    /// Each volume defaults to 1 and is clamped to 0..1.
    /// </summary>
    static float LoadVolume(string key) => Mathf.Clamp01(PlayerPrefs.GetFloat(key, 1f));

    /// <summary>
    /// Resumes the sea loop if it was created earlier.
    /// </summary>
    void OnEnable() { current = this; if (seaAmbience) seaAmbience.Play(); }

    void OnDisable()
    {
        ResetCombatMusic();
        if (seaAmbience) seaAmbience.Stop();
        if (loopedSfx) loopedSfx.Stop();
        if (radioSource) radioSource.Stop();
        RadioSubtitles.Hide();
        // Refreshes the animator so it reflects the radio having stopped.
        UpdateRadioAnimation();
        if (current == this) current = null;
    }

    void Start()
    {
        // Must run before ApplyVolumes, which multiplies by masterSourceGain.
        ApplyMasterVolume();
        ApplyVolumes();
        // Effects ignore the listener pause, so the settings overlay's hover and click sounds play
        // while it is open.
        if (sfx) sfx.ignoreListenerPause = true;
        PlayMusic(SoundId.EchoesOfTime);
        StartSeaAmbience();
    }

    void StartSeaAmbience()
    {
        // Requires the flag, a music source to borrow its mixer group from, and a catalog clip.
        // The clip's volume goes into seaVolume.
        if (!playSeaAmbience || !music || !catalog || !catalog.TryGet(SoundId.Sea, out var clip, out seaVolume)) return;
        seaAmbience = gameObject.AddComponent<AudioSource>();
        seaAmbience.playOnAwake = false;
        seaAmbience.outputAudioMixerGroup = music.outputAudioMixerGroup;
        seaAmbience.clip = clip;
        seaAmbience.loop = true;
        ApplyVolumes();
        seaAmbience.Play();
    }

    public static void PlayMusic(SoundId id, bool loop = true)
    {
        if (!current || !current.music || !current.catalog || !current.catalog.TryGet(id, out var clip, out var volume)) return;
        // Requesting the track that is already playing changes nothing and keeps the combat state.
        if (current.music.isPlaying && current.music.clip == clip) return;
        current.ResetCombatMusic();
        // Only EchoesOfTime permits the combat layer.
        current.combatAllowed = id == SoundId.EchoesOfTime;
        current.music.clip = clip;
        current.trackVolume = volume;
        current.ApplyVolumes();
        current.music.loop = loop;
        current.music.Play();
    }

    /// <summary>
    /// All callers share one looped source, so each call replaces the clip. The source is returned
    /// so the caller can stop it. Returns null when nothing can play.
    /// </summary>
    public static AudioSource PlayLoopedSfx(SoundId id)
    {
        if (!current || !current.sfx || !current.catalog || !current.catalog.TryGet(id, out var clip, out var volume)) return null;
        if (!current.loopedSfx)
        {
            current.loopedSfx = current.gameObject.AddComponent<AudioSource>();
            current.loopedSfx.playOnAwake = false; current.loopedSfx.loop = true;
            current.loopedSfx.outputAudioMixerGroup = current.sfx.outputAudioMixerGroup;
        }
        var source = current.loopedSfx; source.clip = clip; current.loopedSfxVolume = volume; current.ApplyVolumes(); source.Play();
        return source;
    }

    public static void PlaySfx(SoundId id, bool isRadio = false)
    {
        // Non-radio sounds play as one-shots on the effects source.
        if (!isRadio) { PlayTimedSfx(id); return; }
        if (current) current.PlayRadio(id);
    }

    void PlayRadio(SoundId id)
    {
        if (!sfx || !catalog || !catalog.TryGet(id, out var clip, out var volume)) return;
        if (!radioSource)
        {
            radioSource = gameObject.AddComponent<AudioSource>();
            radioSource.playOnAwake = false;
            radioSource.loop = false;
            radioSource.outputAudioMixerGroup = radioMixerGroup;
        }
        radioSource.clip = clip;
        // The voice follows the effects source's pitch.
        radioSource.pitch = sfx.pitch;
        radioVolume = volume;
        ApplyVolumes();
        radioSource.Play();
        RadioSubtitles.Show(id, radioSource);
    }

    void LateUpdate()
    {
        UpdateRadioAnimation();
        UpdateCombatMusic();
    }

    void UpdateRadioAnimation()
    {
        if (radioAnimator) radioAnimator.SetBool(IsRadioPlaying, radioSource && radioSource.isPlaying);
    }

    public static float PlayTimedSfx(SoundId id)
    {
        if (current && current.sfx && current.catalog && current.catalog.TryGet(id, out var clip, out var volume))
        {
            current.sfx.PlayOneShot(clip, volume);
            // Returns the playback length in seconds: a 2 s clip at pitch 0.5 gives 4 s. Pitch is
            // floored at 0.01 to avoid dividing by zero. Returns 0 when nothing played.
            return clip.length / Mathf.Max(0.01f, Mathf.Abs(current.sfx.pitch));
        }
        return 0f;
    }

    public static void SetMusicVolume(float volume) { PlayerPrefs.SetFloat(MusicKey, Mathf.Clamp01(volume)); if (current) current.ApplyVolumes(); }
    public static void SetSfxVolume(float volume) { PlayerPrefs.SetFloat(SfxKey, Mathf.Clamp01(volume)); if (current) current.ApplyVolumes(); }
    public static void SetRadioVolume(float volume) { PlayerPrefs.SetFloat(RadioKey, Mathf.Clamp01(volume)); if (current) current.ApplyVolumes(); }
    /// <summary>
    /// Master also recomputes masterSourceGain, which every other channel multiplies in.
    /// </summary>
    public static void SetMasterVolume(float volume) { PlayerPrefs.SetFloat(MasterKey, Mathf.Clamp01(volume)); if (current) { current.ApplyMasterVolume(); current.ApplyVolumes(); } }
    float masterSourceGain = 1f;

    void ApplyMasterVolume() => masterSourceGain = SourceGain("MasterVolume", MasterVolume);

    void ApplyVolumes()
    {
        // Music gain also drives the sea loop and the crossfade in ApplyMusicMix.
        musicGain = masterSourceGain * SourceGain("MusicVolume", MusicVolume);
        ApplyMusicMix();
        if (seaAmbience) seaAmbience.volume = seaVolume * musicGain;
        float sfxGain = masterSourceGain * SourceGain("SfxVolume", SfxVolume);
        if (sfx) sfx.volume = sfxGain;
        if (loopedSfx) loopedSfx.volume = loopedSfxVolume * sfxGain;
        float radioGain = SourceGain("RadioVolume", RadioVolume, RadioTrimDb);
        // Without a radio group the mixer is bypassed. Master 0.5 and radio 0.8 then give 0.4
        // times the clip volume.
        if (radioSource) radioSource.volume = radioVolume * (radioMixerGroup ? masterSourceGain * radioGain : MasterVolume * RadioVolume);
    }

    // Audible fallback when exposed mixer properties are missing or named differently.
    float SourceGain(string parameter, float volume, float trimDb = 0f)
    {
        // 0.5 becomes about -6 dB, or about +8 dB with the radio trim. Zero maps to -80 dB.
        float decibels = volume > 0f ? Mathf.Max(-80f, 20f * Mathf.Log10(volume) + trimDb) : -80f;
        // When the mixer accepts the parameter, the source stays at 1 and the mixer attenuates.
        // Zero volume still returns 0.
        return mixer && mixer.SetFloat(parameter, decibels) && volume > 0f ? 1f : volume;
    }
}
