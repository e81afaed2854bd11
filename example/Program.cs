// Does the caller's part: opens the shared settings on a folder (the argument, or a new temporary
// one) and runs a few jobs on it. Run it twice on one folder to see the settings persist.
using MiraLor.Controls.Dialogs;
using MiraLor.Controls.Dialogs.TipOfTheDay;
using MiraLor.Controls.Dialogs.Welcome;
using MiraLor.TagManager.Providers.PurchaseNotification;
using OfficeSuite.TagManager.GoPremium;
using QuareFen.Configuration.LocalStorageSettings;
using QuareFen.Monetization.Purchases;

// Without an argument, a new uniquely named folder is made under the temp path on each run, so
// settings persist only when the same folder is passed again.
string folder = args.Length > 0 ? args[0] : Directory.CreateTempSubdirectory("settings-").FullName;
// Creates the folder if it is missing; each settings category becomes a JSON file in it.
var settings = new LocalStorageSettingsRepository(folder);
Console.WriteLine($"Settings folder: {folder}");

var welcome = new WelcomeDialogPermissionChecker(settings);
Console.WriteLine($"Welcome dialog due: {welcome.ShouldDisplay()}");
welcome.MarkAsDisplayed();
Console.WriteLine($"Welcome dialog due after it was shown: {welcome.ShouldDisplay()}");

var tips = new TipOfTheDayDialogSettings(settings);
Console.WriteLine(tips.TryClaimNextTip(DateTime.UtcNow, delayInMinutes: 0, out int tipNumber)
    ? $"Tip of the day claimed: {tipNumber}"
    : "No tip of the day due");

// Per GoPremiumConfiguration: dialog on, at least 60 minutes between showings, at most 3 showings
// in all.
var goPremium = new GoPremiumAdmission(new GoPremiumConfiguration { DisplayDialog = true, FrequencyPeriodInMinutes = 60, MaxViews = 3 }, settings);
Console.WriteLine($"Go-premium dialog due: {goPremium.ShouldDisplay()}");
// The only awaited call here; the next line reads the state it left.
await goPremium.MarkAsDisplayed();
Console.WriteLine($"Go-premium dialog due after it was shown: {goPremium.ShouldDisplay()}");

// Passes the stub declared below, which always reports abandoned purchases as enabled.
var carts = new SharedSettingsAbandonedCarts(new AbandonedPurchaseEnabled(), settings);
carts.Store(new AbandonedCart("yearly", "upgrade", "WINTER", HasTrial: true, "B") { AddOns = ["storage", "support"], SelectedAddOns = ["storage"] });
RemindedCart? reminded = carts.ReadRemindedCart();
// The null-conditionals print empty parts when no cart was read back, and ?? [] gives Join an
// empty list.
Console.WriteLine($"Abandoned cart read back: {reminded?.Cart.InApp}, discount {reminded?.Cart.DiscountCode}, add-ons {string.Join(" and ", reminded?.Cart.AddOns ?? [])}");

sealed class AbandonedPurchaseEnabled : IAbandonedPurchaseConfigProvider
{
    public AbandonedPurchaseConfiguration GetAbandonedPurchaseConfig() => new(IsEnabled: true);
}
