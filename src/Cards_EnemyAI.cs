/*
 * Plays the computer side for Cards_GameLogic. Init stores the inspector riskFactor as the
 * baseline. BeginTurn recomputes the threshold from the score gap and deck progress, then pulls a
 * card. After each pull the game calls ProcessTurn, which reads the newest pool card: a special
 * card makes the AI pick one of the player's suits to steal, while a regular card adds its worth
 * to poolWeigh. The AI then takes once poolWeigh passes riskFactor or the pool is full; otherwise
 * it pulls again. The cycle repeats until a take or a fail ends the turn.
 */
using System.Collections;
using UnityEngine;
[System.Serializable]
public class Cards_EnemyAI : MonoBehaviour
{
    /// <summary>
    /// Scales the random spread added to riskFactor and to each steal weight; 0 gives fixed
    /// decisions.
    /// </summary>
    public float randomness = 0f;
    /// <summary>
    /// Threshold that poolWeigh must exceed before the AI takes; BeginTurn resets it from
    /// startWeighLimit, so raises made during one turn do not carry into the next.
    /// </summary>
    public int riskFactor = 5;

    private Cards_GameLogic game;
    private int poolWeigh = 0;
    private int startWeighLimit = 0;
    /// <summary>
    /// Value of inPool when a special card was last handled, or -1 for none; it keeps ProcessTurn
    /// from handling the same special card twice.
    /// </summary>
    private int specialyProcessed = -1;

    public virtual void Init(Cards_GameLogic _game)
    {
        this.game = _game;

        this.poolWeigh = 0;
        this.startWeighLimit = this.riskFactor;
    }

    public virtual void BeginTurn(float _delay)
    {
        // Invoke calls the parameterless overload by name after the delay.
        Invoke("BeginTurn", _delay);
    }

    public virtual void BeginTurn()
    {
        this.poolWeigh = 0;
        this.riskFactor = this.startWeighLimit;

        // Example: with deckScore 40, playerScore 25 and enemyScore 10, the gap of 15 exceeds 10,
        // so the threshold rises by 2.
        if (this.game.playerScore - this.game.enemyScore > this.game.deckScore * 0.25f)
            this.riskFactor += 2;
        if (this.game.enemyScore - this.game.playerScore > this.game.deckScore * 0.25f)
            this.riskFactor += 3;

        // With totalCards 52 this applies while fewer than 13 or more than 39 cards remain.
        if (this.game.remainCards < this.game.totalCards * 0.25f || this.game.remainCards > this.game.totalCards * 0.75f)
            this.riskFactor += 3;


        // Example: with riskFactor 8 and randomness 0.5 the offset falls between -3.5 and 4.5, and
        // the cast truncates the result to 4 through 12.
        this.riskFactor = (int)(this.riskFactor + Random.Range((-this.riskFactor + 1) * this.randomness, (this.riskFactor + 1) * this.randomness));

        this.specialyProcessed = -1;

        // The game calls ProcessTurn back after this pull, which starts the decision loop.
        this.game.PullCard();
    }

    public virtual void ProcessTurn(float _delay)
    {
        Invoke("ProcessTurn", _delay);
    }

    public virtual void ProcessTurn()
    {
        Card poolCard = null;

        // Guards the index: inPool 0 leaves poolCard null, so nothing is decided.
        if (this.game.inPool > 0 && this.game.inPool <= this.game.poolCards.Length)
            poolCard = this.game.poolCards[this.game.inPool - 1];

        // A delayed call can arrive after a fail or after the turn has passed; in that case it
        // does nothing.
        if (this.game.gameEvent != GameEvent.Fail && !this.game.playerTurn && poolCard != null)
        {
            // After a special card has been handled, specialyProcessed equals inPool, so the same
            // card goes to CheckPoolWeight instead.
            if (poolCard.suit < 0 && this.specialyProcessed != this.game.inPool)
                StartCoroutine(ProcessSpecialCard((SpecialCardType)(-poolCard.suit)));
            else
                CheckPoolWeight(poolCard);
        }
    }

    public virtual void CheckPoolWeight(Card _poolCard)
    {
        int idealWeight = 0;

        // A special card adds no weight; it only reaches this method after its steal has run.
        if (_poolCard.suit >= 0)
        {
            this.specialyProcessed = -1;

            // Add some weight for non-crucial assets for the user.
            // This ignores the very first card, which the pool already holds.
            if (this.game.inPool > 1)
                this.poolWeigh += 1;

            // Check the card and if will be useful or not.
            if (this.game.enemyCards[_poolCard.suit].Count <= 0)
                idealWeight = _poolCard.nominal;
            else if (_poolCard.nominal > this.game.enemyCards[_poolCard.suit][0].nominal)
                idealWeight = _poolCard.nominal - this.game.enemyCards[_poolCard.suit][0].nominal;

            this.poolWeigh += idealWeight;

            // Are there chances to lose the round doing this move?
            if (this.game.enemyScore + idealWeight > this.game.playerScore && this.game.playerScore > this.game.enemyScore)
                this.poolWeigh += 2;

            // Cards stealing strategy.
            if (this.game.enemyScore > this.game.playerScore && this.game.remainCards < this.game.poolCards.Length - this.game.inPool)
                this.riskFactor += 4;
        }

        // Test weight.
        if (this.poolWeigh > this.riskFactor || this.game.inPool >= this.game.poolCards.Length)
            this.game.Take(this.game.autoActionDelay);
        else
            this.game.PullCard();
    }

    public virtual IEnumerator ProcessSpecialCard(SpecialCardType _specialCardType)
    {
        // CheckSpecial sets the SpecialCard event and hands the card's type to the game's
        // special-card handler before a suit is chosen.
        this.game.CheckSpecial();
        yield return new WaitForSeconds(this.game.autoActionDelay / 2);

        switch (_specialCardType)
        {
            case SpecialCardType.StealCard:
                StealCard(true);
                break;
            case SpecialCardType.StealToPool:
                StealCard(false);
                break;
        }
    }

    /// <summary>
    /// Scores each of the player's suits by how much stealing its top card helps the AI, then picks
    /// the highest. With _toHand false, suits already in the pool are excluded.
    /// </summary>
    public virtual void StealCard(bool _toHand)
    {
        // Determine the winner card by suit.
        int[] specialWeight = new int[this.game.playerCards.Length];

        int bestSuit = -1;

        for (int i = 0; i < this.game.playerCards.Length; i++)
        {
            // Example: with player hearts [9,4] and AI hearts [6], the weight is 3 (gain over 6) +
            // 5 (9 minus the player's next card, 4) + 9/3 = 3, giving 11 before the random offset.
            if (this.game.playerCards[i].Count > 0 && (_toHand || !this.game.IsSuitInPool(i)))
            {
                if (this.game.enemyCards[i].Count <= 0)
                    specialWeight[i] += this.game.playerCards[i][0].nominal;
                else if (this.game.playerCards[i][0].nominal > this.game.enemyCards[i][0].nominal)
                    specialWeight[i] += this.game.playerCards[i][0].nominal - this.game.enemyCards[i][0].nominal;

                // Check which suit gives the most amount of points.
                if (this.game.playerCards[i].Count > 1)
                    specialWeight[i] += this.game.playerCards[i][0].nominal - this.game.playerCards[i][1].nominal;
                else
                    specialWeight[i] += this.game.playerCards[i][0].nominal;

                if (this.game.enemyCards[i].Count > 0)
                    if (this.game.enemyCards[i].Count == 1)
                        specialWeight[i] += this.game.playerCards[i][0].nominal / 3;
                    else if (this.game.playerCards[i][0].nominal > this.game.enemyCards[i][1].nominal)
                        specialWeight[i] += (this.game.playerCards[i][0].nominal - this.game.enemyCards[i][1].nominal) / 3;


                // Add ultimate random weight.
                specialWeight[i] = (int)(specialWeight[i] + Random.Range(-specialWeight[i] * this.randomness, (specialWeight[i] + 1) * this.randomness));

                // Marks that at least one suit qualified. The scan below starts from suit 0, which
                // loses to any qualifying suit when its own weight is int.MinValue.
                bestSuit = 0;
            }
            else
                // Below any qualifying suit's weight, so an empty or excluded suit is never chosen.
                specialWeight[i] = int.MinValue;
        }

        // If no suit qualified, the first non-empty player suit is used, or -1 is kept when the
        // player holds no cards.
        if (bestSuit < 0)
        {
            for (int i = 0; i < this.game.playerCards.Length; i++)
                if (this.game.playerCards[i].Count > 0)
                {
                    bestSuit = i;
                    break;
                }
        }
        else
        {
            for (int i = 1; i < specialWeight.Length; i++)
                if (specialWeight[i] > specialWeight[bestSuit])
                    bestSuit = i;
        }

        // The slot must be set before CheckSpecial runs again, so the handler sees the choice.
        this.game.SetPickedSlot(bestSuit);

        this.game.CheckSpecial();

        // While inPool keeps this value, ProcessTurn treats the special card as done.
        this.specialyProcessed = this.game.inPool;

        // Resumes the decision loop after half the action delay.
        ProcessTurn(this.game.autoActionDelay / 2);
    }
}
