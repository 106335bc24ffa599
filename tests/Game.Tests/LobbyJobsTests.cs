/*
 * These tests boot the whole program into its lobby and drive it only through HostCommands text
 * commands: "screen" dumps the visible objects as text, "click" presses one, and "wait" runs
 * frames. Each check compares that screen text with the meta server's in-memory record of the
 * logged-in player. The constructor edits the server's starting profile, then boots, so every test
 * starts in a lobby that has already logged in. WaitFor and Line read the screen dump. Me finds
 * the player through the session token that the login returned.
 */
using System;
using System.Linq;
using Analytics.Events.Objects;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Tutorial.Types;
using Host;
using MetaServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The lobby's chest and promotion jobs as the program runs them: the host's scenes from scene 0, a returning
    /// player's login against the meta server stand-in at the shipped endpoint, the player's console commands.
    /// </summary>
    public class LobbyJobsTests : FreshProcess
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this server is already up when
        /// the constructor edits its starting profile. xUnit builds a new instance for each test,
        /// so each test gets its own server.
        /// </summary>
        private readonly MetaServerApp _metaServer = MetaServerApp.Start();

        public LobbyJobsTests()
        {
            // A player past both tutorial phases goes to the lobby, with gems for a chest; the tutorial chest unlocks
            // in two seconds.
            _metaServer.State.Data.StartingProfile.TutorialGamePhase = (int)GameTutorialPhase.Completed;
            _metaServer.State.Data.StartingProfile.TutorialLobbyPhase = (int)LobbyTutorialPhase.Completed;
            _metaServer.State.Data.StartingProfile.Gems = 100;
            // Two seconds keep the army-chest test short: its countdown shows 01s and then 00s
            // well inside WaitFor's budget.
            _metaServer.State.Data.Chests["Tutorial"].UnlockSeconds = 2;
            // Booting comes last, so the login that the boot performs runs against the profile as
            // edited above.
            BootIntoLobby();
        }

        /// <summary>
        /// Shared by the constructor and the settings test, which boots a second time after Reset.
        /// </summary>
        private static void BootIntoLobby()
        {
            Host.Program.Boot(new string[0]);
            // The test waits for both the lobby's DailyChests label and the preloader's absence,
            // so no test acts while the preloader scene is still listed in the dump.
            WaitFor(screen => screen.Contains("DailyChests:") && !screen.Contains("[Preloader]"));
        }

        /// <summary>
        /// The meta server stops first, then the base class tears down the program's state.
        /// </summary>
        public override void Dispose()
        {
            _metaServer.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Me is resolved on each access, so assertions read the server's current values after
        /// every action rather than a snapshot.
        /// </summary>
        private Player Me => _metaServer.State.PlayerBySession(MetaServerWrapper.LoginResponse.SessionToken);

        [Fact]
        public void TheLoginsArmyChestUnlocksWithItsTimerAndOpensIntoTheArmoryAndBalance()
        {
            // Line keeps only the first chest row, so "0h " and "Class 1" are checked on the first
            // slot alone.
            string row = Line(HostCommands.Execute("screen"), "ArmyChest(Clone)");
            Assert.Contains("[click] \"0h \" \"Class 1\"", row);
            // A "#2" suffix addresses the second object of that name. The second chest slot
            // refuses clicks, and the command returns that refusal as text.
            Assert.Equal("ArmyChest#2 is not interactable", HostCommands.Execute("click ArmyChest#2"));

            // An empty reply from a click command means the click was delivered.
            Assert.Equal("", HostCommands.Execute("click ArmyChest"));
            Assert.Contains("Title \"Begin unlocking chest?\"", HostCommands.Execute("screen"));
            Assert.Equal("", HostCommands.Execute("click Confirm"));
            // Seeing "01s" shows that the two-second unlock has started counting. The server has
            // also stored when it ends.
            WaitFor(screen => Line(screen, "ArmyChest(Clone)").Contains("\"01s\""));
            Assert.NotNull(Me.ArmyChests[0].UnlockEnd);

            WaitFor(screen => Line(screen, "ArmyChest(Clone)").Contains("\"00s\""));
            // "00s" can show while a fraction of a second is still left, so half a second more
            // passes before the chest is opened.
            HostCommands.Execute("wait 0.5");
            Assert.Equal("", HostCommands.Execute("click ArmyChest"));
            WaitFor(screen => screen.Contains("TAP TO CONTINUE"));

            // The tutorial chest's cards and coins, as the stand-in's data file gives them.
            Assert.Null(Me.ArmyChests[0].ChestType);
            Assert.Equal(3, PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(Assets.Scripts.Types.AbilityType.Bite).Amount);
            Assert.Contains("Coins \"" + Me.Cash + "\"", HostCommands.Execute("screen"));
            // The checks use the values from the meta server's data file: 3 Bite cards and a
            // balance of 250 coins.
            Assert.Equal(250, Me.Cash);
            Assert.Contains("ArmyChest(Clone) [click: disabled]", Line(HostCommands.Execute("screen"), "ArmyChest(Clone)"));

            // An unlock request without a chest closes its popup at once, and whoever waits on it goes on.
            bool closed = false;
            // The request has no chest, so the Then callback runs during ShowPopup itself. No
            // frames run before the assert.
            PopupManager.instance.ShowPopup(new BeginChestUnlockPopupRequest("Begin unlocking chest?", PopupButtonType.Confirm, null)).Then(() => closed = true);
            Assert.True(closed);
        }

        [Fact]
        public void TheFreeChestFromTheLoginIsClaimedOnceAndThenCountsDown()
        {
            Assert.Contains("FreeChest [click] \"OPEN\"", HostCommands.Execute("screen"));
            Assert.Equal("MonsterChest is not interactable", HostCommands.Execute("click MonsterChest"));

            Assert.Equal("", HostCommands.Execute("click FreeChest"));
            // After the claim, the button turns disabled and switches from OPEN to a countdown.
            WaitFor(screen => screen.Contains("FreeChest [click: disabled] \"OPENS IN\""));

            // The server's free-chest count drops to zero, so the claim is one-time until the
            // countdown ends.
            Assert.Equal(0, Me.FreeChests);
            Assert.Contains("TAP TO CONTINUE", HostCommands.Execute("screen"));
            Assert.Contains("Coins \"" + Me.Cash + "\"", HostCommands.Execute("screen"));
            // Only a lower bound is checked on the coins the free chest added.
            Assert.True(Me.Cash > 200);
            Assert.Equal("FreeChest is not interactable", HostCommands.Execute("click FreeChest"));
        }

        [Fact]
        public void TheLoginsPromotionShowsAndItsPurchaseIsCancelledByTheUnpaidStore()
        {
            // The promotion button appears only after the login's promotion data is shown.
            WaitFor(screen => screen.Contains("PromotionButton [click] \"$0.00\""));

            Assert.Equal("", HostCommands.Execute("click PromotionButton"));
            WaitFor(screen => !screen.Contains("PromotionButton"));
            // The test polls the server's transactions for up to ten seconds. Single also requires
            // that the click recorded exactly one transaction.
            MatchJoinTests.RunUntil(() => _metaServer.State.Transactions.Values.Single().State == "Canceled", 10);

            Assert.Equal("Canceled", _metaServer.State.Transactions.Values.Single().State);
            Assert.Equal("gems_small", _metaServer.State.Transactions.Values.Single().InternalCode);
            // The purchase was cancelled, so the gems stay at the constructor's 100.
            Assert.Equal(100, Me.Gems);
            Assert.Contains("Gems \"100\"", HostCommands.Execute("screen"));
        }

        [Fact]
        public void TheArmoryListsEachUnitsAbilitiesAndReequippingTheEquippedOneChangesNothingOnTheMetaServer()
        {
            HostCommands.Execute("click Armory");
            // A short wait lets the armory screen fill in before it is read.
            HostCommands.Execute("wait 0.3");
            string soldier = HostCommands.Execute("screen");
            // The armory opens on the Soldier unit, whose abilities are listed with a button for
            // each other unit.
            Assert.Contains("UnitButton(Clone) [click] \"Mech\"", soldier);
            Assert.Contains("AbilityName \"Minigun\"", soldier);
            Assert.Contains("AbilityName \"Stimpack\"", soldier);

            Assert.Equal("", HostCommands.Execute("click Mech"));
            HostCommands.Execute("wait 0.3");
            string mech = HostCommands.Execute("screen");
            Assert.Contains("AbilityName \"Flak Cannon\"", mech);
            // Switching to Mech replaces the Soldier's ability list, so Stimpack is no longer
            // shown.
            Assert.DoesNotContain("\"Stimpack\"", mech);

            // The slot's choices; the one already in it stays, and nothing goes to the stand-in.
            Assert.Equal("", HostCommands.Execute("click Change#2"));
            HostCommands.Execute("wait 0.3");
            Assert.Contains("AbilityButton(Clone) [click] \"Personal Shield\"", HostCommands.Execute("screen"));
            Assert.Equal("", HostCommands.Execute("click AbilityButton(Clone)"));
            HostCommands.Execute("wait 0.5");
            // The Mech's loadout on the server is the same three abilities in the same order.
            Assert.Equal(new[] { "FlakCannon", "PersonalShield", "Jump" }, Me.Equipped["Mech"]);
            Assert.Contains("AbilityName \"Personal Shield\"", HostCommands.Execute("screen"));
        }

        [Fact]
        public void TheShopSellsCoinsAChestAndAnOfferForTheirPriceAndRefusesWhatThePlayerCannotPay()
        {
            ChestData chest = null;
            // The handler captures the chest that the store actually granted, so the expected gem
            // total and card count come from that chest. The ?. leaves chest null for packages
            // that grant no chest.
            Action<InternalStorePackageData, BuyInnerPackageResponse, TriggeredByData> bought =
                (package, response, by) => chest = response.ChestData?.ChestData;
            StoreManager.InnerStorePackageRedeemed += bought;
            try
            {
                HostCommands.Execute("click Shop");
                HostCommands.Execute("wait 0.3");
                Assert.Equal("", HostCommands.Execute("click CoinsItem"));
                Assert.Equal("", HostCommands.Execute("click ConfirmCoinsPopup/Confirm"));
                // Buying coins costs gems: 100 − 20 = 80 gems left, with 450 coins.
                WaitFor(screen => screen.Contains("Coins \"450\""));
                Assert.Equal(450, Me.Cash);
                Assert.Equal(80, Me.Gems);

                // A chest: its screen shows each card once, from the first, then the summary; a tap closes it.
                Assert.Equal("", HostCommands.Execute("click ChestItem"));
                Assert.Contains("Title \"Get Rare?\"", HostCommands.Execute("screen"));
                WaitFor(screen => screen.Contains("ChestPriceText \"60\""));
                Assert.Equal("", HostCommands.Execute("click ChestPopup/Confirm"));
                WaitFor(screen => screen.Contains("TAP TO CONTINUE") && screen.Contains("ItemNameText"));
                // The chest costs 60 gems: 80 − 60 = 20, plus any gems inside the chest.
                Assert.Equal(20 + chest.Gems, Me.Gems);
                // Each item is one card, and coins and gems add one card each when nonzero. For
                // example, 2 items plus coins give 3 cards.
                int cards = chest.Items.Count + (chest.Coins > 0 ? 1 : 0) + (chest.Gems > 0 ? 1 : 0);
                string first = HostCommands.Execute("screen");
                // The counter shows the cards still to come after the one in focus: 3 cards gives
                // "2".
                Assert.Contains("CardAmountText \"" + (cards - 1) + "\"", first);
                Assert.Contains("FocusCardQuantityText \"x" + chest.Items.First().Value + "\"", first);
                // Each tap is preceded by 0.6 s of frames. One tap per card reaches the summary,
                // and one more tap closes the screen.
                for (int tap = 0; tap < cards; tap++)
                {
                    HostCommands.Execute("wait 0.6");
                    Assert.Equal("", HostCommands.Execute("click Continue"));
                }
                HostCommands.Execute("wait 0.6");
                Assert.Contains("Summary:", HostCommands.Execute("screen"));
                Assert.Equal("", HostCommands.Execute("click Continue"));
                HostCommands.Execute("wait 0.6");
                Assert.DoesNotContain("TAP TO CONTINUE", HostCommands.Execute("screen"));

                // Short of gems: the epic chest is refused before anything is asked.
                Assert.Equal("", HostCommands.Execute("click ChestItem#2"));
                Assert.Contains("Title \"Not enough gems!\"", HostCommands.Execute("screen"));
                Assert.Equal("", HostCommands.Execute("click NotEnoughPopup/Close"));
                Assert.Equal(20 + chest.Gems, Me.Gems);

                // The special offer: its cards for coins at once, at a higher price next time.
                int cash = Me.Cash;
                Assert.Equal("", HostCommands.Execute("click AbilityItem"));
                WaitFor(screen => screen.Contains("\"Minigun\" \"Common\" \"10/2\""));
                Assert.Equal(cash - 150, Me.Cash);
                Assert.Equal(10, PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(Assets.Scripts.Types.AbilityType.Minigun).Amount);
                // The next price is 225, which is 1.5 × the 150 just paid.
                Assert.Contains("\"Minigun\" \"Common\" \"10/2\" \"225\"", HostCommands.Execute("screen"));
            }
            finally
            {
                StoreManager.InnerStorePackageRedeemed -= bought;
            }
        }

        [Fact]
        public void TheLeaderboardListsThePlayersByRankWithThePlayersOwnRow()
        {
            // The name is set on the server before the board opens, so the player's own row shows
            // it.
            Me.Name = "Tester";
            Assert.Equal("", HostCommands.Execute("click Leaderboards"));
            WaitFor(screen => screen.Contains("Row(Clone)"));
            string[] rows = HostCommands.Execute("screen").Split('\n').Where(line => line.Contains("Row(Clone)")).Select(line => line.Trim()).ToArray();
            Assert.Equal("Row(Clone) \"#1 Dmitri (5) 1250\"", rows[0]);
            Assert.Equal("Row(Clone) \"#2 Ann (3) 420\"", rows[1]);
            // The player's own row is last, and its rank equals the number of rows shown.
            Assert.Equal("Row(Clone) \"#" + rows.Length + " Tester (1) 0\"", rows.Last());
            // Both tutorial phases are complete, so no tutorial prompt appears on the board.
            Assert.DoesNotContain("COMPLETE THE TUTORIAL", HostCommands.Execute("screen"));
        }

        [Fact]
        public void FriendsShowTheirPresenceAndRequestsAreAcceptedRejectedOrBlockedAndAFriendRemovedOnceConfirmed()
        {
            Assert.Equal("", HostCommands.Execute("click Friends"));
            WaitFor(screen => screen.Contains("Name \"Gia\""));
            string friends = HostCommands.Execute("screen");
            Assert.Contains("Status \"In Squad\"", friends);
            Assert.Contains("Status \"Offline\"", friends);
            Assert.Contains("Status \"Online\"", friends);

            // The requests come in the order the stand-in lists them: Dmitri, Finn, Gia.
            Func<string, int> requests = screen => screen.Split('\n').Count(line => line.Contains("Accept [click]"));
            Assert.Equal(3, requests(friends));
            // A click without "#n" hits the first match, so Accept, Reject and Block act on
            // Dmitri, Finn and Gia in turn.
            Assert.Equal("", HostCommands.Execute("click Accept"));
            WaitFor(screen => requests(screen) == 2);
            Assert.Contains("D0004", Me.Friends);
            Assert.Equal("", HostCommands.Execute("click Reject"));
            WaitFor(screen => requests(screen) == 1 && !screen.Contains("Name \"Finn\""));
            Assert.Equal("", HostCommands.Execute("click Block"));
            WaitFor(screen => requests(screen) == 0 && !screen.Contains("Name \"Gia\"") && screen.Contains("Name \"Dmitri\""));
            // Both the rejected and the blocked sender end up in the player's dismissed list.
            Assert.Contains("F0006", Me.Dismissed);
            Assert.Contains("G0007", Me.Dismissed);
            Assert.Empty(_metaServer.State.FriendRequests(Me));

            // Removing asks first: no keeps the friend, yes removes them.
            Assert.Equal("", HostCommands.Execute("click RemoveFriends"));
            string[] removable = HostCommands.Execute("screen").Split('\n').Where(line => line.TrimStart().StartsWith("Name \"")).ToArray();
            // FindIndex is zero-based and "#n" counts from one. If Cleo is the third name listed,
            // the button is Remove#3.
            string cleo = "Remove#" + (Array.FindIndex(removable, line => line.Contains("Cleo")) + 1);
            Assert.Equal("", HostCommands.Execute("click " + cleo));
            Assert.Contains("Content \"Are you sure you want to remove Cleo?\"", HostCommands.Execute("screen"));
            // Answering No leaves Cleo in the server's friend list. The same button is clicked
            // again and answered Yes.
            Assert.Equal("", HostCommands.Execute("click No"));
            HostCommands.Execute("wait 0.5");
            Assert.Contains("C0003", Me.Friends);
            Assert.Equal("", HostCommands.Execute("click " + cleo));
            Assert.Equal("", HostCommands.Execute("click Yes"));
            WaitFor(screen => !screen.Contains("Name \"Cleo\""));
            Assert.DoesNotContain("C0003", Me.Friends);
        }

        [Fact]
        public void MusicAndSoundTurnedOffInTheSettingsStayOffAtTheNextStart()
        {
            try
            {
                Assert.Equal("", HostCommands.Execute("click Settings"));
                Assert.Contains("Music [toggle: on]", HostCommands.Execute("screen"));
                // Each click flips its toggle, here from on to off.
                Assert.Equal("", HostCommands.Execute("click Music"));
                Assert.Equal("", HostCommands.Execute("click Sound"));
                Assert.Contains("Sound [toggle: off]", HostCommands.Execute("screen"));

                // Reset clears the program's state, and the second boot shows whether the settings
                // were kept.
                Reset();
                BootIntoLobby();
                Assert.Equal("", HostCommands.Execute("click Settings"));
                string settings = HostCommands.Execute("screen");
                Assert.Contains("Music [toggle: off]", settings);
                Assert.Contains("Sound [toggle: off]", settings);
            }
            finally
            {
                // The static settings are switched back on even if an assert failed, so later
                // tests start with sound on.
                SoundManager.IsMusicOn.Value = true;
                SoundManager.IsSoundFxOn.Value = true;
            }
        }

        /// <summary>The first line of the screen that names the object.</summary>
        private static string Line(string screen, string name)
        {
            // A missing row yields an empty string, so callers fail on their Contains assert
            // rather than on a null reference.
            return screen.Split('\n').FirstOrDefault(line => line.TrimStart().StartsWith(name)) ?? "";
        }

        /// <summary>Runs the program (paced to real time, so the stand-in's replies arrive) until the screen shows it.</summary>
        private static void WaitFor(Func<string, bool> shown)
        {
            // At most 100 steps of 0.1 s give the screen about ten seconds of program time to
            // match.
            for (int step = 0; step < 100 && !shown(HostCommands.Execute("screen")); step++)
            {
                HostCommands.Execute("wait 0.1");
            }
            // The failure message is the final screen dump, so a timeout shows what was on screen
            // instead.
            Assert.True(shown(HostCommands.Execute("screen")), HostCommands.Execute("screen"));
        }
    }
}
