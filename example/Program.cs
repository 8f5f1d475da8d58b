/*
 * Plays the card game in a console. Main builds a Scene from a fixed deck. It sets up two players
 * when --two-players is given and takes the target that --win names. It runs a first second of
 * frames, then alternates reading a command with printing the state. The Scene constructor
 * attaches the game component, and an AI component only in one-player mode, then fills in the deck
 * image, the per-suit slots and piles, and the ad objects. Execute turns a command into the next
 * frame's input through Engine and runs frames. Print reads the game's fields back.
 */
using System;
using System.Globalization;
using UnityEngine;
/// <summary>
/// Does the host's part for the console: builds the scene as a Unity scene would hold it, turns each
/// typed command into one frame's input and runs the engine stand-in's frames.
/// </summary>
public class Scene
{
    /// <summary>
    /// Printed at start and for any line that matches no case, including a click or wait whose
    /// numbers are missing or do not parse.
    /// </summary>
    public const string Commands = "Commands: pull, take, click X Y, wait S, ad, reward, claim, pause, quit";

    public Cards_GameLogic game;
    public AdManager ads;

    public Scene(System.Collections.Generic.List<Card> _deck, int _suits, bool _twoPlayers, int _winTotalScore)
    {
        var table = new GameObject("Game");
        this.game = table.AddComponent<Cards_GameLogic>();
        if (!_twoPlayers)
            this.game.enemyAI = table.AddComponent<Cards_EnemyAI>();

        // Cards at localPosition zero sit on the deck, and the deck's rect is a card's size.
        this.game.deck = new GameObject("Deck").AddComponent<UnityEngine.UI.Image>();
        this.game.deck.rectTransform = this.game.deck.gameObject.AddComponent<RectTransform>();
        this.game.deck.rectTransform.rect = new Rect { min = new Vector2(-30, -45), max = new Vector2(30, 45) };

        this.game.deckCards = _deck;
        this.game.suitsAmount = _suits;
        this.game.playerSlots = new Vector2[_suits];
        this.game.enemySlots = new Vector2[_suits];
        this.game.playerCards = new System.Collections.Generic.List<Card>[_suits];
        this.game.enemyCards = new System.Collections.Generic.List<Card>[_suits];
        for (int i = 0; i < _suits; i++)
        {
            // Slots are 100 apart and centred on x = 0. With 4 suits, i = 0..3 gives x = -150,
            // -50, 50, 150; with 2 suits it gives -50 and 50. The player's row is at y = -250 and
            // the other side's at 250, so "click -50 250" picks the other side's suit 0 in a
            // two-suit game.
            this.game.playerSlots[i] = new Vector2((i - (_suits - 1) / 2f) * 100, -250);
            this.game.enemySlots[i] = new Vector2((i - (_suits - 1) / 2f) * 100, 250);
            this.game.playerCards[i] = new System.Collections.Generic.List<Card>();
            this.game.enemyCards[i] = new System.Collections.Generic.List<Card>();
        }
        this.game.poolCards = new Card[_suits];
        this.game.poolSlots = new Vector2[_suits];
        this.game.releaseCards = new System.Collections.Generic.List<Card>();
        this.game.totalCards = _deck.Count;
        // Special cards have nominal 0 and add nothing: MakeDeck's 28 cards give 4 × (2 + 3 + … +
        // 7) = 108 points.
        foreach (var card in _deck)
            this.game.startDeckScore += card.nominal;
        this.game.winTotalScore = _winTotalScore;
        // A pulled card lands after the pull's event is reset (autoActionDelay / 2), which would
        // clear a special card's event, and before the auto take or fail (autoActionDelay), which a
        // moving card refuses or fights.
        this.game.cardMovementTime = 0.45f;

        var adHolder = new GameObject("Ads");
        this.ads = adHolder.AddComponent<AdManager>();
        this.ads.holderUI = new GameObject("Reward holder");
        this.ads.rewardButton = new GameObject("Reward button");
        this.ads.holderUI.SetActive(false);
        this.ads.rewardButton.SetActive(false);
    }

    public static Card MakeCard(int _suit, int _nominal)
    {
        var card = new Card { suit = _suit, nominal = _nominal };
        // The object's name, such as "0:5" for a 5 of suit 0, is what Name prints for a card that
        // is not special.
        card.@object = new GameObject(_suit + ":" + _nominal).AddComponent<RectTransform>();
        return card;
    }

    /// <summary>
    /// Four suits of 2 to 7 and two special cards of each type.
    /// </summary>
    public static System.Collections.Generic.List<Card> MakeDeck()
    {
        var deck = new System.Collections.Generic.List<Card>();
        for (int suit = 0; suit < 4; suit++)
            for (int nominal = 2; nominal <= 7; nominal++)
                deck.Add(MakeCard(suit, nominal));
        for (int i = 0; i < 2; i++)
        {
            // A special card is stored as suit = minus its type, with nominal 0; Name reverses the
            // sign.
            deck.Add(MakeCard(-(int)SpecialCardType.StealCard, 0));
            deck.Add(MakeCard(-(int)SpecialCardType.StealToPool, 0));
        }
        return deck;
    }

    /// <summary>
    /// One command: one frame's input and then a second of frames. False on quit.
    /// </summary>
    public virtual bool Execute(string _line)
    {
        // RemoveEmptyEntries ignores extra spaces; a blank line gives no words, falls to default
        // and runs no frames.
        string[] words = _line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float seconds = 1f;
        float x = 0, y = 0;

        switch (words.Length > 0 ? words[0] : "")
        {
            case "pull":
                // Button 1 at the mouse's current position, which is the last click's, so a pull
                // never moves the pointer.
                Engine.Release(1, Input.mousePosition);
                break;
            case "take":
                Engine.Press(KeyCode.Return);
                break;
            // The guard parses both numbers; when either fails, the case does not match and the
            // line reaches default.
            case "click" when words.Length == 3 && Number(words[1], out x) && Number(words[2], out y):
                Engine.Release(0, new Vector2(x, y));
                break;
            // A wait gives no input and only sets how long to run: "wait 0.5" runs 15 frames.
            case "wait" when words.Length == 2 && Number(words[1], out seconds):
                break;
            case "ad":
                this.ads.ShowInterstitial();
                break;
            case "reward":
                this.ads.RewardedVideo();
                break;
            case "claim":
                this.ads.SendReward();
                break;
            case "pause":
                Engine.Pause();
                break;
            case "quit":
                // Returns before running frames; Main then leaves its loop and calls Engine.Quit.
                return false;
            default:
                Console.WriteLine(Commands);
                return true;
        }
        // Run rounds seconds / deltaTime, so one second is 30 frames of 1/30 s, and a negative
        // wait runs none.
        Engine.Run(seconds);
        return true;
    }

    private static bool Number(string _word, out float _value)
    {
        return float.TryParse(_word, NumberStyles.Float, CultureInfo.InvariantCulture, out _value);
    }

    /// <summary>
    /// What the screen shows.
    /// </summary>
    public virtual void Print()
    {
        string player = this.game.enemyAI ? "Player" : "Player 1";
        string enemy = this.game.enemyAI ? "AI" : "Player 2";

        Console.WriteLine("== " + (this.game.playerTurn ? player : enemy) + "'s turn, event " + this.game.gameEvent + "; deck: " + this.game.deckCards.Count + " cards");
        string pool = "";
        // Only the first inPool slots are listed, and empty ones among them are skipped.
        for (int i = 0; i < this.game.inPool; i++)
            if (this.game.poolCards[i] != null)
                pool += " " + Name(this.game.poolCards[i]);
        Console.WriteLine("Pool:" + pool);
        PrintSide(enemy, this.game.enemyCards, this.game.enemySlots);
        PrintSide(player, this.game.playerCards, this.game.playerSlots);
        Console.WriteLine("Scores: " + player + " " + this.game.playerScore + ", " + enemy + " " + this.game.enemyScore + "; match totals " + this.game.totalScore.x + " : " + this.game.totalScore.y);
        Console.WriteLine("Reward holder " + (this.ads.holderUI.activeSelf ? "shown" : "hidden") + ", reward button " + (this.ads.rewardButton.activeSelf ? "shown" : "hidden"));
    }

    private static void PrintSide(string _side, System.Collections.Generic.List<Card>[] _cards, Vector2[] _slots)
    {
        string line = _side + ":";
        for (int i = 0; i < _cards.Length; i++)
        {
            string shown = "";
            foreach (var card in _cards[i])
                if (card.@object.gameObject.activeSelf)
                    shown += (shown == "" ? "" : ",") + Name(card);
            line += "  " + (shown == "" ? "-" : shown) + " at " + _slots[i].x + "," + _slots[i].y;
        }
        Console.WriteLine(line);
    }

    private static string Name(Card _card)
    {
        // A negative suit is the negated special type, so its enum name is shown instead of the
        // object's name.
        return _card.suit < 0 ? ((SpecialCardType)(-_card.suit)).ToString() : _card.@object.gameObject.name;
    }
}

public static class Program
{
    public static void Main(string[] _args)
    {
        int win = Array.IndexOf(_args, "--win");
        // The value after --win is parsed as the win total; without --win, 0 is passed.
        var scene = new Scene(Scene.MakeDeck(), 4, Array.IndexOf(_args, "--two-players") >= 0, win >= 0 ? int.Parse(_args[win + 1]) : 0);
        Console.WriteLine(Scene.Commands);
        // Components get Awake and Start only on their first frame, so one second runs before the
        // first Print.
        Engine.Run(1f);
        scene.Print();

        string line;
        while ((line = Console.ReadLine()) != null && scene.Execute(line))
            scene.Print();
        Engine.Quit();
    }
}
