/*
 * Checks the game's rules, its saved totals and its ad timing by driving a Scene with the
 * console's own commands. It then reads the game's fields and the captured output. Launch restarts
 * the engine and builds a deck of one card repeated, so a test knows every card it will draw. Give
 * sets up piles as earlier turns would have left them. Tests that fill piles by hand first run a
 * second of frames, so the filling comes after Awake and Start.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays the scene that the start builds, by its commands. Decks hold identical cards,
/// so that no draw depends on chance.
/// </summary>
public class GameTests
{
    public GameTests()
    {
        // xUnit builds a new instance for every test, so each starts with no saved file; Launch's
        // Relaunch then loads no values.
        File.Delete(PlayerPrefs.FileName);
    }

    private static Scene Launch(int _suits, bool _twoPlayers, int _winTotalScore, int _count, int _suit, int _nominal)
    {
        // Relaunch first, so the frames that follow step only this scene's components, from time
        // zero.
        Engine.Relaunch();
        var deck = Enumerable.Range(0, _count).Select(i => Scene.MakeCard(_suit, _nominal)).ToList();
        return new Scene(deck, _suits, _twoPlayers, _winTotalScore);
    }

    /// <summary>
    /// As if taken in an earlier turn: the card lies at its slot, shown when it tops the pile.
    /// Give a suit's cards highest first.
    /// </summary>
    private static void Give(System.Collections.Generic.List<Card>[] _piles, Vector2[] _slots, int _suit, int _nominal)
    {
        var card = Scene.MakeCard(_suit, _nominal);
        card.@object.position = _slots[_suit];
        // Only a card given to an empty pile is shown; with the highest given first, the shown top
        // card is the highest.
        card.@object.gameObject.SetActive(_piles[_suit].Count == 0);
        _piles[_suit].Add(card);
    }

    private static bool Shown(Card _card)
    {
        return _card.@object.gameObject.activeSelf;
    }

    private static StringWriter Capture()
    {
        var output = new StringWriter();
        // Debug.Log prints to Console, so every ad line logged from here on lands in this writer.
        Console.SetOut(output);
        return output;
    }

    [Fact]
    public void TakenPoolJoinsThePilesSortedScoresEachSuitsTopCardAndPassesTheTurn()
    {
        // Two suits, two players, no win total and a deck of three 5s of suit 0.
        var scene = Launch(2, true, 0, 3, 0, 5);
        scene.Execute("wait 1");
        Give(scene.game.playerCards, scene.game.playerSlots, 0, 3);
        Give(scene.game.playerCards, scene.game.playerSlots, 1, 2);

        scene.Execute("pull");
        // The pulled card lands in the pool's first slot, off the deck.
        Assert.Equal(scene.game.poolSlots[0], (Vector2)scene.game.poolCards[0].@object.position);
        Assert.NotEqual(scene.game.deck.rectTransform.position, scene.game.poolCards[0].@object.position);
        scene.Execute("take");
        scene.Execute("wait 1");

        var pile = scene.game.playerCards[0];
        Assert.Equal(new[] { 5, 3 }, pile.Select(card => card.nominal));
        Assert.True(Shown(pile[0]));
        Assert.False(Shown(pile[1]));
        Assert.Equal(scene.game.playerSlots[0], (Vector2)pile[0].@object.position);
        // The score sums each suit's top card: the 5 on suit 0 and the 2 on suit 1; the hidden 3
        // adds nothing.
        Assert.Equal(5 + 2, scene.game.playerScore);
        Assert.False(scene.game.playerTurn);
        Assert.Equal(GameEvent.None, scene.game.gameEvent);
    }

    [Fact]
    public void RepeatedSuitBustsThePoolIntoTheHiddenReleasePile()
    {
        var scene = Launch(2, true, 0, 3, 0, 5);

        // No take comes between the pulls, so the second 5 of suit 0 meets the first in the pool.
        scene.Execute("pull");
        scene.Execute("pull");
        scene.Execute("wait 1");

        Assert.Equal(2, scene.game.releaseCards.Count);
        Assert.DoesNotContain(scene.game.releaseCards, Shown);
        Assert.All(scene.game.poolCards, Assert.Null);
        Assert.Empty(scene.game.playerCards[0]);
        Assert.False(scene.game.playerTurn);
    }

    [Fact]
    public void StealCardWaitsThroughAMissedClickThenTakesThePickedSuitsTopCard()
    {
        var scene = Launch(2, true, 0, 2, -(int)SpecialCardType.StealCard, 0);
        scene.Execute("wait 1");
        Give(scene.game.enemyCards, scene.game.enemySlots, 0, 6);
        Give(scene.game.enemyCards, scene.game.enemySlots, 0, 2);
        Give(scene.game.enemyCards, scene.game.enemySlots, 1, 4);

        scene.Execute("pull");
        // 500,500 lies far from every slot, which with two suits sit at x = ±50 and y = ±250, so
        // the special card keeps waiting and takes nothing.
        scene.Execute("click 500 500");
        Assert.Equal(GameEvent.SpecialCard, scene.game.gameEvent);
        Assert.Equal(2, scene.game.enemyCards[0].Count);

        // The other side's slot of suit 0.
        scene.Execute("click -50 250");

        // The 6 topped the other side's suit 0 and moves to the player's slot; the 2 under it is
        // shown in its place.
        Assert.Equal(6, Assert.Single(scene.game.playerCards[0]).nominal);
        Assert.Equal(scene.game.playerSlots[0], (Vector2)scene.game.playerCards[0][0].@object.position);
        Assert.True(Shown(Assert.Single(scene.game.enemyCards[0])));
        Assert.Equal(6, scene.game.playerScore);
        Assert.Equal(2 + 4, scene.game.enemyScore);
        Assert.Equal(GameEvent.None, scene.game.gameEvent);
    }

    [Fact]
    public void StealToPoolPutsThePickedCardInThePoolWhereARepeatedSuitBustsInFlight()
    {
        var scene = Launch(4, true, 0, 3, -(int)SpecialCardType.StealToPool, 0);
        scene.Execute("wait 1");
        Give(scene.game.enemyCards, scene.game.enemySlots, 0, 6);
        Give(scene.game.enemyCards, scene.game.enemySlots, 0, 2);

        // The other side's slot of suit 0, twice: the second stolen card repeats suit 0.
        scene.Execute("pull");
        // With four suits, x = -150 is suit 0's slot on the other side's row.
        scene.Execute("click -150 250");
        Assert.Equal(6, scene.game.poolCards[1].nominal);
        Assert.True(Shown(Assert.Single(scene.game.enemyCards[0])));
        Assert.Equal(2, scene.game.enemyScore);

        scene.Execute("pull");
        scene.Execute("click -150 250");
        scene.Execute("wait 1");

        Assert.Equal(4, scene.game.releaseCards.Count);
        Assert.DoesNotContain(scene.game.releaseCards, Shown);
        Assert.Empty(scene.game.enemyCards[0]);
        Assert.False(scene.game.playerTurn);
    }

    [Fact]
    public void AITurnTakesAndHandsTheTurnBack()
    {
        // One player against the AI, with eight 9s of suit 0; the player takes a 9, and the AI
        // then gets four seconds for its turn.
        var scene = Launch(2, false, 0, 8, 0, 9);

        scene.Execute("pull");
        scene.Execute("take");
        Assert.False(scene.game.playerTurn);
        scene.Execute("wait 4");

        Assert.Equal(9, Assert.Single(scene.game.enemyCards[0]).nominal);
        Assert.Equal(9, scene.game.enemyScore);
        Assert.True(scene.game.playerTurn);
        Assert.Equal(GameEvent.None, scene.game.gameEvent);
    }

    [Fact]
    public void EmptyDeckEndsTheRoundWithEveryCardBackUntilATotalReachesWinTotalScore()
    {
        // One suit, two players, a win total of 2 and a single 5, so each round is one pull that
        // empties the deck.
        var scene = Launch(1, true, 2, 1, 0, 5);

        scene.Execute("pull");
        scene.Execute("wait 3");
        // x counts player 1's round wins and y player 2's; player 1, holding the only card, wins
        // the first round.
        Assert.Equal(new Vector2(1, 0), scene.game.totalScore);
        Assert.False(Shown(Assert.Single(scene.game.deckCards)));
        Assert.Equal(new Vector2(), (Vector2)scene.game.deckCards[0].@object.localPosition);
        Assert.Empty(scene.game.playerCards[0]);
        Assert.Equal(0, scene.game.playerScore);
        Assert.Equal(GameEvent.None, scene.game.gameEvent);

        // Player 2's round, then player 1's, which ends the match.
        scene.Execute("pull");
        scene.Execute("wait 3");
        Assert.Equal(new Vector2(1, 1), scene.game.totalScore);
        scene.Execute("pull");
        scene.Execute("wait 3");

        // Player 1's second win makes x = 2, the win total, so the match is over and the last
        // round's card stays in the pile.
        Assert.Equal(new Vector2(2, 1), scene.game.totalScore);
        Assert.Equal(GameEvent.GameOver, scene.game.gameEvent);
        Assert.Single(scene.game.playerCards[0]);
    }

    [Fact]
    public void LastTakeOfTheMatchHidesTheTakersMinorCards()
    {
        var scene = Launch(1, true, 1, 1, 0, 5);
        scene.Execute("wait 1");
        Give(scene.game.playerCards, scene.game.playerSlots, 0, 3);

        // The deck's last card is taken at once; the round, and so the match, ends on that take.
        scene.Execute("pull");
        scene.Execute("wait 3");

        Assert.Equal(GameEvent.GameOver, scene.game.gameEvent);
        // The pulled 5 now tops the 3, so only the 5 stays shown.
        Assert.Equal(new[] { true, false }, scene.game.playerCards[0].Select(Shown));
    }

    [Fact]
    public void AIDrawsAgainWhenItsFirstCardWeighsNoMoreThanItsRisk()
    {
        // Against the player's 8, with most of the deck left, the AI's risk is 8; a lone 8 weighs 8.
        var scene = Launch(2, false, 0, 8, 0, 8);

        scene.Execute("pull");
        scene.Execute("take");
        scene.Execute("wait 4");

        // Every card is suit 0, so the AI's second draw repeated its first: both 8s went to
        // release, and it keeps nothing.
        Assert.Empty(scene.game.enemyCards[0]);
        Assert.Equal(2, scene.game.releaseCards.Count);
        Assert.True(scene.game.playerTurn);
    }

    [Fact]
    public void TotalsAreSavedOnQuitAndLoadedAtTheNextStartUnderTheirModesKeys()
    {
        var scene = Launch(1, false, 0, 1, 0, 5);
        scene.Execute("wait 1");
        // Set once start has loaded the totals, so Quit saves these values.
        scene.game.totalScore = new Vector2(3, 1);
        Engine.Quit();

        scene = Launch(1, true, 0, 1, 0, 5);
        scene.Execute("wait 1");
        // The two-player launch does not see the one-player totals of (3, 1).
        Assert.Equal(new Vector2(), scene.game.totalScore);
        scene.game.totalScore = new Vector2(2, 5);
        Engine.Quit();

        scene = Launch(1, false, 0, 1, 0, 5);
        scene.Execute("wait 1");
        Assert.Equal(new Vector2(3, 1), scene.game.totalScore);
        scene = Launch(1, true, 0, 1, 0, 5);
        scene.Execute("wait 1");
        Assert.Equal(new Vector2(2, 5), scene.game.totalScore);
    }

    [Fact]
    public void InterstitialWaitsForItsTimerAcrossARelaunch()
    {
        var scene = Launch(1, false, 0, 1, 0, 5);
        scene.ads.timer = 10;
        var output = Capture();
        scene.Execute("wait 3");
        // At 3 s of a 10 s timer, nothing is shown yet.
        scene.Execute("ad");
        // Quit at 4 s, with 6 s left.
        Engine.Quit();

        // The scene's timer is 600 s again; the saved 10 s and the 6 s left come back.
        scene = Launch(1, false, 0, 1, 0, 5);
        scene.Execute("wait 5");
        // After wait 5 the ad is asked for at 5 s, a second short of the 6 s left; the next
        // command asks again at 6 s.
        scene.Execute("ad");
        Assert.DoesNotContain("Interstitial", output.ToString());

        scene.Execute("ad");
        Assert.Contains("Heyzap: video ad shown", output.ToString());
        Assert.Contains("Interstitial", output.ToString());
    }

    [Fact]
    public void RewardIsOfferedOnceAVideoIsLoadedAndClaimedByItsButton()
    {
        var scene = Launch(1, false, 0, 1, 0, 5);
        var output = Capture();
        scene.Execute("wait 1");
        // Asked at 1 s: the holder shows, but the button stays hidden until a video is available.
        scene.Execute("reward");
        Assert.True(scene.ads.holderUI.activeSelf);
        Assert.False(scene.ads.rewardButton.activeSelf);

        scene.Execute("wait 1");
        // Two seconds later a video is available, so the button is shown as well.
        scene.Execute("reward");
        Assert.True(scene.ads.rewardButton.activeSelf);

        scene.Execute("claim");
        Assert.Contains("Heyzap: video ad shown", output.ToString());
        Assert.Contains("REWARD", output.ToString());
        Assert.False(scene.ads.rewardButton.activeSelf);
        Assert.False(scene.ads.holderUI.activeSelf);
    }
}
