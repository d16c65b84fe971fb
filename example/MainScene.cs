// The game's main scene, built in code as the scene file would hold it: the track, the player, the
// UI, the managers and the prefabs the code loads, then loaded through the engine stand-in.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using CalriZo;
using MeldeRio;
using SIS;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.SceneKit;

namespace Example
{
    /// <summary>
    /// Load builds every object of the scene in code, registering prefabs as it goes, and then
    /// hands the scene to the engine. Track, Hud and the screen builders read references that Load
    /// has already set on the GameManager.
    /// </summary>
    public static class MainScene
    {
        // Where each block of the two sets lands on the track (z); blocks 1 and 4 of a set are
        // tagged kill and strike as lightning, the others fall. A hop keeps the feet above a
        // block's top for about 5.9 units of z and the track is 14.25 long, so one hop a loop is
        // all there is room for: each set lies within 2.5 units, and one hop clears all six blocks.
        static readonly float[][] BlockSpots = { new[] { 9f, 7.5f, 10f, 8f, 9.5f, 8.5f }, new[] { 6.5f, 5f, 7.5f, 5.5f, 7f, 6f } };
        /// <summary>
        /// Both block-set roots sit here. Blocks subtracts this position, so each block's world
        /// position comes out at its landing spot plus 11 units of height.
        /// </summary>
        static readonly Vector3 BlockSetPosition = new Vector3(1.3f, 9f, 8.5f);

        /// <summary>
        /// The engine is reset with the save folder and a scene is begun before anything is built;
        /// LoadScene comes only after every object exists. The resource prefabs come first, and
        /// they read the Catalog text asset.
        /// </summary>
        public static void Load(string dataPath)
        {
            Engine.Reset(dataPath);
            Engine.BeginScene();
            ResourcePrefabs();

            var gm = new GameObject("GameManager").AddComponent<GameManager>();
            gm.Timing = 0.018f;
            // Five glow colours, given as RGB values; the first also serves as the starting glow
            // colour below.
            gm.GlowColors = new[] { new Color(0, 0.9f, 1), new Color(1, 0.2f, 0.6f), new Color(0.4f, 1, 0.2f), new Color(1, 0.8f, 0), new Color(0.6f, 0.3f, 1) };
            // As the scene holds it: the first glow colour, which the leaderboard panel reads at load.
            gm.glowCol = gm.GlowColors[0];
            Track(gm);

            var ui = new GameObject("UIManager").AddComponent<uiManager>();
            // This must come before Hud, which copies gm.UIManager into the leaderboard panel.
            gm.UIManager = ui;
            ui.UICanvas = new GameObject("UICanvas", typeof(RectTransform));
            Transform page = Ui("Page", ui.UICanvas.transform).transform;
            // The HUD and the shops are parented under this page, so they take the sizing that
            // SetCanvasSize applies to PageContent.
            ui.UICanvas.AddComponent<SetCanvasSize>().PageContent = (RectTransform)page;
            Hud(gm, page);
            ui.UICanvasLoading = Ui("Loading", ui.UICanvas.transform, typeof(Image));
            ui.UICanvasLoading.SetActive(false);
            // Each screen is built at the root and registered as a prefab, and the UI manager
            // keeps the returned root.
            ui.MainMenuPrefab = MainMenu();
            ui.ContinuePrefab = ContinueScreen();
            ui.GameOverPrefab = GameOverScreen();
            ui.OptionsPrefab = OptionsScreen();

            Shops(page);
            new GameObject("AdManager").AddComponent<AdManager>().GamesNeeded = 3;
            new GameObject("GameAnalytics", typeof(GameAnalytics));
            new GameObject("IAPListener", typeof(SelriniaIAPListener));
            new GameObject("EventSystem", typeof(EventSystem));
            Engine.LoadScene();
        }

        /// <summary>
        /// The floor, the player with its camera and arms, the gate, the block sets and the lights.
        /// </summary>
        static void Track(GameManager gm)
        {
            // The floor box is 6 wide and 40 long, centred at y -0.5 and z 7.5. Its top is at y 0
            // and it spans z -12.5 to 27.5, covering the whole track.
            GameObject floor = Obj("Floor", null, new Vector3(0, -0.5f, 7.5f));
            floor.tag = "floor";
            Box(floor, new Vector3(6, 1, 40), false);
            gm.WorldFloor = Obj("WorldFloor", null, new Vector3(-1.18f, 2.31f, -15));
            gm.floorLight = Obj("FloorLight", null, Vector3.zero).AddComponent<floorBright>();

            // The body's centre is at 0.9 and its box is 1.8 tall, so its feet start on the floor
            // top at y 0.
            GameObject body = Obj("Player", null, new Vector3(0, 0.9f, 0), typeof(Rigidbody), typeof(Animator));
            Box(body, new Vector3(0.5f, 1.8f, 0.5f), false);
            var anim = body.AddComponent<Animation>();
            // Two camera clips, of 0.5 s and 1 s, with no end events.
            Clip(anim, "CameraRun", 0.5f);
            Clip(anim, "CameraRunLong", 1f);
            var player = body.AddComponent<PlayerLooper>();
            // The player starts on the floor, as saved in the scene.
            Set(player, "_grounded", true);
            player.animator = body.GetComponent<Animator>();
            player.CameraObj = Obj("Main Camera", body.transform, new Vector3(0.21f, 0.12f, -0.335f), typeof(Camera));
            player.CameraObj.tag = "MainCamera";
            player.Arms = Obj("Arms", player.CameraObj.transform, new Vector3(0, -0.446f, 0.341f));
            // Each empty array field of the player gets two elements, both under the arms.
            Fill(player, null, new[] { player.Arms.transform, player.Arms.transform });
            // hitPart exists only because Fill created it, so this line must come after Fill.
            player.hitPart.SetActive(false);
            gm.player = player;

            // The gate's trigger box is 6×3×1 centred at z 15, so it spans z 14.5 to 15.5, at the
            // far end of the floor.
            GameObject gate = Obj("LooperGate", null, new Vector3(0, 1.5f, 15));
            Box(gate, new Vector3(6, 3, 1), true);
            // Fill makes the gate's empty references, and then an Image is added to the object
            // made for introImage.
            Fill(gate.AddComponent<looperGate>()).introImage.gameObject.AddComponent<Image>();
            gm.looperGateObj = gate;

            var dropper = new GameObject("Dropper").AddComponent<Dropper>();
            // There is one root per spot list, and both roots sit at BlockSetPosition; the index
            // is unused here.
            dropper.BlocksObjs = BlockSpots.Select((spots, i) => Obj("Blocks" + i, null, BlockSetPosition)).ToArray();
            dropper.Blocks = Blocks(dropper.BlocksObjs[0].transform, BlockSpots[0]);
            dropper.Blocks1 = Blocks(dropper.BlocksObjs[1].transform, BlockSpots[1]);
            // The third set is left empty, with no blocks.
            dropper.Blocks2 = new GameObject[0];
            dropper.blockBlur = Obj("BlockBlur", null, Vector3.zero, typeof(MeshRenderer));
            dropper.blockBlur.transform.localScale = new Vector3(0.629534f, 0.629534f, 0.629534f);
            dropper.blockBlur.SetActive(false);
            // The tutorial sits at y 30 with a 3×3×6 trigger and starts inactive.
            dropper.tutorial = Obj("Tutorial", null, new Vector3(0, 30, 0));
            dropper.tutorial.AddComponent<tutorial>().colliderBox = Box(dropper.tutorial, new Vector3(3, 3, 6), true);
            dropper.tutorial.SetActive(false);
            gm.dropper = dropper;

            gm.Glow = Obj("Glow", null, Vector3.zero, typeof(MeshRenderer));
            gm.Glow.GetComponent<Renderer>().sharedMaterial = Mat("Glow");
            gm.Directional = Obj("Directional Light", null, new Vector3(0, 10, 0), typeof(Light)).GetComponent<Light>();
            gm.particles = Obj("Particles", null, Vector3.zero, typeof(ParticleSystem));
            gm.particles50 = Obj("Particles50", null, Vector3.zero, typeof(ParticleSystem));
            gm.particles50.SetActive(false);
            gm.light_1 = Mat("Light1");
            gm.electric = Mat("Electric");
        }

        /// <summary>
        /// One set of blocks, each a kill trigger 11 units above its landing spot on the track.
        /// </summary>
        static GameObject[] Blocks(Transform set, float[] spots)
        {
            // Each spot in the list becomes one block, named by its index.
            return spots.Select((z, i) =>
            {
                var landing = new Vector3(0, 0.5f, z);
                // For spot z 9 the local offset is (0, 0.5, 9) + (0, 11, 0) - (1.3, 9, 8.5) =
                // (-1.3, 2.5, 0.5), which puts the block at world (0, 11.5, 9).
                GameObject block = Obj("Block" + i, set, landing + new Vector3(0, 11, 0) - BlockSetPosition, typeof(MeshRenderer), typeof(kill));
                Box(block, new Vector3(2, 1, 1), true);
                // Only indices 1 and 4 of the six pass this test.
                if (i % 3 == 1)
                {
                    block.tag = "kill";
                    for (int c = 0; c < 5; c++)
                    {
                        GameObject part = Obj("Strike" + c, block.transform, Vector3.zero, typeof(MeshRenderer));
                        part.GetComponent<Renderer>().sharedMaterial = Mat("Strike");
                        // Each of these blocks gets five Strike children sharing one Strike
                        // material. Only children 0 and 2 start active.
                        part.SetActive(c == 0 || c == 2);
                    }
                }
                return block;
            }).ToArray();
        }

        /// <summary>
        /// The labels and panels of the scene's own canvas.
        /// </summary>
        static void Hud(GameManager gm, Transform page)
        {
            gm.creditText = Ui<Text>("Credits", page);
            // As the scene holds it: a plain number, which a purchase confirmed before the intro parses.
            gm.creditText.text = "0";
            gm.creditImage = Ui<Image>("CreditImage", page).rectTransform;
            gm.creditUp = Ui<Image>("CreditUp", page).rectTransform;
            gm.creditBackerUp = Ui<Text>("CreditBackerUp", page).rectTransform;
            gm.continueObj = Ui("ContinueCount", page);
            // The ring and the count are children of ContinueCount, so they show and hide with it.
            gm.continueRing = Ui<Image>("Ring", gm.continueObj.transform);
            gm.continueCount = Ui<Text>("Count", gm.continueObj.transform);
            // Fill gives each empty reference of these managers its own child object, under that
            // manager's own object.
            gm.Best = Fill(Ui<BestManager>("Best", page));
            gm.TutorialManager = Fill(Ui<TutorialManager>("Tutorial", page));
            // The flash component is given the rect of a separate image object next to it on the
            // page.
            Ui<flash>("Flash", page).Flash = Ui<Image>("FlashImage", page).rectTransform;

            var leader = Ui<LeaderUIManager>("Leaderboard", page);
            // The leaderboard clip runs for 0.5 s and calls Home when it ends.
            Clip(leader.gameObject.AddComponent<Animation>(), "leaderboard", 0.5f, "Home");
            // This is the manager made in Load, which set it on the GameManager before Hud ran.
            leader.UIManager = gm.UIManager;
            Fill(leader);
        }

        static GameObject MainMenu()
        {
            // With no parent, the menu is a root object, which then becomes a prefab.
            var menu = Ui<MenuUIManager>("MainMenu", null);
            menu.gameObject.tag = "Ignore";
            menu.Holder = (RectTransform)Ui("Holder", menu.transform).transform;
            // Only the PLAY button is kept in a field; the other buttons carry captions only.
            menu.StartObj = Button("Start", menu.Holder, "PLAY");
            Button("Shop", menu.Holder, "CREDITS");
            Button("Store", menu.Holder, "LOOKS");
            Button("Leaderboard", menu.Holder, "LEADERBOARD");
            Button("Achievements", menu.Holder, "ACHIEVEMENTS");
            Button("Options", menu.Holder, "OPTIONS");
            menu.Hand = Ui<Image>("Hand", menu.transform).rectTransform;
            menu.Backer = Ui<Image>("Backer", menu.transform).rectTransform;
            return Prefab(menu.gameObject);
        }

        static GameObject ContinueScreen()
        {
            var screen = Ui<ContinueUIManager>("Continue", null);
            screen.ContinueHolder = Ui("ContinueHolder", screen.transform);
            screen.PostAdHolder = Ui("PostAdHolder", screen.transform);
            // Fill creates the screen's empty references under ContinueHolder. The moves that
            // follow need those objects to exist, so they must come after Fill.
            Fill(screen, screen.ContinueHolder.transform);
            screen.PostAdWindow.transform.SetParent(screen.PostAdHolder.transform, false);
            screen.AdButton.transform.SetParent(screen.AdGameObject.transform, false);
            screen.CreditsRemaining.transform.SetParent(screen.CreditsRemainingObj.transform, false);
            screen.BackerContinueText.transform.SetParent(screen.BackerContinueButton.transform, false);
            Ui<Text>("Caption", screen.AdButton.transform).text = "WATCH AD";
            Ui<Text>("Caption", screen.BackerButton.transform).text = "BECOME A BACKER";
            // The two Continue buttons share a name but sit in different holders, one for before
            // the ad and one for after it.
            Button("Continue", screen.ContinueHolder.transform, "CONTINUE");
            Button("Continue", screen.PostAdHolder.transform, "CONTINUE");
            return Prefab(screen.gameObject);
        }

        static GameObject GameOverScreen()
        {
            var screen = Ui<GameOverUIManager>("GameOver", null);
            var anim = screen.gameObject.AddComponent<Animation>();
            // Both clips last 0.5 s and call the named method when they end.
            Clip(anim, "congrats", 0.5f, "TottleCongrats");
            Clip(anim, "audiocontrol", 0.5f, "HideAudio");
            screen.Vertical = Ui("Vertical", screen.transform);
            screen.Horizontal = Ui("Horizontal", screen.transform);
            screen.Horizontal.SetActive(false);
            // The vertical layout starts as the active one and the horizontal one is hidden.
            screen.ActiveUI = screen.Vertical;
            Transform[] layouts = { screen.Vertical.transform, screen.Horizontal.transform };
            // Each of these arrays has two entries: index 0 sits in the vertical layout and index
            // 1 in the horizontal one.
            screen.Best = layouts.Select(l => Ui<Text>("Best", l)).ToArray();
            screen.Bestobj = screen.Best.Select(t => t.gameObject).ToArray();
            screen.RatePulse = layouts.Select(l => Ui<Image>("RatePulse", l).rectTransform).ToArray();
            screen.ReplayButton = layouts.Select(l => Button("Replay", l, "REPLAY")).ToArray();
            screen.CongratsMessage = Ui("CongratsMessage", screen.transform, typeof(Image));
            screen.audioWindowObj = Ui<Image>("AudioWindow", screen.transform).rectTransform;
            // With the layouts as array parents, each array still empty gets element 0 under
            // Vertical and element 1 under Horizontal, matching the arrays set above. Single
            // references go under the screen's own root.
            Fill(screen, null, layouts);
            // Start sets these itself, so the reveal of the layout leaves them alone.
            foreach (GameObject own in screen.stats.Concat(screen.AudioOn.Concat(screen.AudioOff).Select(i => i.gameObject)))
            {
                own.tag = "Ignore";
            }
            screen.CongratsMessage.SetActive(false);
            screen.CongratsDarken.SetActive(false);
            // The two labels that Fill made under the root are moved into the audio window.
            screen.fxText.transform.SetParent(screen.audioWindowObj, false);
            screen.musicText.transform.SetParent(screen.audioWindowObj, false);
            foreach (Transform l in layouts)
            {
                Button("Home", l, "HOME");
            }
            return Prefab(screen.gameObject);
        }

        static GameObject OptionsScreen()
        {
            // Fill runs first so that every toggle read below exists.
            var options = Fill(Ui<OptionsManager>("Options", null));
            var toggles = new (Toggle toggle, string handler, string caption)[]
            {
                (options.HandsToggle, "ShowHands_OnChange", "ARMS"),
                (options.ShakeToggle, "Shake_OnChange", "SHAKE"),
                (options.MusicToggle, "Music_OnChange", "MUSIC"),
                (options.SFXToggle, "SFX_OnChange", "EFFECTS"),
                (options.Backertoggle, "Backer_OnChange", "BACKER"),
            };
            foreach (var (toggle, handler, caption) in toggles)
            {
                // The listener is stored persistently on the toggle's change event and names the
                // handler method on the options manager.
                toggle.onValueChanged.AddPersistentListener(options, handler);
                Ui<Text>("Caption", toggle.transform).text = caption;
            }
            Button("Close", options.transform, "CLOSE");
            return Prefab(options.gameObject);
        }

        /// <summary>
        /// The credits shop, the store of looks, the backer window, and the SIS managers that fill them.
        /// </summary>
        static void Shops(Transform page)
        {
            var shop = Ui<ShopUIManager>("Shop", page);
            // The shop clip lasts 0.5 s and calls CloseShopIns when it ends.
            Clip(shop.gameObject.AddComponent<Animation>(), "shop", 0.5f, "CloseShopIns");
            shop.ShopUI = Ui("ShopUI", shop.transform);
            shop.ShopHolder = (RectTransform)Ui("ShopHolder", shop.ShopUI.transform).transform;
            shop.Container = Ui("Container", shop.ShopHolder).transform;
            shop.BackerPrompt = Ui("BackerPrompt", shop.ShopUI.transform);
            shop.backerPrimptBackground = Ui<Image>("Background", shop.BackerPrompt.transform);
            shop.backerVideoText = Ui<Text>("VideoText", shop.BackerPrompt.transform);
            shop.message = Ui<Image>("Message", shop.ShopUI.transform);
            // The message starts hidden; the same object becomes the ShopManager's message window
            // below.
            shop.message.gameObject.SetActive(false);
            // The shop's remaining empty references are made under ShopUI.
            Fill(shop, shop.ShopUI.transform);
            Button("Close", shop.ShopUI.transform, "CLOSE");

            var store = Ui<StoreUIManager>("Store", page);
            store.StoreUI = Ui("StoreUI", store.transform);
            Button("Arms", store.StoreUI.transform, "ARMS");
            Button("Hands", store.StoreUI.transform, "HANDS");
            Button("Close", store.StoreUI.transform, "CLOSE");
            store.ArmsDepUI = Ui("ArmsDepUI", store.transform);
            store.ContainerArms = Ui("ContainerArms", store.ArmsDepUI.transform);
            store.HandsDepUI = Ui("HandsDepUI", store.transform);
            store.ContainerHands = Ui("ContainerHands", store.HandsDepUI.transform);
            store.MessageWindow = Ui("MessageWindow", store.transform);
            store.MessageBackground = Ui<Image>("Background", store.MessageWindow.transform);
            store.Message = Ui<Text>("Message", store.MessageWindow.transform);
            store.MessageWindow.SetActive(false);
            // Fill returns the store, so its Darken can be hidden on the same line.
            Fill(store).Darken.SetActive(false);

            var backer = Ui<BackerUIMenuManager>("BackerMenu", page);
            backer.BackerUI = Ui("BackerUI", backer.transform);
            backer.AdHolder = Ui("AdHolder", backer.BackerUI.transform);
            Button("Backer", backer.BackerUI.transform, "BECOME A BACKER");
            // Both array elements go under BackerUI, and the thanks panel starts hidden.
            Fill(backer, null, new[] { backer.BackerUI.transform, backer.BackerUI.transform }).BackerThanks.SetActive(false);

            new GameObject("IAPManager", typeof(IAPManager));
            // The receipt server is a setting: LOOPER_RECEIPT_URL, else a port on this machine.
            var validator = new GameObject("ReceiptValidator").AddComponent<ReceiptValidatorServer>();
            validator.verificationType = VerificationType.both;
            validator.serverUrl = System.Environment.GetEnvironmentVariable("LOOPER_RECEIPT_URL") ?? "http://localhost:8080/receipts";
            new GameObject("DBManager", typeof(DBManager));
            var shopManager = new GameObject("ShopManager").AddComponent<ShopManager>();
            shopManager.messageWindow = shop.message.gameObject;
            shopManager.messageText = Ui<Text>("Text", shop.message.transform);
            // The credit pack and the look item are built at the root and registered as prefabs.
            // The containers below use them as item templates.
            var pack = Fill(Ui<LoopsIAPItem>("CreditPack", null));
            // The backer mark is an image under the pack's description.
            Ui("BackerMark", pack.description.transform, typeof(Image));
            var garment = Fill(Ui<GarmentIAPItem>("Look", null));
            Prefab(pack.gameObject);
            Prefab(garment.gameObject);
            // Arms and hands share one look prefab and differ only in the container they fill.
            shopManager.containers = new List<ShopContainer>
            {
                new ShopContainer { category = "credits", parent = shop.Container, prefab = pack },
                new ShopContainer { category = "arms", parent = store.ContainerArms.transform, prefab = garment },
                new ShopContainer { category = "hands", parent = store.ContainerHands.transform, prefab = garment },
            };
        }

        /// <summary>
        /// The prefabs the code loads by path: ScoreManager, SelriniaPromo and each look of the catalog.
        /// </summary>
        static void ResourcePrefabs()
        {
            // The achievements UI is a child of the ScoreManager root, so the prefab registered
            // below includes it.
            var scores = new GameObject("ScoreManager");
            var achievementsUi = Ui<MeldeRioUi>("AchievementsUi", scores.transform);
            achievementsUi.Panel = Ui("Panel", achievementsUi.transform, typeof(Image));
            achievementsUi.List = Ui<Text>("List", achievementsUi.Panel.transform);
            Button("Close", achievementsUi.Panel.transform, "CLOSE");
            var manager = scores.AddComponent<ScoreManager>();
            // There are four loop totals, then two ids for each n from 5 to 50 in steps of 5
            // ("loop5" and "loop5clean", and so on), then four jump totals: 4 + 20 + 4 = 28
            // achievements.
            var ids = new List<(string, int)> { ("firstloop", 1), ("100loops", 100), ("1000loops", 1000), ("10000loops", 10000) };
            for (int n = 5; n <= 50; n += 5)
            {
                ids.Add(("loop" + n, 1));
                ids.Add(("loop" + n + "clean", 1));
            }
            ids.AddRange(new[] { ("firstjump", 1), ("100jumps", 100), ("1000jumps", 1000), ("10000jumps", 10000) });
            // Each achievement gets two platform ids: the GooglePlay one has "gp_" added, as in
            // "gp_firstloop", and the Selrinia one is the id itself.
            manager.Achievements = ids.Select(a => new AchievementStore
            {
                Id = a.Item1,
                CompletedAtValue = a.Item2,
                ScoreIds = new List<BaseScoreId>
                {
                    new BaseScoreId { Platform = ScorePlatforms.GooglePlay, Id = "gp_" + a.Item1 },
                    new BaseScoreId { Platform = ScorePlatforms.Selrinia, Id = a.Item1 },
                },
            }).ToList();
            // There are three leaderboards with integer scores, each titled with its id and given
            // the same pair of platform ids.
            manager.Leaderboards = new[] { "Loops", "Streak", "CleanLoops" }.Select(id => new LeaderboardStore
            {
                Id = id,
                Title = id,
                ScoreFormat = LeaderboardScoreFormats.Int,
                ScoreIds = new List<LeaderboardScoreId>
                {
                    new LeaderboardScoreId { Platform = ScorePlatforms.GooglePlay, Id = "gp_" + id },
                    new LeaderboardScoreId { Platform = ScorePlatforms.Selrinia, Id = id },
                },
            }).ToList();
            Prefab(scores, "ScoreManager");

            var promo = new GameObject("SelriniaPromo").AddComponent<MelviRo.SelriniaPromo>();
            Fill(promo);
            Prefab(promo.gameObject, "SelriniaPromo");

            // The catalog must hold a "products" array whose entries have a "category" string;
            // GetProperty throws when a property is missing. Only arms and hands products become
            // prefabs.
            var catalog = JsonDocument.Parse(Resources.Load<TextAsset>("Catalog").text);
            foreach (JsonElement product in catalog.RootElement.GetProperty("products").EnumerateArray())
            {
                string category = product.GetProperty("category").GetString();
                if (category == "arms" || category == "hands")
                {
                    // The description names the look, and the prefab path is "Arms/" or "Hands/"
                    // plus that name. Its two skins get a mesh and a material named with the look
                    // plus 0 or 1.
                    string look = product.GetProperty("description").GetString();
                    var root = new GameObject(look);
                    GameObject model = Obj("Model", root.transform, Vector3.zero);
                    for (int i = 0; i < 2; i++)
                    {
                        var skin = Obj("Skin" + i, model.transform, Vector3.zero).AddComponent<SkinnedMeshRenderer>();
                        skin.sharedMesh = new Mesh { name = look + i };
                        skin.sharedMaterial = Mat(look + i);
                    }
                    Prefab(root, (category == "arms" ? "Arms/" : "Hands/") + look);
                }
            }
        }

        /// <summary>
        /// The root is returned so callers can keep it in a prefab field; path is passed straight
        /// through to MakePrefab, and most callers give none.
        /// </summary>
        static GameObject Prefab(GameObject root, string path = null)
        {
            Engine.MakePrefab(root, path);
            return root;
        }
    }
}
