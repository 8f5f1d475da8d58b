/*
 * Runs a push-your-luck card game between the player and either Cards_EnemyAI or a second player
 * sharing the controls. Each pull moves a random deck card into the pool row. If the card's suit
 * is already in the pool, the turn fails and the pool is discarded. Taking moves each regular pool
 * card onto the side's pile for its suit, sorted highest first, and discards special cards; a
 * side's score is the sum of its top cards. gameEvent acts as a lock: PullCard and Take act only
 * at None, and Invoke-delayed steps (ResetEvent, Fail, CheckWin, PassTurn, RoundOver) move it on.
 * When the deck runs out, the round's leader gains a point, and RoundOver gathers every card back
 * into the deck.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
[System.Serializable]
public class Cards_GameLogic : MonoBehaviour
{
    /// <summary>
    /// Round wins needed for GameOver; 0 or less lets rounds continue indefinitely.
    /// </summary>
    public int winTotalScore = 0;
    public float autoActionDelay = 0.5f;
    public float cardMovementTime = 1f;
    public bool playerTurn = true;
    public Cards_EnemyAI enemyAI;
    public Image deck;
    public int suitsAmount = 0;
    /// <summary>
    /// Slot arrays are indexed by suit and line up with the per-suit pile arrays.
    /// </summary>
    public Vector2[] playerSlots;
    public Vector2[] enemySlots;
    public Vector2[] poolSlots;
    public System.Collections.Generic.List<Card> deckCards;
    public Card[] poolCards;
    /// <summary>
    /// One list per suit, kept highest first, so element 0 is the card that scores.
    /// </summary>
    public System.Collections.Generic.List<Card>[] enemyCards;
    public System.Collections.Generic.List<Card>[] playerCards;
    /// <summary>
    /// Discarded cards stay here until RoundOver returns them to the deck.
    /// </summary>
    public System.Collections.Generic.List<Card> releaseCards;
    public GameEvent gameEvent;
    public int playerScore = 0;
    public int enemyScore = 0;
    /// <summary>
    /// Sum of the pool's values; Take requires it to be above 0 unless the deck is empty.
    /// </summary>
    public int poolScore = 0;
    /// <summary>
    /// Set from deckCards.Count after each pull and on reset.
    /// </summary>
    public int remainCards = 0;
    public int inPool = 0;
    /// <summary>
    /// x counts the player's round wins and y the opponent's.
    /// </summary>
    public Vector2 totalScore;
    public int startDeckScore = 0;
    /// <summary>
    /// Restored from startDeckScore each round and lowered by each pulled card's value; the AI
    /// compares score gaps against it.
    /// </summary>
    public int deckScore = 0;
    public int totalCards = 0;

    /// <summary>
    /// While true and a SpecialCard event is active, Update calls CheckSpecial every frame.
    /// </summary>
    private bool callSpecial = false;
    /// <summary>
    /// Bit mask with bit n set while suit n is in the pool; suits 0 and 2 give 5.
    /// </summary>
    private int suitsInPool = 0;
    private Vector2 releaseCardsPosition = new Vector2();
    private bool cardMoves = false;
    private SpecialCard specialCard;


    /// <summary>
    /// Unity runs Start as a coroutine. It returns every card hidden to the deck origin and clears
    /// both sides' piles.
    /// </summary>
    public virtual IEnumerator Start()
    {
        this.specialCard = new SpecialCard(this);
        if (this.enemyAI) this.enemyAI.Init(this);
        LoadScore();

        for (int i = 0; i < this.deckCards.Count; i++)
        {
            this.deckCards[i].@object.localPosition = Vector3.zero;
            this.deckCards[i].@object.gameObject.SetActive(false);
        }

        // Get slots positions.
        for (int i = 0; i < this.playerSlots.Length; i++)
        {
            this.playerCards[i].Clear();

            // Pool slots lie in a row beside the deck, a card's width apart.
            if (i < this.poolCards.Length)
                this.poolSlots[i] = new Vector2(this.deck.rectTransform.position.x + (i + 1) * this.deck.rectTransform.rect.width, this.deck.rectTransform.position.y);
        }

        for (int i = 0; i < this.enemySlots.Length; i++)
            this.enemyCards[i].Clear();

        this.deckScore = this.startDeckScore;
        this.remainCards = this.deckCards.Count;
        // No code follows this wait.
        yield return new WaitForSeconds(2f);

    }

    public virtual void Update()
    {
        // Without an AI, input is read on both sides' turns, so two players share the mouse and
        // keyboard.
        if (this.playerTurn || !this.enemyAI)
        {
            if (Input.GetMouseButtonUp(1))
                PullCard();
            if (Input.GetKeyDown(KeyCode.Return))
                Take();

            // Calls the script for pick slot of played special card.
            if (this.gameEvent == GameEvent.SpecialCard)
            {
                // Each side picks from the opponent's slots. A click that misses every non-empty
                // slot stores -1.
                if (Input.GetMouseButtonUp(0))
                    if (this.playerTurn)
                        this.specialCard.pickedSlot = PickSlotInCoordinates(this.enemySlots, Input.mousePosition, this.enemyCards);
                    else
                        this.specialCard.pickedSlot = PickSlotInCoordinates(this.playerSlots, Input.mousePosition, this.playerCards);

                if (callSpecial)
                    CheckSpecial();
            }
        }
    }


    public virtual void PullCard()
    {
        // Calls events that pull a card from the deck.
        if (this.gameEvent == GameEvent.None && !this.cardMoves && Time.timeScale > 0 && this.inPool < this.poolCards.Length && this.remainCards > 0)
        {
            this.gameEvent = GameEvent.PullCard;
            // The integer Range excludes its maximum, so with remainCards equal to deckCards.Count
            // the index is always valid.
            var cardId = Random.Range(0, this.remainCards);
            
            // Read before CardToPool removes the card from the list.
            this.deckScore -= this.deckCards[cardId].nominal;

            // Put the card in the pool.
            CardToPool(this.deckCards, cardId);

            this.remainCards = this.deckCards.Count;

            // Check if the deck is empty and disable it if so.
            if (this.remainCards <= 0)
                this.deck.enabled = false;

            // If do not call any other event.
            if (this.gameEvent == GameEvent.PullCard)
                ResetEvent(this.autoActionDelay / 2);
        }

        // Runs even when nothing was pulled, so a full pool or empty deck still leads to a take.
        if (this.gameEvent != GameEvent.Fail)
            CheckAutoTake();

        // Call the enemy AI to process the turn.
        if (this.enemyAI && !this.playerTurn)
            this.enemyAI.ProcessTurn(this.autoActionDelay * 2);
    }

    public virtual void CardToPool(System.Collections.Generic.List<Card> _sourceCards, int _id)
    {
        _sourceCards[_id].@object.gameObject.SetActive(true);
        // Written at the current inPool before the increment, because CheckFail reads that index.
        this.poolCards[this.inPool] = _sourceCards[_id];
        _sourceCards.RemoveAt(_id);


        // This should give intel for the enemy, in case he want to use it.
        this.poolScore += this.poolCards[this.inPool].nominal;

        CheckFail();

        this.inPool++;

        // The special-card check waits until the card lands in its slot.
        StartCoroutine(MoveCard(this.poolCards[this.inPool - 1], this.poolSlots[this.inPool - 1], new CardCallback(delegate (Card card)
        {
            this.CheckSpecial();
        })));
    }

    public virtual void Fail(float _delay)
    {
        Invoke("Fail", _delay);
    }

    /// <summary>
    /// Discards the whole pool with animation and hides each card on arrival; CheckWin then passes
    /// the turn or ends the round.
    /// </summary>
    public virtual void Fail()
    {
        this.gameEvent = GameEvent.Fail;

        // Move pool cards to the release pile.
        for (int i = 0; i < this.inPool; i++)
        {
            TransferCard(this.poolCards[i], this.releaseCards, this.releaseCardsPosition, false, true, new CardCallback(delegate (Card card)
            {
                HideCard(card);
            }));
            this.poolCards[i] = null;
        }

        CheckWin(this.autoActionDelay * 2);
    }

    public virtual void Take(float _delay)
    {
        Invoke("Take", _delay);
    }

    public virtual void Take()
    {
        // The deck-empty case allows a take even when the pool's value is 0.
        if (this.poolScore > 0 || this.remainCards <= 0)
            if (this.gameEvent == GameEvent.None && !this.cardMoves && Time.timeScale > 0)
            {
                // The Take event blocks further pulls until PassTurn's delayed ResetEvent.
                this.gameEvent = GameEvent.Take;

                // Take is valid, check scores.
                if (this.playerTurn)
                    this.playerScore = GetCards(this.playerCards, this.playerSlots);
                else
                    this.enemyScore = GetCards(this.enemyCards, this.enemySlots);
                CheckWin(this.autoActionDelay);
            }
    }

    /// <summary>
    /// Special cards go to the release pile and hidden; regular cards join their suit's pile and,
    /// on landing, HideMinorCards shows only the pile's top. The returned score is recounted from
    /// every pile.
    /// </summary>
    private int GetCards(System.Collections.Generic.List<Card>[] _destinationCards, Vector2[] _destinationSlots)
    {
        // The pool.
        for (int i = 0; i < this.inPool; i++)
            if (this.poolCards[i].suit < 0)
            {
                this.TransferCard(this.poolCards[i], this.releaseCards, this.releaseCardsPosition, false, true, new CardCallback(delegate (Card card)
                {
                    HideCard(card);
                }));
                this.poolCards[i] = null;
            }
            else
            {
                this.TransferCard(this.poolCards[i], _destinationCards[this.poolCards[i].suit], _destinationSlots[this.poolCards[i].suit], true, true, new CardCallback(delegate (Card card)
                {
                    HideMinorCards(card);
                }));
                this.poolCards[i] = null;
            }

        return CountScore(_destinationCards);
    }

    /// <summary>
    /// A side's score: the sum of each suit's top card.
    /// </summary>
    public virtual int CountScore(System.Collections.Generic.List<Card>[] _cards)
    {
        int score = 0;

        for (int i = 0; i < _cards.Length; i++)
            if (_cards[i].Count > 0)
                score += _cards[i][0].nominal;
        return score;
    }

    public virtual void CheckAutoTake()
    {
        // Example with 4 pool slots: this takes at 4 cards, or at any count once the deck is
        // empty.
        if (this.inPool >= this.poolCards.Length || (this.inPool > 0 && this.remainCards <= 0))
            Take(this.autoActionDelay);
    }

    public virtual void CheckSpecial()
    {
        // Requires inPool at least 1; it reads the newest pool card, which is gone when a card lands
        // after Fail emptied the pool.
        if (this.poolCards[this.inPool - 1] != null && this.poolCards[this.inPool - 1].suit < 0)
        {
            this.gameEvent = GameEvent.SpecialCard;

            this.specialCard.Process((SpecialCardType)(-this.poolCards[this.inPool - 1].suit));
        }
    }

    private void CheckFail()
    {
        // Special cards skip both branches, so they never cause a fail and never mark a suit.
        if (this.poolCards[this.inPool].suit >= 0)
            if (IsSuitInPool(this.poolCards[this.inPool].suit))
            {
                // Setting Fail at once stops PullCard from resetting the event and skips
                // CheckAutoTake.
                this.gameEvent = GameEvent.Fail;
                Invoke("Fail", this.autoActionDelay);
            }
            else
                SuitToPool(this.poolCards[this.inPool].suit);
    }

    public virtual void CheckWin(float _delay)
    {
        Invoke("CheckWin", _delay);
    }

    public virtual void CheckWin()
    {
        // On a tie neither total changes.
        if (this.remainCards <= 0)
        {
            if (this.playerScore > this.enemyScore)
            {
                this.totalScore.x++;
                this.gameEvent = GameEvent.Win;
            }
            else if (this.playerScore < this.enemyScore)
            {
                this.totalScore.y++;
                this.gameEvent = GameEvent.Lose;
            }

            // RESET:
            this.inPool = 0;
            this.poolScore = 0;
            this.suitsInPool = 0;


            RoundOver(this.autoActionDelay * 2);
        }
        else
            PassTurn();
    }

    public virtual void PassTurn(float _delay)
    {
        Invoke("PassTurn", _delay);
    }

    /// <summary>
    /// Public callers use the delayed overload; Invoke reaches this private one by name.
    /// </summary>
    private void PassTurn()
    {
        this.gameEvent = GameEvent.PassTurn;

        this.playerTurn = !this.playerTurn;


        // Reset Events.
        this.inPool = 0;
        this.poolScore = 0;
        this.suitsInPool = 0;
        ResetEvent(this.autoActionDelay);

        if (!this.playerTurn && this.enemyAI)
            this.enemyAI.BeginTurn(this.autoActionDelay);
    }

    public virtual void RoundOver(float _delay)
    {
        Invoke("RoundOver", _delay);
    }

    public virtual void RoundOver()
    {
        // On GameOver the method returns early, leaving the cards where they are.
        if (this.winTotalScore > 0)
            if (this.totalScore.x >= this.winTotalScore)
            {
                this.gameEvent = GameEvent.GameOver;
                return;
            }
            else if (this.totalScore.y >= this.winTotalScore)
            {
                this.gameEvent = GameEvent.GameOver;
                return;
            }

        this.gameEvent = GameEvent.Restart;

        // Halts any card movement still running; cardMoves is cleared below because a stopped
        // MoveCard never clears it itself.
        StopAllCoroutines();

        // Send remaining pool cards to the release pile.
        for (int i = 0; i < this.inPool; i++)
        {
            TransferCard(this.poolCards[i], this.releaseCards, this.releaseCardsPosition, false, false, null);
            this.poolCards[i] = null;
        }

        ResetCards(this.releaseCards);

        // Return all cards to its lists.
        for (int i = 0; i < this.enemyCards.Length; i++)
            ResetCards(this.enemyCards[i]);

        for (int i = 0; i < this.playerCards.Length; i++)
            ResetCards(this.playerCards[i]);
        this.deckScore = this.startDeckScore;
        this.remainCards = this.deckCards.Count;
        this.inPool = 0;
        this.playerScore = 0;
        this.enemyScore = 0;
        this.deck.enabled = true;
        this.cardMoves = false;

        // The side flag toggles again here, so the next round opens with the other side.
        PassTurn(this.autoActionDelay);
    }

    /// <summary>
    /// Returns each card to the end of the deck hidden at the local origin, then empties the source
    /// list.
    /// </summary>
    private void ResetCards(System.Collections.Generic.List<Card> _cards)
    {
        for (int i = 0; i < _cards.Count; i++)
        {
            _cards[i].@object.gameObject.SetActive(false);
            this.deckCards.Add(_cards[i]);
            this.deckCards[this.deckCards.Count - 1].@object.localPosition = Vector3.zero;
        }
        _cards.Clear();
    }

    public virtual void TransferCard(Card _sourceCard, System.Collections.Generic.List<Card> _destinationCards, Vector2 _destinationSlot, bool _sort, bool _animate, Boo.Lang.ICallable _processFunction)
    {
        if (_sourceCard != null && _destinationCards != null)
        {
            if (_animate)
                StartCoroutine(MoveCard(_sourceCard, _destinationSlot, _processFunction));
            // The card joins the list at once while the animation runs on its own, so scores are
            // counted before cards land.
            _destinationCards.Add(_sourceCard);
            _sourceCard = null;

            if (_sort && _destinationCards.Count > 1)
                _destinationCards.Sort(delegate (Card a, Card b)
                {
                    return DescendingSorter(a, b);
                });
        }
    }

    private IEnumerator MoveCard(Card _card, Vector2 _target, Boo.Lang.ICallable _processFunction)
    {
        this.cardMoves = true;

        float elapsedTime = 0;
        // Lerp from the current position with t = elapsed / cardMovementTime eases the card in;
        // since t reaches 1 after cardMovementTime, the loop then ends and the card snaps to the
        // target.
        while (Vector2.Distance(_card.@object.position, _target) > 1)
        {
            _card.@object.position = Vector2.Lerp(_card.@object.position, _target, elapsedTime / this.cardMovementTime);
            elapsedTime += Time.deltaTime;

            yield return null;
        }
        _card.@object.position = _target;

        // If have a function for process when Arrived.
        if (_processFunction != null)
            _processFunction.Call(new object[] { _card });
        // A flag shared by every move: each move sets it when it starts and clears it when it
        // ends.
        this.cardMoves = false;
    }

    private void HideMinorCards(Card _card)
    {
        // Tidies the pile that holds the card that landed; the turn may pass before or after it
        // lands, or not at all when the take ends the round.
        if (this.playerCards[_card.suit].Contains(_card))
        {
            for (int i = 0; i < this.playerCards[_card.suit].Count; i++)
                this.playerCards[_card.suit][i].@object.gameObject.SetActive(false);

            if (this.playerCards[_card.suit].Count > 0)
                this.playerCards[_card.suit][0].@object.gameObject.SetActive(true);
        }
        else
        {
            for (int i = 0; i < this.enemyCards[_card.suit].Count; i++)
                this.enemyCards[_card.suit][i].@object.gameObject.SetActive(false);

            if (this.enemyCards[_card.suit].Count > 0)
                this.enemyCards[_card.suit][0].@object.gameObject.SetActive(true);
        }
    }

    private void HideCard(Card _card)
    {
        if (_card != null)
            _card.@object.gameObject.SetActive(false);
    }

    /// <summary>
    /// Tests the screen point against a card-sized rectangle centred on each slot, skipping empty
    /// piles; returns the first hit or -1.
    /// </summary>
    private int PickSlotInCoordinates(Vector2[] _slots, Vector2 _coordinates, System.Collections.Generic.List<Card>[] _cards)
    {
        var slotBounds = new Rect();
        int slot = -1;

        for (int i = 0; i < _slots.Length; i++)
        {
            slotBounds.min = new Vector2(_slots[i].x - this.deck.rectTransform.rect.width / 2, _slots[i].y - this.deck.rectTransform.rect.height / 2);
            slotBounds.max = new Vector2(_slots[i].x + this.deck.rectTransform.rect.width / 2, _slots[i].y + this.deck.rectTransform.rect.height / 2);

            if (slotBounds.Contains(_coordinates) && _cards[i].Count > 0)
            {
                slot = i;
                break;
            }
        }

        return slot;
    }

    public virtual void SetPickedSlot(int _slot)
    {
        this.specialCard.pickedSlot = _slot;
    }

    public virtual void ResetEvent(float _delay)
    {
        Invoke("ResetEvent", _delay);
    }

    public virtual void ResetEvent()
    {
        this.gameEvent = GameEvent.None;
    }

    public virtual bool IsSuitInPool(int _suit)
    {
        bool result = this.suitsInPool > 0;

        if (result)
        {
            // Example: with mask 5, suit 2 gives 5>>2 = 1, which is odd, so true; suit 1 gives 2,
            // which is even, so false.
            result = ((this.suitsInPool >> _suit) % 2) != 0;
        }
        return result;
    }

    public virtual void SuitToPool(int _suit)
    {
        this.suitsInPool = this.suitsInPool | (1 << _suit);
    }

    public virtual void CallSpecialEvent(bool _call)
    {
        this.callSpecial = _call;
    }
    private int DescendingSorter(Card a, Card b)
    {
        // Returns b minus a, so higher values sort first; comparing 9 with 4 gives -5, placing 9
        // ahead.
        return ((a == null)|| (b == null)) ? 0 : b.nominal - a.nominal;
    }

    /// <summary>
    /// Key names depend on whether an AI plays; a missing key keeps the current total.
    /// </summary>
    public virtual void LoadScore()
    {
        if (!this.enemyAI)
        {
            if (PlayerPrefs.HasKey("Player1Score"))
                this.totalScore.x = PlayerPrefs.GetInt("Player1Score");
            if (PlayerPrefs.HasKey("Player2Score"))
                this.totalScore.y = PlayerPrefs.GetInt("Player2Score");
        }
        else
        {
            if (PlayerPrefs.HasKey("PlayerScore"))
                this.totalScore.x = PlayerPrefs.GetInt("PlayerScore");
            if (PlayerPrefs.HasKey("AIScore"))
                this.totalScore.y = PlayerPrefs.GetInt("AIScore");
        }
    }

    public virtual void SaveScore()
    {
        if (!this.enemyAI)
        {
            PlayerPrefs.SetInt("Player1Score", (int)this.totalScore.x);
            PlayerPrefs.SetInt("Player2Score", (int)this.totalScore.y);
        }
        else
        {
            PlayerPrefs.SetInt("PlayerScore", (int)this.totalScore.x);
            PlayerPrefs.SetInt("AIScore", (int)this.totalScore.y);
        }
    }

    public virtual void OnApplicationPause()
    {
        SaveScore();
    }

    public virtual void OnApplicationQuit()
    {
        SaveScore();
    }

    /// <summary>
    /// Adapts an Action&lt;Card&gt; to Boo.Lang.ICallable for MoveCard, passing the first argument
    /// as a Card, or null when it is absent or of another type.
    /// </summary>
    private sealed class CardCallback : Boo.Lang.ICallable
    {
        private readonly System.Action<Card> action;

        public CardCallback(System.Action<Card> _action)
        {
            this.action = _action;
        }

        public object Call(object[] _args)
        {
            this.action(_args != null && _args.Length > 0 ? _args[0] as Card : null);
            return null;
        }
    }
}
