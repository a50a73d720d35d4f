/*
 * Tests the stamp and sticker reward that ends each game, and the sticker book scene. WinGame
 * builds a minimal game scene, marks a chosen set of stickers as collected, sets the stamp count
 * and starts the stamp, so each test picks how many stamps and stickers remain. The Sticker helper
 * walks the sticker popup by child names, and Playing and Shown read sound and visibility.
 * OpenBook builds the prize scene with four books of five sticker and collect slots each, applies
 * the given stickers first, and wires Next and Pre to the prize manager.
 */
using System.Linq;
using Example;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Example.Build;

/// <summary>The stamp and sticker reward every game ends in, and the sticker book.</summary>
public class RewardTests
{
    private class Game : Sc_BaseFW
    {
        /// <summary>
        /// Passes touches to the base only during StickerTime, so taps before or between reward
        /// steps are ignored.
        /// </summary>
        public override void TouchBeganEvent()
        {
            if (sceneState == SceneState.StickerTime)
            {
                base.TouchBeganEvent();
            }
        }
    }

    private static Game game;
    private static Sc_SceneManager Manager => Sc_SceneManager.Instance;
    private static Sc_PopupController Popups => Sc_PopupController.Instance;

    /// <summary>
    /// Clips are named &lt;manager&gt;_&lt;n&gt;; the check passes when any listed clip is playing.
    /// </summary>
    private static bool Playing(string manager, params int[] clips) =>
        GameObject.Find(manager).GetComponents<AudioSource>().Any(a => a.isPlaying && clips.Any(i => a.clip.name == manager + "_" + i));

    private static bool[] Shown(Transform group) => group.Cast<Transform>().Select(t => t.gameObject.activeSelf).ToArray();

    /// <summary>
    /// Walks the path from the PopupSticker root one child name at a time.
    /// </summary>
    private static Transform Sticker(params string[] path) => path.Aggregate(Popups.GetPopupObj("PopupSticker").transform, (t, n) => t.Find(n));

    /// <summary>A game won with `stamps` stamps and all but the first `left` stickers.</summary>
    private static void WinGame(int stamps, int left = 30)
    {
        // Builds the scene with a home button under BaseUI, so the test can check that the reward
        // disables it.
        Play.NewRun("Game", () =>
        {
            GameObject go = BaseScene("Game", 1);
            Button("HomeButton", GameObject.Find("BaseUI"));
            go.Add<Sc_AnimationEventController>();
            game = go.Add<Game>();
        });
        SceneManager.sceneLoaded += (s, m) => { if (s.name == Scenes.Loading) Scenes.BuildLoading(); };
        // Stickers with ids from left to 29 are marked collected: id / 5 picks the group and id %
        // 5 the item, so with left = 4, ids 0 to 3 (group 0, items 0 to 3) stay uncollected and 26
        // are collected.
        for (int id = left; id < 30; id++)
        {
            Manager.ActiveSticker(Sticker("StickerGroup").GetChild(id / 5).name, id % 5);
        }
        Manager.SetStampCount(stamps);
        // Runs with the saved count set first, so WinGame(4) makes this the fifth stamp.
        game.ActiveStamp();
    }

    [Fact]
    public void StampLocksTheUiShowsTheNewStampSavesItAndMovesOn()
    {
        WinGame(2);
        Assert.True(Playing("PopupSoundManager", 5, 6, 7));
        GameObject home = GameObject.Find("HomeButton");
        // While the stamp runs, the home button is disabled and tapping it plays no sound.
        Assert.Equal(UIButtonColor.State.Disabled, home.GetComponent<UIButton>().state);
        Host.Click(home);
        Assert.False(Playing("PopupSoundManager", 10));
        Transform stamps = GameObject.Find("StampGroup").transform;
        // Two stamps show; the third is still hidden at 0.9 s and appears by 1.0 s, playing its
        // stamp2 state under the effect.
        Assert.Equal(new[] { true, true, false, false, false }, Shown(stamps));
        Host.Seconds(0.9f);
        Assert.False(stamps.GetChild(2).gameObject.activeSelf);
        Host.Seconds(0.1f);
        Assert.Equal(new[] { true, true, true, false, false }, Shown(stamps));
        Assert.True(stamps.GetChild(2).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("stamp2"));
        Assert.Equal(stamps.GetChild(2).position, GameObject.Find("stampEffect").transform.position);
        Assert.True(Playing("PopupSoundManager", 8));
        // The new count is saved as 3.
        Assert.Equal(3, PlayerPrefs.GetInt("StampCount"));
        // The stamp popup stays open until about three seconds in, then home loads within another
        // second and the popup is gone.
        Host.Seconds(1.95f);
        Assert.True(Popups.GetPopupActiveState("PopupStamp"));
        Assert.True(Host.RunUntil(() => Host.ActiveScene == Scenes.Home, 1f));
        Assert.False(Popups.GetPopupActiveState("PopupStamp"));
    }

    [Fact]
    public void FifthStampOffersThreeNewStickersAndThePickedOneIsCollected()
    {
        WinGame(4, 4);
        Assert.True(Play.UntilOpen("PopupSticker", 3.1f));
        // The fifth stamp resets the count to 0 and hides every stamp.
        Assert.Equal(0, Manager.GetStampCount());
        Assert.DoesNotContain(true, Shown(Popups.GetPopupObj("PopupStamp").transform.Find("StampGroup")));
        GameObject[] offered = Sticker("StickerGroup").Cast<Transform>().SelectMany(g => g.Cast<Transform>()).Where(t => t.gameObject.activeSelf).Select(t => t.gameObject).ToArray();
        // With ids 0 to 3 left, all three offered stickers come from group 0, Animal, spread at x
        // = -1, 0 and 1.
        Assert.Equal(3, offered.Length);
        Assert.All(offered, o => Assert.Equal("Animal", o.transform.parent.name));
        Assert.Equal(new[] { -1f, 0f, 1f }, offered.Select(o => o.transform.position.x).OrderBy(x => x));
        Transform close = Sticker("CloseButton"), book = Sticker("StickerBtn"), mine = Sticker("LanguageGroup", "English", "Btn");
        // A tap away from the stickers shows none of the buttons.
        Host.Tap(Host.ScreenPoint(new Vector3(3f, 3f, 0f)));
        Assert.False(close.gameObject.activeSelf || book.gameObject.activeSelf || mine.gameObject.activeSelf);

        GameObject pick = offered[1];
        Host.Tap(Play.At(pick));
        Assert.True(close.gameObject.activeSelf && book.gameObject.activeSelf && mine.gameObject.activeSelf);
        Assert.Equal(pick.transform.position, GameObject.Find("Sticker_Shine").transform.position);
        Assert.True(Playing("PopupSoundManager", 9));
        Assert.True(Manager.GetPrizeState("Animal")[int.Parse(pick.name)]);
        // 26 collected before the pick, plus the picked one, makes 27.
        Assert.Equal(27, Manager.GetStickerCount());
        Host.Click(book.gameObject);
        Assert.False(Popups.GetPopupActiveState("PopupSticker"));
        Assert.True(Host.RunUntil(() => Host.ActiveScene == "PrizeScene", 1f));
    }

    [Fact]
    public void WithTwoStickersLeftBothAreOfferedWithAnotherAndCloseMovesOn()
    {
        WinGame(4, 2);
        Assert.True(Play.UntilOpen("PopupSticker", 3.1f));
        Transform animal = Sticker("StickerGroup", "Animal");
        // Only ids 0 and 1 are left, and both are offered; three stickers show in all.
        Assert.True(animal.GetChild(0).gameObject.activeSelf && animal.GetChild(1).gameObject.activeSelf);
        Assert.Equal(3, Sticker("StickerGroup").Cast<Transform>().Sum(g => Shown(g).Count(b => b)));
        Host.Tap(Play.At(animal.GetChild(0).gameObject));
        // Closing after a pick ends on home with the popup gone.
        Host.Click(Sticker("CloseButton").gameObject);
        Assert.True(Host.RunUntil(() => Host.ActiveScene == Scenes.Home && !Popups.GetPopupActiveState("PopupSticker"), 1f));
    }

    private static GameObject[] books;
    private static GameObject effect;

    private static void OpenBook(params (string book, int item)[] collected)
    {
        Play.NewRun("PrizeScene", () =>
        {
            // Stickers are applied before the scene's objects exist, so the prize manager sees
            // them when it starts.
            System.Array.ForEach(collected, c => Manager.ActiveSticker(c.book, c.item));
            GameObject fw = BaseScene("PrizeScene", 5);
            GameObject group = Obj("BookGroup");
            books = new[] { "Animal", "Toy", "Balloon", "Dessert" }.Select(n => Obj(n, group)).ToArray();
            foreach (GameObject b in books)
            {
                foreach (GameObject g in new[] { Obj("StickerGroup", b), Obj("CollectGroup", b) })
                {
                    for (int i = 0; i < 5; i++)
                    {
                        // Five slots at x = -2 to 2, tagged Sticker and given colliders so that
                        // taps reach them.
                        GameObject s = Obj(i.ToString(), g, i - 2f, -2f);
                        s.tag = "Sticker";
                        Box(s, 0.5f, 0.5f);
                    }
                }
            }
            effect = Obj("Effect");
            effect.Add<Animator>();
            fw.Add<Sc_AnimationEventController>();
            Sc_PrizeManager prize = fw.Add<Sc_PrizeManager>();
            EventDelegate.Add(Button("Next", GameObject.Find("BaseUI"), 4f, 3f).GetComponent<UIButton>().onClick, new EventDelegate(prize, "NextPrizeBook"));
            EventDelegate.Add(Button("Pre", GameObject.Find("BaseUI"), -4f, 3f).GetComponent<UIButton>().onClick, new EventDelegate(prize, "PrePrizeBook"));
        });
    }

    private static bool[] BooksShown() => books.Select(b => b.activeSelf).ToArray();

    private static GameObject Slot(int book, string group, int i) => books[book].transform.Find(group).GetChild(i).gameObject;

    [Fact]
    public void EmptyBookShowsTheFourthTurnsRoundAndATapOnNothingOpensPopupPrize()
    {
        OpenBook();
        // With no stickers, the fourth book shows, with every sticker slot hidden and every
        // collect slot shown; no effect plays.
        Assert.Equal(new[] { false, false, false, true }, BooksShown());
        Assert.DoesNotContain(true, Shown(books[3].transform.Find("StickerGroup")));
        Assert.DoesNotContain(false, Shown(books[3].transform.Find("CollectGroup")));
        Assert.False(effect.activeSelf);
        GameObject next = GameObject.Find("Next");
        Host.Click(next);
        // Next wraps from the fourth book to the first, and Pre wraps back.
        Assert.Equal(new[] { true, false, false, false }, BooksShown());
        Assert.True(Playing("SoundManager", 0));
        Host.Click(GameObject.Find("Pre"));
        Assert.Equal(new[] { false, false, false, true }, BooksShown());
        // A tap on the Next button does not count as an empty tap, while one on empty space opens
        // PopupPrize with a sound.
        Host.Tap(Play.At(next));
        Assert.False(Popups.GetPopupActiveState("PopupPrize"));
        Host.Tap(Host.ScreenPoint(new Vector3(3f, 1f, 0f)));
        Assert.True(Popups.GetPopupActiveState("PopupPrize"));
        Assert.True(Playing("SoundManager", 1, 2, 3, 4));
    }

    [Fact]
    public void NewStickerIsHighlightedCollectedOnesPulseAndEmptySlotsOpenPopupPrize()
    {
        OpenBook(("Toy", 2), ("Animal", 0));
        // Animal 0 was applied last, and the test expects its book shown with the effect on its
        // slot.
        Assert.Equal(new[] { true, false, false, false }, BooksShown());
        Assert.Equal(new[] { true, false, false, false, false }, Shown(books[0].transform.Find("StickerGroup")));
        // Each collect slot is shown exactly where its sticker slot is hidden.
        Assert.Equal(new[] { false, true, true, true, true }, Shown(books[0].transform.Find("CollectGroup")));
        Assert.Equal(new[] { false, false, true, false, false }, Shown(books[1].transform.Find("StickerGroup")));
        Assert.True(effect.activeSelf && Slot(0, "StickerGroup", 0).transform.position == effect.transform.position);
        Host.Frame(5);
        // The highlighted sticker grows above 1.2 within five frames and is back to 1 by 0.5 s.
        Assert.True(Slot(0, "StickerGroup", 0).transform.localScale.x > 1.2f);
        Host.Seconds(0.5f);
        Assert.Equal(1f, Slot(0, "StickerGroup", 0).transform.localScale.x, 3);

        Host.Click(GameObject.Find("Next"));
        GameObject toy = Slot(1, "StickerGroup", 2);
        // Tapping a collected sticker scales it up and moves the effect onto it, with a sound.
        Host.Tap(Play.At(toy));
        Host.Frame(2);
        Assert.True(toy.transform.localScale.x > 1.03f);
        Assert.Equal(toy.transform.position, effect.transform.position);
        Assert.True(effect.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("comm_effect_01"));
        Assert.True(Playing("SoundManager", 1, 2, 3, 4));
        // An empty slot tapped during the 0.5 s response opens nothing; after it, the same tap
        // opens PopupPrize.
        Host.Tap(Play.At(Slot(1, "CollectGroup", 0)));
        Assert.False(Popups.GetPopupActiveState("PopupPrize"));
        Host.Seconds(0.5f);
        Assert.Equal(1f, toy.transform.localScale.x, 3);
        Host.Tap(Play.At(Slot(1, "CollectGroup", 0)));
        Assert.True(Popups.GetPopupActiveState("PopupPrize"));
    }
}
