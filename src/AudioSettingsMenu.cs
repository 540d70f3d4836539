/*
 * Builds a pause overlay with audio sliders, camera-shake options, a close button and a main-menu
 * button. Escape toggles the overlay. Opening it saves the time scale and the listener pause
 * state, then sets both to paused. Closing restores the saved values. Sliders write through
 * MusicSystem setters or PlayerPrefs. Other components can claim the Escape press before the
 * overlay opens. Settings are saved to disk on close, on disable, on application pause and when
 * returning to the main menu.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

[RequireComponent(typeof(UIDocument))]
public sealed class AudioSettingsMenu : MonoBehaviour
{
    /// <summary>
    /// Bound to Escape. It is enabled in OnEnable, unhooked and disabled in OnDisable, and disposed
    /// in OnDestroy.
    /// </summary>
    readonly InputAction toggle = new("Audio settings", binding: "<Keyboard>/escape");
    const string ShakeEnabledKey = "Minigame.CameraShakeEnabled";
    const string ShakeStrengthKey = "Minigame.CameraShakeStrength";
    VisualElement overlay;
    float previousTimeScale;
    bool previousAudioPause;
    /// <summary>
    /// Shake defaults to enabled (1) when no value is stored. Strength defaults to 0.4 and is
    /// clamped to 0..1 on every read.
    /// </summary>
    public static bool CameraShakeEnabled => PlayerPrefs.GetInt(ShakeEnabledKey, 1) != 0;
    public static float CameraShakeStrength => Mathf.Clamp01(PlayerPrefs.GetFloat(ShakeStrengthKey, 0.4f));
    public static bool IsOpen { get; private set; }
    public static event Action<bool> VisibilityChanged;
    /// <summary>
    /// A handler returns true to consume the Escape press, which stops the overlay from opening.
    /// </summary>
    public static event Func<bool> EscapeRequested;

    void OnEnable()
    {
        var root = GetComponent<UIDocument>().rootVisualElement;
        // The root ignores pointer events. Only the overlay blocks input, and it does so only
        // while it is displayed.
        root.pickingMode = PickingMode.Ignore;
        overlay = new VisualElement();
        overlay.StretchToParentSize();
        overlay.style.backgroundColor = new Color(0.03f, 0.06f, 0.1f, 0.86f);
        overlay.style.justifyContent = Justify.Center; overlay.style.alignItems = Align.Center;
        overlay.style.display = DisplayStyle.None;
        // The stylesheet is optional; without it the overlay still works, just unstyled.
        var style = Resources.Load<StyleSheet>("MainMenu"); if (style != null) overlay.styleSheets.Add(style);
        root.Add(overlay);
        var panel = new VisualElement();
        panel.style.width = Length.Percent(85); panel.style.maxWidth = 400;
        panel.style.paddingLeft = panel.style.paddingRight = 24; panel.style.paddingTop = panel.style.paddingBottom = 20;
        panel.AddToClassList("pixel-panel");
        overlay.Add(panel);
        var title = new Label("Настройки"); title.style.whiteSpace = WhiteSpace.Normal; title.style.fontSize = 24; title.style.marginBottom = 12;
        panel.Add(title);
        AddSlider(panel, "Общая", MusicSystem.MasterVolume, MusicSystem.SetMasterVolume);
        AddSlider(panel, "Музыка", MusicSystem.MusicVolume, MusicSystem.SetMusicVolume);
        AddSlider(panel, "Эффекты", MusicSystem.SfxVolume, MusicSystem.SetSfxVolume);
        AddSlider(panel, "Голос радио", MusicSystem.RadioVolume, MusicSystem.SetRadioVolume);
        var shake = new Toggle("Тряска при взрыве") { value = CameraShakeEnabled, name = "camera-shake" };
        shake.style.marginBottom = 8;
        panel.Add(shake);
        var strength = new VisualElement { name = "camera-shake-strength" };
        panel.Add(strength);
        AddSlider(strength, "Сила тряски", CameraShakeStrength, value => PlayerPrefs.SetFloat(ShakeStrengthKey, value));
        // The strength slider starts enabled or disabled to match the stored shake setting.
        strength.SetEnabled(shake.value);
        shake.RegisterValueChangedCallback(evt =>
        {
            PlayerPrefs.SetInt(ShakeEnabledKey, evt.newValue ? 1 : 0);
            strength.SetEnabled(evt.newValue);
        });
        var close = new Button(Close) { text = "Закрыть (Esc)" };
        close.AddToClassList("menu-button");
        close.RegisterCallback<PointerEnterEvent>(_ => MusicSystem.PlaySfx(SoundId.MenuHover));
        panel.Add(close);
        var mainMenu = new Button(ReturnToMainMenu) { text = "Главное меню" };
        mainMenu.AddToClassList("menu-button");
        mainMenu.RegisterCallback<PointerEnterEvent>(_ => MusicSystem.PlaySfx(SoundId.MenuHover));
        panel.Add(mainMenu);
        toggle.performed += Toggle; toggle.Enable();
    }

    /// <summary>
    /// Creates a 0..1 slider with a percentage label. The label text also serves as the element
    /// name. Every value change calls the setter and refreshes the label; for example, 0.456 shows
    /// as 46%.
    /// </summary>
    public static void AddSlider(VisualElement panel, string name, float value, Action<float> setter)
    {
        var slider = new Slider(name, 0f, 1f) { value = value, name = name };
        slider.AddToClassList("pixel-slider");
        slider.style.marginBottom = 12;
        var percentage = new Label($"{Mathf.RoundToInt(value * 100)}%");
        slider.Add(percentage);
        slider.RegisterValueChangedCallback(evt => { setter(evt.newValue); percentage.text = $"{Mathf.RoundToInt(evt.newValue * 100)}%"; });
        panel.Add(slider);
    }

    void Toggle(InputAction.CallbackContext context)
    {
        // An open overlay always closes first. Otherwise the handlers may claim the press. Failing
        // that, the overlay opens only if the game is not already frozen.
        if (IsOpen) { Close(); return; }
        if (EscapeRequested != null)
        {
            // Each handler is invoked separately. Invoking the event directly would return only
            // the last handler's result and would not stop at the first true.
            foreach (Func<bool> request in EscapeRequested.GetInvocationList())
                if (request()) return;
        }
        if (Time.timeScale > 0f) SetOpen(true);
    }

    void ReturnToMainMenu()
    {
        // Input and the overlay are disabled so nothing can be pressed during the load. Time scale
        // and listener pause are restored by SetOpen(false) in OnDisable.
        toggle.Disable();
        overlay.SetEnabled(false);
        PlayerPrefs.Save();
        MusicSystem.PlaySfx(SoundId.MenuClick);
        SceneManager.LoadSceneAsync("MainMenu");
    }

    void Close()
    {
        SetOpen(false);
        PlayerPrefs.Save();
    }

    void SetOpen(bool open)
    {
        // The display is set before the guard so a repeated call still keeps the overlay's
        // visibility in sync.
        overlay.style.display = open ? DisplayStyle.Flex : DisplayStyle.None;
        // Without this guard, opening twice would overwrite the saved time scale with 0.
        if (IsOpen == open) return;
        // For example, a time scale of 1 is saved and then set to 0; closing puts 1 back.
        if (open) { previousTimeScale = Time.timeScale; previousAudioPause = AudioListener.pause; Time.timeScale = 0f; AudioListener.pause = true; }
        else { Time.timeScale = previousTimeScale; AudioListener.pause = previousAudioPause; }
        IsOpen = open;
        VisibilityChanged?.Invoke(open);
    }

    void OnDisable()
    {
        toggle.performed -= Toggle;
        toggle.Disable();
        // SetOpen dereferences overlay, so it only runs once the overlay exists.
        if (overlay != null) SetOpen(false);
        overlay?.RemoveFromHierarchy();
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Saves when the application is paused; nothing is done on resume.
    /// </summary>
    void OnApplicationPause(bool paused) { if (paused) PlayerPrefs.Save(); }
    void OnDestroy() => toggle.Dispose();
}
