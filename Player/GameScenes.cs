// The game scenes: "Game - Exterior" (new game) and "Game - Interior" (behind a teleport), with the
// player, the HUD and its menus, the story UI, the world managers and the level content.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Build;

public static partial class Scenes
{
    public const string Exterior = "Game - Exterior";
    public const string Interior = "Game - Interior";

    static readonly float Forever = 1e6f;

    public static void RegisterGame()
    {
        Engine.RegisterScene(Exterior, () => GameScene(false));
        Engine.RegisterScene(Interior, () => GameScene(true));
    }

    static Material Mat(string name, params (string, object)[] values)
    {
        var m = new Material(Shader.Find(name)) { name = name };
        foreach (var (key, value) in values)
        {
            if (value is float f) m.SetFloat(key, f);
            else if (value is Color c) m.SetColor(key, c);
            else if (value is Vector4 v) m.SetVector(key, v);
        }
        return m;
    }

    static SpriteRenderer SpriteObj(string name, Transform parent, string sprite, Vector3 position = default(Vector3))
    {
        return Go(name, parent, position).Add<SpriteRenderer>(s => s.sprite = Sprite(sprite));
    }

    static T Collider<T>(GameObject go, bool trigger, Vector2 size) where T : Collider2D
    {
        var c = go.Add<T>(x => x.isTrigger = trigger);
        if (c is BoxCollider2D box) box.size = size;
        if (c is CircleCollider2D circle) circle.radius = size.x;
        return c;
    }

    static Animator Clips(GameObject go, params (string, float)[] clips)
    {
        var a = go.Add<Animator>();
        foreach (var (name, length) in clips) a.AddClip(name, length);
        return a;
    }

    static Combatant.StanceInfo Stance(string name, bool attack, float windup = 0.2f, float cooldown = 0.5f, bool loops = false)
    {
        return new Combatant.StanceInfo
        {
            name = name, isAnAttack = attack, windup = windup, cooldown = cooldown, loops = loops,
            displacement = attack ? new Vector3(0, -0.25f, 0) : Vector3.zero,
            // Struck while idle the fighter takes the blow; while swinging, a blow against a swinging
            // player is a clash, and its own blow hurts a player standing idle.
            defaultCollision = new Combatant.CollisionInfo
            {
                enemyDamageReceived = attack ? 0 : 1, enemyKnockback = 0.3f, playerKnockback = 0.3f
            },
            specificCollisions = attack
                ? new[] { new Combatant.CollisionInfo { playerAttackName = "Idle", playerDamageReceived = 1, playerKnockback = 0.4f } }
                : new Combatant.CollisionInfo[0]
        };
    }

    // ---------------------------------------------------------------- the player

    static PlayerCombatant.AttackPattern Pattern(string trigger, Vector2 start, Vector2 go, Vector2 end, float damage, float cost, float cooldown,
        bool charge = false, string finish = null, bool unblockable = false, bool breakGuard = false)
    {
        return new PlayerCombatant.AttackPattern
        {
            trigger = trigger, start = start, go = go, end = end, damageMultiplier = damage, energyCost = cost, cooldown = cooldown,
            minimumPrecision = 0.7f, displacement = new Vector3(0, -0.2f, 0), charge = charge, finishTrigger = finish,
            isUnblockable = unblockable, breakGuard = breakGuard, executeOnSheathe = !charge
        };
    }

    public static readonly string[] PlayerAttacks = { "SlashHorizontal", "SlashVertical", "Thrust", "ChargeRelease" };

    static GameObject Player(Vector3 position)
    {
        var root = Go("Player", null, position);
        root.tag = "Player";
        root.layer = Layer("Player");
        root.Add<Rigidbody2D>();
        Collider<CircleCollider2D>(root, false, new Vector2(0.15f, 0));
        var movement = root.Add<PlayerMovement>();

        var sprite = Go("Sprite", root.transform).transform;
        var body = SpriteObj("Body", sprite, "PlayerBody");
        var visual = new List<(string, float)>
        {
            ("Idle", 1), ("IdleSheathe", 0.05f), ("IdleUnsheathe", 0.05f), ("Interact", 0.5f), ("BowShoot", 0.3f), ("Defending", 0.3f),
            ("DefenseImpact", 0.3f), ("DefenseBreak", 0.5f), ("StopDefending", 0.2f), ("Dead", Forever)
        };
        foreach (var a in PlayerAttacks) visual.Add((a, 0.4f));
        Clips(body.gameObject, visual.ToArray());
        var cloth = SpriteObj("Cloth", body.transform, "PlayerCloth");
        Clips(cloth.gameObject, visual.ToArray());

        var combat = Go("Combat", body.transform);
        combat.layer = Layer("Player");
        Collider<CircleCollider2D>(combat, true, new Vector2(0.2f, 0));
        var sword = Go("Sword", combat.transform, new Vector3(0, -0.35f));
        var swordCollider = Collider<BoxCollider2D>(sword, true, new Vector2(0.6f, 0.5f));
        swordCollider.enabled = false;
        var logic = Clips(combat, ("Idle", 1), ("IdleSheathe", 0.05f), ("IdleUnsheathe", 0.05f), ("Charge", Forever), ("Dead", Forever));
        foreach (var a in PlayerAttacks) logic.AddClip(a, 0.4f, swordCollider);
        var arrow = ArrowPrefab();
        combat.Add<PlayerCombatant>(p =>
        {
            Set(p, "maxHealth", 200f);
            p.baseDamage = 40;
            p.visualAnimators = new[] { body.GetComponent<Animator>(), cloth.GetComponent<Animator>() };
            p.stances = new Combatant.StanceInfo[0];
            p.arrow = arrow;
            p.arrowOffset = new Vector3(0, -0.3f, 0);
            p.arrowSparkleOffset = new Vector3(0, -0.4f, 0);
            p.attackPatterns = new List<PlayerCombatant.AttackPattern>
            {
                Pattern("SlashHorizontal", new Vector2(1, 0), new Vector2(0, 1), new Vector2(-1, 0), 1, 20, 0.5f),
                Pattern("SlashVertical", new Vector2(0, 1), new Vector2(1, 0), new Vector2(0, -1), 1.2f, 25, 0.6f, breakGuard: true),
                Pattern("Thrust", new Vector2(0, -1), new Vector2(-1, 0), new Vector2(0, 1), 1.5f, 30, 0.7f, unblockable: true),
                Pattern("Charge", new Vector2(-1, 0), new Vector2(0, -1), new Vector2(1, 0), 2, 40, 0.8f, charge: true, finish: "ChargeRelease"),
            };
        });

        var shadow = SpriteObj("Shadow", root.transform, "PlayerShadow");
        shadow.gameObject.layer = 12;
        movement.speed = 2.7f;
        movement.runningSpeed = 3.9f;
        movement.sprite = sprite;
        movement.shadow = shadow.transform;
        movement.fog = Go("Fog", root.transform);
        movement.clouds = SpriteObj("Clouds", root.transform, "Clouds").gameObject;
        return root;
    }

    static GameObject ArrowPrefab()
    {
        var arrow = Prefab(Go("Arrow"));
        arrow.Add<Rigidbody2D>();
        var sprite = SpriteObj("Sprite", arrow.transform, "Arrow");
        Collider<BoxCollider2D>(sprite.gameObject, true, new Vector2(0.05f, 0.3f));
        arrow.Add<Arrow>(a => a.speed = 8);
        return arrow;
    }

    // ---------------------------------------------------------------- enemies and bosses

    /// <summary>A fighter: the AI on the root with its body, logic animator and sword, and two
    /// sprite animators (body, then shadow).</summary>
    static T Fighter<T>(string name, Transform parent, Vector3 position, Combatant.StanceInfo[] stances, Action<T> init = null, params Combatant.StanceInfo[] extra) where T : CombatantAI
    {
        var root = Go(name, parent, position);
        root.layer = Layer("Enemies");
        root.Add<Rigidbody2D>();
        Collider<CircleCollider2D>(root, false, new Vector2(0.2f, 0));
        Collider<CircleCollider2D>(root, true, new Vector2(0.25f, 0));
        var sword = Go("Sword", root.transform, new Vector3(0, -0.4f));
        var swordCollider = Collider<BoxCollider2D>(sword, true, new Vector2(0.6f, 0.5f));
        swordCollider.enabled = false;
        var logic = Clips(root, ("Idle", 1), ("Stop", 0.02f), ("Dead", Forever));
        foreach (var s in stances.Concat(extra))
            if (s.name != "Idle") logic.AddClip(s.name, s.loops ? Forever : 0.5f, s.isAnAttack ? new Behaviour[] { swordCollider } : new Behaviour[0]);
        var visual = new List<(string, float)> { ("Idle", 1), ("Dead", Forever), ("Stop", 0.02f) };
        foreach (var s in stances) if (s.name != "Idle") visual.Add((s.name, 0.5f));
        var body = SpriteObj("Body", root.transform, name + "Body");
        Clips(body.gameObject, visual.ToArray());
        var shadow = SpriteObj("Shadow", root.transform, "Shadow");
        shadow.gameObject.layer = 12;
        Clips(shadow.gameObject, visual.ToArray());
        return root.Add<T>(ai =>
        {
            ai.stances = stances;
            ai.baseDamage = 20;
            ai.spriteAnimators = new[] { body.GetComponent<Animator>(), shadow.GetComponent<Animator>() };
            ai.dropItems = new CombatantAI.DropItemChance[0];
            init?.Invoke(ai);
        });
    }

    static Combatant.StanceInfo[] MeleeStances()
    {
        return new[] { Stance("Idle", false), Stance("Slash", true, 0.3f, 0.6f), Stance("Thrust", true, 0.2f, 0.5f) };
    }

    /// <summary>A boss; one whose code ends a looping attack (its "Stop" trigger) also has a short spin.</summary>
    static T BossFighter<T>(string name, Transform parent, Vector3 position, bool spins, Action<T> init = null, params Combatant.StanceInfo[] extra) where T : Boss
    {
        return Fighter<T>(name, parent, position, BossStances(spins), b =>
        {
            b.specialAttackMinTime = 0.5f;
            b.specialAttackMaxTime = 1;
            init?.Invoke(b);
        }, extra);
    }

    static Combatant.StanceInfo[] BossStances(bool spins)
    {
        var stances = new[] { Stance("Idle", false), Stance("Slash", true, 0.3f, 0.6f), Stance("SlashVertical", true, 0.3f, 0.8f) };
        return spins ? stances.Append(Stance("Spin", true, 0.3f, 0.5f, true)).ToArray() : stances;
    }

    static GameObject Bomb()
    {
        var bomb = Prefab(Go("Bomb"));
        bomb.Add<Rigidbody2D>();
        SpriteObj("Sprite", bomb.transform, "Bomb");
        SpriteObj("Shadow", bomb.transform, "BombShadow");
        Collider<CircleCollider2D>(bomb, true, new Vector2(0.1f, 0));
        bomb.Add<Bomb>();
        return bomb;
    }

    static GameObject Fan()
    {
        var fan = Prefab(Go("Fan"));
        fan.Add<Rigidbody2D>();
        SpriteObj("Sprite", fan.transform, "Fan");
        Collider<CircleCollider2D>(fan, true, new Vector2(0.2f, 0));
        fan.Add<Boomerang>();
        return fan;
    }

    // ---------------------------------------------------------------- drops and interactables

    public static Item Potion()
    {
        return new Item { name = "POTION", type = ItemType.Red, tier = 0, Quantity = 1, icon = Sprite("Potion"), audio = "Heal", healing = 30 };
    }

    public static Item Bandage()
    {
        return new Item { name = "BANDAGE", type = ItemType.Red, tier = 1, Quantity = 1, icon = Sprite("Bandage"), audio = "Heal", bleedHealing = 20 };
    }

    public static Item Whetstone()
    {
        return new Item { name = "WHETSTONE", type = ItemType.Blue, tier = 0, Quantity = 1, icon = Sprite("Whetstone"), audio = "Pick", repairing = 50 };
    }

    public static Item Tea()
    {
        return new Item { name = "TEA", type = ItemType.Purple, tier = 0, Quantity = 1, icon = Sprite("Tea"), audio = "Heal", boostPercentage = 0.5f, boostTime = 10 };
    }

    public static Item Quiver()
    {
        return new Item { name = "QUIVER", type = ItemType.Purple, tier = 1, Quantity = 1, icon = Sprite("Quiver"), audio = "Pick", arrows = 5 };
    }

    static T Drop<T>(string name, Transform parent, Vector3 position, Action<T> init) where T : DroppedBase
    {
        var go = Go(name, parent, position);
        SpriteObj("Sprite", go.transform, name);
        Collider<BoxCollider2D>(go, true, new Vector2(0.6f, 0.6f));
        return go.Add<T>(d =>
        {
            d.interactPoints = new[] { new Vector2(0, -0.3f) };
            d.pickSound = "Pick";
            init(d);
        });
    }

    static GameObject DropPrefab(string name, Item item)
    {
        var d = Drop<DroppedItem>(name, null, default(Vector3), x => { x.item = item; x.fromEnemy = true; });
        return Prefab(d.gameObject);
    }

    static StoryEvent Event(string name, Transform parent, Vector3 position, string story, StoryEvent.EventType type, Vector2 size, string flagSet = "", string flagNeeded = "")
    {
        var go = Go(name, parent, position);
        Collider<BoxCollider2D>(go, true, size);
        return go.Add<StoryEvent>(e =>
        {
            e.storyID = story;
            e.type = type;
            e.flagSet = flagSet;
            e.flagNeeded = flagNeeded;
            e.interactPoints = new[] { new Vector2(0, -0.5f) };
            e.needsAnimation = type == StoryEvent.EventType.OnInteract;
        });
    }

    static T Door<T>(string name, Transform parent, Vector3 position, string key) where T : Door
    {
        var go = Go(name, parent, position);
        Collider<BoxCollider2D>(go, true, new Vector2(1.2f, 1.2f));
        var door = go.Add<T>(d =>
        {
            d.keyNeeded = key;
            d.openOffset = new Vector3(1, 0, 0);
            d.interactPoints = new[] { new Vector2(0, -0.5f) };
            d.fogOfWar = new[] { SpriteObj("Fog", go.transform, "FogOfWar", new Vector3(0, 1)) };
            d.overrideOpenSound = "DoorOpen";
        });
        return door;
    }

    // ---------------------------------------------------------------- UI

    static Image Bar(Transform parent, string name, string material)
    {
        var img = Img(parent, name, name);
        img.material = Mat(material, ("_Filled", 1f), ("_Color", Color.white));
        return img;
    }

    static PlayerHUD Hud(Transform canvas)
    {
        var hud = Go("HUD", canvas, default(Vector3), true);
        var status = Go("Status", hud.transform, new Vector3(-800, 450), true).transform;
        var bars = Go("Bars", status, default(Vector3), true).transform;
        var lifeGroup = Go("LifeGroup", bars, default(Vector3), true).transform;
        var life = Bar(lifeGroup, "Life", "Bar");
        var lifeBG = Bar(lifeGroup, "LifeBG", "Bar");
        var bleed = Img(lifeGroup, "Bleed", "Bleed");
        var energy = Bar(bars, "Energy", "Bar");
        var katana = Bar(bars, "Katana", "Bar");

        var itemsGroup = Go("Items", hud.transform, new Vector3(800, -400), true).transform;
        var itemsHud = Img(itemsGroup, "ItemsHud", "ItemsHud");
        var selected = Img(itemsGroup, "SelectedItem");
        var arrowsUi = new Image[4];
        string[] dirs = { "Up", "Right", "Down", "Left" };
        for (int i = 0; i < 4; i++) arrowsUi[i] = Img(itemsGroup, "Arrow" + dirs[i], "SelectionArrow");
        var quantity = Label(itemsGroup, "Quantity");
        var arrowCount = Label(hud.transform, "Arrows", "0", null, new Vector3(-800, 350));

        var interact = Prefab(Go("InteractPrompt"));
        interact.Add<SpriteRenderer>(s => s.sprite = Sprite("InteractPrompt"));
        interact.Add<InteractableHUDAnimation>();
        var lockMark = Prefab(Go("LockMark"));
        lockMark.Add<SpriteRenderer>(s => s.sprite = Sprite("LockMark"));
        var log = Prefab(Go("ItemLog", null, default(Vector3), true));
        log.Add<Text>();
        var itemLog = log.Add<ItemLog>();

        var pause = PausePanel(hud.transform);
        var map = ScrollView(hud.transform, "Map", "Map", true, "CROSSED_BRIDGE");
        var death = Go("Death", hud.transform, default(Vector3), true);
        Img(death.transform, "Shade").color = Color.black;
        Img(death.transform, "DeathTitle", "DeathTitle");
        Img(death.transform, "DeathHint", "DeathHint");
        var black = Img(hud.transform, "BlackScreen");
        black.color = Color.black;

        return hud.Add<PlayerHUD>(h =>
        {
            h.pauseMenu = pause;
            h.mapMenu = map;
            h.deathMenu = death;
            h.blackScreen = black;
            h.life = life;
            h.bleed = bleed;
            h.lifeBG = lifeBG;
            h.energy = energy;
            h.energyBoostedColor = new Color(1, 0.8f, 0.2f);
            h.katana = katana;
            h.itemsHud = itemsHud;
            h.selectedItem = selected;
            h.selectionArrows = arrowsUi;
            h.arrows = arrowCount;
            h.objectQuantity = quantity;
            h.interactPrefab = interact;
            h.lockPrefab = lockMark;
            h.itemLogPrefab = itemLog;
            h.deathSound = "Death";
        });
    }

    static GameObject PausePanel(Transform parent)
    {
        var panel = Go("Pause", parent, default(Vector3), true);
        var pause = panel.Add<PauseMenu>();
        var tabs = Go("Tabs", panel.transform, new Vector3(0, 450), true).transform;
        var inventoryTab = Button(tabs, "InventoryTab", new Vector3(-300, 0), null, null, null, "INVENTORY");
        inventoryTab.onClick.AddPersistentListener(pause, "OnInventory", inventoryTab);
        var optionsTab = Button(tabs, "OptionsTab", new Vector3(0, 0), null, null, null, "OPTIONS");
        optionsTab.onClick.AddPersistentListener(pause, "OnOptions", optionsTab);
        Button(tabs, "ExitTab", new Vector3(300, 0), pause, "OnExit", null, "EXIT");

        var inventory = Go("Inventory", panel.transform, default(Vector3), true);
        var menu = inventory.Add<InventoryMenu>();
        var kinds = Go("Kinds", inventory.transform, new Vector3(-600, 0), true).transform;
        Button(kinds, "Consumables", new Vector3(0, 150), menu, "OnConsumables", null, "CONSUMABLES");
        Button(kinds, "Objects", new Vector3(0, 50), menu, "OnObjects", null, "OBJECTS");
        Button(kinds, "Weapons", new Vector3(0, -50), menu, "OnWeapons", null, "WEAPONS");
        Button(kinds, "Keys", new Vector3(0, -150), menu, "OnKeys", null, "KEYS");
        menu.currentImg = Img(inventory.transform, "Current");
        menu.leftArrow = Img(inventory.transform, "Left", "ArrowLeft", new Vector3(-200, 0));
        menu.rightArrow = Img(inventory.transform, "Right", "ArrowRight", new Vector3(200, 0));
        menu.quantity = Label(inventory.transform, "Quantity");
        menu.nameTitle = Label(inventory.transform, "Name", "", null, new Vector3(0, 200));
        menu.lore = Label(inventory.transform, "Lore", "", null, new Vector3(0, -200));
        menu.tutorialButton = Label(inventory.transform, "TutorialHint", "", "TUTORIAL_HINT", new Vector3(0, -300)).gameObject;
        menu.weapons = new List<Sprite> { Sprite("WEAPON_KATANA"), Sprite("WEAPON_BOW") };
        menu.tutorialPanels = new List<GameObject>();
        foreach (var w in menu.weapons)
        {
            var tutorial = Go("Tutorial" + w.name, inventory.transform, default(Vector3), true);
            Label(tutorial.transform, "Text", "", w.name + "_T");
            menu.tutorialPanels.Add(tutorial);
        }

        var options = OptionsPanel(panel.transform);
        // The save menu also opens from save points, so it stands outside the pause menu.
        var load = SaveLoadPanel(Go("Menus", parent, default(Vector3), true).transform);
        var exit = Go("Exit", panel.transform, default(Vector3), true).transform;
        Label(exit, "Question", "", "EXIT_QUESTION", new Vector3(0, 100));
        CancelTo(Button(exit, "Yes", new Vector3(-100, 0), pause, "OnExitYes", null, "YES"), pause);
        CancelTo(Button(exit, "No", new Vector3(100, 0), pause, "OnExitNo", null, "NO"), pause);
        pause.inventory = inventory;
        pause.options = options;
        pause.load = load;
        pause.exit = exit.gameObject;
        return panel;
    }

    static StoryManager StoryUi(Transform canvas)
    {
        var story = Go("Story", canvas, default(Vector3), true);
        var background = Img(story.transform, "Background");
        var textBG = Img(story.transform, "TextBG", "TextBG", new Vector3(0, -350));
        var face = Img(story.transform, "Face", null, new Vector3(-700, -350));
        var text = Label(story.transform, "Text", "", null, new Vector3(0, -350));
        text.material = Mat("StoryText", ("_Reveal", 0f));
        var next = Img(story.transform, "Next", "NextArrow", new Vector3(700, -420));
        var black = Img(story.transform, "BlackScreen");
        black.color = Color.black;
        return story.Add<StoryManager>(s =>
        {
            s.faces = new List<Sprite> { Sprite("Hero"), Sprite("Monk"), Sprite("Guard") };
            s.uiText = text;
            s.textBG = textBG;
            s.faceImage = face;
            s.nextArrow = next;
            s.blackScreen = black;
            s.background = background;
        });
    }

    // ---------------------------------------------------------------- world managers

    static void WorldManagers(Transform player, bool interior)
    {
        var world = Go("World").transform;
        var dayNight = Go("DayNight", world).Add<DayNight>(d =>
        {
            d.sun = Go("Sun", world).Add<Light>();
            d.moon = Go("Moon", world).Add<Light>();
            d.dayAmbience = new Color(1, 1, 1);
            d.nightAmbience = new Color(0.3f, 0.3f, 0.5f);
            d.sunColor = new Color(1, 0.95f, 0.8f);
            d.moonColor = new Color(0.5f, 0.6f, 1);
            d.allLights = new List<MeshRenderer>();
        });
        var fog = Go("Fog", world);
        fog.Add<MeshRenderer>(r => r.sharedMaterial = Mat("Fog", (FogManager.COLOR, new Color(0.8f, 0.8f, 0.9f, 0.6f))));
        fog.Add<FogManager>();

        var effects = new List<ParticleSystem>();
        foreach (var name in Enum.GetNames(typeof(ParticleEffectManager.EffectType)))
        {
            var effect = Prefab(Go(name));
            effects.Add(effect.Add<ParticleSystem>(p => { p.duration = 0.5f; p.playOnAwake = true; }));
            if (name == "Blood")
            {
                var splash = SpriteObj("Splash", effect.transform, "BloodSplash");
                splash.gameObject.Add<BloodSplash>(b =>
                {
                    b.duration = 0.3f; b.speed = 0.02f; b.scale = 1;
                    b.speedCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
                    b.scaleCurve = new AnimationCurve(new Keyframe(0, 0.5f), new Keyframe(1, 1));
                    b.zValue = new AnimationCurve(new Keyframe(0, -0.1f), new Keyframe(1, 0));
                });
            }
        }
        Go("ParticleEffects", world).Add<ParticleEffectManager>(p => p.effects = effects.ToArray());
        var afterImage = Prefab(Go("AfterImage"));
        afterImage.Add<SpriteRenderer>();
        Go("AfterImages", world).Add<AfterImageEffect>(a => a.sprite = afterImage);
        Go("StepSounds", world).Add<StepSoundManager>(s => s.savedMap = Resources.Load<TextAsset>((interior ? Interior : Exterior) + "_steps"));
        Go("Shadows", world).Add<ShadowSystem>(s => s.globalShadowOffset = new Vector2(0.05f, -0.05f));
        if (interior) Go("InteriorVisibility", world).Add<InteriorVisibilityManager>();

        var water = Mat("Water", ("_WaterColor", new Color(0.2f, 0.4f, 0.8f)), ("_RippleColor", Color.white), ("_Speed", new Vector4(1, 1, 0, 0)));
        var piece = Prefab(Go("Piece"));
        piece.Add<MeshRenderer>(r => r.sharedMaterial = Mat("Terrain"));
        var terrain = Go("Terrain", world).Add<TerrainManager>(t =>
        {
            t.waterRenderer = Go("Water", world).Add<MeshRenderer>(r => r.sharedMaterial = water);
            t.waterMaterial = water;
            t.underWaterMaterial = Mat("UnderWater");
            t.playerTransform = player;
            t.piecePrefab = piece;
            // The map covers every place the player can reach: the loader never yields outside it.
            t.mapWidth = 20;
            t.mapHeight = 10;
            t.waterLayer = 1;
        });
        terrain.GetPiecePaths();

        var camera = MainCamera(player);
        camera.gameObject.Add<CameraPixelPerfect>();
        camera.gameObject.Add<FrustumCullingOffset>(f => f.offset = 1);
        camera.gameObject.Add<OverlayShaderEffect>(o => o.material = Mat("Overlay"));
        var shadowCamera = Go("ShadowCamera", camera.transform);
        shadowCamera.Add<Camera>();
        shadowCamera.Add<ScreenBuffer>();
        Go("Vignette", camera.transform, new Vector3(0, 0, 1)).Add<ScaleToFitScreen>();
        // The atlas tool cuts its sprites from one sheet, as Unity's sprite editor names them.
        var sheet = Resources.Load<Texture2D>("Backgrounds/Temple");
        var cuts = new Sprite[2];
        for (int i = 0; i < 2; i++)
        {
            cuts[i] = UnityEngine.Sprite.Create(sheet, new Rect(i * sheet.width / 2, 0, sheet.width / 2, sheet.height), new Vector2(0.5f, 0.5f));
            cuts[i].name = "Temple_" + i;
        }
        Go("AtlasTool", world).Add<SpriteSaver>(s => s.sprites = cuts);
    }

    // ---------------------------------------------------------------- the scenes

    static void GameScene(bool interior)
    {
        Managers();
        var player = Player(interior ? new Vector3(4, 4) : new Vector3(6, 12));
        var canvas = Canvas();
        StoryUi(canvas);
        Hud(canvas);
        WorldManagers(player.transform, interior);
        if (interior) InteriorContent();
        else ExteriorContent();
    }

    static void ExteriorContent()
    {
        var level = Go("Level").transform;
        Drop<DroppedItem>("PotionDrop", level, new Vector3(6, 13.5f), d => d.item = Potion());
        Drop<DroppedItem>("TeaDrop", level, new Vector3(7.5f, 13.5f), d => d.item = Tea());
        Drop<DroppedArrows>("ArrowsDrop", level, new Vector3(4.5f, 13.5f), d => d.arrows = 5);
        Drop<DroppedKey>("KeyDrop", level, new Vector3(3, 13.5f), d => d.key = "KGATE");
        Drop<DroppedItem>("WhetstoneDrop", level, new Vector3(9, 13.5f), d => d.item = Whetstone());
        Drop<DroppedItem>("QuiverDrop", level, new Vector3(10.5f, 13.5f), d => d.item = Quiver());
        Drop<DroppedItem>("BandageDrop", level, new Vector3(0.5f, 13.5f), d => d.item = Bandage());
        Drop<DroppedKey>("ShrineKeyDrop", level, new Vector3(1.5f, 13.5f), d => d.key = "KSSHRINE");
        for (int i = 0; i < 4; i++)
            Drop<DroppedItem>("PotionCache" + i, level, new Vector3(12 + 1.5f * i, 13.5f), d => d.item = Potion());
        Door<Door>("GateDoor", level, new Vector3(6, 16), "KGATE");
        Door<Door>("ShrineDoor", level, new Vector3(10, 16), "KSSHRINE");
        var twin = Door<DoubleDoor>("TwinDoor", level, new Vector3(2, 16), null);
        twin.upDoor = SpriteObj("Up", twin.transform, "DoorLeaf", new Vector3(0, 0.25f)).transform;
        twin.downDoor = SpriteObj("Down", twin.transform, "DoorLeaf", new Vector3(0, -0.25f)).transform;
        var wall = Go("Wall", level, new Vector3(6, 9));
        Collider<BoxCollider2D>(wall, false, new Vector2(4, 0.5f));
        SpriteObj("Stones", wall.transform, "StoneWall");
        var save = Go("SavePoint", level, new Vector3(9, 12));
        Collider<BoxCollider2D>(save, true, new Vector2(1, 1));
        save.Add<SavePoint>(s => s.interactPoints = new[] { new Vector2(0, -0.5f) });
        var portal = Go("Portal", level, new Vector3(3, 10));
        Collider<BoxCollider2D>(portal, true, new Vector2(1, 1));
        portal.Add<TeleportPlayer>(t =>
        {
            t.interactPoints = new[] { new Vector2(0, 0.5f) };
            t.sameMap = true; t.position = new Vector2(12, 8); t.zRotation = 180; t.blackDuration = 0.5f; t.teleportSound = "Wind";
        });
        var house = Go("HouseEntrance", level, new Vector3(9, 9));
        Collider<BoxCollider2D>(house, true, new Vector2(1, 1));
        house.Add<TeleportPlayer>(t =>
        {
            t.interactPoints = new[] { new Vector2(0, 0.5f) };
            t.sceneDestination = Interior; t.position = new Vector2(4, 4); t.zRotation = 0;
        });
        Event("Welcome", level, new Vector3(6, 11), "Welcome", StoryEvent.EventType.OnEnter, new Vector2(1, 1), "WELCOMED");
        var monk = Event("Monk", level, new Vector3(4, 11.5f), "Monk", StoryEvent.EventType.OnInteract, new Vector2(1, 1), "MET_MONK");

        var fogZone = Go("FogZone", level, new Vector3(14, 12));
        Collider<BoxCollider2D>(fogZone, true, new Vector2(2, 2));
        fogZone.Add<FogTrigger>();
        var flag = Go("BridgeFlag", level, new Vector3(14, 9));
        Collider<BoxCollider2D>(flag, true, new Vector2(2, 1));
        flag.Add<FlagTrigger>(f => f.flagSet = "CROSSED_BRIDGE");
        var nightGate = Go("NightGate", level, new Vector3(17, 12));
        Collider<BoxCollider2D>(nightGate, true, new Vector2(1, 2));
        nightGate.Add<DayNightToggle>(d => d.toggleToNight = true);
        var dawnGate = Go("DawnGate", level, new Vector3(19, 12));
        Collider<BoxCollider2D>(dawnGate, true, new Vector2(1, 2));
        dawnGate.Add<DayNightToggle>(d => d.toggleToNight = false);
        var pond = Go("Pond", level, new Vector3(14, 6));
        Collider<BoxCollider2D>(pond, true, new Vector2(2, 2));
        pond.Add<ChangeWaterScript>(c => { c.waterColor = new Color(0.1f, 0.5f, 0.3f); c.rippleColor = Color.green; c.speed = new Vector4(2, 2, 0, 0); });
        var fish = SpriteObj("Fish", level, "Fish", new Vector3(14, 5));
        Clips(fish.gameObject, ("Idle", 1));
        fish.gameObject.Add<FishScript>(f => f.radius = 1);
        var tree = SpriteObj("TreeCanopy", level, "Tree", new Vector3(11, 12));
        Collider<BoxCollider2D>(tree.gameObject, true, new Vector2(1.5f, 1.5f));
        tree.gameObject.Add<SpriteHide>();
        var lamp = Go("Lamp", level, new Vector3(8, 14));
        lamp.Add<MeshRenderer>(r => r.sharedMaterial = Mat("Light"));
        lamp.Add<Light2D>();
        var river = Go("River", level, new Vector3(12, 4));
        river.Add<AudioSource>(a => { a.clip = Clip("River", 20); a.loop = true; });
        river.Add<AmbienceSound>();
        var leaves = Go("Leaves", level, new Vector3(10, 13));
        leaves.Add<ParticleSystem>(p => { p.loop = true; p.duration = 5; });
        leaves.Add<MeshRenderer>();
        leaves.Add<ParticleSystemCulling>();

        var npc = Go("Villager", level, new Vector3(2, 12));
        npc.layer = Layer("NPCs");
        npc.Add<Rigidbody2D>();
        Collider<CircleCollider2D>(npc, false, new Vector2(0.15f, 0));
        var npcBody = SpriteObj("Body", npc.transform, "Villager");
        Clips(npcBody.gameObject, ("Idle", 1));
        npc.Add<NPC>(n => { n.spriteAnimators = new[] { npcBody.GetComponent<Animator>() }; n.patrolRadius = 1; n.speed = 0.5f; });
        monk.useCutscene = true;
        monk.cutscene = new Cutscene { offset = Vector2.zero, playerPos = new List<Vector2> { new Vector2(0, -1) }, npcs = new List<Transform> { npc.transform } };

        var enemies = Go("Enemies", level).transform;
        var drops = new[] { new CombatantAI.DropItemChance { item = DropPrefab("BandageDrop", Bandage()), probability = 1 } };
        var bandit = Fighter<EnemyMelee>("Bandit", enemies, new Vector3(20, 20), MeleeStances(), e => e.dropItems = drops);
        Fighter<EnemyKatana>("Ronin", enemies, new Vector3(26, 20), MeleeStances());
        Fighter<EnemyKnives>("Assassin", enemies, new Vector3(32, 20), MeleeStances(), e => e.dayNightTurn = CombatantAI.DayNightTurn.Night);
        Fighter<EnemyNaginata>("Monk Warrior", enemies, new Vector3(38, 20), MeleeStances(), e => e.dayNightTurn = CombatantAI.DayNightTurn.Day);
        Fighter<EnemyArcher>("Archer", enemies, new Vector3(20, 40), new[] { Stance("Idle", false), Stance("BowShoot", false) }, a =>
        {
            a.arrow = ArrowPrefab();
            a.arrowOffset = new Vector3(0, -0.3f, 0);
            a.maxRange = 6;
            a.attackCooldown = 2;
        });
        var music = Go("BanditCamp", level, new Vector3(20, 18));
        Collider<BoxCollider2D>(music, true, new Vector2(6, 3));
        music.Add<MusicTrigger>(m => { m.musicClip = Clip("Fight", 30); m.outMusicClip = Clip("Exploration", 60); m.combatantSource = bandit; });
        bandit.gameObject.Add<StoryEvent>(e => { e.storyID = "BanditDown"; e.type = StoryEvent.EventType.OnDeath; e.flagSet = "BANDIT_DOWN"; e.interactPoints = new Vector2[0]; });

        var bosses = Go("Bosses", level).transform;
        BossFighter<BossArmor>("Armor", bosses, new Vector3(40, 30), false);
        BossFighter<BossBombs>("Bomber", bosses, new Vector3(50, 30), false, b => b.bombPrefab = Bomb().GetComponent<Bomb>());
        var counter = Stance("Counter", true, 0.1f, 0.5f);
        BossFighter<BossDKatana>("TwinBlade", bosses, new Vector3(60, 30), true, b => b.counter = counter, counter);
        BossFighter<BossFans>("Dancer", bosses, new Vector3(70, 30), true, b => b.fanBoomerang = Fan());
        var shogun = BossFighter<FinalBoss>("Shogun", bosses, new Vector3(80, 30), true, b => { b.flagNeeded = "CROSSED_BRIDGE"; b.attackIndexAfterRun = 2; });
        shogun.gameObject.Add<StoryEvent>(e => { e.storyID = "Finale"; e.type = StoryEvent.EventType.OnDeath; e.flagNeeded = "CROSSED_BRIDGE"; e.interactPoints = new Vector2[0]; });
    }

    static void InteriorContent()
    {
        var level = Go("Level").transform;
        var exit = Go("HouseExit", level, new Vector3(4, 3));
        Collider<BoxCollider2D>(exit, true, new Vector2(1, 1));
        exit.Add<TeleportPlayer>(t =>
        {
            t.interactPoints = new[] { new Vector2(0, 0.5f) };
            t.sceneDestination = Exterior; t.position = new Vector2(9, 8.5f); t.zRotation = 0;
        });
        var wall = Go("ShojiWall", level, new Vector3(7, 6));
        wall.layer = Layer("DynamicShadows");
        Collider<BoxCollider2D>(wall, false, new Vector2(0.2f, 4));
        Event("Scroll", level, new Vector3(5, 6), "Scroll", StoryEvent.EventType.OnInteract, new Vector2(1, 1), "READ_SCROLL");
        Fighter<EnemyMelee>("Guard", level, new Vector3(9, 6), MeleeStances(), g => g.patrolRadius = 0);
        var save = Go("SavePoint", level, new Vector3(2, 6));
        Collider<BoxCollider2D>(save, true, new Vector2(1, 1));
        save.Add<SavePoint>(s => s.interactPoints = new[] { new Vector2(0, -0.5f) });
    }
}
