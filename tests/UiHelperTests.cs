/*
 * Tests small UI components: an icon chooser, the ActiveStateSpriteSwap toggle and its reset on
 * disable, ParamControl clicks and the product-dependent triangle. They also cover the fullscreen
 * toggle across scene loads, interactable watchers, a layout box switch and the contains check on
 * two flag enums. Objects are built inactive so fields can be set before their start-up code runs,
 * and EngineHost runs frames and sets the screen and product name. Swap, Child, TriangleStates,
 * FullscreenButtons and LoadScene hold the set-up steps shared by several tests.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class UiHelperTests : TestScene
{
    [Fact]
    public void IconEnumeratorShowsTheSpriteOfTheIndex()
    {
        GameObject go = Inactive("Icon");
        Image image = go.AddComponent<Image>();
        IconEnumerator icons = go.AddComponent<IconEnumerator>();
        Sprite[] sprites = { new Sprite(), new Sprite(), new Sprite() };
        icons.mySprites = sprites;
        go.SetActive(true);
        EngineHost.RunFrame(0.02f);

        // Index 2 is expected to put mySprites[2] on the object's Image.
        icons.ConvertEnumToValue(2);

        Assert.Same(sprites[2], image.sprite);
    }

    [Fact]
    public void ToggleSwapsTheLookAndHidingResetsIt()
    {
        GameObject go = Inactive("Button");
        // The test reads an Image and a Button on this object although it adds only the swap
        // component.
        ActiveStateSpriteSwap swap = Swap(go);
        Sprite lit = new Sprite();
        swap.SwapSprite = new Sprite();
        swap.offImageActivatedSprites = new[] { lit };
        GameObject bar = Inactive("Bar", go);
        EngineHost.SetField(swap, "go_barFill", bar);
        swap.MaxMin = new[] { Make<Text>("Max", go) };
        swap.OffImages = new[] { Make<Image>("Off1", go), Make<Image>("Off2", go) };
        // bDisableOnClick makes a click turn the button non-interactable, and bResetOnDisable
        // makes hiding undo the whole toggle.
        swap.bDisableOnClick = swap.bResetOnDisable = true;
        Button button = go.GetComponent<Button>();
        button.onClick.AddListener(swap.ActiveStateToggle);
        go.SetActive(true);
        EngineHost.Run(0.02f);

        // After one click the object's image shows SwapSprite, the bar and the MaxMin text are on,
        // and each off image shows the activated sprite.
        button.onClick.Invoke();
        Assert.Same(swap.SwapSprite, go.GetComponent<Image>().sprite);
        Assert.True(bar.activeSelf && swap.MaxMin[0].enabled && !button.interactable);
        Assert.All(swap.OffImages, i => Assert.Same(lit, i.sprite));

        // Hiding resets everything: sprites are cleared, the bar is hidden, MaxMin is off and the
        // button is interactable again.
        go.SetActive(false);
        Assert.Null(go.GetComponent<Image>().sprite);
        Assert.True(!bar.activeSelf && !swap.MaxMin[0].enabled && button.interactable);
        Assert.All(swap.OffImages, i => Assert.Null(i.sprite));
    }

    [Fact]
    public void ParamControlDrivesTheLookAndRecolourSkipsLabelLimitsUnitAndLetters()
    {
        GameObject go = Inactive("Trigger");
        go.AddComponent<ButtonRefHolder>().unity_ID = "P_trigger";
        ActiveStateSpriteSwap swap = Swap(go);
        EngineHost.SetField(swap, "b_isAlarmLimit", true);
        // Children named Label, Unit, Max, F and P must keep their colours on a click; only Value
        // takes togColor.
        Text[] kept = { Child(go, "Label", Color.red), Child(go, "Unit", Color.blue),
            Child(go, "Max", Color.black), Child(go, "F", Color.red), Child(go, "P", Color.blue) };
        Color first = new Color(0.5f, 0.5f, 0.5f);
        Text value = Child(go, "Value", first);
        swap.MaxMin = new[] { kept[2] };
        swap.togColor = Color.green;
        Button button = go.GetComponent<Button>();
        button.spriteState = new SpriteState { pressedSprite = new Sprite() };
        go.AddComponent<ParamControl>();
        go.SetActive(true);
        // Runs after ParamControl's listener: a toggle not ignored would undo each click.
        button.onClick.AddListener(swap.ActiveStateToggle);
        EngineHost.Run(0.02f);
        Color[] keptColors = kept.Select(t => t.color).ToArray();

        // The first click shows the button's pressed sprite and colours Value; the second click
        // returns Value to its first colour.
        button.onClick.Invoke();
        Assert.Same(button.spriteState.pressedSprite, go.GetComponent<Image>().sprite);
        Assert.Equal(swap.togColor, value.color);
        Assert.Equal(keptColors, kept.Select(t => t.color));

        button.onClick.Invoke();
        Assert.Equal(first, value.color);
    }

    [Fact]
    public void TriangleFollowsTheProductFamily()
    {
        // For this product the triangle is off at start, on while active and off again once
        // inactive.
        Assert.Equal(new[] { false, true, false }, TriangleStates("VentSim"));
        // The C6 family shows the triangle while inactive instead.
        Assert.Equal(new[] { true, false, true }, TriangleStates("VentSim C6"));
    }

    [Fact]
    public void FullscreenSwitchesAtStartAndOnEachClick()
    {
        // Starting windowed at 800 x 600, start-up is expected to switch to fullscreen at the last
        // listed resolution, with Enter hidden and Exit shown.
        EngineHost.SetScreen(800, 600, false);
        Resolution last = Screen.resolutions.Last();
        Button[] b = FullscreenButtons();
        Inactive("Fullscreen").AddComponent<FullscreenToggle>().gameObject.SetActive(true);

        Assert.Equal((true, last.width, last.height), (Screen.fullScreen, Screen.width, Screen.height));
        Assert.True(!b[0].gameObject.activeSelf && b[1].gameObject.activeSelf);

        // The clicks Exit, Enter, Exit go windowed, fullscreen, windowed, so Enter is shown again
        // at the end.
        b[1].onClick.Invoke();
        b[0].onClick.Invoke();
        // A listener left from the earlier binding would toggle twice here.
        b[1].onClick.Invoke();
        Assert.False(Screen.fullScreen);
        Assert.True(b[0].gameObject.activeSelf && !b[1].gameObject.activeSelf);
    }

    [Fact]
    public void FullscreenRebindsOnlyInScenesOneAndTwo()
    {
        Button[] b = FullscreenButtons();
        Inactive("Fullscreen").AddComponent<FullscreenToggle>().gameObject.SetActive(true);

        // In scene 3 the fresh buttons stay as made, both shown. In scenes 1 and 2 they are set
        // for fullscreen again.
        b = LoadScene(b, 3);
        Assert.True(b[0].gameObject.activeSelf && b[1].gameObject.activeSelf);

        foreach (int scene in new[] { 1, 2 })
        {
            b = LoadScene(b, scene);
            Assert.True(!b[0].gameObject.activeSelf && b[1].gameObject.activeSelf);
        }
    }

    [Fact]
    public void MessageSentOnlyOnAChangeOfInteractable()
    {
        GameObject go = Inactive("Sender");
        Button button = go.AddComponent<Button>();
        Receiver receiver = go.AddComponent<Receiver>();
        go.AddComponent<InteractableMessageSender>().MessageWithInteracableParam = "OnInteractable";
        go.SetActive(true);

        // No message is sent while the button stays interactable; each change sends one, first
        // false and then true.
        EngineHost.Run(0.1f);
        button.interactable = false;
        EngineHost.Run(0.1f);
        button.interactable = true;
        EngineHost.Run(0.1f);

        Assert.Equal(new[] { false, true }, receiver.received);
    }

    [Fact]
    public void SwapEnableShowsObjectsWhileNotInteractableAndLeavesWithNone()
    {
        GameObject go = Inactive("Swap"), empty = Inactive("Empty");
        GameObject[] shown = { Inactive("A"), Inactive("B") };
        go.AddComponent<InteractableSwapEnable>().myGameObjectsToActivate = shown;
        empty.AddComponent<InteractableSwapEnable>().myGameObjectsToActivate = new GameObject[0];
        Button button = go.GetComponent<Button>();
        go.SetActive(true);
        empty.SetActive(true);

        button.interactable = false;
        // Turning non-interactable shows both objects, and the component given an empty list is
        // removed from its object.
        EngineHost.Run(0.04f);
        Assert.True(shown.All(o => o.activeSelf));
        Assert.Null(empty.GetComponent<InteractableSwapEnable>());

        button.interactable = true;
        EngineHost.Run(0.02f);
        Assert.False(shown.Any(o => o.activeSelf));
    }

    [Fact]
    public void LayoutShowsOnlyTheBoxAtTheIndex()
    {
        LayoutBoxManager manager = Make<LayoutBoxManager>("Layout");
        // New GameObjects start active, so choosing index 1 must switch A and C off.
        manager.LayoutBox = new List<GameObject> { new GameObject("A"), new GameObject("B"), new GameObject("C") };

        manager.ActivateLayoutBox(1);
        // Indices outside the list, Count included, change nothing.
        manager.ActivateLayoutBox(manager.LayoutBox.Count);
        manager.ActivateLayoutBox(-1);

        Assert.Equal(new[] { "B" }, manager.LayoutBox.Where(x => x.activeSelf).Select(x => x.name));
    }

    [Fact]
    public void FlagContainsIsTrueForASharedBitOnly()
    {
        // contains is true when the two values share a bit, as with STARTED and STARTED |
        // SLEEPING.
        Assert.True(ASVStatusEvents.STARTED.contains(ASVStatusEvents.STARTED | ASVStatusEvents.SLEEPING));
        Assert.False(ASVStatusEvents.STARTED.contains(ASVStatusEvents.SLEEPING));
        Assert.True(DeviceEventEvents.CHAPTER_CHANGED.contains(DeviceEventEvents.CHAPTER_CHANGED | DeviceEventEvents.RUN_MODE_CHANGED));
        Assert.False(DeviceEventEvents.CHAPTER_CHANGED.contains(DeviceEventEvents.RUN_MODE_CHANGED));
    }

    /// <summary>
    /// Its method has the same name as the message string set on the sender and records each value
    /// it receives.
    /// </summary>
    class Receiver : MonoBehaviour
    {
        public List<bool> received = new List<bool>();
        void OnInteractable(bool value) { received.Add(value); }
    }

    /// <summary>
    /// Starts with empty MaxMin and AltMaxMin arrays; tests that need entries replace MaxMin.
    /// </summary>
    static ActiveStateSpriteSwap Swap(GameObject go)
    {
        ActiveStateSpriteSwap swap = go.AddComponent<ActiveStateSpriteSwap>();
        swap.MaxMin = new Text[0];
        swap.AltMaxMin = new TextMeshProUGUI[0];
        return swap;
    }

    /// <summary>
    /// Makes a Text child whose name and text are the same.
    /// </summary>
    static Text Child(GameObject parent, string name, Color color)
    {
        Text t = Make<Text>(name, parent);
        t.text = name;
        t.color = color;
        return t;
    }

    /// <summary>
    /// Sets the product name before ApplicationManager is created. It returns the triangle's
    /// enabled state at start, after ActiveStateSet(true) and after ActiveStateSet(false).
    /// </summary>
    static bool[] TriangleStates(string product)
    {
        EngineHost.SetProductName(product);
        Make<ApplicationManager>("App");
        GameObject go = Inactive("Control");
        ActiveStateSpriteSwap swap = Swap(go);
        swap.Tri = Make<Image>("Tri", go);
        go.SetActive(true);
        EngineHost.Run(0.02f);
        bool atStart = swap.Tri.enabled;
        swap.ActiveStateSet(true);
        bool active = swap.Tri.enabled;
        swap.ActiveStateSet(false);
        return new[] { atStart, active, swap.Tri.enabled };
    }

    /// <summary>
    /// Each button's object is tagged with its own name; index 0 is Enter and index 1 is Exit.
    /// </summary>
    static Button[] FullscreenButtons()
    {
        return new[] { "Enter", "Exit" }.Select(n => new GameObject(n) { tag = n }.AddComponent<Button>()).ToArray();
    }

    static Button[] LoadScene(Button[] old, int buildIndex)
    {
        // Destroy takes effect at the end of a frame, so a frame runs before the fresh buttons are
        // made. Those buttons exist before the scene load takes place.
        foreach (Button b in old) Object.Destroy(b.gameObject);
        EngineHost.Run(0.02f);
        Button[] fresh = FullscreenButtons();
        SceneManager.LoadScene(buildIndex);
        return fresh;
    }
}
