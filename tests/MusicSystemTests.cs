/*
 * Drives the music system's static API in a level scene and checks tracks, effect sources, mixer
 * parameters and combat music. Source gives null when no component holds the named clip, which is
 * how tests show that combat music never started. Time moves only through Run, at 60 frames a
 * second.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class MusicSystemTests : SceneTest
{
    AudioSource Source(string clip) => level.MusicSystem.gameObject.GetComponents<AudioSource>().FirstOrDefault(s => s.clip && s.clip.name == clip);

    float Decibels(string parameter)
    {
        level.Mixer.GetFloat(parameter, out var decibels);
        return decibels;
    }

    /// <summary>A hit on each target, a tenth of a second apart.</summary>
    static void Hits(bool crowdNearby, params int[] targets)
    {
        foreach (var target in targets)
        {
            MusicSystem.ReportCombatHit(target, crowdNearby);
            // Each hit is followed by 0.1 s, so five hits span 0.4 s and end 0.1 s after the last
            // one.
            Run(0.1f);
        }
    }

    [Fact]
    public void TheFirstFramePlaysTheBackgroundTrackBesideTheSeaAndPlayMusicSwitchesTracks()
    {
        Assert.Equal("EchoesOfTime", level.Music.clip.name);
        Assert.True(level.Music.isPlaying && level.Music.loop);
        Assert.Equal(0.6f, level.Music.volume);
        Assert.True(Source("Sea").isPlaying && Source("Sea").loop);
        Run(1f);
        var position = level.Music.timeSamples;
        // Replaying the current track keeps its position, while another track restarts at sample
        // 0, here without looping.
        MusicSystem.PlayMusic(SoundId.EchoesOfTime);
        Assert.Equal(position, level.Music.timeSamples);
        MusicSystem.PlayMusic(SoundId.CreditsMusic, false);
        Assert.Equal("CreditsMusic", level.Music.clip.name);
        Assert.True(level.Music.isPlaying && !level.Music.loop);
        Assert.Equal(0, level.Music.timeSamples);
    }

    [Fact]
    public void EffectsPlayOnTheSfxSourceAtTheirCatalogVolume()
    {
        MusicSystem.PlaySfx(SoundId.MenuClick);
        level.Sfx.pitch = 0.5f;
        // This returns 2 here, with the SFX pitch halved just before, and 0 for an id the catalog
        // lacks.
        Assert.Equal(2f, MusicSystem.PlayTimedSfx(SoundId.Reload));
        var loop = MusicSystem.PlayLoopedSfx(SoundId.GeneratorCharging);
        Assert.True(loop.isPlaying && loop.loop);
        Assert.Equal(0.8f, loop.volume);
        // Looped effects reuse one source and swap its clip; they are absent from the one-shots
        // checked below.
        Assert.Same(loop, MusicSystem.PlayLoopedSfx(SoundId.FenceRattle));
        Assert.Equal("FenceRattle", loop.clip.name);
        Assert.Equal(0f, MusicSystem.PlayTimedSfx((SoundId)999));
        Assert.Null(MusicSystem.PlayLoopedSfx((SoundId)999));
        Assert.Equal(new[] { ("MenuClick", 0.8f), ("Reload", 0.8f) }, level.Sfx.oneShots.Select(s => (s.clip.name, s.volumeScale)));
    }

    [Fact]
    public void VolumesAreStoredClampedAndSetOnTheMixerWhileTheSourcesKeepTheirCatalogVolume()
    {
        Assert.Equal(1f, MusicSystem.MusicVolume);
        MusicSystem.SetMusicVolume(0.5f);
        MusicSystem.SetSfxVolume(2f);
        MusicSystem.SetRadioVolume(0.5f);
        MusicSystem.SetMasterVolume(-1f);
        Assert.Equal((0.5f, 1f, 0.5f, 0f), (MusicSystem.MusicVolume, MusicSystem.SfxVolume, MusicSystem.RadioVolume, MusicSystem.MasterVolume));
        // 20·log10(0.5) ≈ -6.02 dB, a stored 1 gives 0 dB, and 0 gives the -80 dB floor. The radio
        // parameter reads 7.98 dB for the same 0.5.
        Assert.Equal(-6.02f, Decibels("MusicVolume"), 2);
        Assert.Equal(0f, Decibels("SfxVolume"));
        Assert.Equal(7.98f, Decibels("RadioVolume"), 2);
        Assert.Equal(-80f, Decibels("MasterVolume"));
        Assert.Equal(0f, level.Music.volume);
        MusicSystem.SetMasterVolume(1f);
        Assert.Equal(0.6f, level.Music.volume);
    }

    [Fact]
    public void WithoutTheMixersParametersTheSourcesCarryTheProductOfTheVolumes()
    {
        // With no exposed parameters, the volumes land on the sources: music is 0.6×0.5×0.5 =
        // 0.15, SFX is 0.5×0.4 = 0.2, and the Drop radio message is 0.9×0.5×0.5 = 0.225.
        LevelScene.Set(level.MusicSystem, "mixer", new AudioMixer());
        MusicSystem.SetMasterVolume(0.5f);
        MusicSystem.SetMusicVolume(0.5f);
        MusicSystem.SetSfxVolume(0.4f);
        MusicSystem.SetRadioVolume(0.5f);
        MusicSystem.PlaySfx(SoundId.Drop, true);
        Assert.Equal(0.6f * 0.25f, level.Music.volume, 5);
        Assert.Equal(0.2f, level.Sfx.volume, 5);
        Assert.Equal(0.9f * 0.25f, Source("Drop").volume, 5);
        MusicSystem.SetMusicVolume(0f);
        Assert.Equal(0f, level.Music.volume);
    }

    [Fact]
    public void ABurstOfHitsBringsInCombatMusicWhichFadesOutSixSecondsAfterTheLastHit()
    {
        Hits(false, 1, 2, 3, 1, 2);
        // Counting from the last hit: at 1.35 s, combat is full at 0.6 and the background is
        // silent; at 5.95 s, it is still full; at 7.4 s, 1.4 s into the fade, it is 0.6×√½; at
        // 8.95 s, it has stopped and the background is back at 0.6.
        Run(1.25f);
        var combat = Source("CombatMusic");
        Assert.True(combat.isPlaying);
        Assert.Equal((0.6f, 0f), (combat.volume, level.Music.volume));
        Run(4.6f);
        Assert.Equal(0.6f, combat.volume);
        Run(1.45f);
        Assert.Equal(0.6f * 0.707f, combat.volume, 2);
        Run(1.55f);
        Assert.False(combat.isPlaying);
        Assert.Equal(0.6f, level.Music.volume);
    }

    [Fact]
    public void CombatNeedsFiveHitsOnThreeTargetsOrFourOnTwoInACrowdWithinTheWindow()
    {
        // Six hits on two targets without a crowd fall short. Five targets hit one second apart
        // span four seconds, which is too wide for the window.
        Hits(false, 1, 2, 1, 2, 1, 2);
        Run(4f);
        foreach (var target in new[] { 3, 4, 5, 6, 7 })
        {
            MusicSystem.ReportCombatHit(target);
            Run(1f);
        }
        Assert.Null(Source("CombatMusic"));
        Run(4f);
        Hits(true, 8, 9, 8, 9);
        Assert.True(Source("CombatMusic").isPlaying);
    }

    [Fact]
    public void HitsHoldCombatAndCountForNothingWhileTimeIsStoppedOrUnderAnotherTrack()
    {
        // Hits made while time is stopped, or while another track is playing, count for nothing.
        Time.timeScale = 0f;
        Hits(false, 1, 2, 3, 4, 5);
        Time.timeScale = 1f;
        MusicSystem.PlayMusic(SoundId.RescueApproachMusic);
        Hits(false, 1, 2, 3, 4, 5);
        Assert.Null(Source("CombatMusic"));
        MusicSystem.PlayMusic(SoundId.EchoesOfTime);
        Hits(false, 1, 2, 3, 4, 5);
        Run(5f);
        // A lone hit 5.1 s after the burst keeps combat at full volume 5.5 s later.
        MusicSystem.ReportCombatHit(6);
        Run(5.5f);
        var combat = Source("CombatMusic");
        Assert.Equal(0.6f, combat.volume);
        // After EndCombatMusic, a new burst neither restarts nor holds the track, which has
        // stopped 2.9 s later.
        MusicSystem.EndCombatMusic();
        Hits(false, 1, 2, 3, 4, 5);
        Run(2.4f);
        Assert.False(combat.isPlaying);
        Assert.Equal(0.6f, level.Music.volume);
    }

    [Fact]
    public void TheCrossfadeKeepsEqualPowerAndARadioVoiceDucksTheCombatTrack()
    {
        Hits(false, 1, 2, 3, 1, 2);
        Run(0.5f);
        var music = level.Music.volume / 0.6f;
        var combat = Source("CombatMusic").volume / 0.6f;
        Assert.InRange(combat, 0.3f, 0.9f);
        // 0.6 s after the fifth hit, the two gains, each divided by 0.6, have squares summing to
        // 1.
        Assert.Equal(1f, music * music + combat * combat, 4);
        Run(1f);
        MusicSystem.PlaySfx(SoundId.Drop, true);
        Run(0.5f);
        // A radio voice ducks combat to 64% of its 0.6.
        Assert.Equal(0.6f * 0.64f, Source("CombatMusic").volume, 4);
    }
}
