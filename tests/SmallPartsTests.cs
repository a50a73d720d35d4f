/*
 * Each test starts from a host reset and sets the device language through host settings. The
 * contents language is taken once from the device and then stored, and only some languages are
 * accepted. Resource paths are tried in a per-language folder before the base path. A button and a
 * dropdown switch the localization language. Native dialogs show keys looked up in the current
 * language, and an inventory is filled from item databases at start and changed through clicks.
 */
using System.Linq;
using I2.Loc;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZaldeVik;
using static Example.Build;

/// <summary>Languages, localized resources, native popups, the inventory examples.</summary>
public class SmallPartsTests
{
    [Fact]
    public void ContentsLanguageStoresAUsableDeviceLanguageKeepsSetOnesAndRefusesOthers()
    {
        Host.Reset();
        Host.Setting("STANDIN_LANGUAGE", "Russian");
        // Russian is usable, so it is stored on first read. Later device changes do not alter it,
        // Spanish is refused, and French is accepted and kept across a restart without reinstall.
        Assert.Equal(SystemLanguage.Russian, LanguageManager.ContentsLanguage);
        Host.Setting("STANDIN_LANGUAGE", "German");
        Assert.Equal(SystemLanguage.Russian, LanguageManager.ContentsLanguage);
        LanguageManager.ContentsLanguage = SystemLanguage.Spanish;
        Assert.Equal(SystemLanguage.Russian, LanguageManager.ContentsLanguage);
        LanguageManager.ContentsLanguage = SystemLanguage.French;
        Host.Reset(newInstall: false);
        Assert.Equal(SystemLanguage.French, LanguageManager.ContentsLanguage);

        Host.Reset();
        Host.Setting("STANDIN_LANGUAGE", "German");
        // German is not usable for contents, so a fresh install falls back to English. The
        // language code still follows the device and gives "de".
        Assert.Equal(SystemLanguage.English, LanguageManager.ContentsLanguage);
        Assert.Equal("de", LanguageManager.GetLanguageCode());
        Assert.Equal("ro", LanguageManager.GetLanguageCode(SystemLanguage.Romanian));
        Assert.Equal("zh", LanguageManager.GetLanguageCode(SystemLanguage.ChineseSimplified));
        // SerboCroatian has no code of its own here and falls back to "en".
        Assert.Equal("en", LanguageManager.GetLanguageCode(SystemLanguage.SerboCroatian));
    }

    [Fact]
    public void ResourceLoaderPrefersTheLanguageFolderThenTheBaseFileAndLogsAMiss()
    {
        Host.Reset();
        Host.Setting("STANDIN_LANGUAGE", "Korean");
        Sprite korean = Resources.Load<Sprite>("KidsLock/Images/res-ko/title");
        Sprite plain = Resources.Load<Sprite>("KidsLock/Images/title");
        Assert.NotNull(korean);
        Assert.NotNull(plain);
        // With a Korean device, the plain path resolves to the res-ko variant. Asking for Korean
        // explicitly gives the same sprite, and asking for French falls back to the base file.
        Assert.Same(korean, ResourceLoader.Load<Sprite>("KidsLock/Images/title"));
        Assert.Same(korean, ResourceLoader.Load<Sprite>("KidsLock/Images/title", SystemLanguage.Korean));
        Assert.Same(plain, ResourceLoader.Load<Sprite>("KidsLock/Images/title", SystemLanguage.French));
        Assert.Same(Resources.Load("KidsLock/KidsLock"), ResourceLoader.Load<GameObject>("KidsLock/KidsLock"));
        Assert.Null(ResourceLoader.Load<Sprite>("KidsLock/Images/nothing", SystemLanguage.Korean));
        // A path found in neither place returns null and writes the path to the log.
        Assert.Contains(Host.Log, l => l.Contains("KidsLock/Images/nothing"));
    }

    [Fact]
    public void LanguageButtonAndDropdownSwitchTheI2Language()
    {
        Host.Reset();
        Host.Setting("STANDIN_LANGUAGE", "ChineseSimplified");
        // The cancel label under the Simplified Chinese device setting, checked so the button's
        // switch can be seen.
        Assert.Equal("取消", LocalizationManager.GetTranslation("alert_button_cancel"));
        GameObject button = Obj("Korean");
        SetLanguage set = button.Add<SetLanguage>();
        set._Language = "Korean";
        Host.Click(button);
        Assert.Equal("취소", LocalizationManager.GetTranslation("alert_button_cancel"));
        set._Language = "Klingon";
        Host.Click(button);
        // An unknown language name leaves the current language unchanged.
        Assert.Equal("Korean", LocalizationManager.CurrentLanguage);

        GameObject go = Obj("Dropdown");
        Dropdown dropdown = go.Add<Dropdown>();
        go.Add<SetLanguageDropdown>();
        // The dropdown fills five fixed options and preselects the entry for the current language,
        // Korean at index 1.
        Assert.Equal(new[] { "English", "Korean", "Chinese", "Japanese", "Spanish" }, dropdown.options.Select(o => o.text));
        Assert.Equal(1, dropdown.value);
        dropdown.value = 4;
        Assert.Equal("Spanish", LocalizationManager.CurrentLanguage);
        dropdown.onValueChanged.Invoke(-1);
        // An out-of-range index resets the selection to 0 and switches to English.
        Assert.Equal(0, dropdown.value);
        Assert.Equal("English", LocalizationManager.CurrentLanguage);
    }

    [Fact]
    public void NativePopupsShowTranslatedDialogsRunTheAnswersAndShowToasts()
    {
        Host.Reset();
        Host.Setting("STANDIN_LANGUAGE", "Korean");
        string answer = null;
        NativePopupController.ShowPopupNormal("buy_cancel", "restore_item_title", () => answer = "ok", () => answer = "cancel");
        // The dialog holds the translations of the two keys in call order, then the OK and cancel
        // labels. Answering false runs the second action and closes the dialog.
        Assert.Equal(new[] { "구매가 취소되었습니다.", "구매 내역이 복원되었습니다.", "확인", "취소" }, Host.Dialog);
        Host.Answer(false);
        Assert.Equal("cancel", answer);
        Assert.Null(Host.Dialog);
        NativePopupController.ShowPopupNormal(string.Empty, "buy_cancel");
        // An empty key gives empty text. Leaving out the cancel action leaves the cancel label
        // null.
        Assert.Equal(new[] { "", "구매가 취소되었습니다.", "확인", null }, Host.Dialog);
        Host.Answer(true);

        NativePopupController.ShowPopupCustom("Title", "one\ntwo", null, null, () => answer = "custom");
        // Custom popups pass their text through untranslated, except that a newline is sent as
        // "%n". Null button labels still get the translated OK and no cancel button.
        Assert.Equal(new[] { "Title", "one%ntwo", "확인", null }, Host.Dialog);
        Host.Answer(true);
        Assert.Equal("custom", answer);

        NativePopupController.ShowToast("saved");
        Assert.Equal(new[] { "saved" }, Host.Toasts);
    }

    [Fact]
    public void InventoryEquipsAtStartAndOnClickAttachesModelsAndSlotsSwapWithTheHeldItem()
    {
        Host.Reset();
        GameObject sword = Obj("Sword"), axe = Obj("Axe");
        // The item databases are split: id 1 is in the first and id 7 in the second. Both items
        // use the weapon slot.
        Obj("Db0").Add<InvDatabase>().items.Add(new InvBaseItem { id = 1, slot = InvBaseItem.Slot.Weapon, iconName = "axe", attachment = axe });
        Obj("Db1").Add<InvDatabase>().items.Add(new InvBaseItem { id = 7, slot = InvBaseItem.Slot.Weapon, iconName = "sword", attachment = sword, minItemLevel = 3, maxItemLevel = 5 });
        GameObject hero = Obj("Hero");
        GameObject hand = Obj("Hand", hero, 2f, 1f);
        hand.Add<InvAttachmentPoint>().slot = InvBaseItem.Slot.Weapon;
        // Id 42 is in neither database, so it is logged as unresolvable. Id 7 is equipped, and the
        // component removes itself after that first frame.
        hero.Add<EquipItems>().itemIDs = new[] { 42, 7 };
        Host.Frame();

        InvEquipment equipment = hero.GetComponent<InvEquipment>();
        InvGameItem item = equipment.GetItem(InvBaseItem.Slot.Weapon);
        Assert.Equal("sword", item.baseItem.iconName);
        // The level is drawn within the item's 3 to 5 range and the quality within 0 to 11.
        Assert.InRange(item.itemLevel, 3, 5);
        Assert.InRange((int)item.quality, 0, 11);
        Assert.Null(hero.GetComponent<EquipItems>());
        Assert.Contains(Host.Log, l => l.Contains("Can't resolve the item ID of 42"));
        Assert.Equal("Sword(Clone)", hand.transform.GetChild(0).name);
        // The attachment model is cloned under the hand, at the hand's position.
        Assert.Equal(hand.transform.position, hand.transform.GetChild(0).position);

        GameObject random = Button("Random");
        random.Add<EquipRandomItem>().equipment = equipment;
        Host.Click(random);
        Assert.Equal("axe", equipment.GetItem(InvBaseItem.Slot.Weapon).baseItem.iconName);
        // The click replaced the sword with the axe. The hand then holds only the new model, so
        // the old clone is gone.
        Assert.Equal(new[] { "Axe(Clone)" }, hand.transform.Cast<Transform>().Select(t => t.name));

        UIEquipmentSlot weaponSlot = Button("WeaponSlot").Add<UIEquipmentSlot>();
        weaponSlot.equipment = equipment;
        weaponSlot.slot = InvBaseItem.Slot.Weapon;
        weaponSlot.icon = weaponSlot.gameObject.Add<UISprite>();
        UIStorageSlot bagSlot = Button("BagSlot").Add<UIStorageSlot>();
        bagSlot.storage = Obj("Bag").Add<UIItemStorage>();
        bagSlot.icon = bagSlot.gameObject.Add<UISprite>();
        Host.Frame();
        // The slot icons show what is equipped; the empty bag slot has no sprite.
        Assert.Equal("axe", weaponSlot.icon.spriteName);
        Assert.Null(bagSlot.icon.spriteName);

        // The first click lifts the axe out of the weapon slot and the second drops it into the
        // bag. This empties the hand and swaps the two icons.
        Host.Click(weaponSlot.gameObject);
        Host.Click(bagSlot.gameObject);
        Host.Frame();
        Assert.Equal(0, hand.transform.childCount);
        Assert.Null(weaponSlot.icon.spriteName);
        Assert.Equal("axe", bagSlot.icon.spriteName);
    }
}
