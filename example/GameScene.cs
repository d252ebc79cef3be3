// The game's scene, built in code as Unity would load it: every component of src/ placed and
// wired, its serialized fields set while the scene is inactive, then the scene activated.
// Art is missing: tiles and objects have names, no sprites.
using System;
using System.Linq;
using System.Reflection;
using PetPumpkin.Reusables;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class GameScene
{
    /// <summary>
    /// Registers the builder as scene 0, so SceneManager.LoadScene(0) builds it again.
    /// </summary>
    public static void Register()
    {
        // Clearing first makes Build the only entry, so it sits at index 0 even when Register runs
        // more than once.
        Host.Scenes.Clear();
        Host.Scenes.Add(Build);
    }

    public static void Build()
    {
        var scene = new GameObject("Scene");
        scene.SetActive(false);
        Transform root = scene.transform;
        // Created inactive, so the level objects, the level preview and the particle system placed
        // under it stay dormant after activation and are reached only through the references
        // handed out here.
        Transform prefabs = Child("Prefabs", root, false).transform;

        TilePool tilePool = Child("TilePool", root).AddComponent<TilePool>();
        // Each public field declared exactly as Tile gets a fresh tile named after the field,
        // which is how Program.Cell maps a tile back to its character. A field declared as a
        // subclass type fails the equality test and is left unset.
        foreach (FieldInfo field in typeof(TilePool).GetFields().Where(f => f.FieldType == typeof(Tile)))
        {
            // Any field whose name starts with "button" gets a ButtonTile. A name also starting
            // with "buttonToggle" toggles doors, and the rest hold doors open; for example,
            // "buttonTogglePressed" gives DoorToggle and "button" gives DoorHoldOpen.
            Tile tile = field.Name.StartsWith("button") ? ScriptableObject.CreateInstance<ButtonTile>() : ScriptableObject.CreateInstance<Tile>();
            tile.name = field.Name;
            if (tile is ButtonTile buttonTile)
            {
                buttonTile.buttonActionType = field.Name.StartsWith("buttonToggle") ? ButtonActionType.DoorToggle : ButtonActionType.DoorHoldOpen;
            }
            field.SetValue(tilePool, tile);
        }

        Transform cameraTransform = Child("Main Camera", root).transform;
        Child("EventSystem", root).AddComponent<EventSystem>();
        Child("InputMethodController", root).AddComponent<InputMethodController>();
        Child("CoolMathIntegration", root).AddComponent<CoolMathIntegration>();
        var particlePrefab = Child("ArmParticles", prefabs).AddComponent<ParticleSystem>();
        // The spawner is given the particle system's GameObject under the inactive Prefabs, not a
        // live instance.
        Set(Child("GlobalParticleSpawner", root).AddComponent<GlobalParticleSpawner>(), "toSpawn", particlePrefab.gameObject);

        Transform audio = Child("Audio", root).transform;
        SoundEffects soundEffects = Child("SoundEffects", audio).AddComponent<SoundEffects>();
        // For each SFX name, in the order Enum.GetNames returns them (sorted by value), this
        // creates an AudioSource child named after the sound. It also sets the SoundEffects field
        // of that name plus "Source". Set returns the value it assigned, so the array fed to
        // AudioManager.sfx holds the same sources in the same order. A missing field makes Set
        // throw.
        AudioSource[] sfx = Enum.GetNames(typeof(SFX)).Select(sound => Set(soundEffects, sound + "Source", Child(sound, audio).AddComponent<AudioSource>())).ToArray();
        AudioManager audioManager = Child("AudioManager", audio).AddComponent<AudioManager>();
        Set(audioManager, "sfx", sfx);
        // Program.Screen finds this source by the name "Music" with First, so renaming it breaks
        // the printed screen.
        Set(audioManager, "musicSource", Child("Music", audio).AddComponent<AudioSource>());

        Transform canvas = Child("Canvas", root).transform;
        var curtain = Child("StageCurtain", canvas).AddComponent<StageCurtain>();
        // The black Image goes on the curtain's own object, not on a child.
        Set(curtain, "curtainImage", Image(curtain.transform, new Color(0, 0, 0)));

        // Panel creates the object inactive; HideShowRectTransform.Show activates it and scales it
        // in from zero.
        HideShowRectTransform titleScreen = Panel("TitleScreen", canvas);
        TMP_Text title = Text("Title", titleScreen.transform, "hands meet");
        GameObject credits = Text("Credits", titleScreen.transform, "a game by two hands").gameObject;
        GameObject madeFor = Text("MadeFor", titleScreen.transform, "made for the web").gameObject;
        GameObject newGameComing = Text("NewGameComing", titleScreen.transform, "a new game is coming").gameObject;
        // Starts hidden; LevelController receives it below as titleNewGameComingText.
        newGameComing.SetActive(false);
        Set(audioManager, "muteTextTitleScreen", Text("MuteTextTitleScreen", titleScreen.transform, "press M to mute"));

        HideShowRectTransform pressToContinue = Panel("PressToContinue", canvas);
        Text("PressButton", pressToContinue.transform, "press space");
        // Empty at start, so Program.Screen leaves it out until the text is filled.
        TMP_Text continueText = Text("ContinueText", pressToContinue.transform, "");
        HideShowRectTransform levelText = Panel("LevelText", canvas);
        HideShowRectTransform versionText = Panel("VersionText", canvas);
        Text("Version", versionText.transform, "v1.0");

        // Built without Panel, so unlike the other panels it starts active. HideOnAwake on a
        // separate object is given it as thingToHide.
        HideShowRectTransform successScreen = Child("SuccessScreen", canvas).AddComponent<HideShowRectTransform>();
        Text("SuccessText", successScreen.transform, "well done!");
        Set(Child("HideSuccessScreen", canvas).AddComponent<HideOnAwake>(), "thingToHide", successScreen.gameObject);

        HideShowRectTransform controlHints = Panel("ControlHints", canvas);
        ControlDisplay controlDisplay = Child("ControlDisplay", canvas).AddComponent<ControlDisplay>();
        Set(controlDisplay, "Keyboard", Text("KeyboardHints", controlHints.transform, "WASD: left hand, arrows: right hand, Z: undo, R: restart, L: levels, M: mute").gameObject);
        Set(controlDisplay, "Gamepad", Text("GamepadHints", controlHints.transform, "left stick: left hand, right stick: right hand, X: undo, Y: restart").gameObject);

        Transform checkboxes = Child("LevelCheckboxes", canvas).transform;
        LevelCheckbox[] levelCheckboxes = LevelMap.All.Select((map, i) =>
        {
            LevelCheckbox checkbox = Child(i.ToString(), checkboxes).AddComponent<LevelCheckbox>();
            // Tick must stay the checkbox's first child, because Program.Progress reads
            // GetChild(0). Its Image starts at alpha 0, which prints as an unticked box.
            var tick = Child("Tick", checkbox.transform, true, typeof(RectTransform));
            Set(checkbox, "tick", (RectTransform)tick.transform);
            Set(checkbox, "tickImage", Image(tick.transform, new Color(1, 1, 1, 0)));
            SetLevelNumberText label = Child("Label", checkbox.transform).AddComponent<SetLevelNumberText>();
            Set(label, "text", Text("Number", label.transform, ""));
            Set(label, "toGetName", checkbox.gameObject);
            return checkbox;
        }).ToArray();

        // These three exist before the pause menu because its buttons bind listeners to their
        // instance methods.
        LevelController levelController = Child("LevelController", root).AddComponent<LevelController>();
        SpeedRunner speedRunner = Child("SpeedRunner", root).AddComponent<SpeedRunner>();
        QuitGame quitGame = Child("QuitGame", root).AddComponent<QuitGame>();
        Set(speedRunner, "text", Text("SpeedRunTimer", canvas, ""));
        Set(speedRunner, "speedrunInfoText", Text("SpeedRunInfo", canvas, ""));

        // Starts inactive, so its buttons stay hidden until something activates the menu.
        GameObject pauseMenu = Child("PauseMenu", canvas, false);
        Set(pauseMenu.AddComponent<GenericPauseMenuController>(), "skipButton", Button("SkipButton", pauseMenu.transform, "Skip Level", levelController.SkipLevel));
        // Label finds the caption object named after the button plus "Label" that the Button
        // helper created. Each button name here is distinct, so the right caption is returned.
        TMP_Text controlsLabel = Label(Button("ControlsButton", pauseMenu.transform, "Hide Controls", levelController.ToggleInfoStuff));
        TMP_Text controlsLabelWebGL = Label(Button("ControlsButtonWebGL", pauseMenu.transform, "Hide Controls", levelController.ToggleInfoStuff));
        TMP_Text fullscreenLabel = Label(Button("FullscreenButton", pauseMenu.transform, "", levelController.FullscreenToggle));
        TMP_Text fullscreenLabelWebGL = Label(Button("FullscreenButtonWebGL", pauseMenu.transform, "", levelController.FullscreenToggle));
        Set(speedRunner, "toggleSpeedRunButtonText", Label(Button("SpeedrunButton", pauseMenu.transform, "", speedRunner.ToggleSpeedRunMode)));
        // Kept as a Button because the target-builds list below needs its GameObject directly,
        // while the other entries reach their button as the parent of its label.
        Button speedrunWebGL = Button("SpeedrunButtonWebGL", pauseMenu.transform, "", speedRunner.ToggleSpeedRunMode);
        Set(speedRunner, "toggleSpeedRunButtonTextWebGL", Label(speedrunWebGL));
        Button("RestartGameButton", pauseMenu.transform, "Restart Game", quitGame.RestartTheGame);
        Button quit = Button("QuitButton", pauseMenu.transform, "Quit", quitGame.QuitTheGameAlready);
        Set(audioManager, "muteText", Text("MuteText", pauseMenu.transform, "mute: M"));

        TargetBuildsManager targetBuilds = Child("TargetBuildsManager", root).AddComponent<TargetBuildsManager>();
        // The Button helper puts each caption under its button, so a label's parent is the button
        // object itself. The desktop buttons are listed for web builds and their WebGL twins for
        // the other builds.
        Set(targetBuilds, "toDeactivateForWeb", new[] { controlsLabel.transform.parent.gameObject, fullscreenLabel.transform.parent.gameObject, quit.gameObject });
        Set(targetBuilds, "toDeactivateForNonWeb", new[] { controlsLabelWebGL.transform.parent.gameObject, fullscreenLabelWebGL.transform.parent.gameObject, speedrunWebGL.gameObject });

        HideShowRectTransform levelOverviewPanel = Panel("LevelOverview", canvas);
        Set(levelOverviewPanel.gameObject.AddComponent<MoveOnAwake>(), "moveTo", new Vector3(-25, 0, 0));
        LevelOverview levelOverview = levelOverviewPanel.gameObject.AddComponent<LevelOverview>();
        IdleTweenAnimations idleTweens = levelOverviewPanel.gameObject.AddComponent<IdleTweenAnimations>();
        // Placed under the inactive Prefabs. The preview's own object becomes the button, so its
        // caption is named "LevelPreviewLabel" and becomes levelNumberText.
        LevelPreview previewPrefab = Child("LevelPreview", prefabs).AddComponent<LevelPreview>();
        Set(previewPrefab, "levelNumberText", Label(Button(previewPrefab.gameObject, "", previewPrefab.LoadLevel)));
        Set(levelOverview, "levelController", levelController);
        Set(levelOverview, "levelPreviewPrefab", previewPrefab);
        Set(levelOverview, "idleTweenAnimations", idleTweens);

        Transform levelScreen = Child("LevelScreen", root).transform;
        // Each level is built under Prefabs, so all of them start inactive.
        levelController.levels = LevelMap.All.Select(map => BuildLevel(map, prefabs, tilePool)).ToArray();

        Set(levelController, "titleScreen", titleScreen);
        Set(levelController, "successScreen", successScreen);
        // The same panel fills both successScreen and levelSuccessScreen.
        Set(levelController, "levelSuccessScreen", successScreen);
        Set(levelController, "pressButtonToContinueText", pressToContinue);
        Set(levelController, "pressButtonToContinueTextText", continueText);
        Set(levelController, "levelTextHideShow", levelText);
        Set(levelController, "levelText", Text("Level", levelText.transform, ""));
        Set(levelController, "versionStringText", versionText);
        // An empty array, not null, so code that loops over it finds nothing to do.
        Set(levelController, "controlTexts", new HideShowRectTransform[0]);
        Set(levelController, "controlTextWrapper", controlHints);
        Set(levelController, "cameraTransform", cameraTransform);
        Set(levelController, "stageCurtain", curtain);
        Set(levelController, "titleScreenTitle", title);
        Set(levelController, "fullScreenButtonText", fullscreenLabel);
        Set(levelController, "fullScreenButtonTextWebGL", fullscreenLabelWebGL);
        Set(levelController, "controlToggleButtonText", controlsLabel);
        Set(levelController, "controlToggleButtonTextWebGL", controlsLabelWebGL);
        Set(levelController, "pauseMenu", pauseMenu.GetComponent<GenericPauseMenuController>());
        Set(levelController, "titleCredits", credits);
        Set(levelController, "titleNewGameComingText", newGameComing);
        Set(levelController, "gameMadeForText", madeFor);
        Set(levelController, "gameWinAboveParticles", Child("GameWinAboveParticles", canvas).AddComponent<ParticleSystem>());
        Set(levelController, "gameWinExplosionParticles", Child("GameWinExplosionParticles", canvas).AddComponent<ParticleSystem>());
        Set(levelController, "noLengthRemainingTextColor", new Color(1, 0.3f, 0.3f));
        Set(levelController, "levelCheckboxes", levelCheckboxes);
        Set(levelController, "levelOverviewController", levelOverviewPanel);
        Set(levelController, "levelOverview", levelOverview);
        Set(levelController, "levelScreen", levelScreen);

        // Activating the root runs Awake and OnEnable on every active descendant. Objects created
        // inactive (Prefabs, the panels and the pause menu) stay inactive.
        scene.SetActive(true);
    }

    /// <summary>
    /// A level prefab: Level, ButtonListener and StepStack, the three tilemaps filled from the map,
    /// and two hands at their bases with their length labels.
    /// </summary>
    private static Level BuildLevel(LevelMap map, Transform prefabs, TilePool tilePool)
    {
        // The level object is placed under the caller's inactive Prefabs, so it stays dormant
        // until used.
        GameObject levelObject = Child(map.name, prefabs);
        Level level = levelObject.AddComponent<Level>();
        ButtonListener buttonListener = levelObject.AddComponent<ButtonListener>();
        StepStack stepStack = levelObject.AddComponent<StepStack>();
        level.levelName = map.name;
        Transform grid = Child("Grid", levelObject.transform).transform;
        level.handTilemap = Child("Hands", grid).AddComponent<Tilemap>();
        level.elementTilemap = Child("Elements", grid).AddComponent<Tilemap>();
        level.buttonTilemap = Child("Buttons", grid).AddComponent<Tilemap>();

        // A map without L or R leaves that base at (0,0,0). A second L or R overwrites the first.
        var bases = new Vector3Int[2];
        var buttons = new System.Collections.Generic.List<Vector3Int>();
        var doors = new System.Collections.Generic.List<Vector3Int>();
        // Rows run top to bottom, but tile y grows upward, so row r becomes y = rows.Length - 1 -
        // r. In "say hello" (5 rows), row 2 is "#L....R#", which puts L at (1,2) and R at (6,2).
        for (int row = 0; row < map.rows.Length; row++)
        {
            for (int x = 0; x < map.rows[row].Length; x++)
            {
                var cell = new Vector3Int(x, map.rows.Length - 1 - row, 0);
                char c = map.rows[row][x];
                (Tilemap tilemap, string tile) = c switch
                {
                    '#' => (level.elementTilemap, "wall"),
                    'B' => (level.elementTilemap, "pushable"),
                    'D' => (level.buttonTilemap, "doorClosed"),
                    'd' => (level.buttonTilemap, "doorOpen"),
                    '_' => (level.buttonTilemap, "button"),
                    't' => (level.buttonTilemap, "buttonToggle"),
                    _ => (null, null),
                };
                // Looks up the TilePool field named by the tile through reflection. '.', 'L', 'R'
                // and unknown characters give a null tilemap, so nothing is placed; the hands are
                // created separately, not as tiles.
                tilemap?.SetTile(cell, tile == null ? null : (Tile)typeof(TilePool).GetField(tile).GetValue(tilePool));
                if (c == 'D' || c == 'd')
                {
                    doors.Add(cell);
                }
                else if (c == '_' || c == 't')
                {
                    buttons.Add(cell);
                }
                else if (c == 'L' || c == 'R')
                {
                    bases[c == 'L' ? 0 : 1] = cell;
                }
            }
        }
        // Every button gets every door of the level, and each LevelButton gets its own copy of the
        // array. In "hold the door" this yields one button at (4,3) acting on the door at (5,2).
        buttonListener.levelButtons = buttons.Select(b => new LevelButton { ButtonPosition = b, ButtonActionPositions = doors.ToArray() }).ToArray();

        level.handLeft = Hand("LeftHand", true, bases[0], map.leftStart, map.leftLength, level, stepStack);
        level.handRight = Hand("RightHand", false, bases[1], map.rightStart, map.rightLength, level, stepStack);
        // Each hand is linked to the other only after both exist.
        Set(level.handLeft, "otherHand", level.handRight);
        Set(level.handRight, "otherHand", level.handLeft);

        // Optional per map; the panel starts hidden under the level object.
        if (map.infoPopup != null)
        {
            HideShowRectTransform popup = Panel("InfoPopup", levelObject.transform);
            Text("InfoText", popup.transform, map.infoPopup);
            Set(level, "infoTextPopup", popup);
        }
        return level;
    }

    private static HandMovement Hand(string name, bool isLeftHand, Vector3Int basePos, HandDirection start, int maxLength, Level level, StepStack stepStack)
    {
        // The hand object gets a SpriteRenderer together with HideSpriteOnAwake.
        GameObject handObject = Child(name, level.transform, true, typeof(SpriteRenderer));
        handObject.AddComponent<HideSpriteOnAwake>();
        // Centres the hand on its base tile, relative to the level. A base at (1,2) gives (1.5,
        // 2.5, 0).
        handObject.transform.localPosition = new Vector3(basePos.x + 0.5f, basePos.y + 0.5f, 0);
        HandMovement hand = handObject.AddComponent<HandMovement>();
        // TextPositioner and TMP_Text share this one label object, which is also the
        // textTransform.
        GameObject label = Child(name + "Length", handObject.transform, true, typeof(RectTransform));
        Set(hand, "handStartDirection", start);
        Set(hand, "level", level);
        Set(hand, "stepStack", stepStack);
        Set(hand, "textPositioner", label.AddComponent<TextPositioner>());
        Set(hand, "lengthText", label.AddComponent<TMP_Text>());
        Set(hand, "textTransform", label.transform);
        Set(hand, "maxLength", maxLength);
        Set(hand, "isLeftHand", isLeftHand);
        return hand;
    }

    #region Scene helpers
    /// <summary>
    /// The components are passed to the GameObject constructor. An inactive child stays inactive
    /// even after its parent is activated.
    /// </summary>
    private static GameObject Child(string name, Transform parent, bool active = true, params Type[] components)
    {
        var child = new GameObject(name, components);
        child.transform.parent = parent;
        child.SetActive(active);
        return child;
    }

    /// <summary>
    /// Sets a serialized field, as the scene file would.
    /// </summary>
    private static T Set<T>(Object target, string field, T value)
    {
        // Type.GetField does not return private fields declared in a base class, so the loop
        // climbs BaseType until the field is found. If no class declares the field, type becomes
        // null and the next GetField throws NullReferenceException.
        Type type = target.GetType();
        while (type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) == null)
        {
            type = type.BaseType;
        }
        type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        // Returning the value lets a created component be assigned and used in the same
        // expression.
        return value;
    }

    private static TMP_Text Text(string name, Transform parent, string text)
    {
        TMP_Text label = Child(name, parent, true, typeof(RectTransform)).AddComponent<TMP_Text>();
        label.text = text;
        return label;
    }

    private static Image Image(Transform on, Color color)
    {
        // Adds the Image to the given object itself rather than creating a child.
        Image image = on.gameObject.AddComponent<Image>();
        image.color = color;
        return image;
    }

    /// <summary>
    /// A hidden element that HideShowRectTransform shows.
    /// </summary>
    private static HideShowRectTransform Panel(string name, Transform parent)
        => Child(name, parent, false, typeof(RectTransform)).AddComponent<HideShowRectTransform>();

    private static Button Button(string name, Transform parent, string label, UnityAction onClick)
        => Button(Child(name, parent, true, typeof(RectTransform)), label, onClick);

    /// <summary>
    /// The caption is a child named after the button object plus "Label", which is the name Label
    /// and Program.Screen depend on.
    /// </summary>
    private static Button Button(GameObject on, string label, UnityAction onClick)
    {
        Button button = on.AddComponent<Button>();
        button.onClick.AddListener(onClick);
        Text(on.name + "Label", on.transform, label);
        return button;
    }

    /// <summary>
    /// Searches every object in Host.Objects and takes the first with that name. If two buttons
    /// shared a name, the first caption would be returned for both.
    /// </summary>
    private static TMP_Text Label(Button button) => Host.Objects.First(o => o.name == button.name + "Label").GetComponent<TMP_Text>();
    #endregion
}
