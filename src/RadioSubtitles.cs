/*
 * Shows word-by-word subtitles for voice-over clips on a UI Toolkit card. Show picks a phrase
 * table by SoundId and stores the playing AudioSource. Each frame, LateUpdate reads the clip's
 * sample position and picks the latest phrase whose first word has started. It rebuilds the card's
 * labels when that phrase changes, then fades in and highlights words by their start times. The
 * card either sits inside a host element given to SetMinigameHost or SetGameOverHost, scaled down
 * to fit, or floats in the document root above a world-space radio projected through the scene
 * camera.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

[RequireComponent(typeof(UIDocument))]
public sealed class RadioSubtitles : MonoBehaviour
{
    /// <summary>
    /// Seconds into the Intro clip during which IsIntroducingGovernmentShips is true; they equal
    /// the first word starts of the fifth and sixth Intro phrases.
    /// </summary>
    private const float IntroGovernmentShipsStart = 5.8f;
    private const float IntroGovernmentShipsEnd = 8.45f;
    private const float FontSize = 12f;
    /// <summary>
    /// Fixes each row's height and also feeds the minimum top offset computed in
    /// PositionAboveRadio.
    /// </summary>
    private const float RowHeight = 19f;
    private const float CardPadding = 5f;
    private const float WordSpacing = 3f;
    private const float RevealDuration = 0.09f;
    private static readonly Color SpokenColor = new(0.94f, 0.96f, 0.92f);
    private static readonly Color CurrentColor = new(1f, 0.78f, 0.36f);

    /// <summary>
    /// Each phrase gives one start time in seconds per space-separated word, counted across line
    /// breaks, and phrases rise by first start time, which the backward search in LateUpdate relies
    /// on; the non-breaking space before the dash keeps it joined to the preceding word because
    /// BuildPhrase splits only on ' '.
    /// </summary>
    private static readonly Phrase[] Intro =
    {
        new("Смотритель, на связи штаб.", 0.00f, 0.83f, 1.04f, 1.56f),
        new("В стране эпидемия.", 2.14f, 2.38f, 2.77f),
        new("Берег кишит заражёнными.", 3.50f, 3.70f, 3.92f),
        new("Ваша задача\u00A0— провести", 4.92f, 5.10f, 5.42f),
        new("правительственные корабли\nк безопасному острову.", 5.80f, 6.65f, 6.98f, 7.04f, 7.82f),
        new("Опознаете их по синему цвету.", 8.45f, 9.01f, 9.17f, 9.31f, 9.71f),
        new("Остальных не подпускать.", 10.36f, 10.83f, 10.93f),
        new("Разрешаем разбивать их о рифы.", 11.56f, 12.09f, 12.50f, 12.68f, 12.80f),
        new("Любой ценой обеспечьте\nэвакуацию командования.", 13.72f, 13.94f, 14.15f, 14.57f, 14.94f)
    };

    private static readonly Phrase[] NewShip =
    {
        new("Внимание, в секторе\nновое судно.", 0.05f, 0.63f, 0.68f, 1.12f, 1.43f)
    };

    private static readonly Phrase[] Drop =
    {
        new("Фиксируем рост\nактивности заражённых.", 0.88f, 1.44f, 1.78f, 2.28f),
        new("Сбрасываем вам автомат.", 3.00f, 3.55f, 3.74f),
        new("Держитесь, осталось\nпять кораблей.", 4.24f, 4.98f, 5.34f, 5.58f)
    };

    private static readonly Phrase[] Final =
    {
        new("Командование доставлено.", 0.66f, 1.30f),
        new("Группа эвакуации\nскоро прибудет.", 1.94f, 2.18f, 2.82f, 3.12f)
    };

    private static readonly Phrase[] LighthouseEnergyDepleted =
    {
        new("Маяк погас.", 0.65f, 1.02f),
        new("Навигация в секторе\nпотеряна.", 2.07f, 2.39f, 2.42f, 2.68f),
        new("Корабли идут\nна рифы вслепую.", 3.22f, 3.48f, 3.78f, 3.91f, 4.18f),
        new("Миссия провалена.", 5.02f, 5.36f),
        new("За вами не прилетят.", 6.00f, 6.07f, 6.20f, 6.29f)
    };

    private static readonly Phrase[] GovernmentShipLost =
    {
        new("Правительственный\nборт потерян.", 0.80f, 1.47f, 1.70f),
        new("Миссия провалена.", 2.26f, 3.00f),
        new("За вами не прилетят.", 3.56f, 3.72f, 3.90f, 4.06f)
    };

    private static readonly Phrase[] InfectedReachedCommand =
    {
        new("Вы привели заражённых\nна остров командования.", 0.86f, 1.14f, 1.48f, 2.02f, 2.20f, 2.56f),
        new("Связь потеряна.", 3.36f, 3.82f),
        new("Миссия провалена.", 4.40f, 4.78f)
    };

    private static readonly Phrase[] CivilianShipDocked =
    {
        new("Гражданский борт\nпричалил к маяку.", 0.58f, 1.24f, 1.60f, 1.88f, 1.98f),
        new("Ждите новую орду\nзаражённых.", 2.66f, 3.04f, 3.32f, 3.58f)
    };

    private static readonly Phrase[] GovernmentShipDocked =
    {
        new("Правительственный корабль\nпричалил к маяку.", 0.70f, 1.52f, 1.90f, 2.20f, 2.28f),
        new("Экипаж заражён.", 2.92f, 3.30f),
        new("Миссия провалена.", 3.76f, 4.22f)
    };

    /// <summary>
    /// Lets the static API reach the enabled component; OnEnable sets it, and OnDisable and
    /// OnDestroy clear it only if it still points here.
    /// </summary>
    private static RadioSubtitles instance;

    [SerializeField] private Transform radio;
    [SerializeField] private Vector3 radioAnchor;
    [SerializeField] private Camera sceneCamera;

    /// <summary>
    /// Static, so a host given before the component is enabled is kept and used when OnEnable calls
    /// AttachCard.
    /// </summary>
    private static VisualElement minigameHost;

    private UIDocument document;
    private AudioSource source;
    private VisualElement card;
    private VisualElement cardHost;
    private VisualElement gameOverHost;
    private readonly List<Label> words = new();
    private Font subtitleFont;
    /// <summary>
    /// Stays null until Show maps a SoundId; phraseIndex is reset to -1 there so the first
    /// LateUpdate always rebuilds the labels.
    /// </summary>
    private Phrase[] phrases;
    private int phraseIndex;

    /// <summary>
    /// Converts timeSamples to seconds by dividing by the clip frequency: 264600 samples at 44100
    /// Hz is 6.0 s, inside 5.8 to 8.45, so this reads true while Intro plays.
    /// </summary>
    public static bool IsIntroducingGovernmentShips =>
        instance
        && instance.phrases == Intro
        && instance.source
        && instance.source.isPlaying
        && instance.source.clip
        && ((float)instance.source.timeSamples / instance.source.clip.frequency) is >= IntroGovernmentShipsStart and < IntroGovernmentShipsEnd;

    public static void SetMinigameHost(VisualElement host)
    {
        // The host is stored even with no live instance, but is attached at once only when the
        // card exists.
        minigameHost = host;
        if (instance && instance.card != null) instance.AttachCard();
    }

    public static void SetGameOverHost(VisualElement host)
    {
        // Unlike the minigame host, this one is discarded when there is no card; once set it wins
        // over the minigame host in AttachCard.
        if (!instance || instance.card == null) return;
        instance.gameOverHost = host;
        instance.AttachCard();
    }

    private void AttachCard()
    {
        // Detaches the resize callback from the previous host before switching, so old hosts stop
        // rescaling the card.
        if (cardHost != null) cardHost.UnregisterCallback<GeometryChangedEvent>(FitHostedCard);
        cardHost = gameOverHost ?? minigameHost;
        if (cardHost != null) cardHost.RegisterCallback<GeometryChangedEvent>(FitHostedCard);

        // Without any host the card goes into this document's root and is positioned over the
        // radio instead.
        var host = cardHost ?? document.rootVisualElement;
        if (card.parent != host) host.Add(card);

        // Hosted cards flow relatively with no offset; root cards are absolute and shifted by -50%
        // and -100%, so the left and top set by PositionAboveRadio mark the card's bottom centre.
        card.style.position = cardHost != null ? Position.Relative : Position.Absolute;
        card.style.left = card.style.top = StyleKeyword.Auto;
        card.style.translate = cardHost != null ? new Translate(0, 0) : new Translate(Length.Percent(-50), Length.Percent(-100));
        FitHostedCard();
    }

    private void FitHostedCard(GeometryChangedEvent evt) => FitHostedCard();

    private void FitHostedCard()
    {
        var cardWidth = card.layout.width;
        var available = cardHost?.contentRect.width ?? 0;
        // Only ever shrinks: a 300 px card in a 240 px content rect gets 0.8, a wider host keeps
        // 1, and with no host available is 0 so scale stays 1.
        var scale = cardWidth > 0 && available > 0 ? Mathf.Min(1f, available / cardWidth) : 1f;
        card.style.scale = new Scale(new Vector2(scale, scale));
    }

    public static void Show(SoundId id, AudioSource audioSource)
    {
        if (!instance || instance.card == null) return;

        // Hides first, so the old card is hidden and its source dropped even when the new id maps
        // to no phrases.
        Hide();
        instance.phrases = id switch
        {
            SoundId.Start => Intro,
            SoundId.NewSheep => NewShip,
            SoundId.Drop => Drop,
            SoundId.Final => Final,
            SoundId.LighthouseEnergyDepleted => LighthouseEnergyDepleted,
            SoundId.GovSheepDeath => GovernmentShipLost,
            SoundId.EnemySheepLive => CivilianShipDocked,
            SoundId.EnemySheepLand => InfectedReachedCommand,
            SoundId.GovSheepLighthouse => GovernmentShipDocked,
            _ => null
        };
        // Returns with source still null when there is no table, radio or camera, even for a
        // hosted card, so LateUpdate shows nothing.
        if (instance.phrases == null || !instance.radio || !instance.sceneCamera) return;

        instance.source = audioSource;
        instance.phraseIndex = -1;
    }

    public static void Hide()
    {
        if (!instance || instance.card == null) return;
        instance.card.style.display = DisplayStyle.None;
        instance.source = null;
    }

    private void OnEnable()
    {
        instance = this;
        document = GetComponent<UIDocument>();
        // A low sorting order draws this document behind documents with higher orders.
        document.sortingOrder = -100;

        var root = document.rootVisualElement;
        // The root ignores picking so pointer events pass through the full-screen overlay.
        root.pickingMode = PickingMode.Ignore;
        root.style.position = Position.Absolute;
        root.style.left = root.style.right = root.style.top = root.style.bottom = 0;

        subtitleFont = Resources.Load<Font>("PressStart2P");

        card = new VisualElement
        {
            name = "radio-word-card",
            pickingMode = PickingMode.Ignore
        };
        card.style.flexShrink = 0;
        // Rescales whenever the card's own size changes, such as after BuildPhrase adds labels.
        card.RegisterCallback<GeometryChangedEvent>(FitHostedCard);
        card.style.paddingLeft = card.style.paddingRight = 10;
        card.style.paddingTop = card.style.paddingBottom = CardPadding;
        card.style.borderBottomWidth = 1;
        card.style.borderBottomColor = new Color(.68f, .49f, .23f);
        card.style.backgroundColor = new Color(.05f, .07f, .09f, .91f);
        card.style.display = DisplayStyle.None;
        AttachCard();
    }

    private void LateUpdate()
    {
        if (!source) return;
        // At clip end the card is hidden but source is kept, so it stays hidden until the next
        // Show.
        if (!source.isPlaying)
        {
            card.style.display = DisplayStyle.None;
            return;
        }

        var elapsed = (float)source.timeSamples / source.clip.frequency;
        // Walks back from the last phrase to the first already started: at 3.0 s in Intro it stops
        // at index 1 (2.14 s), while in Drop at 0.5 s it reaches -1 and hides the card.
        var index = phrases.Length - 1;
        while (index >= 0 && elapsed < phrases[index].WordStarts[0]) index--;
        if (index < 0)
        {
            card.style.display = DisplayStyle.None;
            return;
        }

        var phrase = phrases[index];
        if (phraseIndex != index)
        {
            phraseIndex = index;
            BuildPhrase(phrase);
        }

        // Hosted cards skip world positioning; root cards show only while the radio projects onto
        // the screen.
        if (cardHost != null || PositionAboveRadio())
        {
            card.style.display = DisplayStyle.Flex;
            // Fades out over the last 0.16 s of the clip: with 0.08 s left, opacity is 0.5.
            card.style.opacity = Mathf.Clamp01((source.clip.length - elapsed) / 0.16f);
            UpdateWords(phrase, elapsed);
        }
        else card.style.display = DisplayStyle.None;
    }

    private bool PositionAboveRadio()
    {
        var world = radio.TransformPoint(radioAnchor);
        var viewport = sceneCamera.WorldToViewportPoint(world);
        var surface = document.rootVisualElement;
        var panelWidth = surface.layout.width;
        // Rejects a panel not yet laid out (the negated test also catches NaN width), a radio
        // behind the camera, or one outside the viewport.
        if (surface.panel == null || !(panelWidth > 0) || viewport.z <= 0 ||
            viewport.x < 0 || viewport.x > 1 || viewport.y < 0 || viewport.y > 1)
            return false;

        var anchor = RuntimePanelUtils.CameraTransformWorldToPanel(surface.panel, world, sceneCamera);
        // Half the card plus an 8 px margin, capped at half the panel, keeps the centred card
        // inside the panel; width is NaN before the first layout and then counts as 0.
        var halfCard = Mathf.Min((float.IsNaN(card.layout.width) ? 0 : card.layout.width / 2) + 8f, panelWidth / 2);
        card.style.left = Mathf.Clamp(anchor.x, halfCard, panelWidth - halfCard);
        var rows = card.childCount;
        // Because the card is lifted by its full height, top must cover that height: two rows give
        // 2 * 19 + 10 + 9 = 57 px.
        card.style.top = Mathf.Max(anchor.y - 8f, rows * RowHeight + CardPadding * 2 + 9f);
        return true;
    }

    private void UpdateWords(Phrase phrase, float elapsed)
    {
        // Finds the last word whose start has passed; before the second word starts, the first
        // stays current.
        var current = 0;
        while (current + 1 < words.Count && elapsed >= phrase.WordStarts[current + 1]) current++;

        for (int i = 0; i < words.Count; i++)
        {
            // Progress falls from 1 to 0 over 0.09 s after a word's start; 0.045 s in it is 0.5,
            // giving opacity 0.75 and a 1 px drop, while unstarted words stay invisible and 4 px
            // low.
            var progress = 1f - Mathf.Clamp01((elapsed - phrase.WordStarts[i]) / RevealDuration);
            var opacity = 1f - progress * progress;
            words[i].style.opacity = opacity;
            words[i].style.translate = new Translate(0, 4f * (1f - opacity));
            words[i].style.color = i == current ? CurrentColor : SpokenColor;
        }
    }

    private void BuildPhrase(Phrase phrase)
    {
        card.Clear();
        words.Clear();

        // Newlines become rows, but words stays one flat list across rows so its indices match
        // WordStarts.
        foreach (var lineText in phrase.Text.Split('\n'))
        {
            var line = new VisualElement { pickingMode = PickingMode.Ignore };
            line.style.flexDirection = FlexDirection.Row;
            line.style.justifyContent = Justify.Center;
            line.style.height = RowHeight;
            card.Add(line);

            foreach (var wordText in lineText.Split(' '))
            {
                var label = new Label(wordText) { pickingMode = PickingMode.Ignore };
                label.style.unityFontDefinition = FontDefinition.FromFont(subtitleFont);
                label.style.fontSize = FontSize;
                label.style.flexShrink = 0;
                label.style.unityTextAlign = TextAnchor.MiddleCenter;
                label.style.marginLeft = WordSpacing / 2;
                label.style.marginRight = WordSpacing / 2;
                label.style.marginTop = label.style.marginBottom = 0;
                label.style.paddingLeft = label.style.paddingRight = 0;
                label.style.paddingTop = label.style.paddingBottom = 0;
                line.Add(label);
                words.Add(label);
            }
        }
    }

    private void OnDisable()
    {
        // Removes and nulls the card, so static calls return early until OnEnable builds a new
        // one; the static minigame host is kept.
        if (cardHost != null) cardHost.UnregisterCallback<GeometryChangedEvent>(FitHostedCard);
        cardHost = null;
        gameOverHost = null;
        card?.RemoveFromHierarchy();
        card = null;
        words.Clear();
        source = null;
        if (instance == this) instance = null;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>
    /// Holds one subtitle line set and its word start times in seconds from the clip's start.
    /// </summary>
    private sealed class Phrase
    {
        public readonly string Text;
        public readonly float[] WordStarts;

        public Phrase(string text, params float[] wordStarts)
        {
            Text = text;
            WordStarts = wordStarts;
        }
    }
}
