/*
 * Drives the pause overlay through key presses, UI events and engine pauses, then checks its
 * display, the time scale, audio pause, saved settings and menu sounds. The overlay is reached
 * from Close, the first Button in the tree, as that button's grandparent. A save is detected by
 * deleting the prefs file before an action and checking for it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Xunit;

public class AudioSettingsMenuTests : SceneTest
{
    const string Escape = "<Keyboard>/escape";
    static readonly string SavedPrefs = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
    VisualElement Root => level.Menu.GetComponent<UIDocument>().rootVisualElement;
    Button Close => Root.Q<Button>();
    VisualElement Overlay => Close.parent.parent;

    [Fact]
    public void EscapeOpensTheOverlayAndEscapeOrTheCloseButtonClosesItRestoringWhatItFound()
    {
        var shown = new List<bool>();
        Action<bool> record = shown.Add;
        AudioSettingsMenu.VisibilityChanged += record;
        // Values other than the defaults show that closing puts back what the menu found, while
        // opening stops time and pauses audio.
        Time.timeScale = 0.5f;
        AudioListener.pause = true;
        Engine.PressKey(Escape);
        Assert.Equal((DisplayStyle.Flex, 0f, true), (Overlay.style.display.value, Time.timeScale, AudioListener.pause));
        File.Delete(SavedPrefs);
        Engine.PressKey(Escape);
        Assert.Equal((DisplayStyle.None, 0.5f, true), (Overlay.style.display.value, Time.timeScale, AudioListener.pause));
        Assert.True(File.Exists(SavedPrefs));
        Time.timeScale = 1f;
        AudioListener.pause = false;
        Engine.PressKey(Escape);
        Close.SendEvent(new ClickEvent());
        // The event is static, so the handler is removed before the asserts and cannot outlive
        // this test.
        AudioSettingsMenu.VisibilityChanged -= record;
        Assert.Equal((DisplayStyle.None, 1f, false), (Overlay.style.display.value, Time.timeScale, AudioListener.pause));
        // There are two rounds, closed once by Escape and once by the button, and each raises true
        // then false.
        Assert.Equal(new[] { true, false, true, false }, shown);
    }

    [Fact]
    public void EscapeLeavesTheMenuShutWhileTimeIsStoppedOrAHandlerTakesTheKey()
    {
        // Escape is ignored while time is stopped.
        Time.timeScale = 0f;
        Engine.PressKey(Escape);
        Time.timeScale = 1f;
        Assert.False(AudioSettingsMenu.IsOpen);
        // A handler returning true claims Escape, and the menu stays shut.
        Func<bool> takeKey = () => true;
        AudioSettingsMenu.EscapeRequested += takeKey;
        Engine.PressKey(Escape);
        AudioSettingsMenu.EscapeRequested -= takeKey;
        Assert.False(AudioSettingsMenu.IsOpen);
        Assert.Equal(DisplayStyle.None, Overlay.style.display.value);
    }

    [Fact]
    public void TheVolumeSlidersStartAtTheSavedVolumesAndSetThemAsTheyMove()
    {
        // The volume is stored before a new scene is built, so that scene's sliders must read it
        // back; the label rounds 0.456 to 46%.
        MusicSystem.SetMusicVolume(0.456f);
        var root = LevelScene.Build().Menu.GetComponent<UIDocument>().rootVisualElement;
        var music = root.Q<Slider>("Музыка");
        Assert.Equal((0.456f, "46%"), (music.value, music.Q<Label>().text));
        Assert.Equal(1f, root.Q<Slider>("Общая").value);
        music.value = 0.1f;
        root.Q<Slider>("Общая").value = 0.2f;
        root.Q<Slider>("Эффекты").value = 0.3f;
        root.Q<Slider>("Голос радио").value = 0.4f;
        Assert.Equal("10%", music.Q<Label>().text);
        Assert.Equal((0.1f, 0.2f, 0.3f, 0.4f), (MusicSystem.MusicVolume, MusicSystem.MasterVolume, MusicSystem.SfxVolume, MusicSystem.RadioVolume));
    }

    [Fact]
    public void TheCameraShakeRowFollowsTheToggleAndStoresItsSettings()
    {
        Assert.Equal((true, 0.4f), (AudioSettingsMenu.CameraShakeEnabled, AudioSettingsMenu.CameraShakeStrength));
        var strength = Root.Q<VisualElement>("camera-shake-strength");
        strength.Q<Slider>().value = 0.7f;
        Assert.Equal(0.7f, AudioSettingsMenu.CameraShakeStrength);
        Root.Q<Toggle>("camera-shake").value = false;
        Assert.False(AudioSettingsMenu.CameraShakeEnabled);
        Assert.False(strength.enabledSelf);
        // Written straight to prefs, 3 reads back as 1, so the strength property reads prefs and
        // clamps the value.
        PlayerPrefs.SetFloat("Minigame.CameraShakeStrength", 3f);
        Assert.Equal(1f, AudioSettingsMenu.CameraShakeStrength);
        // A rebuilt scene restores the off toggle and the disabled strength row.
        var root = LevelScene.Build().Menu.GetComponent<UIDocument>().rootVisualElement;
        Assert.False(root.Q<Toggle>("camera-shake").value);
        Assert.False(root.Q<VisualElement>("camera-shake-strength").enabledSelf);
    }

    [Fact]
    public void ButtonsPlayMenuSoundsAndTheMainMenuButtonLeavesTheLevel()
    {
        Engine.PressKey(Escape);
        var overlay = Overlay;
        // The main menu button is the last Button among Close's siblings.
        var mainMenu = Close.parent.Children().OfType<Button>().Last();
        Close.SendEvent(new PointerEnterEvent());
        mainMenu.SendEvent(new PointerEnterEvent());
        File.Delete(SavedPrefs);
        mainMenu.SendEvent(new ClickEvent());
        Assert.Equal(new[] { "MenuHover", "MenuHover", "MenuClick" }, level.Sfx.oneShots.Select(s => s.clip.name));
        Assert.True(File.Exists(SavedPrefs));
        // The overlay was kept from before the click, while the scene was still the level. Leaving
        // also sets time back to 1 and unpauses audio, both of which the open menu had stopped.
        Assert.False(overlay.enabledSelf);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal((1f, false), (Time.timeScale, AudioListener.pause));
    }

    [Fact]
    public void PausingTheApplicationSavesTheSettings()
    {
        File.Delete(SavedPrefs);
        // Resuming writes nothing; only a pause saves.
        Engine.PauseApplication(false);
        Assert.False(File.Exists(SavedPrefs));
        Engine.PauseApplication(true);
        Assert.True(File.Exists(SavedPrefs));
    }
}
