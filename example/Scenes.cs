/*
 * Creates, in code, the objects of the title, loading and home scenes whenever
 * SceneManager.sceneLoaded reports one of them, using the Build helpers. BuildScene picks the
 * builder by scene name. The home builder lays out the activity strip, tagging each activity by
 * its lock flag, adds the corner buttons and the persistent popup root, and only then adds
 * Sc_AnimationEventController and Sc_MainScene to the framework object, once every object they
 * look up exists. The strip and sticker layouts follow the orders that Sc_SceneManager reads back.
 */
using UnityEngine;
using UnityEngine.Video;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The objects of the scenes the start goes through (scene files are not written): the title,
    /// the loading scene, home and the persistent popup root that home holds.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// These names must equal the loaded scene's name, since BuildScene switches on it; Loading
        /// and Home are the same strings as Sc_SceneManager's strLoadingScene and strHomeScene.
        /// </summary>
        public const string Title = "TitleScene";
        public const string Loading = "LoadingScene";
        public const string Home = "MyBodyMainScene";

        /// <summary>Home strip: scene name and whether it is locked for free users, in strip order.</summary>
        public static readonly (string name, bool locked)[] Activities =
        {
            ("VideoScene", false), ("BandGame", false), ("LungGame", false), ("CircleBoardGame", true),
            ("BrainGame", true), ("SkeletonGame", true), ("EatGame", true), ("HeartGame", true),
            ("DigestionGame", true), ("ImmuneGame", true),
        };

        /// <summary>
        /// Same order as the Language enum (0 English to 4 Spanish); these strings name the
        /// language buttons and each popup's language variants.
        /// </summary>
        private static readonly string[] Languages = { "English", "Korea", "China", "Japan", "Spain" };

        /// <summary>Builds the named scene; a scene this host does not know stays empty.</summary>
        public static void BuildScene(string name)
        {
            // Any other name matches no case, so nothing is built for it.
            switch (name)
            {
                case Title:
                    BuildTitle();
                    break;
                case Loading:
                    BuildLoading();
                    break;
                case Home:
                    BuildHome();
                    break;
            }
        }

        /// <summary>The background music the title holds; it stays across scene loads.</summary>
        public static void BuildMusic()
        {
            GameObject bgm = Obj("MainBGM");
            AudioSource music = bgm.Add<AudioSource>();
            // Build.Clip at 1000 samples a second gives 30 × 1000 = 30000 samples, looped.
            music.clip = Clip("bgm", 30f);
            music.loop = true;
            bgm.Add<Sc_MainBGM>();
        }

        public static void BuildTitle()
        {
            BuildMusic();
            GameObject uiRoot = Obj("UI Root");
            uiRoot.Add<UIRoot>();
            GameObject bgGroup = Obj("TitleBgGroup", uiRoot);
            foreach (string group in new[] { "zh", "other" })
            {
                GameObject g = Obj(group, bgGroup);
                foreach (string size in new[] { "960640", "1136640", "20481536", "27321536", "33261536" })
                {
                    Obj(size, g);
                }
            }
            GameObject video = Obj("VideoPlayer");
            video.Add<AudioSource>();
            video.Add<VideoPlayer>();
            Obj("title").Add<Animator>();
            Obj("LetterBox");
            Sounds(Obj("SoundManager"), 5);
            GameObject title = Obj("TitleScene");
            title.Add<Sc_AnimationEventController>();
            // AddComponent on an active object runs Awake at once, so uiRootTitle is set only
            // after Awake; Start and later calls see it.
            title.Add<Sc_TitleScene>().uiRootTitle = uiRoot;
        }

        public static void BuildLoading()
        {
            GameObject bar = Obj("LoadingBar");
            // The bar starts hidden; the loading scene itself is what shows it.
            bar.SetActive(false);
            GameObject pre = Obj("PreScene");
            pre.Add<UITexture>();
            pre.Add<UIStretch>();
            // Like the title, the fields are set after Awake has already run.
            Sc_LoadingScene loading = Obj("LoadingScene").Add<Sc_LoadingScene>();
            loading.loadingBar = bar;
            loading.preScene = pre;
        }

        /// <summary>
        /// Home: the activity strip under an NGUI root (scale 2 / height, camera size 1), the
        /// home buttons and the persistent popup root, which a later home load destroys again.
        /// </summary>
        public static GameObject BuildHome()
        {
            // BaseScene returns the framework object still bare; its components go on last, at the
            // end of this method.
            GameObject fw = BaseScene(Home, 6);
            // A size of 1 makes the view 2 world units high, and the root scale 2/1080 turns 1080
            // UI units into 2 world units, so a 1080-high layout fills the screen.
            UnityEngine.Camera.main.orthographicSize = 1f;
            GameObject uiRoot = Obj("UI Root");
            uiRoot.Add<UIRoot>().manualWidth = 1920;
            uiRoot.transform.localScale = Vector3.one * (2f / 1080f);
            // Program waits for MainObjectGroup, and Sc_SceneManager.RecordHomeStrip reads
            // SceneGroup's children in order as the strip.
            GameObject sceneGroup = Obj("SceneGroup", Obj("MainObjectGroup", uiRoot));
            for (int i = 0; i < Activities.Length; i++)
            {
                // Activity i sits at x = 900 + 850·i: 900 for the first, 8550 for the tenth.
                GameObject activity = Obj(Activities[i].name, sceneGroup, 900f + 850f * i, 0f);
                // RecordHomeStrip treats an activity tagged NonFreeContents as locked.
                activity.tag = Activities[i].locked ? "NonFreeContents" : "FreeContents";
                Box(activity, 400f, 400f);
                if (Activities[i].locked)
                {
                    Obj("Lock", activity);
                }
            }
            Obj("TitleName", Obj("Title", uiRoot)).Add<UISprite>();
            Button("MoreApps", uiRoot, 800f, 450f);
            Button("InfoButton", uiRoot, -800f, 450f);
            Button("PrizeButton", uiRoot, 800f, -450f);
            GameObject languages = Obj("LanguageButtonGroup", uiRoot, -800f, -450f);
            foreach (string language in Languages)
            {
                Button(language, languages);
            }
            // The popup root is built before Sc_MainScene is added, so the framework finds it.
            BuildPopupRoot();
            fw.Add<Sc_AnimationEventController>();
            fw.Add<Sc_MainScene>();
            return fw;
        }

        /// <summary>
        /// The persistent popup root (its controller keeps the first instance): the popup sound
        /// manager with its 16 clips and every popup under PopupUI.
        /// </summary>
        public static GameObject BuildPopupRoot()
        {
            GameObject root = Obj("PopupRoot");
            // The popup sound manager holds 16 common clips and no language clips.
            Sounds(Obj("PopupSoundManager", root), 16);
            GameObject ui = Obj("PopupUI", root);

            GameObject info = Popup("PopupInfo", ui, "RestoreBtn");
            Button("QRBtn", info);
            // A null variantButton gives variants with no button.
            Popup("PopupPrize", ui, null);
            Obj("PriceLable", Popup("PopupBuy", ui, "BuyBtn")).Add<UILabel>();
            Obj("PopupInfoGuide", ui);
            Obj("PopupPrizeGuide", ui);
            Obj("PopupMoreInfo", ui);

            GameObject stamp = Obj("PopupStamp", ui);
            GameObject stamps = Obj("StampGroup", stamp);
            for (int i = 0; i < 5; i++)
            {
                // Five stamps at x = −2 to 2, hidden and each with its own Animator.
                GameObject s = Obj("stamp" + i, stamps, i - 2f, 0f);
                s.Add<Animator>();
                s.SetActive(false);
            }
            Obj("stampEffect", stamp);

            GameObject sticker = Popup("PopupSticker", ui, "Btn");
            GameObject positions = Obj("StickerPosGroup", sticker);
            for (int i = 0; i < 3; i++)
            {
                // Three positions at x = −1, 0 and 1.
                Obj("Pos" + i, positions, i - 1f, 0f);
            }
            GameObject groups = Obj("StickerGroup", sticker);
            // Same order as Sc_SceneManager.lstStickerGroup, with five items each named 0 to 4, so
            // sticker id = group × 5 + item; Fruit item 3 is id 4 × 5 + 3 = 23.
            foreach (string group in new[] { "Animal", "Toy", "Balloon", "Dessert", "Fruit", "Fish" })
            {
                GameObject g = Obj(group, groups);
                for (int i = 0; i < 5; i++)
                {
                    GameObject item = Obj(i.ToString(), g);
                    item.tag = "Sticker";
                    Box(item, 0.5f, 0.5f);
                }
            }
            Obj("Sticker_Shine", sticker);
            Button("StickerBtn", sticker);

            // The controller goes on after all the children it manages exist.
            root.Add<Sc_PopupController>();
            return root;
        }

        /// <summary>A popup with a CloseButton that has its sound, and five language variants, the Korean one shown.</summary>
        private static GameObject Popup(string name, GameObject ui, string variantButton)
        {
            GameObject popup = Obj(name, ui);
            // The close clip takes Clip's default 0.2 s, which is 200 samples.
            Button("CloseButton", popup).Add<AudioSource>().clip = Clip("close");
            GameObject group = Obj("LanguageGroup", popup);
            foreach (string language in Languages)
            {
                GameObject variant = Obj(language, group);
                // Only the Korea variant starts shown, whatever language is saved.
                variant.SetActive(language == "Korea");
                if (variantButton != null)
                {
                    Button(variantButton, variant);
                }
            }
            return popup;
        }
    }
}
