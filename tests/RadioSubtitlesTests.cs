/*
 * Plays radio messages through the music system and checks the radio source, the animator flag,
 * and the subtitle card's words, placement, fading, hiding and hosting. The radio source is the
 * one routed to the radio mixer group. Times count from PlaySfx.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

public class RadioSubtitlesTests : SceneTest
{
    VisualElement Card => level.Subtitles.GetComponent<UIDocument>().rootVisualElement.Q<VisualElement>("radio-word-card");
    DisplayStyle Shown => Card.style.display.value;
    AudioSource Radio => level.MusicSystem.gameObject.GetComponents<AudioSource>().First(s => s.outputAudioMixerGroup == level.RadioGroup);

    [Fact]
    public void ARadioMessagePlaysThroughTheRadioGroupWhileTheRadioIsAnimated()
    {
        MusicSystem.PlaySfx(SoundId.Final, true);
        Run(1f / 60);
        // One frame in, Final plays at 0.9 and IsRadioPlaying is set; 4.2 s later, both have
        // cleared.
        Assert.Equal(("Final", true, 0.9f), (Radio.clip.name, Radio.isPlaying, Radio.volume));
        Assert.True(level.RadioAnimator.GetBool("IsRadioPlaying"));
        Run(4.2f);
        Assert.False(Radio.isPlaying);
        Assert.False(level.RadioAnimator.GetBool("IsRadioPlaying"));
    }

    [Fact]
    public void SubtitlesShowTheStartedPhraseWordByWordAboveTheRadioAndFadeAtTheEnd()
    {
        MusicSystem.PlaySfx(SoundId.Drop, true);
        Run(0.5f);
        Assert.Equal(DisplayStyle.None, Shown);
        // The card is still hidden 0.5 s into Drop and is shown by 1.6 s.
        Run(1.1f);
        Assert.Equal(DisplayStyle.Flex, Shown);
        var rows = Card.Children().ToList();
        Assert.Equal(new[] { "Фиксируем рост", "активности заражённых." }, rows.Select(row => string.Join(" ", row.Children().Cast<Label>().Select(word => word.text))));
        var words = rows.SelectMany(row => row.Children()).ToList();
        // Words appear one at a time: two are visible and two are at opacity 0. The second word,
        // the latest shown, is coloured unlike the first.
        Assert.Equal(new[] { 1f, 1f, 0f, 0f }, words.Select(word => word.style.opacity.value));
        Assert.Equal(new Color(0.94f, 0.96f, 0.92f), words[0].style.color.value);
        Assert.Equal(new Color(1f, 0.78f, 0.36f), words[1].style.color.value);
        Assert.Equal(320f, Card.style.left.value.value, 2);
        Assert.Equal(140.82f, Card.style.top.value.value, 2);
        // At 6.5 s the card is at half opacity, and at 6.6 s it is hidden.
        Run(4.9f);
        Assert.Equal(0.5f, Card.style.opacity.value, 2);
        Run(0.1f);
        Assert.Equal(DisplayStyle.None, Shown);
    }

    [Fact]
    public void TheCardStaysInsideThePanelAndHidesOffScreenForAMessageWithoutSubtitlesOrOnHide()
    {
        MusicSystem.PlaySfx(SoundId.NewSheep, true);
        // Forcing the card's size fixes the inputs to its placement.
        Card.layout = new Rect(0, 0, 100, 40);
        level.Radio.position = new Vector3(10, 4, 10);
        Run(0.5f);
        Assert.Equal((582f, 57f), (Card.style.left.value.value, Card.style.top.value.value));
        // Radio positions that the test expects to be off screen hide the card; back in view, it
        // shows again.
        level.Radio.position = new Vector3(20, 0, 10);
        Run(0.1f);
        Assert.Equal(DisplayStyle.None, Shown);
        level.Radio.position = new Vector3(0, 0, -10);
        Run(0.1f);
        Assert.Equal(DisplayStyle.None, Shown);
        level.Radio.position = new Vector3(0, 0, 10);
        Run(0.1f);
        Assert.Equal(DisplayStyle.Flex, Shown);
        RadioSubtitles.Hide();
        Run(0.1f);
        Assert.Equal(DisplayStyle.None, Shown);
        MusicSystem.PlaySfx(SoundId.Drop, true);
        Run(1f);
        // MenuClick, a radio clip without subtitles, hides the card left by Drop.
        MusicSystem.PlaySfx(SoundId.MenuClick, true);
        Run(0.1f);
        Assert.Equal(DisplayStyle.None, Shown);
    }

    [Fact]
    public void TheGovernmentShipsAreIntroducedFrom5_8UpTo8_45SecondsOfTheStartMessage()
    {
        MusicSystem.PlaySfx(SoundId.Start, true);
        // Sampled at 5.75, 5.85, 8.40 and 8.50 s, around the 5.8–8.45 s window.
        Run(5.75f);
        Assert.False(RadioSubtitles.IsIntroducingGovernmentShips);
        Run(0.1f);
        Assert.True(RadioSubtitles.IsIntroducingGovernmentShips);
        Run(2.55f);
        Assert.True(RadioSubtitles.IsIntroducingGovernmentShips);
        Run(0.1f);
        Assert.False(RadioSubtitles.IsIntroducingGovernmentShips);
    }

    [Fact]
    public void AHostedCardSitsInTheGameOverOrElseTheMinigamePanelScaledToFit()
    {
        var minigame = new VisualElement();
        var gameOver = new VisualElement();
        try
        {
            // The host is set while the component is disabled, yet once the component is
            // re-enabled the host holds the card, positioned relatively.
            level.Subtitles.enabled = false;
            RadioSubtitles.SetMinigameHost(minigame);
            level.Subtitles.enabled = true;
            var card = minigame.Q<VisualElement>("radio-word-card");
            Assert.Equal(Position.Relative, card.style.position.value);
            card.layout = new Rect(0, 0, 300, 40);
            minigame.layout = new Rect(0, 0, 240, 100);
            // The card is fitted to the host's width: 240 / 300 = 0.8.
            Assert.Equal(0.8f, card.style.scale.value.value.x, 4);
            // A radio position that hides the free card leaves the hosted card shown.
            level.Radio.position = new Vector3(0, 0, -10);
            MusicSystem.PlaySfx(SoundId.NewSheep, true);
            Run(0.5f);
            Assert.Equal(DisplayStyle.Flex, card.style.display.value);
            RadioSubtitles.SetGameOverHost(gameOver);
            RadioSubtitles.SetMinigameHost(minigame);
            // With a game-over host set, setting the minigame host again leaves the card in the
            // game-over panel.
            Assert.Same(gameOver, card.parent);
        }
        finally
        {
            // The host is static state, so it is cleared for later scenes.
            RadioSubtitles.SetMinigameHost(null);
        }
    }
}
