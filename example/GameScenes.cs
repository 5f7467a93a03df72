/*
 * Builds every scene in code. Register gives Engine one builder per scene name. BuildMainMenu
 * creates the menu managers, the fader and the menu canvas. BuildLevel lays the floor, then builds
 * the player, managers, HUD and course, and wires each component's fields to the objects made
 * alongside it. The helpers at the end create objects, silent clips, 1x1 sprites and dialogue
 * data. Level1 and Level2 share one layout; they differ only in the number shown on completion and
 * in the unlock flag passed to the player.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part that Unity's scene files would hold: the MainMenu, Level1 and Level2 scenes, built in code
/// with the game's scripts and their fields set as a scene would set them. Art and sounds are blank
/// placeholders. The course runs along +Z from the spawn; README.md maps it.
/// </summary>
public static class GameScenes
{
    /// <summary>
    /// Layer index for hackable devices: HackDevice puts devices on it and HackMask turns it into
    /// the mask bit 1 &lt;&lt; 8 = 256, so both depend on this one constant.
    /// </summary>
    public const int HackLayer = 8;

    /// <summary>
    /// Program.Main calls this before Engine.LoadScene("MainMenu"), so names passed to LoadScene
    /// must match these keys; the lambdas bind each level's number and unlock flag.
    /// </summary>
    public static void Register()
    {
        Engine.AddScene("MainMenu", BuildMainMenu);
        Engine.AddScene("Level1", () => BuildLevel(1, false));
        Engine.AddScene("Level2", () => BuildLevel(2, true));
    }

    // ---------- MainMenu ----------

    static void BuildMainMenu()
    {
        Obj("LevelManager").AddComponent<LevelManager>();

        var bgm = Obj("BGMManager").AddComponent<BGMManager>();
        bgm.menuBgmClip = Clip("MenuTheme", 20f);
        bgm.gameBgmClip = Clip("GameTheme", 30f);

        Obj("GameTimer").AddComponent<GameTimer>();

        // fadeGroup is added before ScreenFader, so even if Awake runs before canvasGroup is
        // assigned, its GetComponentInChildren lookup, which includes the object itself, finds the
        // same group. Alpha 0 means the screen starts clear.
        GameObject faderObj = Obj("ScreenFader");
        var fadeGroup = faderObj.AddComponent<CanvasGroup>();
        fadeGroup.alpha = 0f;
        Obj("FadeImage", faderObj).AddComponent<Image>().color = Color.black;
        faderObj.AddComponent<ScreenFader>().canvasGroup = fadeGroup;

        GameObject canvas = Obj("MainMenuCanvas");
        GameObject menuPanel = Obj("MenuPanel", canvas);
        Label("Title", menuPanel, "面具试炼");
        GameObject loadingPanel = Obj("LoadingPanel", canvas);
        var menu = canvas.AddComponent<MainMenuUI>();
        menu.menuPanel = menuPanel;
        menu.loadingPanel = loadingPanel;
        menu.playButton = ButtonObj("PlayButton", menuPanel, "Play");
        menu.exitButton = ButtonObj("ExitButton", menuPanel, "Exit");
        menu.loadingProgressBar = Obj("LoadingBar", loadingPanel).AddComponent<Slider>();
        menu.loadingProgressText = Label("LoadingText", loadingPanel, "0%");
    }

    // ---------- Level1 / Level2 ----------

    static void BuildLevel(int number, bool unlockAll)
    {
        // Ground: the floor is cut by the pit at z 40..43, where the trap platform lies.
        Solid("FloorA", new Vector3(0f, -2f, 17.5f), new Vector3(20f, 4f, 45f));
        // FloorA (centre z 17.5, depth 45) spans z -5..40 and FloorB (centre 59, depth 32) spans z
        // 43..75; both tops are at y 0 (centre -2, height 4), leaving the gap z 40..43.
        Solid("FloorB", new Vector3(0f, -2f, 59f), new Vector3(20f, 4f, 32f));
        // PitFloor spans y -4..-3 under the gap, so whatever drops with the trap platform lands on
        // it 3 units below the floor top.
        Solid("PitFloor", new Vector3(0f, -3.5f, 41.5f), new Vector3(20f, 1f, 3f));
        // SpawnPoint stays at the origin, the start of FloorA, where the player is also created.
        GameObject spawn = Obj("SpawnPoint");

        // The camera comes back through out so the HUD's Compass can follow it.
        GameObject player = BuildPlayer(unlockAll, out GameObject camera);

        Obj("DialogueManager").AddComponent<DialogueManager>();
        Obj("RespawnManager").AddComponent<RespawnManager>().defaultSpawnPoint = spawn.transform;

        var feedback = Obj("HackFeedbackManager").AddComponent<HackFeedbackManager>();
        feedback.dashBoostSound = Clip("DashBoost");
        feedback.jumpBoostSound = Clip("JumpBoost");
        feedback.gravityBoostSound = Clip("GravityBoost");

        // The HUD needs the player's MaskManager, so it is built after the player.
        BuildHud(number, player.GetComponent<MaskManager>(), camera);
        BuildCourse();
    }

    /// <summary>
    /// The camera (at eye height 1.6) and the arms (1.2 up, 0.4 forward) are children of the
    /// player. FpsInputLegacy feeds both FPSMotor and FPSLook. MaskManager, MaskUnlockManager,
    /// PlayerAnimator and FPSAudioManager are given references to one another and to the motor.
    /// </summary>
    static GameObject BuildPlayer(bool unlockAll, out GameObject camera)
    {
        GameObject player = Obj("Player");
        // FallingTrapTrigger compares against this tag, and Program.Screen finds the player by it.
        player.tag = "Player";
        var cc = player.AddComponent<CharacterController>();
        // With Unity's default height of 2, a centre at y 1 puts the capsule's bottom at the
        // transform's origin.
        cc.center = new Vector3(0f, 1f, 0f);
        camera = Obj("Camera", player, new Vector3(0f, 1.6f, 0f));
        var cam = camera.AddComponent<Camera>();
        GameObject arms = Obj("Arms", player, new Vector3(0f, 1.2f, 0.4f));
        var animator = arms.AddComponent<Animator>();
        GameObject hands = Obj("Hands", arms);

        var input = player.AddComponent<FpsInputLegacy>();
        var motor = player.AddComponent<FPSMotor>();
        motor.cam = cam;
        motor.inputSourceBehaviour = input;

        var masks = player.AddComponent<MaskManager>();
        var unlocks = player.AddComponent<MaskUnlockManager>();
        var anim = player.AddComponent<PlayerAnimator>();
        masks.motor = motor;
        masks.unlockManager = unlocks;
        masks.playerAnimator = anim;
        // Slot order fixes the keys: 1 Dash, 2 Grav, 3 Hack, 4 Jump. PickupStand's slot indices
        // 0..3 refer to this order.
        masks.slots = new MaskAsset[] { DashMask(), GravMask(), HackMask(), JumpMask() };
        unlocks.maskManager = masks;
        // Set from BuildLevel: false for Level1, true for Level2.
        unlocks.unlockAllOnStart = unlockAll;

        var look = player.AddComponent<FPSLook>();
        look.inputSourceBehaviour = input;
        // Yaw turns the whole player and pitch only the camera, so looking up or down does not
        // tilt the body.
        look.yawRoot = player.transform;
        look.pitchRoot = camera.transform;
        look.motor = motor;
        look.maskManager = masks;

        anim.animator = animator;
        anim.motor = motor;
        anim.maskManager = masks;
        anim.characterController = cc;
        // One hand-held and one inspect object per mask slot, so both arrays match the four slots
        // by index.
        anim.handMasks = new GameObject[4];
        anim.inspectHandMasks = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            anim.handMasks[i] = Obj("HandMask" + i, arms);
            anim.inspectHandMasks[i] = Obj("InspectHandMask" + i, arms);
        }
        anim.hideWhenInspecting = new[] { hands };

        var audio = player.AddComponent<FPSAudioManager>();
        audio.motor = motor;
        audio.maskManager = masks;
        // Clip lengths are in seconds: footsteps 0.3 s, the glide 2 s, and the other clips the 0.5
        // s default.
        audio.footstepClips = new[] { Clip("Footstep1", 0.3f), Clip("Footstep2", 0.3f) };
        audio.jumpClips = new[] { Clip("Jump") };
        audio.landClips = new[] { Clip("Land") };
        audio.dashClips = new[] { Clip("Dash") };
        audio.maskOffClips = new[] { Clip("MaskOff") };
        audio.gravityGlideClips = new[] { Clip("Glide", 2f) };
        return player;
    }

    /// <summary>
    /// Creates the asset with ScriptableObject.CreateInstance and names the asset, the id and the
    /// art after id. For "Dash", the icon texture is DashIcon, the frame DashFrame and the switch
    /// clip DashSwitch.
    /// </summary>
    static T Mask<T>(string id, string displayName, Color color) where T : MaskAsset, new()
    {
        var mask = ScriptableObject.CreateInstance<T>();
        mask.name = id;
        mask.maskId = id;
        mask.displayName = displayName;
        mask.icon = Art(id + "Icon");
        mask.frameSprite = Art(id + "Frame");
        mask.frameColor = color;
        mask.switchClips = new[] { Clip(id + "Switch") };
        return mask;
    }

    static MaskAsset DashMask() => Mask<DashMaskAsset>("Dash", "冲刺面具", Color.cyan);
    static MaskAsset GravMask() => Mask<GravMaskAsset>("Grav", "重力面具", Color.magenta);
    static MaskAsset JumpMask() => Mask<JumpMaskAsset>("Jump", "跳跃面具", Color.green);

    static MaskAsset HackMask()
    {
        var mask = Mask<HackMaskAsset>("Hack", "黑客面具", Color.yellow);
        // A layer mask, not an index: 1 << 8 = 256 selects only layer 8, the layer HackDevice
        // gives each device.
        mask.hackLayer = 1 << HackLayer;
        return mask;
    }

    /// <summary>
    /// The mask panel, timer and completion panel are children of HUD, while MaskUIManager and
    /// LevelCompleteUI sit on HUD itself and point at those children.
    /// </summary>
    static void BuildHud(int number, MaskManager masks, GameObject camera)
    {
        GameObject hud = Obj("HUD");

        GameObject maskPanel = Obj("MaskPanel", hud);
        var maskUi = hud.AddComponent<MaskUIManager>();
        maskUi.maskManager = masks;
        maskUi.uiCanvasGroup = maskPanel.AddComponent<CanvasGroup>();
        maskUi.frameImage = Obj("MaskFrame", maskPanel).AddComponent<Image>();
        maskUi.iconImage = Obj("MaskIcon", maskPanel).AddComponent<Image>();
        maskUi.maskNameText = Label("MaskName", maskPanel, "");

        GameObject timer = Obj("Timer", hud);
        timer.AddComponent<TimerUI>().timerText = Label("TimerText", timer, "");

        GameObject panel = Obj("LevelCompletePanel", hud);
        var complete = hud.AddComponent<LevelCompleteUI>();
        complete.completionPanel = panel;
        complete.levelInfoText = Label("LevelInfo", panel, $"第 {number} 关 完成");
        complete.currentTimeText = Label("CompleteTime", panel, "");
        // bestTimeTexts is filled by index and not created here, so LevelCompleteUI must already
        // hold an array with at least five entries.
        for (int i = 0; i < 5; i++)
            complete.bestTimeTexts[i] = Label("Rank" + (i + 1), panel, "");
        complete.nextButton = ButtonObj("NextButton", panel, "Next");
        complete.restartButton = ButtonObj("RestartButton", panel, "Restart");
        complete.mainMenuButton = ButtonObj("MainMenuButton", panel, "Main menu");

        Button respawn = ButtonObj("RespawnButton", hud, "Respawn");
        respawn.gameObject.AddComponent<RespawnButton>().respawnButton = respawn;

        Obj("Compass", hud).AddComponent<Compass>().camera = camera;
    }

    /// <summary>
    /// Course along +Z: dialogue trigger at z 3, mask stands at z 7 to 25, hack devices at z 31,
    /// checkpoint at 36, trap platform in the gap at 40..43, falling block at 49, halo, wheel and
    /// wind around 55..59, goal at 64.
    /// </summary>
    static void BuildCourse()
    {
        var dialogue = ScriptableObject.CreateInstance<DialogueData>();
        DialogueCharacter guide = Character("向导", Color.yellow), traveller = Character("旅人", Color.cyan);
        dialogue.lines = new[]
        {
            Line(guide, "欢迎来到面具试炼场。前面的展台上放着四个面具。"),
            Line(traveller, "靠近展台，按 E 就能拾取吗？"),
            Line(guide, "没错。按 1-4 戴上面具，按 E 使用能力，按 5 摘下。"),
        };
        // Full floor width (20), so it cannot be walked around; the box spans y 0..3 and z
        // 2.5..3.5.
        GameObject talk = Trigger("DialogueTrigger", new Vector3(0f, 0f, 3f), new Vector3(20f, 3f, 1f));
        talk.AddComponent<DialogueTrigger>().dialogueData = dialogue;

        // Slot n's stand sits at z 7 + 6n: 7, 13, 19 and 25.
        for (int slot = 0; slot < 4; slot++)
            PickupStand(slot, new Vector3(0f, 0f, 7f + 6f * slot));

        HackDevice("DashDevice", -1.5f, HackableBoost.BoostType.DashBoost);
        HackDevice("JumpDevice", 0f, HackableBoost.BoostType.JumpBoost);
        HackDevice("GravityDevice", 1.5f, HackableBoost.BoostType.GravityBoost);

        // Full width at z 36, before the gap at z 40.
        GameObject checkpoint = Trigger("Checkpoint", new Vector3(0f, 0f, 36f), new Vector3(20f, 3f, 1f));
        var cp = checkpoint.AddComponent<Checkpoint>();
        cp.activateSound = Clip("CheckpointOn");
        cp.activeIndicator = Obj("CheckpointLit", checkpoint);
        cp.inactiveIndicator = Obj("CheckpointDim", checkpoint);

        // Centre y -0.5 and height 1 put its top at y 0, flush with both floors, and its depth of
        // 3 fills z 40..43 exactly. Once triggered, it hides itself after dropDelay = 1 s.
        Solid("TrapPlatform", new Vector3(0f, -0.5f, 41.5f), new Vector3(20f, 1f, 3f)).AddComponent<TrapPlatform>().dropDelay = 1f;

        // The block's centre hangs at y 6.5 straight above the trigger box at z 49 (x -2..2, y
        // 0..1, z 48..50).
        GameObject block = Solid("FallingBlock", new Vector3(0f, 6.5f, 49f), new Vector3(2f, 1f, 2f));
        block.AddComponent<MeshRenderer>();
        var trap = block.AddComponent<FallingTrapObject>();
        trap.randomVelocityStrength = 0f;
        trap.randomAngularStrength = 0f;
        GameObject ground = Trigger("FallingTrapTrigger", new Vector3(0f, 0f, 49f), new Vector3(4f, 1f, 2f));
        // Linked both ways: FallingTrapTrigger.OnTriggerEnter activates and releases trap, and
        // trap keeps linkedTrigger. Trigger added the BoxCollider first, which
        // FallingTrapTrigger's RequireComponent asks for.
        trap.linkedTrigger = ground.AddComponent<FallingTrapTrigger>();
        trap.linkedTrigger.trap = trap;

        GameObject halo = Obj("Halo", null, new Vector3(-4f, 1f, 55f));
        halo.AddComponent<Animator>();
        halo.AddComponent<Animation>();
        halo.AddComponent<Halo_Trigger>();
        // Both halo renderers start disabled; Program.Screen reports the halo as shown once any
        // child renderer is enabled.
        Obj("HaloRing", halo).AddComponent<MeshRenderer>().enabled = false;
        Obj("HaloGlow", halo).AddComponent<MeshRenderer>().enabled = false;

        GameObject wheel = Obj("Wheel", null, new Vector3(4f, 1f, 55f));
        // Without gravity the wheel stays at y 1 instead of dropping to the floor; Program.Screen
        // reads its angular velocity about x.
        wheel.AddComponent<Rigidbody>().useGravity = false;
        var wheelController = wheel.AddComponent<ExampleWheelController>();
        wheelController.acceleration = 20f;
        wheelController.motionVectorRenderer = wheel.AddComponent<MeshRenderer>();

        Obj("Wind", null, new Vector3(-4f, 0f, 59f)).AddComponent<Wind>();

        // Spans z 63..65 and y 0..3 across the full width, short of FloorB's end at z 75.
        GameObject goal = Trigger("Goal", new Vector3(0f, 0f, 64f), new Vector3(20f, 3f, 2f));
        goal.AddComponent<LevelGoal>().completionSound = Clip("GoalReached");
    }

    /// <summary>
    /// Each stand is a 2 x 3 x 2 trigger box tagged Pickup, with its floating model 1.2 above the
    /// base; maskSlotIndex ties it to MaskManager's slot order.
    /// </summary>
    static void PickupStand(int slot, Vector3 position)
    {
        GameObject stand = Trigger("MaskStand" + slot, position, new Vector3(2f, 3f, 2f));
        stand.tag = "Pickup";
        GameObject model = Obj("Mask" + slot, stand, new Vector3(0f, 1.2f, 0f));
        model.AddComponent<MeshRenderer>();
        model.AddComponent<Mask>();
        var item = stand.AddComponent<MaskPickupItem>();
        item.maskSlotIndex = slot;
        item.maskModel = model;
        item.displayStand = Obj("Pedestal" + slot, stand);
        item.highlightEffect = Obj("Highlight" + slot, stand);
        // interactionPrompt takes the label's GameObject, not the Text.
        item.interactionPrompt = Label("Prompt" + slot, stand, "按 E 拾取面具").gameObject;
    }

    static void HackDevice(string name, float x, HackableBoost.BoostType type)
    {
        // y 1.6 equals the camera's local height in BuildPlayer; the three devices stand side by
        // side at x -1.5, 0 and 1.5.
        GameObject device = Obj(name, null, new Vector3(x, 1.6f, 31f));
        // Must stay on the layer whose bit HackMask sets in hackLayer.
        device.layer = HackLayer;
        var col = device.AddComponent<BoxCollider>();
        col.size = new Vector3(1f, 1f, 0.4f);
        // A trigger collider, so the device does not block movement.
        col.isTrigger = true;
        device.AddComponent<MeshRenderer>();
        device.AddComponent<HackableBoost>().boostType = type;
    }

    // ---------- helpers ----------

    static GameObject Obj(string name, GameObject parent = null, Vector3 localPosition = default)
    {
        // With a parent, the object is attached with worldPositionStays false, so localPosition is
        // relative to the parent; without one, localPosition is the world position. The default is
        // the origin.
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>A solid box whose centre is at center.</summary>
    static GameObject Solid(string name, Vector3 center, Vector3 size)
    {
        // The collider centre stays at zero, so center is the middle of the box: FloorA at y -2
        // with height 4 spans y -4..0.
        GameObject go = Obj(name, null, center);
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    /// <summary>A trigger box standing on the ground at position.</summary>
    static GameObject Trigger(string name, Vector3 position, Vector3 size)
    {
        GameObject go = Obj(name, null, position);
        var col = go.AddComponent<BoxCollider>();
        col.size = size;
        // Raising the collider by half its height makes position the base: a height of 3 at y 0
        // spans y 0..3.
        col.center = new Vector3(0f, size.y * 0.5f, 0f);
        col.isTrigger = true;
        return go;
    }

    static Text Label(string name, GameObject parent, string text)
    {
        var label = Obj(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static Button ButtonObj(string name, GameObject parent, string caption)
    {
        GameObject go = Obj(name, parent);
        // The caption is a child Text named name + "Label", e.g. PlayButtonLabel; the Button goes
        // on go itself.
        Label(name + "Label", go, caption);
        return go.AddComponent<Button>();
    }

    /// <summary>
    /// Silent mono clip at 44100 Hz with seconds * 44100 samples: 0.5 s gives 22050 and 20 s gives
    /// 882000; the cast truncates any fraction.
    /// </summary>
    static AudioClip Clip(string name, float seconds = 0.5f) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    /// <summary>
    /// A 1x1 texture carrying the name, wrapped in a whole-rect sprite with a centred pivot.
    /// </summary>
    static Sprite Art(string name) => Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));

    static DialogueCharacter Character(string characterName, Color color)
    {
        var c = ScriptableObject.CreateInstance<DialogueCharacter>();
        c.characterName = characterName;
        c.nameColor = color;
        return c;
    }

    static DialogueLine Line(DialogueCharacter character, string text) => new DialogueLine { character = character, text = text };
}
