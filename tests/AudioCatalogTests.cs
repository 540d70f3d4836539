/*
 * Checks catalog lookups. An unknown id returns false with a null clip. Across 300 draws,
 * ZombieDeath must reach all three clips, each at its own volume, and never give the same clip
 * twice in a row.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AudioCatalogTests : SceneTest
{
    [Fact]
    public void ZombieDeathDrawsItsClipAndBothVariantsNeverTheSameTwiceInARow()
    {
        Assert.False(level.Catalog.TryGet((SoundId)999, out var none, out _));
        Assert.Null(none);
        var volumes = new Dictionary<string, float>();
        AudioClip previous = null;
        for (var draw = 0; draw < 300; draw++)
        {
            Assert.True(level.Catalog.TryGet(SoundId.ZombieDeath, out var clip, out var volume));
            Assert.NotSame(previous, clip);
            volumes[clip.name] = volume;
            previous = clip;
        }
        Assert.Equal(new Dictionary<string, float> { ["ZombieDeath"] = 0.8f, ["ZombieDeath2"] = 0.5f, ["ZombieDeath3"] = 0.8f }, volumes);
    }
}
